// Stand-in for HALCON's HImage (HALCON can't be had here): an image is its byte pixel planes (1 or 3),
// decoded and encoded through SixLabors.ImageSharp.
using System;
using System.Runtime.InteropServices;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace HalconDotNet
{
    public class HImage : HObject
    {
        internal int Width, Height;
        internal byte[][] Planes = new byte[0][];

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
        }

        public override void Dispose()
        {
            Set(0, 0, new byte[0][]);
        }
    }
}
