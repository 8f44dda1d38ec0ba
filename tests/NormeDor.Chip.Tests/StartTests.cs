/*
 * Runs the whole start, Program.Main with a product id and an image path, inside a temp working
 * folder with all console output captured, and reads the results back from that output. The recipe
 * puts two 24 x 24 dies into an 80 x 40 image, centred at row 19.5 and columns 19.5 and 59.5, with
 * a 3 x 3 dark spot on the second die only. A correct run therefore prints one OK line and one NG
 * line. Each test tweaks the PositionInfo before it is saved, or replaces recipe files afterwards,
 * to drive one feature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using HalconDotNet;
using Newtonsoft.Json;
using NormeDor.Chip;
using Xunit;

namespace NormeDor.Chip.Tests
{
    /// <summary>
    /// The start (Program.Main) on a recipe folder the test writes: an 80 x 40 image with two dies,
    /// the second with a dark spot, a die model, one region with the binary check, the files of the
    /// checks that are off, and the config.
    /// </summary>
    public class StartTests : IDisposable
    {
        /// <summary>
        /// The working directory and Console are process-wide. The constructor swaps both and
        /// Dispose puts them back, and every relative path in these tests lands in dir.
        /// </summary>
        private readonly string oldDir = Directory.GetCurrentDirectory();
        private readonly string dir = Directory.CreateTempSubdirectory("start").FullName;
        private readonly StringWriter output = new StringWriter();

        public StartTests()
        {
            Directory.SetCurrentDirectory(dir);
            Console.SetOut(output);
            Console.SetError(output);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(oldDir);
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Fills a row-major buffer from pixel(row, column) and pins it so the collector cannot
        /// move it while GenImage1 reads it. The handle is freed at once because GenImage1 copies
        /// the data into the new image.
        /// </summary>
        internal static HImage Gray(int w, int h, Func<int, int, byte> pixel)
        {
            var data = new byte[w * h];
            for (int r = 0; r < h; r++)
                for (int c = 0; c < w; c++)
                    data[r * w + c] = pixel(r, c);
            var gch = GCHandle.Alloc(data, GCHandleType.Pinned);
            var img = new HImage();
            img.GenImage1("byte", w, h, gch.AddrOfPinnedObject());
            gch.Free();
            return img;
        }

        private static byte DiePixel(int r, int c, bool spot)
        {
            // dc is the column within a die. The dies span columns 8-31 and 48-71 and rows 8-31,
            // on a background of 30. Both dies have a 4 x 4 patch of 60 at rows 10-13, die columns
            // 2-5. The spot of 50 covers rows 22-24, die columns 14-16 (image columns 62-64), on
            // the second die only: 9 pixels.
            int dc = c >= 48 ? c - 48 : c - 8;
            if (r < 8 || r > 31 || dc < 0 || dc > 23) return 30;
            if (r >= 10 && r <= 13 && dc >= 2 && dc <= 5) return 60;
            if (spot && c >= 48 && r >= 22 && r <= 24 && dc >= 14 && dc <= 16) return 50;
            return 180;
        }

        private void WriteRecipe(bool saveReport, Action<PositionInfo> change = null)
        {
            Directory.CreateDirectory("1/Pos1");
            Gray(80, 40, (r, c) => DiePixel(r, c, true)).WriteImage("png", 0, "die.png");
            // The model is the 32 x 32 window from rows and columns 4 to 35 of the first die,
            // without the spot, so the die fills rows and columns 4-27 in it.
            Gray(32, 32, (r, c) => DiePixel(r + 4, c + 4, false)).WriteImage("png", 0, "1/Pos1/model_0.shm");
            // A 14 x 14 square at rows and columns 15-28. Around the die at row 19.5, column 59.5,
            // it covers the spot at rows 22-24, columns 62-64, but not the patch at rows 10-13.
            Gray(40, 40, (r, c) => (byte)(r >= 15 && r <= 28 && c >= 15 && c <= 28 ? 255 : 0)).WriteImage("tif", 0, "1/Pos1/region_0_1.tif");
            // The files of checks that are off: the start reads them all the same.
            foreach (string name in new[] { "offset1_0_1_1", "offset2_0_1_1", "match_0_1_1", "match_0_1_2" })
                File.Copy("1/Pos1/model_0.shm", "1/Pos1/" + name + ".shm");
            File.WriteAllText("1/Pos1/classify.gmc", "1 1 2  1 0  1 0  -1 0");
            File.WriteAllText("1/ocr.omc", "L " + string.Join(" ", new string[80].Select(_ => "0.5")));
            // saveReport is the switch the last two tests turn on to write NG crops.
            File.WriteAllText("config.json", "{ \"showTest\": true, \"procAll\": true, \"saveReport\": " + (saveReport ? "true" : "false")
                + ", \"CreateWaferPie\": { \"AccountName\": \"aoi\", \"PassWord\": \"\", \"Address\": \"127.0.0.1\" } }");
            // One list serves as row and column for both the model pose and the region pose, so
            // both refer to 19.5, 19.5.
            var pose = new List<double> { 19.5 };
            var region = new RegionInfo { id = 1 };
            region.BinaryDefect.enabled = true;
            region.BinaryDefect.defectID = 2;
            // area 4 lies below the spot's 9 pixels.
            region.BinaryDefect.area = 4;
            region.BinaryDefect.usethreshold = 30;
            var pos = new PositionInfo
            {
                id = 1, WaferWidth = 24, WaferHeight = 24, FineMatchs = { new MatchInfo { minScore = 70 } }, LightModelEnables = { true },
                ModelRows = pose, ModelCols = pose, ModelAngles = { 0 }, RegionModelRows = pose, RegionModelCols = pose, RegionModelAngles = { 0 },
                MulRegions = { new List<RegionInfo> { region } }
            };
            // Class 2 matches BinaryDefect.defectID, which is why the NG line names 2 黑点; class 3
            // serves the average-gray region of a later test.
            var product = new ProductInfo
            {
                id = 1, Positions = { pos },
                DefectClasses = { new DefectClass { id = 1, name = "OK", isOK = true }, new DefectClass { id = 2, name = "黑点", NGLevel = 1 },
                    new DefectClass { id = 3, name = "偏暗", NGLevel = 2 } }
            };
            // Runs before serialization so that a test's change ends up in products.json. The
            // dictionary key "1" is the product id passed to Main.
            change?.Invoke(pos);
            File.WriteAllText("products.json", JsonConvert.SerializeObject(new Dictionary<string, ProductInfo> { ["1"] = product }));
        }

        [Fact]
        public void StartGradesEachDieOfTheImage()
        {
            WriteRecipe(false);

            int code = Program.Main(new[] { "1", "die.png" });

            Assert.True(code == 0, output.ToString());
            string[] lines = output.ToString().Trim().Split('\n');
            Assert.Equal("Pos1 row 19.5 col 19.5 OK", lines[0]);
            // Die one at column 19.5 passes. Die two at 59.5 fails with class 2 and a binary
            // result of area 9, the spot's 3 x 3 pixels.
            Assert.StartsWith("Pos1 row 19.5 col 59.5 NG 2 黑点 通道 1 Bin值 [Bin值 面积 9]", lines[1]);
        }

        [Fact]
        public void StartPlacesADeformRegionOnItsOutline()
        {
            WriteRecipe(false, pos => pos.MulRegions[0][0].SegType = RegionSegType.形变动态分割);
            // Replaces the region with a strip at rows 15-18, which misses the spot at rows 22-24.
            // The outline square from 20 to 28, closed by repeating its first point, does cover
            // the spot. The NG therefore shows that the region was placed on the outline.
            Gray(40, 40, (r, c) => (byte)(r >= 15 && r <= 18 && c >= 15 && c <= 28 ? 255 : 0)).WriteImage("tif", 0, "1/Pos1/region_0_1.tif");
            File.WriteAllText("1/Pos1/deform_0_1.hobj", "20 20\n20 28\n28 28\n28 20\n20 20\n");

            Assert.Equal(0, Program.Main(new[] { "1", "die.png" }));

            Assert.Contains("col 59.5 NG 2 黑点", output.ToString());
        }

        [Fact]
        public void StartPlacesTheRegionsAtThePoseOfTheMatchedModel()
        {
            WriteRecipe(false, pos =>
            {
                pos.MulShapeModel = true;
                // The first pose, 29.5, belongs to the striped model, and the second, 19.5, to the
                // die model. The NG at column 59.5 thus needs the regions placed by the second
                // pose.
                pos.MulRegionModelRows = new List<List<double>> { new List<double> { 29.5, 19.5 } };
                pos.MulRegionModelCols = new List<List<double>> { new List<double> { 19.5, 19.5 } };
                pos.MulRegionModelAngles = new List<List<double>> { new List<double> { 0, 0 } };
            });
            // The die model becomes model_0_2.shm, and a striped picture that does not look like a
            // die takes the model_0.shm name.
            File.Move("1/Pos1/model_0.shm", "1/Pos1/model_0_2.shm");
            Gray(32, 32, (r, c) => (byte)(c % 8 < 4 ? 30 : 180)).WriteImage("png", 0, "1/Pos1/model_0.shm");

            Assert.Equal(0, Program.Main(new[] { "1", "die.png" }));

            Assert.Contains("col 19.5 OK\nPos1 row 19.5 col 59.5 NG 2 黑点", output.ToString());
        }

        [Fact]
        public void StartNamesTheCheckOfTheGradingDefect()
        {
            var gray = new RegionInfo { id = 2 };
            gray.AnnualDefect.enabled = true;
            gray.AnnualDefect.defectID = 3;
            // The die's gray values, 180 and below, all lie under 200.
            gray.AnnualDefect.grayDown = 200;
            WriteRecipe(false, pos => pos.MulRegions[0].Add(gray));
            File.Copy("1/Pos1/region_0_1.tif", "1/Pos1/region_0_2.tif");

            Assert.Equal(0, Program.Main(new[] { "1", "die.png" }));

            // Both results are listed, with the spot's first: class 2 with NGLevel 1 grades the
            // die ahead of class 3 with NGLevel 2.
            Assert.Contains("col 59.5 NG 2 黑点 通道 1 Bin值 [Bin值 面积 9] [平均灰度", output.ToString());
        }

        [Fact]
        public void StartRejectsAProductTheRecipeLacks()
        {
            WriteRecipe(false);

            Assert.NotEqual(0, Program.Main(new[] { "7", "die.png" }));
            // Product 7 is not in products.json, so Main returns non-zero and logs the id.
            Assert.Contains("产品不存在: 7", output.ToString());
        }

        [Fact]
        public void ProcSmallWithoutImagesLogsAndIsNotDone()
        {
            // AppCfg.Cfg is static; the test replaces it with a fresh AppCfg that holds only this
            // product.
            AppCfg.Cfg = new AppCfg();
            var pos = new PositionInfo { MulRegions = { new List<RegionInfo>() } };
            var product = new ProductInfo { id = 1, Positions = { pos } };
            AppCfg.Cfg.CurrProduct = product;
            var paramFile = Program.LoadParamFile(product, pos);
            var map = new SmallInfoMap("1", "w", product, new List<List<DeformInfo>>(), paramFile, InspectPos.Pos1);
            // A SmallInfo without images is the queue entry the log reports as wrong.
            map.SmallInfos.Add(new SmallInfo());

            map.ProcSmall();

            Assert.False(map.ProcDone);
            Assert.Contains("小料队列信息错误", output.ToString());
        }

        [Fact]
        public void SaveReportWritesTheNgCropToTheShare()
        {
            WriteRecipe(true);
            // On a Unix host this name, beginning with backslashes, is a relative folder inside
            // dir, so the crop lands under the test folder.
            string share = @"\\127.0.0.1\F";
            Directory.CreateDirectory(share);

            Assert.Equal(0, Program.Main(new[] { "1", "die.png" }));

            // 59 and 19 are the NG die's column 59.5 and row 19.5 without their fractions. The OK
            // die yields no crop, hence a single jpg.
            Assert.True(File.Exists(share + "/npy_path/AoiImages/die/1_1_59_19_L1黑点.jpg"));
            Assert.Single(Directory.GetFiles(dir, "*.jpg", SearchOption.AllDirectories));
        }

        [Fact]
        public void SaveReportWithoutTheShareWritesNothingAndLogs()
        {
            WriteRecipe(true);

            // A failed crop save is logged and leaves the exit code at 0.
            Assert.Equal(0, Program.Main(new[] { "1", "die.png" }));

            Assert.Empty(Directory.GetFiles(dir, "*.jpg", SearchOption.AllDirectories));
            Assert.Contains("saveReport小图保存失败", output.ToString());
        }
    }
}
