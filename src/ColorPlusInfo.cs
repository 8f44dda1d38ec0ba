/*
 * Defines one colour band as six gray ranges, three on R, G, B and three on H, S, V. Every range
 * defaults to the full 0..255, so a band left untouched accepts every pixel on every channel.
 */
using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// One colour band of the blob check's 颜色Plus threshold: a gray range for each of R, G, B,
    /// H, S and V. A lower bound above the upper one wraps around 255.
    /// </summary>
    public class ColorPlusInfo
    {
        /// <summary>
        /// Wrap rule, which holds for each channel: threDownR 230 with threUpR 20 selects 230..255
        /// together with 0..20, not an empty range. Equal bounds, such as 128 and 128, keep a
        /// single gray level.
        /// </summary>
        [Category("参数信息")]
        [Description("红通道阈值下限,大于上限时跨过255")]
        [DisplayName("红下限")]
        [Browsable(true)]
        public double threDownR { get; set; } = 0;
        [Category("参数信息")]
        [Description("红通道阈值上限")]
        [DisplayName("红上限")]
        [Browsable(true)]
        public double threUpR { get; set; } = 255;
        [Category("参数信息")]
        [Description("绿通道阈值下限,大于上限时跨过255")]
        [DisplayName("绿下限")]
        [Browsable(true)]
        public double threDownG { get; set; } = 0;
        [Category("参数信息")]
        [Description("绿通道阈值上限")]
        [DisplayName("绿上限")]
        [Browsable(true)]
        public double threUpG { get; set; } = 255;
        [Category("参数信息")]
        [Description("蓝通道阈值下限,大于上限时跨过255")]
        [DisplayName("蓝下限")]
        [Browsable(true)]
        public double threDownB { get; set; } = 0;
        [Category("参数信息")]
        [Description("蓝通道阈值上限")]
        [DisplayName("蓝上限")]
        [Browsable(true)]
        public double threUpB { get; set; } = 255;
        /// <summary>
        /// Hue is held on the same 0..255 scale as the other channels, with 255 as the top. A hue
        /// band that crosses the end of that scale needs the wrapped form, for example threDownH
        /// 240 with threUpH 10.
        /// </summary>
        [Category("参数信息")]
        [Description("色调H通道阈值下限,大于上限时跨过255")]
        [DisplayName("色调H下限")]
        [Browsable(true)]
        public double threDownH { get; set; } = 0;
        [Category("参数信息")]
        [Description("色调H通道阈值上限")]
        [DisplayName("色调H上限")]
        [Browsable(true)]
        public double threUpH { get; set; } = 255;
        [Category("参数信息")]
        [Description("饱和度S通道阈值下限,大于上限时跨过255")]
        [DisplayName("饱和度S下限")]
        [Browsable(true)]
        public double threDownS { get; set; } = 0;
        [Category("参数信息")]
        [Description("饱和度S通道阈值上限")]
        [DisplayName("饱和度S上限")]
        [Browsable(true)]
        public double threUpS { get; set; } = 255;
        [Category("参数信息")]
        [Description("明度V通道阈值下限,大于上限时跨过255")]
        [DisplayName("明度V下限")]
        [Browsable(true)]
        public double threDownV { get; set; } = 0;
        [Category("参数信息")]
        [Description("明度V通道阈值上限")]
        [DisplayName("明度V上限")]
        [Browsable(true)]
        public double threUpV { get; set; } = 255;
    }
}
