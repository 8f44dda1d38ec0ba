using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// One colour-space test of the blob check: the blob's mean gray in imageSpace is compared
    /// with the mean of the whole inspection region, by logicType and logicvalue.
    /// </summary>
    public class SpaceLogic
    {
        [Category("参数信息")]
        [Description("缺陷与区域在此颜色空间的灰度关系:暗、亮或相等")]
        [DisplayName("逻辑")]
        [Browsable(true)]
        public LogicType logicType { get; set; }
        [Category("参数信息")]
        [Description("比较的颜色空间,从灰度开始")]
        [DisplayName("颜色空间")]
        [Browsable(true)]
        public ImageSpace imageSpace { get; set; } = ImageSpace.灰度;
        [Category("参数信息")]
        [Description("缺陷与区域平均灰度的差值")]
        [DisplayName("差值")]
        [Browsable(true)]
        public double logicvalue { get; set; } = 0;
    }
}
