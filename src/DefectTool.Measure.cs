/*
 * Measures one configured dimension of a part and flags it when the calibrated value falls outside
 * its tolerance band. The measurement regions are first moved from the model pose to the matched
 * pose. The measure type picks the path: a circle diameter or a rectangle length or width taken
 * from a thresholded blob, or the distance or angle between two straight edge lines. For an edge
 * line, short measuring rectangles are placed at every fifth pixel along a line through a region,
 * one edge point is taken from each, and a robust straight line is fitted through the points.
 * Pixel values become real values through value·SizeKValue + SizeBValue, while angles are used in
 * degrees as measured. The bool returned is true only when both edge lines of the distance or
 * angle path were fitted; Found carries the defect verdict and is also set when an exception is
 * caught.
 */
using HalconDotNet;
using System;

namespace NormeDor.Chip
{
    public partial class DefectTool
    {

        #region 测量缺陷

        // 测量平行边距离兼容两个区域比对
        public bool FindMeasureDefect(TransInfo transData, MeasureInfo defect, HRegion regionTrans, HImage image, HImage imgSpace1, HImage imgSpace2, out DefectData defectData)
        {
            // Only the edge-line paths set this to true, after both lines are fitted. The circle
            // and rectangle paths never touch it, so for them the outcome lives only in Found and
            // the values in defectData.
            bool result = false;
            // Started before any HALCON work, so ProcTime covers the region transform and the
            // whole measurement. It is read just before the normal return.
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            // Created before the try, so the catch block and the ProcTime assignment after it
            // always have an object to write into, even when the very first HALCON call throws.
            defectData = new DefectData();
            try
            {
                // Splits the ROI into its connected pieces and counts them before the transform. A
                // rigid transform moves the pieces without merging or splitting them, so num still
                // holds afterwards, and each branch checks it against the number of regions it
                // needs.
                HRegion region_trans = regionTrans.Connection();
                int num = region_trans.CountObj();
                HHomMat2D hHomMat2D = new HHomMat2D();
                // Rigid transform (rotation plus translation, no scaling) that carries the model
                // point and angle onto the matched point and angle, so the ROIs drawn on the model
                // follow the part found in this image.
                hHomMat2D.VectorAngleToRigid(transData.ModelRow, transData.ModelCol, transData.ModelAngle, transData.MatchRow, transData.MatchCol, transData.MatchAngle);

                // Nearest-neighbour keeps the moved regions on whole pixels. The result replaces
                // region_trans, so every later SelectObj and SortRegion works on regions in the
                // matched pose.
                region_trans = region_trans.AffineTransRegion(hHomMat2D, "nearest_neighbor");

                // Set before the branches, so the colour is present even when no branch measures
                // anything.
                defectData.meaData.Color = defect.ShowColor;

                if (defect.MeaType == MeaShapeType.圆直径)
                {
                    if (num > 0)
                    {
                        // HALCON object indices start at 1, so this is the first connected ROI
                        // piece. Any further pieces are ignored by the circle measurement.
                        HRegion singleRegion = region_trans.SelectObj(1);
                        HImage imgReduce = image.ReduceDomain(singleRegion);

                        // Reducing the domain first means only pixels inside the ROI are
                        // thresholded, keeping gray values from ThreDown to ThreUp.
                        HRegion regionThre = imgReduce.Threshold(defect.ThreDown, defect.ThreUp);
                        // Closing and then opening with radius 3.5 first fills small gaps and then
                        // removes specks and spurs narrower than about seven pixels, so the
                        // contour below follows the solid blob.
                        regionThre = regionThre.ClosingCircle(3.5).OpeningCircle(3.5);
                        regionThre = regionThre.Connection();
                        // After Connection, only the component with the largest area is kept as
                        // the circle candidate.
                        regionThre = regionThre.SelectShapeStd("max_area", 70);
                        HXLDCont findXld = regionThre.GenContourRegionXld("border");
                        // Geometric circle fit with Tukey weighting over all contour points, 3
                        // iterations and clipping factor 2, so outlying contour points lose
                        // weight. Only the radius is kept; the centre and the arc angles are
                        // discarded.
                        findXld.FitCircleContourXld("geotukey", -1, 0, 0, 3, 2,
                            out _, out _, out double r, out _, out _, out _);
                        // Only with showTest on, the thresholded blob is also recorded as a 静态
                        // pre-flaw with its computed features and image channel.
                        if (AppCfg.Cfg.showTest)
                        {
                            PreFlawInfo flaw = new PreFlawInfo();
                            flaw.desc = "静态";
                            flaw.CalFeatures(regionThre);
                            flaw.imgChannel = defect.imgchannel;
                            defectData.preFlawInfos.Add(flaw);
                        }

                        // The diameter is twice the fitted radius, rounded to 2 decimals. Example:
                        // r = 50.1 gives 100.2 px. With SizeKValue 0.02 and SizeBValue 0.1, the
                        // real value is 2.004 + 0.1 = 2.104, stored as 2.1.
                        defectData.PixelValue = Math.Round(r * 2, 2);
                        defectData.RealValue = Math.Round(defectData.PixelValue * defect.SizeKValue + defect.SizeBValue, 2);
                        // The band is closed, so a value equal to RealSizeDown or RealSizeUp
                        // passes. With limits 2.0 to 2.2, the 2.1 from the example passes, while
                        // 2.25 would set Found.
                        if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp)
                        {
                            defectData.Found = true;
                            if (AppCfg.Cfg.showTest)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "圆直径";
                                flawInfo.CalFeatures(regionThre);
                                flawInfo.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flawInfo);
                            }
                        }

                        defectData.meaData.PixelValue = defectData.PixelValue;
                        defectData.meaData.RealValue = defectData.RealValue;
                        // Row and Column give the area centre of the blob. The stored position is
                        // that centre moved 20 pixels up and 20 pixels left.
                        defectData.meaData.Row = regionThre.Row - 20;
                        defectData.meaData.Col = regionThre.Column - 20;
                        if (AppCfg.Cfg.showTest)
                            defectData.meaData.hObjects.Add((HObject)regionThre.Clone());
                        regionThre.Dispose();
                    }
                }
                else if (defect.MeaType == MeaShapeType.平行边距离)
                {
                    // With a single ROI, both edges are searched in the same region, on either
                    // side of a dark blob. Otherwise exactly two ROIs are expected, one per edge.
                    // Any other count skips the whole measurement, so none of the values are
                    // filled in.
                    int count = (defect.SingleRegion == true) ? 1 : 2;
                    if (num == count)
                    {
                        // Each measuring rectangle below is created with the image size.
                        image.GetImageSize(out int width, out int height);
                        // The value -1 marks "no blob". These are filled only in single-region
                        // mode, and only when the shape filter leaves something.
                        double blobRow = -1, blobCol = -1;
                        if (count == 1)
                        {
                            // Searches the single ROI for a dark separator, using the fixed gray
                            // range 0 to 50 rather than the configured thresholds.
                            HImage imgReduce = image.ReduceDomain(region_trans);
                            HRegion regionThre = imgReduce.Threshold(0.0, 50.0);
                            regionThre = regionThre.ClosingCircle(3.50);
                            regionThre = regionThre.OpeningCircle(3.50);
                            regionThre = regionThre.Connection();
                            regionThre = regionThre.ClosingCircle(3.50);
                            // Keeps pieces whose rotated half-width (rect2_len2) is 2.5 to 150
                            // pixels and whose half-length (rect2_len1) is 2.5 to 2000 pixels, so
                            // tiny dots and overly wide areas drop out.
                            regionThre = regionThre.SelectShape("rect2_len2", "and", 2.50, 150);
                            regionThre = regionThre.SelectShape("rect2_len1", "and", 2.50, 2000);
                            HTuple blobCount = regionThre.CountObj();
                            if (blobCount > 0)
                            {
                                // SmallestRectangle2 returns row, column, phi and the two
                                // half-lengths in that order. So blobRow is the centre row of the
                                // dark blob and blobCol its centre column. Both stay -1 when no
                                // blob passes the shape filter, and the checks below use "> 0" to
                                // detect that.
                                regionThre.SmallestRectangle2(out blobRow, out blobCol, out _, out _, out _);
                            }
                        }

                        // Horizontal edges are measured with profiles that run up or down. The
                        // first edge is taken from the upper ROI and the second from the lower
                        // ROI, or both from the single ROI.
                        if (defect.EdgeDir == EdgeDir.水平)
                        {
                            // Sorting by the row of each region's first point puts the ROIs in
                            // top-to-bottom order. SelectObj(1) is then the upper region and
                            // SelectObj(2) the lower one.
                            region_trans = region_trans.SortRegion("first_point", "true", "row");
                            HXLDCont xld1 = null; HTuple edgeRows1 = new HTuple();
                            HTuple edgeCols1 = new HTuple();

                            region_trans.SelectObj(1).SmallestRectangle1(out int row1, out int col1, out int row2, out int col2);
                            HRegion region = new HRegion();
                            // The sample line spans the full ROI width at its middle row. The int
                            // arithmetic truncates: rows 100 and 301 give row 200.
                            region.GenRegionLine((row1 + row2) / 2, col1, (row1 + row2) / 2, col2);

                            // When a blob was found, the line moves to halfway between the ROI top
                            // and the blob centre, so the first edge is sought above the blob.
                            // Example: row1 100 and blobRow 250 give row 175.
                            if (blobRow > 0 && blobCol > 0)
                            {
                                region.GenRegionLine((row1 + blobRow) / 2, col1, (row1 + blobRow) / 2, col2);
                            }
                            // points receives the rows and points2 the columns of every pixel on
                            // the sample line.
                            region.GetRegionPoints(out HTuple points, out HTuple points2);

                            // HALCON measures angles counterclockwise from the column axis, with
                            // rows growing downwards. So -π/2 runs each profile towards larger
                            // rows, and π/2 runs it towards smaller rows.
                            double angle = -Math.PI / 2;
                            if (defect.SearchDir1 == SearchDir.从下到上或从右到左)
                            {
                                angle = Math.PI / 2;
                            }
                            string select = "";
                            // In HALCON, "negative" selects light-to-dark transitions along the
                            // profile direction and "positive" dark-to-light ones. The search
                            // direction and the polarity therefore have to be set together for the
                            // intended edge.
                            if (defect.EdgePola1 == EdgePolarity.白到黑)
                            {
                                select = "negative";
                            }
                            else { select = "positive"; }

                            string selectType = "";
                            // With "first" or "last", MeasurePos returns at most one edge per
                            // profile: the first or the last transition above EdgeThre along the
                            // profile.
                            if (defect.SeleType1 == SelectType.第一个)
                            {
                                selectType = "first";
                            }
                            else { selectType = "last"; }

                            int index2 = 0;
                            // One rectangle is placed on every fifth pixel of the sample line.
                            // Example: a 301-pixel line gives rectangles at indices 0, 5, …, 300,
                            // which is 61 profiles.
                            for (int i = 0; i < points.TupleLength(); i += 5)
                            {
                                HMeasure hMeasure = new HMeasure();
                                // (row2 - row1) / 2 is integer division done before the result
                                // becomes a double, so 201 rows give 100, not 100.5. With a blob,
                                // the centre sits midway between row1 and blobRow, so this
                                // half-length makes the rectangle run exactly from the ROI top to
                                // the blob centre.
                                double measureLength1 = (row2 - row1) / 2;
                                if (blobRow > 0 && blobCol > 0)
                                {
                                    measureLength1 = (blobRow - row1) / 2;
                                }
                                // Each rectangle is centred on a sampled line point, with
                                // half-length measureLength1 along the profile and half-width
                                // RoiWidth across it.
                                hMeasure.GenMeasureRectangle2(points[i], points2[i], angle, measureLength1, defect.RoiWidth, width, height, "nearest_neighbor");
                                // Edges come from imgSpace1, not from image. Sigma 1.5 smooths the
                                // profile, and only transitions whose amplitude exceeds EdgeThre
                                // count.
                                hMeasure.MeasurePos(imgSpace1, 1.5, defect.EdgeThre, select, selectType, out HTuple dx, out HTuple dy, out HTuple amplitude, out HTuple distance);
                                // Profiles without a qualifying edge add nothing, so the point
                                // lists can be shorter than the number of profiles. Following
                                // MeasurePos's output order, dx holds the edge rows and dy the
                                // edge columns.
                                if (dx.TupleLength() > 0)
                                {
                                    // Assigning at the index one past the end grows an HTuple, so
                                    // index2 works as an append position.
                                    edgeRows1[index2] = dx[0];
                                    edgeCols1[index2] = dy[0];
                                    index2++;
                                }

                                // Each measure handle is released inside the loop, so handles do
                                // not pile up over the many profiles.
                                hMeasure.Dispose();
                                hMeasure = null;
                                dy.Dispose();
                                dy = null;
                                amplitude.Dispose();
                                amplitude = null;
                                distance.Dispose();
                                distance = null;
                            }

                            // At least three edge points are needed before a contour is built.
                            // With fewer, xld1 stays null, no line is fitted, and the distance
                            // falls back to zero below.
                            if (edgeRows1.TupleLength() > 2)
                            {
                                xld1 = new HXLDCont();
                                xld1.GenContourPolygonXld(edgeRows1, edgeCols1);
                                if (AppCfg.Cfg.showTest)
                                {
                                    HRegion region2 = new HRegion();
                                    region2.GenEmptyRegion();
                                    region2.GenRegionPolygon(edgeRows1, edgeCols1);
                                    // In test mode, the label position is the centre of the first
                                    // edge polygon, moved 20 pixels up and left.
                                    defectData.meaData.Row = region2.Row - 20;
                                    defectData.meaData.Col = region2.Column - 20;
                                    defectData.meaData.hObjects.Add((HObject)region2.Clone());
                                    PreFlawInfo flaw = new PreFlawInfo();
                                    flaw.desc = "静态";
                                    flaw.CalFeatures(region2);
                                    flaw.imgChannel = defect.imgchannel;
                                    defectData.preFlawInfos.Add(flaw);
                                    region2.Dispose();
                                }
                            }

                            HXLDCont xld2 = null;
                            HTuple edgeRows2 = new HTuple();
                            HTuple edgeCols2 = new HTuple();

                            // The second edge is taken from ROI 2, the lower region after sorting,
                            // or again from the single ROI in single-region mode.
                            int index = 2;
                            if (defect.SingleRegion == true)
                            {
                                index = 1;
                            }
                            region_trans.SelectObj(index).SmallestRectangle1(out int row1b, out int col1b, out int row2b, out int col2b);
                            HRegion region2b = new HRegion();
                            region2b.GenRegionLine((row1b + row2b) / 2, col1b, (row1b + row2b) / 2, col2b);

                            if (blobRow > 0 && blobCol > 0)
                            {
                                // When a blob was found, the line sits halfway between the blob
                                // centre and the ROI bottom, so the second edge is sought below
                                // the blob. Example: blobRow 250 and row2b 400 give row 325.
                                region2b.GenRegionLine((row2b + blobRow) / 2, col1b, (row2b + blobRow) / 2, col2b);
                            }
                            region2b.GetRegionPoints(out HTuple points3, out HTuple points4);

                            double angle2 = -Math.PI / 2;
                            // Angle, polarity and selection are mapped exactly as for the first
                            // edge, but from the second set of settings (SearchDir2, EdgePola2,
                            // SeleType2).
                            if (defect.SearchDir2 == SearchDir.从下到上或从右到左)
                            {
                                angle2 = Math.PI / 2;
                            }
                            string select2 = "";
                            if (defect.EdgePola2 == EdgePolarity.白到黑)
                            {
                                select2 = "negative";
                            }
                            else { select2 = "positive"; }

                            string selectType2 = "";
                            if (defect.SeleType2 == SelectType.第一个)
                            {
                                selectType2 = "first";
                            }
                            else { selectType2 = "last"; }

                            // This halving also truncates as integers. With a blob, it is half the
                            // span from the blob centre to the ROI bottom, so the rectangle covers
                            // exactly that span.
                            double measureLength2 = (row2b - row1b) / 2;
                            if (blobRow > 0 && blobCol > 0)
                            {
                                measureLength2 = (row2b - blobRow) / 2;
                            }
                            int index3 = 0;
                            for (int i = 0; i < points3.TupleLength(); i += 5)
                            {
                                HMeasure hMeasure2 = new HMeasure();
                                hMeasure2.GenMeasureRectangle2(points3[i], points4[i], angle2, measureLength2, defect.RoiWidth, width, height, "nearest_neighbor");
                                // Points for the second edge come from imgSpace2, with the same
                                // smoothing and threshold as the first edge.
                                hMeasure2.MeasurePos(imgSpace2, 1.5, defect.EdgeThre, select2, selectType2, out HTuple dx, out HTuple dy, out HTuple amplitude, out HTuple distance);
                                if (dx.TupleLength() > 0)
                                {
                                    edgeRows2[index3] = dx[0];
                                    edgeCols2[index3] = dy[0];
                                    index3++;
                                }

                                hMeasure2.Dispose();
                                hMeasure2 = null;
                                dy.Dispose();
                                dy = null;
                                amplitude.Dispose();
                                amplitude = null;
                                distance.Dispose();
                                distance = null;
                            }

                            // The three-point minimum applies here too; with fewer points, xld2
                            // stays null.
                            if (edgeRows2.TupleLength() > 2)
                            {
                                xld2 = new HXLDCont();
                                xld2.GenContourPolygonXld(edgeRows2, edgeCols2);
                                if (AppCfg.Cfg.showTest)
                                {
                                    HRegion region3 = new HRegion();
                                    region3.GenEmptyRegion();
                                    region3.GenRegionPolygon(edgeRows2, edgeCols2);

                                    defectData.meaData.hObjects.Add((HObject)region3.Clone());
                                    PreFlawInfo flaw = new PreFlawInfo();
                                    flaw.desc = "静态";
                                    flaw.CalFeatures(region3);
                                    flaw.imgChannel = defect.imgchannel;
                                    defectData.preFlawInfos.Add(flaw);
                                    region3.Dispose();
                                }

                            }

                            double PixMin = 0, PixMax = 0;
                            // Lines are fitted only when both edges have enough points. Otherwise
                            // PixMin and PixMax stay 0, and result stays false.
                            if (xld1 != null && xld2 != null)
                            {
                                // Tukey-weighted robust line fit over all points, with no end
                                // points clipped, 5 iterations and clipping factor 2. Only the end
                                // points of the fitted segment are used afterwards.
                                xld1.FitLineContourXld("tukey", -1, 0, 5, 2, out double rowBegin1, out double colBegin1,
                                    out double rowEnd1, out double colEnd1, out _, out _, out _);
                                xld2.FitLineContourXld("tukey", -1, 0, 5, 2, out double rowBegin2, out double colBegin2,
                                        out double rowEnd2, out double colEnd2, out _, out _, out _);

                                // Gives the smallest and largest distance of the first fitted
                                // segment's end points from the infinite line through the second
                                // segment. The two match only for parallel lines, so the gap
                                // between them reflects tilt.
                                HMisc.DistanceSl(rowBegin1, colBegin1, rowEnd1, colEnd1, rowBegin2, colBegin2, rowEnd2, colEnd2, out PixMin, out PixMax);
                                if (AppCfg.Cfg.showTest)
                                {
                                    HRegion hRegion01 = new HRegion();
                                    hRegion01.GenRegionPoints(edgeRows1, edgeCols1);

                                    HRegion hRegion02 = new HRegion();
                                    hRegion02.GenRegionPoints(edgeRows2, edgeCols2);

                                    HRegion hRegion001 = hRegion01.Union2(hRegion02);

                                    FlawInfo flawInfo = new FlawInfo();
                                    // The label shows the calibrated mean distance, computed the
                                    // same way as RealValue below.
                                    flawInfo.desc = $"平行边距离,R:{Math.Round(Math.Round((PixMin + PixMax) / 2, 2) * defect.SizeKValue + defect.SizeBValue, 2)}";
                                    flawInfo.CalFeatures(hRegion001);
                                    flawInfo.imgChannel = defect.imgchannel;
                                    defectData.flawInfos.Add(flawInfo);
                                    hRegion01.Dispose();
                                    hRegion02.Dispose();
                                    hRegion001.Dispose();
                                }

                                result = true;
                            }

                            // The reported distance is the mean of the minimum and maximum.
                            // Example: 200.4 and 201.0 px give 200.7. With SizeKValue 0.01 and
                            // SizeBValue 0.02, the real mean is 2.027, stored as 2.03. When either
                            // line is missing, the pixel value is 0, all three real values become
                            // SizeBValue rounded, and the band check judges that.
                            defectData.PixelValue = (PixMin + PixMax) / 2;
                            defectData.PixelValue = Math.Round(defectData.PixelValue, 2);
                            defectData.RealValue = Math.Round(defectData.PixelValue * defect.SizeKValue + defect.SizeBValue, 2);
                            // Maximum and minimum are calibrated the same way, but from the
                            // unrounded pixel distances. With the numbers above, 201.0 gives 2.03
                            // and 200.4 gives 2.024, stored as 2.02.
                            defectData.MaxRealValue = Math.Round(PixMax * defect.SizeKValue + defect.SizeBValue, 2);
                            defectData.MinRealValue = Math.Round(PixMin * defect.SizeKValue + defect.SizeBValue, 2);
                            // The mean band must hold, and the maximum and minimum bands too when
                            // enabled. A value equal to a limit passes.
                            if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp
                                || (defect.EnableMaxCheck && (defectData.MaxRealValue < defect.RealSizeDownMax || defectData.MaxRealValue > defect.RealSizeUpMax))
                                || (defect.EnableMinCheck && (defectData.MinRealValue < defect.RealSizeDownMin || defectData.MinRealValue > defect.RealSizeUpMin)))
                            {
                                defectData.Found = true;
                            }

                            defectData.meaData.PixelValue = defectData.PixelValue;
                            defectData.meaData.RealValue = defectData.RealValue;
                            defectData.meaData.MaxRealValue = defectData.MaxRealValue;
                            defectData.meaData.MinRealValue = defectData.MinRealValue;
                        }
                        else if (defect.EdgeDir == EdgeDir.垂直)
                        {
                            // Vertical edges are measured with profiles that run left or right,
                            // across each ROI. The blob found for single-region mode plays no part
                            // in this orientation.
                            HXLDCont xld1 = null;
                            HTuple edgeRows1 = new HTuple();
                            HTuple edgeCols1 = new HTuple();
                            // Sorting by the column of each region's first point puts the ROIs in
                            // left-to-right order, so SelectObj(1) is the leftmost region.
                            region_trans = region_trans.SortRegion("first_point", "true", "column");
                            region_trans.SelectObj(1).SmallestRectangle1(
                                out int row1, out int col1, out int row2, out int col2);
                            HRegion region = new HRegion();
                            // The sample line runs down the ROI's middle column, computed with
                            // integer truncation, from its top row to its bottom row.
                            region.GenRegionLine(row1, (col1 + col2) / 2, row2, (col1 + col2) / 2);

                            region.GetRegionPoints(out HTuple points, out HTuple points2);

                            // Angle 0 runs each profile towards larger columns, and π runs it
                            // towards smaller columns.
                            double angle = 0;

                            if (defect.SearchDir1 == SearchDir.从下到上或从右到左)
                            {
                                angle = Math.PI;
                            }

                            string select = "";
                            if (defect.EdgePola1 == EdgePolarity.白到黑)
                            {
                                select = "negative";
                            }
                            else { select = "positive"; }

                            string selectType = "";
                            if (defect.SeleType1 == SelectType.第一个)
                            {
                                selectType = "first";
                            }
                            else { selectType = "last"; }

                            int index2 = 0;
                            for (int i = 0; i < points.TupleLength(); i += 5)
                            {
                                HMeasure hMeasure = new HMeasure();
                                // The half-length is half the ROI width, truncated as an integer,
                                // so each profile spans the ROI across. Sigma is 1 here, not the
                                // 1.5 used for horizontal edges.
                                hMeasure.GenMeasureRectangle2(points[i], points2[i], angle, (col2 - col1) / 2, defect.RoiWidth, width, height, "nearest_neighbor");
                                hMeasure.MeasurePos(imgSpace1, 1, defect.EdgeThre, select, selectType, out HTuple dx, out HTuple dy, out HTuple amplitude, out HTuple distance);
                                if (dx.TupleLength() > 0)
                                {
                                    edgeRows1[index2] = dx[0];
                                    edgeCols1[index2] = dy[0];
                                    index2++;
                                }

                                hMeasure.Dispose();
                                hMeasure = null;
                                dy.Dispose();
                                dy = null;
                                amplitude.Dispose();
                                amplitude = null;
                                distance.Dispose();
                                distance = null;
                            }

                            // At least three edge points are needed; otherwise xld1 stays null and
                            // the distance falls back to zero.
                            if (edgeRows1.TupleLength() > 2)
                            {
                                xld1 = new HXLDCont();
                                xld1.GenContourPolygonXld(edgeRows1, edgeCols1);
                                if (AppCfg.Cfg.showTest)
                                {
                                    HRegion region2 = new HRegion();
                                    region2.GenEmptyRegion();
                                    region2.GenRegionPolygon(edgeRows1, edgeCols1);
                                    defectData.meaData.Row = region2.Row - 20;
                                    defectData.meaData.Col = region2.Column - 20;
                                    defectData.meaData.hObjects.Add((HObject)region2.Clone());
                                    PreFlawInfo flaw = new PreFlawInfo();
                                    flaw.desc = "静态";
                                    flaw.CalFeatures(region2);
                                    flaw.imgChannel = defect.imgchannel;
                                    defectData.preFlawInfos.Add(flaw);
                                }

                            }

                            HXLDCont xld2 = null;
                            HTuple edgeCols2 = new HTuple();
                            HTuple edgeRows2 = new HTuple();

                            // The second edge is taken from the rightmost ROI, or again from the
                            // single ROI.
                            int index = 2;
                            if (defect.SingleRegion == true)
                            {
                                index = 1;
                            }
                            region_trans.SelectObj(index).SmallestRectangle1(
                                out int row1b, out int col1b, out int row2b, out int col2b);
                            HRegion region2b = new HRegion();
                            // Same construction as the first line: the middle column of the second
                            // ROI, from its top row to its bottom row.
                            region2b.GenRegionLine(row1b, (col1b + col2b) / 2, row2b, (col1b + col2b) / 2);

                            region2b.GetRegionPoints(out HTuple points3, out HTuple points4);

                            double angle2 = 0;

                            if (defect.SearchDir2 == SearchDir.从下到上或从右到左)
                            {
                                angle2 = Math.PI;
                            }

                            string select2 = "";
                            if (defect.EdgePola2 == EdgePolarity.白到黑)
                            {
                                select2 = "negative";
                            }
                            else { select2 = "positive"; }

                            string selectType2 = "";
                            if (defect.SeleType2 == SelectType.第一个)
                            {
                                selectType2 = "first";
                            }
                            else { selectType2 = "last"; }

                            int index3 = 0;
                            for (int i = 0; i < points3.TupleLength(); i += 5)
                            {
                                HMeasure hMeasure2 = new HMeasure();
                                // Half-length is half the second ROI's width, truncated as an
                                // integer; edges come from imgSpace2.
                                hMeasure2.GenMeasureRectangle2(points3[i], points4[i], angle2, (col2b - col1b) / 2, defect.RoiWidth, width, height, "nearest_neighbor");
                                hMeasure2.MeasurePos(imgSpace2, 1, defect.EdgeThre, select2, selectType2, out HTuple dx, out HTuple dy, out HTuple amplitude, out HTuple distance);
                                if (dx.TupleLength() > 0)
                                {
                                    edgeRows2[index3] = dx[0];
                                    edgeCols2[index3] = dy[0];
                                    index3++;
                                }

                                hMeasure2.Dispose();
                                hMeasure2 = null;
                                dy.Dispose();
                                dy = null;
                                amplitude.Dispose();
                                amplitude = null;
                                distance.Dispose();
                                distance = null;
                            }

                            if (edgeRows2.TupleLength() > 2)
                            {
                                xld2 = new HXLDCont();
                                xld2.GenContourPolygonXld(edgeRows2, edgeCols2);
                                if (AppCfg.Cfg.showTest)
                                {
                                    HRegion region3 = new HRegion();
                                    region3.GenEmptyRegion();
                                    region3.GenRegionPolygon(edgeRows2, edgeCols2);
                                    defectData.meaData.hObjects.Add((HObject)region3.Clone());
                                    PreFlawInfo flaw = new PreFlawInfo();
                                    flaw.desc = "静态";
                                    flaw.CalFeatures(region3);
                                    flaw.imgChannel = defect.imgchannel;
                                    defectData.preFlawInfos.Add(flaw);
                                    region3.Dispose();
                                }

                            }

                            double PixMin = 0, PixMax = 0;
                            // Both contours must exist. Otherwise the distances stay 0 and result
                            // stays false, as in the horizontal branch.
                            if (xld1 != null && xld2 != null)
                            {
                                xld1.FitLineContourXld("tukey", -1, 0, 5, 2, out double rowBegin1, out double colBegin1,
                                    out double rowEnd1, out double colEnd1, out _, out _, out _);
                                xld2.FitLineContourXld("tukey", -1, 0, 5, 2, out double rowBegin2, out double colBegin2,
                                        out double rowEnd2, out double colEnd2, out _, out _, out _);

                                // Minimum and maximum distance of the first segment's end points
                                // from the line through the second segment.
                                HMisc.DistanceSl(rowBegin1, colBegin1, rowEnd1, colEnd1, rowBegin2, colBegin2, rowEnd2, colEnd2, out PixMin, out PixMax);
                                if (AppCfg.Cfg.showTest)
                                {
                                    HRegion hRegion01 = new HRegion();
                                    hRegion01.GenRegionPoints(edgeRows1, edgeCols1);

                                    HRegion hRegion02 = new HRegion();
                                    hRegion02.GenRegionPoints(edgeRows2, edgeCols2);

                                    HRegion hRegion001 = hRegion01.Union2(hRegion02);

                                    FlawInfo flawInfo = new FlawInfo();
                                    flawInfo.desc = "平行边距离";
                                    flawInfo.CalFeatures(null);
                                    flawInfo.imgChannel = defect.imgchannel;
                                    defectData.flawInfos.Add(flawInfo);
                                    hRegion01.Dispose();
                                    hRegion02.Dispose();
                                    hRegion001.Dispose();
                                }
                                result = true;
                            }

                            // Same mean, rounding and calibration as the horizontal branch.
                            // Example: 150.2 and 150.6 px give 150.4.
                            defectData.PixelValue = (PixMin + PixMax) / 2;
                            defectData.PixelValue = Math.Round(defectData.PixelValue, 2);
                            defectData.RealValue = Math.Round(defectData.PixelValue * defect.SizeKValue + defect.SizeBValue, 2);
                            defectData.MaxRealValue = Math.Round(PixMax * defect.SizeKValue + defect.SizeBValue, 2);
                            defectData.MinRealValue = Math.Round(PixMin * defect.SizeKValue + defect.SizeBValue, 2);
                            if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp
                                || (defect.EnableMaxCheck && (defectData.MaxRealValue < defect.RealSizeDownMax || defectData.MaxRealValue > defect.RealSizeUpMax))
                                || (defect.EnableMinCheck && (defectData.MinRealValue < defect.RealSizeDownMin || defectData.MinRealValue > defect.RealSizeUpMin)))
                            {
                                defectData.Found = true;
                            }

                            defectData.meaData.PixelValue = defectData.PixelValue;
                            defectData.meaData.RealValue = defectData.RealValue;
                            defectData.meaData.MaxRealValue = defectData.MaxRealValue;
                            defectData.meaData.MinRealValue = defectData.MinRealValue;
                        }

                    }
                }
                else if (defect.MeaType == MeaShapeType.矩形长)
                {
                    // Rectangle length is measured on the first ROI only: the smallest rotated
                    // rectangle that encloses all blobs passing the area filter.
                    if (num > 0)
                    {
                        HRegion hRegion = region_trans.SelectObj(1);
                        HImage imgReduce = image.ReduceDomain(hRegion);
                        HRegion regionThre = imgReduce.Threshold(defect.ThreDown, defect.ThreUp);
                        regionThre = regionThre.ClosingCircle(3.5).OpeningCircle(3.5);
                        regionThre = regionThre.Connection();
                        // Pieces whose area lies outside AreaDown to AreaUp are dropped. Union1
                        // then merges the survivors into one region, so a single rectangle
                        // encloses all of them.
                        regionThre = regionThre.SelectShape("area", "and", defect.AreaDown, defect.AreaUp);
                        regionThre = regionThre.Union1();

                        // The fourth output of SmallestRectangle2 is the half-length along the
                        // rectangle's main axis, so doubling it gives the full length. Example:
                        // 60.25 gives 120.5 px before calibration.
                        regionThre.SmallestRectangle2(out _, out _, out _, out double length2, out _);
                        if (AppCfg.Cfg.showTest)
                        {
                            PreFlawInfo flaw = new PreFlawInfo();
                            flaw.desc = "静态";
                            flaw.CalFeatures(regionThre);
                            flaw.imgChannel = defect.imgchannel;
                            defectData.preFlawInfos.Add(flaw);
                        }

                        defectData.PixelValue = Math.Round(length2 * 2, 2);
                        defectData.RealValue = Math.Round(defectData.PixelValue * defect.SizeKValue + defect.SizeBValue, 2);
                        // Same closed band as the circle diameter, applied to the calibrated
                        // length.
                        if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp)
                        {
                            defectData.Found = true;
                            if (AppCfg.Cfg.showTest)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "矩形长";
                                flawInfo.CalFeatures(regionThre);
                                flawInfo.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flawInfo);
                            }
                        }

                        defectData.meaData.PixelValue = defectData.PixelValue;
                        defectData.meaData.RealValue = defectData.RealValue;
                        // The label position is the area centre of the merged blob, moved 20
                        // pixels up and left.
                        defectData.meaData.Row = regionThre.Row - 20;
                        defectData.meaData.Col = regionThre.Column - 20;
                        if (AppCfg.Cfg.showTest)
                            defectData.meaData.hObjects.Add((HObject)regionThre.Clone());

                        regionThre.Dispose();
                    }
                }
                else if (defect.MeaType == MeaShapeType.矩形宽)
                {
                    if (num > 0)
                    {
                        HRegion hRegion = region_trans.SelectObj(1);
                        HImage imgReduce = image.ReduceDomain(hRegion);
                        // Rectangle width uses the same threshold, morphology and area filter as
                        // the length.
                        HRegion regionThre = imgReduce.Threshold(defect.ThreDown, defect.ThreUp);
                        regionThre = regionThre.ClosingCircle(3.5).OpeningCircle(3.5);
                        regionThre = regionThre.Connection();
                        regionThre = regionThre.SelectShape("area", "and", defect.AreaDown, defect.AreaUp);
                        regionThre = regionThre.Union1();

                        // Here the fifth output is kept: the half-length across the main axis, so
                        // doubling gives the full width. Example: 12.4 gives 24.8 px.
                        regionThre.SmallestRectangle2(out _, out _, out _, out _, out double length2);
                        if (AppCfg.Cfg.showTest)
                        {
                            PreFlawInfo flaw = new PreFlawInfo();
                            flaw.desc = "静态";
                            flaw.CalFeatures(regionThre);
                            flaw.imgChannel = defect.imgchannel;
                            defectData.preFlawInfos.Add(flaw);
                        }

                        defectData.PixelValue = Math.Round(length2 * 2, 2);
                        defectData.RealValue = Math.Round(defectData.PixelValue * defect.SizeKValue + defect.SizeBValue, 2);
                        // Same closed band, applied to the calibrated width.
                        if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp)
                        {
                            defectData.Found = true;
                            if (AppCfg.Cfg.showTest)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "矩形宽";
                                flawInfo.CalFeatures(regionThre);
                                flawInfo.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flawInfo);
                            }
                        }

                        defectData.meaData.PixelValue = defectData.PixelValue;
                        defectData.meaData.RealValue = defectData.RealValue;
                        defectData.meaData.Row = regionThre.Row - 20;
                        defectData.meaData.Col = regionThre.Column - 20;
                        // Unlike the length branch, no clone of the blob is added to hObjects in
                        // test mode before it is released.
                        regionThre.Dispose();
                    }
                }
                else if (defect.MeaType == MeaShapeType.直线角度)
                {
                    // Line angle needs exactly two ROIs, each a strip lying along one edge. A line
                    // is fitted in each strip, and the angle between the two lines is measured.
                    if (num == 2)
                    {
                        image.GetImageSize(out int width, out int height);

                        HXLDCont xld1 = null;
                        region_trans = region_trans.SortRegion("first_point", "true", "row");
                        HTuple edgeRows1 = new HTuple();
                        HTuple edgeCols1 = new HTuple();

                        // The rotated bounding rectangle gives the strip's centre and orientation
                        // phi1, which lies in (-π/2, π/2]. It also gives length1First along phi1
                        // and length2First across it.
                        region_trans.SelectObj(1).SmallestRectangle2(out double rrow1, out double rcol1, out double phi1, out double length1First, out double length2First);
                        // The end points of the strip's centre line are the centre ± length1First
                        // along phi1. The sine term is subtracted for the head because rows grow
                        // downwards. Example: centre (100, 200), phi1 0, half-length 50 give head
                        // (100, 250) and tail (100, 150); with phi1 π/2 they become (50, 200) and
                        // (150, 200).
                        double line1head1 = rrow1 - length1First * new HTuple(phi1).TupleSin();
                        double line1head2 = rcol1 + length1First * new HTuple(phi1).TupleCos();
                        double line1tail1 = rrow1 + length1First * new HTuple(phi1).TupleSin();
                        double line1tail2 = rcol1 - length1First * new HTuple(phi1).TupleCos();

                        HRegion region = new HRegion();

                        region.GenRegionLine(line1head1, line1head2, line1tail1, line1tail2);

                        region.GetRegionPoints(out HTuple points, out HTuple points2);

                        // Profiles run across the strip. Horizontal always uses phi1 - π/2, which
                        // points towards larger rows. Vertical subtracts the quarter turn for
                        // positive phi1 and adds it otherwise, keeping the profile towards larger
                        // columns. Example: phi1 1.5 gives -0.07, and phi1 -1.5 gives 0.07.
                        double angle1 = 0;
                        if (defect.EdgeDir1 == EdgeDir.水平)
                        {
                            angle1 = phi1 - Math.PI / 2;
                        }
                        else if (defect.EdgeDir1 == EdgeDir.垂直)
                        {
                            if (phi1 > 0)
                            {
                                angle1 = phi1 - Math.PI / 2;
                            }
                            else
                            {
                                angle1 = phi1 + Math.PI / 2;
                            }
                        }

                        string select = "";
                        if (defect.EdgePola1 == EdgePolarity.白到黑)
                        {
                            select = "negative";
                        }
                        else { select = "positive"; }

                        string selectType = "";
                        if (defect.SeleType1 == SelectType.第一个)
                        {
                            selectType = "first";
                        }
                        else { selectType = "last"; }

                        int index2 = 0;
                        for (int i = 0; i < points.TupleLength(); i += 5)
                        {
                            HMeasure hMeasure = new HMeasure();
                            // Half-length length2First is the strip's half-width, so each profile
                            // crosses the whole strip, and EdgeWidth1 is the half-width along the
                            // line. Unlike the distance paths, edges are read from image itself.
                            hMeasure.GenMeasureRectangle2(points[i], points2[i], angle1, length2First, defect.EdgeWidth1, width, height, "nearest_neighbor");
                            hMeasure.MeasurePos(image, 1, defect.EdgeThre, select, selectType, out HTuple dx, out HTuple dy, out HTuple amplitude, out HTuple distance);
                            if (dx.TupleLength() > 0)
                            {
                                edgeRows1[index2] = dx[0];
                                edgeCols1[index2] = dy[0];
                                index2++;
                            }

                            hMeasure.Dispose();
                            hMeasure = null;
                            dy.Dispose();
                            dy = null;
                            amplitude.Dispose();
                            amplitude = null;
                            distance.Dispose();
                            distance = null;
                        }

                        // At least three edge points are required for the first line.
                        if (edgeRows1.TupleLength() > 2)
                        {
                            xld1 = new HXLDCont();
                            xld1.GenContourPolygonXld(edgeRows1, edgeCols1);
                            if (AppCfg.Cfg.showTest)
                            {
                                HRegion region1b = new HRegion();
                                region1b.GenEmptyRegion();
                                region1b.GenRegionPolygon(edgeRows1, edgeCols1);
                                defectData.meaData.Row = region1b.Row - 20;
                                defectData.meaData.Col = region1b.Column - 20;
                                defectData.meaData.hObjects.Add((HObject)region1b.Clone());
                                PreFlawInfo flaw = new PreFlawInfo();
                                flaw.desc = "静态";
                                flaw.CalFeatures(region1b);
                                flaw.imgChannel = defect.imgchannel;
                                defectData.preFlawInfos.Add(flaw);
                                region1b.Dispose();
                            }
                        }
                        else
                        {
                            // Too few points ends the method here: Found is set and false is
                            // returned. This return skips the ProcTime assignment at the end.
                            defectData.Found = true;
                            return false;
                        }

                        HXLDCont xld2 = null;
                        HTuple edgeRows2 = new HTuple();
                        HTuple edgeCols2 = new HTuple();
                        region_trans.SelectObj(2).SmallestRectangle2(out double rrow2, out double rcol2, out double phi2, out double length1Second,
                            out double length2Second);
                        // The second strip's centre line is built the same way, from its own
                        // centre, phi2 and half-length.
                        double line2head1 = rrow2 - length1Second * new HTuple(phi2).TupleSin();
                        double line2head2 = rcol2 + length1Second * new HTuple(phi2).TupleCos();
                        double line2tail1 = rrow2 + length1Second * new HTuple(phi2).TupleSin();
                        double line2tail2 = rcol2 - length1Second * new HTuple(phi2).TupleCos();

                        HRegion region2 = new HRegion();
                        region2.GenRegionLine(line2head1, line2head2, line2tail1, line2tail2);

                        region2.GetRegionPoints(out HTuple points3, out HTuple points4);

                        // Profile angle for the second strip, derived from phi2 by the same rule
                        // as for the first strip.
                        double angle2 = 0;
                        if (defect.EdgeDir2 == EdgeDir.水平)
                        {
                            angle2 = phi2 - Math.PI / 2;
                        }
                        else if (defect.EdgeDir2 == EdgeDir.垂直)
                        {
                            if (phi2 > 0)
                            {
                                angle2 = phi2 - Math.PI / 2;
                            }
                            else
                            {
                                angle2 = phi2 + Math.PI / 2;
                            }
                        }

                        string select2 = "";
                        if (defect.EdgePola2 == EdgePolarity.白到黑)
                        {
                            select2 = "negative";
                        }
                        else { select2 = "positive"; }

                        string selectType2 = "";
                        if (defect.SeleType2 == SelectType.第一个)
                        {
                            selectType2 = "first";
                        }
                        else { selectType2 = "last"; }

                        int index3 = 0;
                        for (int i = 0; i < points3.TupleLength(); i += 5)
                        {
                            HMeasure hMeasure2 = new HMeasure();
                            // Each profile crosses the second strip with half-length length2Second
                            // and half-width EdgeWidth2; edges are again read from image.
                            hMeasure2.GenMeasureRectangle2(points3[i], points4[i], angle2, length2Second, defect.EdgeWidth2, width, height, "nearest_neighbor");
                            hMeasure2.MeasurePos(image, 1, defect.EdgeThre, select2, selectType2, out HTuple dx, out HTuple dy, out HTuple amplitude, out HTuple distance);
                            if (dx.TupleLength() > 0)
                            {
                                edgeRows2[index3] = dx[0];
                                edgeCols2[index3] = dy[0];
                                index3++;
                            }

                            hMeasure2.Dispose();
                            hMeasure2 = null;
                            dy.Dispose();
                            dy = null;
                            amplitude.Dispose();
                            amplitude = null;
                            distance.Dispose();
                            distance = null;
                        }

                        if (edgeRows2.TupleLength() > 2)
                        {
                            xld2 = new HXLDCont();
                            xld2.GenContourPolygonXld(edgeRows2, edgeCols2);
                            if (AppCfg.Cfg.showTest)
                            {
                                HRegion region3 = new HRegion();
                                region3.GenEmptyRegion();
                                region3.GenRegionPolygon(edgeRows2, edgeCols2);
                                defectData.meaData.hObjects.Add((HObject)region3.Clone());
                                PreFlawInfo flaw = new PreFlawInfo();
                                flaw.desc = "静态";
                                flaw.CalFeatures(region3);
                                flaw.imgChannel = defect.imgchannel;
                                defectData.preFlawInfos.Add(flaw);
                                region3.Dispose();
                            }
                        }
                        else
                        {
                            // As for the first line, too few points sets Found and returns false,
                            // without ProcTime.
                            defectData.Found = true;
                            return false;
                        }

                        if (xld1 != null && xld2 != null)
                        {
                            xld1.FitLineContourXld("tukey", -1, 0, 5, 2, out double rowBegin1, out double colBegin1,
                                out double rowEnd1, out double colEnd1, out _, out _, out _);
                            xld2.FitLineContourXld("tukey", -1, 0, 5, 2, out double rowBegin2, out double colBegin2,
                                    out double rowEnd2, out double colEnd2, out _, out _, out _);

                            double lineAngle = HMisc.AngleLl(rowBegin1, colBegin1, rowEnd1, colEnd1, rowBegin2, colBegin2, rowEnd2, colEnd2);
                            defectData.PixelValue = new HTuple(lineAngle).TupleDeg();
                            // Folding by 180° removes that dependence on segment direction and
                            // keeps the value within -90 to 90. Example: 179.5° becomes -0.5°, and
                            // -95° becomes 85°.
                            if (defectData.PixelValue > 90)
                            {
                                defectData.PixelValue -= 180;
                            }
                            else if (defectData.PixelValue < -90)
                            {
                                defectData.PixelValue += 180;
                            }
                            defectData.PixelValue = Math.Round(defectData.PixelValue, 2);
                            // Angles skip the SizeKValue/SizeBValue calibration: the real value is
                            // the folded angle in degrees, so RealSizeDown and RealSizeUp are read
                            // as degrees here.
                            defectData.RealValue = defectData.PixelValue;
                            if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp)
                            {
                                defectData.Found = true;
                                if (AppCfg.Cfg.showTest)
                                {
                                    HRegion hRegion01 = new HRegion();
                                    hRegion01.GenRegionPoints(edgeRows1, edgeCols1);

                                    HRegion hRegion02 = new HRegion();
                                    hRegion02.GenRegionPoints(edgeRows2, edgeCols2);

                                    HRegion hRegion001 = hRegion01.Union2(hRegion02);

                                    FlawInfo flawInfo = new FlawInfo();
                                    flawInfo.desc = "角度错误";
                                    flawInfo.CalFeatures(null);
                                    flawInfo.imgChannel = defect.imgchannel;
                                    defectData.flawInfos.Add(flawInfo);
                                    hRegion01.Dispose();
                                    hRegion02.Dispose();
                                    hRegion001.Dispose();
                                }
                            }

                            defectData.meaData.PixelValue = defectData.PixelValue;
                            defectData.meaData.RealValue = defectData.RealValue;

                            result = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any HALCON or runtime error ends up here. result stays false, and Found is set,
                // since a value that could not be measured is not within tolerance.
                AppLog.Error("FindMeasureDefect Error:" + ex.ToString());
                // A value that could not be measured is treated as out of tolerance.
                defectData.Found = true;
            }
            // Runs after normal completion and after a caught exception, but not after the two
            // early returns in the angle branch.
            defectData.ProcTime = timeCount.GetTime();
            return result;
        }


        #endregion


    }
}
