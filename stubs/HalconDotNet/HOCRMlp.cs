// Stand-in for HALCON's HOCRMlp (HALCON can't be had here): an OCR classifier handle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace HalconDotNet
{
    public class HOCRMlp
    {
        /// <summary>Size of the grid a character is resampled to.</summary>
        internal const int GridW = 8, GridH = 10;
        internal List<(string name, double[] grid)> Samples = new List<(string, double[])>();

        public HOCRMlp() { }

        /// <summary>
        /// Reads the stand-in's own plain text format (not HALCON's .omc), one trained sample a line: the character (a
        /// token without white space), then 80 values 0..1 (invariant culture), the character's bounding box resampled to
        /// 8 columns x 10 rows, row by row, gray normalized to 0..1 within the box. Empty lines and lines starting with '#'
        /// are skipped. Several samples may share a character.
        /// </summary>
        public void ReadOcrClassMlp(string fileName)
        {
            var samples = new List<(string, double[])>();
            foreach (var line in File.ReadAllLines(fileName))
            {
                var t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0 || t[0].StartsWith("#")) continue;
                if (t.Length != 1 + GridW * GridH) throw new FormatException("ReadOcrClassMlp: a line of " + fileName + " does not hold a character and " + GridW * GridH + " values");
                samples.Add((t[0], t.Skip(1).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray()));
            }
            Samples = samples;
        }

        /// <summary>
        /// For each character region object in order: its bounding box is cut from image (first plane), resampled to the
        /// 8 x 10 grid (area average) and normalized to 0..1, and classified by the nearest trained sample (Euclidean
        /// distance d); confidence = 1 / (1 + d). An empty region gives "" with confidence 0.
        /// </summary>
        public HTuple DoOcrMultiClassMlp(HRegion character, HImage image, out HTuple confidence)
        {
            if (Samples.Count == 0) throw new InvalidOperationException("The HOCRMlp holds no trained characters");
            var names = new List<string>();
            var conf = new List<double>();
            foreach (var o in character.Objs)
            {
                var g = Grid(o, image);
                if (g == null) { names.Add(""); conf.Add(0); continue; }
                double best = double.MaxValue; string name = "";
                foreach (var (n, s) in Samples)
                {
                    double d = 0;
                    for (int i = 0; i < g.Length; i++) d += (g[i] - s[i]) * (g[i] - s[i]);
                    if (d < best) { best = d; name = n; }
                }
                names.Add(name);
                conf.Add(1 / (1 + Math.Sqrt(best)));
            }
            confidence = new HTuple(conf.ToArray());
            return new HTuple(names.ToArray());
        }

        /// <summary>The bounding box of the runs (clipped to the image) as an 8 x 10 grid of area means scaled to 0..1; null if empty.</summary>
        internal static double[] Grid(int[] runs, HImage image)
        {
            HImage.BBox(runs, out int r1, out int c1, out int r2, out int c2);
            r1 = Math.Max(r1, 0); c1 = Math.Max(c1, 0); r2 = Math.Min(r2, image.Height - 1); c2 = Math.Min(c2, image.Width - 1);
            if (r1 > r2 || c1 > c2 || image.Planes.Length == 0) return null;
            double h = r2 - r1 + 1, w = c2 - c1 + 1;
            var p = image.Planes[0];
            var g = new double[GridW * GridH];
            for (int gy = 0; gy < GridH; gy++)
                for (int gx = 0; gx < GridW; gx++)
                {
                    // the cell covers [y0, y1) x [x0, x1) in box pixels; pixels are weighted by their covered fraction
                    double y0 = gy * h / GridH, y1 = (gy + 1) * h / GridH, x0 = gx * w / GridW, x1 = (gx + 1) * w / GridW, s = 0, a = 0;
                    for (int y = (int)y0; y < Math.Min(h, Math.Ceiling(y1)); y++)
                        for (int x = (int)x0; x < Math.Min(w, Math.Ceiling(x1)); x++)
                        {
                            double f = (Math.Min(y + 1, y1) - Math.Max(y, y0)) * (Math.Min(x + 1, x1) - Math.Max(x, x0));
                            s += f * p[(r1 + y) * image.Width + c1 + x]; a += f;
                        }
                    g[gy * GridW + gx] = s / a;
                }
            double mn = g.Min(), mx = g.Max();
            for (int i = 0; i < g.Length; i++) g[i] = mx > mn ? (g[i] - mn) / (mx - mn) : 0;
            return g;
        }
    }
}
