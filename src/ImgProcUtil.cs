using HalconDotNet;
using System;

namespace NormeDor.Chip
{
    /// <summary>
    /// Region helpers shared by the inspection.
    /// </summary>
    public static class ImgProcUtil
    {
        /// <summary>
        /// The smallest rotated rectangle around region: returns its angle in radians and gives
        /// its four corners in order around the rectangle. An empty region gives angle 0 and four
        /// corners at (0, 0).
        /// </summary>
        public static double GetRect2Point(HRegion region, out HTuple rows, out HTuple cols)
        {
            rows = new HTuple();
            cols = new HTuple();
            HRegion one = region.Union1();
            if ((double)one.Area <= 0)
            {
                one.Dispose();
                for (int i = 0; i < 4; i++)
                {
                    rows[i] = 0.0;
                    cols[i] = 0.0;
                }
                return 0;
            }
            one.SmallestRectangle2(out double row, out double col, out double phi, out double len1, out double len2);
            one.Dispose();
            // The first axis runs along phi, counted from the column axis with rows pointing
            // down, so its direction is (-sin, cos) in (row, column); the second is normal to it.
            double sin = Math.Sin(phi), cos = Math.Cos(phi);
            double[] s1 = { -1, 1, 1, -1 };
            double[] s2 = { -1, -1, 1, 1 };
            for (int i = 0; i < 4; i++)
            {
                rows[i] = row - s1[i] * len1 * sin + s2[i] * len2 * cos;
                cols[i] = col + s1[i] * len1 * cos + s2[i] * len2 * sin;
            }
            return phi;
        }
    }
}
