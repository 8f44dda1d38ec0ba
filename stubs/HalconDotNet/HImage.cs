// Stand-in for HALCON's HImage (HALCON can't be had here): an image is its byte pixel planes (1 or 3),
// decoded and encoded through SixLabors.ImageSharp.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SixLabors.ImageSharp;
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

        /// <summary>Decodes bmp, jpg, png, gif and tif; a grey picture gives one plane, any other three (R, G, B).</summary>
        public void ReadImage(string fileName)
        {
            using (var img = Image.Load<Rgb24>(fileName))
            {
                int w = img.Width, h = img.Height;
                var r = new byte[w * h];
                var g = new byte[w * h];
                var b = new byte[w * h];
                bool grey = true;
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
            var runs = new List<(int r, int c1, int c2)>();
            foreach (var o in region.Objs)
                foreach (var (r, c1, c2) in HRegion.Runs(o))
                    if (r >= 0 && r < Height && c2 >= 0 && c1 < Width)
                        runs.Add((r, Math.Max(c1, 0), Math.Min(c2, Width - 1)));
            var img = new HImage();
            img.Set(Width, Height, Planes);
            img.Domain = HRegion.Normalize(runs);
            return img;
        }

        public override void Dispose()
        {
            Set(0, 0, new byte[0][]);
        }

        // ---- to be filled ----

        /// <summary>("jpg", 0, path): fill is the gray value outside the domain.</summary>
        public void WriteImage(string format, int fillColor, string fileName) => throw new NotImplementedException();
        public HImage CropDomain() => throw new NotImplementedException();
        public HImage CropRectangle1(int row1, int column1, int row2, int column2) => throw new NotImplementedException();
        /// <summary>Pixels of the domain with min &lt;= gray &lt;= max (first plane).</summary>
        public HRegion Threshold(HTuple minGray, HTuple maxGray) => throw new NotImplementedException();
        public HRegion BinaryThreshold(string method, string lightDark, out HTuple usedThreshold) => throw new NotImplementedException();
        /// <summary>The receiver is the smoothed reference; keeps pixels of image darker ("dark") or lighter ("light") than it by offset.</summary>
        public HRegion DynThreshold(HImage image, double offset, string lightDark) => throw new NotImplementedException();
        public HRegion VarThreshold(int maskWidth, int maskHeight, double stdDevScale, double absThreshold, string lightDark) => throw new NotImplementedException();
        public HImage MeanImage(int maskWidth, int maskHeight) => throw new NotImplementedException();
        public HImage MedianRect(int maskWidth, int maskHeight) => throw new NotImplementedException();
        public HImage GrayDilationRect(int maskWidth, int maskHeight) => throw new NotImplementedException();
        public HImage GrayErosionRect(int maskWidth, int maskHeight) => throw new NotImplementedException();
        public HImage PaintRegion(HRegion region, double grayval, string type) => throw new NotImplementedException();
        public HTuple GetGrayval(HTuple rows, HTuple columns) => throw new NotImplementedException();
        public void SetGrayval(HTuple rows, HTuple columns, HTuple grayval) => throw new NotImplementedException();
        public double Intensity(HRegion regions, out double deviation) => throw new NotImplementedException();
        public HImage AffineTransImage(HHomMat2D homMat2D, string interpolation, string adaptImageSize) => throw new NotImplementedException();
        /// <summary>Angles in radians; angleExtent is an extent; minScore 0..1.</summary>
        public void FindShapeModel(HShapeModel modelID, HTuple angleStart, HTuple angleExtent, double minScore, int numMatches,
            double maxOverlap, string subPixel, int numLevels, double greediness,
            out HTuple row, out HTuple column, out HTuple angle, out HTuple score) => throw new NotImplementedException();
        /// <summary>One region per class of the classifier; rejectionThreshold 0..1.</summary>
        public HRegion ClassifyImageClassMlp(HClassMlp MLPHandle, double rejectionThreshold) => throw new NotImplementedException();
    }
}
