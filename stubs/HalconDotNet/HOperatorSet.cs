// Stand-in for HALCON's HOperatorSet (HALCON can't be had here): the one procedural operator the code calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public static class HOperatorSet
    {
        /// <summary>
        /// Searches several models (a tuple of HShapeModel handles) in image (an HImage) as HImage.FindShapeModel does;
        /// angleStart, angleExtent, minScore, subPixel and numLevels may hold one value or one per model. numMatches (0 =
        /// all) and maxOverlap apply to the matches of all models together, best first; model gives each match's model
        /// as its 0-based index in modelIDs.
        /// </summary>
        public static void FindShapeModels(HObject image, HTuple modelIDs, HTuple angleStart, HTuple angleExtent, HTuple minScore,
            HTuple numMatches, HTuple maxOverlap, HTuple subPixel, HTuple numLevels, HTuple greediness,
            out HTuple row, out HTuple column, out HTuple angle, out HTuple score, out HTuple model)
        {
            var img = image as HImage ?? throw new ArgumentException("FindShapeModels: image is not an HImage");
            Func<HTuple, int, object> at = (t, i) => t.Vals[Math.Min(i, t.Length - 1)];
            var found = new List<(double[] f, HShapeModel m)>();
            var index = new Dictionary<double[], int>();
            for (int i = 0; i < modelIDs.Length; i++)
            {
                var m = modelIDs.Vals[i] as HShapeModel ?? throw new ArgumentException("FindShapeModels: element " + i + " of modelIDs is not an HShapeModel");
                var sp = at(subPixel, i);
                foreach (var f in m.Find(img, HTuple.ToDouble(at(angleStart, i)), HTuple.ToDouble(at(angleExtent, i)), HTuple.ToDouble(at(minScore, i)),
                    (int)HTuple.ToLong(at(numLevels, i)), sp as string ?? "least_squares"))
                {
                    found.Add((f, m));
                    index[f] = i;
                }
            }
            var kept = HShapeModel.Prune(found, numMatches.I, maxOverlap.D);
            row = new HTuple(kept.Select(k => k.f[0]).ToArray());
            column = new HTuple(kept.Select(k => k.f[1]).ToArray());
            angle = new HTuple(kept.Select(k => k.f[2]).ToArray());
            score = new HTuple(kept.Select(k => k.f[3]).ToArray());
            model = new HTuple(kept.Select(k => index[k.f]).ToArray());
        }
    }
}
