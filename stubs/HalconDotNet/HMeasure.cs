// Stand-in for HALCON's HMeasure (HALCON can't be had here): a 1-D measure handle.
using System;
using System.Collections.Generic;

namespace HalconDotNet
{
    public class HMeasure : IDisposable
    {
        private bool valid;
        private double row, col, phi, len1, len2;

        public HMeasure() { }

        /// <summary>Frees the handle; it stays usable (GenMeasureRectangle2 refills it).</summary>
        public void Dispose() { valid = false; }

        /// <summary>
        /// Profile box: centre, phi in radians, half-lengths length1 (along the profile) and length2. The profile runs
        /// along (-sin phi, cos phi) (rows pointing down: phi = -pi/2 runs down the image) from centre - length1 to
        /// centre + length1, and is averaged across 2*length2. Sampling is nearest-neighbour; width/height are not needed.
        /// </summary>
        public void GenMeasureRectangle2(double row, double column, double phi, double length1, double length2,
            int width, int height, string interpolation)
        {
            this.row = row; col = column; this.phi = phi; len1 = Math.Abs(length1); len2 = Math.Abs(length2);
            valid = true;
        }

        /// <summary>
        /// Subpixel edges along the profile of the image's first plane (its domain is ignored, samples outside the image
        /// take the nearest border pixel): the profile is smoothed with a Gaussian of sigma, differentiated (central
        /// difference) and scaled by sigma·√(2π), so a step of height h gives an amplitude of about h; an edge is a local
        /// extremum of that amplitude with |amplitude| &gt;= threshold, refined by a parabola. transition "positive" (dark
        /// to light along the profile), "negative" or "all"; select "first", "last" or "all" (in profile order).
        /// amplitude is the signed scaled derivative, distance the distances between consecutive returned edges.
        /// </summary>
        public void MeasurePos(HImage image, double sigma, double threshold, string transition, string select,
            out HTuple rowEdge, out HTuple columnEdge, out HTuple amplitude, out HTuple distance)
        {
            if (!valid) throw new InvalidOperationException("HMeasure: GenMeasureRectangle2 was not called");
            if (image.Planes.Length == 0) throw new InvalidOperationException("HMeasure: empty image");
            var px = image.Planes[0];
            int w = image.Width, h = image.Height;
            double ur = -Math.Sin(phi), uc = Math.Cos(phi), vr = uc, vc = -ur;
            int n = (int)Math.Floor(2 * len1 + 1e-9) + 1, m = (int)Math.Floor(2 * len2 + 1e-9) + 1;
            double half = (n - 1) / 2.0, halfM = (m - 1) / 2.0;
            var prof = new double[n];
            for (int k = 0; k < n; k++)
            {
                double s = 0, t = k - half;
                for (int j = 0; j < m; j++)
                {
                    double q = j - halfM;
                    int r = (int)Math.Floor(row + t * ur + q * vr + 0.5), c = (int)Math.Floor(col + t * uc + q * vc + 0.5);
                    r = Math.Min(Math.Max(r, 0), h - 1); c = Math.Min(Math.Max(c, 0), w - 1);
                    s += px[r * w + c];
                }
                prof[k] = s / m;
            }
            var sm = prof;
            if (sigma > 0)
            {
                int K = Math.Max(1, (int)Math.Ceiling(3 * sigma));
                var g = new double[2 * K + 1];
                double gs = 0;
                for (int i = -K; i <= K; i++) gs += g[i + K] = Math.Exp(-i * i / (2 * sigma * sigma));
                sm = new double[n];
                for (int k = 0; k < n; k++)
                {
                    double s = 0;
                    for (int i = -K; i <= K; i++) s += g[i + K] * prof[Math.Min(Math.Max(k + i, 0), n - 1)];
                    sm[k] = s / gs;
                }
            }
            var d = new double[n];
            double sc = sigma > 0 ? sigma * Math.Sqrt(2 * Math.PI) : 1;
            for (int k = 1; k < n - 1; k++) d[k] = sc * (sm[k + 1] - sm[k - 1]) / 2;
            if (n > 1) { d[0] = sc * (sm[1] - sm[0]); d[n - 1] = sc * (sm[n - 1] - sm[n - 2]); }
            var edges = new List<(double t, double amp)>();
            for (int k = 1; k < n - 1; k++)
            {
                double a = d[k - 1], b = d[k], c = d[k + 1];
                if (Math.Abs(b) < threshold || b == 0) continue;
                if (transition == "positive" && b < 0 || transition == "negative" && b > 0) continue;
                double sb = Math.Sign(b);
                if (!(sb * b >= sb * a && sb * b > sb * c)) continue;
                double den = a - 2 * b + c, off = den != 0 ? 0.5 * (a - c) / den : 0;
                off = Math.Max(-0.5, Math.Min(0.5, off));
                edges.Add((k + off - half, b - 0.25 * (a - c) * off));
            }
            if (edges.Count > 0 && select == "first") edges = edges.GetRange(0, 1);
            else if (edges.Count > 0 && select == "last") edges = edges.GetRange(edges.Count - 1, 1);
            rowEdge = new HTuple(); columnEdge = new HTuple(); amplitude = new HTuple(); distance = new HTuple();
            for (int i = 0; i < edges.Count; i++)
            {
                rowEdge[i] = row + edges[i].t * ur;
                columnEdge[i] = col + edges[i].t * uc;
                amplitude[i] = edges[i].amp;
                if (i > 0) distance[i - 1] = Math.Abs(edges[i].t - edges[i - 1].t);
            }
        }
    }
}
