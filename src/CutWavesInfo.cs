/*
 * Holds the parameters for checking a wavy edge in one region, for display in a property grid and
 * storage as JSON. They cover which shot and colour space to use, which side the wave lies on and
 * which way it runs, and the range and step of edge amplitudes to try. They also set the distances
 * used to judge the edge's height differences. The class has no behaviour of its own.
 */
using System.ComponentModel;

namespace NormeDor.Chip
{
    [Newtonsoft.Json.JsonObject]
    [TypeConverter(typeof(CutWavesInfoConverter))]
    public class CutWavesInfo
    {

        /// <summary>
        /// With no initializer, new objects start with this false, as does isUp.
        /// </summary>
        [Category("参数信息")]
        [Description("是否启用，"),
        DisplayName("启用")]
        [Browsable(true)]
        public bool enabled { get; set; }


        //basic
        [Category("基本信息")]
        [Description("1基本信息:代表按此算法检出时的缺陷类型"),
       DisplayName("缺陷类型ID"), Browsable(true), ReadOnly(false)]
        public int defectID
        {
            get; set;
        }


        /// <summary>
        /// ReadOnly applies only in the grid. With no initializer, a new instance holds null.
        /// </summary>
        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型"),
        DisplayName("缺陷名称"), Browsable(true), ReadOnly(true)]

        public string defectClass
        {
            get; set;
        }

        /// <summary>
        /// False by default, which by its description means the wave lies near the lower edge.
        /// </summary>
        [Category("基本信息")]
        [Description("波浪线区域是否贴近检测区域的上边缘,否则靠下"),
         DisplayName("是否靠上"), Browsable(true)]

        public bool isUp { get; set; }

        [Category("1基本信息")]
        [Description("固焊项目检测数值输出类别"),
        DisplayName("检测数值输出类别")]
        [Browsable(true)]
        public SolidWeldingDefectType SolidType { get; set; } = SolidWeldingDefectType.None;

        [Category("参数信息"),
         Description("检测通道1~3,指相机第n次拍到的照片"),
         DisplayName("检测通道")]

        public int imgchannel { get; set; } = 1;

        [Category("1基本信息"),
         Description("如果是彩色图片，则区分颜色空间"),
         DisplayName("图片空间")]

        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;

        [Category("参数信息"),
         Description("定位通道1~3,指相机第n次拍到的照片"),
         DisplayName("定位通道")]

        public int modelChannel { get; set; } = 1;

        /// <summary>
        /// Minimum valid area, default 10.
        /// </summary>
        [Category("基本信息")]
        [Description("有效区域面积最小值"),
         DisplayName("面积下限")]
        [Browsable(true)]
        public double area { get; set; } = 10;
        /// <summary>
        /// False by default, so a new object describes a vertical wave line.
        /// </summary>
        [Category("基本信息")]
        [Description("波浪线的方向，水平或垂直"),
        DisplayName("是否为水平线")]
        [Browsable(true)]
        public bool isHorizontal { get; set; } = false;

        [Category("基本信息")]
        [Description("波浪线区域是否贴近检测区域的左边缘,否则靠右"),
         DisplayName("是否靠左")]
        [Browsable(true)]
        public bool isLeft { get; set; } = false;

        /// <summary>
        /// The defaults try amplitudes from 10 to 50 in steps set by edgeThreDec, default 5. The
        /// step is an int while both bounds are doubles.
        /// </summary>
        [Category("基本信息")]
        [Description("迭代查找边界时灰度最小值"),
         DisplayName("边缘幅度最小值")]
        [Browsable(true)]
        public double edgeThreDown { get; set; } = 10;

        [Category("基本信息")]
        [Description("迭代查找边界时灰度最大值"),
         DisplayName("边缘幅度最大值")]
        [Browsable(true)]
        public double edgeThreUp { get; set; } = 50;

        [Category("基本信息")]
        [Description("迭代查找边界时灰度间隔"),
         DisplayName("边缘幅度间隔")]
        [Browsable(true)]
        public int edgeThreDec { get; set; } = 5;
        
        [Category("基本信息")]
         [Description("迭代查找边界时边界宽度"),
         DisplayName("ROI宽度")]
        [Browsable(true)]
        public double edgeWidth { get; set; } = 10;

        /// <summary>
        /// Integer spacing between sampled points, default 3.
        /// </summary>
        [Category("基本信息")]
        [Description("取点位尺寸的间隔"),
         DisplayName("步长间隔")]
        [Browsable(true)]
        public int interval { get; set; } = 3;

        /// <summary>
        /// Defaults to 白到黑 and, with selectType, to the first edge found.
        /// </summary>
        [Category("基本信息")]
        [Description("测量边方向"),
         DisplayName("极性方向")]
        [Browsable(true)]
        public EdgePolarity edgePolarity { get; set; } = EdgePolarity.白到黑;

        [Category("基本信息")]
        [Description("查找边界位置"),
         DisplayName("位置")]
        [Browsable(true)]
        public SelectType selectType { get; set; } = SelectType.第一个;

        /// <summary>
        /// Stored as an int, so only whole-number height differences can be set. Default 3.
        /// </summary>
        [Category("基本信息")]
        [Description("波浪边最小高低差，大于此值为NG"),
         DisplayName("最小高低差")]
        [Browsable(true)]
        public int minDistance { get; set; } = 3;


        /// <summary>
        /// The defaults of 5 for upEroValue and downEroValue trim the same margin from both ends
        /// before sizes are taken.
        /// </summary>
        [Category("基本信息")]
        [Description("开始计算尺寸离上边界距离，排除干扰越大越宽松,不可过大"),
         DisplayName("上边界起始距离")]
        [Browsable(true)]
        public int upEroValue { get; set; } = 5;

        [Category("基本信息")]
        [Description("结束计算尺寸离下边界距离，排除干扰越大越宽松,不可过大"),
         DisplayName("下边界终止距离")]
        [Browsable(true)]
        public int downEroValue { get; set; } = 5;

        /// <summary>
        /// Integer base size, default 2.
        /// </summary>
        [Category("基本信息")]
        [Description("判断时尺寸最小有效值"),
         DisplayName("基础尺寸")]
        [Browsable(true)]
        public int baseDistance { get; set; } = 2;

    }
}
