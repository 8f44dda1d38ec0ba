/*
 * Holds the settings of one side-size check, grouped by the number at the end of each edge
 * setting: the polarity, selection, color space and threshold numbered 1 to 4 each belong to the
 * part of the region with that number. RoiWidth sizes every measuring box. KValue and BValue turn
 * the measured difference into the physical value that is tested against ValueDown and ValueUp.
 * All four parts start with the same edge settings, so a new check measures each part alike until
 * one is changed. As in RegionInfo, the attributes only steer a property editor, while the
 * property names are what Newtonsoft.Json writes.
 */
using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// Settings of the side-size check (FindSideSizeDefect): the region has four parts; an edge is
    /// measured in each, parts 1-2 and 3-4 give two distances, and their calibrated difference must
    /// lie within ValueDown, ValueUp.
    /// </summary>
    public class SideSizeInfo
    {
        /// <summary>
        /// Starts false, so this check is off in a new RegionInfo until the flag is set.
        /// </summary>
        [Category("参数信息")]
        [Description("是否启用，")]
        [DisplayName("启用")]
        [Browsable(true)]
        public bool enabled { get; set; }
        /// <summary>
        /// Set to the id of a DefectClass; StartTests shows a check's defectID 2 reported with that
        /// class's id and name.
        /// </summary>
        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷类型ID")]
        [Browsable(true)]
        public int defectID { get; set; }
        [Category("参数信息")]
        [Description("检测通道1~3,指相机第n次拍到的照片")]
        [DisplayName("检测通道")]
        [Browsable(true)]
        public int imgchannel { get; set; } = 1;
        /// <summary>
        /// It has no Browsable attribute, which a PropertyGrid treats the same as Browsable(true),
        /// so it is still listed.
        /// </summary>
        [Category("参数信息")]
        [Description("定位通道1~3,指相机第n次拍到的照片")]
        [DisplayName("定位通道")]
        public int modelChannel { get; set; } = 1;
        [Category("1基本信息")]
        [Description("固焊项目检测数值输出类别")]
        [DisplayName("检测数值输出类别")]
        [Browsable(true)]
        public SolidWeldingDefectType SolidType { get; set; } = SolidWeldingDefectType.None;
        [Category("边缘测量")]
        [Description("测量方向:水平或垂直")]
        [DisplayName("测量方向")]
        [Browsable(true)]
        public EdgeDir EdgeDir { get; set; } = EdgeDir.水平;
        /// <summary>
        /// Each group of polarity, selection, color space and threshold applies to its own part
        /// only; changing EdgePola1 leaves parts 2 to 4 as they were.
        /// </summary>
        [Category("边缘测量")]
        [Description("第1段的边缘极性")]
        [DisplayName("极性1")]
        [Browsable(true)]
        public EdgePolarity EdgePola1 { get; set; } = EdgePolarity.白到黑;
        [Category("边缘测量")]
        [Description("第1段取第一个或最后一个边缘")]
        [DisplayName("位置1")]
        [Browsable(true)]
        public SelectType SeleType1 { get; set; } = SelectType.第一个;
        [Category("边缘测量")]
        [Description("第1段测量的颜色空间,原始为检测图")]
        [DisplayName("图片空间1")]
        [Browsable(true)]
        public ImageSpace imgSpace1 { get; set; } = ImageSpace.原始;
        [Category("边缘测量")]
        [Description("第1段最小边缘幅度")]
        [DisplayName("边缘阈值1")]
        [Browsable(true)]
        public double EdgeThre1 { get; set; } = 20;
        [Category("边缘测量")]
        [Description("第2段的边缘极性")]
        [DisplayName("极性2")]
        [Browsable(true)]
        public EdgePolarity EdgePola2 { get; set; } = EdgePolarity.白到黑;
        [Category("边缘测量")]
        [Description("第2段取第一个或最后一个边缘")]
        [DisplayName("位置2")]
        [Browsable(true)]
        public SelectType SeleType2 { get; set; } = SelectType.第一个;
        [Category("边缘测量")]
        [Description("第2段测量的颜色空间,原始为检测图")]
        [DisplayName("图片空间2")]
        [Browsable(true)]
        public ImageSpace imgSpace2 { get; set; } = ImageSpace.原始;
        [Category("边缘测量")]
        [Description("第2段最小边缘幅度")]
        [DisplayName("边缘阈值2")]
        [Browsable(true)]
        public double EdgeThre2 { get; set; } = 20;
        [Category("边缘测量")]
        [Description("第3段的边缘极性")]
        [DisplayName("极性3")]
        [Browsable(true)]
        public EdgePolarity EdgePola3 { get; set; } = EdgePolarity.白到黑;
        [Category("边缘测量")]
        [Description("第3段取第一个或最后一个边缘")]
        [DisplayName("位置3")]
        [Browsable(true)]
        public SelectType SeleType3 { get; set; } = SelectType.第一个;
        [Category("边缘测量")]
        [Description("第3段测量的颜色空间,原始为检测图")]
        [DisplayName("图片空间3")]
        [Browsable(true)]
        public ImageSpace imgSpace3 { get; set; } = ImageSpace.原始;
        [Category("边缘测量")]
        [Description("第3段最小边缘幅度")]
        [DisplayName("边缘阈值3")]
        [Browsable(true)]
        public double EdgeThre3 { get; set; } = 20;
        [Category("边缘测量")]
        [Description("第4段的边缘极性")]
        [DisplayName("极性4")]
        [Browsable(true)]
        public EdgePolarity EdgePola4 { get; set; } = EdgePolarity.白到黑;
        [Category("边缘测量")]
        [Description("第4段取第一个或最后一个边缘")]
        [DisplayName("位置4")]
        [Browsable(true)]
        public SelectType SeleType4 { get; set; } = SelectType.第一个;
        [Category("边缘测量")]
        [Description("第4段测量的颜色空间,原始为检测图")]
        [DisplayName("图片空间4")]
        [Browsable(true)]
        public ImageSpace imgSpace4 { get; set; } = ImageSpace.原始;
        [Category("边缘测量")]
        [Description("第4段最小边缘幅度")]
        [DisplayName("边缘阈值4")]
        [Browsable(true)]
        public double EdgeThre4 { get; set; } = 20;
        /// <summary>
        /// One width for all four measuring boxes; going by its description, which gives the full
        /// width, the default 10 spans 5 on each side of the box's centre line.
        /// </summary>
        [Category("边缘测量")]
        [Description("测量框宽度(全宽)")]
        [DisplayName("测量宽度")]
        [Browsable(true)]
        public double RoiWidth { get; set; } = 10;
        /// <summary>
        /// The defaults, ratio 1 here and compensation 0 below, leave a pixel distance numerically
        /// unchanged.
        /// </summary>
        [Category("参数信息")]
        [Description("像素到物理值的比例")]
        [DisplayName("转换比例")]
        [Browsable(true)]
        public double KValue { get; set; } = 1;
        [Category("参数信息")]
        [Description("像素到物理值的补偿")]
        [DisplayName("转换补偿")]
        [Browsable(true)]
        public double BValue { get; set; } = 0;
        /// <summary>
        /// ValueDown 0 and ValueUp 10 bound the accepted band. A difference of 12 is above ValueUp
        /// and NG, and -1 is below ValueDown and NG. The values 0 and 10 pass, since only smaller
        /// or larger values fail. If ValueDown were set above ValueUp, for example 5 and 3, then
        /// every value would fail: 4 is below 5, and 6 is above 3.
        /// </summary>
        [Category("参数信息")]
        [Description("大小边差值物理值下限,小于为NG")]
        [DisplayName("差值下限")]
        [Browsable(true)]
        public double ValueDown { get; set; } = 0;
        [Category("参数信息")]
        [Description("大小边差值物理值上限,大于为NG")]
        [DisplayName("差值上限")]
        [Browsable(true)]
        public double ValueUp { get; set; } = 10;
    }
}
