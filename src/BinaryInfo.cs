/*
 * Holds the user-editable settings of the binary check. The System.ComponentModel attributes let a
 * property grid group, label and describe each value, and the property initializers give a new
 * instance its working defaults.
 */
using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// Settings of the binary check (FindBinaryDefect): an automatic histogram threshold, judged by
    /// how far it lies from the region's mean on the defect side.
    /// </summary>
    public class BinaryInfo
    {
        /// <summary>
        /// Categories are sorted as text, so "1基本信息" is listed before "参数信息". A new instance starts
        /// disabled, because a bool defaults to false.
        /// </summary>
        [Category("参数信息")]
        [Description("是否启用，")]
        [DisplayName("启用")]
        [Browsable(true)]
        public bool enabled { get; set; }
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
        [Category("1基本信息")]
        [Description("如果是彩色图片，则区分颜色空间")]
        [DisplayName("图片空间")]
        [Browsable(true)]
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;
        [Category("参数信息")]
        [Description("定位通道1~3,指相机第n次拍到的照片")]
        [DisplayName("定位通道")]
        [Browsable(true)]
        public int modelChannel { get; set; } = 1;
        [Category("参数信息")]
        [Description("检测暗缺陷或亮缺陷")]
        [DisplayName("缺陷对比")]
        [Browsable(true)]
        public DefectContrast contrast { get; set; } = DefectContrast.暗瑕疵;
        [Category("参数信息")]
        [Description("开运算半径,0不处理")]
        [DisplayName("开运算")]
        [Browsable(true)]
        public double openValue { get; set; } = 0;
        /// <summary>
        /// Only a lower bound on blob size is kept here; there is no upper area limit, unlike
        /// DefectInfo.areaUp.
        /// </summary>
        [Category("参数信息")]
        [Description("缺陷最小面积")]
        [DisplayName("面积")]
        [Browsable(true)]
        public double area { get; set; } = 10;
        /// <summary>
        /// Example for the default dark contrast: a region mean of 120 and an automatic threshold
        /// of 95 differ by 25. That is above the default 20, so the region is NG.
        /// </summary>
        [Category("参数信息")]
        [Description("自动阈值与区域均值之差大于此值为NG")]
        [DisplayName("灰度差")]
        [Browsable(true)]
        public double usethreshold { get; set; } = 20;
    }
}
