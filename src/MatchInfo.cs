using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// How one shape model (or threshold blob) is searched: the die match of a light channel, a
    /// part of a match-segmented region, or a template of the offset check. Angles are in degrees,
    /// angleEnd is the extent from angleStart, and minScore is a percentage.
    /// </summary>
    public class MatchInfo
    {
        [Category("参数信息")]
        [Description("是否启用此通道的匹配")]
        [DisplayName("启用")]
        [Browsable(true)]
        public bool enabled { get; set; } = true;
        [Category("参数信息")]
        [Description("匹配后角度固定为0")]
        [DisplayName("矩形定位")]
        [Browsable(true)]
        public bool useRect2 { get; set; }
        [Category("参数信息")]
        [Description("用阈值分割的最大区域中心代替模板匹配")]
        [DisplayName("阈值定位")]
        [Browsable(true)]
        public bool useThreshold { get; set; }
        [Category("参数信息")]
        [Description("如果是彩色图片，则区分颜色空间")]
        [DisplayName("图片空间")]
        [Browsable(true)]
        public ImageSpace imgspace { get; set; } = ImageSpace.原始;
        [Category("参数信息")]
        [Description("搜索起始角度(度)")]
        [DisplayName("起始角度")]
        [Browsable(true)]
        public double angleStart { get; set; } = -10;
        [Category("参数信息")]
        [Description("搜索角度范围(度),从起始角度开始")]
        [DisplayName("角度范围")]
        [Browsable(true)]
        public double angleEnd { get; set; } = 20;
        [Category("参数信息")]
        [Description("最小匹配分数,百分比0~100")]
        [DisplayName("最小分数")]
        [Browsable(true)]
        public double minScore { get; set; } = 50;
        [Category("参数信息")]
        [Description("匹配结果的最大重叠比例0~1")]
        [DisplayName("重叠")]
        [Browsable(true)]
        public double overLap { get; set; } = 0.5;
        [Category("参数信息")]
        [Description("金字塔层数,0为模板的层数")]
        [DisplayName("金字塔层数")]
        [Browsable(true)]
        public int numLevels { get; set; } = 0;
        [Category("参数信息")]
        [Description("贪婪度0~1,越大越快但可能漏匹配")]
        [DisplayName("贪婪度")]
        [Browsable(true)]
        public double greediness { get; set; } = 0.9;
        [Category("参数信息")]
        [Description("阈值定位的灰度下限")]
        [DisplayName("灰度下限")]
        [Browsable(true)]
        public double threDown { get; set; } = 128;
        [Category("参数信息")]
        [Description("阈值定位的灰度上限")]
        [DisplayName("灰度上限")]
        [Browsable(true)]
        public double threUp { get; set; } = 255;
    }
}
