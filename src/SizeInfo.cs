/*
 * Holds the settings of one detection item for a property grid: an enable flag, defect identity, a
 * minimum, maximum and difference value, and channel and color-space choices. It is serialized by
 * Json.NET and converted to and from text through SizeInfoConverter.
 */
using System.ComponentModel;
namespace NormeDor.Chip
{

    [Newtonsoft.Json.JsonObject]
    [TypeConverter(typeof(SizeInfoConverter))]
    public class SizeInfo
    {
        [Category("参数信息")]
        [Description("是否启用，")]
        [DisplayName("启用")]
        [Browsable(true)]
        public bool enabled { get; set; }
        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷类型ID")]
        [ReadOnly(false)]
        [Browsable(true)]
        public int defectID { get; set; }
        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷名称")]
        [Browsable(true)]
        [ReadOnly(true)]
        public string defectClass { get; set; }
        [Category("1基本信息")]
        [Description("固焊项目检测数值输出类别")]
        [DisplayName("检测数值输出类别")]
        [Browsable(true)]
        public SolidWeldingDefectType SolidType { get; set; } = SolidWeldingDefectType.None;
        [Category("参数信息")]
        [Description("计算灰度的范围大于此值")]
        [DisplayName("灰度下限")]
        [Browsable(true)]
        public double sizeMin { get; set; }
        [Category("参数信息")]
        [Description("计算灰度的范围小于此值")]
        [DisplayName("灰度上限")]
        [Browsable(true)]
        public double sizeMax { get; set; }
        /// <summary>
        /// Hidden from the grid but still serialized, so it is set through code or stored data.
        /// </summary>
        [Category("参数信息")]
        [Description("差值必须小于此值")]
        [DisplayName("差值")]
        [Browsable(false)]
        public double sizeDiff { get; set; }
        [Category("参数信息")]
        [Description("检测通道1~3,指相机第n次拍到的照片")]
        [DisplayName("检测通道")]
        public int imgchannel { get; set; } = 1;
        [Category("1基本信息")]
        [Description("如果是彩色图片，则区分颜色空间")]
        [DisplayName("图片空间")]
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;
        [Category("参数信息")]
        [Description("定位通道1~3,指相机第n次拍到的照片")]
        [DisplayName("定位通道")]
        public int modelChannel { get; set; } = 1;

        /// <summary>
        /// The explicit parameterless constructor adds nothing to the initializers, which set
        /// imgchannel and modelChannel to 1, imgSpace to 原始 and SolidType to None.
        /// </summary>
        public SizeInfo()
        {

        }

    }
}
