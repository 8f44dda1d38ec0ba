using HalconDotNet;
using System;

namespace NormeDor.Chip
{
    public partial class DefectTool
    {
        /// <summary>
        /// Compares the mean gray of roi with that of roiTrans in imgSpace; for 暗 roi must be
        /// darker by more than logicvalue, for 亮 brighter by at least logicvalue, and for 相等 within
        /// plus or minus logicvalue. On an exception it is logged and true is returned.
        /// </summary>
        private bool IsSpaceDefect(HRegion roi, HRegion roiTrans, SpaceLogic spaceLogic, HImage imgSpace)
        {
            bool result = true;
            try
            {
                double min, max;
                // The min and max out values receive deviations, not extremes, and the result
                // never reads them.
                double value = roi.Intensity(imgSpace, out min);
                double value2 = roiTrans.Intensity(imgSpace, out max);
                switch (spaceLogic.logicType)
                {
                    case LogicType.暗:
                        if (value > value2 - spaceLogic.logicvalue)
                        {
                            result = false;
                        }
                        break;
                    case LogicType.亮:
                        if (value < value2 + spaceLogic.logicvalue) result = false;
                        break;
                    case LogicType.相等:
                        if (value < value2 - spaceLogic.logicvalue || value > value2 + spaceLogic.logicvalue) result = false;
                        break;
                }
            }
            catch (System.Exception ex)
            {
                AppLog.Error(ex.ToString());
            }

            return result;
        }
        //瑕疵识别
        public bool FindSplitDefect(SplitInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            try
            {
                HRegion defectRegion = regionTrans.Connection();
                int n = defectRegion.CountObj();
                int m = 0;
                HRegion totalRegion = new HRegion();
                totalRegion.GenEmptyRegion();
                image.GetImageSize(out int width, out int height);
                for (int i = 1; i <= n; i++)
                {
                    HRegion roi = defectRegion.SelectObj(i);
                    roi.SmallestRectangle2(out double _, out double _, out double _, out double roiLength1, out double _);
                    double intensity = roi.Intensity(image, out double _);
                    HRegion roi2 = roi.DilationCircle(10.0);
                    HRegion region = roi2.Difference(roi);
                    HImage ho_ReducedImage = image.ReduceDomain(roi2);
                    region.GetRegionPoints(out HTuple rows, out HTuple columns);
                    // The ring is the dilated ROI minus the ROI; its bounding box is checked
                    // against the image so GetGrayval/SetGrayval only touch pixels inside it.
                    int num = rows.TupleMax()[0].I;
                    int num2 = columns.TupleMax()[0].I;
                    HTuple hTuple = new HTuple();
                    bool flag = false;
                    int num3 = rows.TupleMin()[0].I;
                    int num4 = columns.TupleMin()[0].I;
                    // Only when the whole ring lies inside the image are its pixels overwritten
                    // with the ROI mean, which flattens the border so VarThreshold on the ROI does
                    // not respond to the edge contrast with the surroundings.
                    if (num < height && num2 < width && num3 >= 0 && num4 >= 0)
                    {
                        flag = true;
                        // The original ring gray values are kept so they can be written back after
                        // thresholding, on both the normal path and the zero-candidate break.
                        hTuple = image.GetGrayval(rows, columns);
                        int tupleLength = rows.TupleLength();
                        HTuple hv_Val = HTuple.TupleGenConst(tupleLength, intensity);
                        ho_ReducedImage.SetGrayval(rows, columns, hv_Val);
                    }
                    HImage ho_ImageMean = ho_ReducedImage.ReduceDomain(roi);
                    string defValue = "light";
                    if (defect.contrast == DefectContrast.暗瑕疵)
                    {
                        defValue = "dark";
                    }
                    // Local mean and deviation use a 25x25 mask with a 0.2 stddev scale;
                    // defect.threshold is the absolute offset, and the polarity follows
                    // defect.contrast.
                    HRegion ho_RegionDynThresh = ho_ImageMean.VarThreshold(25, 25, 0.2, defect.threshold, defValue);
                    if (defect.dilaWidth > 0)
                    {
                        HRegion dilaRegion = ho_RegionDynThresh.DilationCircle((double)defect.dilaWidth);
                        ho_RegionDynThresh.Dispose();
                        ho_RegionDynThresh = dilaRegion;
                    }
                    HRegion obj = ho_RegionDynThresh.Connection();
                    ho_RegionDynThresh.Dispose();
                    ho_RegionDynThresh = obj;
                    // The area, width and height filters each take a lower bound from the settings
                    // and an upper bound of 99999, so each works as a minimum-size filter.
                    HRegion obj2 = ho_RegionDynThresh.SelectShape("area", "and", (double)defect.area, 99999.0);
                    ho_RegionDynThresh.Dispose();
                    ho_RegionDynThresh = obj2;
                    HRegion obj3 = ho_RegionDynThresh.SelectShape("width", "and", (double)defect.width, 99999.0);
                    ho_RegionDynThresh.Dispose();
                    ho_RegionDynThresh = obj3;
                    HRegion obj4 = ho_RegionDynThresh.SelectShape("height", "and", (double)defect.height, 99999.0);
                    ho_RegionDynThresh.Dispose();
                    ho_RegionDynThresh = obj4;
                    int tupleMax = ho_RegionDynThresh.CountObj();
                    // More than one surviving segment means the part is broken inside this ROI,
                    // and it counts once toward m however many pieces there are.
                    if (tupleMax > 1)
                    {
                        m++;
                        HRegion total = totalRegion.ConcatObj(ho_RegionDynThresh); totalRegion.Dispose(); totalRegion = total;
                        defectData.funtype = "断开数";
                        if (AppCfg.Cfg.showTest)
                        {
                            for (int j = 1; j <= tupleMax; j++)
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
                    else if (tupleMax == 1)
                    {
                        ho_RegionDynThresh.SmallestRectangle2(out double row, out double column, out double phi, out double length, out double length2);
                        // Segment length as a percentage of the ROI's long axis; for example a
                        // half-length of 30 against roiLength1 of 60 gives 50, which is flagged
                        // when defect.percent is higher.
                        double num5 = length * 2.0 / (roiLength1 * 2.0) * 100.0;
                        if (num5 < (double)defect.percent)
                        {
                            m++;
                            HRegion total = totalRegion.ConcatObj(ho_RegionDynThresh); totalRegion.Dispose(); totalRegion = total;
                            defectData.area = num5;
                            defectData.funtype = "百分比";
                            defectData.DefectRegion = totalRegion.Union1();
                            FlawInfo flawInfo2 = new FlawInfo();
                            flawInfo2.desc = "百分比";
                            flawInfo2.CalFeatures(ho_RegionDynThresh);
                            flawInfo2.imgChannel = defect.imgchannel;
                            flawInfo2.area_rate = (int)num5;
                            defectData.flawInfos.Add(flawInfo2);
                        }
                    }
                    else
                    {
                        result = true;
                        if (AppCfg.Cfg.showTest) defectData.TransRegion = regionTrans.Clone();
                        defectData.Found = true;
                        defectData.funtype = "灰度差";
                        if (flag) ho_ReducedImage.SetGrayval(rows, columns, hTuple);
                        // The break skips the per-iteration disposal below, so this iteration's
                        // objects are released here.
                        roi.Dispose(); roi2.Dispose(); region.Dispose();
                        ho_ReducedImage.Dispose(); ho_ImageMean.Dispose(); ho_RegionDynThresh.Dispose();
                        break;
                    }
                    if (flag) ho_ReducedImage.SetGrayval(rows, columns, hTuple);

                    roi.Dispose();
                    roi = null;
                    roi2.Dispose();
                    roi2 = null;
                    region.Dispose();
                    region = null;
                    ho_ReducedImage.Dispose();
                    ho_ReducedImage = null;
                    ho_ImageMean.Dispose();
                    ho_ImageMean = null;
                    ho_RegionDynThresh.Dispose();
                    ho_RegionDynThresh = null;
                }
                // The split count has to exceed the limit, so m equal to defect.splitCount still
                // passes; here result is false even though Found is set.
                if (m > defect.splitCount)
                {
                    result = false;
                    if (AppCfg.Cfg.showTest)
                    {
                        defectData.TransRegion = regionTrans.Clone();
                        defectData.DefectRegion = totalRegion.Clone();
                    }
                    defectData.Found = true;
                }
                defectRegion.Dispose();
                defectRegion = null;
                totalRegion.Dispose();
                totalRegion = null;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindSplitDefect Error:" + ex.ToString());
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }
        //明暗点瑕疵
        public bool FindGrayDefect(SizeInfo defect, HRegion regionTrans, HImage image, out DefectData defectData, out int grayValue)
        {
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            grayValue = 0;
            try
            {
                // Only measures the mean gray of the pixels within [sizeMin, sizeMax] inside
                // regionTrans; the result always stays false and defectData is never marked found.
                HImage ho_ReducedImage = image.ReduceDomain(regionTrans);
                HRegion threshold = ho_ReducedImage.Threshold(defect.sizeMin, defect.sizeMax);
                // The mean is rounded to a whole number before grayValue is set.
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
            // Starts true, so when no candidate survives or the contrast check fails the method
            // still returns true without Found; only an exception returns false.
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
                string defValue = defect.contrast == DefectContrast.暗瑕疵 ? "dark" : "light";
                // The smooth_histo threshold is chosen automatically from the histogram of the
                // reduced image and returned in hv_Threshold for the contrast check below.
                HRegion ho_RegionDynThresh = ho_ReducedImage.BinaryThreshold("smooth_histo", defValue, out hv_Threshold);
                HRegion obj = ho_RegionDynThresh.Connection(); ho_RegionDynThresh.Dispose(); ho_RegionDynThresh = obj;
                if (defect.openValue > 0) { obj = ho_RegionDynThresh.OpeningCircle(defect.openValue); ho_RegionDynThresh.Dispose(); ho_RegionDynThresh = obj; }
                obj = ho_RegionDynThresh.Connection(); ho_RegionDynThresh.Dispose(); ho_RegionDynThresh = obj;
                // Blobs larger than half of regionTrans are dropped, so a threshold that covers
                // most of the region does not count as a spot.
                obj = ho_RegionDynThresh.SelectShape("area", "and", (double)defect.area, (double)regionTrans.Area / 2.0); ho_RegionDynThresh.Dispose(); ho_RegionDynThresh = obj;
                int tupleMax = ho_RegionDynThresh.CountObj();
                if (tupleMax > 0)
                {
                    bool found = false;
                    // A spot counts only when the automatic threshold lies on the defect side of
                    // the region mean and differs from it by more than usethreshold; for example a
                    // mean of 120, a threshold of 90 and usethreshold 20 count as a dark defect.
                    double v = System.Math.Abs(hv_Threshold[0].D - intensity);
                    if (defect.contrast == DefectContrast.暗瑕疵)
                    {
                        if (hv_Threshold[0].D < intensity && v > defect.usethreshold)
                        {
                            found = true;
                        }
                    }
                    else if (defect.contrast == DefectContrast.亮瑕疵)
                    {
                        if (hv_Threshold[0].D > intensity && v > defect.usethreshold)
                        {
                            found = true;
                        }
                    }
                    if (found)
                    {
                        HTuple ho_Area = (HTuple)ho_RegionDynThresh.RegionFeatures("area");
                        defectData.funtype = "Bin值";
                        result = true;
                        if (AppCfg.Cfg.showTest)
                        {
                            defectData.area = (double)ho_Area.TupleMax();
                            defectData.DefectRegion = ho_RegionDynThresh.Union1();
                            for (int i = 1; i <= ho_RegionDynThresh.CountObj(); i++)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "Bin值";
                                HRegion region = ho_RegionDynThresh.SelectObj(i);
                                flawInfo.grayvalue = v;
                                flawInfo.CalFeatures(region);
                                flawInfo.imgChannel = defect.imgchannel;
                                // Area of each spot as a whole-number percent of regionTrans,
                                // truncated; 150 pixels in 1000 gives 15.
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
                result = false;
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }

    }
}
