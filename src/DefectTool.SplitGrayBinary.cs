/*
 * Inspects regions of a HALCON image for defects. A private check compares the mean gray of a
 * region with that of a reference region. Three public checks work on a transformed region: one
 * looks for breaks or short coverage in each connected part, one measures the mean gray of a
 * gray-value band, and one looks for bright or dark spots found by automatic histogram
 * thresholding. Each public check times itself with a TimeCount, builds a new DefectData, and logs
 * any exception through AppLog without rethrowing it. It then stores the elapsed time in ProcTime.
 * Most flaw details and regions are filled only when AppCfg.Cfg.showTest is set.
 */
using HalconDotNet;
using System;

namespace NormeDor.Chip
{
    public partial class DefectTool
    {
        /// <summary>
        /// Returns false only when the mean gray of roi breaks the rule for spaceLogic.logicType;
        /// any other logic type, or an exception, leaves it true. With transGray 100 and logicvalue
        /// 10, 暗 stays true only for roiGray at most 90, 亮 only for at least 110, and 相等 only for
        /// 90 through 110, both ends included.
        /// </summary>
        private bool IsSpaceDefect(HRegion roi, HRegion roiTrans, SpaceLogic spaceLogic, HImage imgSpace)
        {
            bool result = true;
            try
            {
                double roiDeviation, transDeviation;
                // The result never reads the deviations.
                double roiGray = roi.Intensity(imgSpace, out roiDeviation);
                double transGray = roiTrans.Intensity(imgSpace, out transDeviation);
                switch (spaceLogic.logicType)
                {
                    case LogicType.暗:
                        if (roiGray > transGray - spaceLogic.logicvalue)
                        {
                            result = false;
                        }
                        break;
                    case LogicType.亮:
                        if (roiGray < transGray + spaceLogic.logicvalue) result = false;
                        break;
                    case LogicType.相等:
                        if (roiGray < transGray - spaceLogic.logicvalue || roiGray > transGray + spaceLogic.logicvalue) result = false;
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // The exception is only logged, so the method still returns true.
                AppLog.Error(ex.ToString());
            }

            return result;
        }
        //瑕疵识别
        public bool FindSplitDefect(SplitInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            // Returns true only when the loop stops at a part with no surviving segment and
            // brokenCount does not then exceed defect.splitCount. Found is set in that
            // zero-segment case and whenever brokenCount exceeds the limit.
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            try
            {
                // Each connected part of regionTrans is checked on its own. HALCON object indices
                // start at 1, so the loop runs from 1 to n.
                HRegion rois = regionTrans.Connection();
                int n = rois.CountObj();
                int brokenCount = 0;
                HRegion totalRegion = new HRegion();
                totalRegion.GenEmptyRegion();
                image.GetImageSize(out int width, out int height);
                for (int i = 1; i <= n; i++)
                {
                    HRegion roi = rois.SelectObj(i);
                    // roiLength1 is half the long side of the part's smallest rotated rectangle,
                    // and it serves as the 100% length in the coverage check.
                    roi.SmallestRectangle2(out double _, out double _, out double _, out double roiLength1, out double _);
                    double intensity = roi.Intensity(image, out double _);
                    // The ring is the band up to 10 pixels wide that surrounds the part.
                    HRegion roi2 = roi.DilationCircle(10.0);
                    HRegion ring = roi2.Difference(roi);
                    HImage ho_ReducedImage = image.ReduceDomain(roi2);
                    ring.GetRegionPoints(out HTuple rows, out HTuple columns);
                    int maxRow = rows.TupleMax()[0].I;
                    int maxCol = columns.TupleMax()[0].I;
                    HTuple ringGray = new HTuple();
                    bool ringFlattened = false;
                    int minRow = rows.TupleMin()[0].I;
                    int minCol = columns.TupleMin()[0].I;
                    // GetGrayval and SetGrayval take explicit coordinates, so the ring is
                    // flattened only when all of its points lie inside the image. Otherwise the
                    // ring keeps its own gray values.
                    if (maxRow < height && maxCol < width && minRow >= 0 && minCol >= 0)
                    {
                        ringFlattened = true;
                        // The ring's gray values are saved so they can be written back once
                        // thresholding is done.
                        ringGray = image.GetGrayval(rows, columns);
                        int tupleLength = rows.TupleLength();
                        HTuple hv_Val = HTuple.TupleGenConst(tupleLength, intensity);
                        // Every ring pixel is set to the part's mean gray.
                        ho_ReducedImage.SetGrayval(rows, columns, hv_Val);
                    }
                    HImage ho_ImageRoi = ho_ReducedImage.ReduceDomain(roi);
                    string lightDark = "light";
                    if (defect.contrast == DefectContrast.暗瑕疵)
                    {
                        lightDark = "dark";
                    }
                    // Uses a 25x25 window, a standard-deviation factor of 0.2 and defect.threshold
                    // as the absolute threshold. Only 暗瑕疵 selects dark; every other contrast
                    // selects light.
                    HRegion ho_RegionDynThresh = ho_ImageRoi.VarThreshold(25, 25, 0.2, defect.threshold, lightDark);
                    if (defect.dilaWidth > 0)
                    {
                        // Dilating before Connection can join segments separated by small gaps,
                        // which lowers the segment count.
                        HRegion dilaRegion = ho_RegionDynThresh.DilationCircle(defect.dilaWidth);
                        ho_RegionDynThresh.Dispose();
                        ho_RegionDynThresh = dilaRegion;
                    }
                    HRegion connected = ho_RegionDynThresh.Connection();
                    ho_RegionDynThresh.Dispose();
                    ho_RegionDynThresh = connected;
                    // Segments are kept only if their area, then width and height, reach the
                    // configured minimums; 99999 is the upper bound for each.
                    HRegion byArea = ho_RegionDynThresh.SelectShape("area", "and", defect.area, 99999.0);
                    ho_RegionDynThresh.Dispose();
                    ho_RegionDynThresh = byArea;
                    HRegion byWidth = ho_RegionDynThresh.SelectShape("width", "and", defect.width, 99999.0);
                    ho_RegionDynThresh.Dispose();
                    ho_RegionDynThresh = byWidth;
                    HRegion byHeight = ho_RegionDynThresh.SelectShape("height", "and", defect.height, 99999.0);
                    ho_RegionDynThresh.Dispose();
                    ho_RegionDynThresh = byHeight;
                    int segmentCount = ho_RegionDynThresh.CountObj();
                    // More than one surviving segment means the part is broken inside this ROI,
                    // and it counts once toward brokenCount however many pieces there are.
                    if (segmentCount > 1)
                    {
                        brokenCount++;
                        HRegion total = totalRegion.ConcatObj(ho_RegionDynThresh); totalRegion.Dispose(); totalRegion = total;
                        defectData.funtype = "断开数";
                        if (AppCfg.Cfg.showTest)
                        {
                            for (int j = 1; j <= segmentCount; j++)
                            {
                                HRegion region2 = ho_RegionDynThresh.SelectObj(j);
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "断开数";
                                flawInfo.CalFeatures(region2);
                                flawInfo.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flawInfo);
                                region2.Dispose();
                            }
                        }
                    }
                    else if (segmentCount == 1)
                    {
                        ho_RegionDynThresh.SmallestRectangle2(out double row, out double column, out double phi, out double length, out double length2);
                        // This reduces to length / roiLength1 * 100. For example, a segment with
                        // half-length 40 in a part with roiLength1 50 gives 80%, which counts as
                        // broken when defect.percent is 90.
                        double lengthPercent = length * 2.0 / (roiLength1 * 2.0) * 100.0;
                        if (lengthPercent < defect.percent)
                        {
                            brokenCount++;
                            HRegion total = totalRegion.ConcatObj(ho_RegionDynThresh); totalRegion.Dispose(); totalRegion = total;
                            defectData.area = lengthPercent;
                            defectData.funtype = "百分比";
                            // DefectRegion is replaced with the union of every segment collected
                            // so far, including those from earlier broken parts.
                            defectData.DefectRegion = totalRegion.Union1();
                            FlawInfo flawInfo2 = new FlawInfo();
                            flawInfo2.desc = "百分比";
                            flawInfo2.CalFeatures(ho_RegionDynThresh);
                            flawInfo2.imgChannel = defect.imgchannel;
                            // The percentage is truncated, so 79.9 is stored as 79.
                            flawInfo2.area_rate = (int)lengthPercent;
                            defectData.flawInfos.Add(flawInfo2);
                        }
                    }
                    else
                    {
                        // A part where no segment survives the filters ends the scan. The
                        // split-count check after the loop still runs and can turn the result back
                        // to false.
                        result = true;
                        if (AppCfg.Cfg.showTest) defectData.TransRegion = regionTrans.Clone();
                        defectData.Found = true;
                        defectData.funtype = "灰度差";
                        if (ringFlattened) ho_ReducedImage.SetGrayval(rows, columns, ringGray);
                        // The break skips the per-iteration disposal below, so this iteration's
                        // objects are released here.
                        roi.Dispose(); roi2.Dispose(); ring.Dispose();
                        ho_ReducedImage.Dispose(); ho_ImageRoi.Dispose(); ho_RegionDynThresh.Dispose();
                        break;
                    }
                    // The saved ring values are written back before the objects are released.
                    if (ringFlattened) ho_ReducedImage.SetGrayval(rows, columns, ringGray);

                    roi.Dispose();
                    roi = null;
                    roi2.Dispose();
                    roi2 = null;
                    ring.Dispose();
                    ring = null;
                    ho_ReducedImage.Dispose();
                    ho_ReducedImage = null;
                    ho_ImageRoi.Dispose();
                    ho_ImageRoi = null;
                    ho_RegionDynThresh.Dispose();
                    ho_RegionDynThresh = null;
                }
                // The split count has to exceed the limit, so brokenCount equal to defect.splitCount still
                // passes; here result is false even though Found is set.
                if (brokenCount > defect.splitCount)
                {
                    result = false;
                    if (AppCfg.Cfg.showTest)
                    {
                        // The regions are copied only in test mode; Found is set either way.
                        defectData.TransRegion = regionTrans.Clone();
                        defectData.DefectRegion = totalRegion.Clone();
                    }
                    defectData.Found = true;
                }
                rois.Dispose();
                rois = null;
                totalRegion.Dispose();
                totalRegion = null;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindSplitDefect Error:" + ex.ToString());
            }
            // ProcTime is set after the catch, so a failed run still records its time.
            defectData.ProcTime = t.GetTime();
            return result;
        }
        //明暗点瑕疵
        public bool FindGrayDefect(SizeInfo defect, HRegion regionTrans, HImage image, out DefectData defectData, out int grayValue)
        {
            // The measurement is returned through grayValue. The returned bool is false on every
            // path, and defectData carries only ProcTime.
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            grayValue = 0;
            try
            {
                HImage ho_ReducedImage = image.ReduceDomain(regionTrans);
                // Keeps the pixels of regionTrans whose gray lies between sizeMin and sizeMax,
                // both included.
                HRegion threshold = ho_ReducedImage.Threshold(defect.sizeMin, defect.sizeMax);
                // The mean is taken over the original image within the band. Math.Round with zero
                // digits rounds halves to even, so 127.5 becomes 128 and 126.5 becomes 126. If an
                // exception occurs, grayValue stays 0.
                double v = System.Math.Round(image.Intensity(threshold, out double _), 0);
                grayValue = (int)v;
                threshold.Dispose();
                threshold = null;
                ho_ReducedImage.Dispose();
                ho_ReducedImage = null;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindGrayDefect Error:" + ex.ToString());
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }
        //亮暗点瑕疵
        public bool FindBinaryDefect(BinaryInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            // Any run that completes returns true, and only a caught exception returns false.
            // Whether a defect was seen is reported in defectData.Found.
            bool result = true;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            try
            {
                HImage ho_ReducedImage = image.ReduceDomain(regionTrans);
                //get grayvalue
                double intensity = 0.0;
                double stdev = 0.0;
                intensity = ho_ReducedImage.Intensity(regionTrans, out stdev);
                HTuple hv_Threshold;
                string lightDark = defect.contrast == DefectContrast.暗瑕疵 ? "dark" : "light";
                // smooth_histo picks the threshold from the smoothed gray histogram of the reduced
                // image and returns the value it chose in hv_Threshold.
                HRegion ho_RegionDynThresh = ho_ReducedImage.BinaryThreshold("smooth_histo", lightDark, out hv_Threshold);
                HRegion obj = ho_RegionDynThresh.Connection(); ho_RegionDynThresh.Dispose(); ho_RegionDynThresh = obj;
                if (defect.openValue > 0) { obj = ho_RegionDynThresh.OpeningCircle(defect.openValue); ho_RegionDynThresh.Dispose(); ho_RegionDynThresh = obj; }
                // An opening can split a segment into pieces, so the region is connected again
                // before filtering.
                obj = ho_RegionDynThresh.Connection(); ho_RegionDynThresh.Dispose(); ho_RegionDynThresh = obj;
                // Spots are kept if their area is at least defect.area and at most half the area
                // of regionTrans.
                obj = ho_RegionDynThresh.SelectShape("area", "and", defect.area, (double)regionTrans.Area / 2.0); ho_RegionDynThresh.Dispose(); ho_RegionDynThresh = obj;
                int spotCount = ho_RegionDynThresh.CountObj();
                if (spotCount > 0)
                {
                    bool found = false;
                    // The chosen threshold must lie on the defect's side of the mean and differ
                    // from it by more than usethreshold. For example, with mean 120, threshold 90
                    // and usethreshold 20, the gap is 30 and a dark defect is found. Any contrast
                    // other than 暗瑕疵 and 亮瑕疵 is never found.
                    double thresholdGap = System.Math.Abs(hv_Threshold[0].D - intensity);
                    if (defect.contrast == DefectContrast.暗瑕疵)
                    {
                        if (hv_Threshold[0].D < intensity && thresholdGap > defect.usethreshold)
                        {
                            found = true;
                        }
                    }
                    else if (defect.contrast == DefectContrast.亮瑕疵)
                    {
                        if (hv_Threshold[0].D > intensity && thresholdGap > defect.usethreshold)
                        {
                            found = true;
                        }
                    }
                    if (found)
                    {
                        HTuple ho_Area = ho_RegionDynThresh.RegionFeatures("area");
                        defectData.funtype = "Bin值";
                        result = true;
                        if (AppCfg.Cfg.showTest)
                        {
                            // defectData.area holds the largest spot's area, not their sum.
                            defectData.area = ho_Area.TupleMax();
                            defectData.DefectRegion = ho_RegionDynThresh.Union1();
                            for (int i = 1; i <= ho_RegionDynThresh.CountObj(); i++)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "Bin值";
                                HRegion region = ho_RegionDynThresh.SelectObj(i);
                                flawInfo.grayvalue = thresholdGap;
                                flawInfo.CalFeatures(region);
                                flawInfo.imgChannel = defect.imgchannel;
                                // This is the spot's share of regionTrans, truncated; 150 pixels
                                // in 1000 gives 15.
                                flawInfo.area_rate = (int)((double)region.Area / (double)regionTrans.Area * 100);
                                defectData.flawInfos.Add(flawInfo);
                                region.Dispose();
                            }
                        }
                        defectData.Found = true;
                        ho_Area.Dispose();
                        ho_Area = null;
                    }
                }
                ho_RegionDynThresh.Dispose();
                ho_RegionDynThresh = null;
                hv_Threshold.Dispose();
                hv_Threshold = null;
                ho_ReducedImage.Dispose();
                ho_ReducedImage = null;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindBinaryDefect Error:" + ex.ToString());
                // Only an exception makes this method return false.
                result = false;
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }

    }
}
