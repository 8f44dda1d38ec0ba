using System.ComponentModel;
namespace NormeDor.Chip
{

    /// <summary>
    /// Settings of the mean-gray check (区域平均灰度缺失): the mean gray of each connected part of the
    /// region, or of each of its sectorCount angular sectors, must lie within [grayDown, grayUp].
    /// </summary>
    public class AnnualInfo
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
        [Category("参数信息")]
        [Description("平均灰度小于此值为缺陷")]
        [DisplayName("灰度下限")]
        [Browsable(true)]
        public double grayDown { get; set; } = 50;
        [Category("参数信息")]
        [Description("平均灰度大于此值为缺陷")]
        [DisplayName("灰度上限")]
        [Browsable(true)]
        public double grayUp { get; set; } = 255;
        [Category("参数信息")]
        [Description("环形区域按角度等分的扇区数,小于等于1为整个区域")]
        [DisplayName("扇区数")]
        [Browsable(true)]
        public int sectorCount { get; set; } = 1;

        public AnnualInfo()
        {

        }

    }
}
