/*
 * Measures one dimension of a part in an image with HALCON and checks it against tolerance limits.
 * FindMeasureDefect splits the taught ROI into connected regions and moves them by the rigid
 * transform from the model pose to the matched pose. It then takes one branch by MeaType: circle
 * diameter, distance between two parallel edges, rectangle length or width, angle between two
 * lines, or distance between two circle centres. The edge-based branches place 1D measure
 * rectangles along a line or around a circle, join the edge points into contours and fit lines or
 * circles to them. Each pixel value except the angle is scaled by SizeKValue and SizeBValue and
 * compared with RealSizeDown and RealSizeUp to set Found, and the value, timing and display data
 * are returned in defectData.
 */
using System;
using HalconDotNet;

namespace NormeDor.Chip.Tool;

/// <summary>
/// 全局检测工具集
/// </summary>
public class GlobalDefectTool
{
    #region Method
    /// <summary>
    /// 查找缺陷-卡尺测量
    /// </summary>
    public bool FindMeasureDefect(TransInfo transData, GlobalMeasureInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
    {
        // result reports whether a measurement value was obtained, not whether the part passed;
        // pass or fail is carried in defectData.Found. It starts false and becomes true only
        // inside a branch that finished its fit, so an unknown MeaType or a wrong region count
        // ends with false.
        bool result = false;
        // The timer is reset here so that ProcTime, set at the end and on each early return,
        // covers the whole call including the transform.
        TimeCount time = new TimeCount();
        time.Reset();
        // A new DefectData is created on every call, so nothing from a previous part carries over.
        // It is assigned before the try, so the out value exists even when an exception is caught.
        defectData = new DefectData();
        // Found starts as true, so a part that is not measured counts as a defect; each
        // measurement sets it from its tolerance check.
        defectData.Found = true;
        try
        {
            // Connection splits the taught ROI into its separate regions. count is how many there
            // are, and the branches below use it to decide whether they have the one or two
            // regions they need.
            HRegion regIncline = regionTrans.Connection();
            int count = regIncline.CountObj();
            // The image width and height are passed to every measure handle as the size of the
            // image it will run on.
            image.GetImageSize(out int w, out int h);
            HHomMat2D homMat = new HHomMat2D();
            // The rigid transform maps the model pose (row, column, angle) onto the pose matched
            // in this image, so ROIs drawn on the model follow the part's shift and rotation.
            homMat.VectorAngleToRigid(transData.ModelRow, transData.ModelCol, transData.ModelAngle,
                                      transData.MatchRow, transData.MatchCol, transData.MatchAngle);
            regIncline = regIncline.AffineTransRegion(homMat, "nearest_neighbor");  ////region保持一致的偏移
            // The display colour is set once here. The centre-distance branch builds a new MeaData
            // and sets the colour again.
            defectData.meaData.Color = defect.ShowColor;
            #region 圆直径
            // Circle diameter: only the first ROI is used even if the taught region has several
            // parts. When count is 0 nothing happens, so result stays false and Found stays true.
            if (defect.MeaType == MeaShapeType.圆直径)
            {
                if (count > 0)
                {
                    HRegion regCircleC = regIncline.SelectObj(1);
                    // The search is limited to the moved ROI so that the threshold sees only
                    // pixels inside it.
                    HImage imageReduced = image.ReduceDomain(regCircleC);
                    // Pixels whose grey value lies within ThreDown..ThreUp inside the ROI form the
                    // circle's area.
                    HRegion inhomogeneous = imageReduced.Threshold((HTuple)defect.ThreDown, (HTuple)defect.ThreUp);
                    // Closing with radius 3.5 first fills small holes and gaps, then opening
                    // removes specks and thin spurs, so the border traced below is smooth.
                    inhomogeneous = inhomogeneous.ClosingCircle(3.5).OpeningCircle(3.5);
                    inhomogeneous = inhomogeneous.Connection();
                    // After the split into parts, only the part with the largest area is kept, so
                    // stray blobs inside the ROI do not enter the fit.
                    inhomogeneous = inhomogeneous.SelectShapeStd("max_area", 70);
                    // The fit works on the outer border of the kept region as a contour.
                    HXLDCont xld = inhomogeneous.GenContourRegionXld("border");
                    // The circle is fitted with robust geotukey weighting: all points (-1), no
                    // closure gap, no clipped end points, 3 iterations and clipping factor 2, so
                    // outlying border points get little weight.
                    xld.FitCircleContourXld("geotukey", -1, 0, 0, 3, 2, out double rowc, out double colc, out double radiusc, out double startPhi, out double endPhi, out string pointOrder);
                    // Diameter is twice the fitted radius, rounded to 2 decimals; a radius of
                    // 42.357 px gives 84.71 px.
                    defectData.PixelValue = Math.Round(radiusc * 2, 2);
                    // Pixel value to real size is a linear calibration: 84.71 px with SizeKValue
                    // 0.01 and SizeBValue 0.05 gives 0.8971, rounded to 0.9.
                    defectData.RealValue = Math.Round((double)defectData.PixelValue * defect.SizeKValue + defect.SizeBValue, 2);
                    // Found is true when the real value lies outside the limits. Both limits count
                    // as in tolerance, so with RealSizeDown 0.85 and RealSizeUp 0.95 the values
                    // 0.9 and 0.95 both pass.
                    defectData.Found = defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp;
                    result = true;
                    defectData.meaData.PixelValue = defectData.PixelValue;
                    defectData.meaData.RealValue = defectData.RealValue;
                    // The label is placed 20 pixels above and to the left of the centre of the
                    // measured area.
                    defectData.meaData.Row = inhomogeneous.Row - 20;
                    defectData.meaData.Col = inhomogeneous.Column - 20;
                    // A clone is stored for test display because the region itself is disposed on
                    // the next line.
                    if (AppCfg.Cfg.showTest) defectData.meaData.hObjects.Add((HObject)inhomogeneous.Clone());
                    inhomogeneous.Dispose();
                }
            }
            #endregion
            #region 平行边距离
            else if (defect.MeaType == MeaShapeType.平行边距离)
            {
                // With SingleRegion, one ROI holds both edges and is measured twice with different
                // settings; otherwise two ROIs are required, one per edge. Any other region count
                // skips the branch, so result stays false.
                int needMeaObjectCnt = defect.SingleRegion ? 1 : 2;
                if (count == needMeaObjectCnt)
                {
                    // These two stay -1 unless the single-ROI search below finds a dark bar, and
                    // every later check uses > 0 to tell whether it did. Despite the names, they
                    // receive the row and column of that bar's centre.
                    double regionFirstEdge = -1;
                    double regionSecondEdge = -1;
                    if (needMeaObjectCnt == 1)
                    {
                        HImage image1 = image.ReduceDomain(regIncline);
                        // In a single ROI, pixels with grey value 0 to 50 are taken as a dark bar
                        // lying between the two edges.
                        HRegion regionThreshold = image1.Threshold((HTuple)0, (HTuple)50);
                        regionThreshold = regionThreshold.ClosingCircle(3.5);
                        regionThreshold = regionThreshold.OpeningCircle(3.5);
                        regionThreshold = regionThreshold.Connection();
                        regionThreshold = regionThreshold.ClosingCircle(3.5);
                        // Only shapes whose fitted rectangle has a half-width of 2.5 to 150 px and
                        // a half-length of 2.5 to 2000 px remain, which drops dots and large dark
                        // areas.
                        regionThreshold = regionThreshold.SelectShape("rect2_len2", "and", 2.5, 150);
                        regionThreshold = regionThreshold.SelectShape("rect2_len1", "and", 2.5, 2000);
                        int regionThresholdCount = regionThreshold.CountObj();
                        if (regionThresholdCount > 0)
                        {
                            // Only the centre of the remaining bar is kept; its angle and
                            // half-lengths are discarded.
                            regionThreshold.SmallestRectangle2(out regionFirstEdge, out regionSecondEdge, out double _, out double _, out double _);
                        }
                    }
                    // The horizontal and vertical cases differ mainly in axis: horizontal edges
                    // are sought with profiles running along rows, vertical edges with profiles
                    // running along columns. If EdgeDir is neither value, nothing is measured.
                    if (defect.EdgeDir == EdgeDir.水平)
                    {
                        // Sorting by the row of each region's first point makes SelectObj(1) the
                        // upper ROI and SelectObj(2) the lower one.
                        regIncline = regIncline.SortRegion((HTuple)"first_point", "true", "row");
                        HXLDCont xld = null;
                        HTuple firstEdgeRows = new HTuple(); HTuple firstEdgeCols = new HTuple();
                        HXLDCont xld2;
                        HTuple secondEdgeRows, secondEdgeCols;
                        // The bounding box of the first ROI gives the column range the sampling
                        // line spans.
                        regIncline.SelectObj(1).SmallestRectangle1(out int row1, out int column1, out int row2, out int column2);
                        HRegion line = new HRegion();
                        // The sampling line runs across the ROI at its middle row. Integer
                        // division truncates, so rows 101 and 110 give row 105.
                        line.GenRegionLine((row1 + row2) / 2, column1, (row1 + row2) / 2, column2);
                        if (regionFirstEdge > 0 && regionSecondEdge > 0)
                        {
                            // When a dark bar was found, the line moves halfway between the ROI
                            // top and the bar centre, so the first edge is sought only above the
                            // bar. With row1 = 100 and the bar centre at row 140, the line lies on
                            // row 120.
                            line.GenRegionLine((HTuple)((row1 + regionFirstEdge) / 2.0), (HTuple)column1, (HTuple)((row1 + regionFirstEdge) / 2.0), (HTuple)column2);
                        }
                        line.GetRegionPoints(out HTuple sampleRows, out HTuple sampleCols);
                        // Angle -π/2 points the measure profile toward increasing rows, and the
                        // other search direction flips it to +π/2. The direction decides which
                        // edge is first and which transition counts as positive.
                        double angle = -1.5707963267948966;
                        if (defect.SearchDir1 == SearchDir.从下到上或从右到左)
                        {
                            angle = 1.5707963267948966;
                        }
                        string transition = "";
                        // Polarity maps to HALCON's transition: negative for a bright-to-dark step
                        // along the profile, positive otherwise.
                        if (defect.EdgePola1 == EdgePolarity.白到黑)
                        {
                            transition = "negative";
                        }
                        else
                        {
                            transition = "positive";
                        }
                        string select = "";
                        // first or last keeps only the edge nearest the start or the end of the
                        // profile, so each measure yields at most one point.
                        if (defect.SeleType1 == SelectType.第一个)
                        {
                            select = "first";
                        }
                        else
                        {
                            select = "last";
                        }
                        int ii = 0;
                        for (int i = 0; i < sampleRows.TupleLength(); i += 5)
                        {
                            // A new measure handle is made for each sample point because its
                            // position differs every time.
                            HMeasure hv_MeasureHandle_Length = new HMeasure();
                            HTuple edgeRow, edgeCol, edgeAmplitude, edgeDistance;
                            // The half-length along the profile is half the ROI height, or, with a
                            // dark bar, half the distance from the ROI top to the bar centre. From
                            // 100 to 140 that gives half-length 20 around row 120, so the profile
                            // covers exactly that part. RoiWidth is the half-width across the
                            // profile.
                            hv_MeasureHandle_Length.GenMeasureRectangle2(sampleRows[i], sampleCols[i], angle, ((regionFirstEdge > 0 && regionSecondEdge > 0) ? ((regionFirstEdge - row1) / 2.0) : ((row2 - row1) / 2)), defect.RoiWidth, w, h, "nearest_neighbor");
                            // Smoothing sigma is 1.5 and EdgeThre is the minimum edge amplitude.
                            // The full image is passed because the measure rectangle itself limits
                            // the search.
                            hv_MeasureHandle_Length.MeasurePos(image, 1.5, defect.EdgeThre, transition, select, out edgeRow, out edgeCol, out edgeAmplitude, out edgeDistance);
                            // Profiles where no edge passes the threshold add nothing, so ii
                            // counts only real hits and the tuples stay without gaps.
                            if (edgeRow.TupleLength() > 0)
                            {
                                firstEdgeRows[ii] = edgeRow[0];
                                firstEdgeCols[ii] = edgeCol[0];
                                ii++;
                            }
                            // Each handle is disposed once its edge has been read.
                            hv_MeasureHandle_Length.Dispose();
                            edgeCol.Dispose();
                            edgeAmplitude.Dispose();
                            edgeDistance.Dispose();
                        }
                        // A contour needs more than two points; with fewer, xld stays null and no
                        // distance is computed below.
                        if (firstEdgeRows.TupleLength() > 2)
                        {
                            xld = new HXLDCont();
                            xld.GenContourPolygonXld(firstEdgeRows, firstEdgeCols);
                        }
                        xld2 = null;
                        secondEdgeRows = new HTuple(); secondEdgeCols = new HTuple();
                        // With SingleRegion the same ROI is used again for the second edge;
                        // otherwise the lower ROI is used.
                        int index = (defect.SingleRegion ? 1 : 2);
                        regIncline.SelectObj(index).SmallestRectangle1(out int row2b, out int column2b, out int row3, out int column3);
                        HRegion line2 = new HRegion();
                        line2.GenRegionLine((row2b + row3) / 2, column2b, (row2b + row3) / 2, column3);
                        if (regionFirstEdge > 0 && regionSecondEdge > 0)
                        {
                            // With a dark bar, the second line sits halfway between the bar centre
                            // and the ROI bottom: centre 140 and bottom 200 give row 170, so the
                            // second edge is sought only below the bar.
                            line2.GenRegionLine((HTuple)((row3 + regionFirstEdge) / 2.0), (HTuple)column2b, (HTuple)((row3 + regionFirstEdge) / 2.0), (HTuple)column3);
                        }
                        line2.GetRegionPoints(out HTuple sampleRows2, out HTuple sampleCols2);
                        double angle2 = -1.5707963267948966;
                        if (defect.SearchDir2 == SearchDir.从下到上或从右到左)
                        {
                            angle2 = 1.5707963267948966;
                        }
                        string transition2 = "";
                        if (defect.EdgePola2 == EdgePolarity.白到黑)
                        {
                            transition2 = "negative";
                        }
                        else
                        {
                            transition2 = "positive";
                        }
                        string select2 = "";
                        if (defect.SeleType2 == SelectType.第一个)
                        {
                            select2 = "first";
                        }
                        else
                        {
                            select2 = "last";
                        }
                        // Half the ROI height, truncated by integer division before it becomes a
                        // double. With a dark bar it is (200 - 140) / 2 = 30 instead.
                        double measureLength2 = (row3 - row2b) / 2;
                        if (regionFirstEdge > 0 && regionSecondEdge > 0)
                        {
                            measureLength2 = (row3 - regionFirstEdge) / 2.0;
                        }
                        int j = 0;
                        for (int i = 0; i < sampleRows2.TupleLength(); i += 5)
                        {
                            HTuple edgeRow2, edgeCol2, edgeAmplitude2, edgeDistance2;
                            HMeasure hv_MeasureHandle_Length2 = new HMeasure();
                            hv_MeasureHandle_Length2.GenMeasureRectangle2(sampleRows2[i], sampleCols2[i], angle2, measureLength2, defect.RoiWidth, w, h, "nearest_neighbor");
                            hv_MeasureHandle_Length2.MeasurePos(image, 1.5, defect.EdgeThre, transition2, select2, out edgeRow2, out edgeCol2, out edgeAmplitude2, out edgeDistance2);
                            if (edgeRow2.TupleLength() > 0)
                            {
                                secondEdgeRows[j] = edgeRow2[0];
                                secondEdgeCols[j] = edgeCol2[0];
                                j++;
                            }
                            hv_MeasureHandle_Length2.Dispose();
                            edgeCol2.Dispose();
                            edgeAmplitude2.Dispose();
                            edgeDistance2.Dispose();
                        }
                        // The same rule as for the first edge: three or more points are needed
                        // before xld2 is built.
                        if (secondEdgeRows.TupleLength() > 2)
                        {
                            xld2 = new HXLDCont();
                            xld2.GenContourPolygonXld(secondEdgeRows, secondEdgeCols);
                        }
                        double distance = 0;
                        double distance2 = 0;
                        // When either contour is missing, both distances stay 0 and result stays
                        // false, yet the values below are still written. PixelValue 0 then gives a
                        // RealValue equal to SizeBValue, and Found is judged on that.
                        if (xld != null && xld2 != null)
                        {
                            // Lines are fitted with tukey weighting over all points, no clipped
                            // end points, 5 iterations and clipping factor 2. Only the end points
                            // of the fitted segment are used.
                            xld.FitLineContourXld("tukey", -1, 0, 5, 2, out double rowBegin, out double colBegin, out double rowEnd, out double colEnd, out double nr, out double nc, out double dist);
                            xld2.FitLineContourXld("tukey", -1, 0, 5, 2, out double rowBegin2, out double colBegin2, out double rowEnd2, out double colEnd2, out double nr2, out double nc2, out double dist2);
                            // DistanceSl gives the smallest and the largest distance from the
                            // first fitted segment to the line through the second.
                            HMisc.DistanceSl(rowBegin, colBegin, rowEnd, colEnd, rowBegin2, colBegin2, rowEnd2, colEnd2, out distance, out distance2);
                            result = true;
                        }
                        // Averaging the two distances evens out a slight tilt between the lines:
                        // 49.8 and 50.2 px give 50.0 px.
                        defectData.PixelValue = (distance + distance2) / 2;
                        defectData.PixelValue = Math.Round(defectData.PixelValue, 2);
                        defectData.RealValue = Math.Round((double)defectData.PixelValue * defect.SizeKValue + defect.SizeBValue, 2);
                        // The same tolerance rule as for the diameter: outside
                        // RealSizeDown..RealSizeUp is a defect, and both limits pass.
                        defectData.Found = defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp;
                        defectData.meaData.PixelValue = defectData.PixelValue;
                        defectData.meaData.RealValue = defectData.RealValue;
                    }
                    else if (defect.EdgeDir == EdgeDir.垂直)
                    {
                        HXLDCont xld3; HTuple firstEdgeRows = new HTuple(); HTuple firstEdgeCols = new HTuple();
                        // Sorting by the column of each region's first point makes SelectObj(1)
                        // the left ROI and SelectObj(2) the right one.
                        regIncline = regIncline.SortRegion((HTuple)"first_point", "true", "column");
                        HXLDCont xld4;
                        HTuple secondEdgeRows, secondEdgeCols;
                        regIncline.SelectObj(1).SmallestRectangle1(out int row1, out int column1, out int row2, out int column2);
                        HRegion line = new HRegion();
                        // Here the sampling line runs down the middle column of the ROI's bounding
                        // box from top row to bottom row, and no dark-bar adjustment is applied.
                        line.GenRegionLine(row1, (column1 + column2) / 2, row2, (column1 + column2) / 2);
                        line.GetRegionPoints(out HTuple sampleRows, out HTuple sampleCols);
                        // Angle 0 points the profile toward increasing columns, and the other
                        // search direction turns it by π so it runs the opposite way.
                        double angle = 0;
                        if (defect.SearchDir1 == SearchDir.从下到上或从右到左)
                        {
                            angle = System.Math.PI;
                        }
                        string transition = "";
                        if (defect.EdgePola1 == EdgePolarity.白到黑)
                        {
                            transition = "negative";
                        }
                        else
                        {
                            transition = "positive";
                        }
                        string select = "";
                        if (defect.SeleType1 == SelectType.第一个)
                        {
                            select = "first";
                        }
                        else
                        {
                            select = "last";
                        }
                        int ii = 0;
                        for (int i = 0; i < sampleRows.TupleLength(); i += 5)
                        {
                            HMeasure hv_MeasureHandle_Length = new HMeasure();
                            HTuple edgeRow, edgeCol, edgeAmplitude, edgeDistance;
                            // The half-length is half the ROI width (integer division), so each
                            // profile spans the ROI from side to side. Sigma is 1 in this case.
                            hv_MeasureHandle_Length.GenMeasureRectangle2(sampleRows[i], sampleCols[i], angle, (column2 - column1) / 2, defect.RoiWidth, w, h, "nearest_neighbor");
                            hv_MeasureHandle_Length.MeasurePos(image, 1, defect.EdgeThre, transition, select, out edgeRow, out edgeCol, out edgeAmplitude, out edgeDistance);
                            if (edgeRow.TupleLength() > 0)
                            {
                                firstEdgeRows[ii] = edgeRow[0];
                                firstEdgeCols[ii] = edgeCol[0];
                                ii++;
                            }
                            hv_MeasureHandle_Length.Dispose();
                            edgeCol.Dispose();
                            edgeAmplitude.Dispose();
                            edgeDistance.Dispose();
                        }
                        if (firstEdgeRows.TupleLength() > 2)
                        {
                            xld3 = new HXLDCont();
                            xld3.GenContourPolygonXld(firstEdgeRows, firstEdgeCols);
                        }
                        else
                        {
                            // Too few first-edge points end the call at once: regIncline is
                            // disposed and the time is recorded. Found keeps its starting true, so
                            // the part counts as a defect.
                            regIncline.Dispose();
                            defectData.ProcTime = time.GetTime();
                            return false;
                        }
                        xld4 = null;
                        secondEdgeRows = new HTuple(); secondEdgeCols = new HTuple();
                        // As in the horizontal case, SingleRegion reuses the first ROI and
                        // otherwise the right-hand ROI is measured.
                        int index = (defect.SingleRegion ? 1 : 2);
                        regIncline.SelectObj(index).SmallestRectangle1(out int row3, out int column3, out int row4, out int column4);
                        HRegion line2 = new HRegion();
                        // The second sampling line runs down the middle column of that ROI.
                        line2.GenRegionLine(row3, (column3 + column4) / 2, row4, (column3 + column4) / 2);
                        line2.GetRegionPoints(out HTuple sampleRows2, out HTuple sampleCols2);
                        double angle2 = 0;
                        if (defect.SearchDir2 == SearchDir.从下到上或从右到左)
                        {
                            angle2 = System.Math.PI;
                        }
                        string transition2 = "";
                        if (defect.EdgePola2 == EdgePolarity.白到黑)
                        {
                            transition2 = "negative";
                        }
                        else
                        {
                            transition2 = "positive";
                        }
                        string select2 = "";
                        if (defect.SeleType2 == SelectType.第一个)
                        {
                            select2 = "first";
                        }
                        else
                        {
                            select2 = "last";
                        }
                        int j = 0;
                        for (int i = 0; i < sampleRows2.TupleLength(); i += 5)
                        {
                            HTuple edgeRow2, edgeCol2, edgeAmplitude2, edgeDistance2;
                            HMeasure hv_MeasureHandle_Length2 = new HMeasure();
                            // Half the second ROI's width is the profile half-length, with the
                            // second edge's polarity and selection.
                            hv_MeasureHandle_Length2.GenMeasureRectangle2(sampleRows2[i], sampleCols2[i], angle2, (column4 - column3) / 2, defect.RoiWidth, w, h, "nearest_neighbor");
                            hv_MeasureHandle_Length2.MeasurePos(image, 1, defect.EdgeThre, transition2, select2, out edgeRow2, out edgeCol2, out edgeAmplitude2, out edgeDistance2);
                            if (edgeRow2.TupleLength() > 0)
                            {
                                secondEdgeRows[j] = edgeRow2[0];
                                secondEdgeCols[j] = edgeCol2[0];
                                j++;
                            }
                            hv_MeasureHandle_Length2.Dispose();
                            edgeCol2.Dispose();
                            edgeAmplitude2.Dispose();
                            edgeDistance2.Dispose();
                        }
                        if (secondEdgeRows.TupleLength() > 2)
                        {
                            xld4 = new HXLDCont();
                            xld4.GenContourPolygonXld(secondEdgeRows, secondEdgeCols);
                        }
                        else
                        {
                            // The same early exit when the second edge has too few points.
                            regIncline.Dispose();
                            defectData.ProcTime = time.GetTime();
                            return false;
                        }
                        double distance = 0;
                        double distance2 = 0;
                        if (xld3 != null && xld4 != null)
                        {
                            xld3.FitLineContourXld("tukey", -1, 0, 5, 2, out double rowBegin, out double colBegin, out double rowEnd, out double colEnd, out double nr, out double nc, out double dist);
                            xld4.FitLineContourXld("tukey", -1, 0, 5, 2, out double rowBegin2, out double colBegin2, out double rowEnd2, out double colEnd2, out double nr2, out double nc2, out double dist2);
                            HMisc.DistanceSl(rowBegin, colBegin, rowEnd, colEnd, rowBegin2, colBegin2, rowEnd2, colEnd2, out distance, out distance2);
                            result = true;
                        }
                        // The two distances are averaged and calibrated exactly as for horizontal
                        // edges.
                        defectData.PixelValue = (distance + distance2) / 2;
                        defectData.PixelValue = Math.Round(defectData.PixelValue, 2);
                        defectData.RealValue = Math.Round((double)defectData.PixelValue * defect.SizeKValue + defect.SizeBValue, 2);
                        defectData.Found = defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp;
                        defectData.meaData.PixelValue = defectData.PixelValue;
                        defectData.meaData.RealValue = defectData.RealValue;
                    }
                }
            }
            #endregion
            #region 矩形长
            else if (defect.MeaType == MeaShapeType.矩形长)
            {
                if (count > 0)
                {
                    HRegion regionMeaObj = regIncline.SelectObj(1);
                    HImage imageReduced = image.ReduceDomain(regionMeaObj);
                    HRegion inhomogeneous = imageReduced.Threshold((HTuple)defect.ThreDown, (HTuple)defect.ThreUp);
                    inhomogeneous = inhomogeneous.ClosingCircle(3.5).OpeningCircle(3.5);
                    inhomogeneous = inhomogeneous.Connection();
                    inhomogeneous = inhomogeneous.SelectShape("area", "and", defect.AreaDown, defect.AreaUp);
                    inhomogeneous = inhomogeneous.Union1();
                    inhomogeneous.SmallestRectangle2(out double row1, out double column1, out double phi, out double pixelValue, out double len0);
                    defectData.PixelValue = Math.Round(pixelValue * 2, 2);
                    defectData.RealValue = Math.Round((double)defectData.PixelValue * defect.SizeKValue + defect.SizeBValue, 2);
                    defectData.Found = defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp;
                    result = true;
                    defectData.meaData.PixelValue = defectData.PixelValue;
                    defectData.meaData.RealValue = defectData.RealValue;
                    defectData.meaData.Row = inhomogeneous.Row - 20;
                    defectData.meaData.Col = inhomogeneous.Column - 20;
                    if (AppCfg.Cfg.showTest) defectData.meaData.hObjects.Add((HObject)inhomogeneous.Clone());
                    inhomogeneous.Dispose();
                }
            }
            #endregion
            #region 矩形宽
            else if (defect.MeaType == MeaShapeType.矩形宽)
            {
                if (count > 0)
                {
                    HRegion regionMeaObj = regIncline.SelectObj(1);
                    HImage imageReduced = image.ReduceDomain(regionMeaObj);
                    HRegion inhomogeneous = imageReduced.Threshold((HTuple)defect.ThreDown, (HTuple)defect.ThreUp);
                    inhomogeneous = inhomogeneous.ClosingCircle(3.5).OpeningCircle(3.5);
                    inhomogeneous = inhomogeneous.Connection();
                    inhomogeneous = inhomogeneous.SelectShape("area", "and", defect.AreaDown, defect.AreaUp);
                    inhomogeneous = inhomogeneous.Union1();
                    inhomogeneous.SmallestRectangle2(out double row1, out double column1, out double phi, out double pixelValue, out double len0);
                    defectData.PixelValue = Math.Round(len0 * 2, 2);
                    defectData.RealValue = Math.Round((double)defectData.PixelValue * defect.SizeKValue + defect.SizeBValue, 2);
                    defectData.Found = defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp;
                    result = true;
                    defectData.meaData.PixelValue = defectData.PixelValue;
                    defectData.meaData.RealValue = defectData.RealValue;
                    defectData.meaData.Row = inhomogeneous.Row - 20;
                    defectData.meaData.Col = inhomogeneous.Column - 20;
                }
            }
            #endregion
            #region 直线角度
            else if (defect.MeaType == MeaShapeType.直线角度)
            {
                // Line angle always needs exactly two ROIs, one per line; SingleRegion is not
                // consulted.
                if (count == 2)
                {
                    HXLDCont xld5 = null;
                    // Sorted by row, SelectObj(1) is the upper ROI and SelectObj(2) the lower one.
                    regIncline = regIncline.SortRegion((HTuple)"first_point", "true", "row");
                    HTuple firstEdgeRows = new HTuple(); HTuple firstEdgeCols = new HTuple();
                    HXLDCont xld6;
                    HTuple secondEdgeRows, secondEdgeCols;
                    // The oriented rectangle around the first ROI gives its centre, angle phi1,
                    // longer half-side len11 and shorter half-side len2.
                    regIncline.SelectObj(1).SmallestRectangle2(out double row1, out double column1, out double phi1, out double len11, out double len2);
                    // The sampling segment runs through the centre along phi1 and reaches len2 to
                    // each side. With centre (100, 200), phi1 = 0 and len2 = 10, it goes from
                    // (100, 210) to (100, 190). Rows subtract the sine because image rows grow
                    // downwards.
                    double lineRowBegin1 = (double)((HTuple)row1 - (HTuple)len2 * new HTuple(phi1).TupleSin());
                    double lineColBegin1 = (double)((HTuple)column1 + (HTuple)len2 * new HTuple(phi1).TupleCos());
                    double lineRowEnd1 = (double)((HTuple)row1 + (HTuple)len2 * new HTuple(phi1).TupleSin());
                    double lineColEnd1 = (double)((HTuple)column1 - (HTuple)len2 * new HTuple(phi1).TupleCos());
                    HRegion line = new HRegion();
                    line.GenRegionLine((HTuple)lineRowBegin1, (HTuple)lineColBegin1, (HTuple)lineRowEnd1, (HTuple)lineColEnd1);
                    line.GetRegionPoints(out HTuple sampleRows1, out HTuple sampleCols1);
                    // The profile is set perpendicular to the rectangle's axis so that it crosses
                    // the edge.
                    double measureAngle1 = 0;
                    if (defect.EdgeDir1 == EdgeDir.水平)
                    {
                        // For horizontal edges the profile is phi1 turned by -π/2.
                        measureAngle1 = phi1 - System.Math.PI / 2.0;
                    }
                    else if (defect.EdgeDir1 == EdgeDir.垂直)
                    {
                        // For vertical edges, the sign of phi1 chooses the quarter turn, which
                        // keeps the profile near angle 0: phi1 = 1.4 gives about -0.17, and phi1 =
                        // -1.4 gives about 0.17.
                        if (phi1 > 0)
                        {
                            measureAngle1 = phi1 - System.Math.PI / 2.0;
                        }
                        else
                        {
                            measureAngle1 = phi1 + System.Math.PI / 2.0;
                        }
                    }
                    string transition = "";
                    if (defect.EdgePola1 == EdgePolarity.白到黑)
                    {
                        transition = "negative";
                    }
                    else
                    {
                        transition = "positive";
                    }
                    string select = "";
                    if (defect.SeleType1 == SelectType.第一个)
                    {
                        select = "first";
                    }
                    else
                    {
                        select = "last";
                    }
                    int ii = 0;
                    for (int i = 0; i < sampleRows1.TupleLength(); i += 5)
                    {
                        HTuple edgeRow, edgeCol, edgeAmplitude, edgeDistance;
                        HMeasure hv_MeasureHandle_Length = new HMeasure();
                        // Each profile reaches len2 to both sides of its sample point, with
                        // EdgeWidth1 as the half-width across it.
                        hv_MeasureHandle_Length.GenMeasureRectangle2(sampleRows1[i], sampleCols1[i], measureAngle1, len2, defect.EdgeWidth1, w, h, "nearest_neighbor");
                        hv_MeasureHandle_Length.MeasurePos(image, 1, defect.EdgeThre, transition, select, out edgeRow, out edgeCol, out edgeAmplitude, out edgeDistance);
                        if (edgeRow.TupleLength() > 0)
                        {
                            firstEdgeRows[ii] = edgeRow[0];
                            firstEdgeCols[ii] = edgeCol[0];
                            ii++;
                        }
                        hv_MeasureHandle_Length.Dispose();
                        edgeCol.Dispose();
                        edgeAmplitude.Dispose();
                        edgeDistance.Dispose();
                    }
                    // Fewer than three points on the first line end the call with false, and Found
                    // stays true.
                    if (firstEdgeRows.TupleLength() > 2)
                    {
                        xld5 = new HXLDCont();
                        xld5.GenContourPolygonXld(firstEdgeRows, firstEdgeCols);
                    }
                    else
                    {
                        regIncline.Dispose();
                        defectData.ProcTime = time.GetTime();
                        return false;
                    }
                    xld6 = null;
                    secondEdgeRows = new HTuple(); secondEdgeCols = new HTuple();
                    // The second ROI's oriented rectangle supplies phi2, len3 and len4, used the
                    // same way as for the first line.
                    regIncline.SelectObj(2).SmallestRectangle2(out double row2, out double column2, out double phi2, out double len3, out double len4);
                    double lineRowBegin2 = (double)((HTuple)row2 - (HTuple)len4 * new HTuple(phi2).TupleSin());
                    double lineColBegin2 = (double)((HTuple)column2 + (HTuple)len4 * new HTuple(phi2).TupleCos());
                    double lineRowEnd2 = (double)((HTuple)row2 + (HTuple)len4 * new HTuple(phi2).TupleSin());
                    double lineColEnd2 = (double)((HTuple)column2 - (HTuple)len4 * new HTuple(phi2).TupleCos());
                    HRegion line2 = new HRegion();
                    line2.GenRegionLine((HTuple)lineRowBegin2, (HTuple)lineColBegin2, (HTuple)lineRowEnd2, (HTuple)lineColEnd2);
                    line2.GetRegionPoints(out HTuple sampleRows2, out HTuple sampleCols2);
                    double measureAngle2 = 0;
                    // The measure angle for the second line is chosen from phi2 by the same rule,
                    // keyed on EdgeDir1.
                    if (defect.EdgeDir1 == EdgeDir.水平)
                    {
                        measureAngle2 = phi2 - System.Math.PI / 2.0;
                    }
                    else if (defect.EdgeDir1 == EdgeDir.垂直)
                    {
                        if (phi2 > 0)
                        {
                            measureAngle2 = phi2 - System.Math.PI / 2.0;
                        }
                        else
                        {
                            measureAngle2 = phi2 + System.Math.PI / 2.0;
                        }
                    }
                    string transition2 = "";
                    if (defect.EdgePola2 == EdgePolarity.白到黑)
                    {
                        transition2 = "negative";
                    }
                    else
                    {
                        transition2 = "positive";
                    }
                    string select2 = "";
                    if (defect.SeleType2 == SelectType.第一个)
                    {
                        select2 = "first";
                    }
                    else
                    {
                        select2 = "last";
                    }
                    int j = 0;
                    for (int i = 0; i < sampleRows2.TupleLength(); i += 5)
                    {
                        HTuple edgeRow2, edgeCol2, edgeAmplitude2, edgeDistance2;
                        HMeasure hv_MeasureHandle_Length2 = new HMeasure();
                        // The second line's profiles use len4 as half-length and EdgeWidth2 as
                        // half-width.
                        hv_MeasureHandle_Length2.GenMeasureRectangle2(sampleRows2[i], sampleCols2[i], measureAngle2, len4, defect.EdgeWidth2, w, h, "nearest_neighbor");
                        hv_MeasureHandle_Length2.MeasurePos(image, 1, defect.EdgeThre, transition2, select2, out edgeRow2, out edgeCol2, out edgeAmplitude2, out edgeDistance2);
                        if (edgeRow2.TupleLength() > 0)
                        {
                            secondEdgeRows[j] = edgeRow2[0];
                            secondEdgeCols[j] = edgeCol2[0];
                            j++;
                        }
                        hv_MeasureHandle_Length2.Dispose();
                        edgeCol2.Dispose();
                        edgeAmplitude2.Dispose();
                        edgeDistance2.Dispose();
                    }
                    // Fewer than three points on the second line also end the call with false.
                    if (secondEdgeRows.TupleLength() > 2)
                    {
                        xld6 = new HXLDCont();
                        xld6.GenContourPolygonXld(secondEdgeRows, secondEdgeCols);
                    }
                    else
                    {
                        regIncline.Dispose();
                        defectData.ProcTime = time.GetTime();
                        return false;
                    }
                    if (xld5 != null && xld6 != null)
                    {
                        xld5.FitLineContourXld("tukey", -1, 0, 5, 2, out double rowBegin, out double colBegin, out double rowEnd, out double colEnd, out double nr, out double nc, out double dist);
                        xld6.FitLineContourXld("tukey", -1, 0, 5, 2, out double rowBegin2, out double colBegin2, out double rowEnd2, out double colEnd2, out double nr2, out double nc2, out double dist2);
                        // AngleLl returns the angle in radians from the first fitted line to the
                        // second. TupleDeg converts it, so 0.0349 rad becomes 2.0 degrees.
                        double ang = HMisc.AngleLl(rowBegin, colBegin, rowEnd, colEnd, rowBegin2, colBegin2, rowEnd2, colEnd2);
                        defectData.PixelValue = (double)new HTuple(ang).TupleDeg();
                        defectData.PixelValue = Math.Round(defectData.PixelValue, 2);
                        // Angles get no K/B calibration: RealValue equals the pixel value, so the
                        // limits are in degrees.
                        defectData.RealValue = defectData.PixelValue;
                        defectData.Found = defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp;
                        defectData.meaData.PixelValue = defectData.PixelValue;
                        defectData.meaData.RealValue = defectData.RealValue;
                        result = true;
                    }
                }
            }
            #endregion
            #region 圆心距离
            else if (defect.MeaType == MeaShapeType.圆心距离)
            {
                // SingleRegion means one ROI that holds both circles; otherwise two ROIs must be
                // present. Any other count skips the branch.
                int needMeaObjectCnt = defect.SingleRegion ? 1 : 2;
                if (count == needMeaObjectCnt)
                {
                    // The smallest circle around the region, or around both regions together, gives
                    // the rough centre and radius that the rays are cast from.
                    regIncline.Union1().SmallestCircle(out double row, out double column, out double radius);
                    HTuple firstEdgeRows = new HTuple();
                    HTuple firstEdgeCols = new HTuple();
                    HTuple secondEdgeRows = new HTuple();
                    HTuple secondEdgeCols = new HTuple();
                    int i = 0; int j = 0;
                    // Each circle has its own polarity, selection and threshold. 黑到白 maps to
                    // positive and any other value to negative.
                    var pola1 = defect.CircleDisPola1 == EdgePolarity.黑到白 ? "positive" : "negative";
                    var seleType1 = defect.CircleDisSeleType1 == SelectType.第一个 ? "first" : "last";
                    var pola2 = defect.CircleDisPola2 == EdgePolarity.黑到白 ? "positive" : "negative";
                    var seleType2 = defect.CircleDisSeleType2 == SelectType.第一个 ? "first" : "last";
                    HTuple edgeRows = new HTuple();
                    HTuple edgeCols = new HTuple();
                    HTuple edgeAmplitudes = new HTuple();
                    HTuple edgeDistances = new HTuple();
                    // One measure object is reused for all rays. It is disposed before each new
                    // rectangle and again after the loop.
                    HMeasure hv_MeasureHandle_Length = new HMeasure();
                    // Rays are cast every CircleDisRoiWidth degrees from 0 to 360 inclusive; a
                    // step of 10 gives 37 rays, with 0 and 360 both counted. The same value also
                    // serves as the half-width of each rectangle.
                    for (int ang = 0; ang <= 360; ang += defect.CircleDisRoiWidth)
                    {
                        // Each rectangle is centred halfway out along its ray, at radius / 2 from
                        // the centre, and reaches radius / 2 either way, so it covers the centre
                        // to the rim. At 90 degrees with radius 60, its centre lies 30 rows above
                        // the circle centre; the sine is subtracted because rows grow downwards.
                        double rowGo = (double)((HTuple)row - (HTuple)(radius / 2) * new HTuple(ang).TupleRad().TupleSin());
                        double colGo = (double)((HTuple)column + (HTuple)(radius / 2) * new HTuple(ang).TupleRad().TupleCos());

                        hv_MeasureHandle_Length.Dispose();
                        // The profile angle equals the ray angle, so every profile runs outward
                        // from the centre.
                        hv_MeasureHandle_Length.GenMeasureRectangle2(rowGo, colGo, new HTuple(ang).TupleRad().D, radius / 2, defect.CircleDisRoiWidth, w, h, "nearest_neighbor");
                        edgeRows.Dispose(); edgeCols.Dispose(); edgeAmplitudes.Dispose(); edgeDistances.Dispose();
                        // The same ray is measured twice, once with the first circle's settings
                        // and once with the second's, filling two separate point sets.
                        hv_MeasureHandle_Length.MeasurePos(image, 1, defect.CircleDisThre1, pola1, seleType1, out edgeRows, out edgeCols, out edgeAmplitudes, out edgeDistances);
                        if (edgeRows.TupleLength() > 0)
                        {
                            firstEdgeRows[i] = edgeRows[0];
                            firstEdgeCols[i] = edgeCols[0];
                            i++;
                        }

                        edgeRows.Dispose(); edgeCols.Dispose(); edgeAmplitudes.Dispose(); edgeDistances.Dispose();
                        hv_MeasureHandle_Length.MeasurePos(image, 1, defect.CircleDisThre2, pola2, seleType2, out edgeRows, out edgeCols, out edgeAmplitudes, out edgeDistances);
                        if (edgeRows.TupleLength() > 0)
                        {
                            secondEdgeRows[j] = edgeRows[0];
                            secondEdgeCols[j] = edgeCols[0];
                            j++;
                        }
                        hv_MeasureHandle_Length.Dispose();
                    }
                    edgeRows.Dispose(); edgeCols.Dispose(); edgeAmplitudes.Dispose(); edgeDistances.Dispose();
                    hv_MeasureHandle_Length.Dispose();
                    // At least 10 points per circle are needed before fitting. i and j count only
                    // rays that found an edge, so they never exceed the ray count.
                    if (i >= 10 && j >= 10)
                    {
                        HXLDCont xld1 = new HXLDCont(); HXLDCont xld2 = new HXLDCont();
                        xld1.GenContourPolygonXld(firstEdgeRows, firstEdgeCols); xld2.GenContourPolygonXld(secondEdgeRows, secondEdgeCols);
                        // Circles are fitted geometrically to all points with 3 iterations and
                        // clipping factor 2; only the centres are kept.
                        xld1.FitCircleContourXld("geometric", -1, 0, 0, 3, 2, out double r1, out double c1, out double _, out double _, out double _, out string _);
                        xld2.FitCircleContourXld("geometric", -1, 0, 0, 3, 2, out double r2, out double c2, out double _, out double _, out double _, out string _);
                        // The value is the distance between the two fitted centres, rounded to 2
                        // decimals and then scaled by SizeKValue and SizeBValue.
                        double dis = System.Math.Round(HMisc.DistancePp(r1, c1, r2, c2), 2);
                        double dis2 = System.Math.Round(dis * defect.SizeKValue + defect.SizeBValue, 2);
                        // Found is cleared only when the value lies within both limits; otherwise
                        // it keeps its starting true.
                        if (dis2 <= defect.RealSizeUp && dis2 >= defect.RealSizeDown) { defectData.Found = false; }
                        // A new MeaData replaces the one from the start, with its label at the
                        // midpoint of the two centres.
                        defectData.meaData = new MeaData { Row = (r1 + r2) / 2, Col = (c1 + c2) / 2, Color = defect.ShowColor, PixelValue = dis, RealValue = dis2 };
                        // Both edge contours are stored for display whatever showTest says.
                        defectData.meaData.hObjects.Add((HObject)xld1);
                        defectData.meaData.hObjects.Add((HObject)xld2);
                        result = true;
                    }
                    else
                    {
                        // With too few points, the label sits at the rough centre and the values
                        // are zero. The moved ROI is kept for display, Found is true and an error
                        // is logged, while result stays false.
                        defectData.meaData = new MeaData { Row = row, Col = column, Color = defect.ShowColor, PixelValue = 0, RealValue = 0 };
                        defectData.meaData.hObjects.Add((HObject)regIncline.Clone());
                        defectData.Found = true;
                        AppLog.Error("未查找到足够数量的有效边界点");
                    }
                }
            }
            #endregion
            // result is true only where a value was measured. The vertical-edge and line-angle
            // branches return false directly when they collect too few edge points.
            regIncline.Dispose();
        }
        catch (Exception ex)
        {
            // Any exception is logged and swallowed. result keeps whatever value it had reached,
            // and so does Found.
            AppLog.Error("FindGrayDefect Error:" + ex.ToString());
        }

        // ProcTime is recorded on every path that reaches here, including after a caught
        // exception; the early returns record it themselves.
        defectData.ProcTime = time.GetTime();
        return result;
    }
    #endregion
}
