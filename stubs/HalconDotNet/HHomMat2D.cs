// Stand-in for HALCON's HHomMat2D (HALCON can't be had here): a 2-D affine transform.
using System;

namespace HalconDotNet
{
    public class HHomMat2D
    {
        /// <summary>Row-major 2x3: r' = M[0]*r + M[1]*c + M[2], c' = M[3]*r + M[4]*c + M[5].</summary>
        internal double[] M = { 1, 0, 0, 0, 1, 0 };

        /// <summary>The identity.</summary>
        public HHomMat2D() { }

        /// <summary>
        /// Rigid transform (angles in radians) taking point (row1, column1) at angle1 to (row2, column2) at angle2:
        /// a rotation by t = angle2 - angle1, counter-clockwise on screen with rows pointing down, so that
        /// (dr, dc) becomes (cos t*dr - sin t*dc, sin t*dr + cos t*dc) and a direction phi (along (-sin phi, cos phi),
        /// as in GenRectangle2) becomes phi + t; then the translation that moves (row1, column1) onto (row2, column2).
        /// </summary>
        public void VectorAngleToRigid(double row1, double column1, double angle1, double row2, double column2, double angle2)
        {
            double t = angle2 - angle1, co = Math.Cos(t), s = Math.Sin(t);
            M = new[] { co, -s, row2 - (co * row1 - s * column1), s, co, column2 - (s * row1 + co * column1) };
        }

        internal (double r, double c) Apply(double r, double c) => (M[0] * r + M[1] * c + M[2], M[3] * r + M[4] * c + M[5]);

        /// <summary>The inverse as a 2x3 array in the layout of M.</summary>
        internal double[] Inverse()
        {
            double det = M[0] * M[4] - M[1] * M[3];
            if (Math.Abs(det) < 1e-15) throw new InvalidOperationException("HHomMat2D is not invertible");
            double a = M[4] / det, b = -M[1] / det, c = -M[3] / det, d = M[0] / det;
            return new[] { a, b, -(a * M[2] + b * M[5]), c, d, -(c * M[2] + d * M[5]) };
        }
    }
}
