using HalconDotNet;
using System;

namespace NormeDor.Chip
{
    public partial class DefectTool
    {
        /// <summary>
        /// Keeps the pixels of imgReduce that lie on the defect side of the reference gray by at
        /// least offset: gray at most reference - offset for 暗瑕疵, at least reference + offset for
        /// 亮瑕疵. When the band leaves 0..255 no pixel can qualify and an empty region is returned.
        /// </summary>
        private HRegion ContrastThreshold(HImage imgReduce, double reference, double offset, DefectContrast contrast)
        {
            double min, max;
            if (contrast == DefectContrast.暗瑕疵)
            {
                min = 0;
                max = reference - offset;
            }
            else
            {
                min = reference + offset;
                max = 255;
            }
            if (max < min)
            {
                HRegion empty = new HRegion();
                empty.GenEmptyRegion();
                return empty;
            }
            return imgReduce.Threshold(min, max);
        }

        /// <summary>
        /// Area of region as a whole-number percent of the area of regionTrans, truncated; 0 when
        /// regionTrans is empty.
        /// </summary>
        private int AreaRate(HRegion region, HRegion regionTrans)
        {
            double total = regionTrans.Area;
            if (total <= 0) return 0;
            return (int)((double)region.Area / total * 100);
        }

        /// <summary>
        /// One FlawInfo per blob of blobs, with the area of each as a percent of regionTrans.
        /// </summary>
        private void AddFlawInfos(DefectData defectData, HRegion blobs, HRegion regionTrans, string desc, int imgchannel)
        {
            for (int i = 1; i <= blobs.CountObj(); i++)
            {
                HRegion region = blobs.SelectObj(i);
                FlawInfo flawInfo = new FlawInfo();
                flawInfo.desc = desc;
                flawInfo.CalFeatures(region);
                flawInfo.imgChannel = imgchannel;
                flawInfo.area_rate = AreaRate(region, regionTrans);
                defectData.flawInfos.Add(flawInfo);
                region.Dispose();
            }
        }

        /// <summary>
        /// One FlawInfo for the whole of region, with area_rate 100: the region itself is the flaw.
        /// </summary>
        private void AddWholeFlawInfo(DefectData defectData, HRegion region, string desc, int imgchannel)
        {
            FlawInfo flawInfo = new FlawInfo();
            flawInfo.desc = desc;
            flawInfo.CalFeatures(region);
            flawInfo.imgChannel = imgchannel;
            flawInfo.area_rate = 100;
            defectData.flawInfos.Add(flawInfo);
        }

        /// <summary>
        /// Reports the blobs a check kept (at least one) as a defect of type desc: their count and,
        /// under showTest, regionTrans, their union and one FlawInfo each. The caller sets area,
        /// whose meaning differs between the checks.
        /// </summary>
        private void ReportKept(DefectData defectData, HRegion kept, HRegion regionTrans, string desc, int imgchannel)
        {
            defectData.funtype = desc;
            defectData.DefectCount = kept.CountObj();
            if (AppCfg.Cfg.showTest)
            {
                defectData.TransRegion = regionTrans.Clone();
                defectData.DefectRegion = kept.Union1();
                AddFlawInfos(defectData, kept, regionTrans, desc, imgchannel);
            }
            defectData.Found = true;
        }

