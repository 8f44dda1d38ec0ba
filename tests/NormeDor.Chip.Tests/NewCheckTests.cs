using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HalconDotNet;
using NormeDor.Chip;
using Xunit;

namespace NormeDor.Chip.Tests
{
    /// <summary>
    /// The 13 checks of issue 5, each called with the arguments SmallInfoMap hands it, on a small
    /// scene with the defect and one without; and one ProcSmall run grading a die by NGLevel.
    /// </summary>
    public class NewCheckTests : IDisposable
    {
        // ---- helpers -------------------------------------------------------------------------

        private readonly string dir = Path.Combine(Path.GetTempPath(), "NewCheckTests_" + Guid.NewGuid().ToString("N"));

        public NewCheckTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>A one-channel byte image of gray bg with the shapes painted on it in order.</summary>
        private static HImage Img(int width, int height, byte bg, params (HRegion shape, byte v)[] shapes)
        {
            HImage img = StartTests.Gray(width, height, (r, c) => bg);
            foreach (var (shape, v) in shapes) img = img.PaintRegion(shape, v, "fill");
            return img;
        }

        /// <summary>Rows r1..r2, columns c1..c2, corners inclusive.</summary>
        private static HRegion Box(int r1, int c1, int r2, int c2)
        {
            var r = new HRegion();
            r.GenRectangle1(r1, c1, r2, c2);
            return r;
        }

        private static HRegion Rect2(double row, double col, double phi, double len1, double len2)
        {
            var r = new HRegion();
            r.GenRectangle2(row, col, phi, len1, len2);
            return r;
        }

        private static HRegion None => new HRegion(); // an empty shape paints nothing

        private static void Cfg(bool showTest = false, bool procAll = false)
        {
            AppCfg.Cfg = new AppCfg { showTest = showTest, procAll = procAll, saveReport = false };
        }

        private string Png(HImage img, string name)
        {
            string path = Path.Combine(dir, name + ".png");
            img.WriteImage("png", 0, path);
            return path;
        }

        private HShapeModel Model(HImage template, string name)
        {
            var m = new HShapeModel();
            m.ReadShapeModel(Png(template, name));
            return m;
        }

        private static readonly DefectTool Tool = new DefectTool();

