/*
 * Draws small gray test scenes from pixel formulas and runs each DefectTool check on one scene
 * with the defect and one without, then asserts Found and the boxes, areas, values or offsets
 * reported in DefectData. Img builds the images, Rect turns inclusive rectangles into one region,
 * and ModelRect with Match gives a region drawn in model space plus the pure translation that puts
 * it back where the defect is. Every test first calls Cfg, which replaces the static AppCfg.Cfg,
 * so one test's settings never carry into the next. The assembly runs the tests one at a time. The
 * last test checks the text that four TypeConverters produce for filled-in info objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using HalconDotNet;
using NormeDor.Chip;
using Xunit;

namespace NormeDor.Chip.Tests
{
    /// <summary>
    /// The existing checks of DefectTool, each called as SmallInfoMap calls it, on a small scene
    /// drawn here that has the defect and on one that hasn't; and the converters' summaries.
    /// </summary>
    public class CheckTests
    {
        // ---- helpers -------------------------------------------------------------------------

        /// <summary>A one-channel byte image whose pixel (row, column) is gray(row, column), clipped to 0..255.</summary>
        private static HImage Img(int width, int height, Func<int, int, double> gray)
            => StartTests.Gray(width, height, (r, c) => (byte)Math.Max(0, Math.Min(255, Math.Round(gray(r, c)))));

        /// <summary>
        /// Both bounds are inclusive, so In(r, 25, 30) covers six rows, matching the inclusive
        /// corners of GenRectangle1.
        /// </summary>
        private static bool In(int v, int lo, int hi) => v >= lo && v <= hi;

        /// <summary>The rectangle (corners inclusive) as one region; more rectangles make one region of several parts.</summary>
        private static HRegion Rect(params (int r1, int c1, int r2, int c2)[] boxes)
        {
            // The first box becomes the result itself and later boxes are merged in with Union2;
            // with no boxes at all Rect returns null.
            HRegion res = null;
            foreach (var b in boxes)
            {
                var r = new HRegion();
                r.GenRectangle1(b.r1, b.c1, b.r2, b.c2);
                res = res == null ? r : res.Union2(r);
            }
            return res;
        }

        // The checks that place a model-space region themselves (Measure, Extract, SideSize, FFT)
        // get it drawn DR rows and DC columns before its place on the image, and the pose that
        // moves it there, as SmallInfoMap hands them the model region and the match.
        private const int DR = 15, DC = 10;

        /// <summary>
        /// Each box is moved up DR rows and left DC columns, so (25, 25, 75, 75) is drawn at (10,
        /// 15, 60, 65). The callers therefore give image positions, and Match's translation moves
        /// the region back onto them.
        /// </summary>
        private static HRegion ModelRect(params (int r1, int c1, int r2, int c2)[] boxes)
            => Rect(boxes.Select(b => (b.r1 - DR, b.c1 - DC, b.r2 - DR, b.c2 - DC)).ToArray());

        /// <summary>
        /// Model point (50, 50) and match point (65, 60) differ by exactly (DR, DC) and no angle is
        /// given, so the pose is a translation only.
        /// </summary>
        private static TransInfo Match() => new TransInfo { ModelRow = 50, ModelCol = 50, MatchRow = 50 + DR, MatchCol = 50 + DC };

        /// <summary>The channel's converted images in ImageSpace order (gray, R, G, B, H, S, V) of a gray image.</summary>
        private static List<HImage> Spaces(HImage gray)
        {
            // The size is read so that the zero channel has the same width and height as the gray
            // image.
            gray.GetImageSize(out int w, out int h);
            var zero = Img(w, h, (r, c) => 0);
            // The same gray object fills the gray, R, G, B and V slots, and one zero image fills
            // both H and S. The list has seven entries, one per ImageSpace in order.
            return new List<HImage> { gray, gray, gray, gray, zero, zero, gray };
        }

        /// <summary>
        /// A fresh AppCfg is set before each test because the setting is static and shared by every
        /// check.
        /// </summary>
        private static void Cfg(bool showTest = true) => AppCfg.Cfg = new AppCfg { showTest = showTest };

        // ---- FindBlobDefect (HeiDian / HeiXian) ----------------------------------------------

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FindBlobDefect_StaticArea_ReportsEachBlobInTheThresholdOfAtLeastArea(bool spot)
        {
            Cfg();
            // Gray 150; always a 2x2 speck inside (below area 10) and a 5x5 blob outside the
            // region; with spot a 5x5 blob inside at rows 30..34, columns 25..29.
            var img = Img(60, 60, (r, c) =>
                In(r, 10, 11) && In(c, 10, 11) || In(r, 56, 59) && In(c, 0, 4) || spot && In(r, 30, 34) && In(c, 25, 29) ? 20 : 150);
            // The region covers rows and columns 5..54. The 2x2 speck inside it has 4 pixels,
            // under area 10, and the blob at rows 56..59 lies outside it, so only the optional 5x5
            // spot (25 pixels) can be reported.
            var region = Rect((5, 5, 54, 54));
            var info = new DefectInfo { enabled = true, thresholddown = 0, thresholdup = 50, area = 10 };

            new DefectTool().FindBlobDefect(info, region, region, img, new List<HImage> { img }, out DefectData d, Spaces(img), 30, 30, 60, 60);

            Assert.Equal(spot, d.Found);
            if (!spot) { Assert.Empty(d.defectResults); return; }
            Assert.Equal("静态面积", d.funtype);
            // Single proves that neither the speck nor the outside blob adds a result.
            var res = Assert.Single(d.defectResults);
            // The reported box equals the spot's inclusive pixel corners, rows 30..34 and columns
            // 25..29.
            Assert.Equal((30, 25, 34, 29), (res.ImageRow1, res.ImageColumn1, res.ImageRow2, res.ImageColumn2));
            Assert.Equal(25, Assert.Single(d.flawInfos).area);
        }

        [Theory]
        [InlineData(3, true)]
        [InlineData(2, false)]
        public void FindBlobDefect_StaticCount_NeedsMoreThanNum1BlobsOfNum1Area(int blobs, bool found)
        {
            Cfg();
            // 3x3 dark blobs (9 pixels) in a row, plus a 2x2 speck below num1area 5.
            var img = Img(80, 40, (r, c) =>
                In(r, 18, 20) && c >= 10 && c < 10 + 15 * blobs && (c - 10) % 15 < 3 || In(r, 30, 31) && In(c, 30, 31) ? 20 : 150);
            var region = Rect((5, 5, 34, 74));
            var info = new DefectInfo { enabled = true, area = 0, num1 = 2, num1area = 5 };

            new DefectTool().FindBlobDefect(info, region, region, img, new List<HImage> { img }, out DefectData d, Spaces(img), 20, 40, 80, 40);

            // Three 9-pixel blobs exceed num1 = 2 and are reported; two blobs do not exceed it, so
            // the count check stays silent.
            Assert.Equal(found, d.Found);
            if (!found) return;
            Assert.Equal("静态个数", d.funtype);
            Assert.Equal(3, d.DefectCount);
            Assert.Equal(3, Assert.Single(d.flawInfos).num);
        }

        [Theory]
        [InlineData(FunType.Mean, true)]
        [InlineData(FunType.Mean, false)]
        [InlineData(FunType.Median, true)]
        [InlineData(FunType.Median, false)]
        [InlineData(FunType.Gray, true)]
        [InlineData(FunType.Gray, false)]
        [InlineData(FunType.Standard, true)]
        [InlineData(FunType.Standard, false)]
        [InlineData(FunType.Average, true)]
        [InlineData(FunType.Average, false)]
        public void FindBlobDefect_Dynamic_FindsASpotDarkerThanItsSurroundingsOnAGradient(FunType funtype, bool spot)
        {
            Cfg();
            // A gradient from 130 to 150 across; with spot a 5x5 patch 50 darker than its place.
            var img = Img(80, 80, (r, c) => 130 + c / 4.0 - (spot && In(r, 38, 42) && In(c, 38, 42) ? 50 : 0));
            var region = Rect((10, 10, 69, 69));
            // Here enabled is false and only funenable is set, so the assertions test the
            // local-filter path (funtype) alone.
            var info = new DefectInfo
            {
                enabled = false, funenable = true, funtype = funtype,
                matrixwidth = 15, matrixheight = 15, threfun = 20, areafun = 10,
            };

            new DefectTool().FindBlobDefect(info, region, region, img, new List<HImage> { img }, out DefectData d, Spaces(img), 40, 40, 80, 80);

            Assert.Equal(spot, d.Found);
            if (!spot) return;
            Assert.Equal("动态面积", d.funtype);
            Assert.True(d.ProcTime > 0);
            var res = Assert.Single(d.defectResults);
            // The box may be off by up to one pixel from the drawn rows and columns 38..42,
            // because it comes from a filtered image.
            Assert.True(In(res.ImageRow1, 37, 40) && In(res.ImageRow2, 40, 43) && In(res.ImageColumn1, 37, 40) && In(res.ImageColumn2, 40, 43),
                $"box {res.ImageRow1},{res.ImageColumn1} - {res.ImageRow2},{res.ImageColumn2}");
        }

        [Fact]
        public void FindBlobDefect_ReportsAColourModeWithoutItsChannelImagesAsADefect()
        {
            Cfg();
            // An even die; the RGB mode reads R, G and B from spaceImages, which holds only one.
            var img = Img(60, 60, (r, c) => 150);
            var region = Rect((5, 5, 54, 54));
            var info = new DefectInfo { enabled = true, thresholdType = ThresholdType.颜色RGB, area = 10 };

            // The return value is asserted as well as d.Found, so both must report the defect.
            bool found = new DefectTool().FindBlobDefect(info, region, region, img, new List<HImage> { img }, out DefectData d, new List<HImage> { img }, 30, 30, 60, 60);

            Assert.True(found);
            Assert.True(d.Found);
        }

        // ---- FindSplitDefect, FindBinaryDefect, FindGrayDefect -------------------------------

        [Theory]
        [InlineData("intact", false, "")]
        [InlineData("broken", true, "断开数")]
        [InlineData("missing", true, "灰度差")]
        public void FindSplitDefect_FindsALineBrokenOrMissingInItsRegion(string line, bool found, string funtype)
        {
            Cfg();
            // A 4-row dark line along a bright 20x80 strip; broken: a 10-column gap in the middle.
            var img = Img(100, 60, (r, c) =>
                line != "missing" && In(r, 28, 31) && In(c, 10, 89) && !(line == "broken" && In(c, 45, 54)) ? 50 : 200);
            var region = Rect((20, 10, 39, 89));
            var info = new SplitInfo { enabled = true, contrast = DefectContrast.暗瑕疵, threshold = 20, area = 10, splitCount = 0 };

            new DefectTool().FindSplitDefect(info, region, img, out DefectData d);

            Assert.Equal(found, d.Found);
            Assert.Equal(funtype, d.funtype);
            // In the broken case the test expects exactly two flaw entries, along with funtype
            // 断开数.
            if (line == "broken") Assert.Equal(2, d.flawInfos.Count);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FindBinaryDefect_FindsADarkSpotByTheHistogramThreshold(bool spot)
        {
            Cfg();
            // The spot is 6x6, so 36 pixels, with centre row (25 + 30) / 2 = 27.5, as the
            // assertions below expect.
            var img = Img(60, 60, (r, c) => spot && In(r, 25, 30) && In(c, 25, 30) ? 40 : 200);
            var region = Rect((10, 10, 49, 49));
            var info = new BinaryInfo { enabled = true, contrast = DefectContrast.暗瑕疵, area = 10, usethreshold = 20 };

            new DefectTool().FindBinaryDefect(info, region, img, out DefectData d);

            Assert.Equal(spot, d.Found);
            if (!spot) return;
            var flaw = Assert.Single(d.flawInfos);
            Assert.Equal(36, flaw.area);
            Assert.Equal(27.5, flaw.region.Row, 1);
        }

        [Fact]
        public void FindBinaryDefect_FindsALightSpotOnATwoGrayDie()
        {
            Cfg();
            // The die has only two grays, 150 and a 240 spot, and the contrast setting asks for a
            // light flaw rather than a dark one.
            var img = Img(60, 60, (r, c) => In(r, 25, 30) && In(c, 25, 30) ? 240 : 150);
            var info = new BinaryInfo { enabled = true, contrast = DefectContrast.亮瑕疵, area = 10, usethreshold = 20 };

            new DefectTool().FindBinaryDefect(info, Rect((10, 10, 49, 49)), img, out DefectData d);

            Assert.True(d.Found);
            Assert.Equal(36, Assert.Single(d.flawInfos).area);
        }

        [Fact]
        public void FindGrayDefect_GivesTheMeanGrayOfTheRegionsPixelsInTheBand()
        {
            Cfg();
            // Inside the region: left half 100, right half 200; outside it 250.
            var img = Img(60, 60, (r, c) => !(In(r, 10, 49) && In(c, 10, 49)) ? 250 : c < 30 ? 100 : 200);
            var region = Rect((10, 10, 49, 49));
            var info = new SizeInfo { enabled = true, sizeMin = 150, sizeMax = 255 };

            new DefectTool().FindGrayDefect(info, region, img, out DefectData d, out int gray);

            Assert.Equal(200, gray);
            Assert.False(d.Found);
        }

        // ---- FindMeasureDefect ---------------------------------------------------------------

        [Theory]
        [InlineData("圆直径", false, 20)]
        [InlineData("圆直径", true, 30)]
        [InlineData("圆直径", true, 0)]
        [InlineData("平行边距离 水平", false, 20)]
        [InlineData("平行边距离 水平", true, 32)]
        [InlineData("平行边距离 垂直", false, 20)]
        [InlineData("平行边距离 垂直", true, 32)]
        [InlineData("矩形长", false, 40)]
        [InlineData("矩形长", true, 60)]
        [InlineData("矩形宽", false, 10)]
        [InlineData("矩形宽", true, 20)]
        [InlineData("直线角度", false, 0)]
        [InlineData("直线角度", true, 10)]
        public void FindMeasureDefect_MeasuresEachTypeAndFlagsAValueOutsideItsBand(string type, bool defect, double value)
        {
            Cfg();
            // With SizeKValue 1 and SizeBValue 0 the real value equals the measured pixel value,
            // so it can be compared with the drawn sizes directly.
            var info = new MeasureInfo { Enabled = true, SizeKValue = 1, SizeBValue = 0 };
            HImage img;
            HRegion region;
            switch (type)
            {
                case "圆直径":
                    // A disc of gray 150, radius value / 2; with value 0 no circle at all.
                    info.MeaType = MeaShapeType.圆直径;
                    // The radius is value / 2, so value 20 gives a diameter near 20, inside
                    // 15..25, while 30 and 0 fall outside the band.
                    img = Img(100, 100, (r, c) => (r - 50) * (r - 50) + (c - 50) * (c - 50) <= value * value / 4 ? 150 : 0);
                    region = ModelRect((25, 25, 75, 75));
                    (info.RealSizeDown, info.RealSizeUp) = (15, 25);
                    break;
                case "平行边距离 水平":
                case "平行边距离 垂直":
                    // A band value pixels wide from row (or column) 40, 60 levels darker: its edges
                    // reach the default edge threshold. One region over each of its edges.
                    info.MeaType = MeaShapeType.平行边距离;
                    bool across = type.EndsWith("垂直");
                    info.EdgeDir = across ? EdgeDir.垂直 : EdgeDir.水平;
                    // For value 20 the band covers rows (or columns) 40..59, giving edges at 40
                    // and 60. For value 32 the second edge is at 72, which still lies inside the
                    // second region, 52..85.
                    img = Img(100, 100, (r, c) => In(across ? c : r, 40, 39 + (int)value) ? 140 : 200);
                    region = across ? ModelRect((20, 30, 79, 50), (20, 52, 79, 85)) : ModelRect((30, 20, 50, 79), (52, 20, 85, 79));
                    (info.RealSizeDown, info.RealSizeUp) = (15, 25);
                    break;
                case "矩形长":
                case "矩形宽":
                    // A bright rectangle 40 long and 10 wide, or 60 by 20.
                    info.MeaType = type == "矩形长" ? MeaShapeType.矩形长 : MeaShapeType.矩形宽;
                    // Without a defect the rectangle covers rows 45..54 and columns 30..69, so 40
                    // long and 10 wide, inside 35..45 and 8..12. With a defect it is 60 by 20,
                    // outside both bands.
                    img = Img(100, 100, (r, c) => defect ? In(r, 40, 59) && In(c, 20, 79) ? 150 : 0 : In(r, 45, 54) && In(c, 30, 69) ? 150 : 0);
                    region = ModelRect((10, 10, 89, 89));
                    (info.RealSizeDown, info.RealSizeUp) = type == "矩形长" ? (35, 45) : (8, 12);
                    break;
                default:
                    // Bright above row 35; dark down to a line through (65, 50) at value degrees;
                    // bright below it. One region over each edge.
                    info.MeaType = MeaShapeType.直线角度;
                    info.EdgeDir1 = info.EdgeDir2 = EdgeDir.水平;
                    double slope = Math.Tan(value * Math.PI / 180);
                    // The slope is tan(value) per column: at 10 degrees, about 0.176, the lower
                    // edge runs from about row 57.9 at column 10 to about row 71.9 at column 89,
                    // while the band is only -2..2 degrees.
                    img = Img(100, 100, (r, c) => r < 35 || r >= 65 + (c - 50) * slope ? 200 : 30);
                    region = ModelRect((25, 10, 45, 89), (55, 10, 75, 89));
                    (info.RealSizeDown, info.RealSizeUp) = (-2, 2);
                    break;
            }

            // The same image is passed for all three image arguments, and Match supplies the pose
            // that places the model region.
            new DefectTool().FindMeasureDefect(Match(), info, region, img, img, img, out DefectData d);
            Assert.Equal(defect, d.Found);
            // The absolute value is compared, so the sign of the angle does not matter; every type
            // gets 1.5 pixels (or degrees) of tolerance.
            Assert.InRange(Math.Abs(d.RealValue), value - 1.5, value + 1.5);
            Assert.Equal(d.RealValue, d.meaData.RealValue);
        }

        // ---- FindCutWavesDefect, FindFFTDefect -----------------------------------------------

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FindCutWavesDefect_FlagsAnEdgeThatWandersFromTheRegionsSide(bool notch)
        {
            Cfg();
            // Bright above row 40, dark below; with notch the bright part reaches row 46 in
            // columns 40..55.
            var img = Img(100, 80, (r, c) => r < 40 || notch && r < 46 && In(c, 40, 55) ? 200 : 50);
            var region = Rect((20, 10, 59, 89));
            var info = new CutWavesInfo
            {
                enabled = true, isHorizontal = true, isUp = true, edgePolarity = EdgePolarity.白到黑,
                edgeThreUp = 50, edgeThreDown = 10, edgeThreDec = 5, interval = 3, minDistance = 3,
            };

            new DefectTool().FindCutWavesDefect(info, region, img, out DefectData d);

            Assert.Equal(notch, d.Found);
            // The notch case must give one flaw whose description starts with 高低差错误.
            if (notch) Assert.StartsWith("高低差错误", Assert.Single(d.flawInfos).desc);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FindFFTDefect_FindsADarkPatchAndReportsItInImageCoordinates(bool patch)
        {
            Cfg();
            // The patch covers rows and columns 36..43, which is 64 pixels, above area 20, with
            // its centre at 39.5.
            var img = Img(80, 80, (r, c) => patch && In(r, 36, 43) && In(c, 36, 43) ? 100 : 150);
            var region = ModelRect((28, 28, 51, 51));
            var hom = new HHomMat2D();
            // This pose moves (0, 0) to (DR, DC) at angle 0, the same translation as Match, so the
            // model region lands on image rows and columns 28..51.
            hom.VectorAngleToRigid(0, 0, 0, DR, DC, 0);
            var info = new FFTDetectInfo { enabled = true, threshold = 10, area = 20 };

            new DefectTool().FindFFTDefect(info, region, img, hom, out DefectData d);

            Assert.Equal(patch, d.Found);
            if (!patch) return;
            var flaw = Assert.Single(d.flawInfos);
            // The flaw centre must be within one pixel of 39.5 in image coordinates, which shows
            // the result was moved back through the pose.
            Assert.InRange(flaw.region.Row.D, 38.5, 40.5);
            Assert.InRange(flaw.region.Column.D, 38.5, 40.5);
        }

        // ---- FindExtractDefect ---------------------------------------------------------------

        [Theory]
        [InlineData(0, 0, false)]
        [InlineData(0, 12, true)]
        [InlineData(1, 0, false)]
        [InlineData(1, 12, true)]
        [InlineData(0, null, true)]
        public void FindExtractDefect_FlagsAChipShiftedInItsPocketOrMissing(int inspectType, int? shift, bool found)
        {
            Cfg();
            // Dark 60x60 pocket; a bright 20x30 chip at its centre, moved shift columns right.
            var img = Img(100, 100, (r, c) => shift.HasValue && In(r, 40, 59) && In(c, 35 + shift.Value, 64 + shift.Value) ? 200 : 0);
            var pocket = ModelRect((20, 20, 79, 79));
            // A one-class classifier: every pixel it is shown (those of the gray band) is the chip.
            string mlpFile = Path.GetTempFileName();
            // The file exists only so that ReadClassMlp can load it; it is deleted right after,
            // and only the HClassMlp object is used from then on.
            File.WriteAllText(mlpFile, "1 1 1\n0 0\n0 0\n");
            var mlp = new HClassMlp();
            mlp.ReadClassMlp(mlpFile);
            File.Delete(mlpFile);
            // The chip gray 200 falls in the gray band 128..255, and the pocket's 0 falls in the
            // base band 0..128.
            var info = new ExtractChipLocInfo { enabled = true, inspectType = inspectType, classifyID = 1, grayDown = 128, grayUp = 255, baseGrayDown = 0, baseGrayUp = 128 };

            new DefectTool().FindExtractDefect(info, mlp, pocket, img, img, Spaces(img), Match(), out DefectData d);

            Assert.Equal(found, d.Found);
            Assert.Equal(!shift.HasValue, d.locationResult.NoChip);
            if (!shift.HasValue) return;
            Assert.InRange(d.locationResult.ColumnOff, shift.Value - 1, shift.Value + 1);
            Assert.InRange(d.locationResult.RowOff, 0, 1);
        }

        // ---- FindSideSizeDefect --------------------------------------------------------------

        [Theory]
        [InlineData(20, false)]
        [InlineData(32, true)]
        public void FindSideSizeDefect_ComparesTheSpacingOfEdges1And2WithThatOf3And4(int barB, bool found)
        {
            Cfg();
            // Two bars 60 levels above the background, at the default edge thresholds: rows 20..39
            // and, barB rows high, from row 70; one region over each of their four edges.
            var img = Img(100, 120, (r, c) => In(c, 10, 89) && (In(r, 20, 39) || In(r, 70, 69 + barB)) ? 160 : 100);
            var region = ModelRect((10, 20, 30, 79), (32, 20, 48, 79), (62, 20, 76, 79), (80, 20, 110, 79));
            var info = new SideSizeInfo
            {
                enabled = true, EdgeDir = EdgeDir.水平, RoiWidth = 10, KValue = 1, BValue = 0, ValueDown = 0, ValueUp = 10,
                EdgePola1 = EdgePolarity.黑到白, EdgePola2 = EdgePolarity.白到黑, EdgePola3 = EdgePolarity.黑到白, EdgePola4 = EdgePolarity.白到黑,
            };

            new DefectTool().FindSideSizeDefect(info, region, img, Spaces(img), Match(), out DefectData d);
            Assert.Equal(found, d.Found);
            // The reported row offset is that difference in spacing, give or take one pixel.
            Assert.InRange(d.locationResult.RowOff, barB - 20 - 1, barB - 20 + 1);
        }

        [Theory]
        [InlineData(ImageSpace.原始, false)]
        [InlineData(ImageSpace.RGB自定义, true)]
        public void SideSizeAndExtract_ReportAnImageSpaceWithoutAConvertedImageAsADefect(ImageSpace space, bool found)
        {
            Cfg();
            // Good parts: two bars of the same height, and a chip at the centre of its pocket. The
            // image space 8 (RGB自定义) has no converted image.
            var img = Img(100, 120, (r, c) => In(c, 10, 89) && (In(r, 20, 39) || In(r, 70, 89)) ? 160 : 100);
            var side = new SideSizeInfo
            {
                enabled = true, EdgeDir = EdgeDir.水平, RoiWidth = 10, KValue = 1, BValue = 0, ValueDown = 0, ValueUp = 10, imgSpace1 = space,
                EdgePola1 = EdgePolarity.黑到白, EdgePola2 = EdgePolarity.白到黑, EdgePola3 = EdgePolarity.黑到白, EdgePola4 = EdgePolarity.白到黑,
            };
            new DefectTool().FindSideSizeDefect(side, ModelRect((10, 20, 30, 79), (32, 20, 48, 79), (62, 20, 76, 79), (80, 20, 110, 79)), img, Spaces(img), Match(), out DefectData d);
            Assert.Equal(found, d.Found);

            img = Img(100, 100, (r, c) => In(r, 40, 59) && In(c, 35, 64) ? 200 : 0);
            var extract = new ExtractChipLocInfo { enabled = true, inspectType = 1, baseSpace = space, grayDown = 128, grayUp = 255, baseGrayDown = 0, baseGrayUp = 128 };
            // This call passes a null classifier with inspectType 1; with the original space the
            // test still expects no defect.
            new DefectTool().FindExtractDefect(extract, null, ModelRect((20, 20, 79, 79)), img, img, Spaces(img), Match(), out d);
            Assert.Equal(found, d.Found);
        }

        // ---- converters ----------------------------------------------------------------------

        public static IEnumerable<object[]> Summaries() => new[]
        {
            new object[] { new MeasureInfoConverter(), new MeasureInfo { MeaPosition = "左", Enabled = true, MeaType = MeaShapeType.矩形宽, SizeKValue = 2, SizeBValue = 3, RealSizeDown = 7 },
                "测量位置:左,启用:True,测量类型:矩形宽,转换比例:2,转换补偿:3,真值下限:7" },
            new object[] { new LocOffsetInfoConverter(), new LocOffsetInfo { enabled = true, imgchannel = 2, rowOffMin = 3, colOffMin = 4, angleOffMin = 5 },
                "启用:True,检测通道:2,行最小值:3,列最小值:4,角度最小值:5" },
            new object[] { new OcrInfoConverter(), new OcrInfo { enabled = true, imgchannel = 2, defectID = 20, threDown = 100, threUp = 220, strOCR = "AB12" },
                "启用:True,检测通道:2,缺陷类型:20,灰度下限:100,灰度上限:220,预设字符:AB12" },
            new object[] { new AiDetectInfoConverter(), new AiDetectInfo { enabled = true, modelID = 2, LightID = new List<int> { 1, 3 } },
                "启用:True,模型id:2,光源通道:1,3" },
        };

        /// <summary>
        /// Each row of Summaries gives a converter, a filled-in value and the exact text expected
        /// from it.
        /// </summary>
        [Theory]
        [MemberData(nameof(Summaries))]
        public void Converter_SummaryShowsTheValues(TypeConverter converter, object value, string summary)
        {
            // The comparison is exact, so the order of the fields, the labels and the comma
            // separators must all match.
            Assert.Equal(summary, converter.ConvertTo(value, typeof(string)));
        }
    }
}
