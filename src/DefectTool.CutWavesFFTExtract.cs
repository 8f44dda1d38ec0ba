/*
 * Three HALCON-based inspections. Each one returns true only when its processing finished without
 * an exception, and fills an out DefectData with a Found flag and ProcTime, timed from entry by a
 * TimeCount. Flaw and pre-flaw entries are added only while AppCfg.Cfg.showTest is set.
 * FindCutWavesDefect samples one edge point per position along one side of a region and flags the
 * region when those points' distances to a reference side line spread too far. FindFFTDefect moves
 * a region by a given matrix, crops each connected part, flattens bright pixels and flags large
 * dark blobs found by a local variance threshold. FindExtractDefect finds a chip by MLP
 * classification or a chain of channel thresholds, fits a rectangle to it and compares its center
 * and tilt with a base region, converting pixels through a linear scale.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;

namespace NormeDor.Chip
{
    public partial class DefectTool
    {
        /// <summary>
        /// Returns true when no exception occurs, even if no edge point was found. defectData.Found
        /// is set only when the max-minus-min distance of the edge points to the reference line
        /// exceeds defect.minDistance.
        /// </summary>
        public bool FindCutWavesDefect(CutWavesInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            bool result = false;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();

            try
            {
                #region 获取边缘工艺字符串
                // Any edgePolarity other than 黑到白 becomes "negative", and any selectType other
                // than 第一个 becomes "last". With "first" or "last", each MeasurePos call yields at
                // most one edge point.
                string delpolarity = defect.edgePolarity == EdgePolarity.黑到白 ? "positive" : "negative";
                string selectType = defect.selectType == SelectType.第一个 ? "first" : "last";
                #endregion

                // The bounding box serves twice: it sets the measuring span and it supplies the
                // reference line at one of its sides.
                regionTrans.SmallestRectangle1(out int regRow1, out int regCol1, out int regRow2, out int regCol2);

                image.GetImageSize(out int width, out int height);

                //边缘点坐标
                HTuple edgeRows = new HTuple(), edgeCols = new HTuple();
                edgeRows.Dispose(); edgeCols.Dispose();
                double lineRow1;
                double lineCol1;
                double lineRow2;
                double lineCol2;
                // Horizontal case: the reference line is the top row (isUp) or the bottom row of
                // the box, spanning regCol1 to regCol2. Measuring rectangles are placed across it,
                // one per sampled column.
                if (defect.isHorizontal)
                {
                    if (defect.isUp)
                    {
                        lineRow1 = regRow1;
                        lineCol1 = regCol1;
                        lineRow2 = regRow1;
                        lineCol2 = regCol2;
                    }
                    else
                    {
                        lineRow1 = regRow2;
                        lineCol1 = regCol1;
                        lineRow2 = regRow2;
                        lineCol2 = regCol2;
                    }
                    // Samples columns from regCol1+upEroValue up to, but not including,
                    // regCol2-downEroValue. Example: cols 100..200, erosions 10 and 10, interval
                    // 20 gives 110, 130, 150, 170. interval must be positive for the loop to end.
                    for (int col = regCol1 + defect.upEroValue; col < regCol2 - defect.downEroValue; col += defect.interval)
                    {
                        HMeasure measureMethod = new HMeasure();
                        // The rectangle is centered on the box's middle row (integer division) at
                        // this column. Rotating it by -90° runs its profile along the rows. Its
                        // half-length is half the box height, so the profile crosses the whole
                        // region, and its half-width is edgeWidth/2.
                        measureMethod.GenMeasureRectangle2((regRow1 + regRow2) / 2, col, new HTuple(-90).TupleRad()[0].D, (regRow2 - regRow1) / 2.0, defect.edgeWidth / 2.0, width, height, "nearest_neighbor");

                        HTuple tempRows, tempCols, tempPoint, ampPoint;

                        // Lowers the amplitude threshold from edgeThreUp in steps of edgeThreDec
                        // while it stays above edgeThreDown, and keeps the first edge found.
                        // Example: 30, 5, 10 tries 30, 20, 10. If none of these finds an edge,
                        // this column adds no point.
                        for (double i = defect.edgeThreUp; i > defect.edgeThreDown; i -= defect.edgeThreDec)
                        {
                            measureMethod.MeasurePos(image, 1, i, delpolarity, selectType, out tempRows, out tempCols, out tempPoint, out ampPoint);
                            if (tempRows.TupleLength() > 0)
                            {
                                edgeRows = edgeRows.TupleConcat(tempRows);
                                edgeCols = edgeCols.TupleConcat(tempCols);
                                break;
                            }
                        }
                        // A new measure handle is created for each sampled position, so each one
                        // is released inside the loop.
                        measureMethod.Dispose();
                    }//横向边结束
                }
                else
                {
                    // Vertical case: the reference line is the left column (isLeft) or the right
                    // column of the box, spanning regRow1 to regRow2.
                    if (defect.isLeft)
                    {
                        lineRow1 = regRow1;
                        lineCol1 = regCol1;
                        lineRow2 = regRow2;
                        lineCol2 = regCol1;
                    }
                    else
                    {
                        lineRow1 = regRow1;
                        lineCol1 = regCol2;
                        lineRow2 = regRow2;
                        lineCol2 = regCol2;
                    }

                    // Steps rows with the same erosion and interval rules as the column loop
                    // above.
                    for (int row = regRow1 + defect.upEroValue; row < regRow2 - defect.downEroValue; row += defect.interval)
                    {
                        HMeasure measureMethod = new HMeasure();
                        // Angle 0 runs the profile along the columns through the box's middle
                        // column. Its half-length (regCol2-regCol1)/2 uses integer division here.
                        measureMethod.GenMeasureRectangle2(row, (regCol1 + regCol2) / 2, 0, (regCol2 - regCol1) / 2, defect.edgeWidth / 2.0, width, height, "nearest_neighbor");

                        HTuple tempRows, tempCols, tempPoint, ampPoint;
                        for (double i = defect.edgeThreUp; i > defect.edgeThreDown; i -= defect.edgeThreDec)
                        {
                            measureMethod.MeasurePos(image, 1, i, delpolarity, selectType, out tempRows, out tempCols, out tempPoint, out ampPoint);
                            if (tempRows.TupleLength() > 0)
                            {
                                edgeRows = edgeRows.TupleConcat(tempRows);
                                edgeCols = edgeCols.TupleConcat(tempCols);
                                break;
                            }
                        }
                        measureMethod.Dispose();
                    }//竖向边结束
                }


                //点的数量为0时结束
                int length = edgeRows.TupleLength();
                // With zero points, nothing is measured: Found stays false and the method still
                // returns true.
                if (length > 0)
                {
                    //存储结果
                    double maxDistance = 0;
                    //边缘点与基准线的最小距离
                    double minDistance = 9.9999999E+07;
                    //存储最大距离坐标
                    HRegion regMaxDis = new HRegion(), regMinDis = new HRegion();
                    regMaxDis.GenEmptyRegion();
                    regMinDis.GenEmptyRegion();
                    //存储两个边缘坐标，以便在图上显示
                    double maxDisRow = 0, maxDisCol = 0;
                    double minDisRow = 0, minDisCol = 0;

                    //遍历求解
                    for (int i = 0; i < length; i++)
                    {
                        // DistancePl gives the perpendicular distance to the infinite line through
                        // the two endpoints. The points at the largest and smallest distance are
                        // kept for display.
                        double dis = HMisc.DistancePl(edgeRows[i].D, edgeCols[i].D, lineRow1, lineCol1, lineRow2, lineCol2);
                        if (dis > maxDistance)
                        {
                            maxDistance = dis;
                            maxDisRow = edgeRows[i].D;
                            maxDisCol = edgeCols[i].D;
                        }
                        if (dis < minDistance)
                        {
                            minDistance = dis;
                            minDisRow = edgeRows[i].D;
                            minDisCol = edgeCols[i].D;
                        }
                    }
                    // diff is rounded to one decimal only for the message. The test below uses the
                    // unrounded difference. Example: max 12.34 and min 3.21 give diff 9.1, which
                    // is a defect when minDistance is 9.
                    var diff = Math.Round((maxDistance - minDistance), 1);
                    if (maxDistance - minDistance > defect.minDistance)//高低差错误
                    {
                        // Display work is done only in test mode. Found is still set below
                        // whatever this flag is.
                        if (AppCfg.Cfg.showTest)
                        {
                            // Each extreme point gets a segment perpendicular to the reference
                            // line: vertical up or down to its row for horizontal edges,
                            // horizontal to its column for vertical edges.
                            if (defect.isHorizontal)
                            {
                                if (defect.isUp)
                                {
                                    var maxRow = lineRow1;
                                    regMinDis.GenRegionLine(minDisRow, minDisCol, maxRow, minDisCol);
                                    regMaxDis.GenRegionLine(maxDisRow, maxDisCol, maxRow, maxDisCol);
                                }
                                else
                                {
                                    var maxRow = lineRow2;
                                    regMinDis.GenRegionLine(minDisRow, minDisCol, maxRow, minDisCol);
                                    regMaxDis.GenRegionLine(maxDisRow, maxDisCol, maxRow, maxDisCol);
                                }
                            }
                            else
                            {
                                if (defect.isLeft)
                                {
                                    var maxCol = lineCol1;
                                    regMinDis.GenRegionLine(minDisRow, minDisCol, minDisRow, maxCol);
                                    regMaxDis.GenRegionLine(maxDisRow, maxDisCol, maxDisRow, maxCol);
                                }
                                else
                                {
                                    var maxCol = lineCol2;
                                    regMinDis.GenRegionLine(minDisRow, minDisCol, minDisRow, maxCol);
                                    regMaxDis.GenRegionLine(maxDisRow, maxDisCol, maxDisRow, maxCol);
                                }
                            }

                            // The flaw carries only the text and the channel. No region features
                            // are computed for it.
                            FlawInfo flaw = new FlawInfo();
                            flaw.desc = $"高低差错误，max:{maxDistance},min:{minDistance},distance:{diff}";
                            flaw.imgChannel=defect.imgchannel;
                            defectData.flawInfos.Add(flaw);
                        }
                        defectData.Found = true;
                    }
                    regMinDis.Dispose(); regMinDis = null;
                    regMaxDis.Dispose(); regMaxDis = null;
                }

                result = true;
            }
            catch (Exception ex)
            {
                // On failure, result stays false, but defectData is still returned with ProcTime
                // set.
                AppLog.Error("FindCutWavesDefect Error:" + ex.ToString());
            }

            defectData.ProcTime = timeCount.GetTime();
            return result;
        }


        /// <summary>
        /// Returns true when every component was processed without exception. Found is set if any
        /// component holds at least one dark blob whose area reaches defect.area.
        /// </summary>
        public bool FindFFTDefect(FFTDetectInfo defect, HRegion regionTrans, HImage image, HHomMat2D transData, out DefectData defectData)
        {

            bool result = false;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();

            try
            {

                // transData moves the region into image coordinates. Each connected part is then
                // inspected on its own crop.
                HRegion regionOut = regionTrans.AffineTransRegion(transData, "nearest_neighbor");
                var regionResult = regionOut.Connection();
                int count = regionResult.CountObj();
                // HALCON object indices are 1-based, so the loop runs 1..count.
                for (int i = 1; i <= count; i++)
                {
                    var regObj = regionResult.SelectObj(i);
                    regObj.SmallestRectangle1(out int row1, out int col1, out int row2, out int col2);
                    // The crop starts at (0,0), so every region found in it is relative to (row1,
                    // col1) until it is shifted back below.
                    var imgObj = image.CropRectangle1(row1, col1, row2, col2);
                    imgObj.GetImageSize(out int width, out int height);

                    var imgIn = imgObj.MeanImage(2, 2);

                    var domin = imgIn.GetDomain();

                    // The mean and deviation are taken over the whole crop. Pixels from mean+dev
                    // to 255 are painted with the mean, so bright spots do not count in the dark
                    // search that follows. Example: mean 120 and dev 15 turn pixels 135..255 into
                    // 120.
                    var meanValue = imgIn.Intensity(domin, out double devValue);
                    var meanRegion = imgIn.Threshold(meanValue + devValue, 255);
                    var meanVarImg = imgIn.PaintRegion(meanRegion, meanValue, "fill");

                    var meanImageIn = meanVarImg.MeanImage(3, 3);

                    // The mask is half the crop size, for example 100x50 for a 200x100 crop.
                    // "dark" keeps pixels below the local mean by more than the larger of 0.1
                    // times the local deviation and defect.threshold.
                    var regResult = meanImageIn.VarThreshold(width / 2, height / 2, 0.1, defect.threshold, "dark");
                    // An opening with radius erovalue+0.5 (2.5 for erovalue 2) removes thin bits.
                    // It is skipped when erovalue is 0 or less.
                    if (defect.erovalue > 0)
                    {
                        var regOpen = regResult.OpeningCircle(defect.erovalue + 0.5);
                        regResult.Dispose();
                        regResult = regOpen;
                    }


                    var connext = regResult.Connection();
                    // Components are kept from area defect.area up to 9,999,999.
                    var selected = connext.SelectShape("area", "and", defect.area, 9.999999E+06);
                    if (selected.CountObj() > 0)
                    {
                        if (AppCfg.Cfg.showTest)
                        {
                            for (int j = 1; j <= selected.CountObj(); j++)
                            {
                                FlawInfo flaw = new FlawInfo();
                                flaw.desc = "色差缺陷";
                                var select = selected.SelectObj(j);
                                HHomMat2D transdata = new HHomMat2D();
                                // The zero-angle rigid transform is a pure translation by (row1,
                                // col1). It returns each blob from crop coordinates to the frame
                                // of regionOut before its features are computed.
                                transdata.VectorAngleToRigid(0, 0, 0, row1, col1, 0);

                                var regionUnion = select.AffineTransRegion(transdata, "nearest_neighbor");

                                flaw.CalFeatures(regionUnion);
                                flaw.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flaw);
                                regionUnion.Dispose();
                                select.Dispose();
                            }
                        }
                        // Found is set once a component has a passing blob, whether or not flaws
                        // were recorded.
                        defectData.Found = true;
                    }

                    // Every object created for this component is released before the next
                    // iteration.
                    imgObj.Dispose();
                    imgObj = null;
                    imgIn.Dispose();
                    imgIn = null;
                    domin.Dispose();
                    domin = null;
                    meanRegion.Dispose();
                    meanRegion = null;
                    meanVarImg.Dispose();
                    meanVarImg = null;
                    meanImageIn.Dispose();
                    meanImageIn = null;
                    connext.Dispose();
                    connext = null;
                    selected.Dispose();
                    selected = null;
                    regResult.Dispose();
                    regObj.Dispose();

                }

                regionOut.Dispose();
                regionOut = null;
                regionResult.Dispose();
                regionResult = null;

                result = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("FindFFTDefect Error:" + ex.ToString());
            }

            defectData.ProcTime = timeCount.GetTime();
            return result;
        }

        /// <summary>
        /// Returns true when no exception occurs. Found is set for an offset beyond a limit, for no
        /// candidate chip, or, through the catch block, for any exception. locationResult receives
        /// pixel and scaled offsets, the angle and the size.
        /// </summary>
        public bool FindExtractDefect(ExtractChipLocInfo defect, HClassMlp classMlp, HRegion regionInpsect, HImage imageColor, HImage image, List<HImage> imgSpaces, TransInfo transData, out DefectData defectData)
        {

            bool result = false;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();

            try
            {
                HHomMat2D transMat = new HHomMat2D();
                // The rigid transform maps the model pose to the matched pose, so the inspection
                // region follows the matched chip.
                transMat.VectorAngleToRigid(transData.ModelRow, transData.ModelCol, transData.ModelAngle, transData.MatchRow, transData.MatchCol, transData.MatchAngle);
                HRegion affineResult = regionInpsect.AffineTransRegion(transMat, "nearest_neighbor");

                // The chip search uses the region grown by a 20x20 rectangle. The base region is
                // searched only inside the exact moved region.
                HRegion dilation = affineResult.DilationRectangle1(20, 20);
                var affineImg = image.ReduceDomain(dilation);

                HRegion baseRegion;
                HImage baseImg = new HImage();
                // ImageSpace.原始 uses the plain image. Any other value indexes imgSpaces one below
                // its integer value, so value 1 reads imgSpaces[0].
                if (defect.baseSpace == ImageSpace.原始)
                {
                    baseImg = image.ReduceDomain(affineResult);
                }
                else
                {
                    baseImg = imgSpaces[(int)defect.baseSpace - 1].ReduceDomain(affineResult);
                }
                // The base is the largest connected part of the gray-band mask after closing. Its
                // rectangle center is the reference for the offsets below.
                var tempThres = baseImg.Threshold(defect.baseGrayDown, defect.baseGrayUp);
                var tempClosing = tempThres.ClosingCircle(defect.baseCloseValue);
                var tempConnc = tempClosing.Connection();
                baseRegion = tempConnc.SelectShapeStd("max_area", 70);
                tempThres.Dispose(); tempClosing.Dispose(); tempConnc.Dispose(); baseImg.Dispose();

                HRegion calssRegion = new HRegion();
                // inspectType 0 keeps pixels in the gray band of the grown region, then classifies
                // the color image there with the MLP (rejection threshold 0.5). The classifier
                // returns one region per class, and classifyID picks one by its 1-based index.
                if (defect.inspectType == 0)//灰度阈值
                {
                    var affineThres = affineImg.Threshold(defect.grayDown, defect.grayUp);
                    var affineReduce = imageColor.ReduceDomain(affineThres);

                    var classRegion = affineReduce.ClassifyImageClassMlp(classMlp, 0.5);
                    calssRegion = classRegion.SelectObj(defect.classifyID);
                    classRegion.Dispose(); affineReduce.Dispose(); affineThres.Dispose();
                }
                else if (defect.inspectType == 1)//hsv阈值
                {
                    // inspectType 1 chains thresholds, each result becoming the domain of the next
                    // channel: imgSpaces 0, 1, 2, 3, 6, 5, 4, with bounds named gray, red, green,
                    // blue, value, saturation, hue. imgSpaces therefore needs at least seven
                    // images.
                    var valuImg = imgSpaces[0].ReduceDomain(dilation);

                    var valueThres = valuImg.Threshold(defect.grayDown, defect.grayUp);
                    var valueThresOpen = valueThres.OpeningCircle(3.5);
                    var valueThresClose = valueThresOpen.ClosingCircle(3.5);
                    valueThres.Dispose();
                    // Opening and closing with radius 3.5 and then FillUp keep the gray mask
                    // solid, so dark holes inside the chip still reach the color stages.
                    valueThres = valueThresClose.FillUp();
                    valueThresOpen.Dispose();

                    var redImg = imgSpaces[1].ReduceDomain(valueThres);
                    var redThres = redImg.Threshold(defect.redDown, defect.redUp);

                    var greenImg = imgSpaces[2].ReduceDomain(redThres);
                    var greenThres = greenImg.Threshold(defect.greenDown, defect.greenUp);

                    var blueImg = imgSpaces[3].ReduceDomain(greenThres);
                    var blueThres = blueImg.Threshold(defect.blueDown, defect.blueUp);

                    var valueImg = imgSpaces[6].ReduceDomain(blueThres);
                    var valueThres1 = valueImg.Threshold(defect.valueDown, defect.valueUp);
                    var valueOpen = valueThres1.OpeningCircle(3.5);
                    var valueFillUp = valueOpen.FillUp();

                    valueOpen.Dispose(); valueOpen = valueFillUp;
                    var saturImg = imgSpaces[5].ReduceDomain(valueOpen);
                    var saturThres = new HRegion();
                    var saturDown = defect.saturaDown;
                    var saturUp = defect.saturaUp;
                    // A lower bound above the upper bound means a wrapped band: [down,255] united
                    // with [0,up]. Example: down 240, up 20 accepts 240..255 and 0..20.
                    if (saturDown > saturUp)
                    {
                        var reg1 = saturImg.Threshold(saturDown, 255);
                        var reg2 = saturImg.Threshold(0, saturUp);
                        saturThres.Dispose();
                        saturThres = reg1.Union2(reg2);
                        reg1.Dispose();
                        reg2.Dispose();
                    }
                    else
                    {
                        saturThres = saturImg.Threshold(defect.saturaDown, defect.saturaUp);
                    }

                    var hueImg = imgSpaces[4].ReduceDomain(saturThres);

                    var hueDown = defect.hueDown;
                    var hueUp = defect.hueUp;
                    // Hue uses the same wrap rule, which lets a band cross the circular end of the
                    // hue scale.
                    if (hueDown > hueUp)
                    {
                        var reg1 = hueImg.Threshold(hueDown, 255);
                        var reg2 = hueImg.Threshold(0, hueUp);

                        calssRegion.Dispose();
                        calssRegion = reg1.Union2(reg2);
                        reg1.Dispose();
                        reg2.Dispose();
                    }
                    else
                    {
                        calssRegion = hueImg.Threshold(hueDown, hueUp);
                    }

                    valueThres.Dispose();
                    valueThresOpen.Dispose();
                    valueThresClose.Dispose();
                    redImg.Dispose(); redThres.Dispose(); greenImg.Dispose();
                    greenThres.Dispose(); blueImg.Dispose(); blueThres.Dispose();
                    valueOpen.Dispose(); valueThres1.Dispose(); saturImg.Dispose();
                    saturThres.Dispose(); hueImg.Dispose();
                    valuImg.Dispose(); valueImg.Dispose();
                }
                // The candidate mask is opened, split again, closed (radius 3.5) and split into
                // components, so each component can be size-checked on its own.
                var calssConnect = calssRegion.Connection();
                var calssOpen = calssConnect.OpeningCircle(3.5);
                calssConnect.Dispose();
                calssConnect = calssOpen.Connection();
                var calssClose = calssConnect.ClosingCircle(3.5);
                var calssOpenRect = calssClose.OpeningRectangle1(1, 1);
                var calssRegOut = calssOpenRect.Connection();

                // In test mode, the largest color component is reported as a pre-flaw, whether or
                // not it passes the size filter.
                if (AppCfg.Cfg.showTest)
                {
                    PreFlawInfo pflaw = new PreFlawInfo();
                    pflaw.desc = "颜色分类";
                    var reg = calssRegOut.SelectShapeStd("max_area", 70);
                    pflaw.CalFeatures(reg);
                    defectData.preFlawInfos.Add(pflaw);
                }

                // rect2_len1 and rect2_len2 are half-lengths, so the configured full lengths are
                // halved. Example: rect1Down 100 and rect1Up 140 accept len1 from 50 to 70.
                var calssRegFil = calssRegOut.SelectShape(new HTuple("rect2_len1").TupleConcat("rect2_len2"), "and", new HTuple(defect.rect1Down / 2.0).TupleConcat(defect.rect2Down / 2.0), new HTuple(defect.rect1Up / 2.0).TupleConcat(defect.rect2Up / 2.0));
                // When no component fits the size window, the chip counts as not found (see the
                // else branch).
                if (calssRegFil.CountObj() > 0)
                {
                    var calssOut = calssRegFil.Union1();
                    HRegion regUnionChip = new HRegion();
                    double rectRow, rectCol, rectAngle, length1, length2;
                    // sideSeg keeps only the left and right quarter strips of the union's bounding
                    // box and fits the smallest rectangle to what lies there. Example: cols
                    // 100..300 give strips 100..150 and 250..300.
                    if (defect.sideSeg)
                    {
                        calssOut.SmallestRectangle1(out int inputRow1, out int inputCol1, out int inputRow2, out int inputCol2);
                        //错落料芯片寻找焊盘位置
                        HRegion rectRegion = new HRegion();
                        rectRegion.GenRectangle1(inputRow1, inputCol1, inputRow2, inputCol1 + (inputCol2 - inputCol1) / 4);
                        var tempRegion = rectRegion.Intersection(calssOut);

                        HRegion rectRegionDown = new HRegion();
                        rectRegionDown.GenRectangle1(inputRow1, inputCol2 - (inputCol2 - inputCol1) / 4, inputRow2, inputCol2);
                        var tempRegionDown = rectRegionDown.Intersection(calssOut);

                        regUnionChip.Dispose();
                        regUnionChip = tempRegion.Union2(tempRegionDown);

                        rectRegion.Dispose();
                        tempRegion.Dispose();
                        rectRegionDown.Dispose();
                        tempRegionDown.Dispose();
                        regUnionChip.SmallestRectangle2(out rectRow, out rectCol, out rectAngle, out length1, out length2);
                    }
                    else
                    {
                        // 获取最大外接矩形
                        regUnionChip.Dispose();
                        // Otherwise the largest filled component is fitted with a Tukey robust
                        // rectangle on its border contour.
                        regUnionChip = calssOut.Clone();

                        HRegion regConnect = regUnionChip.Connection();
                        HRegion regFillUp = regConnect.FillUp();
                        HRegion regMaxUnion = regFillUp.SelectShapeStd("max_area", 70);
                        regConnect.Dispose(); regFillUp.Dispose();

                        HXLDCont contour = regMaxUnion.GenContourRegionXld("border");
                        string metd;
                        contour.FitRectangle2ContourXld("tukey", -1, 0, 0, 3, 2, out rectRow, out rectCol, out rectAngle, out length1, out length2, out metd);
                        // The fitted angle in degrees is folded into [-45, 45], so a fit along
                        // either side gives the same tilt. Example: 88.3 becomes -1.7.
                        double angle = Math.Round(new HTuple(rectAngle).TupleDeg()[0].D, 1);
                        if (angle > 45)
                        {
                            angle = angle - 90;
                            angle = Math.Round(angle, 1);
                        }
                        if (angle < -45)
                        {
                            angle = angle + 90;
                            angle = Math.Round(angle, 1);
                        }
                        var diffAngle = Math.Round(Math.Abs(angle), 2);

                        // For a tilt above 20°, the fit is redone on the union clipped by its
                        // rectangle hull with length2 shrunk by 3 px. A shrunk length of 0 or less
                        // is set to 1; for example, 2.5 gives -0.5, which becomes 1.
                        if (diffAngle > 20)
                        {
                            var calssIn = regUnionChip.ShapeTrans("rectangle2");
                            calssIn.SmallestRectangle2(out double calssRow, out double calssCol,
                               out double calssPhi, out double calssLen1, out double calssLen2);

                            HRegion reggene = new HRegion();
                            reggene.GenEmptyRegion();
                            var calssLen2New = calssLen2 - 3;
                            if (calssLen2New <= 0)
                                calssLen2New = 1;
                            reggene.GenRectangle2(calssRow, calssCol, calssPhi, calssLen1, calssLen2New);

                            var regionIntersect = reggene.Intersection(regUnionChip);

                            var feetIn2 = regionIntersect.GenContourRegionXld("border");
                            feetIn2.FitRectangle2ContourXld("tukey", -1, 0, 0, 3, 2, out rectRow, out rectCol, out rectAngle, out length1, out length2, out metd);

                            calssIn.Dispose();
                            reggene.Dispose();
                            regionIntersect.Dispose();
                            feetIn2.Dispose();
                        }
                        regMaxUnion.Dispose();
                        contour.Dispose();


                        // In test mode, the rectangle from the last fit is reported as a pre-flaw.
                        if (AppCfg.Cfg.showTest)
                        {
                            HRegion output = new HRegion();
                            output.GenRectangle2(rectRow, rectCol, rectAngle, length1, length2);

                            PreFlawInfo flawinfo = new PreFlawInfo();
                            flawinfo.desc = "拟合矩形";
                            flawinfo.CalFeatures(output);
                            defectData.preFlawInfos.Add(flawinfo);
                        }
                    }

                    // Offsets are absolute differences between the chip center and the base
                    // rectangle center, in pixels rounded to 0.1. The angle tested is the chip's
                    // own folded tilt, not its difference from the base angle.
                    baseRegion.SmallestRectangle2(out double rectBaseRow, out double rectBaseCol, out double rectBaseAngle, out double length1Base, out double length2Base);

                    var rowOff = Math.Round(Math.Abs(rectRow - rectBaseRow), 1);
                    var colOff = Math.Round(Math.Abs(rectCol - rectBaseCol), 1);
                    var angleNew = Math.Round(new HTuple(rectAngle).TupleDeg()[0].D, 1);
                    if (angleNew > 45)
                    {
                        angleNew = angleNew - 90;
                        angleNew = Math.Round(angleNew, 1);
                    }
                    if (angleNew < -45)
                    {
                        angleNew = angleNew + 90;
                        angleNew = Math.Round(angleNew, 1);
                    }
                    var diffAngleNew = Math.Round(Math.Abs(angleNew), 2);

                    defectData.locationResult.RowOff = rowOff;
                    defectData.locationResult.ColumnOff = colOff;
                    defectData.locationResult.Angle = angleNew;
                    // length1 and length2 are half-lengths, so they are doubled to give full size.
                    defectData.locationResult.Length = Math.Round(length1 * 2, 2);
                    defectData.locationResult.Width = Math.Round(length2 * 2, 2);
                    //转换像素当量/m
                    var rowOffReal = Math.Round(rowOff * defect.keyValue + defect.bValue, 2);
                    var colOffReal = Math.Round(colOff * defect.keyValue + defect.bValue, 2);
                    defectData.locationResult.RowOffReal = rowOffReal;
                    defectData.locationResult.ColumnOffReal = colOffReal;
                    defectData.locationResult.LengthReal = Math.Round(2 * length1 * defect.keyValue + defect.bValue, 2);
                    defectData.locationResult.WidthReal = Math.Round(2 * length2 * defect.keyValue + defect.bValue, 2);
                    // Exceeding any one of the row, column or angle limits marks an offset.
                    if (rowOffReal > defect.rowOffset || colOffReal > defect.colOffset || diffAngleNew > defect.angleOffset)
                    {
                        if (AppCfg.Cfg.showTest)
                        {
                            //芯片偏移
                            FlawInfo flaw = new FlawInfo();
                            flaw.desc = $"芯片偏移,row:{rowOffReal},column:{colOffReal},angle:{diffAngleNew}";
                            // Two flaws are recorded: the chip region with the offset text, and
                            // the base's rectangle hull without a description.
                            flaw.CalFeatures(regUnionChip);
                            flaw.imgChannel=defect.imgchannel;
                            defectData.flawInfos.Add(flaw);
                            var outreg = baseRegion.ShapeTrans("rectangle2");
                            FlawInfo flaw1 = new FlawInfo();
                            flaw1.CalFeatures(outreg);
                            flaw1.imgChannel=defect.imgchannel;
                            defectData.flawInfos.Add(flaw1);
                            outreg.Dispose();

                        }
                        defectData.Found = true;
                    }
                    regUnionChip.Dispose();
                    calssOut.Dispose();
                }
                else
                {
                    // In test mode, the size reported comes from the largest color component, even
                    // though it failed the size window.
                    defectData.Found = true;
                    defectData.locationResult.NoChip = true;
                    if (AppCfg.Cfg.showTest)
                    {
                        FlawInfo flaw1 = new FlawInfo();
                        flaw1.desc = $"未找到芯片";
                        var outReg = calssRegOut.SelectShapeStd("max_area", 70);
                        outReg.SmallestRectangle2(out double rowTest, out double colTest, out double angleTest, out double length1Test, out double length2Test);
                        defectData.locationResult.Length = Math.Round(length1Test * 2, 2);
                        defectData.locationResult.Width = Math.Round(length2Test * 2, 2);
                        flaw1.CalFeatures(outReg);
                        flaw1.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flaw1);
                        outReg.Dispose();
                    }
                }


                calssRegFil.Dispose();
                calssRegOut.Dispose();
                calssOpen.Dispose();
                calssClose.Dispose();
                calssConnect.Dispose();
                calssRegion.Dispose();
                calssOpenRect.Dispose();
                affineImg.Dispose();
                dilation.Dispose();
                affineResult.Dispose();
                baseRegion.Dispose();

                result = true;
            }
            catch (Exception ex)
            {
                // A chip that could not be located, as one that is missing, sets Found.
                AppLog.Error("FindExtractDefect Error:" + ex.ToString());
                defectData.Found = true;
            }

            // ProcTime is recorded on both the success and the exception path.
            defectData.ProcTime = timeCount.GetTime();
            return result;
        }
    }
}
