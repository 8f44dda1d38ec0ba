using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// Lets the property panel expand CutWavesInfo to its fields.
    /// </summary>
    public class CutWavesInfoConverter : ExpandableObjectConverter
    {
    }
}
