using System;
using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// Shows CutWavesInfo in the property panel as one summary line that expands to its fields.
    /// </summary>
    public class CutWavesInfoConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(CutWavesInfo))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is CutWavesInfo)
            {
                CutWavesInfo si = (CutWavesInfo)value;
                // Example: "启用:True,检测通道:1,最小高低差:3".
                return $"启用:{si.enabled},检测通道:{si.imgchannel},最小高低差:{si.minDistance}";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
