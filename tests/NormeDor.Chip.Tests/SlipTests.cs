using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using HalconDotNet;
using NormeDor.Chip;
using Xunit;

namespace NormeDor.Chip.Tests
{
    /// <summary>
    /// The plain slips of issue 6: each test runs the project's own code on a small scene built
    /// here and fails without its mend.
    /// </summary>
    public class SlipTests : IDisposable
    {
        // The converter tests set the culture; each test gives back the one it found.
        private readonly CultureInfo culture = CultureInfo.CurrentCulture;

        public void Dispose() => CultureInfo.CurrentCulture = culture;

        // ---- helpers -------------------------------------------------------------------------

        /// <summary>A one-channel byte image of background bg with boxes (r1, c1, r2, c2, gray), corners inclusive.</summary>
        private static HImage Image(int width, int height, byte bg, params (int r1, int c1, int r2, int c2, byte v)[] boxes)
            => StartTests.Gray(width, height, (r, c) => boxes.Where(b => r >= b.r1 && r <= b.r2 && c >= b.c1 && c <= b.c2).Select(b => b.v).DefaultIfEmpty(bg).Last());

        private static HRegion Box(int r1, int c1, int r2, int c2)
        {
            var r = new HRegion();
            r.GenRectangle1(r1, c1, r2, c2);
            return r;
        }

        private static void Cfg(bool showTest = false, bool procAll = true)
        {
            AppCfg.Cfg.showTest = showTest;
            AppCfg.Cfg.procAll = procAll;
            AppCfg.Cfg.saveReport = false;
        }

        /// <summary>
        /// One die (rows and columns 20..59 of an 80×80 image, found by a threshold match) with one
        /// inspection region, rows and columns 25..54, in channel 0; the other channels have none.
        /// dies[ch] are the boxes painted on channel ch's die (die gray dieGray[ch]). Runs ProcSmall,
        /// after before(map) if given, and returns the die.
        /// </summary>
        private static SmallInfo ProcSmall(bool mulModel, byte[] dieGray, (int r1, int c1, int r2, int c2, byte v)[][] dies, Action<RegionInfo> setup,
            bool showTest = false, Action<SmallInfoMap> before = null)
        {
            Cfg(showTest);
            int channels = dieGray.Length;
            var region = new RegionInfo { id = 1 };
            setup(region);
            var pos = new PositionInfo { id = 1, ChannelCount = channels, mul_model_channel = mulModel, WaferWidth = 40, WaferHeight = 40 };
            var pf = new ParamFile();
            pf.Models[1] = new List<HShapeModel>();
            pf.Regions[1] = new List<List<HRegion>>();
            var imgs = new List<HImage>();
            for (int ch = 0; ch < channels; ch++)
            {
                pos.FineMatchs.Add(new MatchInfo { useThreshold = true, threDown = 1, threUp = 255 });
                pos.LightModelEnables.Add(true);
                // The die's centre is the reference pose, so the region is placed where it is drawn.
                pos.RegionModelRows.Add(39.5);
                pos.RegionModelCols.Add(39.5);
                pos.RegionModelAngles.Add(0);
                pos.MulRegions.Add(ch == 0 ? new List<RegionInfo> { region } : new List<RegionInfo>());
                pf.Models[1].Add(new HShapeModel());
                pf.Regions[1].Add(ch == 0 ? new List<HRegion> { Box(25, 25, 54, 54) } : new List<HRegion>());
                imgs.Add(Image(80, 80, 0, new[] { (20, 20, 59, 59, dieGray[ch]) }.Concat(dies[ch]).ToArray()));
            }
            var product = new ProductInfo { id = 990006 };
            product.Positions.Add(pos);
            AppCfg.Cfg.CurrProduct = product;
            var map = new SmallInfoMap("1", "wafer", product, new List<List<DeformInfo>>(), pf, InspectPos.Pos1) { Imgs = imgs };
            map.SmallInfos.Add(new SmallInfo { Row = 39.5, Column = 39.5 });
            before?.Invoke(map);
            map.ProcSmall();
            return map.SmallInfos[0];
        }

        private static readonly (int, int, int, int, byte)[] None = new (int, int, int, int, byte)[0];

        // ---- converters and the property grid -----------------------------------------------

