// Stand-in for HALCON's HMisc (HALCON can't be had here): static geometry helpers.
using System;

namespace HalconDotNet
{
    public static class HMisc
    {
        /// <summary>
        /// Minimum and maximum distance from the segment B (rowB1, columnB1)-(rowB2, columnB2) to the infinite line
        /// through A (rowA1, columnA1)-(rowA2, columnA2), as the callers use it (DefectTool.Measure.cs, GlobalDefectTool.cs):
        /// the distances of B's end points to line A; the minimum is 0 when B crosses the line.
        /// </summary>
        public static void DistanceSl(double rowA1, double columnA1, double rowA2, double columnA2,
            double rowB1, double columnB1, double rowB2, double columnB2, out double distanceMin, out double distanceMax)
        {
            double s1 = Signed(rowB1, columnB1, rowA1, columnA1, rowA2, columnA2), s2 = Signed(rowB2, columnB2, rowA1, columnA1, rowA2, columnA2);
            distanceMax = Math.Max(Math.Abs(s1), Math.Abs(s2));
            distanceMin = s1 * s2 <= 0 ? 0 : Math.Min(Math.Abs(s1), Math.Abs(s2));
        }

        /// <summary>Signed distance to the line through two points (the distance to the point when they coincide, unsigned).</summary>
        private static double Signed(double row, double column, double row1, double column1, double row2, double column2)
        {
            double dr = row2 - row1, dc = column2 - column1, len = Math.Sqrt(dr * dr + dc * dc);
            if (len < 1e-12) return Math.Sqrt((row - row1) * (row - row1) + (column - column1) * (column - column1));
            return ((row - row1) * dc - (column - column1) * dr) / len;
        }

        /// <summary>Distance from a point to the infinite line through two points.</summary>
        public static double DistancePl(double row, double column, double row1, double column1, double row2, double column2)
            => Math.Abs(Signed(row, column, row1, column1, row2, column2));

        /// <summary>
        /// Signed angle in radians, in (-pi, pi], from the direction of line A (A1 to A2) to that of line B (B1 to B2),
        /// positive counter-clockwise on screen (rows pointing down), as phi in GenRectangle2.
        /// </summary>
        public static double AngleLl(double rowA1, double columnA1, double rowA2, double columnA2,
            double rowB1, double columnB1, double rowB2, double columnB2)
        {
            double a = Math.Atan2(-(rowA2 - rowA1), columnA2 - columnA1), b = Math.Atan2(-(rowB2 - rowB1), columnB2 - columnB1);
            double d = b - a;
            while (d > Math.PI) d -= 2 * Math.PI;
            while (d <= -Math.PI) d += 2 * Math.PI;
            return d;
        }
    }
}
