namespace NormeDor.Chip
{
    /// <summary>
    /// A point in image coordinates: X is the column, Y the row.
    /// </summary>
    public class HPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
