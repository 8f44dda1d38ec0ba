using System;
using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// Shows SizeInfo in the property panel as one summary line that expands to its fields.
    /// </summary>
    public class SizeInfoConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(SizeInfo))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is SizeInfo)
            {
                SizeInfo si = (SizeInfo)value;
                // Example: "启用:True,检测通道:1,灰度下限:50,灰度上限:200".
                return $"启用:{si.enabled},检测通道:{si.imgchannel},灰度下限:{si.sizeMin},灰度上限:{si.sizeMax}";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