        // ---- blob and gray checks in the placed region --------------------------------------

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FingerDuoJin_FindsABrightBlobInTheRegionOnly(bool blob)
        {
            Cfg();
            // The region is rows/columns 10..49; a bright blob just outside it is always there.
            HRegion region = Box(10, 10, 49, 49);
            HImage img = Img(60, 60, 100, (Box(20, 20, 27, 27), (byte)(blob ? 255 : 100)), (Box(51, 20, 58, 27), 255));
            HImage timg = img.ReduceDomain(region); // as SmallInfoMap reduces it

            Tool.FindFingerDuoJin(new FingerDuoJin { enabled = true }, region, timg, out DefectData d);

            Assert.Equal(blob, d.Found);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CBHuan_FindsABumpOnTheRingNotItsBorders(bool bump)
        {
            Cfg();
            // A ring 10 px wide at gray 120 between black outside and a black centre: the borders
            // are strong steps, the bump a light 6x6 spot on the ring.
            HRegion ring = Box(10, 10, 69, 69).Difference(Box(20, 20, 59, 59));
            HImage img = Img(80, 80, 0, (ring, 120), (bump ? Box(12, 35, 17, 40) : None, 210));

            Tool.FindCBHuan(new CBHuanInfo { enabled = true }, ring, img, out DefectData d); // the raw image

            Assert.Equal(bump, d.Found);
        }

        [Theory]
        [InlineData("stripe", true)]
        [InlineData("spot", false)]
        [InlineData("none", false)]
        public void CBZhuTiao_FindsADarkStripeOfLengthPixelsNotASpot(string mark, bool found)
        {
            Cfg();
            HRegion region = Box(10, 10, 49, 49);
            // The stripe is exactly length (20) pixels long.
            HRegion shape = mark == "stripe" ? Box(15, 28, 34, 30) : mark == "spot" ? Box(25, 25, 32, 32) : None;
            HImage img = Img(60, 60, 150, (shape, 90));

            // funtype 0: SmallInfoMap passes the region itself as the base region.
            Tool.FindCBZhuTiao(new CBZhuTiaoInfo { enabled = true }, false, region, region, img, out DefectData d);

            Assert.Equal(found, d.Found);
        }

        [Theory]
        [InlineData(10, true)]
        [InlineData(130, false)]
        [InlineData(130, true)]
        public void MesaLost_FindsAHalfMissingMesaWithTheBandFollowingTheBase(byte background, bool halfMissing)
        {
            Cfg();
            // The mesa is 90 gray levels above the background, whatever the lighting; the base
            // region is background. With the band base + 60..base + 255 the mesa is segmented at
            // either lighting; a fixed band could not tell mesa from the light background.
            byte mesaGray = (byte)(background + 90);
            HRegion mesa = Box(15, 15, 44, 44);
            HImage img = Img(60, 60, background, (mesa, mesaGray), (halfMissing ? Box(30, 15, 44, 44) : None, background));
            var info = new MesaLostInfo { enabled = true, funtype = 1, grayDown = 60, grayUp = 255 };

            Tool.FindMesaLost(info, mesa, Box(2, 2, 8, 57), img, out DefectData d);

            Assert.Equal(halfMissing, d.Found);
        }

        [Theory]
        [InlineData("none", 4, false)]
        [InlineData("quarter", 4, true)]
        [InlineData("whole", 1, true)]
        public void Annual_FindsAMeanBelowTheBandInTheRingOrInOneSector(string dark, int sectors, bool found)
        {
            Cfg();
            // A ring 15 px wide at gray 120; a dark quarter (upper right) brings the ring's mean to
            // 95, still inside the band 50..255, but its own sector's mean to 20.
            HRegion ring = Box(10, 10, 69, 69).Difference(Box(25, 25, 54, 54));
            HRegion shade = dark == "quarter" ? Box(10, 40, 39, 69).Intersection(ring) : dark == "whole" ? ring : None;
            HImage img = Img(80, 80, 0, (ring, 120), (shade, 20));

            Tool.FindAnnualDefect(new AnnualInfo { enabled = true, sectorCount = sectors }, ring, img, out DefectData d);

            Assert.Equal(found, d.Found);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PVCanLiu_FindsADarkPatchInTheRegionOnly(bool patch)
        {
            Cfg();
            HRegion region = Box(10, 10, 49, 49);
            HImage img = Img(60, 60, 150, (patch ? Box(20, 20, 29, 29) : None, 80), (Box(51, 20, 58, 29), 80));

            Tool.FindPVCanLiuDefect(new PVCanLiuInfo { enabled = true }, region, img, out DefectData d);

            Assert.Equal(patch, d.Found);
        }

        [Theory]
        [InlineData("across", true)]
        [InlineData("one side", false)]
        [InlineData("none", false)]
        public void Straddle_FindsALightBarAcrossARingGrooveNotASpotOnOneWall(string mark, bool found)
        {
            Cfg();
            // The groove is a ring 12 px wide around the die; the bar crosses its right side (upright
            // there), the spot reaches 9 of the 12 px (75%) from the outer wall of its top side.
            HRegion groove = Box(5, 5, 84, 84).Difference(Box(17, 17, 72, 72));
            HRegion shape = mark == "across" ? Box(40, 73, 43, 84) : mark == "one side" ? Box(5, 40, 13, 43) : None;
            HImage img = Img(90, 90, 150, (groove, 50), (shape, 200));

            Tool.FindStraddleDefect(new StraddleDefectInfo { enabled = true }, groove, img, out DefectData d); // the raw image

            Assert.Equal(found, d.Found);
        }

        [Theory]
        [InlineData("both", false)]
        [InlineData("one missing", true)]
        [InlineData("one half", true)]
        public void DoubleD_WantsTwoDsOfLikeSize(string ds, bool found)
        {
            Cfg();
            HRegion left = Box(15, 10, 44, 24);
            HRegion right = ds == "one missing" ? None : ds == "one half" ? Box(15, 35, 29, 49) : Box(15, 35, 44, 49);
            HImage img = Img(60, 60, 20, (left, 200), (right, 200));
            HRegion region = Box(10, 5, 49, 54).Clone(); // SmallInfoMap passes a clone by ref

            Tool.FindDoubleDDefect(new DoubleDDefectInfo { enabled = true }, ref region, img, out DefectData d);

            Assert.Equal(found, d.Found);
        }

        [Theory]
        [InlineData("crack", true)]
        [InlineData("patch", false)]
        [InlineData("none", false)]
        public void DarkSplit_FindsAThinDarkCrackNotAPatch(string mark, bool found)
        {
            Cfg();
            HRegion region = Box(10, 10, 49, 49);
            // The crack is 20 x 2 px, exactly the default length.
            HRegion shape = mark == "crack" ? Box(29, 16, 30, 35) : mark == "patch" ? Box(19, 19, 40, 40) : None;
            HImage img = Img(60, 60, 150, (shape, 60));

            // threfunid 0: SmallInfoMap passes the region itself as the threshold region.
            Tool.FindDarkSplit(new DarkSplitInfo { enabled = true }, region, region, img, out DefectData d);

            Assert.Equal(found, d.Found);
        }

        [Theory]
        [InlineData("scratch", true)]
        [InlineData("band", false)]
        [InlineData("none", false)]
        public void Scratches_FindsALongThinDarkLineNotAWideBand(string mark, bool found)
        {
            Cfg();
            HRegion region = Box(5, 5, 54, 54);
            // The scratch is 30 x 1 px, exactly the default length.
            HRegion shape = mark == "scratch" ? Box(30, 15, 30, 44) : mark == "band" ? Box(24, 8, 35, 51) : None;
            HImage img = Img(60, 60, 150, (shape, 80));
            HImage timg = img.ReduceDomain(region); // as SmallInfoMap reduces it

            Tool.FindScratchesDefect(new ScratchesInfo { enabled = true }, region, timg, out DefectData d);

            Assert.Equal(found, d.Found);
        }

        // ---- checks that place or match themselves ------------------------------------------

        [Theory]
        [InlineData(false, "intact", false)]
        [InlineData(false, "chipped", true)]
        [InlineData(true, "intact", false)]
        [InlineData(true, "chipped", true)]
        [InlineData(true, "absent", true)]
        public void ChipError_PlacesTheModelRegionAndFindsAChippedOrMissingDie(bool chipModel, string die, bool found)
        {
            Cfg();
            // The die (40x40, gray 200) sits turned by 0.5 rad about (50, 50); the model region is
            // the die's box about the taught point (99.5, 99.5) at angle 0. A chip is bitten out of
            // the middle of the die's upper edge. chip.shm is the upright die; with minScore 80 it
            // is found only when searched about the die's turn, not about 0 (angleRange 10).
            const double angle = 0.5;
            HRegion dieShape = die == "absent" ? None : Rect2(50, 50, angle, 20, 20);
            HRegion bite = die == "chipped" ? Rect2(50 - 20 * Math.Cos(angle), 50 - 20 * Math.Sin(angle), angle, 7, 6) : None;
            HImage img = Img(100, 100, 20, (dieShape, 200), (bite, 20));
            HShapeModel model = chipModel ? Model(Img(50, 50, 20, (Box(5, 5, 44, 44), 200)), "chip") : null;
            var trans = new TransInfo { ModelRow = 99.5, ModelCol = 99.5, ModelAngle = 0, MatchRow = 50, MatchCol = 50, MatchAngle = angle };
            var info = new ChipErrorInfo { enabled = true, minScore = 80 };

            Tool.FindChipError(info, trans, Box(80, 80, 119, 119), img, model, out DefectData d, out HRegion regionCir);

            Assert.Equal(found, d.Found);
            if (die != "absent")
            {
                // The expected die outline goes back to the caller.
                Assert.NotNull(regionCir);
                Assert.InRange((double)regionCir.Area, 1450, 1750);
            }
        }

        [Theory]
        [InlineData("part moved", false)]
        [InlineData("small moved", true)]
        [InlineData("small missing", true)]
        public void Offset_JudgesTheSmallTemplateAgainstTheBigOne(string scene, bool defect)
        {
            Cfg();
            // Taught part: an L (big template) and a small square (small template).
            HRegion bigL = Box(20, 20, 45, 27).Union2(Box(38, 20, 45, 45));
            HRegion small = Box(60, 60, 67, 67);
            HImage taught = Img(100, 100, 30, (bigL, 200), (small, 200));
            HShapeModel smallModel = Model(taught.CropRectangle1(55, 55, 72, 72), "small"); // centre (63.5, 63.5)
            HShapeModel bigModel = Model(taught.CropRectangle1(15, 15, 50, 50), "big");     // centre (32.5, 32.5)
            var info = new LocOffsetInfo { enabled = true, rowOffMin = 2, colOffMin = 2, angleOffMin = 2 };
            info.ModelInfos1.Add(new ModelInfo { ModelRow = 63.5, ModelColumn = 63.5 });
            info.ModelInfos2.Add(new ModelInfo { ModelRow = 32.5, ModelColumn = 32.5 });
            var models = new[] { new[] { smallModel }, new[] { bigModel } };

            // The whole part turned by 5 degrees and shifted by (3, -2), which moves the small
            // template about 4 px against the big one in image coordinates; "small moved" also
            // moves the square 4 rows on the part, "small missing" leaves it out.
            HRegion smallNow = scene == "small missing" ? None : scene == "small moved" ? Box(64, 60, 71, 67) : small;
            HHomMat2D move = new HHomMat2D();
            move.VectorAngleToRigid(50, 50, 0, 53, 48, 5 * Math.PI / 180);
            HImage img = Img(100, 100, 30, (bigL, 200), (smallNow, 200)).AffineTransImage(move, "bilinear", "false");
            HRegion part = Box(13, 8, 92, 87); // SmallInfoMap only shifts the part

            bool judged = Tool.FindOffsetDefect(info, part, img, img, models, 1, out DefectData d);

            Assert.Equal(defect, judged);
            Assert.Equal(defect, d.Found);
        }

        /// <summary>8 columns x 10 rows, '#' = character.</summary>
        private static readonly Dictionary<string, string[]> Glyphs = new Dictionary<string, string[]>
        {
            ["L"] = new[] { "#.......", "#.......", "#.......", "#.......", "#.......", "#.......", "#.......", "#.......", "#.......", "########" },
            ["T"] = new[] { "########", "...##...", "...##...", "...##...", "...##...", "...##...", "...##...", "...##...", "...##...", "...##..." },
        };

        /// <summary>The text at scale 2 (16x20 per character, 8 px apart) from (20, 20) on black, in white.</summary>
        private static HImage Text(string text)
        {
            var shapes = new List<(HRegion, byte)>();
            for (int k = 0; k < text.Length; k++)
            {
                string[] g = Glyphs[text[k].ToString()];
                for (int y = 0; y < 10; y++)
                    for (int x = 0; x < 8; x++)
                        if (g[y][x] == '#')
                            shapes.Add((Box(20 + 2 * y, 20 + k * 24 + 2 * x, 21 + 2 * y, 21 + k * 24 + 2 * x), (byte)255));
            }
            return Img(80, 80, 0, shapes.ToArray());
        }

        [Theory]
        [InlineData("LT", 0.0, false)]
        [InlineData("TL", 0.0, true)]
        [InlineData("LT", Math.PI / 2, false)]
        public void Ocr_ReadsTheTextUprightAndFindsOneThatDiffers(string text, double dieAngle, bool found)
        {
            Cfg();
            // The classifier knows L and T, each as its 8x10 glyph.
            string omc = Path.Combine(dir, "chars.omc");
            File.WriteAllLines(omc, Glyphs.Select(g => g.Key + " " + string.Join(" ",
                g.Value.SelectMany(row => row.Select(ch => ch == '#' ? "1" : "0")))));
            var mlp = new HOCRMlp();
            mlp.ReadOcrClassMlp(omc);
            // The die, and with it the text and its region, turned by dieAngle about (39.5, 39.5).
            HHomMat2D turn = new HHomMat2D();
            turn.VectorAngleToRigid(39.5, 39.5, 0, 39.5, 39.5, dieAngle);
            HImage img = Text(text).AffineTransImage(turn, "nearest_neighbor", "false");
            HRegion region = Box(15, 15, 44, 64).AffineTransRegion(turn, "nearest_neighbor");
            var trans = new TransInfo { ModelRow = 39.5, ModelCol = 39.5, ModelAngle = 0, MatchRow = 39.5, MatchCol = 39.5, MatchAngle = dieAngle };
            var info = new OcrInfo { enabled = true, strOCR = "LT", rect2Length1Down = 5, rect2Length1Up = 15, rect2Length2Down = 2, rect2Length2Up = 15 };

            Tool.FindOcrDefect(info, mlp, trans, region, img, out DefectData d);

            Assert.Equal(text, d.ocr);
            Assert.Equal(found, d.Found);
        }

        // ---- ProcSmall ------------------------------------------------------------------------

        [Theory]
        [InlineData(5, 2, 16)]
        [InlineData(2, 5, 11)]
        public void ProcSmall_TheFoundDefectWithTheLowestNGLevelGradesTheDie(int pvLevel, int scratchLevel, int gradedID)
        {
            Cfg(procAll: true);
            // One die (rows/columns 20..59, gray 150) in an 80x80 image. Region 1 (upper half)
            // runs PVCanLiu and holds a dark patch; region 2 (lower half) runs Scratches and holds
            // a scratch.
            HRegion upper = Box(22, 22, 37, 57), lower = Box(42, 22, 57, 57);
            HImage clean = Img(80, 80, 20, (Box(20, 20, 59, 59), 150));
            HImage img = Img(80, 80, 20, (Box(20, 20, 59, 59), 150), (Box(26, 26, 31, 31), 80), (Rect2(50, 40, 0.2, 16, 1), 80));

            var r1 = new RegionInfo { id = 1 };
            r1.PVCanLiuDefect = new PVCanLiuInfo { enabled = true, defectID = 11 };
            var r2 = new RegionInfo { id = 2 };
            r2.ScratchesDefect = new ScratchesInfo { enabled = true, defectID = 16 };
            var pos = new PositionInfo { id = 1, ChannelCount = 1, WaferWidth = 40, WaferHeight = 40 };
            pos.FineMatchs.Add(new MatchInfo());
            pos.LightModelEnables.Add(true);
            pos.ModelRows.Add(39.5); pos.ModelCols.Add(39.5); pos.ModelAngles.Add(0);
            pos.RegionModelRows.Add(39.5); pos.RegionModelCols.Add(39.5); pos.RegionModelAngles.Add(0);
            pos.MulRegions.Add(new List<RegionInfo> { r1, r2 });
            var product = new ProductInfo { id = 990005 };
            product.Positions.Add(pos);
            product.DefectClasses.Add(new DefectClass { id = 1, name = "OK", isOK = true });
            product.DefectClasses.Add(new DefectClass { id = 11, name = "PV残留", NGLevel = pvLevel });
            product.DefectClasses.Add(new DefectClass { id = 16, name = "划痕", NGLevel = scratchLevel });
            AppCfg.Cfg.CurrProduct = product;

            // As Program: the die model of channel 0, the regions in model coordinates, the image
            // spaces and Sobel images, and the dies the model finds in the first image.
            var pf = new ParamFile();
            pf.Models[pos.id] = new List<HShapeModel> { Model(clean.CropRectangle1(15, 15, 64, 64), "die") };
            pf.ShapeModelTuple[pos.id] = new List<HTuple> { new HTuple() };
            pf.Regions[pos.id] = new List<List<HRegion>> { new List<HRegion> { upper, lower } };
            var map = new SmallInfoMap("1", "wafer", product, new List<List<DeformInfo>>(), pf, (InspectPos)pos.id) { BigIndex = 1 };
            map.Imgs = new List<HImage> { img };
            map.SpaceImgs.Add(Program.SpaceImages(img));
            map.SobelImgs.Add(img.SobelAmp("sum_abs", 3));
            Program.FindDies(map, pos, pf.Models[pos.id][0]);

            map.ProcSmall();

            SmallInfo die = Assert.Single(map.SmallInfos);
            Assert.Equal(new[] { 11, 16 }, die.DefectLst);
            Assert.Equal(gradedID, die.DLInfo.DefectID);
        }
    }
}
