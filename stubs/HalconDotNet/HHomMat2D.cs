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

        /// <summary>Rigid transform (angles in radians) taking point (row1, column1) at angle1 to (row2, column2) at angle2.</summary>
        public void VectorAngleToRigid(double row1, double column1, double angle1, double row2, double column2, double angle2) => throw new NotImplementedException();
    }
}
