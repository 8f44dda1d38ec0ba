/*
 * Checks whether a part's two edge spacings match by measuring four straight edges in inspection
 * regions moved onto the matched part and comparing the spacing of edges 1–2 with that of edges
 * 3–4. FindSideSizeDefect builds a rigid transform from the model pose to the match pose, splits
 * the inspection region into its pieces, and measures one piece at a time. For each piece it calls
 * MeasureEdge, which runs a row of 1D edge probes and returns the edge points it found. Each piece
 * is measured only after the one before it has yielded at least three points, so the first failure
 * stops the chain. The result goes into the out DefectData, and extra display entries are added
 * only when AppCfg.Cfg.showTest is on. GetCropPoints is a separate helper that converts a bounding
 * box into the coordinates of a fixed-size crop window.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NormeDor.Chip
{
    public partial class DefectTool
    {
        /// <summary>
        /// Measures four straight edges in regions placed relative to the matched part, fits a line
        /// to each, and compares the spacing of edge pair 1–2 with edge pair 3–4. defectData.Found
        /// is set when the calibrated difference is outside [ValueDown, ValueUp], when the region
        /// count is not 4, when any edge has too few points, or when an exception is logged;
        /// defectData may then be partly filled, but ProcTime is still set.
        /// </summary>
        public bool FindSideSizeDefect(SideSizeInfo defect, HRegion regionInspect, HImage image, List<HImage> imgSpaces,
         TransInfo transData, out DefectData defectData)
        {
            var ret = false;
            // The timer is reset before any work, so ProcTime covers the whole method, including a
            // failing path.
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();
            int width, height;
            try
            {
                image.GetImageSize(out width, out height);
                var homMat = new HHomMat2D();
                // Maps model coordinates onto the found part, so the stored regions, which are in
                // model coordinates, land on the part in the current image.
                homMat.VectorAngleToRigid(transData.ModelRow, transData.ModelCol, transData.ModelAngle,
                    transData.MatchRow, transData.MatchCol, transData.MatchAngle);

                // Connection turns the stored region into one region per connected piece; the four
                // edge regions must be saved as four separate pieces.
                var regionInspectCon = regionInspect.Connection();
                var regionCount = regionInspectCon.CountObj();
                if (regionCount == 4)
                {
                    // Sorting ascending by first point along this dimension fixes which piece is
                    // edge 1, 2, 3 and 4, and so which pairs are compared. The word is chosen from
                    // the raw EdgeDir value here, while MeasureEdge tests against EdgeDir.水平.
                    var dir = (int)defect.EdgeDir == 0 ? "row" : "column"; ;
                    var sortedRegion = regionInspectCon.SortRegion("first_point", "true", dir);

                    // These output tuples and contours are declared outside the nested branches so
                    // they can be disposed together after the branches finish, whichever branch
                    // was taken.
                    HTuple OutRows11 = new HTuple(), OutCols11 = new HTuple();
                    HTuple OutRows21 = new HTuple(), OutCols21 = new HTuple();
                    HTuple OutRows31 = new HTuple(), OutCols31 = new HTuple();
                    HTuple OutRows41 = new HTuple(), OutCols41 = new HTuple();
                    HXLDCont xld1 = new HXLDCont(), xld2 = new HXLDCont(), xld3 = new HXLDCont(), xld4 = new HXLDCont();

                    {
                        //预处理区域
                        var regionProcess1 = sortedRegion.SelectObj(1);
                        //仿射变换后的区域
                        var regionProcessAffine1 = regionProcess1.AffineTransRegion(homMat, "nearest_neighbor");
                        // Enum value 0 selects dark-to-light order "negative", and any other value
                        // selects "positive"; likewise 0 keeps the first edge in each probe, and
                        // any other value keeps the last.
                        var polarity = (int)defect.EdgePola1 == 0 ? "negative" : "positive";
                        var select = (int)defect.SeleType1 == 0 ? "first" : "last";
                        // Index 0 selects the main image, and any higher value n selects
                        // imgSpaces[n - 1]; for example, imgSpace1 = 2 uses imgSpaces[1]. No range
                        // check is done, so an index past the list throws and is caught below.
                        var img = (int)defect.imgSpace1 == 0 ? image : imgSpaces[(int)defect.imgSpace1 - 1];

                        // Half the ROI width becomes each probe's half-width across the scan line,
                        // so RoiWidth = 20 gives probes 10 pixels to each side.
                        MeasureEdge(regionProcessAffine1, img, polarity, select, defect.RoiWidth / 2.0, defect.EdgeDir, defect.EdgeThre1, out OutRows11, out OutCols11);
                        // At least three edge points are needed before a contour is built and a
                        // line fitted; with two or fewer points the else branch marks the part as
                        // faulty.
                        if (OutRows11.TupleLength() > 2)
                        {
                            xld1.GenContourPolygonXld(OutRows11, OutCols11);


                            // Display-only entry showing the polygon through the found edge
                            // points; it does not affect Found.
                            if (AppCfg.Cfg.showTest)
                            {
                                //added for test 
                                HRegion tempRegion = new HRegion();
                                tempRegion.GenEmptyRegion();
                                tempRegion.GenRegionPolygon(OutRows11, OutCols11);
                                PreFlawInfo defectInfo = new PreFlawInfo();
                                defectInfo.desc = "静态";
                                defectInfo.CalFeatures(tempRegion);
                                defectInfo.imgChannel = defect.imgchannel;
                                defectData.preFlawInfos.Add(defectInfo);
                                tempRegion?.Dispose();
                            }


                            // Region 2 is measured only after region 1 succeeds, with its own
                            // polarity, selection, image and threshold settings.
                            var regionProcess2 = sortedRegion.SelectObj(2);
                            var regionProcessAffine2 = regionProcess2.AffineTransRegion(homMat, "nearest_neighbor");
                            polarity = (int)defect.EdgePola2 == 0 ? "negative" : "positive";
                            select = (int)defect.SeleType2 == 0 ? "first" : "last";
                            var img2 = (int)defect.imgSpace2 == 0 ? image : imgSpaces[(int)defect.imgSpace2 - 1];

                            MeasureEdge(regionProcessAffine2, img2, polarity, select, defect.RoiWidth / 2.0, defect.EdgeDir, defect.EdgeThre2, out OutRows21, out OutCols21);
                            if (OutRows21.TupleLength() > 2)
                            {
                                xld2.GenContourPolygonXld(OutRows21, OutCols21);


                                if (AppCfg.Cfg.showTest)
                                {
                                    //added for test 
                                    HRegion tempRegion = new HRegion();
                                    tempRegion.GenEmptyRegion();
                                    tempRegion.GenRegionPolygon(OutRows21, OutCols21);
                                    PreFlawInfo defectInfo = new PreFlawInfo();
                                    defectInfo.desc = "静态";
                                    defectInfo.CalFeatures(tempRegion);
                                    defectInfo.imgChannel = defect.imgchannel;
                                    defectData.preFlawInfos.Add(defectInfo);
                                    tempRegion?.Dispose();
                                }

                                // Region 3 has the same nesting, so a failure here leaves regions
                                // 1 and 2 measured but never compared.
                                var regionProcess3 = sortedRegion.SelectObj(3);
                                var regionProcessAffine3 = regionProcess3.AffineTransRegion(homMat, "nearest_neighbor");
                                polarity = (int)defect.EdgePola3 == 0 ? "negative" : "positive";
                                select = (int)defect.SeleType3 == 0 ? "first" : "last";
                                var img3 = (int)defect.imgSpace3 == 0 ? image : imgSpaces[(int)defect.imgSpace3 - 1];

                                MeasureEdge(regionProcessAffine3, img3, polarity, select, defect.RoiWidth / 2.0, defect.EdgeDir, defect.EdgeThre3, out OutRows31, out OutCols31);
                                if (OutRows31.TupleLength() > 2)
                                {
                                    xld3.GenContourPolygonXld(OutRows31, OutCols31);

                                    if (AppCfg.Cfg.showTest)
                                    {
                                        //added for test 
                                        HRegion tempRegion = new HRegion();
                                        tempRegion.GenEmptyRegion();
                                        tempRegion.GenRegionPolygon(OutRows31, OutCols31);
                                        PreFlawInfo defectInfo = new PreFlawInfo();
                                        defectInfo.desc = "静态";
                                        defectInfo.CalFeatures(tempRegion);
                                        defectInfo.imgChannel = defect.imgchannel;
                                        defectData.preFlawInfos.Add(defectInfo);
                                        tempRegion?.Dispose();

                                    }

                                    // Region 4 is the last edge; only when it also yields more
                                    // than two points is the spacing comparison reached.
                                    var regionProcess4 = sortedRegion.SelectObj(4);
                                    var regionProcessAffine4 = regionProcess4.AffineTransRegion(homMat, "nearest_neighbor");
                                    polarity = (int)defect.EdgePola4 == 0 ? "negative" : "positive";
                                    select = (int)defect.SeleType4 == 0 ? "first" : "last";
                                    var img4 = (int)defect.imgSpace4 == 0 ? image : imgSpaces[(int)defect.imgSpace4 - 1];

                                    MeasureEdge(regionProcessAffine4, img4, polarity, select, defect.RoiWidth / 2.0, defect.EdgeDir, defect.EdgeThre4, out OutRows41, out OutCols41);
                                    if (OutRows41.TupleLength() > 2)
                                    {
                                        xld4.GenContourPolygonXld(OutRows41, OutCols41);

                                        if (AppCfg.Cfg.showTest)
                                        {
                                            //added for test 
                                            HRegion tempRegion = new HRegion();
                                            tempRegion.GenEmptyRegion();
                                            tempRegion.GenRegionPolygon(OutRows41, OutCols41);
                                            PreFlawInfo defectInfo = new PreFlawInfo();
                                            defectInfo.desc = "静态";
                                            defectInfo.CalFeatures(tempRegion);
                                            defectInfo.imgChannel = defect.imgchannel;
                                            defectData.preFlawInfos.Add(defectInfo);
                                            tempRegion?.Dispose();
                                        }

                                        // nr, nc and dist receive the line normal and distance
                                        // from each fit and are overwritten by each call; only the
                                        // end points are used afterwards.
                                        double nr, nc, dist;
                                        double rowBegin1, colBegin1, rowEnd1, colEnd1;
                                        double rowBegin2, colBegin2, rowEnd2, colEnd2;
                                        double rowBegin3, colBegin3, rowEnd3, colEnd3;
                                        double rowBegin4, colBegin4, rowEnd4, colEnd4;

                                        // Robust Tukey fit over all contour points (-1), with no
                                        // end points clipped, 5 iterations and clipping factor 2.
                                        // Outlying edge points from noise therefore carry little
                                        // weight. The begin and end points bound the fitted
                                        // segment.
                                        xld1.FitLineContourXld("tukey", -1, 0, 5, 2, out rowBegin1, out colBegin1,
                                            out rowEnd1, out colEnd1, out nr, out nc, out dist);

                                        xld2.FitLineContourXld("tukey", -1, 0, 5, 2, out rowBegin2, out colBegin2,
                                          out rowEnd2, out colEnd2, out nr, out nc, out dist);


                                        xld3.FitLineContourXld("tukey", -1, 0, 5, 2, out rowBegin3, out colBegin3,
                                           out rowEnd3, out colEnd3, out nr, out nc, out dist);


                                        xld4.FitLineContourXld("tukey", -1, 0, 5, 2, out rowBegin4, out colBegin4,
                                         out rowEnd4, out colEnd4, out nr, out nc, out dist);

                                        HRegion region1 = new HRegion();
                                        region1.GenRegionLine(rowBegin1, colBegin1, rowEnd1, colEnd1);

                                        HTuple tuple1 = new HTuple();
                                        HTuple tuple2 = new HTuple();

                                        region1.GetRegionPoints(out tuple1, out tuple2);
                                        long[] arry1 = tuple1.LArr;
                                        long[] arry2 = tuple2.LArr;
                                        var distances = new List<double>();
                                        for (int k = 0; k < arry1.Length; k++)
                                        {
                                            double distan = HMisc.DistancePl(arry1[k], arry2[k], rowBegin2, colBegin2, rowEnd2, colEnd2);
                                            distances.Add(distan);
                                        }
                                        var avgValue1 = distances.Average();
                                        region1.Dispose(); tuple1.Dispose(); tuple2.Dispose();


                                        HRegion region2 = new HRegion();
                                        region2.GenRegionLine(rowBegin3, colBegin3, rowEnd3, colEnd3);

                                        HTuple tuple11 = new HTuple();
                                        HTuple tuple22 = new HTuple();

                                        region2.GetRegionPoints(out tuple11, out tuple22);
                                        long[] arry11 = tuple11.LArr;
                                        long[] arry22 = tuple22.LArr;
                                        var distances2 = new List<double>();
                                        for (int k = 0; k < arry11.Length; k++)
                                        {
                                            double distan = HMisc.DistancePl(arry11[k], arry22[k], rowBegin4, colBegin4, rowEnd4, colEnd4);
                                            distances2.Add(distan);
                                        }
                                        var avgValue2 = distances2.Average();
                                        region2.Dispose(); tuple11.Dispose(); tuple22.Dispose();

                                        // Only the size of the mismatch matters, not which pair is
                                        // wider; for example, averages of 50 and 47.5 give 2.5.
                                        double spacingDiff = Math.Abs(avgValue1 - avgValue2);

                                        // Linear calibration followed by rounding to 2 decimals,
                                        // so the limits compare against the rounded value. For
                                        // example, spacingDiff = 3.456 with KValue = 1.2 and BValue =
                                        // 0.1 gives 4.2472, which rounds to 4.25.
                                        double value = Math.Round((spacingDiff * defect.KValue + defect.BValue), 2);
                                        // RowOff keeps the raw pixel difference rounded to 2
                                        // decimals, and RowOffReal keeps the calibrated value that
                                        // the limits are tested against.
                                        defectData.locationResult.RowOff = Math.Round(spacingDiff, 2);
                                        defectData.locationResult.RowOffReal = value;

                                        // Both limits are inclusive, so a value equal to ValueDown
                                        // or ValueUp passes.
                                        if (value < defect.ValueDown || value > defect.ValueUp)
                                        {
                                            defectData.Found = true;

                                            if (AppCfg.Cfg.showTest)
                                            {

                                                //added for test 
                                                var rect1 = new HRegion();
                                                rect1.GenRegionLine(rowBegin1, colBegin1, rowEnd1, colEnd1);

                                                var rect2 = new HRegion();
                                                rect2.GenRegionLine(rowBegin2, colBegin2, rowEnd2, colEnd2);

                                                var union_ = rect1.Union2(rect2);

                                                var rect3 = new HRegion();
                                                rect3.GenRegionLine(rowBegin3, colBegin3, rowEnd3, colEnd3);

                                                var union_2 = union_.Union2(rect3);

                                                union_.Dispose();
                                                union_ = union_2.Clone();

                                                var rect4 = new HRegion();
                                                rect4.GenRegionLine(rowBegin4, colBegin4, rowEnd4, colEnd4);
                                                union_2.Dispose();
                                                union_2 = union_.Union2(rect4);
                                                union_.Dispose();
                                                union_ = union_2.Clone();

                                                FlawInfo defectInfo = new FlawInfo();
                                                // The description carries the calibrated value, not
                                                // the raw pixel difference.
                                                defectInfo.desc = $"大小边错误:distance 差值={value}";
                                                defectInfo.CalFeatures(union_);
                                                defectInfo.imgChannel = defect.imgchannel;
                                                defectData.flawInfos.Add(defectInfo);

                                                rect1?.Dispose();
                                                rect2?.Dispose();
                                                rect3?.Dispose();
                                                rect4?.Dispose();
                                                union_?.Dispose();
                                                union_2?.Dispose();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Region 4 gave too few edge points, so the part is marked
                                        // faulty without any spacing being computed.
                                        defectData.Found = true;

                                        if (AppCfg.Cfg.showTest)
                                        {
                                            FlawInfo defectInfo = new FlawInfo();
                                            defectInfo.desc = "第四个区域边界未找到";
                                            // The display region is the piece as selected from the
                                            // sorted set, before the affine transform.
                                            defectInfo.CalFeatures(regionProcess4);
                                            defectInfo.imgChannel = defect.imgchannel;
                                            defectData.flawInfos.Add(defectInfo);
                                        }

                                    }

                                    // Region 4 objects are released here, inside region 3's
                                    // success branch, because that is the only scope where they
                                    // exist.
                                    regionProcess4?.Dispose();
                                    regionProcessAffine4?.Dispose();
                                }
                                else
                                {
                                    // Region 3 gave too few edge points, so regions 3 and 4 are
                                    // never compared.
                                    defectData.Found = true;

                                    if (AppCfg.Cfg.showTest)
                                    {
                                        FlawInfo defectInfo = new FlawInfo();
                                        defectInfo.desc = "第三个区域边界未找到";
                                        defectInfo.CalFeatures(regionProcess3);
                                        defectInfo.imgChannel = defect.imgchannel;
                                        defectData.flawInfos.Add(defectInfo);
                                    }

                                }
                                regionProcess3?.Dispose();
                                regionProcessAffine3?.Dispose();

                            }
                            else
                            {
                                // Region 2 gave too few edge points, so no pair can be compared.
                                defectData.Found = true;

                                if (AppCfg.Cfg.showTest)
                                {
                                    FlawInfo defectInfo = new FlawInfo();
                                    defectInfo.desc = "第二个区域边界未找到";
                                    defectInfo.CalFeatures(regionProcess2);
                                    defectInfo.imgChannel = defect.imgchannel;
                                    defectData.flawInfos.Add(defectInfo);
                                }

                            }
                            regionProcess2?.Dispose();
                            regionProcessAffine2?.Dispose();
                        }
                        else
                        {
                            // Region 1 gave too few edge points, and none of the later regions are
                            // measured.
                            defectData.Found = true;

                            if (AppCfg.Cfg.showTest)
                            {
                                FlawInfo defectInfo = new FlawInfo();
                                defectInfo.desc = "第一个区域边界未找到";
                                defectInfo.CalFeatures(regionProcess1);
                                defectInfo.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(defectInfo);
                            }
                        }
                        regionProcess1?.Dispose();
                        regionProcessAffine1?.Dispose();

                    }
                    // Shared objects are released once every branch has finished, whichever one
                    // ran.
                    regionInspectCon.Dispose();
                    sortedRegion?.Dispose();
                    OutRows11?.Dispose(); OutCols11?.Dispose();
                    OutRows21?.Dispose(); OutCols21?.Dispose();
                    OutRows31?.Dispose(); OutCols31?.Dispose();
                    OutRows41?.Dispose(); OutCols41?.Dispose();
                    xld1?.Dispose(); xld2?.Dispose(); xld3?.Dispose(); xld4?.Dispose();
                }
                else
                {
                    // The wrong number of pieces means the saved inspection setup cannot be
                    // measured, so the part is reported as faulty.
                    regionInspectCon.Dispose();
                    defectData.Found = true;

                    if (AppCfg.Cfg.showTest)
                    {
                        // The display shows the whole inspection region moved onto the part, so
                        // the wrong piece count can be seen.
                        var regionAffine = regionInspect.AffineTransRegion(homMat, "nearest_neighbor");
                        FlawInfo defectInfo = new FlawInfo();
                        defectInfo.desc = "保存区域错误,数量不为4";
                        defectInfo.CalFeatures(regionAffine);
                        defectInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(defectInfo);
                        regionAffine?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Like a missing edge, a measurement that fails with an exception is reported as
                // a fault, so an unmeasured part never passes.
                AppLog.Error("FindSideSizeDefect Error:" + ex.ToString());
                defectData.Found = true;
            }
            // Set after the try/catch so the time is recorded on success, on every fault branch
            // and after an exception.
            defectData.ProcTime = timeCount.GetTime();
            return ret;
        }

        /// <summary>
        /// Samples the middle line of the region's axis-aligned bounding box every 5 pixels. At
        /// each sample it places a measure rectangle across that line and keeps the one edge
        /// MeasurePos returns. Found points are appended without gaps, so OutRows and OutCols hold
        /// only successful probes, in scan order. If an exception occurs, it is logged and the
        /// points gathered so far are returned, so the caller's point-count check decides the
        /// outcome.
        /// </summary>
        private void MeasureEdge(HRegion regionInspect, HImage imgSpace, string polarity, string select,
            double length2, EdgeDir EdgeDir, double EdgeThre, out HTuple OutRows, out HTuple OutCols)
        {
            OutRows = new HTuple();
            OutCols = new HTuple();
            try
            {
                int imageWidth, imageHeight;
                imgSpace.GetImageSize(out imageWidth, out imageHeight);
                int row1, col1, row2, col2;
                HMeasure measure = new HMeasure();
                HRegion region = new HRegion();
                HTuple RowLine = new HTuple(), ColLine = new HTuple();
                HTuple Amplitude = new HTuple(), Distance = new HTuple(), AllRows1 = new HTuple(), AllCols1 = new HTuple();
                // Only the axis-aligned bounding box is used, so a rotated region is probed across
                // its whole box rather than just its own outline.
                regionInspect.SmallestRectangle1(out row1, out col1, out row2, out col2);
                double length1 = 0, angle = 0;
                // For EdgeDir.水平 the scan line runs along the middle row from col1 to col2. The
                // angle -π/2 points each probe's long axis down the rows, so the probes find edges
                // that run horizontally.
                if (EdgeDir == EdgeDir.水平)
                {
                    region.GenRegionLine((row1 + row2) / 2, col1, (row1 + row2) / 2, col2);
                    // Integer division happens before the value is stored as a double; for
                    // example, row1 = 10 and row2 = 25 give a centre row of 17 and length1 = 7,
                    // not 7.5.
                    length1 = (row2 - row1) / 2;
                    angle = -Math.PI / 2;
                }
                else
                {
                    // Otherwise the scan line runs down the middle column, and with angle 0 each
                    // probe's long axis runs along the columns, so the probes find edges that run
                    // vertically.
                    region.GenRegionLine(row1, (col1 + col2) / 2, row2, (col1 + col2) / 2);
                    length1 = (col2 - col1) / 2;
                }
                region.GetRegionPoints(out RowLine, out ColLine);
                var rows = RowLine.LArr;
                var cols = ColLine.LArr;
                int index = 0;
                // The step of 5 thins the probes; a 101-pixel scan line uses i = 0, 5, …, 100,
                // which is 21 probes and at most 21 edge points.
                for (int i = 0; i < rows.Length; i=i+5)
                {
                    // The measure object and the result tuples from the previous probe are
                    // released before being replaced, so handles do not pile up across iterations.
                    measure?.Dispose();
                    measure = new HMeasure();
                    AllRows1?.Dispose();
                    AllCols1?.Dispose();
                    Amplitude?.Dispose();
                    Distance?.Dispose();

                    // The image size is passed so the measure object is set up for this image.
                    measure.GenMeasureRectangle2(rows[i], cols[i], angle, length1, length2, imageWidth, imageHeight, "nearest_neighbor");

                    // Sigma 1 smooths the profile, and EdgeThre is the minimum edge amplitude.
                    // With select "first" or "last", at most one edge comes back.
                    measure.MeasurePos(imgSpace, 1, EdgeThre, polarity, select, out AllRows1, out AllCols1,
                        out Amplitude, out Distance);

                    // Probes that find no edge are skipped rather than recorded, so index counts
                    // only successful probes.
                    if (AllRows1.TupleLength() > 0)
                    {
                        OutRows[index] = AllRows1[0];
                        OutCols[index] = AllCols1[0];
                        index++;
                    }

                }
                measure?.Dispose();
                region?.Dispose();
                RowLine?.Dispose();
                ColLine?.Dispose();
                AllRows1?.Dispose();
                AllCols1?.Dispose();
                Amplitude?.Dispose();
                Distance?.Dispose();
            }
            catch (Exception ex)
            {
                AppLog.Error("MeasureEdge Error:" + ex.ToString());
            }
        }
        /// <summary>
        /// Converts a box given in full-image coordinates into coordinates inside a sizeW × sizeH
        /// crop centred at (centerRow, centerCol), widened by 50 pixels on each side. Start values
        /// are clamped at 0 and end values at the crop size. For example, centerRow = 500 and sizeH
        /// = 200 give a crop top of 400; row1 = 420 gives -30, which clamps to 0; and row2 = 560
        /// gives 210, which clamps to 200.
        /// </summary>
        private void GetCropPoints(double row1, double col1, double row2, double col2, double centerRow, double centerCol,
            int sizeW, int sizeH, out int newRow1, out int newCol1, out int newRow2, out int newCol2)
        {
            newRow1 = 0; newCol1 = 0; newRow2 = 0; newCol2 = 0;
            // The casts truncate toward zero, and sizeH / 2 uses integer division, so an odd size
            // puts the extra pixel below the centre.
            int imgRow = (int)centerRow - sizeH / 2;
            int imgCol = (int)centerCol - sizeW / 2;
            newRow1 = (int)row1 - imgRow - 50;
            // Only the start value is clamped at 0, so a box lying wholly below the crop can still
            // give a start beyond sizeH.
            if (newRow1 < 0)
                newRow1 = 0;

            newCol1 = (int)col1 - imgCol - 50;
            if (newCol1 < 0)
                newCol1 = 0;

            newRow2 = (int)row2 - imgRow + 50;
            // Only the end value is clamped to the crop size, so it can stay negative for a box
            // lying wholly above the crop.
            if (newRow2 > sizeH)
                newRow2 = sizeH;

            newCol2 = (int)col2 - imgCol + 50;
            if (newCol2 > sizeW)
                newCol2 = sizeW;

        }
    }
}