        /// <summary>
        /// VarThreshold on roi with the ring around it (the ROI dilated by at least half the mask)
        /// painted with the ROI mean first, as FindSplitDefect does, so the local mean at the ROI
        /// border does not see the surroundings. The ring is written back afterwards.
        /// </summary>
        private HRegion VarThresholdFlat(HImage image, HRegion roi, int maskSize, double absThreshold, string lightDark)
        {
            image.GetImageSize(out int width, out int height);
            double intensity = roi.Intensity(image, out double _);
            HRegion roi2 = roi.DilationCircle(Math.Max(10.0, maskSize / 2 + 1.5));
            // The ring is cut to the image, so a ROI near the image border is flattened too (the
            // filter mirrors the image there) instead of seeing the border's contrast.
            HRegion imageRect = new HRegion();
            imageRect.GenRectangle1(0, 0, height - 1, width - 1);
            HRegion ringAll = roi2.Difference(roi);
            HRegion ring = ringAll.Intersection(imageRect);
            ringAll.Dispose();
            imageRect.Dispose();
            HImage ho_ReducedImage = image.ReduceDomain(roi2);
            ring.GetRegionPoints(out HTuple rows, out HTuple columns);
            HTuple hTuple = new HTuple();
            bool flag = false;
            if (rows.TupleLength() > 0)
            {
                flag = true;
                hTuple = image.GetGrayval(rows, columns);
                HTuple hv_Val = HTuple.TupleGenConst(rows.TupleLength(), intensity);
                ho_ReducedImage.SetGrayval(rows, columns, hv_Val);
            }
            HImage ho_ImageRoi = ho_ReducedImage.ReduceDomain(roi);
            HRegion regionVar = ho_ImageRoi.VarThreshold(maskSize, maskSize, 0.2, absThreshold, lightDark);
            if (flag) ho_ReducedImage.SetGrayval(rows, columns, hTuple);
            roi2.Dispose();
            ring.Dispose();
            ho_ReducedImage.Dispose();
            ho_ImageRoi.Dispose();
            return regionVar;
        }

