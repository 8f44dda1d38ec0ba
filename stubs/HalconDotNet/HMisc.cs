// Stand-in for HALCON's HMisc (HALCON can't be had here): static geometry helpers.
using System;

namespace HalconDotNet
{
    public static class HMisc
    {
        /// <summary>Minimum and maximum distance between two segments.</summary>
        public static void DistanceSl(double rowA1, double columnA1, double rowA2, double columnA2,
            double rowB1, double columnB1, double rowB2, double columnB2, out double distanceMin, out double distanceMax) => throw new NotImplementedException();

        /// <summary>Distance from a point to the infinite line through two points.</summary>
        public static double DistancePl(double row, double column, double row1, double column1, double row2, double column2) => throw new NotImplementedException();

        /// <summary>Angle from line A to line B, in radians.</summary>
        public static double AngleLl(double rowA1, double columnA1, double rowA2, double columnA2,
            double rowB1, double columnB1, double rowB2, double columnB2) => throw new NotImplementedException();
    }
}
