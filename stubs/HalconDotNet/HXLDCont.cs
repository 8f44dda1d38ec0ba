// Stand-in for HALCON's HXLDCont (HALCON can't be had here): 0..n subpixel contours.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace HalconDotNet
{
    public class HXLDCont : HObject
    {
        /// <summary>The contours, one (rows, cols) pair of equal-length arrays each, in order.</summary>
        internal List<(double[] rows, double[] cols)> Conts = new List<(double[] rows, double[] cols)>();

        /// <summary>No contour (0 objects).</summary>
        public HXLDCont() { }

        /// <summary>Frees the contours: 0 objects, still usable.</summary>
        public override void Dispose() { Conts.Clear(); }

        /// <summary>Replaces the contents with one contour through the points.</summary>
        public void GenContourPolygonXld(HTuple row, HTuple col)
        {
            var r = row.DArr; var c = col.DArr;
            int n = Math.Min(r.Length, c.Length);
            Conts.Clear();
            Conts.Add((r.Take(n).ToArray(), c.Take(n).ToArray()));
        }

        /// <summary>
        /// One region per contour. "filled": the pixels whose centres lie inside the polygon (closed implicitly, even-odd
        /// rule, centres on the outline included). "margin": the pixels on the polyline; a horizontal or vertical
        /// segment lying exactly between two pixel rows/columns (as "border" contours do) marks the pixels on both sides.
        /// </summary>
        public HRegion GenRegionContourXld(string mode)
        {
            if (mode != "filled" && mode != "margin") throw new ArgumentException("GenRegionContourXld: unsupported mode " + mode);
            var res = new HRegion();
            foreach (var (r, c) in Conts)
                res.Objs.Add(mode == "filled" ? Filled(r, c) : Margin(r, c));
            return res;
        }

        private static int[] Margin(double[] r, double[] c)
        {
            const double eps = 1e-9;
            var raw = new List<int>();
            bool Half(double v) => Math.Abs(v - Math.Floor(v) - 0.5) < 1e-6;
            (int, int) Span(double a, double b)
            {
                if (a > b) (a, b) = (b, a);
                int lo = (int)Math.Floor(a - 0.5 + eps) + 1, hi = (int)Math.Ceiling(b + 0.5 - eps) - 1;
                return lo <= hi ? (lo, hi) : (HRegion.Rd(a), HRegion.Rd(a));
            }
            if (r.Length == 1) { int cc = HRegion.Rd(c[0]); raw.Add(HRegion.Rd(r[0])); raw.Add(cc); raw.Add(cc); }
            for (int i = 0; i + 1 < r.Length; i++)
            {
                double r0 = r[i], c0 = c[i], r1 = r[i + 1], c1 = c[i + 1];
                if (Math.Abs(r1 - r0) < eps)
                {
                    var (lo, hi) = Span(c0, c1);
                    if (Half(r0)) { int f = (int)Math.Floor(r0); raw.AddRange(new[] { f, lo, hi, f + 1, lo, hi }); }
                    else raw.AddRange(new[] { HRegion.Rd(r0), lo, hi });
                }
                else if (Math.Abs(c1 - c0) < eps)
                {
                    var (lo, hi) = Span(r0, r1);
                    int f = (int)Math.Floor(c0);
                    for (int y = lo; y <= hi; y++)
                    {
                        if (Half(c0)) raw.AddRange(new[] { y, f, f + 1 });
                        else { int x = HRegion.Rd(c0); raw.AddRange(new[] { y, x, x }); }
                    }
                }
                else HRegion.AddLine(raw, HRegion.Rd(r0), HRegion.Rd(c0), HRegion.Rd(r1), HRegion.Rd(c1));
            }
            return HRegion.Pack(raw);
        }

        private static int[] Filled(double[] r, double[] c)
        {
            const double eps = 1e-7;
            int n = r.Length;
            var raw = new List<int>();
            if (n == 0) return new int[0];
            int rA = (int)Math.Ceiling(r.Min() - eps), rB = (int)Math.Floor(r.Max() + eps);
            var xs = new List<double>();
            for (int y = rA; y <= rB; y++)
            {
                xs.Clear();
                for (int i = 0; i < n; i++)
                {
                    int j = (i + 1) % n;
                    double ra = r[i], rb = r[j];
                    if (Math.Abs(ra - y) <= eps && Math.Abs(rb - y) <= eps)
                    {
                        // a horizontal edge on this row: its pixel centres lie on the outline
                        raw.Add(y); raw.Add((int)Math.Ceiling(Math.Min(c[i], c[j]) - eps)); raw.Add((int)Math.Floor(Math.Max(c[i], c[j]) + eps));
                        continue;
                    }
                    if ((ra <= y && y < rb) || (rb <= y && y < ra)) xs.Add(c[i] + (y - ra) * (c[j] - c[i]) / (rb - ra));
                }
                xs.Sort();
                for (int k = 0; k + 1 < xs.Count; k += 2) { raw.Add(y); raw.Add((int)Math.Ceiling(xs[k] - eps)); raw.Add((int)Math.Floor(xs[k + 1] + eps)); }
            }
            for (int i = 0; i < n; i++)
                if (Math.Abs(r[i] - HRegion.Rd(r[i])) < eps && Math.Abs(c[i] - HRegion.Rd(c[i])) < eps) { raw.Add(HRegion.Rd(r[i])); raw.Add(HRegion.Rd(c[i])); raw.Add(HRegion.Rd(c[i])); }
            return HRegion.Pack(raw);
        }

        public HXLDCont AffineTransContourXld(HHomMat2D homMat2D)
        {
            var x = new HXLDCont();
            foreach (var (r, c) in Conts)
            {
                var nr = new double[r.Length]; var nc = new double[r.Length];
                for (int i = 0; i < r.Length; i++) (nr[i], nc[i]) = homMat2D.Apply(r[i], c[i]);
                x.Conts.Add((nr, nc));
            }
            return x;
        }

        /// <summary>
        /// Reads model_contour_&lt;i&gt;.hobj in the stand-in's own plain-text format (not HALCON's binary one): one
        /// "row col" pair per line (invariant culture, separated by blanks), a blank line between contours; lines
        /// starting with '#' are comments.
        /// </summary>
        public void ReadObject(string fileName)
        {
            Conts.Clear();
            var r = new List<double>(); var c = new List<double>();
            void Flush() { if (r.Count > 0) Conts.Add((r.ToArray(), c.ToArray())); r.Clear(); c.Clear(); }
            foreach (var line in File.ReadAllLines(fileName))
            {
                var t = line.Trim();
                if (t.StartsWith("#")) continue;
                if (t.Length == 0) { Flush(); continue; }
                var parts = t.Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2) throw new FormatException("ReadObject: bad line '" + line + "' in " + fileName);
                r.Add(double.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture));
                c.Add(double.Parse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture));
            }
            Flush();
        }

        // ---- fitting (the first contour) ----

        /// <summary>The first contour's points: a closing duplicate point dropped, end points clipped (open contours), at most maxNumPoints (evenly picked).</summary>
        private (double[] r, double[] c, bool closed) Points(int maxNumPoints, int clippingEndPoints, double maxClosureDist = 0)
        {
            if (Conts.Count == 0 || Conts[0].rows.Length == 0) throw new InvalidOperationException("The HXLDCont holds no contour");
            var (r, c) = Conts[0];
            int n = r.Length;
            double gap = Math.Sqrt((r[0] - r[n - 1]) * (r[0] - r[n - 1]) + (c[0] - c[n - 1]) * (c[0] - c[n - 1]));
            bool closed = n > 2 && gap <= Math.Max(maxClosureDist, 1e-9);
            int s = 0, e = n;
            if (closed && gap <= 1e-9) e = n - 1;
            if (!closed && clippingEndPoints > 0) { s = Math.Min(clippingEndPoints, n / 2); e = Math.Max(n - clippingEndPoints, s + Math.Min(2, n)); }
            var rr = r.Skip(s).Take(e - s).ToArray(); var cc = c.Skip(s).Take(e - s).ToArray();
            if (maxNumPoints > 1 && rr.Length > maxNumPoints)
            {
                var idx = Enumerable.Range(0, maxNumPoints).Select(i => (int)Math.Round(i * (rr.Length - 1.0) / (maxNumPoints - 1))).ToArray();
                rr = idx.Select(i => rr[i]).ToArray(); cc = idx.Select(i => cc[i]).ToArray();
            }
            return (rr, cc, closed);
        }

        /// <summary>Robust weights from residuals: "tukey", "huber" or "drop" (with "geo"/"a" prefixes); others keep 1.</summary>
        private static bool Reweight(string algorithm, double[] res, double clippingFactor, double[] w)
        {
            string a = algorithm.StartsWith("geo") ? algorithm.Substring(3) : algorithm.StartsWith("a") && algorithm != "algebraic" ? algorithm.Substring(1) : algorithm;
            if (a != "tukey" && a != "huber" && a != "drop") return false;
            var abs = res.Select(Math.Abs).OrderBy(x => x).ToArray();
            double sigma = abs[abs.Length / 2] / 0.6745;
            if (sigma < 1e-9) return false;
            double lim = (clippingFactor > 0 ? clippingFactor : 2) * sigma;
            for (int i = 0; i < res.Length; i++)
            {
                double x = Math.Abs(res[i]);
                w[i] = a == "tukey" ? (x < lim ? Math.Pow(1 - (x / lim) * (x / lim), 2) : 0) : a == "huber" ? (x <= lim ? 1 : lim / x) : (x <= lim ? 1 : 0);
            }
            return w.Any(v => v > 0);
        }

        /// <summary>Weighted orthogonal line fit: unit normal (nr, nc) and dist with nr*r + nc*c = dist.</summary>
        private static (double nr, double nc, double dist) LineFit(double[] r, double[] c, double[] w)
        {
            double sw = 0, mr = 0, mc = 0;
            for (int i = 0; i < r.Length; i++) { sw += w[i]; mr += w[i] * r[i]; mc += w[i] * c[i]; }
            mr /= sw; mc /= sw;
            double srr = 0, scc = 0, src = 0;
            for (int i = 0; i < r.Length; i++) { double a = r[i] - mr, b = c[i] - mc; srr += w[i] * a * a; scc += w[i] * b * b; src += w[i] * a * b; }
            double th = 0.5 * Math.Atan2(2 * src, srr - scc); // line direction (cos th, sin th)
            double nr = -Math.Sin(th), nc = Math.Cos(th);
            return (nr, nc, nr * mr + nc * mc);
        }

        /// <summary>
        /// Robust line fit of the first contour: least squares, then iterations reweighted ("tukey", "huber", "drop";
        /// scale = median |residual| / 0.6745, clipped at clippingFactor times it). The begin/end points are the first
        /// and last used points projected onto the line; nr*r + nc*c = dist with (nr, nc) the unit normal, dist &gt;= 0.
        /// </summary>
        public void FitLineContourXld(string algorithm, int maxNumPoints, int clippingEndPoints, int iterations, double clippingFactor,
            out double rowBegin, out double colBegin, out double rowEnd, out double colEnd, out double nr, out double nc, out double dist)
        {
            var (r, c, _) = Points(maxNumPoints, clippingEndPoints);
            if (r.Length < 2) throw new InvalidOperationException("FitLineContourXld needs at least 2 points");
            var w = Enumerable.Repeat(1.0, r.Length).ToArray();
            var fit = LineFit(r, c, w);
            for (int it = 0; it < iterations; it++)
            {
                var res = r.Select((x, i) => fit.nr * x + fit.nc * c[i] - fit.dist).ToArray();
                if (!Reweight(algorithm, res, clippingFactor, w)) break;
                fit = LineFit(r, c, w);
            }
            (nr, nc, dist) = fit;
            if (dist < 0) { nr = -nr; nc = -nc; dist = -dist; }
            double e0 = nr * r[0] + nc * c[0] - dist, e1 = nr * r[r.Length - 1] + nc * c[c.Length - 1] - dist;
            rowBegin = r[0] - e0 * nr; colBegin = c[0] - e0 * nc;
            rowEnd = r[r.Length - 1] - e1 * nr; colEnd = c[c.Length - 1] - e1 * nc;
        }

        /// <summary>Weighted algebraic (Kasa) circle fit.</summary>
        private static (double r, double c, double rad) CircleAlg(double[] r, double[] c, double[] w)
        {
            // minimise sum w (r^2 + c^2 + D r + E c + F)^2
            var A = new double[3, 4];
            for (int i = 0; i < r.Length; i++)
            {
                var v = new[] { r[i], c[i], 1.0 };
                double z = -(r[i] * r[i] + c[i] * c[i]);
                for (int a = 0; a < 3; a++) { for (int b = 0; b < 3; b++) A[a, b] += w[i] * v[a] * v[b]; A[a, 3] += w[i] * v[a] * z; }
            }
            var x = Solve3(A);
            double cr = -x[0] / 2, cc = -x[1] / 2;
            return (cr, cc, Math.Sqrt(Math.Max(0, cr * cr + cc * cc - x[2])));
        }

        private static double[] Solve3(double[,] A)
        {
            for (int p = 0; p < 3; p++)
            {
                int best = p;
                for (int q = p + 1; q < 3; q++) if (Math.Abs(A[q, p]) > Math.Abs(A[best, p])) best = q;
                for (int k = 0; k < 4; k++) (A[p, k], A[best, k]) = (A[best, k], A[p, k]);
                if (Math.Abs(A[p, p]) < 1e-300) throw new InvalidOperationException("Degenerate fit (points collinear or too few)");
                for (int q = 0; q < 3; q++)
                {
                    if (q == p) continue;
                    double f = A[q, p] / A[p, p];
                    for (int k = p; k < 4; k++) A[q, k] -= f * A[p, k];
                }
            }
            return new[] { A[0, 3] / A[0, 0], A[1, 3] / A[1, 1], A[2, 3] / A[2, 2] };
        }

        /// <summary>Weighted geometric circle fit (Gauss-Newton on the radial distance), starting at a given circle.</summary>
        private static (double r, double c, double rad) CircleGeo(double[] r, double[] c, double[] w, (double r, double c, double rad) s)
        {
            for (int it = 0; it < 20; it++)
            {
                var A = new double[3, 4];
                for (int i = 0; i < r.Length; i++)
                {
                    double dr = r[i] - s.r, dc = c[i] - s.c, d = Math.Sqrt(dr * dr + dc * dc);
                    if (d < 1e-12) continue;
                    var J = new[] { -dr / d, -dc / d, -1.0 };
                    double e = d - s.rad;
                    for (int a = 0; a < 3; a++) { for (int b = 0; b < 3; b++) A[a, b] += w[i] * J[a] * J[b]; A[a, 3] -= w[i] * J[a] * e; }
                }
                double[] x;
                try { x = Solve3(A); } catch (InvalidOperationException) { break; }
                s = (s.r + x[0], s.c + x[1], s.rad + x[2]);
                if (Math.Abs(x[0]) + Math.Abs(x[1]) + Math.Abs(x[2]) < 1e-9) break;
            }
            return (s.r, s.c, Math.Abs(s.rad));
        }

        /// <summary>
        /// Circle fit of the first contour: algebraic fit, then (unless "algebraic") a geometric refinement; "geotukey",
        /// "geohuber", "atukey", "ahuber" reweight for the given iterations. startPhi/endPhi are the angles of the first
        /// and last points (counter-clockwise on screen, rows pointing down, in (-pi, pi]); a closed contour gives 0 and 2*pi.
        /// pointOrder is "positive" when the points run counter-clockwise on screen, else "negative".
        /// </summary>
        public void FitCircleContourXld(string algorithm, int maxNumPoints, double maxClosureDist, int clippingEndPoints, int iterations, double clippingFactor,
            out double row, out double column, out double radius, out double startPhi, out double endPhi, out string pointOrder)
        {
            var (r, c, closed) = Points(maxNumPoints, clippingEndPoints, maxClosureDist);
            if (r.Length < 3) throw new InvalidOperationException("FitCircleContourXld needs at least 3 points");
            var w = Enumerable.Repeat(1.0, r.Length).ToArray();
            bool geo = algorithm.StartsWith("geo");
            var fit = CircleAlg(r, c, w);
            if (geo) fit = CircleGeo(r, c, w, fit);
            for (int it = 0; it < iterations; it++)
            {
                var f = fit;
                var res = r.Select((x, i) => Math.Sqrt((x - f.r) * (x - f.r) + (c[i] - f.c) * (c[i] - f.c)) - f.rad).ToArray();
                if (!Reweight(algorithm, res, clippingFactor, w)) break;
                fit = geo ? CircleGeo(r, c, w, fit) : CircleAlg(r, c, w);
            }
            (row, column, radius) = fit;
            double Ang(int i) => Math.Atan2(-(r[i] - fit.r), c[i] - fit.c);
            double sweep = 0;
            for (int i = 1; i < r.Length; i++)
            {
                double d = Ang(i) - Ang(i - 1);
                while (d > Math.PI) d -= 2 * Math.PI;
                while (d <= -Math.PI) d += 2 * Math.PI;
                sweep += d;
            }
            pointOrder = sweep >= 0 ? "positive" : "negative";
            if (closed) { startPhi = 0; endPhi = 2 * Math.PI; }
            else { startPhi = Ang(0); endPhi = Ang(r.Length - 1); }
        }

        /// <summary>
        /// Rotated rectangle through the first contour's points: starts at their minimum-area rectangle, then assigns each
        /// point to the nearest side and fits the four sides as two pairs of parallel lines with one common orientation
        /// (least squares, then reweighted for the iterations: "tukey", "huber", "drop"). Returns the centre, phi in
        /// (-pi/2, pi/2] along length1, half-lengths length1 &gt;= length2, and pointOrder as in FitCircleContourXld.
        /// </summary>
        public void FitRectangle2ContourXld(string algorithm, int maxNumPoints, double maxClosureDist, int clippingEndPoints, int iterations, double clippingFactor,
            out double row, out double column, out double phi, out double length1, out double length2, out string pointOrder)
        {
            var (r, c, _) = Points(maxNumPoints, clippingEndPoints, maxClosureDist);
            if (r.Length < 3) throw new InvalidOperationException("FitRectangle2ContourXld needs at least 3 points");
            int n = r.Length;
            var (r0, c0, ph, l1, l2) = HRegion.MinAreaRect(r.Select((x, i) => (x, c[i])));
            var w = Enumerable.Repeat(1.0, n).ToArray();
            var side = new int[n];
            var res = new double[n];
            for (int it = 0; it <= Math.Max(iterations, 1); it++)
            {
                double ur = -Math.Sin(ph), uc = Math.Cos(ph), vr = Math.Cos(ph), vc = Math.Sin(ph);
                double cu = ur * r0 + uc * c0, cv = vr * r0 + vc * c0;
                // sides: 0/1 long sides (normal v, offsets cv +- l2), 2/3 short sides (normal u, offsets cu +- l1)
                var off = new[] { cv + l2, cv - l2, cu + l1, cu - l1 };
                for (int i = 0; i < n; i++)
                {
                    double pv = vr * r[i] + vc * c[i], pu = ur * r[i] + uc * c[i];
                    var e = new[] { pv - off[0], pv - off[1], pu - off[2], pu - off[3] };
                    int best = 0;
                    for (int k = 1; k < 4; k++) if (Math.Abs(e[k]) < Math.Abs(e[best])) best = k;
                    side[i] = best; res[i] = e[best];
                }
                if (it > 0 && !Reweight(algorithm, res, clippingFactor, w)) break;
                // common orientation: pool the centred scatter of the long sides and of the short sides turned by -90 degrees
                var sw = new double[4]; var mr = new double[4]; var mc = new double[4];
                for (int i = 0; i < n; i++) { sw[side[i]] += w[i]; mr[side[i]] += w[i] * r[i]; mc[side[i]] += w[i] * c[i]; }
                for (int k = 0; k < 4; k++) if (sw[k] > 0) { mr[k] /= sw[k]; mc[k] /= sw[k]; }
                double srr = 0, scc = 0, src = 0;
                for (int i = 0; i < n; i++)
                {
                    double a = r[i] - mr[side[i]], b = c[i] - mc[side[i]];
                    if (side[i] >= 2) (a, b) = (b, -a);
                    srr += w[i] * a * a; scc += w[i] * b * b; src += w[i] * a * b;
                }
                double th = 0.5 * Math.Atan2(2 * src, srr - scc);
                double nvr = -Math.Sin(th), nvc = Math.Cos(th); // normal of the long sides
                if (nvr * vr + nvc * vc < 0) { nvr = -nvr; nvc = -nvc; }
                ph = Math.Atan2(nvc, nvr);
                vr = nvr; vc = nvc; ur = -vc; uc = vr;
                for (int k = 0; k < 4; k++) if (sw[k] > 0) off[k] = k < 2 ? vr * mr[k] + vc * mc[k] : ur * mr[k] + uc * mc[k];
                cv = (off[0] + off[1]) / 2; cu = (off[2] + off[3]) / 2;
                l2 = Math.Abs(off[0] - off[1]) / 2; l1 = Math.Abs(off[2] - off[3]) / 2;
                r0 = cv * vr + cu * ur; c0 = cv * vc + cu * uc;
            }
            if (l2 > l1) { (l1, l2) = (l2, l1); ph += Math.PI / 2; }
            row = r0; column = c0; phi = HRegion.NormPhi(ph); length1 = l1; length2 = l2;
            if (Math.Abs(phi) < 1e-12) phi = 0;
            double sweep = 0;
            for (int i = 1; i < n; i++)
            {
                double d = Math.Atan2(-(r[i] - r0), c[i] - c0) - Math.Atan2(-(r[i - 1] - r0), c[i - 1] - c0);
                while (d > Math.PI) d -= 2 * Math.PI;
                while (d <= -Math.PI) d += 2 * Math.PI;
                sweep += d;
            }
            pointOrder = sweep >= 0 ? "positive" : "negative";
        }
    }
}
