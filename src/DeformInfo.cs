using HalconDotNet;
using System;

namespace NormeDor.Chip
{
    /// <summary>
    /// A region outline for deform segmentation: the contour and the pose it was taken at. The
    /// contour is moved from that pose to each die's match.
    /// </summary>
    public class DeformInfo : IDisposable
    {
        public double Row { get; set; }
        public double Col { get; set; }
        public double Angle { get; set; }
        public HXLDCont deformedContour { get; set; }

        public void Dispose()
        {
            if (deformedContour != null)
            {
                deformedContour.Dispose();
                deformedContour = null;
            }
        }
    }
}
