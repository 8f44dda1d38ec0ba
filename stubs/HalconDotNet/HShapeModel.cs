// Stand-in for HALCON's HShapeModel (HALCON can't be had here): a shape-matching model handle.
using System;

namespace HalconDotNet
{
    public class HShapeModel
    {
        public HShapeModel() { }

        /// <summary>Loads a .shm file.</summary>
        public void ReadShapeModel(string fileName) => throw new NotImplementedException();

        /// <summary>The model edges at a pyramid level (1 = full resolution), around the origin.</summary>
        public HXLDCont GetShapeModelContours(int level) => throw new NotImplementedException();
    }
}
