using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using GeneralAlgorithmLib.DataStruct;
using HalconDotNet;
using Sense.TypeConverters;

namespace NormeDor.Chip;

public partial class DefectTool
{
    /// <summary>
    /// Parameterless constructor sets no state; setup happens in the type's other parts.
    /// </summary>
    public DefectTool()
    {
    }
}
