// Stand-in for HALCON's HOperatorSet (HALCON can't be had here): the one procedural operator the code calls.
using System;

namespace HalconDotNet
{
    public static class HOperatorSet
    {
        /// <summary>Searches several models (a tuple of HShapeModel handles) in image; model gives the index of each match's model.</summary>
        public static void FindShapeModels(HObject image, HTuple modelIDs, HTuple angleStart, HTuple angleExtent, HTuple minScore,
            HTuple numMatches, HTuple maxOverlap, HTuple subPixel, HTuple numLevels, HTuple greediness,
            out HTuple row, out HTuple column, out HTuple angle, out HTuple score, out HTuple model) => throw new NotImplementedException();
    }
}
