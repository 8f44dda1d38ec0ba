// Stand-in for HALCON's HMeasure (HALCON can't be had here): a 1-D measure handle.
using System;

namespace HalconDotNet
{
    public class HMeasure : IDisposable
    {
        public HMeasure() { }

        /// <summary>Frees the handle; it stays usable (GenMeasureRectangle2 refills it).</summary>
        public void Dispose() { }

        /// <summary>Profile box: centre, phi in radians, half-lengths length1 (along the profile) and length2.</summary>
        public void GenMeasureRectangle2(double row, double column, double phi, double length1, double length2,
            int width, int height, string interpolation) => throw new NotImplementedException();

        /// <summary>Subpixel edges along the profile; transition "positive"/"negative"/"all", select "first"/"last"/"all".</summary>
        public void MeasurePos(HImage image, double sigma, double threshold, string transition, string select,
            out HTuple rowEdge, out HTuple columnEdge, out HTuple amplitude, out HTuple distance) => throw new NotImplementedException();
    }
}
