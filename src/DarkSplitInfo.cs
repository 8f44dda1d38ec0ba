using System.ComponentModel;
namespace NormeDor.Chip
{

    /// <summary>
    /// Settings of the dark-crack check (暗裂): pixels darker (or lighter) than the reference region's
    /// mean gray by threshold are closed and split into blobs; a blob at least length pixels long
    /// and ratio times longer than wide is a crack.
    /// </summary>
    public class DarkSplitInfo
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
        /// <summary>
        /// 1-based index of the capture: 1 is the first photo the camera takes.
        /// </summary>
        [Category("参数信息")]
        [Description("检测通道1~3,指相机第n次拍到的照片")]
        [DisplayName("检测通道")]
        public int imgchannel { get; set; } = 1;
        [Category("1基本信息")]
        [Description("如果是彩色图片，则区分颜色空间")]
        [DisplayName("图片空间")]
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;
        /// <summary>
        /// Selects which channel's match places the region when the position uses one model per
        /// channel; otherwise the first channel's match is used.
        /// </summary>
        [Category("参数信息")]
        [Description("定位通道1~3,指相机第n次拍到的照片")]
        [DisplayName("定位通道")]
        public int modelChannel { get; set; } = 1;
        /// <summary>
        /// A region id, not an index: the caller looks the id up in the region list and falls back
        /// to the first region when none matches.
        /// </summary>
        [Category("参数信息")]
        [Description("阈值参考区域的ID,0为本区域")]
        [DisplayName("参考区域ID")]
        [Browsable(true)]
        public int threfunid { get; set; } = 0;
        [Category("参数信息")]
        [Description("暗瑕疵:比参考灰度暗的部分为缺陷,亮瑕疵:比参考灰度亮的部分为缺陷")]
        [DisplayName("缺陷对比")]
        [Browsable(true)]
        public DefectContrast contrast { get; set; } = DefectContrast.暗瑕疵;
        [Category("参数信息")]
        [Description("与参考区域平均灰度的差大于等于此值")]
        [DisplayName("灰度差")]
        [Browsable(true)]
        public double threshold { get; set; } = 30;
        [Category("参数信息")]
        [Description("闭运算半径,连接断开的裂纹,0不处理")]
        [DisplayName("闭运算")]
        [Browsable(true)]
        public double closeValue { get; set; } = 1.5;
        [Category("参数信息")]
        [Description("裂纹长度大于等于此值(像素)")]
        [DisplayName("长度下限")]
        [Browsable(true)]
        public double length { get; set; } = 20;
        [Category("参数信息")]
        [Description("裂纹长宽比大于等于此值")]
        [DisplayName("长宽比下限")]
        [Browsable(true)]
        public double ratio { get; set; } = 3;

        public DarkSplitInfo()
        {

        }

    }
}
