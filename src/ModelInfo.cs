/*
 * Holds one template pose, namely row, column and angle, shown read-only in the property grid;
 * LocOffsetInfo keeps a list of these for each of its two templates.
 */
using System.ComponentModel;

namespace NormeDor.Chip
{
    public class ModelInfo
    {
        [Category("1基本信息")]
        [Description("模板行")]
        [DisplayName("模板行")]
        [ReadOnly(true)]
        [Browsable(true)]
        public double ModelRow { get; set; }
        [Category("1基本信息")]
        [Description("模板列")]
        [ReadOnly(true)]
        [DisplayName("模板列")]
        [Browsable(true)]
        public double ModelColumn { get; set; }
        [Category("1基本信息")]
        [Description("模板角度")]
        [ReadOnly(true)]
        [DisplayName("模板角度")]
        [Browsable(true)]
        public double ModelAngle { get; set; }
    }
}
