// Stand-in for HALCON's HImage (HALCON can't be had here): an image is its byte pixel planes (1 or 3),
// decoded and encoded through SixLabors.ImageSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Tiff;
using SixLabors.ImageSharp.PixelFormats;

namespace HalconDotNet
{
    public class HImage : HObject
    {
        internal int Width, Height;
        internal byte[][] Planes = new byte[0][];
        /// <summary>The domain as run triples (row, colBegin, colEnd), colEnd inclusive, normalized as in
        /// HRegion.Objs and inside the image rectangle; null means the full image.</summary>
        internal int[] Domain;

        public HImage()
        {
        }

        /// <summary>
        /// Decodes bmp, jpg, png, gif and tif, keeping the file's channels: a colour file (24 bits a pixel or more) gives
        /// three planes (R, G, B); a grey or palette file one plane when its pixels are all grey, else three.
        /// </summary>
        public void ReadImage(string fileName)
        {
            using (var img = Image.Load<Rgb24>(fileName))
            {
                int w = img.Width, h = img.Height;
                var r = new byte[w * h];
                var g = new byte[w * h];
                var b = new byte[w * h];
                bool grey = !(Image.Identify(fileName)?.PixelType.BitsPerPixel >= 24);
                img.ProcessPixelRows(acc =>
                {
                    for (int y = 0; y < h; y++)
                    {
                        var row = acc.GetRowSpan(y);
                        for (int x = 0; x < w; x++)
                        {
                            int i = y * w + x;
                            r[i] = row[x].R; g[i] = row[x].G; b[i] = row[x].B;
                            if (r[i] != g[i] || g[i] != b[i]) grey = false;
                        }
                    }
                });
                Set(w, h, grey ? new[] { r } : new[] { r, g, b });
            }
        }

        /// <summary>Copies a packed 8-bit buffer of width × height bytes.</summary>
        public void GenImage1(string type, int width, int height, IntPtr pixelPointer)
        {
            var p = new byte[width * height];
            Marshal.Copy(pixelPointer, p, 0, p.Length);
            Set(width, height, new[] { p });
        }

        /// <summary>Splits an interleaved buffer (format "bgr" or "rgb", 3 bytes a pixel) into R, G, B planes.</summary>
        public void GenImageInterleaved(IntPtr pixelPointer, string colorFormat, int originalWidth, int originalHeight,
            int alignment, string type, int imageWidth, int imageHeight, int startRow, int startColumn, int bitsPerChannel, int bitShift)
        {
            var src = new byte[originalWidth * originalHeight * 3];
            Marshal.Copy(pixelPointer, src, 0, src.Length);
            bool bgr = colorFormat == "bgr";
            var planes = new[] { new byte[imageWidth * imageHeight], new byte[imageWidth * imageHeight], new byte[imageWidth * imageHeight] };
            for (int y = 0; y < imageHeight; y++)
                for (int x = 0; x < imageWidth; x++)
                {
                    int s = ((y + startRow) * originalWidth + x + startColumn) * 3;
                    int d = y * imageWidth + x;
                    planes[0][d] = src[s + (bgr ? 2 : 0)];
                    planes[1][d] = src[s + 1];
                    planes[2][d] = src[s + (bgr ? 0 : 2)];
                }
            Set(imageWidth, imageHeight, planes);
        }

        public void GetImageSize(out int width, out int height)
        {
            width = Width;
            height = Height;
        }

        internal void Set(int width, int height, byte[][] planes)
        {
            Width = width;
            Height = height;
            Planes = planes;
            Domain = null;
        }

        /// <summary>The full image rectangle as normalized runs.</summary>
        internal int[] FullDomain()
        {
            var d = new int[Width > 0 ? Height * 3 : 0];
            for (int y = 0; Width > 0 && y < Height; y++) { d[3 * y] = y; d[3 * y + 1] = 0; d[3 * y + 2] = Width - 1; }
            return d;
        }

        /// <summary>The domain as a region with one object.</summary>
        public HRegion GetDomain() => HRegion.FromObjs(new[] { Domain ?? FullDomain() });

        /// <summary>
        /// A new HImage sharing this image's Planes arrays (SetGrayval on it writes through to this image) whose
        /// Domain is the union of the region's objects clipped to the image rectangle (the old domain is replaced).
        /// </summary>
        public HImage ReduceDomain(HRegion region)
        {
            var img = new HImage();
            img.Set(Width, Height, Planes);
            img.Domain = Clip(region);
            return img;
        }

        public override void Dispose()
        {
            Set(0, 0, new byte[0][]);
        }

        // ---- helpers ----

        private int[] Dom => Domain ?? FullDomain();