        //指印胶水/多金
        public bool FindFingerDuoJin(FingerDuoJin defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            try
            {
                // The caller already reduced the image to regionTrans; reducing again keeps the
                // check correct when it is handed a full image.
                HImage ho_ReducedImage = image.ReduceDomain(regionTrans);
                HRegion regionThre = ho_ReducedImage.Threshold(defect.grayDown, defect.grayUp);
                if (defect.openValue > 0)
                {
                    HRegion regionOpen = regionThre.OpeningCircle(defect.openValue);
                    regionThre.Dispose();
                    regionThre = regionOpen;
                }
                HRegion regionConn = regionThre.Connection();
                // Blobs smaller than area are noise; area 0 still needs one pixel.
                HRegion regionSel = regionConn.SelectShape("area", "and", Math.Max(1.0, defect.area), 9999999.0);
                int count = regionSel.CountObj();
                if (count > 0)
                {
                    defectData.area = regionSel.Area.TupleMax();
                    ReportKept(defectData, regionSel, regionTrans, "多金", defect.imgchannel);
                }
                regionSel.Dispose();
                regionConn.Dispose();
                regionThre.Dispose();
                ho_ReducedImage.Dispose();
                result = true;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindFingerDuoJin Error:" + ex.ToString());
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }

        //槽壁凸起异常
        public bool FindCBHuan(CBHuanInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            try
            {
                // Each connected part of the ring is checked on its own, so its local mean is not
                // mixed with another part's border.
                HRegion parts = regionTrans.Connection();
                int n = parts.CountObj();
                int count = 0;
                HRegion kept = new HRegion();
                for (int i = 1; i <= n; i++)
                {
                    HRegion roi = parts.SelectObj(i);
                    // A bump can be darker or lighter than the wall around it, so both sides of
                    // the local mean are kept.
                    HRegion regionDark = VarThresholdFlat(image, roi, defect.maskSize, defect.threshold, "dark");
                    HRegion regionLight = VarThresholdFlat(image, roi, defect.maskSize, defect.threshold, "light");
                    HRegion regionVar = regionDark.Union2(regionLight);
                    regionDark.Dispose();
                    regionLight.Dispose();
                    if (defect.openValue > 0)
                    {
                        HRegion regionOpen = regionVar.OpeningCircle(defect.openValue);
                        regionVar.Dispose();
                        regionVar = regionOpen;
                    }
                    HRegion regionConn = regionVar.Connection();
                    HRegion regionSel = regionConn.SelectShape("area", "and", Math.Max(1.0, defect.area), 9999999.0);
                    int blobCount = regionSel.CountObj();
                    if (blobCount > 0)
                    {
                        HRegion concat = count == 0 ? regionSel.Clone() : kept.ConcatObj(regionSel);
                        kept.Dispose();
                        kept = concat;
                        count += blobCount;
                    }
                    roi.Dispose();
                    regionVar.Dispose();
                    regionConn.Dispose();
                    regionSel.Dispose();
                }
                if (count > 0)
                {
                    defectData.area = kept.Area.TupleMax();
                    ReportKept(defectData, kept, regionTrans, "凸起", defect.imgchannel);
                }
                parts.Dispose();
                kept.Dispose();
                result = true;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindCBHuan Error:" + ex.ToString());
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }

        //槽壁竖条异常
        public bool FindCBZhuTiao(CBZhuTiaoInfo defect, bool f1, HRegion regionTrans, HRegion baseRegion, HImage image, out DefectData defectData)
        {
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            try
            {
                // The caller hands the region itself as baseRegion when funtype is 0, so the
                // reference is then the region's own mean.
                HRegion refRegion = defect.funtype > 0 ? baseRegion : regionTrans;
                double baseGray = refRegion.Intensity(image, out double _);
                HImage ho_ReducedImage = image.ReduceDomain(regionTrans);
                HRegion regionThre = ContrastThreshold(ho_ReducedImage, baseGray, defect.threshold, defect.contrast);
                HRegion regionConn = regionThre.Connection();
                // f1 marks the one die the caller traces; its candidates are kept as pre-flaws
                // even when showTest is off.
                if (AppCfg.Cfg.showTest || f1)
                {
                    for (int j = 1; j <= regionConn.CountObj(); j++)
                    {
                        HRegion rgn = regionConn.SelectObj(j);
                        PreFlawInfo flaw = new PreFlawInfo();
                        flaw.desc = "竖条候选";
                        flaw.CalFeatures(rgn);
                        flaw.imgChannel = defect.imgchannel;
                        flaw.area_rate = AreaRate(rgn, regionTrans);
                        defectData.preFlawInfos.Add(flaw);
                        rgn.Dispose();
                    }
                }
                HRegion regionArea = regionConn.SelectShape("area", "and", Math.Max(1.0, defect.area), 9999999.0);
                // rect2_len1 is a half-length between pixel centres, so the stripe's length in
                // pixels is 2 * rect2_len1 + 1.
                HRegion regionSel = regionArea.SelectShape("rect2_len1", "and", (defect.length - 1) / 2.0, 9999999.0);
                int count = regionSel.CountObj();
                if (count > 0)
                {
                    defectData.area = regionSel.Area.TupleMax();
                    ReportKept(defectData, regionSel, regionTrans, "竖条", defect.imgchannel);
                }
                regionSel.Dispose();
                regionArea.Dispose();
                regionConn.Dispose();
                regionThre.Dispose();
                ho_ReducedImage.Dispose();
                result = true;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindCBZhuTiao Error:" + ex.ToString());
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }

        //mesa缺失
        public bool FindMesaLost(MesaLostInfo defect, HRegion regionTrans, HRegion baseRegion, HImage image, out DefectData defectData)
        {
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            try
            {
                double min = defect.grayDown;
                double max = defect.grayUp;
                if (defect.funtype > 0)
                {
                    // The band follows the base region's brightness, so a die lit a little
                    // darker or lighter keeps the same mesa segmentation.
                    double baseGray = baseRegion.Intensity(image, out double _);
                    min = baseGray + defect.grayDown;
                    max = baseGray + defect.grayUp;
                }
                min = Math.Max(0, min);
                max = Math.Min(255, max);
                HImage ho_ReducedImage = image.ReduceDomain(regionTrans);
                HRegion mesa = new HRegion();
                mesa.GenEmptyRegion();
                if (min <= max)
                {
                    HRegion regionThre = ho_ReducedImage.Threshold(min, max);
                    if (defect.closeValue > 0)
                    {
                        HRegion regionClose = regionThre.ClosingCircle(defect.closeValue);
                        regionThre.Dispose();
                        regionThre = regionClose;
                    }
                    mesa.Dispose();
                    // Holes inside the mesa (contacts, dirt) count as mesa; only what is missing
                    // from its outline is lost. The closing may grow past the region, so it is
                    // cut back to it.
                    HRegion filled = regionThre.FillUp();
                    mesa = filled.Intersection(regionTrans);
                    filled.Dispose();
                    regionThre.Dispose();
                }
                double regionArea = regionTrans.Area;
                double percent = regionArea > 0 ? (double)mesa.Area / regionArea * 100 : 0;
                defectData.area = Math.Round(percent, 2);
                if (percent < defect.percent)
                {
                    defectData.funtype = "mesa缺失";
                    defectData.DefectCount = 1;
                    if (AppCfg.Cfg.showTest)
                    {
                        HRegion lost = regionTrans.Difference(mesa);
                        defectData.TransRegion = regionTrans.Clone();
                        defectData.DefectRegion = lost.Clone();
                        FlawInfo flawInfo = new FlawInfo();
                        flawInfo.desc = "mesa缺失";
                        flawInfo.CalFeatures(lost);
                        flawInfo.imgChannel = defect.imgchannel;
                        flawInfo.area_rate = (int)(100 - percent);
                        defectData.flawInfos.Add(flawInfo);
                        lost.Dispose();
                    }
                    defectData.Found = true;
                }
                mesa.Dispose();
                ho_ReducedImage.Dispose();
                result = true;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindMesaLost Error:" + ex.ToString());
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }

        //区域平均灰度缺失
        public bool FindAnnualDefect(AnnualInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            try
            {
                HRegion parts = regionTrans.Connection();
                int n = parts.CountObj();
                int count = 0;
                HRegion totalRegion = new HRegion();
                totalRegion.GenEmptyRegion();
                for (int i = 1; i <= n; i++)
                {
                    HRegion part = parts.SelectObj(i);
                    int sectors = defect.sectorCount > 1 ? defect.sectorCount : 1;
                    double rc = 0, cc = 0, radius = 0;
                    if (sectors > 1)
                    {
                        // The sectors are wedges around the part's centre; the radius reaches the
                        // farthest corner of its bounding box so each wedge covers its share.
                        part.AreaCenter(out rc, out cc);
                        part.SmallestRectangle1(out int r1, out int c1, out int r2, out int c2);
                        double dr = Math.Max(Math.Abs(r1 - rc), Math.Abs(r2 - rc)) + 2;
                        double dc = Math.Max(Math.Abs(c1 - cc), Math.Abs(c2 - cc)) + 2;
                        radius = Math.Sqrt(dr * dr + dc * dc);
                    }
                    for (int s = 0; s < sectors; s++)
                    {
                        HRegion sector;
                        if (sectors > 1)
                        {
                            double a0 = 2 * Math.PI * s / sectors;
                            double a1 = 2 * Math.PI * (s + 1) / sectors;
                            HTuple rows = new HTuple();
                            HTuple cols = new HTuple();
                            rows[0] = rc;
                            cols[0] = cc;
                            // Rows grow downwards, so the angle is counted counter-clockwise as
                            // seen on screen.
                            int steps = 8;
                            for (int k = 0; k <= steps; k++)
                            {
                                double a = a0 + (a1 - a0) * k / steps;
                                rows[k + 1] = rc - radius * Math.Sin(a);
                                cols[k + 1] = cc + radius * Math.Cos(a);
                            }
                            rows[steps + 2] = rc;
                            cols[steps + 2] = cc;
                            HRegion outline = new HRegion();
                            outline.GenRegionPolygon(rows, cols);
                            HRegion wedge = outline.FillUp();
                            sector = wedge.Intersection(part);
                            outline.Dispose();
                            wedge.Dispose();
                        }
                        else
                        {
                            sector = part.Clone();
                        }
                        if ((double)sector.Area > 0)
                        {
                            double mean = sector.Intensity(image, out double _);
                            if (mean < defect.grayDown || mean > defect.grayUp)
                            {
                                count++;
                                HRegion union = totalRegion.Union2(sector);
                                totalRegion.Dispose();
                                totalRegion = union;
                                defectData.area = Math.Round(mean, 2);
                                if (AppCfg.Cfg.showTest)
                                {
                                    FlawInfo flawInfo = new FlawInfo();
                                    flawInfo.desc = "平均灰度";
                                    flawInfo.grayvalue = mean;
                                    flawInfo.CalFeatures(sector);
                                    flawInfo.imgChannel = defect.imgchannel;
                                    flawInfo.area_rate = AreaRate(sector, regionTrans);
                                    defectData.flawInfos.Add(flawInfo);
                                }
                            }
                        }
                        sector.Dispose();
                    }
                    part.Dispose();
                }
                if (count > 0)
                {
                    defectData.funtype = "平均灰度";
                    defectData.DefectCount = count;
                    if (AppCfg.Cfg.showTest)
                    {
                        defectData.TransRegion = regionTrans.Clone();
                        defectData.DefectRegion = totalRegion.Clone();
                    }
                    defectData.Found = true;
                }
                parts.Dispose();
                totalRegion.Dispose();
                result = true;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindAnnualDefect Error:" + ex.ToString());
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }

        //pv残留
        public bool FindPVCanLiuDefect(PVCanLiuInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            try
            {
                // The whole region's mean is the reference, so a residue patch larger than any
                // local window is still found.
                double intensity = regionTrans.Intensity(image, out double _);
                HImage ho_ReducedImage = image.ReduceDomain(regionTrans);
                HRegion regionThre = ContrastThreshold(ho_ReducedImage, intensity, defect.threshold, defect.contrast);
                if (defect.openValue > 0)
                {
                    HRegion regionOpen = regionThre.OpeningCircle(defect.openValue);
                    regionThre.Dispose();
                    regionThre = regionOpen;
                }
                HRegion regionConn = regionThre.Connection();
                HRegion regionSel = regionConn.SelectShape("area", "and", Math.Max(1.0, defect.area), 9999999.0);
                int count = regionSel.CountObj();
                if (count > 0)
                {
                    defectData.area = regionSel.Area.TupleMax();
                    ReportKept(defectData, regionSel, regionTrans, "PV残留", defect.imgchannel);
                }
                regionSel.Dispose();
                regionConn.Dispose();
                regionThre.Dispose();
                ho_ReducedImage.Dispose();
                result = true;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindPVCanLiuDefect Error:" + ex.ToString());
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }

        //隔膜跨槽
        public bool FindStraddleDefect(StraddleDefectInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            try
            {
                HRegion parts = regionTrans.Connection();
                int n = parts.CountObj();
                int count = 0;
                HRegion kept = new HRegion();
                for (int i = 1; i <= n; i++)
                {
                    HRegion groove = parts.SelectObj(i);
                    // Area over the skeleton's pixel count is about the groove's mean width.
                    HRegion skeleton = groove.Skeleton();
                    double meanWidth = (double)groove.Area / (double)skeleton.Area;
                    skeleton.Dispose();
                    double grooveGray = groove.Intensity(image, out double _);
                    HImage ho_ReducedImage = image.ReduceDomain(groove);
                    HRegion regionThre = ContrastThreshold(ho_ReducedImage, grooveGray, defect.threshold, defect.contrast);
                    HRegion regionConn = regionThre.Connection();
                    HRegion regionSel = regionConn.SelectShape("area", "and", Math.Max(1.0, defect.area), 9999999.0);
                    for (int j = 1; j <= regionSel.CountObj(); j++)
                    {
                        HRegion blob = regionSel.SelectObj(j);
                        // The groove within half its mean width of the blob is the stretch the blob
                        // lies in, also on a ring (and it holds the whole width when the blob reaches
                        // half across): length1 runs along it, phi is its direction and 2 * length2 + 1
                        // pixels its width.
                        HRegion blobWide = blob.DilationCircle(meanWidth / 2);
                        HRegion near = groove.Intersection(blobWide);
                        near.SmallestRectangle2(out double row, out double column, out double phi, out double length1, out double length2);
                        near.Dispose();
                        blobWide.Dispose();
                        // Turning by -phi about the stretch's centre lays it along the columns, so a
                        // blob's row extent is its extent across the groove.
                        HHomMat2D hHomMat2D = new HHomMat2D();
                        hHomMat2D.VectorAngleToRigid(row, column, phi, row, column, 0);
                        HRegion blobTurned = blob.AffineTransRegion(hHomMat2D, "nearest_neighbor");
                        blobTurned.SmallestRectangle1(out int r1, out int c1, out int r2, out int c2);
                        double span = (r2 - r1 + 1) / (length2 * 2.0 + 1) * 100;
                        // A membrane that bridges the groove reaches across it; a spot on one
                        // side does not.
                        if (span >= defect.spanPercent)
                        {
                            HRegion concat = count == 0 ? blob.Clone() : kept.ConcatObj(blob);
                            kept.Dispose();
                            kept = concat;
                            count++;
                            defectData.area = Math.Max(defectData.area, Math.Round(span, 2));
                        }
                        blobTurned.Dispose();
                        blob.Dispose();
                    }
                    groove.Dispose();
                    ho_ReducedImage.Dispose();
                    regionThre.Dispose();
                    regionConn.Dispose();
                    regionSel.Dispose();
                }
                if (count > 0)
                {
                    ReportKept(defectData, kept, regionTrans, "跨槽", defect.imgchannel);
                }
                parts.Dispose();
                kept.Dispose();
                result = true;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindStraddleDefect Error:" + ex.ToString());
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }

        //DoubleD
        public bool FindDoubleDDefect(DoubleDDefectInfo defect, ref HRegion regionTrans, HImage image, out DefectData defectData)
        {
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            try
            {
                HImage ho_ReducedImage = image.ReduceDomain(regionTrans);
                HRegion regionThre = defect.contrast == DefectContrast.暗瑕疵
                    ? ho_ReducedImage.Threshold(0.0, defect.threshold)
                    : ho_ReducedImage.Threshold(defect.threshold, 255.0);
                if (defect.openValue > 0)
                {
                    HRegion regionOpen = regionThre.OpeningCircle(defect.openValue);
                    regionThre.Dispose();
                    regionThre = regionOpen;
                }
                HRegion regionConn = regionThre.Connection();
                HRegion dParts = regionConn.SelectShape("area", "and", Math.Max(1.0, defect.area), 9999999.0);
                int count = dParts.CountObj();
                string fault = "";
                // The two D halves must both be there and apart: one part means a half is
                // missing or the two are bridged, more than two means a half is broken.
                if (count != 2)
                {
                    fault = "D数量";
                    defectData.area = count;
                }
                else
                {
                    HTuple areas = dParts.Area;
                    double a1 = areas[0].D;
                    double a2 = areas[1].D;
                    double diff = Math.Abs(a1 - a2) / Math.Max(a1, a2) * 100;
                    defectData.area = Math.Round(diff, 2);
                    if (diff > defect.areaDiff)
                    {
                        fault = "D面积差";
                    }
                }
                if (fault != "")
                {
                    defectData.funtype = fault;
                    defectData.DefectCount = 1;
                    if (AppCfg.Cfg.showTest)
                    {
                        defectData.TransRegion = regionTrans.Clone();
                        if (count > 0)
                        {
                            defectData.DefectRegion = dParts.Union1();
                            AddFlawInfos(defectData, dParts, regionTrans, fault, defect.imgchannel);
                        }
                        else
                        {
                            AddWholeFlawInfo(defectData, regionTrans, fault, defect.imgchannel);
                        }
                    }
                    defectData.Found = true;
                }
                // The caller's region is replaced with the D parts found, so what it shows is
                // what was segmented; with nothing found it keeps the placed region.
                if (count > 0)
                {
                    HRegion newRegion = dParts.Union1();
                    regionTrans.Dispose();
                    regionTrans = newRegion;
                }
                dParts.Dispose();
                regionConn.Dispose();
                regionThre.Dispose();
                ho_ReducedImage.Dispose();
                result = true;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindDoubleDDefect Error:" + ex.ToString());
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }

        //暗裂
        public bool FindDarkSplit(DarkSplitInfo defect, HRegion regionTrans, HRegion threRegion, HImage image, out DefectData defectData)
        {
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            try
            {
                // The reference gray comes from threRegion, which is the region itself when
                // threfunid is 0, so a crack that darkens much of the region can be measured
                // against an undamaged area.
                double refGray = threRegion.Intensity(image, out double _);
                HImage ho_ReducedImage = image.ReduceDomain(regionTrans);
                HRegion regionThre = ContrastThreshold(ho_ReducedImage, refGray, defect.threshold, defect.contrast);
                if (defect.closeValue > 0)
                {
                    HRegion regionClose = regionThre.ClosingCircle(defect.closeValue);
                    regionThre.Dispose();
                    regionThre = regionClose;
                }
                HRegion regionConn = regionThre.Connection();
                // rect2_len1 is a half-length between pixel centres, so the crack's length in
                // pixels is 2 * rect2_len1 + 1.
                HRegion regionLong = regionConn.SelectShape("rect2_len1", "and", (defect.length - 1) / 2.0, 9999999.0);
                int count = 0;
                HRegion kept = new HRegion();
                for (int j = 1; j <= regionLong.CountObj(); j++)
                {
                    HRegion blob = regionLong.SelectObj(j);
                    blob.SmallestRectangle2(out double _, out double _, out double _, out double length1, out double length2);
                    // A one-pixel-wide line has length2 0; half a pixel keeps the ratio finite.
                    double ratio = length1 / Math.Max(0.5, length2);
                    if (ratio >= defect.ratio)
                    {
                        HRegion concat = count == 0 ? blob.Clone() : kept.ConcatObj(blob);
                        kept.Dispose();
                        kept = concat;
                        count++;
                        defectData.area = Math.Max(defectData.area, Math.Round(length1 * 2 + 1, 2));
                    }
                    blob.Dispose();
                }
                if (count > 0)
                {
                    ReportKept(defectData, kept, regionTrans, "暗裂", defect.imgchannel);
                }
                kept.Dispose();
                regionLong.Dispose();
                regionConn.Dispose();
                regionThre.Dispose();
                ho_ReducedImage.Dispose();
                result = true;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindDarkSplit Error:" + ex.ToString());
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }

        //划痕检测
        public bool FindScratchesDefect(ScratchesInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            try
            {
                // With useSobel the caller hands the edge image, where a scratch shows as a light
                // line on a dark background, so contrast should then be 亮瑕疵.
                double intensity = regionTrans.Intensity(image, out double _);
                HImage ho_ReducedImage = image.ReduceDomain(regionTrans);
                HRegion regionThre = ContrastThreshold(ho_ReducedImage, intensity, defect.threshold, defect.contrast);
                if (defect.closeValue > 0)
                {
                    HRegion regionClose = regionThre.ClosingCircle(defect.closeValue);
                    regionThre.Dispose();
                    regionThre = regionClose;
                }
                HRegion regionConn = regionThre.Connection();
                int count = 0;
                HRegion kept = new HRegion();
                for (int j = 1; j <= regionConn.CountObj(); j++)
                {
                    HRegion blob = regionConn.SelectObj(j);
                    // The skeleton's contour runs along both sides of it between the end pixels'
                    // centres, so half its length plus one pixel is the scratch length (a diagonal
                    // step counts sqrt(2), not 1 as a pixel count would); it also follows curved
                    // scratches. Area over length is the mean width.
                    HRegion skeleton = blob.Skeleton();
                    double length = (double)skeleton.Area > 0 ? skeleton.RegionFeatures("contlength").D / 2 + 1 : 0;
                    double width = length > 0 ? (double)blob.Area / length : 0;
                    if (length >= defect.length && length > 0 && width <= defect.widthMax)
                    {
                        HRegion concat = count == 0 ? blob.Clone() : kept.ConcatObj(blob);
                        kept.Dispose();
                        kept = concat;
                        count++;
                        defectData.area = Math.Max(defectData.area, length);
                    }
                    skeleton.Dispose();
                    blob.Dispose();
                }
                if (count > 0)
                {
                    ReportKept(defectData, kept, regionTrans, "划痕", defect.imgchannel);
                }
                kept.Dispose();
                regionConn.Dispose();
                regionThre.Dispose();
                ho_ReducedImage.Dispose();
                result = true;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindScratchesDefect Error:" + ex.ToString());
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }
    }
}
