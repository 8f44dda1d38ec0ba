/*
 * Tests HalconImageLoader on real image files written with ImageSharp, on raw pixel bytes stored
 * under image extensions, and on bad input. It also reads a grey image through a NewImgItem from
 * an anonymous memory-mapped block registered in BaseSvr.ShareList. Each test gets its own temp
 * folder, which Dispose deletes, since xUnit creates a new instance for every test.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using HalconDotNet;
using NormeDor.Chip;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace NormeDor.Chip.Tests
{
    public class HalconImageLoaderTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("loader").FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>The gray values of each channel at (row, column).</summary>
        private static int[] Pixel(HImage img, int row, int column)
        {
            // A one-channel image yields one value; otherwise Decompose3 splits out three
            // channels, which are returned in red, green, blue order.
            if (img.CountChannels() == 1)
                return new[] { img.GetGrayval(row, column).I };
            HImage r = img.Decompose3(out HImage g, out HImage b);
            return new[] { r, g, b }.Select(ch => ch.GetGrayval(row, column).I).ToArray();
        }

        [Theory]
        [InlineData("a.bmp")]
        [InlineData("a.png")]
        [InlineData("a.tif")]
        public void ReadsARealImageFile(string name)
        {
            string path = Path.Combine(dir, name);
            using (var img = new Image<Rgb24>(5, 4))
            {
                // ImageSharp indexes by x then y, so this is column 2, row 1, which Pixel reads
                // back as (1, 2).
                img[2, 1] = new Rgb24(200, 10, 30);
                img.Save(path);
            }

            // The loaded image has the size the file itself reports, 5 wide and 4 high.
            HImage h = HalconImageLoader.LoadFromFile(path, 0, 0, 1);

            h.GetImageSize(out int w, out int hgt);
            Assert.Equal((5, 4), (w, hgt));
            Assert.Equal(new[] { 200, 10, 30 }, Pixel(h, 1, 2));
        }

        [Fact]
        public void RawBytesUnderAMismatchedExtensionAreReadAsPixels()
        {
            string grey = Path.Combine(dir, "raw.bmp");
            File.WriteAllBytes(grey, new byte[] { 1, 2, 3, 4, 5, 6 });
            // 3 x 2 x 1 = 6 bytes, read row by row: row 1, column 2 is index 1*3+2 = 5, which
            // holds the byte 6.
            HImage g = HalconImageLoader.LoadFromFile(grey, 3, 2, 1);
            Assert.Equal(new[] { 6 }, Pixel(g, 1, 2));

            string color = Path.Combine(dir, "raw.tif");
            File.WriteAllBytes(color, new byte[] { 10, 20, 30, 11, 21, 31 });
            // 2 x 1 x 3 = 6 bytes, with each pixel stored as three bytes in blue, green, red
            // order: the bytes 10, 20, 30 give red 30, green 20, blue 10.
            HImage c = HalconImageLoader.LoadFromFile(color, 2, 1, 3);
            Assert.Equal(new[] { 30, 20, 10 }, Pixel(c, 0, 0));
            Assert.Equal(new[] { 31, 21, 11 }, Pixel(c, 0, 1));
        }

        [Fact]
        public void RejectsAWrongByteCountAndAnEmptyPath()
        {
            string path = Path.Combine(dir, "raw.jpg");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5 });
            // The file has 5 bytes, where 3 x 2 x 1 needs 6.
            Assert.Throws<InvalidOperationException>(() => HalconImageLoader.LoadFromFile(path, 3, 2, 1));
            Assert.Throws<ArgumentException>(() => HalconImageLoader.LoadFromFile("", 3, 2, 1));
        }

        [Fact]
        public void ReadHImageReadsTheImageServersBlock()
        {
            // The image server maps a 3 x 2 grey image as block 7.
            using var block = MemoryMappedFile.CreateNew(null, 6);
            using (var view = block.CreateViewStream())
                view.Write(new byte[] { 1, 2, 3, 4, 5, 6 });
            // Key 7 goes with the name Image7. The entry is removed before asserting, so a failing
            // check does not leave it in the shared static list.
            BaseSvr.ShareList[7] = block;
            var item = new NewImgItem { shm_name = "Image7", shm_length = 6, width = 3, height = 2 };

            HImage img = item.ReadHImage();

            BaseSvr.ShareList.Remove(7);
            // Index 1 is row 0, column 1 (value 2); index 5 is row 1, column 2 (value 6).
            Assert.Equal(new[] { 2, 6 }, Pixel(img, 0, 1).Concat(Pixel(img, 1, 2)));
        }
    }
}
