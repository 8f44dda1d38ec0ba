/*
 * Holds integer indices that place one item in a sorted layout: frame row and column, chipset,
 * row, column, repeat, label coordinates and frame index. Each index is a plain read-write
 * property over its own backing field.
 */
using System;

namespace NormeDor.Chip
{
    public class SortValue
    {

        int _FRI;
        int _FCI;
        int _CSI;
        int _Repeat;
        int _Row, _Column;
        int _labelX, _labelY, _frameIndex;
        public int LabelX { get => _labelX; set => _labelX = value; }
        public int LabelY { get => _labelY; set => _labelY = value; }
        public int FrameIndex { get => _frameIndex; set => _frameIndex = value; }

        public int FRI { get { return _FRI; } set { _FRI = value; } } //Frame Row Index
        public int FCI { get { return _FCI; } set { _FCI = value; } }  // Frame Column Index
        public int CSI { get { return _CSI; } set { _CSI = value; } }   //chipset index
        public int Repeat { get { return _Repeat; } set { _Repeat = value; } }  //Repeat Index
        public int Row { get { return _Row; } set { _Row = value; } }
        public int Column { get { return _Column; } set { _Column = value; } }

        /// <summary>
        /// Sets only five of the indices. Repeat, LabelX, LabelY and FrameIndex keep the default of
        /// 0 until they are assigned through their properties.
        /// </summary>
        public SortValue(int frameRowIndex, int frameColumnIndex, int chipSetIndex, int row, int column)
        {
            FRI = frameRowIndex;
            FCI = frameColumnIndex;
            CSI = chipSetIndex;
            Row = row;
            Column = column;

        }
        /// <summary>
        /// Leaves every index at 0, so each value has to be set through the properties afterwards.
        /// </summary>
        public SortValue() { }
    }



}
