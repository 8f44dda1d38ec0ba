using HalconDotNet;
using System.Collections.Generic;

namespace NormeDor.Chip
{
    /// <summary>
    /// One measurement of the measure check: the measured value in pixels and in real units, its
    /// bands, where to label it (Row, Col) and in which colour, and the regions and contours it was
    /// measured from.
    /// </summary>
    public class MeaData
    {
        public double Row { get; set; }
        public double Col { get; set; }
        public string Color { get; set; }
        public double PixelValue { get; set; }
        public double RealValue { get; set; }
        public double MaxRealValue { get; set; }
        public double MinRealValue { get; set; }
        public List<HObject> hObjects { get; set; }

        public MeaData()
        {
            hObjects = new List<HObject>();
        }
    }
}
