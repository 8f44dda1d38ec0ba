/*
 * Holds two pixel row and column pairs and a defect id; Dispose releases nothing.
 */
using System;

namespace NormeDor.Chip
{
    public class BackDefectInfo : IDisposable
    {
        public Int32 pixel_row1;
        public Int32 pixel_col1;
        public Int32 pixel_row2;
        public Int32 pixel_col2;
        public Int32 defectId;

        public void Dispose()
        {
        }
    }
}
