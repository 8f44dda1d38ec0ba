// Stand-in for HALCON's HRegion (HALCON can't be had here): 0..n regions, each a run-length list.
using System;
using System.Collections.Generic;
using System.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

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

        // ---- run helpers ----

        internal static int Rd(double v) => (int)Math.Floor(v + 0.5);

        /// <summary>Sorts raw run triples (row, c1, c2) and merges overlapping or touching runs (fast Normalize).</summary>
        internal static int[] Pack(List<int> raw)
        {
            int n = raw.Count / 3;
            if (n == 0) return new int[0];
            var keys = new long[n];
            var idx = new int[n];
            bool sorted = true;
            for (int i = 0; i < n; i++)
            {
                keys[i] = ((long)raw[3 * i] << 32) | (uint)(raw[3 * i + 1] ^ int.MinValue);
                idx[i] = i;
                if (i > 0 && keys[i] < keys[i - 1]) sorted = false;
            }
            if (!sorted) Array.Sort(keys, idx);
            var res = new List<int>(n * 3);
            int m = 0;
            foreach (int k in idx)
            {
                int r = raw[3 * k], c1 = raw[3 * k + 1], c2 = raw[3 * k + 2];
                if (c2 < c1) continue;
                if (m > 0 && res[m - 3] == r && c1 <= res[m - 1] + 1)
                {
                    if (c2 > res[m - 1]) res[m - 1] = c2;
                    continue;
                }
                res.Add(r); res.Add(c1); res.Add(c2);
                m += 3;
            }
            return res.ToArray();
        }

        private static HRegion One(int[] o) { var r = new HRegion(); r.Objs.Add(o); return r; }
        private HRegion Map(Func<int[], int[]> f) { var r = new HRegion(); foreach (var o in Objs) r.Objs.Add(f(o)); return r; }

        /// <summary>Bounding box (inclusive); false for an empty region.</summary>
        internal static bool Bbox(int[] o, out int r1, out int c1, out int r2, out int c2)
        {
            r1 = c1 = r2 = c2 = 0;
            if (o.Length == 0) return false;
            r1 = o[0]; r2 = o[o.Length - 3]; c1 = int.MaxValue; c2 = int.MinValue;
            for (int i = 0; i < o.Length; i += 3) { if (o[i + 1] < c1) c1 = o[i + 1]; if (o[i + 2] > c2) c2 = o[i + 2]; }
            return true;
        }

        /// <summary>Per-row lookup of a run array: runs of row r are the triples [From(r), To(r)) (run indices).</summary>
        internal sealed class RowIdx
        {
            internal int R0, R1;
            private readonly int[] start;
            internal RowIdx(int[] o)
            {
                if (o.Length == 0) { R0 = 0; R1 = -1; start = new int[1]; return; }
                R0 = o[0]; R1 = o[o.Length - 3];
                start = new int[R1 - R0 + 2];
                int n = o.Length / 3, k = 0;
                for (int r = R0; r <= R1 + 1; r++)
                {
                    while (k < n && o[3 * k] < r) k++;
                    start[r - R0] = k;
                }
            }
            internal int From(int r) => r < R0 || r > R1 ? 0 : start[r - R0];
            internal int To(int r) => r < R0 || r > R1 ? 0 : start[r - R0 + 1];
        }

        /// <summary>A bitmask of a box (rows R0.., cols C0..); outside reads as false.</summary>
        internal sealed class Mask
        {
            internal int R0, C0, H, W;
            internal byte[] B;
            internal Mask(int r0, int c0, int h, int w) { R0 = r0; C0 = c0; H = h; W = w; B = new byte[(long)h * w]; }
            internal static Mask Of(int[] o, int pad)
            {
                Bbox(o, out int r1, out int c1, out int r2, out int c2);
                var m = new Mask(r1 - pad, c1 - pad, r2 - r1 + 1 + 2 * pad, c2 - c1 + 1 + 2 * pad);
                for (int i = 0; i < o.Length; i += 3)
                {
                    int b = (o[i] - m.R0) * m.W - m.C0;
                    for (int c = o[i + 1]; c <= o[i + 2]; c++) m.B[b + c] = 1;
                }
                return m;
            }
            internal bool Get(int r, int c) { r -= R0; c -= C0; return r >= 0 && r < H && c >= 0 && c < W && B[r * W + c] != 0; }
            internal int[] ToRuns()
            {
                var raw = new List<int>();
                for (int y = 0; y < H; y++)
                {
                    int b = y * W;
                    for (int x = 0; x < W; x++)
                    {
                        if (B[b + x] == 0) continue;
                        int s = x;
                        while (x + 1 < W && B[b + x + 1] != 0) x++;
                        raw.Add(y + R0); raw.Add(s + C0); raw.Add(x + C0);
                    }
                }
                return raw.ToArray();
            }
        }

        internal static int[] UnionOf(IEnumerable<int[]> objs)
        {
            var raw = new List<int>();
            foreach (var o in objs) raw.AddRange(o);
            return Pack(raw);
        }

        internal static int[] Intersect(int[] a, int[] b)
        {
            var res = new List<int>();
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (a[i] < b[j]) { i += 3; continue; }
                if (b[j] < a[i]) { j += 3; continue; }
                int lo = Math.Max(a[i + 1], b[j + 1]), hi = Math.Min(a[i + 2], b[j + 2]);
                if (lo <= hi) { res.Add(a[i]); res.Add(lo); res.Add(hi); }
                if (a[i + 2] < b[j + 2]) i += 3; else j += 3;
            }
            return res.ToArray();
        }

        internal static int[] Subtract(int[] a, int[] b)
        {
            var res = new List<int>(a.Length);
            int j = 0;
            for (int i = 0; i < a.Length; i += 3)
            {
                int r = a[i], cur = a[i + 1], end = a[i + 2];
                while (j < b.Length && (b[j] < r || (b[j] == r && b[j + 2] < cur))) j += 3;
                for (int k = j; k < b.Length && b[k] == r && b[k + 1] <= end; k += 3)
                {
                    if (b[k + 1] > cur) { res.Add(r); res.Add(cur); res.Add(b[k + 1] - 1); }
                    cur = Math.Max(cur, b[k + 2] + 1);
                }
                if (cur <= end) { res.Add(r); res.Add(cur); res.Add(end); }
            }
            return res.ToArray();
        }

        /// <summary>Labels the runs into connected components (8- or 4-neighbourhood), numbered in order of first run.</summary>
        internal static int[] Label(int[] o, bool conn8, out int count)
        {
            int n = o.Length / 3, k8 = conn8 ? 1 : 0;
            var parent = new int[n];
            for (int i = 0; i < n; i++) parent[i] = i;
            int Find(int x) { while (parent[x] != x) { parent[x] = parent[parent[x]]; x = parent[x]; } return x; }
            int s0 = 0, e0 = 0, prevRow = int.MinValue, idx = 0;
            while (idx < n)
            {
                int r = o[3 * idx], s = idx;
                while (idx < n && o[3 * idx] == r) idx++;
                if (prevRow == r - 1)
                {
                    int p = s0;
                    for (int k = s; k < idx; k++)
                    {
                        int a1 = o[3 * k + 1] - k8, a2 = o[3 * k + 2] + k8;
                        while (p < e0 && o[3 * p + 2] < a1) p++;
                        for (int q = p; q < e0 && o[3 * q + 1] <= a2; q++)
                        {
                            int x = Find(k), y = Find(q);
                            if (x != y) { if (x < y) parent[y] = x; else parent[x] = y; }
                        }
                    }
                }
                s0 = s; e0 = idx; prevRow = r;
            }
            var lab = new int[n];
            var map = new Dictionary<int, int>();
            count = 0;
            for (int i = 0; i < n; i++)
            {
                int root = Find(i);
                if (!map.TryGetValue(root, out int l)) { l = count++; map[root] = l; }
                lab[i] = l;
            }
            return lab;
        }

        internal static List<int[]> Components(int[] o, bool conn8)
        {
            var lab = Label(o, conn8, out int cnt);
            var lists = new List<int>[cnt];
            for (int i = 0; i < cnt; i++) lists[i] = new List<int>();
            for (int i = 0; i < lab.Length; i++) { var l = lists[lab[i]]; l.Add(o[3 * i]); l.Add(o[3 * i + 1]); l.Add(o[3 * i + 2]); }
            return lists.Select(l => l.ToArray()).ToList();
        }

        /// <summary>The holes of a region (4-connected background parts not reaching outside), each as runs.</summary>
        internal static List<int[]> Holes(int[] o)
        {
            var holes = new List<int[]>();
            if (!Bbox(o, out int r1, out int c1, out int r2, out int c2)) return holes;
            var ri = new RowIdx(o);
            var raw = new List<int>();
            for (int r = r1 - 1; r <= r2 + 1; r++)
            {
                int cur = c1 - 1;
                for (int k = ri.From(r); k < ri.To(r); k++)
                {
                    if (o[3 * k + 1] > cur) { raw.Add(r); raw.Add(cur); raw.Add(o[3 * k + 1] - 1); }
                    cur = o[3 * k + 2] + 1;
                }
                if (cur <= c2 + 1) { raw.Add(r); raw.Add(cur); raw.Add(c2 + 1); }
            }
            var bg = raw.ToArray();
            foreach (var comp in Components(bg, false))
            {
                bool outside = false;
                for (int i = 0; i < comp.Length && !outside; i += 3)
                    outside = comp[i] == r1 - 1 || comp[i] == r2 + 1 || comp[i + 1] == c1 - 1 || comp[i + 2] == c2 + 1;
                if (!outside) holes.Add(comp);
            }
            return holes;
        }

        // ---- structuring elements and morphology: an element is rows (dr, dcLo, dcHi) ----

        private static List<(int dr, int lo, int hi)> Disc(double radius)
        {
            var se = new List<(int, int, int)>();
            int R = (int)Math.Floor(radius + 1e-9);
            for (int dr = -R; dr <= R; dr++)
            {
                double q = radius * radius - dr * dr;
                if (q < 0) continue;
                int w = (int)Math.Floor(Math.Sqrt(q) + 1e-9);
                se.Add((dr, -w, w));
            }
            if (se.Count == 0) se.Add((0, 0, 0));
            return se;
        }

        private static List<(int dr, int lo, int hi)> Rect(int width, int height)
        {
            width = Math.Max(width, 1); height = Math.Max(height, 1);
            int lo = -(width - 1) / 2, hi = lo + width - 1, r0 = -(height - 1) / 2;
            var se = new List<(int, int, int)>();
            for (int dr = r0; dr < r0 + height; dr++) se.Add((dr, lo, hi));
            return se;
        }

        /// <summary>{a + b : a in o, b in se}, built row by row.</summary>
        private static int[] Dilate(int[] o, List<(int dr, int lo, int hi)> se)
        {
            if (o.Length == 0) return o;
            var ri = new RowIdx(o);
            int dmin = se.Min(t => t.dr), dmax = se.Max(t => t.dr);
            var res = new List<int>(o.Length * 2);
            var k1 = new List<int>(); var k2 = new List<int>();
            int[] a1 = new int[16], a2 = new int[16];
            for (int r = ri.R0 + dmin; r <= ri.R1 + dmax; r++)
            {
                int n = 0;
                foreach (var (dr, lo, hi) in se)
                {
                    int rr = r - dr;
                    for (int k = ri.From(rr); k < ri.To(rr); k++)
                    {
                        if (n == a1.Length) { Array.Resize(ref a1, 2 * n); Array.Resize(ref a2, 2 * n); }
                        a1[n] = o[3 * k + 1] + lo; a2[n] = o[3 * k + 2] + hi; n++;
                    }
                }
                if (n == 0) continue;
                Array.Sort(a1, a2, 0, n);
                int cs = a1[0], ce = a2[0];
                for (int i = 1; i < n; i++)
                {
                    if (a1[i] <= ce + 1) { if (a2[i] > ce) ce = a2[i]; continue; }
                    res.Add(r); res.Add(cs); res.Add(ce);
                    cs = a1[i]; ce = a2[i];
                }
                res.Add(r); res.Add(cs); res.Add(ce);
            }
            return res.ToArray();
        }

        /// <summary>{x : x + se inside o}.</summary>
        private static int[] Erode(int[] o, List<(int dr, int lo, int hi)> se)
        {
            if (o.Length == 0) return o;
            var ri = new RowIdx(o);
            int dmin = se.Min(t => t.dr), dmax = se.Max(t => t.dr);
            var raw = new List<int>();
            var cur = new List<int>();
            var nxt = new List<int>();
            for (int r = ri.R0 - dmin; r <= ri.R1 - dmax; r++)
            {
                cur.Clear();
                bool first = true;
                foreach (var (dr, lo, hi) in se)
                {
                    int rr = r + dr;
                    nxt.Clear();
                    if (first)
                    {
                        for (int k = ri.From(rr); k < ri.To(rr); k++)
                            if (o[3 * k + 2] - hi >= o[3 * k + 1] - lo) { nxt.Add(o[3 * k + 1] - lo); nxt.Add(o[3 * k + 2] - hi); }
                        first = false;
                    }
                    else
                    {
                        int p = 0, k = ri.From(rr), ke = ri.To(rr);
                        while (p < cur.Count && k < ke)
                        {
                            int a1 = o[3 * k + 1] - lo, a2 = o[3 * k + 2] - hi;
                            if (a2 < a1) { k++; continue; }
                            int l = Math.Max(a1, cur[p]), h = Math.Min(a2, cur[p + 1]);
                            if (l <= h) { nxt.Add(l); nxt.Add(h); }
                            if (a2 < cur[p + 1]) k++; else p += 2;
                        }
                    }
                    var t = cur; cur = nxt; nxt = t;
                    if (cur.Count == 0) break;
                }
                for (int p = 0; p < cur.Count; p += 2) { raw.Add(r); raw.Add(cur[p]); raw.Add(cur[p + 1]); }
            }
            return Pack(raw);
        }

        // ---- geometry helpers (pixel centres at integer coordinates; an angle phi points along (-sin phi, cos phi)) ----

        internal static double NormPhi(double phi)
        {
            while (phi > Math.PI / 2) phi -= Math.PI;
            while (phi <= -Math.PI / 2) phi += Math.PI;
            return phi;
        }

        internal static List<(double r, double c)> Hull(IEnumerable<(double r, double c)> points)
        {
            var p = points.Distinct().OrderBy(t => t.r).ThenBy(t => t.c).ToList();
            if (p.Count < 3) return p;
            double Cross((double r, double c) o, (double r, double c) a, (double r, double c) b) => (a.r - o.r) * (b.c - o.c) - (a.c - o.c) * (b.r - o.r);
            var h = new (double r, double c)[2 * p.Count];
            int k = 0;
            for (int i = 0; i < p.Count; i++) { while (k >= 2 && Cross(h[k - 2], h[k - 1], p[i]) <= 0) k--; h[k++] = p[i]; }
            for (int i = p.Count - 2, t = k + 1; i >= 0; i--) { while (k >= t && Cross(h[k - 2], h[k - 1], p[i]) <= 0) k--; h[k++] = p[i]; }
            return h.Take(k - 1).ToList();
        }

        /// <summary>Minimum-area enclosing rectangle of points: centre, phi in (-pi/2, pi/2] along length1, half-lengths length1 &gt;= length2.</summary>
        internal static (double r, double c, double phi, double l1, double l2) MinAreaRect(IEnumerable<(double r, double c)> points)
        {
            var h = Hull(points);
            if (h.Count == 0) return (0, 0, 0, 0, 0);
            if (h.Count == 1) return (h[0].r, h[0].c, 0, 0, 0);
            double bestA = double.MaxValue, bestPhi = 0;
            (double r, double c, double phi, double l1, double l2) best = (0, 0, 0, 0, 0);
            for (int i = 0; i < h.Count; i++)
            {
                var a = h[i]; var b = h[(i + 1) % h.Count];
                double dr = b.r - a.r, dc = b.c - a.c, len = Math.Sqrt(dr * dr + dc * dc);
                if (len < 1e-12) continue;
                double ur = dr / len, uc = dc / len, vr = -uc, vc = ur;
                double mu0 = double.MaxValue, mu1 = double.MinValue, mv0 = double.MaxValue, mv1 = double.MinValue;
                foreach (var p in h)
                {
                    double pu = p.r * ur + p.c * uc, pv = p.r * vr + p.c * vc;
                    mu0 = Math.Min(mu0, pu); mu1 = Math.Max(mu1, pu); mv0 = Math.Min(mv0, pv); mv1 = Math.Max(mv1, pv);
                }
                double area = (mu1 - mu0) * (mv1 - mv0);
                double cu = (mu0 + mu1) / 2, cv = (mv0 + mv1) / 2;
                double l1 = (mu1 - mu0) / 2, l2 = (mv1 - mv0) / 2, dirR = ur, dirC = uc;
                if (l2 > l1) { (l1, l2) = (l2, l1); dirR = vr; dirC = vc; }
                double phi = NormPhi(Math.Atan2(-dirR, dirC));
                if (Math.Abs(phi - Math.PI / 2) < 1e-12) phi = Math.PI / 2;
                if (Math.Abs(phi) < 1e-12) phi = 0;
                bool better = area < bestA - 1e-9 * Math.Max(1, bestA) || (area <= bestA + 1e-9 * Math.Max(1, bestA) && Math.Abs(phi) < Math.Abs(bestPhi) - 1e-12);
                if (better)
                {
                    bestA = Math.Min(bestA, area); bestPhi = phi;
                    best = (cu * ur + cv * vr, cu * uc + cv * vc, phi, l1, l2);
                }
            }
            return best;
        }

        /// <summary>The leftmost and rightmost pixel centre of each row: enough for hulls and extreme distances.</summary>
        private static IEnumerable<(double r, double c)> EndPoints(int[] o)
        {
            for (int i = 0; i < o.Length;)
            {
                int r = o[i], c1 = o[i + 1], j = i;
                while (j + 3 < o.Length && o[j + 3] == r) j += 3;
                yield return (r, c1);
                if (o[j + 2] != c1) yield return (r, o[j + 2]);
                i = j + 3;
            }
        }

        /// <summary>Pixels of a convex polygon, boundary included.</summary>
        private static int[] FillConvex(List<(double r, double c)> poly)
        {
            var raw = new List<int>();
            if (poly.Count == 0) return new int[0];
            const double eps = 1e-7;
            int rA = (int)Math.Ceiling(poly.Min(p => p.r) - eps), rB = (int)Math.Floor(poly.Max(p => p.r) + eps);
            for (int r = rA; r <= rB; r++)
            {
                double lo = double.MaxValue, hi = double.MinValue;
                for (int i = 0; i < poly.Count; i++)
                {
                    var a = poly[i]; var b = poly[(i + 1) % poly.Count];
                    if (Math.Abs(a.r - b.r) < 1e-12)
                    {
                        if (Math.Abs(a.r - r) <= eps) { lo = Math.Min(lo, Math.Min(a.c, b.c)); hi = Math.Max(hi, Math.Max(a.c, b.c)); }
                        continue;
                    }
                    if (r < Math.Min(a.r, b.r) - eps || r > Math.Max(a.r, b.r) + eps) continue;
                    double t = Math.Max(0, Math.Min(1, (r - a.r) / (b.r - a.r)));
                    double c = a.c + t * (b.c - a.c);
                    lo = Math.Min(lo, c); hi = Math.Max(hi, c);
                }
                if (poly.Count == 1 && Math.Abs(poly[0].r - r) <= eps) lo = hi = poly[0].c;
                if (lo > hi) continue;
                raw.Add(r); raw.Add((int)Math.Ceiling(lo - eps)); raw.Add((int)Math.Floor(hi + eps));
            }
            return Pack(raw);
        }

        /// <summary>Adds the pixels of a digital line (Bresenham between rounded end points) to raw.</summary>
        internal static void AddLine(List<int> raw, int r0, int c0, int r1, int c1)
        {
            int dr = Math.Abs(r1 - r0), dc = Math.Abs(c1 - c0), sr = r0 < r1 ? 1 : -1, sc = c0 < c1 ? 1 : -1, err = dc - dr;
            while (true)
            {
                raw.Add(r0); raw.Add(c0); raw.Add(c0);
                if (r0 == r1 && c0 == c1) break;
                int e2 = 2 * err;
                if (e2 > -dr) { err -= dr; c0 += sc; }
                if (e2 < dc) { err += dc; r0 += sr; }
            }
        }

        // ---- creation ----

        /// <summary>Axis-aligned rectangle of the pixels from (row1, column1) to (row2, column2), both included.</summary>
        public void GenRectangle1(double row1, double column1, double row2, double column2)
        {
            int r1 = Rd(Math.Min(row1, row2)), r2 = Rd(Math.Max(row1, row2)), c1 = Rd(Math.Min(column1, column2)), c2 = Rd(Math.Max(column1, column2));
            var raw = new List<int>();
            for (int r = r1; r <= r2; r++) { raw.Add(r); raw.Add(c1); raw.Add(c2); }
            Objs.Clear();
            Objs.Add(raw.ToArray());
        }

        /// <summary>
        /// Rotated rectangle; length1/length2 are half-lengths, phi in radians, counter-clockwise with rows pointing
        /// down: the length1 axis points along (-sin phi, cos phi). Holds the pixel centres inside the rectangle.
        /// </summary>
        public void GenRectangle2(double row, double column, double phi, double length1, double length2)
        {
            Objs.Clear();
            Objs.Add(Rect2Runs(row, column, phi, Math.Abs(length1), Math.Abs(length2)));
        }

        internal static int[] Rect2Runs(double row, double column, double phi, double l1, double l2)
        {
            const double eps = 1e-6;
            double s = Math.Sin(phi), co = Math.Cos(phi);
            if (Math.Abs(s) < 1e-12) s = 0;
            if (Math.Abs(co) < 1e-12) co = 0;
            double ext = l1 * Math.Abs(s) + l2 * Math.Abs(co);
            var raw = new List<int>();
            for (int r = (int)Math.Ceiling(row - ext - eps); r <= (int)Math.Floor(row + ext + eps); r++)
            {
                double dr = r - row, lo = double.MinValue, hi = double.MaxValue;
                // |-dr*s + dc*co| <= l1 and |dr*co + dc*s| <= l2
                void Slab(double a, double b, double l)
                {
                    if (a == 0) { if (Math.Abs(b) > l + eps) { lo = 1; hi = 0; } return; }
                    double x1 = (-l - b) / a, x2 = (l - b) / a;
                    lo = Math.Max(lo, Math.Min(x1, x2)); hi = Math.Min(hi, Math.Max(x1, x2));
                }
                Slab(co, -dr * s, l1);
                Slab(s, dr * co, l2);
                if (lo > hi + 2 * eps) continue;
                int c1 = (int)Math.Ceiling(column + lo - eps), c2 = (int)Math.Floor(column + hi + eps);
                if (c1 <= c2) { raw.Add(r); raw.Add(c1); raw.Add(c2); }
            }
            return raw.ToArray();
        }

        /// <summary>The pixel line from the rounded begin point to the rounded end point (first element of each tuple).</summary>
        public void GenRegionLine(HTuple beginRow, HTuple beginCol, HTuple endRow, HTuple endCol)
        {
            var raw = new List<int>();
            AddLine(raw, Rd(beginRow.D), Rd(beginCol.D), Rd(endRow.D), Rd(endCol.D));
            Objs.Clear();
            Objs.Add(Pack(raw));
        }

        /// <summary>One region of the given (rounded) points.</summary>
        public void GenRegionPoints(HTuple rows, HTuple cols)
        {
            var rr = rows.DArr; var cc = cols.DArr;
            var raw = new List<int>();
            for (int i = 0; i < Math.Min(rr.Length, cc.Length); i++) { int c = Rd(cc[i]); raw.Add(Rd(rr[i])); raw.Add(c); raw.Add(c); }
            Objs.Clear();
            Objs.Add(Pack(raw));
        }

        /// <summary>The outline of the polygon: pixel lines between consecutive points (not closed automatically).</summary>
        public void GenRegionPolygon(HTuple rows, HTuple cols)
        {
            var rr = rows.DArr; var cc = cols.DArr;
            int n = Math.Min(rr.Length, cc.Length);
            var raw = new List<int>();
            for (int i = 0; i < n; i++)
            {
                int j = Math.Min(i + 1, n - 1);
                AddLine(raw, Rd(rr[i]), Rd(cc[i]), Rd(rr[j]), Rd(cc[j]));
            }
            Objs.Clear();
            Objs.Add(Pack(raw));
        }

        /// <summary>
        /// Reads a region file. The stand-in's format is an image (tif, png, bmp, ... decoded with ImageSharp as
        /// 8-bit grey): the region is its nonzero pixels, one object.
        /// </summary>
        public void ReadRegion(string fileName)
        {
            var raw = new List<int>();
            using (var img = Image.Load<L8>(fileName))
            {
                int w = img.Width, h = img.Height;
                img.ProcessPixelRows(acc =>
                {
                    for (int y = 0; y < h; y++)
                    {
                        var row = acc.GetRowSpan(y);
                        for (int x = 0; x < w; x++)
                        {
                            if (row[x].PackedValue == 0) continue;
                            int s = x;
                            while (x + 1 < w && row[x + 1].PackedValue != 0) x++;
                            raw.Add(y); raw.Add(s); raw.Add(x);
                        }
                    }
                });
            }
            Objs.Clear();
            Objs.Add(raw.ToArray());
        }

        /// <summary>All pixels of the first region, row by row, as int tuples (empty when there is no region).</summary>
        public void GetRegionPoints(out HTuple rows, out HTuple cols)
        {
            rows = new HTuple(); cols = new HTuple();
            if (Objs.Count == 0) return;
            var o = Objs[0];
            var rl = new List<object>(); var cl = new List<object>();
            for (int i = 0; i < o.Length; i += 3)
                for (int c = o[i + 1]; c <= o[i + 2]; c++) { rl.Add(o[i]); cl.Add(c); }
            rows = HTuple.FromObjects(rl); cols = HTuple.FromObjects(cl);
        }

        // ---- features ----

        /// <summary>Lazily computed shape data of one region.</summary>
        private sealed class Shape
        {
            readonly int[] o;
            internal Shape(int[] obj) { o = obj; }
            double? area;
            (double r, double c)? ctr;
            (double r, double c, double phi, double l1, double l2)? rect2;
            List<(double[] r, double[] c)> outer;
            List<int[]> holes;
            (double mean, double dev)? dist;
            (double ra, double rb, double phi)? ell;

            internal double Area => area ?? (area = AreaOf(o)).Value;
            internal (double r, double c) Ctr => ctr ?? (ctr = CenterOf(o)).Value;
            internal (double r, double c, double phi, double l1, double l2) Rect2 => rect2 ?? (rect2 = MinAreaRect(EndPoints(o))).Value;
            internal List<int[]> HoleList => holes ?? (holes = Holes(o));
            internal List<(double[] r, double[] c)> Outer => outer ?? (outer = Components(o, true).Select(cp => BorderLoops(cp, false)[0]).ToList());

            /// <summary>
            /// Contour length of the outer borders: the length of the pixel-edge loop after a moving average over 5
            /// corner points (3 for short loops), which removes the staircase (a digital disc gets compactness ~1).
            /// </summary>
            internal double ContLength()
            {
                double L = 0;
                foreach (var (r, c) in Outer)
                {
                    int n = r.Length - 1, k = n >= 64 ? 2 : n >= 12 ? 1 : 0;
                    var sr = new double[n]; var sc = new double[n];
                    for (int i = 0; i < n; i++)
                    {
                        for (int j = -k; j <= k; j++) { int q = ((i + j) % n + n) % n; sr[i] += r[q]; sc[i] += c[q]; }
                        sr[i] /= 2 * k + 1; sc[i] /= 2 * k + 1;
                    }
                    for (int i = 0; i < n; i++) { int j = (i + 1) % n; L += Math.Sqrt((sr[j] - sr[i]) * (sr[j] - sr[i]) + (sc[j] - sc[i]) * (sc[j] - sc[i])); }
                }
                return L;
            }

            /// <summary>Mean and deviation of the distance from the centre to the outer border (edge midpoints).</summary>
            internal (double mean, double dev) Dist()
            {
                if (dist.HasValue) return dist.Value;
                var (cr, cc) = Ctr;
                double s = 0, s2 = 0; int n = 0;
                foreach (var (r, c) in Outer)
                    for (int i = 0; i + 1 < r.Length; i++)
                    {
                        double dr = (r[i] + r[i + 1]) / 2 - cr, dc = (c[i] + c[i + 1]) / 2 - cc, d = Math.Sqrt(dr * dr + dc * dc);
                        s += d; s2 += d * d; n++;
                    }
                if (n == 0) return (dist = (0, 0)).Value;
                double m = s / n;
                return (dist = (m, Math.Sqrt(Math.Max(0, s2 / n - m * m)))).Value;
            }

            /// <summary>Ellipse with the same second moments: half-axes ra &gt;= rb and the orientation of ra.</summary>
            internal (double ra, double rb, double phi) Ellipse()
            {
                if (ell.HasValue) return ell.Value;
                var (cr, cc) = Ctr;
                double a = Area, mrr = 0, mcc = 0, mrc = 0;
                for (int i = 0; i < o.Length; i += 3)
                {
                    double r = o[i] - cr, c1 = o[i + 1] - cc, c2 = o[i + 2] - cc, n = c2 - c1 + 1;
                    double sc = n * (c1 + c2) / 2, scc = (c2 * (c2 + 1) * (2 * c2 + 1) - (c1 - 1) * c1 * (2 * c1 - 1)) / 6;
                    mrr += n * r * r; mcc += scc; mrc += r * sc;
                }
                if (a == 0) return (ell = (0, 0, 0)).Value;
                mrr /= a; mcc /= a; mrc /= a;
                double t = Math.Sqrt((mrr - mcc) * (mrr - mcc) / 4 + mrc * mrc), l1 = (mrr + mcc) / 2 + t, l2 = Math.Max(0, (mrr + mcc) / 2 - t);
                double th = 0.5 * Math.Atan2(2 * mrc, mrr - mcc); // major axis along (cos th, sin th) in (row, col)
                return (ell = (2 * Math.Sqrt(l1), 2 * Math.Sqrt(l2), NormPhi(Math.Atan2(-Math.Cos(th), Math.Sin(th))))).Value;
            }

            internal double Get(string name)
            {
                Bbox(o, out int r1, out int c1, out int r2, out int c2);
                bool empty = o.Length == 0;
                switch (name)
                {
                    case "area": return Area;
                    case "row": return Ctr.r;
                    case "column": return Ctr.c;
                    case "row1": return r1;
                    case "column1": return c1;
                    case "row2": return r2;
                    case "column2": return c2;
                    case "width": return empty ? 0 : c2 - c1 + 1;
                    case "height": return empty ? 0 : r2 - r1 + 1;
                    case "rect2_len1": return Rect2.l1;
                    case "rect2_len2": return Rect2.l2;
                    case "rect2_phi": return Rect2.phi;
                    case "ra": return Ellipse().ra;
                    case "rb": return Ellipse().rb;
                    case "phi": return Ellipse().phi;
                    case "anisometry": { var e = Ellipse(); return e.rb == 0 ? 0 : e.ra / e.rb; }
                    case "holes_num": return HoleList.Count;
                    case "area_holes": return HoleList.Sum(h => (double)AreaOf(h));
                    case "connect_num": { if (empty) return 0; Label(o, true, out int cn); return cn; }
                    case "euler_number": { if (empty) return 0; Label(o, true, out int cn2); return cn2 - HoleList.Count; }
                    case "contlength": return ContLength();
                    case "outer_radius":
                    case "circularity":
                        {
                            if (empty) return 0;
                            var (cr, cc) = Ctr;
                            double max = EndPoints(o).Max(p => (p.r - cr) * (p.r - cr) + (p.c - cc) * (p.c - cc));
                            if (name == "outer_radius") return Math.Sqrt(max);
                            return max == 0 ? 1 : Math.Min(1, Area / (max * Math.PI));
                        }
                    case "max_diameter":
                        {
                            var h = Hull(EndPoints(o)); double m = 0;
                            for (int i = 0; i < h.Count; i++) for (int j = i + 1; j < h.Count; j++) m = Math.Max(m, (h[i].r - h[j].r) * (h[i].r - h[j].r) + (h[i].c - h[j].c) * (h[i].c - h[j].c));
                            return Math.Sqrt(m);
                        }
                    case "compactness": { if (empty) return 0; double L = ContLength(); return Math.Max(1, L * L / (4 * Math.PI * Area)); }
                    case "convexity": return empty ? 0 : Area / AreaOf(FillConvex(Hull(EndPoints(o))));
                    case "dist_mean": return Dist().mean;
                    case "dist_deviation": return Dist().dev;
                    case "roundness": { if (empty) return 0; var d = Dist(); return d.mean == 0 ? 1 : 1 - d.dev / d.mean; }
                    case "rectangularity":
                        {
                            if (empty) return 0;
                            // The rectangle with the region's centre and second moments (a rectangle of half-length a has variance a^2/3).
                            var e = Ellipse();
                            var rect = Rect2Runs(Ctr.r, Ctr.c, e.phi, e.ra / 2 * Math.Sqrt(3), e.rb / 2 * Math.Sqrt(3));
                            double diff = AreaOf(Subtract(o, rect)) + AreaOf(Subtract(rect, o));
                            return Math.Max(0, 1 - diff / Area);
                        }
                    default: throw new ArgumentException("Unknown region feature: " + name);
                }
            }
        }

        /// <summary>
        /// One value per region and feature (doubles), region by region: all features of region 1, then of region 2...
        /// Supports area, row, column, row1, column1, row2, column2, width, height, circularity, compactness, contlength,
        /// convexity, rectangularity, roundness, dist_mean, dist_deviation, rect2_len1, rect2_len2, rect2_phi (radians,
        /// (-pi/2, pi/2]), ra, rb, phi, anisometry, holes_num, area_holes, connect_num, euler_number, outer_radius, max_diameter.
        /// </summary>
        public HTuple RegionFeatures(HTuple features)
        {
            var names = features.SArr;
            var res = new List<object>();
            foreach (var o in Objs)
            {
                var s = new Shape(o);
                foreach (var n in names) res.Add(s.Get(n));
            }
            return HTuple.FromObjects(res);
        }

        /// <summary>Keeps the regions whose features lie in [min, max] (all features for "and", any for "or"); min/max broadcast.</summary>
        public HRegion SelectShape(HTuple features, string operation, HTuple min, HTuple max)
        {
            var names = features.SArr;
            var lo = min.DArr; var hi = max.DArr;
            bool and = operation != "or";
            var r = new HRegion();
            foreach (var o in Objs)
            {
                var s = new Shape(o);
                bool keep = and;
                for (int i = 0; i < names.Length; i++)
                {
                    double v = s.Get(names[i]);
                    bool ok = v >= lo[lo.Length == 1 ? 0 : i] && v <= hi[hi.Length == 1 ? 0 : i];
                    if (and && !ok) { keep = false; break; }
                    if (!and && ok) { keep = true; break; }
                }
                if (keep) r.Objs.Add(o);
            }
            return r;
        }

        /// <summary>"max_area": the largest region (the first of equal ones); percent is not used.</summary>
        public HRegion SelectShapeStd(string shape, double percent)
        {
            if (shape != "max_area") throw new ArgumentException("SelectShapeStd supports only max_area");
            var r = new HRegion();
            if (Objs.Count == 0) return r;
            int best = 0;
            for (int i = 1; i < Objs.Count; i++) if (AreaOf(Objs[i]) > AreaOf(Objs[best])) best = i;
            r.Objs.Add(Objs[best]);
            return r;
        }

        /// <summary>
        /// "first_point": sorts by the region's first pixel (top row, leftmost in it); rowOrCol "row" compares row then
        /// column, "column" column then row; order "true" ascending, "false" descending. Empty regions sort first.
        /// </summary>
        public HRegion SortRegion(HTuple sortMode, string order, string rowOrCol)
        {
            var mode = sortMode.S;
            if (mode != "first_point") throw new ArgumentException("SortRegion supports only first_point");
            (long a, long b) Key(int[] o)
            {
                if (o.Length == 0) return (long.MinValue, long.MinValue);
                return rowOrCol == "column" ? (o[1], o[0]) : (o[0], o[1]);
            }
            var list = Objs.Select((o, i) => (o, i, k: Key(o))).ToList();
            int sign = order == "false" ? -1 : 1;
            list.Sort((x, y) => { int c = x.k.a != y.k.a ? x.k.a.CompareTo(y.k.a) : x.k.b.CompareTo(y.k.b); return c != 0 ? sign * c : x.i.CompareTo(y.i); });
            return FromObjs(list.Select(t => t.o));
        }

        /// <summary>Mean and standard deviation of the image's first plane over the first region (inside the image and its domain).</summary>
        public double Intensity(HImage image, out double deviation)
        {
            var o = FirstObj();
            deviation = 0;
            if (image.Planes.Length == 0) return 0;
            var px = image.Planes[0];
            int w = image.Width, h = image.Height;
            if (image.Domain != null) o = Intersect(o, image.Domain);
            double s = 0, s2 = 0; long n = 0;
            for (int i = 0; i < o.Length; i += 3)
            {
                int r = o[i];
                if (r < 0 || r >= h) continue;
                int c1 = Math.Max(o[i + 1], 0), c2 = Math.Min(o[i + 2], w - 1), b = r * w;
                for (int c = c1; c <= c2; c++) { double g = px[b + c]; s += g; s2 += g * g; }
                if (c2 >= c1) n += c2 - c1 + 1;
            }
            if (n == 0) return 0;
            double m = s / n;
            deviation = Math.Sqrt(Math.Max(0, s2 / n - m * m));
            return m;
        }

        /// <summary>Bounding box of the first region (all 0 for an empty region).</summary>
        public void SmallestRectangle1(out int row1, out int column1, out int row2, out int column2)
        {
            Bbox(FirstObj(), out row1, out column1, out row2, out column2);
        }

        /// <summary>Bounding box per region.</summary>
        public void SmallestRectangle1(out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            row1 = new HTuple(); column1 = new HTuple(); row2 = new HTuple(); column2 = new HTuple();
            int k = 0;
            foreach (var o in Objs)
            {
                Bbox(o, out int r1, out int c1, out int r2, out int c2);
                row1[k] = r1; column1[k] = c1; row2[k] = r2; column2[k] = c2; k++;
            }
        }

        /// <summary>
        /// Minimum-area rotated box of the first region's pixel centres; length1/length2 are half-lengths (length1 &gt;= length2),
        /// phi in (-pi/2, pi/2] is the direction of length1. A one-pixel region gives lengths 0.
        /// </summary>
        public void SmallestRectangle2(out double row, out double column, out double phi, out double length1, out double length2)
        {
            (row, column, phi, length1, length2) = MinAreaRect(EndPoints(FirstObj()));
        }

        /// <summary>Minimum pixel-centre distance between region i and region i of regions2 (or its only region), with the two closest pixels.</summary>
        public HTuple DistanceRrMin(HRegion regions2, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            var dist = new HTuple();
            row1 = new HTuple(); column1 = new HTuple(); row2 = new HTuple(); column2 = new HTuple();
            for (int k = 0; k < Objs.Count; k++)
            {
                var a = Objs[k];
                var b = regions2.Objs[regions2.Objs.Count == 1 ? 0 : k];
                if (a.Length == 0 || b.Length == 0) throw new InvalidOperationException("DistanceRrMin on an empty region");
                var ri = new RowIdx(b);
                long best = long.MaxValue; int pr = 0, pc = 0, qr = 0, qc = 0;
                for (int i = 0; i < a.Length && best > 0; i += 3)
                {
                    int ra = a[i], a1 = a[i + 1], a2 = a[i + 2];
                    int maxD = Math.Max(Math.Abs(ra - ri.R0), Math.Abs(ra - ri.R1));
                    for (int d = 0; d <= maxD && (long)d * d < best; d++)
                        for (int sgn = -1; sgn <= 1; sgn += 2)
                        {
                            if (d == 0 && sgn == 1) continue;
                            int rb = ra + sgn * d;
                            for (int j = ri.From(rb); j < ri.To(rb); j++)
                            {
                                int b1 = b[3 * j + 1], b2 = b[3 * j + 2];
                                int ca, cb;
                                if (b1 > a2) { ca = a2; cb = b1; } else if (a1 > b2) { ca = a1; cb = b2; } else { ca = cb = Math.Max(a1, b1); }
                                long d2 = (long)d * d + (long)(cb - ca) * (cb - ca);
                                if (d2 < best) { best = d2; pr = ra; pc = ca; qr = rb; qc = cb; }
                            }
                        }
                }
                dist[k] = Math.Sqrt(best); row1[k] = pr; column1[k] = pc; row2[k] = qr; column2[k] = qc;
            }
            return dist;
        }

        // ---- region operations ----

        /// <summary>The 8-connected components of each region, in order of their first pixel; an empty region gives none.</summary>
        public HRegion Connection()
        {
            var r = new HRegion();
            foreach (var o in Objs) r.Objs.AddRange(Components(o, true));
            return r;
        }

        /// <summary>One region: the union of all (one empty region when there is none).</summary>
        public HRegion Union1() => One(UnionOf(Objs));

        /// <summary>Each region united with the union of region2.</summary>
        public HRegion Union2(HRegion region2) { var u = UnionOf(region2.Objs); return Map(o => UnionOf(new[] { o, u })); }

        /// <summary>Each region intersected with the union of region2.</summary>
        public HRegion Intersection(HRegion region2) { var u = UnionOf(region2.Objs); return Map(o => Intersect(o, u)); }

        /// <summary>Each region minus the union of sub.</summary>
        public HRegion Difference(HRegion sub) { var u = UnionOf(sub.Objs); return Map(o => Subtract(o, u)); }

        /// <summary>Each region with its holes filled.</summary>
        public HRegion FillUp() => Map(o => UnionOf(new[] { o }.Concat(Holes(o))));

        /// <summary>"convex" (hull of the pixel centres), "rectangle1" (bounding box) or "rectangle2" (smallest rotated box).</summary>
        public HRegion ShapeTrans(string type)
        {
            return Map(o =>
            {
                if (o.Length == 0) return o;
                switch (type)
                {
                    case "convex": return FillConvex(Hull(EndPoints(o)));
                    case "rectangle1":
                        {
                            Bbox(o, out int r1, out int c1, out int r2, out int c2);
                            var raw = new List<int>();
                            for (int r = r1; r <= r2; r++) { raw.Add(r); raw.Add(c1); raw.Add(c2); }
                            return raw.ToArray();
                        }
                    case "rectangle2":
                        {
                            var (r, c, phi, l1, l2) = MinAreaRect(EndPoints(o));
                            return Rect2Runs(r, c, phi, l1, l2);
                        }
                    default: throw new ArgumentException("ShapeTrans: unsupported type " + type);
                }
            });
        }

        /// <summary>Zhang-Suen thinning of each region to 8-connected lines about one pixel wide.</summary>
        public HRegion Skeleton() => Map(o => o.Length == 0 ? o : Thin(o));

        private static int[] Thin(int[] o)
        {
            var m = Mask.Of(o, 1);
            int W = m.W;
            var B = m.B;
            var nb = new[] { -W - 1, -W, -W + 1, -1, 1, W - 1, W, W + 1 };
            // Candidates: border pixels at first, later the neighbours of deleted pixels. A pixel is dropped once both
            // sub-iterations have checked it without its neighbourhood changing (the answer cannot change then).
            var age = new byte[B.Length];
            var inList = new bool[B.Length];
            var cand = new List<int>();
            for (int i = 0; i < B.Length; i++)
                if (B[i] != 0 && (B[i - W] == 0 || B[i + W] == 0 || B[i - 1] == 0 || B[i + 1] == 0)) { cand.Add(i); inList[i] = true; }
            var del = new List<int>();
            int idle = 0;
            for (int sub = 0; idle < 2 && cand.Count > 0; sub ^= 1)
            {
                del.Clear();
                foreach (int i in cand)
                {
                    if (B[i] == 0) continue;
                    int p2 = B[i - W], p3 = B[i - W + 1], p4 = B[i + 1], p5 = B[i + W + 1], p6 = B[i + W], p7 = B[i + W - 1], p8 = B[i - 1], p9 = B[i - W - 1];
                    int n = p2 + p3 + p4 + p5 + p6 + p7 + p8 + p9;
                    if (n < 2 || n > 6) continue;
                    int a = (p2 == 0 && p3 == 1 ? 1 : 0) + (p3 == 0 && p4 == 1 ? 1 : 0) + (p4 == 0 && p5 == 1 ? 1 : 0) + (p5 == 0 && p6 == 1 ? 1 : 0)
                          + (p6 == 0 && p7 == 1 ? 1 : 0) + (p7 == 0 && p8 == 1 ? 1 : 0) + (p8 == 0 && p9 == 1 ? 1 : 0) + (p9 == 0 && p2 == 1 ? 1 : 0);
                    if (a != 1) continue;
                    if (sub == 0 ? (p2 * p4 * p6 != 0 || p4 * p6 * p8 != 0) : (p2 * p4 * p8 != 0 || p2 * p6 * p8 != 0)) continue;
                    del.Add(i);
                }
                idle = del.Count == 0 ? idle + 1 : 0;
                foreach (int i in del) B[i] = 0;
                var next = new List<int>();
                foreach (int i in cand)
                {
                    inList[i] = false;
                    if (B[i] != 0 && ++age[i] < 2) { inList[i] = true; next.Add(i); }
                }
                foreach (int i in del)
                    foreach (int d in nb)
                    {
                        int j = i + d;
                        if (B[j] == 0) continue;
                        age[j] = 0;
                        if (!inList[j]) { inList[j] = true; next.Add(j); }
                    }
                cand = next;
            }
            return m.ToRuns();
        }

        /// <summary>Closing with a disc of the radius (pixels with dr^2 + dc^2 &lt;= radius^2).</summary>
        public HRegion ClosingCircle(double radius) { var se = Disc(radius); return Map(o => Erode(Dilate(o, se), se)); }
        public HRegion OpeningCircle(double radius) { var se = Disc(radius); return Map(o => Dilate(Erode(o, se), se)); }
        public HRegion DilationCircle(double radius) { var se = Disc(radius); return Map(o => Dilate(o, se)); }
        public HRegion ErosionCircle(double radius) { var se = Disc(radius); return Map(o => Erode(o, se)); }
        /// <summary>Rectangle width x height centred on the pixel (even sizes extend one more to the right/bottom).</summary>
        public HRegion DilationRectangle1(int width, int height) { var se = Rect(width, height); return Map(o => Dilate(o, se)); }
        public HRegion OpeningRectangle1(int width, int height) { var se = Rect(width, height); return Map(o => Dilate(Erode(o, se), se)); }

        /// <summary>
        /// Maps each region through the transform: a destination pixel belongs to the result when the inverse maps its
        /// centre to a pixel (rounded) of the source region. Pure translations shift the runs directly (same rounding).
        /// </summary>
        public HRegion AffineTransRegion(HHomMat2D homMat2D, string interpolate)
        {
            var M = homMat2D.M;
            var inv = homMat2D.Inverse();
            return Map(o =>
            {
                if (o.Length == 0) return o;
                if (M[0] == 1 && M[1] == 0 && M[3] == 0 && M[4] == 1)
                {
                    int tr = (int)Math.Ceiling(M[2] - 0.5), tc = (int)Math.Ceiling(M[5] - 0.5);
                    var s = (int[])o.Clone();
                    for (int i = 0; i < s.Length; i += 3) { s[i] += tr; s[i + 1] += tc; s[i + 2] += tc; }
                    return s;
                }
                var m = Mask.Of(o, 0);
                double rmin = double.MaxValue, rmax = double.MinValue, cmin = double.MaxValue, cmax = double.MinValue;
                foreach (var (pr, pc) in new[] { (m.R0 - 0.5, m.C0 - 0.5), (m.R0 - 0.5, m.C0 + m.W - 0.5), (m.R0 + m.H - 0.5, m.C0 - 0.5), (m.R0 + m.H - 0.5, m.C0 + m.W - 0.5) })
                {
                    double r = M[0] * pr + M[1] * pc + M[2], c = M[3] * pr + M[4] * pc + M[5];
                    rmin = Math.Min(rmin, r); rmax = Math.Max(rmax, r); cmin = Math.Min(cmin, c); cmax = Math.Max(cmax, c);
                }
                int R1 = (int)Math.Floor(rmin) - 1, R2 = (int)Math.Ceiling(rmax) + 1, C1 = (int)Math.Floor(cmin) - 1, C2 = (int)Math.Ceiling(cmax) + 1;
                var raw = new List<int>();
                for (int r = R1; r <= R2; r++)
                {
                    double sr = inv[0] * r + inv[1] * C1 + inv[2], sc = inv[3] * r + inv[4] * C1 + inv[5];
                    int start = int.MinValue;
                    for (int c = C1; c <= C2 + 1; c++, sr += inv[1], sc += inv[4])
                    {
                        bool inside = c <= C2 && m.Get((int)Math.Floor(sr + 0.5), (int)Math.Floor(sc + 0.5));
                        if (inside && start == int.MinValue) start = c;
                        else if (!inside && start != int.MinValue) { raw.Add(r); raw.Add(start); raw.Add(c - 1); start = int.MinValue; }
                    }
                }
                return raw.ToArray();
            });
        }

        /// <summary>
        /// Border tracing of one 8-connected region: the outer loop first, then one loop per hole (unless outerOnly).
        /// Points are pixel corners (row/col +- 0.5) at every unit step; each loop is closed (last point = first).
        /// The outer loop runs clockwise on screen (east along the top), holes the other way.
        /// </summary>
        internal static List<(double[] r, double[] c)> BorderLoops(int[] comp, bool withHoles = true)
        {
            var res = new List<(double[] r, double[] c)>();
            if (comp.Length == 0) return res;
            var m = Mask.Of(comp, 1);
            res.Add(Trace(m, comp[0], comp[1], 0));
            if (withHoles)
                foreach (var h in Holes(comp)) res.Add(Trace(m, h[0], h[1] + 1, 2));
            return res;
        }

        private static readonly int[] DR = { 0, 1, 0, -1 }, DC = { 1, 0, -1, 0 };

        /// <summary>Follows pixel edges keeping the foreground on the right; vertex (y, x) is the corner at (y - 0.5, x - 0.5).</summary>
        private static (double[] r, double[] c) Trace(Mask m, int vy, int vx, int d)
        {
            var rs = new List<double>(); var cs = new List<double>();
            int sy = vy, sx = vx, sd = d;
            do
            {
                rs.Add(vy - 0.5); cs.Add(vx - 0.5);
                vy += DR[d]; vx += DC[d];
                bool L, R;
                switch (d)
                {
                    case 0: L = m.Get(vy - 1, vx); R = m.Get(vy, vx); break;
                    case 1: L = m.Get(vy, vx); R = m.Get(vy, vx - 1); break;
                    case 2: L = m.Get(vy, vx - 1); R = m.Get(vy - 1, vx - 1); break;
                    default: L = m.Get(vy - 1, vx - 1); R = m.Get(vy - 1, vx); break;
                }
                d = L ? (d + 3) % 4 : R ? d : (d + 1) % 4;
            } while (!(vy == sy && vx == sx && d == sd));
            rs.Add(sy - 0.5); cs.Add(sx - 0.5);
            return (rs.ToArray(), cs.ToArray());
        }

        /// <summary>
        /// "border": closed contours along the pixel borders (corner points at +-0.5): for each 8-connected part in order,
        /// its outer contour and then one contour per hole.
        /// </summary>
        public HXLDCont GenContourRegionXld(string mode)
        {
            if (mode != "border") throw new ArgumentException("GenContourRegionXld supports only border");
            var x = new HXLDCont();
            foreach (var o in Objs)
                foreach (var comp in Components(o, true))
                    x.Conts.AddRange(BorderLoops(comp));
            return x;
        }
    }
}
