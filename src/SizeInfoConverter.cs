using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// Lets the property panel expand SizeInfo to its fields.
    /// </summary>
    public class SizeInfoConverter : ExpandableObjectConverter
    {
    }
}