        [Fact]
        public void MeasureInfoConverter_ReadsBackTheSummaryItWrites()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var conv = new MeasureInfoConverter();
            var m = new MeasureInfo { MeaPosition = "左上", Enabled = true, MeaType = MeaShapeType.直线角度, SizeKValue = 0.25, SizeBValue = -1.5, RealSizeDown = 7.5 };
            string s = (string)conv.ConvertTo(null, CultureInfo.CurrentCulture, m, typeof(string));
            var back = Assert.IsType<MeasureInfo>(conv.ConvertFrom(null, CultureInfo.CurrentCulture, s));
            Assert.Equal((m.MeaPosition, m.Enabled, m.MeaType, m.SizeKValue, m.SizeBValue, m.RealSizeDown),
                (back.MeaPosition, back.Enabled, back.MeaType, back.SizeKValue, back.SizeBValue, back.RealSizeDown));
        }

        [Fact]
        public void LocOffsetInfoConverter_ReadsBackTheSummaryItWrites()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var conv = new LocOffsetInfoConverter();
            var o = new LocOffsetInfo { enabled = true, imgchannel = 3, rowOffMin = 0.5, colOffMin = 1.25, angleOffMin = 2 };
            string s = (string)conv.ConvertTo(null, CultureInfo.CurrentCulture, o, typeof(string));
            var back = Assert.IsType<LocOffsetInfo>(conv.ConvertFrom(null, CultureInfo.CurrentCulture, s));
            Assert.Equal((o.enabled, o.imgchannel, o.rowOffMin, o.colOffMin, o.angleOffMin),
                (back.enabled, back.imgchannel, back.rowOffMin, back.colOffMin, back.angleOffMin));
        }

        [Fact]
        public void OcrInfoConverter_ReadsBackTheSummaryItWrites()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var conv = new OcrInfoConverter();
            var o = new OcrInfo { enabled = true, imgchannel = 2, defectID = 7, threDown = 10.5, threUp = 200, strOCR = "A,B:12" };
            string s = (string)conv.ConvertTo(null, CultureInfo.CurrentCulture, o, typeof(string));
            var back = Assert.IsType<OcrInfo>(conv.ConvertFrom(null, CultureInfo.CurrentCulture, s));
            Assert.Equal((o.enabled, o.imgchannel, o.defectID, o.threDown, o.threUp, o.strOCR),
                (back.enabled, back.imgchannel, back.defectID, back.threDown, back.threUp, back.strOCR));
        }

        [Fact]
        public void SetAvgShow_ShowsEitherTheGrayRowsOrTheEdgeRows()
        {
            var m = new MeasureInfo();
            string[] gray = { "ThreDown", "ThreUp" };
            string[] edge = { "EdgeDir", "EdgePola1", "SeleType1", "EdgePola2", "SeleType2", "EdgeThre" };
            bool Shown(string name) => ((BrowsableAttribute)TypeDescriptor.GetProperties(m)[name].Attributes[typeof(BrowsableAttribute)]).Browsable;
            foreach (bool show in new[] { false, true })
            {
                m.SetAvgShow(show);
                Assert.All(gray, p => Assert.Equal(show, Shown(p)));
                Assert.All(edge, p => Assert.Equal(!show, Shown(p)));
            }
        }

        // ---- FindMeasureDefect ----------------------------------------------------------------

        [Theory]
        [InlineData(false, false, false)]
        [InlineData(true, false, true)]
        [InlineData(false, true, true)]
        public void FindMeasureDefect_ChecksTheMaxAndMinBandsOnlyWhenEnabled(bool maxOn, bool minOn, bool found)
        {
            Cfg(showTest: true);
            // Light above row 25 and below row 84: a light-to-dark edge in the upper box and a
            // dark-to-light one in the lower box, 60 px apart; the max/min bands are 5..50.
            HImage img = Image(100, 100, 200, (25, 0, 84, 99, 50));
            var defect = new MeasureInfo { MeaType = MeaShapeType.平行边距离, RealSizeDown = 0, RealSizeUp = 100, EnableMaxCheck = maxOn, EnableMinCheck = minOn };

            new DefectTool().FindMeasureDefect(new TransInfo(), defect, Box(10, 20, 40, 80).Union2(Box(60, 20, 90, 80)), img, img, img, out DefectData d);

            Assert.InRange(d.RealValue, 58, 62);
            Assert.Equal(found, d.Found);
            Assert.Equal($"平行边距离,R:{d.RealValue}", Assert.Single(d.flawInfos).desc);
        }

        [Fact]
        public void FindMeasureDefect_ProfilesTheSecondAngleLineWithEdgeDir2()
        {
            Cfg();
            // Both boxes cross a light-to-dark step (rows 25 and 75) going down. Line 1 (水平)
            // profiles downward and finds it as 白到黑; line 2 (垂直) profiles upward, where the
            // same step is 黑到白.
            HImage img = Image(100, 100, 200, (25, 0, 49, 99, 50), (75, 0, 99, 99, 50));
            var r1 = new HRegion(); r1.GenRectangle2(25, 50, -0.1, 40, 15);
            var r2 = new HRegion(); r2.GenRectangle2(75, 50, -0.1, 40, 15);
            var defect = new MeasureInfo { MeaType = MeaShapeType.直线角度, EdgeDir1 = EdgeDir.水平, EdgeDir2 = EdgeDir.垂直, RealSizeDown = -5, RealSizeUp = 5 };

            bool ok = new DefectTool().FindMeasureDefect(new TransInfo(), defect, r1.Union2(r2), img, img, img, out DefectData d);

            Assert.True(ok);
            Assert.False(d.Found);
            Assert.InRange(d.RealValue, -1, 1);
        }

        // ---- FindExtractDefect ----------------------------------------------------------------

        [Fact]
        public void FindExtractDefect_RealSizesAreTwiceTheHalfLengthTimesKPlusB()
        {
            Cfg();
            // A light 30×20 chip in a dark pocket; every colour space is the same grey image.
            HImage img = Image(60, 60, 50, (20, 15, 39, 44, 200));
            var spaces = Enumerable.Repeat(img, 7).ToList();
            var defect = new ExtractChipLocInfo { inspectType = 1, sideSeg = true, keyValue = 0.5, bValue = 3 };

            new DefectTool().FindExtractDefect(defect, null, Box(5, 5, 54, 54), img, img, spaces, new TransInfo(), out DefectData d);

            var loc = d.locationResult;
            Assert.True(loc.Length > 20 && loc.Width > 10);
            Assert.Equal(loc.Length * 0.5 + 3, loc.LengthReal, 0.011);
            Assert.Equal(loc.Width * 0.5 + 3, loc.WidthReal, 0.011);
        }

        // ---- FindBlobDefect -------------------------------------------------------------------

        [Theory]
        [InlineData(false, 11)]
        [InlineData(true, 1)]
        public void FindBlobDefect_ReportsOnlyTheBlobsWhoseNeighbourPasses(bool showNeiber, int column1)
        {
            Cfg();
            // Two dark blobs at the left side of the box; only the upper one has a dark spot 10 px
            // further left, outside the box.
            HImage img = Image(60, 60, 128, (15, 11, 19, 15, 20), (35, 11, 39, 15, 20), (15, 1, 19, 5, 20));
            var defect = new DefectInfo { enabled = true, NeiberEnabled = true, ShowNeiber = showNeiber, NeiberThreDown = 0, NeiberThreUp = 100 };
            HRegion box = Box(10, 10, 49, 49);

            new DefectTool().FindBlobDefect(defect, box, box, img, new List<HImage> { img }, out DefectData d);

            Assert.True(d.Found);
            Assert.Equal(1, d.DefectCount);
            DefectResult hit = Assert.Single(d.defectResults);
            Assert.Equal((15, column1), (hit.ImageRow1, hit.ImageColumn1));
        }

        [Theory]
        [InlineData("动态个数")]
        [InlineData("动态面积比例")]
        [InlineData("动态面积累加")]
        public void FindBlobDefect_DynamicHitsRecordTheirTime(string funtype)
        {
            Cfg();
            HImage img = Image(60, 60, 128, (15, 15, 19, 19, 20), (35, 35, 39, 39, 20));
            var defect = new DefectInfo { funenable = true, funtype = FunType.Average, threfun = 30, areafun = 0 };
            switch (funtype)
            {
                case "动态个数": defect.num2 = 1; break;
                case "动态面积比例": defect.areafunScale = 1; break;
                case "动态面积累加": defect.areafunAdd = 10; break;
            }
            HRegion box = Box(10, 10, 49, 49);

            new DefectTool().FindBlobDefect(defect, box, box, img, new List<HImage> { img }, out DefectData d);

            Assert.True(d.Found);
            Assert.Equal(funtype, d.funtype);
            Assert.True(d.ProcTime > 0);
        }

        // ---- ProcSmall ------------------------------------------------------------------------

        [Theory]
        [InlineData("MesaLost", 8)]
        [InlineData("CutWaves", 22)]
        public void ProcSmall_GivesEachCheckItsOwnCode(string check, int code)
        {
            SmallInfo die = check == "MesaLost"
                // No mesa: the whole region is darker than the mesa band 100..255.
                ? ProcSmall(false, new byte[] { 50 }, new[] { None }, r => r.MesaLostDefect.enabled = true)
                // A cut edge 10 px further right in the lower half of the region.
                : ProcSmall(false, new byte[] { 200 }, new[] { new (int, int, int, int, byte)[] { (25, 35, 39, 54, 50), (40, 45, 54, 54, 50) } },
                    r => r.CutWavesDefect.enabled = true);

            Assert.Equal(code, die.defectData.defectID);
        }

        [Fact]
        public void ProcSmall_WithOneModelChannelInspectsEveryChannel()
        {
            SmallInfo die = ProcSmall(false, new byte[] { 128, 128 }, new[] { None, None }, r => { });

            Assert.Equal(2, die.ChannelResult.Count);
        }

        [Fact]
        public void ProcSmall_ThresholdMatchFindingNothingLeavesTheDieUnmatched()
        {
            // The whole image is 0, below the match band 1..255.
            SmallInfo die = ProcSmall(false, new byte[] { 0 }, new[] { None }, r => { });

            Assert.True(die.IsRepeat);
        }

        [Fact]
        public void ProcSmall_ScratchesWriteTheOneBasedChannel()
        {
            // A scratch on channel 2's image, inspected from channel 1's region.
            SmallInfo die = ProcSmall(true, new byte[] { 128, 128 }, new[] { None, new (int, int, int, int, byte)[] { (40, 28, 40, 51, 20) } },
                r => { r.ScratchesDefect.enabled = true; r.ScratchesDefect.imgchannel = 2; r.ScratchesDefect.length = 15; }, showTest: true);

            Assert.Equal(16, die.defectData.defectID);
            Assert.Equal(2, die.defectData.imgchannel);
            Assert.NotEmpty(die.Flaws);
            Assert.All(die.Flaws, f => Assert.Equal(1, f.imgChannel));
        }

        [Fact]
        public void ProcSmall_DisabledChipErrorAddsNoPreFlawsToHeiDian()
        {
            // HeiXian records the dark line as a pre-flaw but finds nothing (area too small).
            SmallInfo die = ProcSmall(false, new byte[] { 128 }, new[] { new (int, int, int, int, byte)[] { (40, 28, 40, 51, 20) } },
                r => { r.HeiXianDefect.enabled = true; r.HeiXianDefect.area = 100000; }, showTest: true);

            List<List<PreFlawInfo>> slots = die.PreFlaws[0][0];
            Assert.NotEmpty(slots[1]);
            Assert.Empty(slots[0]);
        }

        [Fact]
        public void ProcSmall_FFTUsesItsOwnModelChannel()
        {
            // Only FFT names model channel 2, so only that placement exists.
            SmallInfo die = ProcSmall(true, new byte[] { 128, 128 }, new[] { new (int, int, int, int, byte)[] { (36, 36, 43, 43, 60) }, None },
                r => { r.FFTDefect.enabled = true; r.FFTDefect.modelChannel = 2; });

            Assert.Equal(23, die.defectData?.defectID);
        }

        [Fact]
        public void ProcSmall_SideSizeUsesItsOwnModelChannel()
        {
            // Extract is off and names a channel the position lacks; SideSize's pose comes from its own.
            SmallInfo die = ProcSmall(true, new byte[] { 128, 128 }, new[] { None, None },
                r => { r.SideSizeDefect.enabled = true; r.ExtractDefect.modelChannel = 5; },
                before: m => m.SpaceImgs = new List<List<HImage>> { new List<HImage>(), new List<HImage>() });

            // The region is one part, not the four SideSize pairs, so SideSize reports the die.
            Assert.Equal(25, die.defectData?.defectID);
        }

        [Theory]
        [InlineData(ImageSpace.原始, 200)]
        [InlineData(ImageSpace.灰度, 150)]
        public void ProcSmall_SizeGrayReadsItsOwnImage(ImageSpace space, int gray)
        {
            // Channel 1 has no image; SizeGray reads channel 2 (raw die 200, grey space 150), while
            // the other checks keep channel 1 and the raw space.
            SmallInfo die = ProcSmall(true, new byte[] { 100, 200 }, new[] { None, None },
                r => { r.SizeGray.enabled = true; r.SizeGray.imgchannel = 2; r.SizeGray.modelChannel = 2; r.SizeGray.imgSpace = space; r.SizeGray.sizeMin = 0; r.SizeGray.sizeMax = 255; },
                before: m =>
                {
                    m.Imgs[0] = null;
                    m.SpaceImgs = new List<List<HImage>> { new List<HImage>(), new List<HImage> { Image(80, 80, 0, (20, 20, 59, 59, 150)) } };
                });

            Assert.Equal(gray, die.GrayValue);
        }
    }
}
