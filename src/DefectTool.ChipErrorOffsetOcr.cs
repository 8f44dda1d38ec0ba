using HalconDotNet;
using System;
using System.Text;

namespace NormeDor.Chip
{
    public partial class DefectTool
    {
        //硅晶粒缺损
        public bool FindChipError(ChipErrorInfo defect, TransInfo transData, HRegion modelRegion, HImage image, HShapeModel chipModel, out DefectData defectData, out HRegion regionCir)
        {
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            regionCir = null;
            try
            {
                // The region comes in model coordinates and is moved onto this die with the same
                // rigid transform FindMeasureDefect uses.
                HHomMat2D hHomMat2D = new HHomMat2D();
                hHomMat2D.VectorAngleToRigid(transData.ModelRow, transData.ModelCol, transData.ModelAngle, transData.MatchRow, transData.MatchCol, transData.MatchAngle);
                HRegion regionPlaced = modelRegion.AffineTransRegion(hHomMat2D, "nearest_neighbor");
                HRegion outline = null;
                if (chipModel != null)
                {
                    // The die model is searched a little beyond the placed region, so a die that
                    // sits a few pixels off is still found, and within angleRange of the die's
                    // turn since teaching (chip.shm is taught with the die as in the model).
                    HRegion searchRegion = regionPlaced.DilationCircle(5.5);
                    HImage searchImage = image.ReduceDomain(searchRegion);
                    double turn = transData.MatchAngle - transData.ModelAngle;
                    double range = defect.angleRange * Math.PI / 180;
                    searchImage.FindShapeModel(chipModel, new HTuple(turn - range), new HTuple(range * 2),
                        defect.minScore / 100, 1, 0.5, "least_squares", 0, 0.9, out HTuple row, out HTuple column, out HTuple angle, out HTuple score);
                    if (row.TupleLength() > 0)
                    {
                        // Model contours lie around the origin; placed at the match pose and
                        // filled they give the outline a whole die has here.
                        HXLDCont hXLDCont = chipModel.GetShapeModelContours(1);
                        HHomMat2D hom = new HHomMat2D();
                        hom.VectorAngleToRigid(0, 0, 0, row[0].D, column[0].D, angle[0].D);
                        HXLDCont xldAff = hXLDCont.AffineTransContourXld(hom);
                        HRegion filled = xldAff.GenRegionContourXld("filled");
                        HRegion filledUnion = filled.Union1();
                        outline = filledUnion.FillUp();
                        hXLDCont.Dispose();
                        xldAff.Dispose();
                        filled.Dispose();
                        filledUnion.Dispose();
                    }
                    searchRegion.Dispose();
                    searchImage.Dispose();
                    row.Dispose();
                    column.Dispose();
                    angle.Dispose();
                    score.Dispose();
                }
                else
                {
                    // Without chip.shm the placed region is the expected die outline.
                    outline = regionPlaced.Clone();
                }

                if (outline == null)
                {
                    // The die model is not found where the die should be: the die is missing or
                    // broken beyond recognition.
                    defectData.funtype = "未匹配";
                    defectData.DefectCount = 1;
                    if (AppCfg.Cfg.showTest)
                    {
                        defectData.TransRegion = regionPlaced.Clone();
                        AddWholeFlawInfo(defectData, regionPlaced, "未匹配", defect.imgchannel);
                    }
                    defectData.Found = true;
                }
                else
                {
                    // The die found in the image: its gray band inside the outline, closed, the
                    // largest part with holes filled.
                    HImage ho_ReducedImage = image.ReduceDomain(outline);
                    HRegion regionThre = ho_ReducedImage.Threshold(defect.grayDown, defect.grayUp);
                    HRegion regionClose = regionThre.ClosingCircle(3.5);
                    HRegion regionConn = regionClose.Connection();
                    HRegion die;
                    if (regionConn.CountObj() > 0)
                    {
                        HRegion dieMax = regionConn.SelectShapeStd("max_area", 70);
                        die = dieMax.FillUp();
                        dieMax.Dispose();
                    }
                    else
                    {
                        die = new HRegion();
                        die.GenEmptyRegion();
                    }
                    // What the outline has and the die lacks is the broken part; the opening drops
                    // the thin seam left along a whole edge.
                    HRegion missing = outline.Difference(die);
                    if (defect.openValue > 0)
                    {
                        HRegion missingOpen = missing.OpeningCircle(defect.openValue);
                        missing.Dispose();
                        missing = missingOpen;
                    }
                    HRegion missingConn = missing.Connection();
                    HRegion regionSel = missingConn.SelectShape("area", "and", Math.Max(1.0, defect.area), 9999999.0);
                    int count = regionSel.CountObj();
                    if (count > 0)
                    {
                        defectData.area = regionSel.Area.TupleMax();
                        ReportKept(defectData, regionSel, outline, "缺损", defect.imgchannel);
                    }
                    // The expected outline goes back to the caller for its removal area.
                    regionCir = outline;
                    ho_ReducedImage.Dispose();
                    regionThre.Dispose();
                    regionClose.Dispose();
                    regionConn.Dispose();
                    die.Dispose();
                    missing.Dispose();
                    missingConn.Dispose();
                    regionSel.Dispose();
                }
                regionPlaced.Dispose();
                result = true;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindChipError Error:" + ex.ToString());
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }

        /// <summary>
        /// Searches one template inside the part with the settings of matchInfo. Returns false when
        /// the template is not found with the required score.
        /// </summary>
        private bool FindOffsetModel(HImage image, HRegion part, HShapeModel model, MatchInfo matchInfo, out double row, out double column, out double angle)
        {
            row = 0;
            column = 0;
            angle = 0;
            HImage partImage = image.ReduceDomain(part);
            // As in the region match of SmallInfoMap: degrees to radians, angleEnd as the extent,
            // minScore as a percentage.
            partImage.FindShapeModel(model, new HTuple(matchInfo.angleStart).TupleRad(), new HTuple(matchInfo.angleEnd).TupleRad(),
                matchInfo.minScore / 100, 1, matchInfo.overLap, "least_squares", matchInfo.numLevels, matchInfo.greediness,
                out HTuple mrow, out HTuple mcolumn, out HTuple mangle, out HTuple mscore);
            bool found = mrow.TupleLength() > 0;
            if (found)
            {
                row = mrow[0].D;
                column = mcolumn[0].D;
                angle = mangle[0].D;
            }
            partImage.Dispose();
            mrow.Dispose(); mcolumn.Dispose(); mangle.Dispose(); mscore.Dispose();
            return found;
        }

        //偏移检查
        public bool FindOffsetDefect(LocOffsetInfo defect, HRegion regionTrans, HImage image1, HImage image2, HShapeModel[][] models, int partIndex, out DefectData defectData)
        {
            // true only when this part is judged defective, which stops the caller's part loop
            // with this defectData kept; a part that passes or cannot be judged returns false.
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            try
            {
                // models[0] holds the small templates (matchInfo1) and models[1] the big ones
                // (matchInfo2), one per part; ModelInfos1/2 hold their taught poses in the same
                // order. A part without both templates and both poses is not checked.
                int p = partIndex - 1;
                HShapeModel model1 = null, model2 = null;
                if (models != null && models.Length >= 2 && p >= 0)
                {
                    if (models[0] != null && models[0].Length > p) model1 = models[0][p];
                    if (models[1] != null && models[1].Length > p) model2 = models[1][p];
                }
                if (model1 != null && model2 != null && defect.ModelInfos1 != null && defect.ModelInfos1.Count > p
                    && defect.ModelInfos2 != null && defect.ModelInfos2.Count > p)
                {
                    ModelInfo ref1 = defect.ModelInfos1[p];
                    ModelInfo ref2 = defect.ModelInfos2[p];
                    bool found1 = FindOffsetModel(image1, regionTrans, model1, defect.matchInfo1, out double row1, out double col1, out double angle1);
                    bool found2 = FindOffsetModel(image2, regionTrans, model2, defect.matchInfo2, out double row2, out double col2, out double angle2);
                    if (!found1 || !found2)
                    {
                        // A template missing from its part means the part is absent or off by
                        // more than the search allows.
                        defectData.funtype = !found1 ? "模板1未找到" : "模板2未找到";
                        defectData.DefectCount = 1;
                        if (AppCfg.Cfg.showTest)
                        {
                            defectData.TransRegion = regionTrans.Clone();
                            AddWholeFlawInfo(defectData, regionTrans, defectData.funtype, defect.imgchannel);
                        }
                        defectData.Found = true;
                        result = true;
                    }
                    else
                    {
                        // The small template's position relative to the big one, turned back by
                        // the big template's rotation since teaching, so a die that only turned
                        // as a whole shows no offset. useZeroAngle leaves it unturned.
                        double dr = row1 - row2;
                        double dc = col1 - col2;
                        double theta = defect.useZeroAngle ? 0 : angle2 - ref2.ModelAngle;
                        double drTurned = Math.Cos(theta) * dr + Math.Sin(theta) * dc;
                        double dcTurned = -Math.Sin(theta) * dr + Math.Cos(theta) * dc;
                        double rowOff = drTurned - (ref1.ModelRow - ref2.ModelRow);
                        double colOff = dcTurned - (ref1.ModelColumn - ref2.ModelColumn);
                        double angleOff = defect.useZeroAngle ? 0 : new HTuple((angle1 - angle2) - (ref1.ModelAngle - ref2.ModelAngle)).TupleDeg().D;
                        // height, width and area carry the row, column and angle offsets, so
                        // ToString shows them.
                        defectData.height = Math.Round(rowOff, 2);
                        defectData.width = Math.Round(colOff, 2);
                        defectData.area = Math.Round(angleOff, 3);
                        // A limit of 0 or less leaves that direction unchecked.
                        string fault = "";
                        if (defect.rowOffMin > 0 && Math.Abs(rowOff) > defect.rowOffMin) fault = "行偏移";
                        else if (defect.colOffMin > 0 && Math.Abs(colOff) > defect.colOffMin) fault = "列偏移";
                        else if (defect.angleOffMin > 0 && Math.Abs(angleOff) > defect.angleOffMin) fault = "角度偏移";
                        if (fault != "")
                        {
                            defectData.funtype = fault;
                            defectData.DefectCount = 1;
                            if (AppCfg.Cfg.showTest)
                            {
                                defectData.TransRegion = regionTrans.Clone();
                                HXLDCont hXLDCont = model1.GetShapeModelContours(1);
                                HHomMat2D hom = new HHomMat2D();
                                hom.VectorAngleToRigid(0, 0, 0, row1, col1, angle1);
                                HXLDCont xldAff = hXLDCont.AffineTransContourXld(hom);
                                HRegion found = xldAff.GenRegionContourXld("filled");
                                defectData.DefectRegion = found.Union1();
                                AddFlawInfos(defectData, defectData.DefectRegion, regionTrans, fault, defect.imgchannel);
                                hXLDCont.Dispose();
                                xldAff.Dispose();
                                found.Dispose();
                            }
                            defectData.Found = true;
                            result = true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindOffsetDefect Error:" + ex.ToString());
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }

        //OCR
        public bool FindOcrDefect(OcrInfo defect, HOCRMlp ocrMlp, TransInfo transData, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            bool result = false;
            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();
            try
            {
                // The text is read upright: the image and region are turned about the match
                // point by the die's rotation since teaching. Without rotation no copy is made.
                double theta = transData.MatchAngle - transData.ModelAngle;
                bool turn = Math.Abs(theta) > 1e-6;
                HHomMat2D homUp = new HHomMat2D();
                homUp.VectorAngleToRigid(transData.MatchRow, transData.MatchCol, transData.MatchAngle, transData.MatchRow, transData.MatchCol, transData.ModelAngle);
                HRegion regionUp = turn ? regionTrans.AffineTransRegion(homUp, "nearest_neighbor") : regionTrans.Clone();
                HImage imageUp;
                if (turn)
                {
                    HImage imageReduce = image.ReduceDomain(regionTrans);
                    HImage imageTurned = imageReduce.AffineTransImage(homUp, "constant", "false");
                    imageUp = imageTurned.ReduceDomain(regionUp);
                    imageReduce.Dispose();
                    imageTurned.Dispose();
                }
                else
                {
                    imageUp = image.ReduceDomain(regionUp);
                }
                HRegion regionThre = imageUp.Threshold(defect.threDown, defect.threUp);
                // Fragments of one character are joined by a closeWidth x closeHeight dilation
                // only to group them; each character keeps its own thresholded pixels.
                HRegion regionDila = regionThre.DilationRectangle1(Math.Max(1, defect.closeWidth), Math.Max(1, defect.closeHeight));
                HRegion groups = regionDila.Connection();
                HRegion chars = new HRegion();
                int charCount = 0;
                for (int i = 1; i <= groups.CountObj(); i++)
                {
                    HRegion group = groups.SelectObj(i);
                    HRegion ch = group.Intersection(regionThre);
                    double length1 = 0, length2 = 0;
                    if ((double)ch.Area > 0)
                    {
                        ch.SmallestRectangle2(out double _, out double _, out double _, out length1, out length2);
                    }
                    // The size filter uses the half-lengths of the smallest rotated rectangle.
                    if ((double)ch.Area > 0 && length1 >= defect.rect2Length1Down && length1 <= defect.rect2Length1Up
                        && length2 >= defect.rect2Length2Down && length2 <= defect.rect2Length2Up)
                    {
                        HRegion concat = charCount == 0 ? ch.Clone() : chars.ConcatObj(ch);
                        chars.Dispose();
                        chars = concat;
                        charCount++;
                    }
                    ch.Dispose();
                    group.Dispose();
                }
                StringBuilder text = new StringBuilder();
                HRegion charsSorted = null;
                if (charCount > 0)
                {
                    // Reading order: left to right for horizontal text, top to bottom otherwise.
                    charsSorted = chars.SortRegion("first_point", "true", defect.ocrDirection ? "column" : "row");
                    if (ocrMlp != null)
                    {
                        for (int i = 1; i <= charsSorted.CountObj(); i++)
                        {
                            HRegion ch = charsSorted.SelectObj(i);
                            string c = ocrMlp.DoOcrMultiClassMlp(ch, imageUp, out HTuple confidence).S;
                            text.Append(c);
                            ch.Dispose();
                        }
                    }
                }
                defectData.ocr = text.ToString();
                defectData.DefectCount = charCount;
                // Without a classifier the text stays empty, so with checkStr on it differs from
                // any preset text.
                if (defect.checkStr && defectData.ocr != (defect.strOCR ?? ""))
                {
                    defectData.funtype = "OCR";
                    if (AppCfg.Cfg.showTest)
                    {
                        defectData.TransRegion = regionTrans.Clone();
                        HRegion shown;
                        if (charsSorted != null)
                        {
                            // Back from the upright frame onto the image.
                            HRegion charsUnion = charsSorted.Union1();
                            if (turn)
                            {
                                HHomMat2D homBack = new HHomMat2D();
                                homBack.VectorAngleToRigid(transData.MatchRow, transData.MatchCol, transData.ModelAngle, transData.MatchRow, transData.MatchCol, transData.MatchAngle);
                                shown = charsUnion.AffineTransRegion(homBack, "nearest_neighbor");
                                charsUnion.Dispose();
                            }
                            else
                            {
                                shown = charsUnion;
                            }
                        }
                        else
                        {
                            shown = regionTrans.Clone();
                        }
                        defectData.DefectRegion = shown;
                        FlawInfo flawInfo = new FlawInfo();
                        flawInfo.desc = "OCR:" + defectData.ocr;
                        flawInfo.CalFeatures(shown);
                        flawInfo.imgChannel = defect.imgchannel;
                        flawInfo.area_rate = AreaRate(shown, regionTrans);
                        defectData.flawInfos.Add(flawInfo);
                    }
                    defectData.Found = true;
                }
                charsSorted?.Dispose();
                chars.Dispose();
                groups.Dispose();
                regionDila.Dispose();
                regionThre.Dispose();
                imageUp.Dispose();
                regionUp.Dispose();
                result = true;
            }
            catch (System.Exception ex)
            {
                AppLog.Error("FindOcrDefect Error:" + ex.ToString());
            }
            defectData.ProcTime = t.GetTime();
            return result;
        }
    }
}