        private byte[] Gray
        {
            get
            {
                if (Planes.Length == 0) throw new InvalidOperationException("The HImage holds no image");
                return Planes[0];
            }
        }

        /// <summary>A new image of this size and domain holding the given planes.</summary>
        private HImage With(byte[][] planes)
        {
            var img = new HImage();
            img.Set(Width, Height, planes);
            img.Domain = Domain == null ? null : (int[])Domain.Clone();
            return img;
        }

        /// <summary>Bounding box of normalized runs; r1 &gt; r2 when there are none.</summary>
        internal static void BBox(int[] runs, out int r1, out int c1, out int r2, out int c2)
        {
            r1 = c1 = int.MaxValue; r2 = c2 = int.MinValue;
            for (int i = 0; i + 2 < runs.Length; i += 3)
            {
                r1 = Math.Min(r1, runs[i]); r2 = Math.Max(r2, runs[i]);
                c1 = Math.Min(c1, runs[i + 1]); c2 = Math.Max(c2, runs[i + 2]);
            }
        }

        /// <summary>The union of the region's objects clipped to the image rectangle, as normalized runs.</summary>
        private int[] Clip(HRegion region)
        {
            var runs = new List<(int r, int c1, int c2)>();
            foreach (var o in region.Objs)
                foreach (var (r, c1, c2) in HRegion.Runs(o))
                    if (r >= 0 && r < Height && c2 >= 0 && c1 < Width)
                        runs.Add((r, Math.Max(c1, 0), Math.Min(c2, Width - 1)));
            return HRegion.Normalize(runs);
        }

