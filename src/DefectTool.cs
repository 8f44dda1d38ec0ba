/*
 * Declares part of a partial class with a constructor that does no setup.
 */
using System.Collections.Concurrent;
using HalconDotNet;

namespace NormeDor.Chip;

public partial class DefectTool
{
    public DefectTool()
    {
    }
}
