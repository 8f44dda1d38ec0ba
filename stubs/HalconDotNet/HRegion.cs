// Stand-in for HALCON's HRegion (HALCON can't be had here): 0..n regions, each a run-length list.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public class HRegion : HObject
    {
        /// <summary>
        /// The regions, one int[] each: run triples (row, colBegin, colEnd), colEnd inclusive, sorted by row then
        /// colBegin, runs never overlapping or touching within a row (build them with Normalize). An empty region
        /// is a zero-length array. Never change an int[] in place once it is in Objs.
        /// </summary>
        internal List<int[]> Objs = new List<int[]>();

        /// <summary>No region (0 objects).</summary>
        public HRegion() { }

        /// <summary>Sorts runs by row then colBegin and merges overlapping or touching ones; runs with colEnd &lt; colBegin are dropped.</summary>
        internal static int[] Normalize(IEnumerable<(int r, int c1, int c2)> runs)
        {
            var list = runs.Where(t => t.c2 >= t.c1).ToList();
            list.Sort((a, b) => a.r != b.r ? a.r.CompareTo(b.r) : a.c1.CompareTo(b.c1));
            var res = new List<int>(list.Count * 3);
            int n = 0;
            foreach (var t in list)
            {
                if (n > 0 && res[n - 3] == t.r && t.c1 <= res[n - 1] + 1)
                {
                    if (t.c2 > res[n - 1]) res[n - 1] = t.c2;
                    continue;
                }
                res.Add(t.r); res.Add(t.c1); res.Add(t.c2);
                n += 3;
            }
            return res.ToArray();
        }

        /// <summary>Enumerates the run triples of one normalized run array.</summary>
        internal static IEnumerable<(int r, int c1, int c2)> Runs(int[] obj)
        {
            for (int i = 0; i + 2 < obj.Length; i += 3) yield return (obj[i], obj[i + 1], obj[i + 2]);
        }

        /// <summary>A region holding copies of the given run arrays (each must already be normalized), in order.</summary>
        internal static HRegion FromObjs(IEnumerable<int[]> objs)
        {
            var r = new HRegion();
            foreach (var o in objs) r.Objs.Add((int[])o.Clone());
            return r;
        }

        /// <summary>Frees the regions: 0 objects, still usable.</summary>
        public override void Dispose() { Objs.Clear(); }

        public HRegion Clone() => FromObjs(Objs);

        public int CountObj() => Objs.Count;

        /// <summary>1-based; an int or an index tuple; an empty tuple gives an empty object (0 regions).</summary>
        public HRegion SelectObj(HTuple index)
        {
            var r = new HRegion();
            foreach (var v in index.Vals)
            {
                int i = checked((int)HTuple.ToLong(v));
                if (i < 1 || i > Objs.Count) throw new ArgumentOutOfRangeException(nameof(index), "SelectObj index " + i + " out of 1.." + Objs.Count);
                r.Objs.Add((int[])Objs[i - 1].Clone());
            }
            return r;
        }

        /// <summary>The regions of this object followed by those of other.</summary>
        public HRegion ConcatObj(HRegion other) => FromObjs(Objs.Concat(other.Objs));

        /// <summary>Exactly one object holding an empty region.</summary>
        public void GenEmptyRegion()
        {
            Objs.Clear();
            Objs.Add(new int[0]);
        }

        internal static long AreaOf(int[] o)
        {
            long a = 0;
            for (int i = 0; i + 2 < o.Length; i += 3) a += o[i + 2] - o[i + 1] + 1;
            return a;
        }

        /// <summary>Centroid of one region; (0, 0) for an empty region.</summary>
        internal static (double row, double col) CenterOf(int[] o)
        {
            double a = 0, sr = 0, sc = 0;
            for (int i = 0; i + 2 < o.Length; i += 3)
            {
                double len = o[i + 2] - o[i + 1] + 1;
                a += len;
                sr += o[i] * len;
                sc += (o[i + 1] + o[i + 2]) / 2.0 * len;
            }
            return a == 0 ? (0, 0) : (sr / a, sc / a);
        }

        /// <summary>Pixel count per region (int values).</summary>
        public HTuple Area => HTuple.FromObjects(Objs.Select(o => { long a = AreaOf(o); return a <= int.MaxValue ? (object)(int)a : a; }));
        /// <summary>Centroid row per region (double values; 0 for an empty region).</summary>
        public HTuple Row => HTuple.FromObjects(Objs.Select(o => (object)CenterOf(o).row));
        /// <summary>Centroid column per region (double values; 0 for an empty region).</summary>
        public HTuple Column => HTuple.FromObjects(Objs.Select(o => (object)CenterOf(o).col));

        private int[] FirstObj()
        {
            if (Objs.Count == 0) throw new InvalidOperationException("The HRegion holds no region");
            return Objs[0];
        }

        /// <summary>Area and centroid of the first region; fails when the object holds no region.</summary>
        public double AreaCenter(out double row, out double column)
        {
            var o = FirstObj();
            (row, column) = CenterOf(o);
            return AreaOf(o);
        }

        /// <summary>Area and centroid per region.</summary>
        public HTuple AreaCenter(out HTuple row, out HTuple column)
        {
            row = Row;
            column = Column;
            return Area;
        }

        // ---- to be filled ----

        public void GenRectangle1(double row1, double column1, double row2, double column2) => throw new NotImplementedException();
        /// <summary>Rotated rectangle; length1/length2 are half-lengths, phi in radians.</summary>
        public void GenRectangle2(double row, double column, double phi, double length1, double length2) => throw new NotImplementedException();
        public void GenRegionLine(HTuple beginRow, HTuple beginCol, HTuple endRow, HTuple endCol) => throw new NotImplementedException();
        public void GenRegionPoints(HTuple rows, HTuple cols) => throw new NotImplementedException();
        public void GenRegionPolygon(HTuple rows, HTuple cols) => throw new NotImplementedException();
        public void GetRegionPoints(out HTuple rows, out HTuple cols) => throw new NotImplementedException();
        public HTuple RegionFeatures(HTuple features) => throw new NotImplementedException();
        public double Intensity(HImage image, out double deviation) => throw new NotImplementedException();
        public void SmallestRectangle1(out int row1, out int column1, out int row2, out int column2) => throw new NotImplementedException();
        public void SmallestRectangle1(out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2) => throw new NotImplementedException();
        /// <summary>Minimum-area rotated box; length1/length2 are half-lengths.</summary>
        public void SmallestRectangle2(out double row, out double column, out double phi, out double length1, out double length2) => throw new NotImplementedException();
        public HTuple DistanceRrMin(HRegion regions2, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2) => throw new NotImplementedException();
        public HRegion Connection() => throw new NotImplementedException();
        public HRegion Union1() => throw new NotImplementedException();
        public HRegion Union2(HRegion region2) => throw new NotImplementedException();
        public HRegion Intersection(HRegion region2) => throw new NotImplementedException();
        public HRegion Difference(HRegion sub) => throw new NotImplementedException();
        public HRegion FillUp() => throw new NotImplementedException();
        public HRegion ShapeTrans(string type) => throw new NotImplementedException();
        public HRegion Skeleton() => throw new NotImplementedException();
        public HRegion ClosingCircle(double radius) => throw new NotImplementedException();
        public HRegion OpeningCircle(double radius) => throw new NotImplementedException();
        public HRegion DilationCircle(double radius) => throw new NotImplementedException();
        public HRegion ErosionCircle(double radius) => throw new NotImplementedException();
        public HRegion DilationRectangle1(int width, int height) => throw new NotImplementedException();
        public HRegion OpeningRectangle1(int width, int height) => throw new NotImplementedException();
        public HRegion SelectShape(HTuple features, string operation, HTuple min, HTuple max) => throw new NotImplementedException();
        public HRegion SelectShapeStd(string shape, double percent) => throw new NotImplementedException();
        public HRegion SortRegion(HTuple sortMode, string order, string rowOrCol) => throw new NotImplementedException();
        public HRegion AffineTransRegion(HHomMat2D homMat2D, string interpolate) => throw new NotImplementedException();
        public HXLDCont GenContourRegionXld(string mode) => throw new NotImplementedException();
    }
}
