using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// One defect class of a product: the ID the checks report, its name, whether it is the OK
    /// class, its NG level (lower is graver) and the number reported upstream. A default
    /// instance stands in for an unknown ID and has the least grave level, 1000.
    /// </summary>
    public class DefectClass
    {
        [Category("1基本信息")]
        [Description("缺陷类别ID,与检测项的缺陷类型ID对应")]
        [DisplayName("缺陷类别ID")]
        [Browsable(true)]
        public int id { get; set; }
        [Category("1基本信息")]
        [Description("缺陷类别名称,用于NG图片文件名")]
        [DisplayName("缺陷名称")]
        [Browsable(true)]
        public string name { get; set; } = "";
        [Category("1基本信息")]
        [Description("是否为OK类别")]
        [DisplayName("OK类别")]
        [Browsable(true)]
        public bool isOK { get; set; }
        [Category("参数信息")]
        [Description("NG等级,数值越小越优先;一颗晶粒有多个缺陷时取等级最小的")]
        [DisplayName("NG等级")]
        [Browsable(true)]
        public int NGLevel { get; set; } = 1000;
        [Category("参数信息")]
        [Description("上报系统使用的缺陷编号")]
        [DisplayName("上报ID")]
        [Browsable(true)]
        public int ReportID { get; set; } = 0;
    }
}
