// Stand-in for HALCON's HXLDCont (HALCON can't be had here): 0..n subpixel contours.
using System;
using System.Collections.Generic;

namespace HalconDotNet
{
    public class HXLDCont : HObject
    {
        /// <summary>The contours, one (rows, cols) pair of equal-length arrays each, in order.</summary>
        internal List<(double[] rows, double[] cols)> Conts = new List<(double[] rows, double[] cols)>();

        /// <summary>No contour (0 objects).</summary>
        public HXLDCont() { }

        /// <summary>Frees the contours: 0 objects, still usable.</summary>
        public override void Dispose() { Conts.Clear(); }

        // ---- to be filled ----

        /// <summary>Replaces the contents with one contour through the points.</summary>
        public void GenContourPolygonXld(HTuple row, HTuple col) => throw new NotImplementedException();
        /// <summary>"filled" or "margin".</summary>
        public HRegion GenRegionContourXld(string mode) => throw new NotImplementedException();
        public HXLDCont AffineTransContourXld(HHomMat2D homMat2D) => throw new NotImplementedException();
        /// <summary>Reads model_contour_&lt;i&gt;.hobj.</summary>
        public void ReadObject(string fileName) => throw new NotImplementedException();
        public void FitLineContourXld(string algorithm, int maxNumPoints, int clippingEndPoints, int iterations, double clippingFactor,
            out double rowBegin, out double colBegin, out double rowEnd, out double colEnd, out double nr, out double nc, out double dist) => throw new NotImplementedException();
        public void FitCircleContourXld(string algorithm, int maxNumPoints, double maxClosureDist, int clippingEndPoints, int iterations, double clippingFactor,
            out double row, out double column, out double radius, out double startPhi, out double endPhi, out string pointOrder) => throw new NotImplementedException();
        /// <summary>length1/length2 are half-lengths.</summary>
        public void FitRectangle2ContourXld(string algorithm, int maxNumPoints, double maxClosureDist, int clippingEndPoints, int iterations, double clippingFactor,
            out double row, out double column, out double phi, out double length1, out double length2, out string pointOrder) => throw new NotImplementedException();
    }
}