        /// <summary>Intersection of two normalized run lists (null = full image).</summary>
        private static int[] Intersect(int[] a, int[] b)
        {
            if (a == null) return b;
            if (b == null) return a;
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

        /// <summary>One region object: the pixels of runs (normalized) for which keep(row, col) holds.</summary>
        private static HRegion Pick(int[] runs, Func<int, int, bool> keep)
        {
            var res = new List<int>();
            for (int i = 0; i + 2 < runs.Length; i += 3)
            {
                int r = runs[i], b = -1;
                for (int c = runs[i + 1]; c <= runs[i + 2] + 1; c++)
                {
                    bool k = c <= runs[i + 2] && keep(r, c);
                    if (k && b < 0) b = c;
                    else if (!k && b >= 0) { res.Add(r); res.Add(b); res.Add(c - 1); b = -1; }
                }
            }
            var reg = new HRegion();
            reg.Objs.Add(res.ToArray());
            return reg;
        }

        /// <summary>Index i mirrored into 0..n-1 (the border pixel is not repeated).</summary>
        private static int Mir(int i, int n)
        {
            if (n == 1) return 0;
            while (i < 0 || i >= n) i = i < 0 ? -i : 2 * n - 2 - i;
            return i;
        }

        /// <summary>out[o + i*stride] = sum (op 0/1), min (op 2) or max (op 3) of line[i..i+k-1], i &lt; n (g, h: scratch).</summary>
        private static void Slide(long[] line, int n, int k, int op, long[] outp, int o, int stride, long[] g, long[] h)
        {
            if (op < 2)
            {
                long s = 0;
                for (int i = 0; i < k; i++) s += line[i];
                for (int i = 0; i < n; i++) { outp[o + i * stride] = s; if (i + 1 < n) s += line[i + k] - line[i]; }
                return;
            }
            int len = n + k - 1;
            bool max = op == 3;
            for (int i = 0; i < len; i++)
                g[i] = i % k == 0 ? line[i] : (max ? Math.Max(g[i - 1], line[i]) : Math.Min(g[i - 1], line[i]));
            for (int i = len - 1; i >= 0; i--)
                h[i] = (i + 1) % k == 0 || i == len - 1 ? line[i] : (max ? Math.Max(h[i + 1], line[i]) : Math.Min(h[i + 1], line[i]));
            for (int i = 0; i < n; i++)
                outp[o + i * stride] = max ? Math.Max(h[i], g[i + k - 1]) : Math.Min(h[i], g[i + k - 1]);
        }

        /// <summary>
        /// Window sums (op 0), sums of squares (1), minima (2) or maxima (3) over (2hw+1) x (2hh+1) pixels,
        /// mirrored at the image border, for each pixel of the rectangle (r0, c0, bh rows, bw columns), row-major.
        /// </summary>
        private static long[] Window(byte[] p, int W, int H, int r0, int c0, int bh, int bw, int hw, int hh, int op)
        {
            int eh = bh + 2 * hh, ew = bw + 2 * hw, m = Math.Max(eh, ew);
            var tmp = new long[eh * bw];
            var line = new long[m];
            long[] g = new long[m], h = new long[m];
            var cols = new int[ew];
            for (int x = 0; x < ew; x++) cols[x] = Mir(c0 - hw + x, W);
            for (int y = 0; y < eh; y++)
            {
                int sr = Mir(r0 - hh + y, H) * W;
                for (int x = 0; x < ew; x++) { long v = p[sr + cols[x]]; line[x] = op == 1 ? v * v : v; }
                Slide(line, bw, 2 * hw + 1, op, tmp, y * bw, 1, g, h);
            }
            var res = new long[bh * bw];
            for (int x = 0; x < bw; x++)
            {
                for (int y = 0; y < eh; y++) line[y] = tmp[y * bw + x];
                Slide(line, bh, 2 * hh + 1, op == 1 ? 0 : op, res, x, bw, g, h);
            }
            return res;
        }

        /// <summary>
        /// A gray filter over a mask of maskWidth x maskHeight (an even size uses the next odd one), op 0 mean, 2 min,
        /// 3 max, 4 median, on every plane. The values are computed on the domain's bounding box grown by half the mask
        /// (so filters can be chained), reading the pixels around the domain too and mirroring at the image border;
        /// other pixels keep their values. The domain is kept.
        /// </summary>
        private HImage Filter(int maskWidth, int maskHeight, int op)
        {
            int hw = Math.Max(maskWidth, 1) / 2, hh = Math.Max(maskHeight, 1) / 2;
            var planes = Planes.Select(p => (byte[])p.Clone()).ToArray();
            BBox(Dom, out int r1, out int c1, out int r2, out int c2);
            if (r1 <= r2)
            {
                r1 = Math.Max(r1 - hh, 0); c1 = Math.Max(c1 - hw, 0);
                r2 = Math.Min(r2 + hh, Height - 1); c2 = Math.Min(c2 + hw, Width - 1);
                int bw = c2 - c1 + 1;
                long n = (2L * hw + 1) * (2L * hh + 1);
                for (int k = 0; k < Planes.Length; k++)
                    for (int s0 = r1; s0 <= r2; s0 += Strip)
                    {
                        int sh = Math.Min(Strip, r2 - s0 + 1);
                        if (op == 4) { Median(Planes[k], Width, Height, s0, c1, sh, bw, hw, hh, planes[k]); continue; }
                        var v = Window(Planes[k], Width, Height, s0, c1, sh, bw, hw, hh, op);
                        for (int y = 0; y < sh; y++)
                            for (int x = 0; x < bw; x++)
                            {
                                long s = v[y * bw + x];
                                planes[k][(s0 + y) * Width + c1 + x] = (byte)(op == 0 ? (s + n / 2) / n : s);
                            }
                    }
            }
            return With(planes);
        }

        /// <summary>Median over (2hw+1) x (2hh+1) (mirrored border) for the rectangle, with a sliding histogram.</summary>
        private static void Median(byte[] p, int W, int H, int r0, int c0, int bh, int bw, int hw, int hh, byte[] outp)
        {
            int k = (2 * hw + 1) * (2 * hh + 1) / 2;
            var hist = new int[256];
            var rows = new int[2 * hh + 1];
            for (int y = 0; y < bh; y++)
            {
                Array.Clear(hist, 0, 256);
                for (int j = 0; j < rows.Length; j++) rows[j] = Mir(r0 + y - hh + j, H) * W;
                for (int dx = -hw; dx <= hw; dx++)
                {
                    int cc = Mir(c0 + dx, W);
                    foreach (int rr in rows) hist[p[rr + cc]]++;
                }
                int med = 0, lt = 0;
                while (lt + hist[med] <= k) lt += hist[med++];
                outp[(r0 + y) * W + c0] = (byte)med;
                for (int x = 1; x < bw; x++)
                {
                    int co = Mir(c0 + x - 1 - hw, W), ci = Mir(c0 + x + hw, W);
                    foreach (int rr in rows)
                    {
                        int vo = p[rr + co], vi = p[rr + ci];
                        hist[vo]--; if (vo < med) lt--;
                        hist[vi]++; if (vi < med) lt++;
                    }
                    while (lt > k) lt -= hist[--med];
                    while (lt + hist[med] <= k) lt += hist[med++];
                    outp[(r0 + y) * W + c0 + x] = (byte)med;
                }
            }
        }

        /// <summary>Rows per band of the window filters, to bound their memory.</summary>
        private const int Strip = 256;

        private static byte ToByte(double v) => (byte)Math.Max(0, Math.Min(255, Math.Round(v)));

        // ---- members ----

        /// <summary>
        /// Saves through ImageSharp ("jpg"/"jpeg", "png", "bmp", "tif"/"tiff"; the format's extension is appended when
        /// the file name has none); 1 plane gives a grey picture, 3 planes an RGB one; pixels outside the domain get fillColor.
        /// </summary>
        public void WriteImage(string format, int fillColor, string fileName)
        {
            if (Planes.Length == 0) throw new InvalidOperationException("The HImage holds no image");
            string f = format.Trim().ToLowerInvariant();
            IImageEncoder enc; string ext;
            if (f.StartsWith("jp")) { enc = new JpegEncoder(); ext = ".jpg"; }
            else if (f.StartsWith("png")) { enc = new PngEncoder(); ext = ".png"; }
            else if (f.StartsWith("bmp")) { enc = new BmpEncoder(); ext = ".bmp"; }
            else if (f.StartsWith("tif")) { enc = new TiffEncoder(); ext = ".tif"; }
            else throw new ArgumentException("WriteImage: unsupported format " + format);
            if (Path.GetExtension(fileName) == "") fileName += ext;
            var planes = Planes;
            if (Domain != null)
            {
                byte fill = ToByte(fillColor);
                planes = Planes.Select(p => Enumerable.Repeat(fill, p.Length).ToArray()).ToArray();
                foreach (var (r, c1, c2) in HRegion.Runs(Domain))
                    for (int k = 0; k < planes.Length; k++) Array.Copy(Planes[k], r * Width + c1, planes[k], r * Width + c1, c2 - c1 + 1);
            }
            int w = Width, h = Height;
            if (planes.Length == 1)
                using (var img = Image.LoadPixelData<L8>(planes[0], w, h)) img.Save(fileName, enc);
            else
            {
                var rgb = new byte[w * h * 3];
                for (int i = 0; i < w * h; i++) { rgb[3 * i] = planes[0][i]; rgb[3 * i + 1] = planes[1][i]; rgb[3 * i + 2] = planes[2][i]; }
                using (var img = Image.LoadPixelData<Rgb24>(rgb, w, h)) img.Save(fileName, enc);
            }
        }

        /// <summary>The domain's bounding box cut out as a new image; its domain is the old domain shifted to the crop.</summary>
        public HImage CropDomain()
        {
            if (Domain == null) return With(Planes.Select(p => (byte[])p.Clone()).ToArray());
            BBox(Domain, out int r1, out int c1, out int r2, out int c2);
            if (r1 > r2) throw new InvalidOperationException("CropDomain: the domain is empty");
            var img = Crop(r1, c1, r2, c2);
            var d = (int[])Domain.Clone();
            for (int i = 0; i + 2 < d.Length; i += 3) { d[i] -= r1; d[i + 1] -= c1; d[i + 2] -= c1; }
            img.Domain = img.Width * img.Height == HRegion.AreaOf(d) ? null : d;
            return img;
        }

        /// <summary>The rectangle (clipped to the image) as a new image with full domain.</summary>
        public HImage CropRectangle1(int row1, int column1, int row2, int column2)
        {
            row1 = Math.Max(row1, 0); column1 = Math.Max(column1, 0);
            row2 = Math.Min(row2, Height - 1); column2 = Math.Min(column2, Width - 1);
            if (row1 > row2 || column1 > column2) throw new ArgumentException("CropRectangle1: the rectangle lies outside the image");
            return Crop(row1, column1, row2, column2);
        }

        private HImage Crop(int r1, int c1, int r2, int c2)
        {
            int w = c2 - c1 + 1, h = r2 - r1 + 1;
            var planes = Planes.Select(p =>
            {
                var q = new byte[w * h];
                for (int y = 0; y < h; y++) Array.Copy(p, (r1 + y) * Width + c1, q, y * w, w);
                return q;
            }).ToArray();
            var img = new HImage();
            img.Set(w, h, planes);
            return img;
        }

        /// <summary>Pixels of the domain with min &lt;= gray &lt;= max (first plane), as one region object.</summary>
        public HRegion Threshold(HTuple minGray, HTuple maxGray)
        {
            double lo = minGray.D, hi = maxGray.D;
            var g = Gray;
            int w = Width;
            return Pick(Dom, (r, c) => { int v = g[r * w + c]; return v >= lo && v <= hi; });
        }

        /// <summary>
        /// "smooth_histo": the domain's gray histogram (first plane) is smoothed with a growing Gaussian until at most two
        /// peaks remain; the threshold is the minimum between the two, the middle of a flat one ("dark": gray &lt;=
        /// threshold, "light": gray &gt; threshold). With a single peak (a nearly uniform domain) the threshold is that peak.
        /// </summary>
        public HRegion BinaryThreshold(string method, string lightDark, out HTuple usedThreshold)
        {
            var g = Gray;
            int w = Width;
            var dom = Dom;
            var hist = new double[256];
            foreach (var (r, c1, c2) in HRegion.Runs(dom))
                for (int c = c1; c <= c2; c++) hist[g[r * w + c]]++;
            double[] s = hist;
            List<int> peaks = Peaks(s);
            for (double sigma = 0.5; peaks.Count > 2 && sigma < 128; sigma *= 1.25)
            {
                s = Smooth(hist, sigma);
                peaks = Peaks(s);
            }
            int t;
            if (peaks.Count >= 2)
            {
                int t1 = peaks[0], t2;
                for (int i = peaks[0]; i <= peaks[1]; i++) if (s[i] < s[t1]) t1 = i;
                for (t2 = t1; s[t2 + 1] == s[t1]; t2++) { }
                t = (t1 + t2) / 2;
            }
            else t = peaks.Count == 1 ? peaks[0] : 128;
            usedThreshold = new HTuple(t);
            bool dark = lightDark != "light";
            return Pick(dom, (r, c) => dark ? g[r * w + c] <= t : g[r * w + c] > t);
        }

        private static double[] Smooth(double[] h, double sigma)
        {
            int rad = (int)Math.Ceiling(3 * sigma);
            var k = Enumerable.Range(-rad, 2 * rad + 1).Select(i => Math.Exp(-i * i / (2 * sigma * sigma))).ToArray();
            var res = new double[h.Length];
            for (int i = 0; i < h.Length; i++)
            {
                double s = 0, ws = 0;
                for (int j = -rad; j <= rad; j++)
                    if (i + j >= 0 && i + j < h.Length) { s += k[j + rad] * h[i + j]; ws += k[j + rad]; }
                res[i] = s / ws;
            }
            return res;
        }

        /// <summary>Centres of the local maxima (plateaus count once; outside the range counts as 0).</summary>
        private static List<int> Peaks(double[] h)
        {
            var res = new List<int>();
            int n = h.Length;
            for (int i = 0; i < n; i++)
            {
                if (h[i] <= 0) continue;
                int j = i;
                while (j + 1 < n && h[j + 1] == h[i]) j++;
                double left = i > 0 ? h[i - 1] : 0, right = j + 1 < n ? h[j + 1] : 0;
                if (left < h[i] && right < h[i]) res.Add((i + j) / 2);
                i = j;
            }
            return res;
        }

        /// <summary>
        /// The receiver is the original, thresholdImage the smoothed reference; over both domains keeps the pixels of the
        /// receiver (first plane) with "dark": g &lt;= ref - offset, "light": g &gt;= ref + offset, "equal": |g - ref| &lt;=
        /// offset, "not_equal": |g - ref| &gt; offset.
        /// </summary>
        public HRegion DynThreshold(HImage thresholdImage, double offset, string lightDark)
        {
            if (thresholdImage.Width != Width || thresholdImage.Height != Height) throw new ArgumentException("DynThreshold: the images differ in size");
            byte[] g = Gray, rf = thresholdImage.Gray;
            int w = Width;
            var dom = Intersect(Domain, thresholdImage.Domain) ?? FullDomain();
            switch (lightDark)
            {
                case "dark": return Pick(dom, (r, c) => g[r * w + c] <= rf[r * w + c] - offset);
                case "light": return Pick(dom, (r, c) => g[r * w + c] >= rf[r * w + c] + offset);
                case "equal": return Pick(dom, (r, c) => Math.Abs(g[r * w + c] - rf[r * w + c]) <= offset);
                case "not_equal": return Pick(dom, (r, c) => Math.Abs(g[r * w + c] - rf[r * w + c]) > offset);
                default: throw new ArgumentException("DynThreshold: LightDark " + lightDark);
            }
        }

        /// <summary>
        /// Local mean m and deviation d over maskWidth x maskHeight (mirrored border, pixels around the domain included);
        /// v = max(stdDevScale·d, absThreshold) (for a negative scale min(|scale|·d, absThreshold)); keeps domain pixels
        /// with "dark": g &lt;= m - v, "light": g &gt;= m + v, "equal": |g - m| &lt;= v, "not_equal": |g - m| &gt; v.
        /// </summary>
        public HRegion VarThreshold(int maskWidth, int maskHeight, double stdDevScale, double absThreshold, string lightDark)
        {
            var g = Gray;
            var dom = Dom;
            BBox(dom, out int r1, out int c1, out int r2, out int c2);
            if (r1 > r2) return Pick(dom, (r, c) => false);
            int hw = Math.Max(maskWidth, 1) / 2, hh = Math.Max(maskHeight, 1) / 2, bw = c2 - c1 + 1, w = Width;
            double n = (2.0 * hw + 1) * (2.0 * hh + 1);
            var res = new List<int>();
            for (int s0 = r1, i0 = 0; s0 <= r2; s0 += Strip)
            {
                int sh = Math.Min(Strip, r2 - s0 + 1), i1 = i0;
                while (i1 < dom.Length && dom[i1] < s0 + sh) i1 += 3;
                var s1 = Window(g, Width, Height, s0, c1, sh, bw, hw, hh, 0);
                var s2 = Window(g, Width, Height, s0, c1, sh, bw, hw, hh, 1);
                var part = new int[i1 - i0];
                Array.Copy(dom, i0, part, 0, part.Length);
                i0 = i1;
                res.AddRange(Pick(part, (r, c) =>
                {
                    int i = (r - s0) * bw + c - c1;
                    double m = s1[i] / n, d = Math.Sqrt(Math.Max(0, s2[i] / n - m * m));
                    double v = stdDevScale >= 0 ? Math.Max(stdDevScale * d, absThreshold) : Math.Min(-stdDevScale * d, absThreshold);
                    double x = g[r * w + c] - m;
                    switch (lightDark)
                    {
                        case "dark": return x <= -v;
                        case "light": return x >= v;
                        case "equal": return Math.Abs(x) <= v;
                        default: return Math.Abs(x) > v;
                    }
                }).Objs[0]);
            }
            return HRegion.FromObjs(new[] { res.ToArray() });
        }

        /// <summary>Box mean (rounded) on every plane; see Filter for the mask and border.</summary>
        public HImage MeanImage(int maskWidth, int maskHeight) => Filter(maskWidth, maskHeight, 0);
        public HImage MedianRect(int maskWidth, int maskHeight) => Filter(maskWidth, maskHeight, 4);
        /// <summary>Gray maximum over maskWidth x maskHeight.</summary>
        public HImage GrayDilationRect(int maskWidth, int maskHeight) => Filter(maskWidth, maskHeight, 3);
        /// <summary>Gray minimum over maskWidth x maskHeight.</summary>
        public HImage GrayErosionRect(int maskWidth, int maskHeight) => Filter(maskWidth, maskHeight, 2);

        /// <summary>A copy whose pixels in the region (every plane) are set to grayval; the domain is kept.</summary>
        public HImage PaintRegion(HRegion region, double grayval, string type)
        {
            var planes = Planes.Select(p => (byte[])p.Clone()).ToArray();
            byte v = ToByte(grayval);
            foreach (var (r, c1, c2) in HRegion.Runs(Clip(region)))
                foreach (var p in planes) for (int c = c1; c <= c2; c++) p[r * Width + c] = v;
            return With(planes);
        }

        private int Index(HTuple rows, HTuple columns, int i)
        {
            long r = HTuple.ToLong(rows.Vals[i]), c = HTuple.ToLong(columns.Vals[i]);
            if (r < 0 || r >= Height || c < 0 || c >= Width) throw new ArgumentOutOfRangeException(nameof(rows), "Point (" + r + ", " + c + ") outside the image");
            return (int)r * Width + (int)c;
        }

        /// <summary>Gray values (first plane, ints) at the points.</summary>
        public HTuple GetGrayval(HTuple rows, HTuple columns)
        {
            var g = Gray;
            var res = new int[rows.Length];
            for (int i = 0; i < res.Length; i++) res[i] = g[Index(rows, columns, i)];
            return new HTuple(res);
        }

        /// <summary>Writes in place into the first plane (shared with images from ReduceDomain); one value or one per point.</summary>
        public void SetGrayval(HTuple rows, HTuple columns, HTuple grayval)
        {
            var g = Gray;
            for (int i = 0; i < rows.Length; i++)
                g[Index(rows, columns, i)] = ToByte(HTuple.ToDouble(grayval.Vals[grayval.Length == 1 ? 0 : i]));
        }

        /// <summary>Mean and standard deviation (first plane) inside the first region (clipped to the image); 0 for an empty one.</summary>
        public double Intensity(HRegion regions, out double deviation)
        {
            if (regions.Objs.Count == 0) throw new InvalidOperationException("Intensity: the HRegion holds no region");
            var g = Gray;
            double n = 0, s = 0, s2 = 0;
            foreach (var (r, c1, c2) in HRegion.Runs(Clip(regions.SelectObj(1))))
                for (int c = c1; c <= c2; c++) { double v = g[r * Width + c]; n++; s += v; s2 += v * v; }
            if (n == 0) { deviation = 0; return 0; }
            double m = s / n;
            deviation = Math.Sqrt(Math.Max(0, s2 / n - m * m));
            return m;
        }

        /// <summary>
        /// Maps every pixel back through the inverse transform (bilinear, or nearest for "nearest_neighbor"); same size,
        /// pixels mapping outside the image get 0. The domain is the pixels whose source lies in the old domain.
        /// </summary>
        public HImage AffineTransImage(HHomMat2D homMat2D, string interpolation, string adaptImageSize)
        {
            var m = homMat2D.M;
            double det = m[0] * m[4] - m[1] * m[3];
            if (Math.Abs(det) < 1e-12) throw new ArgumentException("AffineTransImage: singular transform");
            double a = m[4] / det, b = -m[1] / det, d = -m[3] / det, e = m[0] / det;
            bool nearest = interpolation == "nearest_neighbor";
            int W = Width, H = Height;
            var planes = Planes.Select(p => new byte[p.Length]).ToArray();
            bool[] inDom = null;
            if (Domain != null)
            {
                inDom = new bool[W * H];
                foreach (var (r, c1, c2) in HRegion.Runs(Domain)) for (int c = c1; c <= c2; c++) inDom[r * W + c] = true;
            }
            var runs = new List<(int, int, int)>();
            for (int r = 0; r < H; r++)
            {
                int b0 = -1;
                for (int c = 0; c <= W; c++)
                {
                    bool ok = false;
                    if (c < W)
                    {
                        double y = a * (r - m[2]) + b * (c - m[5]), x = d * (r - m[2]) + e * (c - m[5]);
                        int ny = (int)Math.Floor(y + 0.5), nx = (int)Math.Floor(x + 0.5);
                        if (ny >= 0 && ny < H && nx >= 0 && nx < W)
                        {
                            ok = inDom == null || inDom[ny * W + nx];
                            if (nearest)
                                for (int k = 0; k < planes.Length; k++) planes[k][r * W + c] = Planes[k][ny * W + nx];
                            else
                            {
                                int y0 = Math.Max(0, Math.Min(H - 1, (int)Math.Floor(y))), x0 = Math.Max(0, Math.Min(W - 1, (int)Math.Floor(x)));
                                int y1 = Math.Min(H - 1, y0 + 1), x1 = Math.Min(W - 1, x0 + 1);
                                double fy = Math.Max(0, Math.Min(1, y - y0)), fx = Math.Max(0, Math.Min(1, x - x0));
                                for (int k = 0; k < planes.Length; k++)
                                {
                                    var p = Planes[k];
                                    double v = (1 - fy) * ((1 - fx) * p[y0 * W + x0] + fx * p[y0 * W + x1]) + fy * ((1 - fx) * p[y1 * W + x0] + fx * p[y1 * W + x1]);
                                    planes[k][r * W + c] = ToByte(v);
                                }
                            }
                        }
                    }
                    if (ok && b0 < 0) b0 = c;
                    else if (!ok && b0 >= 0) { runs.Add((r, b0, c - 1)); b0 = -1; }
                }
            }
            var img = new HImage();
            img.Set(W, H, planes);
            var dom = HRegion.Normalize(runs);
            img.Domain = HRegion.AreaOf(dom) == (long)W * H ? null : dom;
            return img;
        }

        /// <summary>
        /// Searches the model (see HShapeModel.ReadShapeModel) with its reference point in the domain over
        /// [angleStart, angleStart + angleExtent] (radians); rows/columns are the template centre in this image's
        /// coordinates, scores the normalized gray correlation (0..1), best first.
        /// </summary>
        public void FindShapeModel(HShapeModel modelID, HTuple angleStart, HTuple angleExtent, double minScore, int numMatches,
            double maxOverlap, string subPixel, int numLevels, double greediness,
            out HTuple row, out HTuple column, out HTuple angle, out HTuple score)
        {
            var found = modelID.Find(this, angleStart.D, angleExtent.D, minScore, numLevels, subPixel);
            found = HShapeModel.Prune(found.Select(f => (f, modelID)).ToList(), numMatches, maxOverlap).Select(t => t.f).ToList();
            row = new HTuple(found.Select(f => f[0]).ToArray());
            column = new HTuple(found.Select(f => f[1]).ToArray());
            angle = new HTuple(found.Select(f => f[2]).ToArray());
            score = new HTuple(found.Select(f => f[3]).ToArray());
        }

        /// <summary>
        /// Classifies each domain pixel's channel values (0..255) with the MLP; one region object per class (class i is
        /// object i + 1); pixels whose best probability is below rejectionThreshold belong to no class.
        /// </summary>
        public HRegion ClassifyImageClassMlp(HClassMlp MLPHandle, double rejectionThreshold)
        {
            if (MLPHandle.NumIn != Planes.Length) throw new ArgumentException("ClassifyImageClassMlp: the MLP takes " + MLPHandle.NumIn + " inputs, the image has " + Planes.Length + " channels");
            int nc = MLPHandle.NumOut;
            var runs = Enumerable.Range(0, nc).Select(_ => new List<(int, int, int)>()).ToArray();
            var cache = new Dictionary<int, int>();
            var x = new double[Planes.Length];
            foreach (var (r, c1, c2) in HRegion.Runs(Dom))
                for (int c = c1; c <= c2; c++)
                {
                    int i = r * Width + c, key = 0;
                    for (int k = 0; k < x.Length; k++) { x[k] = Planes[k][i]; key = key * 256 + Planes[k][i]; }
                    if (x.Length > 3 || !cache.TryGetValue(key, out int cls))
                    {
                        cls = MLPHandle.Classify(x, out double p);
                        if (p < rejectionThreshold) cls = -1;
                        cache[key] = cls;
                    }
                    if (cls >= 0) runs[cls].Add((r, c, c));
                }
            return HRegion.FromObjs(runs.Select(l => HRegion.Normalize(l)));
        }

        public int CountChannels() => Planes.Length;

        /// <summary>A three-channel image of this image's first plane and those of the two arguments.</summary>
        public HImage Compose3(HImage image2, HImage image3) => With(new[] { Gray, image2.Gray, image3.Gray });

        /// <summary>The three planes as one-channel images; the first is returned.</summary>
        public HImage Decompose3(out HImage image2, out HImage image3)
        {
            image2 = With(new[] { Planes[1] });
            image3 = With(new[] { Planes[2] });
            return With(new[] { Planes[0] });
        }

        /// <summary>Gray of an RGB image, (299 R + 587 G + 114 B) / 1000; a one-channel image is copied.</summary>
        public HImage Rgb1ToGray()
        {
            if (Planes.Length < 3) return With(new[] { (byte[])Gray.Clone() });
            var g = new byte[Width * Height];
            for (int i = 0; i < g.Length; i++)
                g[i] = (byte)((299 * Planes[0][i] + 587 * Planes[1][i] + 114 * Planes[2][i] + 500) / 1000);
            return With(new[] { g });
        }

        /// <summary>
        /// Called on the red image with green and blue: "hsv" gives hue, saturation and value, each scaled to 0..255
        /// (hue: the colour circle's angle, 0 for red; saturation 0 for gray; value the largest of R, G, B).
        /// </summary>
        public HImage TransFromRgb(HImage imageGreen, HImage imageBlue, out HImage imageResult2, out HImage imageResult3, string colorSpace)
        {
            if (colorSpace != "hsv") throw new ArgumentException("TransFromRgb: only \"hsv\" is supported");
            int n = Width * Height;
            byte[] h = new byte[n], s = new byte[n], v = new byte[n], r = Gray, g = imageGreen.Gray, b = imageBlue.Gray;
            for (int i = 0; i < n; i++)
            {
                int max = Math.Max(r[i], Math.Max(g[i], b[i])), min = Math.Min(r[i], Math.Min(g[i], b[i])), d = max - min;
                v[i] = (byte)max;
                s[i] = (byte)(max == 0 ? 0 : (255 * d + max / 2) / max);
                double hue = d == 0 ? 0 : max == r[i] ? (g[i] - b[i]) / (double)d : max == g[i] ? 2 + (b[i] - r[i]) / (double)d : 4 + (r[i] - g[i]) / (double)d;
                h[i] = (byte)((int)Math.Round((hue < 0 ? hue + 6 : hue) * 255 / 6) % 256);
            }
            imageResult2 = With(new[] { s });
            imageResult3 = With(new[] { v });
            return With(new[] { h });
        }

        /// <summary>
        /// Edge amplitude of the first plane with the 3 x 3 Sobel masks: "sum_abs" gives (|gx| + |gy|) / 4, clipped to 255;
        /// borders are mirrored. Only size 3 is supported.
        /// </summary>
        public HImage SobelAmp(string filterType, HTuple size)
        {
            if (filterType != "sum_abs" || (int)size != 3) throw new ArgumentException("SobelAmp: only \"sum_abs\" with size 3 is supported");
            byte[] src = Gray, dst = new byte[Width * Height];
            Func<int, int, int> at = (y, x) => src[Math.Abs(y >= Height ? 2 * Height - 2 - y : y) * Width + Math.Abs(x >= Width ? 2 * Width - 2 - x : x)];
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    int gx = at(y - 1, x + 1) + 2 * at(y, x + 1) + at(y + 1, x + 1) - at(y - 1, x - 1) - 2 * at(y, x - 1) - at(y + 1, x - 1);
                    int gy = at(y + 1, x - 1) + 2 * at(y + 1, x) + at(y + 1, x + 1) - at(y - 1, x - 1) - 2 * at(y - 1, x) - at(y - 1, x + 1);
                    dst[y * Width + x] = (byte)Math.Min(255, (Math.Abs(gx) + Math.Abs(gy)) / 4);
                }
            return With(new[] { dst });
        }
    }
}
