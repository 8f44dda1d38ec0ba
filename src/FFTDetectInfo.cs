/*
 * Holds the settings of the colour-difference check. It looks for patches darker than their local
 * mean by threshold, optionally cleaned by a radius step, and keeps those of at least area pixels.
 */
using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// Settings of the colour-difference check (FindFFTDefect) on the levelled die image: patches
    /// darker than their local mean by threshold and at least area pixels large.
    /// </summary>
    public class FFTDetectInfo
    {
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
        /// <summary>
        /// Only darker pixels count. Example: with a local mean of 150, a pixel at 138 is 12 darker
        /// and exceeds the default 10, while a bright spot never qualifies.
        /// </summary>
        [Category("参数信息")]
        [Description("比局部均值暗于此值为缺陷")]
        [DisplayName("阈值")]
        [Browsable(true)]
        public double threshold { get; set; } = 10;
        /// <summary>
        /// Described as an opening radius, and 0 skips it. A radius of 2 removes specks narrower
        /// than about four pixels before they can reach area.
        /// </summary>
        [Category("参数信息")]
        [Description("开运算半径,0不处理")]
        [DisplayName("开运算")]
        [Browsable(true)]
        public double erovalue { get; set; } = 0;
        [Category("参数信息")]
        [Description("缺陷最小面积")]
        [DisplayName("面积")]
        [Browsable(true)]
        public double area { get; set; } = 20;
    }
}
