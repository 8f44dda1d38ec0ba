namespace NormeDor.Chip
{
    /// <summary>
    /// A placed region of a die, kept per channel in SmallInfo.RegionTransTuple and
    /// RegionTransTupleEro. Nothing fills those lists yet, so it holds nothing.
    /// </summary>
    public class RegionTuple
    {
    }
}
