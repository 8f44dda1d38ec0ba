// Stand-in for HALCON's HShapeModel (HALCON can't be had here): a shape-matching model handle, here a gray template
// searched by normalized correlation.
using System;
using System.Collections.Generic;
using System.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace HalconDotNet
{
    public class HShapeModel
    {
        /// <summary>The template: TW x TH gray values, row-major; its reference point is the centre ((TH-1)/2, (TW-1)/2).</summary>
        internal int TW, TH;
        internal float[] T;

        public HShapeModel() { }

        /// <summary>
        /// The stand-in's .shm file (not HALCON's format) is a picture of the template in any format ImageSharp decodes
        /// (png, bmp, jpg, tif, ...); its luminance is the template. The model's reference point, the point the search
        /// returns, is the template's centre ((height - 1) / 2, (width - 1) / 2).
        /// </summary>
        public void ReadShapeModel(string fileName)
        {
            using (var img = Image.Load<L8>(fileName))
            {
                int w = img.Width, h = img.Height;
                var t = new float[w * h];
                img.ProcessPixelRows(acc =>
                {
                    for (int y = 0; y < h; y++)
                    {
                        var row = acc.GetRowSpan(y);
                        for (int x = 0; x < w; x++) t[y * w + x] = row[x].PackedValue;
                    }
                });
                SetTemplate(w, h, t);
            }
        }

        internal void SetTemplate(int width, int height, float[] gray)
        {
            TW = width; TH = height; T = gray;
        }

        /// <summary>Frees the model (HALCON's clear_shape_model); a search with it then throws.</summary>
        public void Dispose()
        {
            TW = TH = 0; T = null;
        }

        /// <summary>
        /// The model's outline around the origin (0, 0) = the reference point, at full resolution whatever the level: the
        /// convex hull (pixel corners) of the largest 8-connected part of the template's Otsu class that touches the
        /// template's border least (the object in front of its background), or the template's rectangle when the template
        /// has too little contrast or that part is small (under a tenth of the template).
        /// </summary>
        public HXLDCont GetShapeModelContours(int level)
        {
            if (T == null) throw new InvalidOperationException("The HShapeModel holds no model");
            double cr = (TH - 1) / 2.0, cc = (TW - 1) / 2.0;
            var pts = new List<(double r, double c)>();
            var part = ObjectPart();
            if (part != null)
                foreach (int i in part)
                {
                    int r = i / TW, c = i % TW;
                    pts.Add((r - 0.5, c - 0.5)); pts.Add((r - 0.5, c + 0.5)); pts.Add((r + 0.5, c - 0.5)); pts.Add((r + 0.5, c + 0.5));
                }
            var hull = part == null
                ? new List<(double r, double c)> { (-0.5, -0.5), (-0.5, TW - 0.5), (TH - 0.5, TW - 0.5), (TH - 0.5, -0.5) }
                : Hull(pts);
            hull.Add(hull[0]);
            var x = new HXLDCont();
            x.Conts.Add((hull.Select(p => p.r - cr).ToArray(), hull.Select(p => p.c - cc).ToArray()));
            return x;
        }

        /// <summary>Pixel indices of the object part described at GetShapeModelContours, or null.</summary>
        private List<int> ObjectPart()
        {
            int n = TW * TH;
            var hist = new double[256];
            foreach (var v in T) hist[Math.Max(0, Math.Min(255, (int)v))]++;
            // Otsu: the threshold maximizing the between-class variance
            double total = T.Sum(v => (double)Math.Max(0, Math.Min(255, (int)v))), w0 = 0, s0 = 0, bestVar = -1;
            int thr = 0;
            for (int t = 0; t < 255; t++)
            {
                w0 += hist[t]; s0 += t * hist[t];
                if (w0 == 0 || w0 == n) continue;
                double m0 = s0 / w0, m1 = (total - s0) / (n - w0), bv = w0 * (n - w0) * (m0 - m1) * (m0 - m1);
                if (bv > bestVar) { bestVar = bv; thr = t; }
            }
            if (bestVar < 0 || T.Max() - T.Min() < 10) return null;
            var bright = T.Select(v => v > thr).ToArray();
            int border = 0, brightBorder = 0;
            for (int i = 0; i < n; i++)
            {
                int r = i / TW, c = i % TW;
                if (r == 0 || c == 0 || r == TH - 1 || c == TW - 1) { border++; if (bright[i]) brightBorder++; }
            }
            bool fg = brightBorder * 2 <= border;
            var seen = new bool[n];
            List<int> best = null;
            var stack = new Stack<int>();
            for (int s = 0; s < n; s++)
            {
                if (seen[s] || bright[s] != fg) continue;
                var comp = new List<int>();
                seen[s] = true; stack.Push(s);
                while (stack.Count > 0)
                {
                    int i = stack.Pop(), r = i / TW, c = i % TW;
                    comp.Add(i);
                    for (int dr = -1; dr <= 1; dr++)
                        for (int dc = -1; dc <= 1; dc++)
                        {
                            int rr = r + dr, c2 = c + dc, j = rr * TW + c2;
                            if (rr < 0 || rr >= TH || c2 < 0 || c2 >= TW || seen[j] || bright[j] != fg) continue;
                            seen[j] = true; stack.Push(j);
                        }
                }
                if (best == null || comp.Count > best.Count) best = comp;
            }
            return best != null && best.Count * 10 >= n ? best : null;
        }

        /// <summary>Convex hull (monotone chain), counter-clockwise on screen.</summary>
        private static List<(double r, double c)> Hull(List<(double r, double c)> p)
        {
            var s = p.Distinct().OrderBy(q => q.c).ThenBy(q => q.r).ToList();
            if (s.Count < 3) return s;
            var h = new List<(double r, double c)>();
            Func<(double r, double c), (double r, double c), (double r, double c), double> cross = (o, a, b) => (a.c - o.c) * (b.r - o.r) - (a.r - o.r) * (b.c - o.c);
            for (int pass = 0; pass < 2; pass++)
            {
                int start = h.Count;
                foreach (var q in pass == 0 ? s : Enumerable.Reverse(s))
                {
                    while (h.Count >= start + 2 && cross(h[h.Count - 2], h[h.Count - 1], q) <= 0) h.RemoveAt(h.Count - 1);
                    h.Add(q);
                }
                h.RemoveAt(h.Count - 1);
            }
            return h;
        }

        // ---- search ----

        private const int Pad = 2;

        /// <summary>A pyramid level of the image: W x H, stored with Pad replicated pixels around (stride S).</summary>
        private sealed class Level { public int W, H, S; public float[] P; public bool[] Mask; }

        /// <summary>The template at one level and angle: image offsets (dr*S + dc) from the position and zero-mean, unit-norm weights.</summary>
        private sealed class Rot { public int[] Off; public float[] Wt; public int R0, R1, C0, C1; }

        private static float[] Down(float[] a, int w, int h, out int w2, out int h2)
        {
            w2 = w / 2; h2 = h / 2;
            var b = new float[w2 * h2];
            for (int y = 0; y < h2; y++)
                for (int x = 0; x < w2; x++)
                    b[y * w2 + x] = (a[2 * y * w + 2 * x] + a[2 * y * w + 2 * x + 1] + a[(2 * y + 1) * w + 2 * x] + a[(2 * y + 1) * w + 2 * x + 1]) / 4;
            return b;
        }

        /// <summary>Position of a full-resolution coordinate at level l (2x2 means per level) and back.</summary>
        private static double ToL(double x, int l) => (x + 0.5) / (1 << l) - 0.5;
        private static double FromL(double x, int l) => (x + 0.5) * (1 << l) - 0.5;

        private static float Bilinear(float[] t, int w, int h, double y, double x)
        {
            int y0 = Math.Max(0, Math.Min(h - 1, (int)Math.Floor(y))), x0 = Math.Max(0, Math.Min(w - 1, (int)Math.Floor(x)));
            int y1 = Math.Min(h - 1, y0 + 1), x1 = Math.Min(w - 1, x0 + 1);
            double fy = Math.Max(0, Math.Min(1, y - y0)), fx = Math.Max(0, Math.Min(1, x - x0));
            return (float)((1 - fy) * ((1 - fx) * t[y0 * w + x0] + fx * t[y0 * w + x1]) + fy * ((1 - fx) * t[y1 * w + x0] + fx * t[y1 * w + x1]));
        }

        /// <summary>
        /// Searches the image's domain (first plane) for this template: normalized gray correlation of the rotated template
        /// (score = NCC, polarity-sensitive as HALCON's default "use_polarity"), exhaustive on the top pyramid level and
        /// refined by local search down to full resolution, then to sub-pixel position and angle (parabola fits) unless
        /// subPixel is "none"/"false". Angle phi turns the template counter-clockwise on screen: a template offset at angle
        /// theta and distance l, (-sin(theta)·l, cos(theta)·l), is found at angle theta + phi. Each result is
        /// {row, column, angle, score}, best first, with score &gt;= minScore; overlaps are not yet pruned (see Prune).
        /// </summary>
        internal List<double[]> Find(HImage img, double angleStart, double angleExtent, double minScore, int numLevels, string subPixel)
        {
            var res = new List<double[]>();
            if (T == null) throw new InvalidOperationException("The HShapeModel holds no model");
            if (img.Planes.Length == 0 || TW > img.Width || TH > img.Height) return res;
            if (angleExtent < 0) { angleStart += angleExtent; angleExtent = -angleExtent; }
            if (img.Domain != null)
            {
                // work on the window around the domain only: its bounding box grown by the turned template's reach
                HImage.BBox(img.Domain, out int r1, out int c1, out int r2, out int c2);
                if (r1 > r2) return res;
                int m = (int)Math.Ceiling(Math.Sqrt(TW * TW + TH * TH) / 2) + 2;
                r1 = Math.Max(0, r1 - m); c1 = Math.Max(0, c1 - m); r2 = Math.Min(img.Height - 1, r2 + m); c2 = Math.Min(img.Width - 1, c2 + m);
                if (r2 - r1 + 1 < img.Height || c2 - c1 + 1 < img.Width)
                {
                    int w = c2 - c1 + 1, h = r2 - r1 + 1;
                    var p = new byte[w * h];
                    for (int y = 0; y < h; y++) Array.Copy(img.Planes[0], (r1 + y) * img.Width + c1, p, y * w, w);
                    var win = new HImage();
                    win.Set(w, h, new[] { p });
                    win.Domain = (int[])img.Domain.Clone();
                    for (int i = 0; i + 2 < win.Domain.Length; i += 3) { win.Domain[i] -= r1; win.Domain[i + 1] -= c1; win.Domain[i + 2] -= c1; }
                    var found = Find(win, angleStart, angleExtent, minScore, numLevels, subPixel);
                    foreach (var f in found) { f[0] += r1; f[1] += c1; }
                    return found;
                }
            }
            double aLo = angleStart, aHi = angleStart + angleExtent;
            int auto = 0;
            while (auto < 6 && Math.Min(TW, TH) >> (auto + 1) >= 8) auto++;
            int top = numLevels > 0 ? Math.Min(numLevels - 1, auto) : auto;

            // pyramids of the template and the image (with its domain mask, grown by a pixel)
            var tp = new List<float[]> { T };
            var tws = new List<int> { TW };
            var ths = new List<int> { TH };
            var levels = new List<Level>();
            var g = img.Planes[0];
            float[] cur = g.Select(v => (float)v).ToArray();
            int cw = img.Width, ch = img.Height;
            bool[] mask = new bool[cw * ch];
            foreach (var (r, c1, c2) in HRegion.Runs(img.Domain ?? img.FullDomain())) for (int c = c1; c <= c2; c++) mask[r * cw + c] = true;
            bool[] strict = mask;
            for (int l = 0; l <= top; l++)
            {
                if (l > 0)
                {
                    tp.Add(Down(tp[l - 1], tws[l - 1], ths[l - 1], out int tw2, out int th2));
                    tws.Add(tw2); ths.Add(th2);
                    int pw = cw, ph = ch;
                    cur = Down(cur, pw, ph, out cw, out ch);
                    var m2 = new bool[cw * ch];
                    for (int y = 0; y < ch; y++)
                        for (int x = 0; x < cw; x++)
                            m2[y * cw + x] = mask[2 * y * pw + 2 * x] || mask[2 * y * pw + 2 * x + 1] || mask[(2 * y + 1) * pw + 2 * x] || mask[(2 * y + 1) * pw + 2 * x + 1];
                    mask = m2;
                }
                var lv = new Level { W = cw, H = ch, S = cw + 2 * Pad, Mask = new bool[cw * ch] };
                lv.P = new float[lv.S * (ch + 2 * Pad)];
                for (int y = -Pad; y < ch + Pad; y++)
                    for (int x = -Pad; x < cw + Pad; x++)
                        lv.P[(y + Pad) * lv.S + x + Pad] = cur[Math.Max(0, Math.Min(ch - 1, y)) * cw + Math.Max(0, Math.Min(cw - 1, x))];
                for (int y = 0; y < ch; y++)
                    for (int x = 0; x < cw; x++)
                        if (mask[y * cw + x])
                            for (int dy = -1; dy <= 1; dy++)
                                for (int dx = -1; dx <= 1; dx++)
                                    if (y + dy >= 0 && y + dy < ch && x + dx >= 0 && x + dx < cw) lv.Mask[(y + dy) * cw + x + dx] = true;
                levels.Add(lv);
            }
            double cr0 = (TH - 1) / 2.0, cc0 = (TW - 1) / 2.0;
            Func<int, double> frR = l => ToL(cr0, l) - Math.Floor(ToL(cr0, l));
            Func<int, double> frC = l => ToL(cc0, l) - Math.Floor(ToL(cc0, l));
            Func<int, double> step = l => Math.Atan(2.0 / Math.Max(2, Math.Max(tws[l], ths[l])));

            // the template at level l turned by a; position (p, q) puts the reference point at (p + frR + sr, q + frC + sc)
            Func<int, double, double, double, Rot> makeRotS = (l, a, sr, sc) =>
            {
                var t = tp[l];
                int tw = tws[l], th = ths[l], S = levels[l].S;
                double cr = ToL(cr0, l), cc = ToL(cc0, l), fr = frR(l) + sr, fc = frC(l) + sc, co = Math.Cos(a), si = Math.Sin(a);
                int hr = (int)Math.Ceiling(Math.Abs(co) * th / 2.0 + Math.Abs(si) * tw / 2.0) + 1, hc = (int)Math.Ceiling(Math.Abs(si) * th / 2.0 + Math.Abs(co) * tw / 2.0) + 1;
                var ks = new List<int>(); var ms = new List<int>(); var vs = new List<double>();
                for (int k = -hr; k <= hr; k++)
                    for (int m = -hc; m <= hc; m++)
                    {
                        double dr = k - fr, dc = m - fc, y = cr + co * dr + si * dc, x = cc - si * dr + co * dc;
                        if (y < -1e-6 || y > th - 1 + 1e-6 || x < -1e-6 || x > tw - 1 + 1e-6) continue;
                        ks.Add(k); ms.Add(m); vs.Add(Bilinear(t, tw, th, y, x));
                    }
                if (vs.Count < 4) return null;
                double mean = vs.Average(), norm = Math.Sqrt(vs.Sum(v => (v - mean) * (v - mean)));
                if (norm < 1e-3) return null;
                return new Rot
                {
                    Off = ks.Select((k, i) => k * S + ms[i]).ToArray(),
                    Wt = vs.Select(v => (float)((v - mean) / norm)).ToArray(),
                    R0 = ks.Min(), R1 = ks.Max(), C0 = ms.Min(), C1 = ms.Max()
                };
            };
            Func<int, double, Rot> makeRot = (l, a) => makeRotS(l, a, 0, 0);
            // the position must be in the (grown) domain and the template in the image (a pixel of slack above level 0)
            Func<int, Rot, int, int, bool> valid = (l, rt, p, q) =>
            {
                var lv = levels[l];
                int s = l == 0 ? 0 : 1;
                return p >= 0 && q >= 0 && p < lv.H && q < lv.W && lv.Mask[p * lv.W + q]
                    && p + rt.R0 >= -s && p + rt.R1 <= lv.H - 1 + s && q + rt.C0 >= -s && q + rt.C1 <= lv.W - 1 + s;
            };
            Func<int, Rot, int, int, double> score = (l, rt, p, q) =>
            {
                var lv = levels[l];
                var P = lv.P; var off = rt.Off; var wt = rt.Wt;
                int b = (p + Pad) * lv.S + q + Pad, n = off.Length;
                double s = 0, si = 0, sii = 0;
                for (int i = 0; i < n; i++) { double v = P[b + off[i]]; s += wt[i] * v; si += v; sii += v * v; }
                double var = sii - si * si / n;
                return var <= 1e-6 * n ? 0 : s / Math.Sqrt(var);
            };
            Func<int, double> thr = l => top == 0 ? minScore : minScore * (1 - 0.4 * l / top);

            // exhaustive search on the top level: best angle per position, then local maxima
            var lt = levels[top];
            var bestS = new float[lt.W * lt.H];
            var bestA = new float[lt.W * lt.H];
            for (int i = 0; i < bestS.Length; i++) bestS[i] = -2;
            int na = angleExtent <= 0 ? 1 : (int)Math.Ceiling(angleExtent / step(top)) + 1;
            for (int ai = 0; ai < na; ai++)
            {
                double a = na == 1 ? aLo : aLo + angleExtent * ai / (na - 1);
                var rt = makeRot(top, a);
                if (rt == null) continue;
                for (int p = 0; p < lt.H; p++)
                    for (int q = 0; q < lt.W; q++)
                    {
                        if (!valid(top, rt, p, q)) continue;
                        double s = score(top, rt, p, q);
                        if (s > bestS[p * lt.W + q]) { bestS[p * lt.W + q] = (float)s; bestA[p * lt.W + q] = (float)a; }
                    }
            }
            var cands = new List<(int p, int q, double a, double s)>();
            for (int p = 0; p < lt.H; p++)
                for (int q = 0; q < lt.W; q++)
                {
                    float s = bestS[p * lt.W + q];
                    if (s < thr(top)) continue;
                    bool max = true;
                    for (int dp = -1; dp <= 1 && max; dp++)
                        for (int dq = -1; dq <= 1; dq++)
                        {
                            int pp = p + dp, qq = q + dq;
                            if ((dp != 0 || dq != 0) && pp >= 0 && qq >= 0 && pp < lt.H && qq < lt.W && bestS[pp * lt.W + qq] > s) { max = false; break; }
                        }
                    if (max) cands.Add((p, q, bestA[p * lt.W + q], s));
                }
            cands = cands.OrderByDescending(c => c.s).Take(200).ToList();

            // local search at level l around (p, q, a): positions +-2, angles +-K steps, moved while the best lies on the edge
            Func<int, int, int, double, int, (int p, int q, double a, double s)> climb = (l, p, q, a, K) =>
            {
                var best = (p: p, q: q, a: a, s: -2.0);
                double st = step(l);
                for (int it = 0; it < 6; it++)
                {
                    var start = best.s > -2 ? best : (p, q, a, -2.0);
                    bool edge = false;
                    for (int k = -K; k <= K; k++)
                    {
                        double aa = Math.Max(aLo, Math.Min(aHi, start.a + k * st));
                        if (k != 0 && aa == Math.Max(aLo, Math.Min(aHi, start.a + (k - Math.Sign(k)) * st))) continue;
                        var rt = makeRot(l, aa);
                        if (rt == null) continue;
                        for (int dp = -2; dp <= 2; dp++)
                            for (int dq = -2; dq <= 2; dq++)
                            {
                                int pp = start.p + dp, qq = start.q + dq;
                                if (!valid(l, rt, pp, qq)) continue;
                                double s = score(l, rt, pp, qq);
                                if (s > best.s)
                                {
                                    best = (pp, qq, aa, s);
                                    edge = Math.Abs(dp) == 2 || Math.Abs(dq) == 2 || (Math.Abs(k) == K && aa > aLo && aa < aHi);
                                }
                            }
                    }
                    if (!edge || best.s <= -2) break;
                }
                return best;
            };
            for (int l = top - 1; l >= 0; l--)
            {
                int K = (int)Math.Ceiling(step(l + 1) / step(l));
                var next = new List<(int p, int q, double a, double s)>();
                foreach (var c in cands)
                {
                    double r = 2 * (c.p + frR(l + 1)) + 0.5 - frR(l), co = 2 * (c.q + frC(l + 1)) + 0.5 - frC(l);
                    var b = climb(l, (int)Math.Round(r), (int)Math.Round(co), c.a, K);
                    if (b.s >= thr(l) && !next.Any(x => Math.Abs(x.p - b.p) <= 1 && Math.Abs(x.q - b.q) <= 1)) next.Add(b);
                }
                cands = next.OrderByDescending(c => c.s).ToList();
            }
            if (top == 0) cands = cands.Select(c => climb(0, c.p, c.q, c.a, 1)).Where(c => c.s >= minScore).ToList();

            // sub-pixel: (row, column, angle) refined by parabola fits along each in turn, halving the steps, with the
            // template resampled at the fractional position
            bool sub = subPixel != "none" && subPixel != "false";
            Func<double[], double> sAt = x =>
            {
                int p = (int)Math.Round(x[0] - frR(0)), q = (int)Math.Round(x[1] - frC(0));
                var rt = makeRotS(0, x[2], x[0] - frR(0) - p, x[1] - frC(0) - q);
                return rt != null && valid(0, rt, p, q) ? score(0, rt, p, q) : double.NaN;
            };
            var seen = new List<(double r, double c)>();
            foreach (var b in cands.OrderByDescending(c => c.s))
            {
                var x = new[] { b.p + frR(0), b.q + frC(0), b.a };
                double s0 = b.s;
                if (sub)
                {
                    var h = new[] { 0.5, 0.5, step(0) / 2 };
                    for (int it = 0; it < 4; it++)
                    {
                        for (int d = 0; d < 3; d++)
                        {
                            if (d == 2 && angleExtent <= 0) continue;
                            var xm = (double[])x.Clone(); xm[d] -= h[d];
                            var xp = (double[])x.Clone(); xp[d] += h[d];
                            if (d == 2) { xm[2] = Math.Max(aLo, xm[2]); xp[2] = Math.Min(aHi, xp[2]); }
                            double sm = xm[d] == x[d] ? double.NaN : sAt(xm), sp = xp[d] == x[d] ? double.NaN : sAt(xp);
                            var xn = (double[])x.Clone();
                            if (!double.IsNaN(sm) && !double.IsNaN(sp) && sm - 2 * s0 + sp < 0)
                                xn[d] += Math.Max(-h[d], Math.Min(h[d], h[d] * (sm - sp) / (2 * (sm - 2 * s0 + sp))));
                            double sn = xn[d] == x[d] ? double.NaN : sAt(xn);
                            foreach (var (xc, sc) in new[] { (xm, sm), (xp, sp), (xn, sn) })
                                if (!double.IsNaN(sc) && sc > s0) { x = xc; s0 = sc; }
                        }
                        for (int d = 0; d < 3; d++) h[d] /= 2;
                    }
                }
                double row = x[0], col = x[1];
                int ir = (int)Math.Floor(row + 0.5), ic = (int)Math.Floor(col + 0.5);
                if (s0 < minScore || ir < 0 || ic < 0 || ir >= img.Height || ic >= img.Width || !strict[ir * img.Width + ic]) continue;
                if (seen.Any(v => Math.Abs(v.r - row) < 2 && Math.Abs(v.c - col) < 2)) continue;
                seen.Add((row, col));
                res.Add(new[] { row, col, x[2], Math.Min(1, s0) });
            }
            return res.OrderByDescending(v => v[3]).ToList();
        }

        /// <summary>
        /// Best first: drops a match whose template box (the axis-parallel box around the turned template) overlaps a kept
        /// one by more than maxOverlap (intersection over the smaller box), and keeps at most numMatches (0 = all).
        /// </summary>
        internal static List<(double[] f, HShapeModel m)> Prune(List<(double[] f, HShapeModel m)> found, int numMatches, double maxOverlap)
        {
            Func<(double[] f, HShapeModel m), (double r1, double c1, double r2, double c2)> box = x =>
            {
                double co = Math.Abs(Math.Cos(x.f[2])), si = Math.Abs(Math.Sin(x.f[2]));
                double hr = (co * x.m.TH + si * x.m.TW) / 2, hc = (si * x.m.TH + co * x.m.TW) / 2;
                return (x.f[0] - hr, x.f[1] - hc, x.f[0] + hr, x.f[1] + hc);
            };
            var kept = new List<(double[] f, HShapeModel m)>();
            foreach (var x in found.OrderByDescending(x => x.f[3]))
            {
                if (numMatches > 0 && kept.Count >= numMatches) break;
                var a = box(x);
                bool ok = kept.All(y =>
                {
                    var b = box(y);
                    double ih = Math.Min(a.r2, b.r2) - Math.Max(a.r1, b.r1), iw = Math.Min(a.c2, b.c2) - Math.Max(a.c1, b.c1);
                    double inter = ih > 0 && iw > 0 ? ih * iw : 0;
                    return inter <= maxOverlap * Math.Min((a.r2 - a.r1) * (a.c2 - a.c1), (b.r2 - b.r1) * (b.c2 - b.c1));
                });
                if (ok) kept.Add(x);
            }
            return kept;
        }
    }
}
