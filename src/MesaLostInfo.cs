using System.ComponentModel;
namespace NormeDor.Chip
{

    /// <summary>
    /// Settings of the mesa-loss check (mesa缺失): the mesa is the part of the region whose gray lies in
    /// the band, closed and filled; it must cover at least percent of the region. With funtype above 0
    /// the band is grayDown..grayUp added to the base region's mean gray.
    /// </summary>
    public class MesaLostInfo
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
        [Description("0:灰度上下限为绝对值,大于0:灰度上下限为相对基准区域平均灰度的差值")]
        [DisplayName("基准方式")]
        [Browsable(true)]
        public int funtype { get; set; } = 0;
        /// <summary>
        /// 1-based index into the region list of the channel, not a region id. 0 is rewritten to 1 by
        /// the caller.
        /// </summary>
        [Category("参数信息")]
        [Description("基准区域序号,从1开始")]
        [DisplayName("基准区域")]
        [Browsable(true)]
        public int baseID { get; set; } = 1;
        [Category("参数信息")]
        [Description("mesa部分灰度下限")]
        [DisplayName("灰度下限")]
        [Browsable(true)]
        public double grayDown { get; set; } = 100;
        [Category("参数信息")]
        [Description("mesa部分灰度上限")]
        [DisplayName("灰度上限")]
        [Browsable(true)]
        public double grayUp { get; set; } = 255;
        [Category("参数信息")]
        [Description("闭运算半径,连接mesa内部断开部分,0不处理")]
        [DisplayName("闭运算")]
        [Browsable(true)]
        public double closeValue { get; set; } = 3.5;
        [Category("参数信息")]
        [Description("mesa面积占区域面积的百分比小于此值为缺陷")]
        [DisplayName("面积百分比")]
        [Browsable(true)]
        public double percent { get; set; } = 80;

        public MesaLostInfo()
        {

        }

    }
}
