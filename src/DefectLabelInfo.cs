/*
 * Holds one defect's label coordinates, its pixel row and column and its defect id; Dispose
 * releases nothing.
 */
using System;
using System.Reflection.Metadata;

namespace NormeDor.Chip
{
    public class DefectLabelInfo : IDisposable
    {
        /// <summary>
        /// 测试结果图上标注坐标，以GDS原点为坐标系
        /// </summary>
        public Int32 labelx;
        public Int32 labely;
       
        public Int32 pixel_row;
        public Int32 pixel_col;
        public Int32 defectId;

        public void Dispose()
        {
        }
    }
}
