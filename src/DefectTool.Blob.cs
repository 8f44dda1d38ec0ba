/*
 * Finds blob defects inside a region of interest of a HALCON image and reports them in a
 * DefectData. Two stages can run in turn. The first is a fixed-threshold stage using gray bands,
 * wrap-around gray bands, or chained RGB and HSV colour bands. The second compares the image with
 * a filtered reference built from itself. Each stage cleans its region with closing, opening,
 * connection and an eroded ROI, then applies count, area, area-ratio and summed-area rules in that
 * order. The first rule that fires fills defectResults, sets Found and funtype, frees its HALCON
 * objects and returns true, so later rules never run. Blobs can also be narrowed by shape
 * features, by mean gray against the ROI in other channels, by colour-space checks through
 * IsSpaceDefect, and by a neighbour gray test.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace NormeDor.Chip
{
    public partial class DefectTool
    {
        /// <summary>
        /// 静态Blob检测
        /// </summary>
        /// <param name="defect"></param>
        /// <param name="regionTrans"></param>
        /// <param name="regionBase"></param>
        /// <param name="image"></param>
        /// <param name="images"></param>
        /// <param name="defectData"></param>
        /// <param name="spaceImages"></param>
        /// <returns></returns>
        public bool FindBlobDefect(DefectInfo defect, HRegion regionTrans, HRegion regionBase, HImage image, List<HImage> images, out DefectData defectData, List<HImage> spaceImages = null, double RowCenter = 0, double ColCenter = 0, int imgSizeW = 0, int imgSizeH = 0)
        {
            // The result flag starts false and only the catch block sets it, so the method returns
            // false on every other path that reaches the end; each detection exit returns true
            // directly, and the outcome is also reported through defectData.Found.
            bool isFound = false;
            // A new DefectData is created on every call, so nothing carries over from an earlier
            // call. The out parameter is assigned before the try block so that the catch block can
            // still write Found into it.
            defectData = new DefectData();
            // tc1 times the whole call. Each exit copies its elapsed time into ProcTime, so the
            // recorded time ends at whichever rule fired.
            var tc1 = new TimeCount();
            // Reset starts the timer here, so ProcTime covers every step from this point to the
            // exit that reads it.
            tc1.Reset();
            try
            {
                // With showTest set, a clone of the ROI is stored, so the result holds its own
                // region object apart from regionTrans.
                if (AppCfg.Cfg.showTest)
                    defectData.TransRegion = regionTrans.Clone();

                // Only contrast value 0 maps to dark, and every other value maps to light. The
                // string feeds DynThreshold and VarThreshold in the function stage and picks the
                // filter order in the Gray mode.
                var contrast = defect.contrast == 0 ? "dark" : "light";

                int iWidth, iHeight;
                // The image size is used only by the Standard function mode, to check that the
                // ring around the ROI lies inside the image before gray values are read or written
                // there.
                image.GetImageSize(out iWidth, out iHeight);
                // All gray thresholds work on this copy, which is restricted to the ROI, so pixels
                // outside regionTrans can never enter regionTh. It is also the input of the
                // function stage, so it stays alive until one of the exits disposes it.
                HImage image_reduce = image.ReduceDomain(regionTrans);

                // This is the fixed-threshold stage. If none of its rules fires, control falls
                // through to the function stage below, which runs when funenable is set.
                if (defect.enabled)
                {
                    // regionTh starts as an empty region. Later bands can then be united into it,
                    // and a threshold type that adds nothing still leaves a valid region for the
                    // cleanup steps.
                    HRegion regionTh = new HRegion();
                    regionTh.GenEmptyRegion();
                    // c holds the band limits for the colour modes. It is read before the switch
                    // for every threshold type, so an empty colorPlus list throws here even in the
                    // gray modes, and the catch then reports the part as found.
                    var c = defect.colorPlus[0];
                    switch (defect.thresholdType)
                    {
                        // Plain gray mode thresholds up to three bands on image_reduce and unites
                        // them. A band takes part only when both of its limits are non-negative,
                        // so a negative limit switches that band off. Example: bands 0–40 and
                        // 220–255 select every ROI pixel that is at most 40 or at least 220.
                        case ThresholdType.普通:
                            if (defect.thresholddown >= 0 && defect.thresholdup >= 0)
                            {
                                // The empty start region is freed before the first band's result
                                // replaces it.
                                regionTh.Dispose();
                                regionTh = image_reduce.Threshold(defect.thresholddown, defect.thresholdup);
                            }

                            // Bands two and three are united into what the earlier bands found. A
                            // band that is switched off leaves the result unchanged.
                            if (defect.thresholddown2 >= 0 && defect.thresholdup2 >= 0)
                            {
                                HRegion r2th = image_reduce.Threshold(defect.thresholddown2, defect.thresholdup2);
                                var rtemp = regionTh.Union2(r2th);
                                regionTh.Dispose();
                                regionTh = rtemp;
                            }
                            if (defect.thresholddown3 >= 0 && defect.thresholdup3 >= 0)
                            {
                                HRegion r3th = image_reduce.Threshold(defect.thresholddown3, defect.thresholdup3);
                                var rtemp = regionTh.Union2(r3th);
                                regionTh.Dispose();
                                regionTh = rtemp;
                            }
                            break;
                        // Wrap-around mode: a band whose lower limit is above its upper limit
                        // selects both ends of the 0–255 scale. Example: down 200 with up 50 gives
                        // 0–50 united with 200–255, while down 50 with up 200 gives the plain band
                        // 50–200.
                        case ThresholdType.循环:
                            if (defect.thresholddown >= 0 && defect.thresholdup >= 0)
                            {
                                regionTh.Dispose();
                                if (defect.thresholddown > defect.thresholdup)
                                {
                                    // The lower tail from 0 to the upper limit and the upper tail
                                    // from the lower limit to 255 are thresholded separately and
                                    // then united.
                                    var r1th = image_reduce.Threshold(0, defect.thresholdup);
                                    var r2th = image_reduce.Threshold(defect.thresholddown, 255);
                                    regionTh.Dispose();
                                    regionTh = r1th.Union2(r2th);
                                    r1th.Dispose();
                                    r2th.Dispose();
                                }
                                else
                                {
                                    regionTh = image_reduce.Threshold(defect.thresholddown, defect.thresholdup);
                                }
                            }

                            // Band two follows the same wrap-around rule but is united with the
                            // region from band one instead of replacing it.
                            if (defect.thresholddown2 >= 0 && defect.thresholdup2 >= 0)
                            {
                                if (defect.thresholddown2 > defect.thresholdup2)
                                {
                                    // Both tails of band two are added to regionTh in two union
                                    // steps, and the intermediate union is freed afterwards.
                                    var r1th = image_reduce.Threshold(0, defect.thresholdup2);
                                    var r2th = image_reduce.Threshold(defect.thresholddown2, 255);
                                    var rtemp = regionTh.Union2(r1th);
                                    regionTh.Dispose();
                                    regionTh = rtemp.Union2(r2th);
                                    r1th.Dispose();
                                    r2th.Dispose();
                                    rtemp.Dispose();
                                }
                                else //正常流程
                                {
                                    var r2th = image_reduce.Threshold(defect.thresholddown2, defect.thresholdup2);
                                    var rtemp = regionTh.Union2(r2th);
                                    regionTh.Dispose();
                                    regionTh = rtemp;
                                    r2th.Dispose();
                                }
                            }
                            // Band three is added the same way, so regionTh ends as the union of
                            // every active band.
                            if (defect.thresholddown3 >= 0 && defect.thresholdup3 >= 0)
                            {
                                if (defect.thresholddown3 > defect.thresholdup3)
                                {
                                    var r1th = image_reduce.Threshold(0, defect.thresholdup3);
                                    var r2th = image_reduce.Threshold(defect.thresholddown3, 255);
                                    var rtemp = regionTh.Union2(r1th);
                                    regionTh.Dispose();
                                    regionTh = rtemp.Union2(r2th);
                                    r1th.Dispose();
                                    r2th.Dispose();
                                    rtemp.Dispose();
                                }
                                else //正常流程
                                {
                                    var r2th = image_reduce.Threshold(defect.thresholddown3, defect.thresholdup3);
                                    var rtemp = regionTh.Union2(r2th);
                                    regionTh.Dispose();
                                    regionTh = rtemp;
                                }
                            }
                            break;
                        // RGB mode thresholds spaceImages entries 1, 2 and 3 with the R, G and B
                        // limits of c. Each channel is restricted to the region found in the
                        // channel before it, so the result holds only pixels that lie inside all
                        // three bands. Entry 0 is not read here. A null or short spaceImages list
                        // throws, and the catch reports that as a defect.
                        case ThresholdType.颜色RGB:
                            var imageR = spaceImages[1].ReduceDomain(regionTrans);
                            var rTh = new HRegion();

                            // Each channel uses the same wrap-around rule as the cyclic gray mode.
                            // Example: R down 240 with up 10 selects 240–255 together with 0–10.
                            if (c.threDownR > c.threUpR)
                            {
                                var r1th = imageR.Threshold(c.threDownR, 255);
                                var r2th = imageR.Threshold(0, c.threUpR);
                                rTh = r1th.Union2(r2th);
                                r1th.Dispose();
                                r2th.Dispose();
                            }
                            else
                            {
                                rTh = imageR.Threshold(c.threDownR, c.threUpR);
                            }

                            // Restricting the G image to rTh chains the bands, so a pixel outside
                            // the R band can no longer be selected in G.
                            var imageG = spaceImages[2].ReduceDomain(rTh);
                            var gTh = new HRegion();
                            if (c.threDownG > c.threUpG)
                            {
                                var r1th = imageG.Threshold(c.threDownG, 255);
                                var r2th = imageG.Threshold(0, c.threUpG);
                                gTh = r1th.Union2(r2th);
                                r1th.Dispose();
                                r2th.Dispose();
                            }
                            else
                            {
                                gTh = imageG.Threshold(c.threDownG, c.threUpG);
                            }

                            // The B image is restricted to the region that passed both R and G.
                            var imageB = spaceImages[3].ReduceDomain(gTh);
                            var bTh = new HRegion();
                            if (c.threDownB > c.threUpB)
                            {
                                var r1th = imageB.Threshold(c.threDownB, 255);
                                var r2th = imageB.Threshold(0, c.threUpB);
                                bTh = r1th.Union2(r2th);
                                r1th.Dispose();
                                r2th.Dispose();
                            }
                            else
                            {
                                bTh = imageB.Threshold(c.threDownB, c.threUpB);
                            }

                            // The B result becomes regionTh, and every intermediate image and
                            // region of the chain is freed.
                            regionTh.Dispose();
                            regionTh = bTh;
                            imageR.Dispose();
                            rTh.Dispose();
                            imageG.Dispose();
                            gTh.Dispose();
                            imageB.Dispose();
                            break;
                        // HSV mode works like the RGB mode, using spaceImages entries 4, 5 and 6
                        // with the H, S and V limits. Each channel is restricted to the result of
                        // the one before. The wrap-around rule applies here too, so H down 230
                        // with up 20 selects 230–255 together with 0–20.
                        case ThresholdType.颜色HSV:
                            var imageH = spaceImages[4].ReduceDomain(regionTrans);
                            var hTh = new HRegion();

                            if (c.threDownH > c.threUpH)
                            {
                                var r1th = imageH.Threshold(c.threDownH, 255);
                                var r2th = imageH.Threshold(0, c.threUpH);
                                hTh = r1th.Union2(r2th);
                                r1th.Dispose();
                                r2th.Dispose();
                            }
                            else
                            {
                                hTh = imageH.Threshold(c.threDownH, c.threUpH);
                            }

                            // The S image is limited to the pixels that passed the H band.
                            var imageS = spaceImages[5].ReduceDomain(hTh);
                            var sTh = new HRegion();
                            if (c.threDownS > c.threUpS)
                            {
                                var r1th = imageS.Threshold(c.threDownS, 255);
                                var r2th = imageS.Threshold(0, c.threUpS);
                                sTh = r1th.Union2(r2th);
                                r1th.Dispose();
                                r2th.Dispose();
                            }
                            else
                            {
                                sTh = imageS.Threshold(c.threDownS, c.threUpS);
                            }

                            // The V image is limited to the pixels that passed both H and S.
                            var imageV = spaceImages[6].ReduceDomain(sTh);
                            var vTh = new HRegion();
                            if (c.threDownV > c.threUpV)
                            {
                                var r1th = imageV.Threshold(c.threDownV, 255);
                                var r2th = imageV.Threshold(0, c.threUpV);
                                vTh = r1th.Union2(r2th);
                                r1th.Dispose();
                                r2th.Dispose();
                            }
                            else
                            {
                                vTh = imageV.Threshold(c.threDownV, c.threUpV);
                            }

                            // The V result becomes regionTh, and the chain's images and regions
                            // are freed.
                            regionTh.Dispose();
                            regionTh = vTh;
                            imageH.Dispose();
                            hTh.Dispose();
                            imageS.Dispose();
                            sTh.Dispose();
                            imageV.Dispose();

                            break;
                        // Combined mode chains all six bands: R, G and B from entries 1–3, then H,
                        // S and V from entries 4–6. Each stage is restricted to the previous
                        // result, so a pixel must lie inside every one of the six bands to remain.
                        case ThresholdType.颜色Plus:
                            var imageRp = spaceImages[1].ReduceDomain(regionTrans);
                            var rTh1 = new HRegion();

                            if (c.threDownR > c.threUpR)
                            {
                                var r1th = imageRp.Threshold(c.threDownR, 255);
                                var r2th = imageRp.Threshold(0, c.threUpR);
                                rTh1 = r1th.Union2(r2th);
                                r1th.Dispose();
                                r2th.Dispose();
                            }
                            else
                            {
                                rTh1 = imageRp.Threshold(c.threDownR, c.threUpR);
                            }

                            var imageGp = spaceImages[2].ReduceDomain(rTh1);
                            var gTh1 = new HRegion();
                            if (c.threDownG > c.threUpG)
                            {
                                var r1th = imageGp.Threshold(c.threDownG, 255);
                                var r2th = imageGp.Threshold(0, c.threUpG);
                                gTh1 = r1th.Union2(r2th);
                                r1th.Dispose();
                                r2th.Dispose();
                            }
                            else
                            {
                                gTh1 = imageGp.Threshold(c.threDownG, c.threUpG);
                            }

                            var imageBp = spaceImages[3].ReduceDomain(gTh1);
                            var bTh1 = new HRegion();
                            if (c.threDownB > c.threUpB)
                            {
                                var r1th = imageBp.Threshold(c.threDownB, 255);
                                var r2th = imageBp.Threshold(0, c.threUpB);
                                bTh1 = r1th.Union2(r2th);
                                r1th.Dispose();
                                r2th.Dispose();
                            }
                            else
                            {
                                bTh1 = imageBp.Threshold(c.threDownB, c.threUpB);
                            }

                            // The H stage is restricted to the result of the three RGB bands,
                            // which links the two colour spaces into one chain.
                            var imageHp = spaceImages[4].ReduceDomain(bTh1);
                            var hTh1 = new HRegion();

                            if (c.threDownH > c.threUpH)
                            {
                                var r1th = imageHp.Threshold(c.threDownH, 255);
                                var r2th = imageHp.Threshold(0, c.threUpH);
                                hTh1 = r1th.Union2(r2th);
                                r1th.Dispose();
                                r2th.Dispose();
                            }
                            else
                            {
                                hTh1 = imageHp.Threshold(c.threDownH, c.threUpH);
                            }

                            var imageSp = spaceImages[5].ReduceDomain(hTh1);
                            var sTh1 = new HRegion();
                            if (c.threDownS > c.threUpS)
                            {
                                var r1th = imageSp.Threshold(c.threDownS, 255);
                                var r2th = imageSp.Threshold(0, c.threUpS);
                                sTh1 = r1th.Union2(r2th);
                                r1th.Dispose();
                                r2th.Dispose();
                            }
                            else
                            {
                                sTh1 = imageSp.Threshold(c.threDownS, c.threUpS);
                            }

                            var imageVp = spaceImages[6].ReduceDomain(sTh1);
                            var vTh1 = new HRegion();
                            if (c.threDownV > c.threUpV)
                            {
                                var r1th = imageVp.Threshold(c.threDownV, 255);
                                var r2th = imageVp.Threshold(0, c.threUpV);
                                vTh1 = r1th.Union2(r2th);
                                r1th.Dispose();
                                r2th.Dispose();
                            }
                            else
                            {
                                vTh1 = imageVp.Threshold(c.threDownV, c.threUpV);
                            }

                            // The final V result becomes regionTh, and all twelve intermediate
                            // objects of the chain are freed.
                            regionTh.Dispose();
                            regionTh = vTh1;
                            imageRp.Dispose();
                            rTh1.Dispose();
                            imageGp.Dispose();
                            gTh1.Dispose();
                            imageBp.Dispose();
                            imageHp.Dispose();
                            hTh1.Dispose();
                            imageSp.Dispose();
                            sTh1.Dispose();
                            imageVp.Dispose();

                            break;
                    }

                    // With filterBorder set, only connected pieces that touch the ROI outline are
                    // kept. The outline of regionTrans is turned into a contour and then back into
                    // a thin region along that contour. A piece whose minimum distance to this
                    // line is 0 touches or crosses it and is kept; every other piece is dropped.
                    // The Area check skips this work when nothing was thresholded.
                    if (defect.filterBorder && regionTh.Area > 0)
                    {
                        var br = regionTrans.GenContourRegionXld("border");
                        var brContour = br.GenRegionContourXld("margin");
                        // Union1 merges the outline into one region, so each piece needs only a
                        // single distance call.
                        brContour = brContour.Union1();
                        var conns = regionTh.Connection();
                        int cNum = conns.CountObj();
                        var filterConn = new HRegion();
                        filterConn.GenEmptyRegion();
                        // cNum is above 0 whenever the area was, so this guard only matters for an
                        // empty connection result.
                        if (cNum > 0)
                        {
                            // HALCON object indices start at 1, so the loop runs from 1 to cNum
                            // inclusive.
                            for (int j = 1; j <= cNum; j++)
                            {
                                var connB = conns.SelectObj(j);
                                var row2 = new HTuple();
                                var column2 = new HTuple();
                                HTuple row_all = new HTuple();
                                HTuple clumn_all = new HTuple();
                                // Only the minimum distance is used. The closest-point outputs are
                                // freed right after the comparison.
                                var Dist = (double)connB.DistanceRrMin(brContour, out row2, out column2, out row_all, out clumn_all);
                                // A distance of 0 means the piece touches or overlaps the outline
                                // line.
                                if (Dist == 0)
                                {
                                    filterConn = filterConn.ConcatObj(connB);
                                }

                                // Each selected piece and its distance outputs are freed inside
                                // the loop, so memory use does not build up over many pieces.
                                connB.Dispose();
                                row2.Dispose();
                                column2.Dispose();
                                row_all.Dispose();
                                clumn_all.Dispose();
                            }
                        }

                        regionTh.Dispose();
                        // Union1 turns the kept pieces back into one region. If no piece touched
                        // the outline, regionTh is now empty and the later rules find nothing.
                        regionTh = filterConn.Union1();

                        br.Dispose();
                        brContour.Dispose();
                        conns.Dispose();
                        filterConn.Dispose();
                    }

                    // Closing runs before opening. Closing with radius closevalue first joins
                    // nearby pixels and fills small gaps, then opening with radius openvalue
                    // removes specks thinner than its disk. A value of 0 or less skips that step.
                    if (defect.closevalue > 0)
                    {
                        var add = regionTh.ClosingCircle(defect.closevalue);
                        regionTh.Dispose();
                        regionTh = add;
                    }

                    if (defect.openvalue > 0)
                    {
                        var add = regionTh.OpeningCircle(defect.openvalue);
                        regionTh.Dispose();
                        regionTh = add;
                    }

                    // Connection splits the region into separate blobs. Every later rule counts,
                    // selects and measures these blobs one by one, so this step must come before
                    // them.
                    var r = regionTh.Connection();
                    regionTh.Dispose();
                    regionTh = r;

                    // With erovalue1 set, blob pixels near the ROI edge are removed. The ROI is
                    // eroded by a disk of radius erovalue1 + 0.5 and intersected with the blobs.
                    // Example: erovalue1 3 uses radius 3.5 and drops a band about 3 pixels wide
                    // along the inside of the ROI outline.
                    if (defect.erovalue1 > 0)
                    {
                        var rEr = regionTrans.ErosionCircle(defect.erovalue1 + 0.5);
                        // In showTest mode the eroded ROI is handed to the result for display
                        // instead of being freed.
                        if (AppCfg.Cfg.showTest)
                            defectData.TransRegionEro = rEr;
                        var rsub3 = regionTh.Intersection(rEr);
                        regionTh.Dispose();
                        // Intersecting with the eroded ROI can cut a blob into parts, so the
                        // result is split into blobs again.
                        regionTh = rsub3.Connection();
                        rsub3.Dispose();
                    }

                    // With showTest set, every blob that survived the cleanup is recorded as a
                    // pre-flaw with its features and its share of the base area, before any rule
                    // filters it. area_rate is truncated to a whole percent: 300 pixels of a
                    // 10000-pixel base give 3, and 150 of 20000 give 0.
                    if (AppCfg.Cfg.showTest)
                    {
                        for (int j = 1; j <= regionTh.CountObj(); j++)
                        {
                            var flaw = new PreFlawInfo();
                            flaw.desc = "静态";
                            var rgn = regionTh.SelectObj(j);
                            flaw.CalFeatures(rgn);
                            flaw.imgChannel = defect.imgchannel;
                            flaw.area_rate = (int)((double)rgn.Area / (double)regionBase.Area * 100);
                            defectData.preFlawInfos.Add(flaw);
                            rgn.Dispose();
                        }
                    }

                    // Count rule: blobs of at least num1area pixels are counted. Without
                    // num1Reverse the part is found when the count exceeds num1; with num1Reverse
                    // it is found when the count is at most num1. Example: num1 3 with four large
                    // blobs fires normally, and with num1Reverse the rule fires for 0 to 3 blobs.
                    // Any other case falls through to the area rules.
                    int regionNum = 0;
                    if (defect.num1 > 0)
                    {
                        // The upper limit 99999999 leaves only the lower area limit num1area in
                        // effect.
                        var regionFwhite = regionTh.SelectShape("area", "and", defect.num1area, 99999999);
                        regionNum = regionFwhite.CountObj();
                        if (regionNum > defect.num1 && !defect.num1Reverse)
                        {
                            // Union1 merges all counted blobs, so one box can enclose them.
                            var rione = regionFwhite.Union1();

                            // The smallest axis-parallel rectangle of the union gives the result
                            // box in image coordinates.
                            rione.SmallestRectangle1(out int r1, out int c1, out int r2, out int c2);
                            // GetCropPoints receives that box together with the center and size
                            // parameters. Its four outputs are stored as the crop coordinates.
                            GetCropPoints(r1, c1, r2, c2, RowCenter, ColCenter, imgSizeW, imgSizeH, out int Row1, out int Column1, out int Row2, out int Column2);
                            // Row1 through Column2 take the crop coordinates, and ImageRow1
                            // through ImageColumn2 keep the raw image rectangle.
                            defectData.defectResults.Add(new DefectResult() { Row1 = Row1, Column1 = Column1, Row2 = Row2, Column2 = Column2,
                                ImageRow1 = r1, ImageRow2 =r2, ImageColumn1 = c1 , ImageColumn2 = c2
                            });
                            rione.Dispose();
                            rione = null;

                            // defectData.area receives the length of the area tuple. That length
                            // equals the number of blobs in regionTh, not a pixel area.
                            var f = regionTh.RegionFeatures("area");
                            defectData.area = f.TupleLength();

                            // DefectCount is the number of blobs that reached num1area.
                            defectData.DefectCount = regionNum;

                            if (AppCfg.Cfg.showTest)
                            {
                                var flaw = new FlawInfo();
                                flaw.desc = "静态个数";
                                // The flaw record measures the union of the counted blobs and
                                // stores their count in num.
                                var rione2 = regionFwhite.Union1();
                                flaw.CalFeatures(rione2);
                                flaw.num = regionNum;
                                flaw.area_rate = (int)((double)rione2.Area / (double)regionBase.Area * 100);
                                flaw.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flaw);
                                rione2.Dispose();
                            }

                            defectData.ProcTime = tc1.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态个数";

                            // Early exits free the HALCON objects they own before returning,
                            // because no later code in the method will reach them.
                            regionFwhite.Dispose();
                            regionFwhite = null;
                            regionTh.Dispose();
                            regionTh = null;
                            image_reduce.Dispose();
                            image_reduce = null;
                            f.Dispose();
                            f = null;
                            return true;
                        }
                        else if (regionNum <= defect.num1 && defect.num1Reverse)
                        {
                            if (AppCfg.Cfg.showTest)
                            {
                                var flaw = new FlawInfo();
                                flaw.desc = "静态个数";
                                flaw.num = regionNum;
                                flaw.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flaw);
                            }

                            defectData.ProcTime = tc1.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态个数取反";
                            regionFwhite.Dispose();
                            regionFwhite = null;
                            regionTh.Dispose();
                            regionTh = null;
                            image_reduce.Dispose();
                            image_reduce = null;
                            return true;
                        }
                        // Neither count exit fired, so the counted region is freed and the area
                        // rules run next.
                        regionFwhite.Dispose();
                        regionFwhite = null;
                    }
                    // rfResult and rrc1 are shared by the area, area-ratio and summed-area rules
                    // below. rrc1 collects the 1-based indices of blobs to keep and is reset
                    // before each new selection.
                    HRegion rfResult = new HRegion();
                    HTuple rrc1 = new HTuple();
                    // The area rule is active when area is at least 0 with areaReverse, or above 0
                    // without it. So with areaReverse, an area limit of 0 still enables the rule.
                    if (defect.area >= 0 && defect.areaReverse || defect.area > 0 && !defect.areaReverse)
                    {
                        // Connection on the already split regionTh gives a fresh set of blobs that
                        // rfResult owns and may free.
                        rfResult = regionTh.Connection();
                        // Only blobs whose area lies between area and areaUp take part in this
                        // rule.
                        var rf1 = rfResult.SelectShape("area", "and", defect.area, defect.areaUp);
                        rfResult.Dispose();
                        rfResult = rf1;
                        regionNum = rfResult.CountObj();
                        if (regionNum > 0)
                        {
                            // Any-feature mode keeps a blob as soon as one enabled feature lies
                            // inside its limits. flagtemp stops later checks from adding the same
                            // index twice. If no feature is enabled, no index is added for any
                            // blob.
                            if (defect.Condition == ConditionType.满足任意一个)
                            {
                                for (int j = 1; j <= regionNum; j++)
                                {
                                    var rone = rfResult.SelectObj(j);
                                    // The tuple lists the feature names in a fixed order, and the
                                    // feature reads below depend on that order. A name that is
                                    // added or moved must be matched in those reads.
                                    HTuple area = new HTuple();
                                    area.Dispose();
                                    area[0] = "area";
                                    area[1] = "circularity";
                                    area[2] = "width";
                                    area[3] = "height";
                                    area[4] = "roundness";
                                    area[5] = "compactness";
                                    area[6] = "convexity";
                                    area[7] = "rectangularity";
                                    area[8] = "rect2_len1";
                                    area[9] = "rect2_len2";
                                    area[10] = "holes_num";
                                    area[11] = "area_holes";
                                    area[12] = "dist_deviation";
                                    area[13] = "rect2_phi";
                                    // One RegionFeatures call returns all 14 values in list order;
                                    // feature[0] is the area.
                                    var feature = rone.RegionFeatures(area);
                                    var circularity = (double)feature[1];
                                    var width = (double)feature[2];
                                    var height = (double)feature[3];
                                    var roundness = (double)feature[4];
                                    var compactness = (double)feature[5];
                                    var convexity = (double)feature[6];
                                    var rectangularity = (double)feature[7];
                                    var rect2_len1 = (double)feature[8];
                                    var rect2_len2 = (double)feature[9];
                                    // rect2_rate is the long half-length of the smallest rotated
                                    // enclosing rectangle divided by the short one. For a 40 by 10
                                    // rectangle this is 20 / 5 = 4.
                                    var rect2_rate = rect2_len1 / rect2_len2;
                                    var holes_num = (double)feature[10];
                                    var area_holes = (double)feature[11];
                                    var dist_deviation = (double)feature[12];
                                    var skeleton = 0.0;
                                    var rect2_angle = (double)feature[13];
                                    // The pixel count of the blob's skeleton serves as its length
                                    // measure.
                                    HRegion region2 = rone.Skeleton();
                                    skeleton = region2.Area[0];
                                    region2.Dispose();
                                    // HALCON returns rect2_phi in radians. TupleDeg converts it,
                                    // so the angle limits are compared in degrees.
                                    rect2_angle = new HTuple(rect2_angle).TupleDeg()[0].D;

                                    // Checks run in order: circularity, roundness, compactness,
                                    // convexity, rectangularity, both lengths, ratio, hole count,
                                    // hole area, deviation, skeleton and angle. The first hit ends
                                    // the search for this blob.
                                    bool flagtemp = false;
                                    if (!flagtemp && circularity >= defect.CircularityDown && circularity <= defect.CircularityUp && defect.CircularityEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && roundness >= defect.RoundnessDown && roundness <= defect.RoundnessUp && defect.RoundnessEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && compactness >= defect.CompactnessDown && compactness <= defect.CompactnessUp && defect.CompactnessEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && convexity >= defect.ConvextyDown && convexity <= defect.ConvextyUp && defect.ConvextyEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && rectangularity >= defect.RectangularityDown && rectangularity <= defect.RectangularityUp && defect.RectangularityEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && rect2_len1 >= defect.Rect2_len1Down && rect2_len1 <= defect.Rect2_len1Up && defect.Rect2_len1Enable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && rect2_len2 >= defect.Rect2_len2Down && rect2_len2 <= defect.Rect2_len2Up && defect.Rect2_len2Enable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && rect2_rate >= defect.Rect2_rateDown && rect2_rate <= defect.Rect2_rateUp && defect.Rect2_rateEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && holes_num >= defect.HolenumDown && holes_num <= defect.HolenumUp && defect.HolenumEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && area_holes >= defect.HoleAreaDown && area_holes <= defect.HoleAreaUp && defect.HoleAreaEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && dist_deviation >= defect.Dis_devDown && dist_deviation <= defect.Dis_devUp && defect.Dis_devEnabled)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && skeleton >= defect.SkeletonDown && skeleton <= defect.SkeletonUp && defect.SkeletonEnabled)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && rect2_angle >= defect.Rect2_angleDown && rect2_angle <= defect.Rect2_angleUp && defect.Rect2_angleEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }
                                    // The per-blob region, the name tuple and the feature tuple
                                    // are freed on each pass of the loop.
                                    rone.Dispose(); area.Dispose(); feature.Dispose();
                                }
                                // SelectObj picks the blobs at the collected indices. Connection
                                // splits them again, so the count below sees single blobs.
                                var rtemp = rfResult.SelectObj(rrc1);
                                rfResult.Dispose();
                                rfResult = rtemp.Connection();
                                rtemp.Dispose();
                            }
                            else if (defect.Condition == ConditionType.满足所有)
                            {
                                // All-features mode keeps a blob only if every enabled feature
                                // lies within its limits. A disabled feature always passes, so
                                // with nothing enabled every blob is kept.
                                for (int j = 1; j <= regionNum; j++)
                                {
                                    var rone = rfResult.SelectObj(j);
                                    HTuple area = new HTuple();
                                    area.Dispose();
                                    area[0] = "area";
                                    area[1] = "circularity";
                                    area[2] = "width";
                                    area[3] = "height";
                                    area[4] = "roundness";
                                    area[5] = "compactness";
                                    area[6] = "convexity";
                                    area[7] = "rectangularity";
                                    area[8] = "rect2_len1";
                                    area[9] = "rect2_len2";
                                    area[10] = "holes_num";
                                    area[11] = "area_holes";
                                    area[12] = "dist_deviation";
                                    area[13] = "rect2_phi";
                                    var feature = rone.RegionFeatures(area);
                                    var circularity = (double)feature[1];
                                    var width = (double)feature[2];
                                    var height = (double)feature[3];
                                    var roundness = (double)feature[4];
                                    var compactness = (double)feature[5];
                                    var convexity = (double)feature[6];
                                    var rectangularity = (double)feature[7];
                                    var rect2_len1 = (double)feature[8];
                                    var rect2_len2 = (double)feature[9];
                                    double rect2_rate;
                                    var holes_num = (double)feature[10];
                                    var area_holes = (double)feature[11];
                                    var dist_deviation = (double)feature[12];
                                    var skeleton = 0.0;
                                    var rect2_angle = (double)feature[13];
                                    HRegion regiontemp = rone.Skeleton();
                                    skeleton = regiontemp.Area[0];
                                    regiontemp.Dispose();
                                    rect2_angle = new HTuple(rect2_angle).TupleDeg()[0].D;
                                    // The ratio is computed after the skeleton here. It is the
                                    // same quantity as in the any-feature branch.
                                    rect2_rate = rect2_len1 / rect2_len2;
                                    // Each bracket reads as in range and enabled, or not enabled.
                                    // The last five brackets leave the Enable term out of their
                                    // first half, which gives the same result because the
                                    // not-enabled half covers the other case.
                                    if ((circularity >= defect.CircularityDown && circularity <= defect.CircularityUp && defect.CircularityEnable || !defect.CircularityEnable) &&
                                        (roundness >= defect.RoundnessDown && roundness <= defect.RoundnessUp && defect.RoundnessEnable || !defect.RoundnessEnable) &&
                                        (compactness >= defect.CompactnessDown && compactness <= defect.CompactnessUp && defect.CompactnessEnable || !defect.CompactnessEnable) &&
                                        (convexity >= defect.ConvextyDown && convexity <= defect.ConvextyUp && defect.ConvextyEnable || !defect.ConvextyEnable) &&
                                        (rectangularity >= defect.RectangularityDown && rectangularity <= defect.RectangularityUp && defect.RectangularityEnable || !defect.RectangularityEnable) &&
                                        (rect2_len1 >= defect.Rect2_len1Down && rect2_len1 <= defect.Rect2_len1Up && defect.Rect2_len1Enable || !defect.Rect2_len1Enable) &&
                                        (rect2_len2 >= defect.Rect2_len2Down && rect2_len2 <= defect.Rect2_len2Up && defect.Rect2_len2Enable || !defect.Rect2_len2Enable) &&
                                        (rect2_rate >= defect.Rect2_rateDown && rect2_rate <= defect.Rect2_rateUp && defect.Rect2_rateEnable || !defect.Rect2_rateEnable) &&
                                        (holes_num >= defect.HolenumDown && holes_num <= defect.HolenumUp || !defect.HolenumEnable) &&
                                        (area_holes >= defect.HoleAreaDown && area_holes <= defect.HoleAreaUp || !defect.HoleAreaEnable) &&
                                        (dist_deviation >= defect.Dis_devDown && dist_deviation <= defect.Dis_devUp || !defect.Dis_devEnabled) &&
                                        (skeleton >= defect.SkeletonDown && skeleton <= defect.SkeletonUp || !defect.SkeletonEnabled) &&
                                        (rect2_angle >= defect.Rect2_angleDown && rect2_angle <= defect.Rect2_angleUp || !defect.Rect2_angleEnable)
                                        )
                                    {
                                        // The index is added once, and only when every bracket
                                        // holds.
                                        rrc1 = rrc1.TupleConcat(j);
                                    }
                                    rone.Dispose(); area.Dispose(); feature.Dispose();
                                }
                                var rtemp = rfResult.SelectObj(rrc1);
                                rfResult.Dispose();
                                rfResult = rtemp.Connection();
                                rtemp.Dispose();
                            }
                        }

                        // The count is taken again because the shape filter can remove blobs. The
                        // gray checks below run on the blobs that remain.
                        regionNum = rfResult.CountObj();
                        rrc1 = new HTuple();
                        if (regionNum > 0)
                        {
                            for (int j = 1; j <= regionNum; j++)
                            {
                                var rone1 = rfResult.SelectObj(j);
                                // keep starts true, and each gray check can only clear it.
                                bool keep = true;

                                // Channel checks compare a blob's mean gray in another image of
                                // images with the mean gray of the whole ROI in that image.
                                // Channel n uses images[n-1] and is skipped when imgchannel equals
                                // n or when images has fewer than n entries. With a ROI mean of
                                // 100 and a logic value of 20, dark keeps blob means of at most
                                // 80, bright keeps at least 120, and equal keeps 80 to 120.
                                if (defect.logicType1 != LogicType.无条件 && defect.imgchannel != 1 && keep && images.Count >= 1)
                                {
                                    // Only the mean gray returned by Intensity is compared; the
                                    // deviation outputs play no part in the decision.
                                    var blobGray = rone1.Intensity(images[0], out double deviation);
                                    var areaGray = regionTrans.Intensity(images[0], out double deviation1);
                                    switch (defect.logicType1)
                                    {
                                        case LogicType.暗:
                                            // Dark: the blob fails when its mean is above the ROI
                                            // mean minus the logic value.
                                            if (blobGray > areaGray - defect.logicvalue1)
                                            {
                                                keep = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            // Bright: the blob fails when its mean is below the
                                            // ROI mean plus the logic value.
                                            if (blobGray < areaGray + defect.logicvalue1)
                                                keep = false;
                                            break;
                                        case LogicType.相等:
                                            // Equal: the blob fails when its mean lies outside the
                                            // ROI mean plus or minus the logic value.
                                            if (blobGray < areaGray - defect.logicvalue1 || blobGray > areaGray + defect.logicvalue1)
                                                keep = false;
                                            break;
                                    }
                                }

                                // Each later channel check runs only while keep is still true, so
                                // the first failing channel decides the result.
                                if (defect.logicType2 != LogicType.无条件 && defect.imgchannel != 2 && keep && images.Count >= 2)
                                {
                                    var blobGray = rone1.Intensity(images[1], out double deviation);
                                    var areaGray = regionTrans.Intensity(images[1], out double deviation1);
                                    switch (defect.logicType2)
                                    {
                                        case LogicType.暗:
                                            if (blobGray > areaGray - defect.logicvalue2)
                                            {
                                                keep = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (blobGray < areaGray + defect.logicvalue2)
                                                keep = false;
                                            break;
                                        case LogicType.相等:
                                            if (blobGray < areaGray - defect.logicvalue2 || blobGray > areaGray + defect.logicvalue2)
                                                keep = false;
                                            break;
                                    }
                                }

                                // Channel 3 reads images[2] and follows the same three rules,
                                // using logicvalue3 as the margin.
                                if (defect.logicType3 != LogicType.无条件 && defect.imgchannel != 3 && keep && images.Count >= 3)
                                {
                                    var blobGray = rone1.Intensity(images[2], out double deviation);
                                    var areaGray = regionTrans.Intensity(images[2], out double deviation1);
                                    switch (defect.logicType3)
                                    {
                                        case LogicType.暗:
                                            if (blobGray > areaGray - defect.logicvalue3)
                                            {
                                                keep = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (blobGray < areaGray + defect.logicvalue3)
                                                keep = false;
                                            break;
                                        case LogicType.相等:
                                            if (blobGray < areaGray - defect.logicvalue3 || blobGray > areaGray + defect.logicvalue3)
                                                keep = false;
                                            break;
                                    }
                                }

                                // Channel 4 reads images[3] with logicvalue4. It is the last
                                // channel check before the colour-space entries.
                                if (defect.logicType4 != LogicType.无条件 && defect.imgchannel != 4 && keep && images.Count >= 4)
                                {
                                    var blobGray = rone1.Intensity(images[3], out double deviation);
                                    var areaGray = regionTrans.Intensity(images[3], out double deviation1);
                                    switch (defect.logicType4)
                                    {
                                        case LogicType.暗:
                                            if (blobGray > areaGray - defect.logicvalue4)
                                            {
                                                keep = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (blobGray < areaGray + defect.logicvalue4)
                                                keep = false;
                                            break;
                                        case LogicType.相等:
                                            if (blobGray < areaGray - defect.logicvalue4 || blobGray > areaGray + defect.logicvalue4)
                                                keep = false;
                                            break;
                                    }
                                }

                                // The colour space checks override keep. Each active entry sets
                                // keep to its own result, and the first true result ends the
                                // loop. With any active entry, the blob is therefore kept if at
                                // least one space check passes, even if a channel check above
                                // failed.
                                for (int z = 0; z < defect.SpaceLogics.Count; z++)
                                {
                                    // An entry is used only when its logic type is not 无条件 and
                                    // spaceImages is present with at least imageSpace entries.
                                    // imageSpace counts from 1, so entry k reads spaceImages[k -
                                    // 1].
                                    if (defect.SpaceLogics[z].logicType != LogicType.无条件 && spaceImages != null && spaceImages.Count >= (int)defect.SpaceLogics[z].imageSpace)
                                    {
                                        // IsSpaceDefect receives the blob, the ROI, the entry and
                                        // the chosen colour-space image, and its result replaces
                                        // keep.
                                        keep = IsSpaceDefect(rone1, regionTrans, defect.SpaceLogics[z], spaceImages[(int)defect.SpaceLogics[z].imageSpace - 1]);
                                        if (keep)
                                        {
                                            break;
                                        }
                                    }
                                }

                                // The indices of blobs that survived are collected, and their
                                // count becomes the new regionNum.
                                if (keep)
                                {
                                    rrc1 = rrc1.TupleConcat(j);
                                }

                                rone1.Dispose();
                                rone1 = null;
                            }

                            regionNum = rrc1.TupleLength();
                        }

                        // rfResult is narrowed to the blobs that passed the gray and colour
                        // checks.
                        var rtemp1 = rfResult.SelectObj(rrc1);
                        rfResult.Dispose();
                        rfResult = rtemp1;
                        // allll gathers the moved neighbour regions for the neighbour test. It
                        // stays an empty region when that test is off.
                        var allll = new HRegion();
                        allll.GenEmptyRegion();
                        if (regionNum > 0)
                        {
                            // Neighbour test: each blob is moved by OffSetValue across the nearest
                            // side of the ROI's bounding box, outward. The blob is kept only if
                            // the image's mean gray under the moved copy lies between
                            // NeiberThreDown and NeiberThreUp.
                            if (defect.NeiberEnabled)
                            {
                                // The ROI's bounding box gives the four sides that the blob
                                // centers are measured against.
                                regionTrans.SmallestRectangle1(out int Row11, out int Column11, out int Row21, out int Column21);
                                rrc1 = new HTuple();
                                for (int j = 1; j <= regionNum; j++)
                                {
                                    var rone2 = rfResult.SelectObj(j);
                                    // AreaCenter gives the blob's center of gravity, which is used
                                    // for the side distances.
                                    var area2 = rone2.AreaCenter(out double Row3, out double Column3);

                                    var rowdis = Math.Abs(Row3 - Row11);
                                    var rowdis2 = Math.Abs(Row3 - Row21);
                                    var coldis = Math.Abs(Column3 - Column11);
                                    var cold1is = Math.Abs(Column3 - Column21);

                                    // Sides are tested in the order left, right, top, bottom, and
                                    // only the first one within 10 pixels of the blob center is
                                    // used. Example: with the left column at 100 and a center at
                                    // column 105, the distance 5 selects the left side, and the
                                    // copy moves to column 105 minus OffSetValue.
                                    // VectorAngleToRigid with equal angles gives a pure
                                    // translation.
                                    HHomMat2D hom2d = new HHomMat2D();
                                    if (coldis < 10)
                                    {
                                        hom2d.VectorAngleToRigid(Row3, Column3, 0, Row3, Column3 - defect.OffSetValue, 0);
                                    }
                                    else if (cold1is < 10)
                                    {
                                        hom2d.VectorAngleToRigid(Row3, Column3, 0, Row3, Column3 + defect.OffSetValue, 0);
                                    }
                                    else if (rowdis < 10)
                                    {
                                        hom2d.VectorAngleToRigid(Row3, Column3, 0, Row3 - defect.OffSetValue, Column3, 0);
                                    }
                                    else if (rowdis2 < 10)
                                    {
                                        hom2d.VectorAngleToRigid(Row3, Column3, 0, Row3 + defect.OffSetValue, Column3, 0);
                                    }

                                    // nearest_neighbor keeps the moved copy on whole-pixel
                                    // positions.
                                    var rNeiber = rone2.AffineTransRegion(hom2d, "nearest_neighbor");
                                    // The gray value is read from the full input image, not the
                                    // ROI copy, so the moved copy can sample pixels outside the
                                    // ROI.
                                    var gray_2 = rNeiber.Intensity(image, out double deviation2);
                                    // The moved copy must fall inside the gray band for the blob
                                    // to stay. Example: a band of 0 to 60 keeps a blob whose
                                    // neighbour averages 45 and drops one that averages 70.
                                    if (gray_2 >= defect.NeiberThreDown && gray_2 <= defect.NeiberThreUp)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);

                                        // The first match is cloned instead of being added to the
                                        // empty start region, so allll never holds that empty
                                        // object.
                                        var alltemp = rrc1.TupleLength() == 1 ? rNeiber.Clone() : allll.ConcatObj(rNeiber);
                                        allll.Dispose();
                                        allll = alltemp;
                                    }
                                    rNeiber.Dispose();
                                    rone2.Dispose();
                                }
                                // Only blobs whose neighbour passed stay in rfResult, and
                                // regionNum counts them.
                                regionNum = rrc1.TupleLength();
                                var rtemp2 = rfResult.SelectObj(rrc1);
                                rfResult.Dispose();
                                rfResult = rtemp2;
                            }
                        }

                        // Area exit: without areaReverse, any remaining blob makes the part
                        // defective, and each blob gets its own result box.
                        if (regionNum > 0 && !defect.areaReverse)
                        {
                            // With ShowNeiber, the moved neighbour regions are reported in place
                            // of the blobs themselves.
                            if (defect.NeiberEnabled && defect.ShowNeiber)
                            {
                                rfResult = allll;
                            }
                            // The blob areas feed defectData.area in showTest mode.
                            var area = rfResult.RegionFeatures("area");

                            if (AppCfg.Cfg.showTest)
                            {
                                // area holds the largest blob area, and DefectRegion holds the
                                // union of the reported blobs. Both are set only in showTest mode.
                                defectData.area = area.TupleMax();
                                defectData.DefectRegion = rfResult.Union1();
                            }

                            // One DefectResult is added per blob, each with its own bounding
                            // rectangle and crop coordinates.
                            for (int j = 1; j <= rfResult.CountObj(); j++)
                            {
                                var rfResult1 = rfResult.SelectObj(j);
                                rfResult1.SmallestRectangle1(out int Row1, out int Column1, out int Row2, out int Column2);

                                // GetCropPoints receives each blob's box and the same center and
                                // size parameters as the count rule.
                                GetCropPoints(Row1, Column1, Row2, Column2, RowCenter, ColCenter, imgSizeW, imgSizeH, out int crop_Row1, out int crop_Column1, out int crop_Row2, out int crop_Column2);
                                defectData.defectResults.Add(new DefectResult()
                                {
                                    Row1 = crop_Row1,
                                    Column1 = crop_Column1,
                                    Row2 = crop_Row2,
                                    Column2 = crop_Column2,
                                    ImageRow1 = Row1,
                                    ImageRow2 = Row2,
                                    ImageColumn1 = Column1,
                                    ImageColumn2 = Column2
                                });

                                if (AppCfg.Cfg.showTest)
                                {
                                    var flaw = new FlawInfo();
                                    flaw.desc = "静态面积";
                                    var rt = rfResult.SelectObj(j);
                                    flaw.CalFeatures(rt);
                                    flaw.imgChannel = defect.imgchannel;
                                    flaw.area_rate = (int)((double)rt.Area / (double)regionBase.Area * 100);
                                    defectData.flawInfos.Add(flaw);
                                    rt.Dispose();
                                    rt = null;
                                }

                                rfResult1.Dispose();
                            }

                            image_reduce.Dispose();
                            image_reduce = null;
                            regionTh.Dispose();
                            regionTh = null;
                            // DefectCount is the number of blobs that passed every filter of the
                            // area rule.
                            defectData.DefectCount = regionNum;
                            defectData.ProcTime = tc1.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态面积";
                            rfResult.Dispose();
                            rfResult = null;
                            area.Dispose();
                            area = null;
                            return true;
                        }
                        else if (regionNum == 0 && defect.areaReverse)
                        {
                            if (AppCfg.Cfg.showTest)
                            {
                                HRegion r3 = new HRegion();
                                int num = regionTh.CountObj();
                                for (int j = 1; j <= num; j++)
                                {
                                    var flaw = new FlawInfo();
                                    flaw.desc = "静态面积取反";
                                    r3.Dispose();
                                    // r3 is freed and reselected on each pass, so only the last
                                    // blob remains to be freed after the loop.
                                    r3 = regionTh.SelectObj(j);
                                    flaw.CalFeatures(r3);
                                    flaw.imgChannel = defect.imgchannel;
                                    flaw.area_rate = (int)((double)r3.Area / (double)regionBase.Area * 100);
                                    defectData.flawInfos.Add(flaw);
                                }
                                r3.Dispose();

                            }

                            // The reversed area exit adds no result box, and DefectCount is set to
                            // 0.
                            image_reduce.Dispose();
                            image_reduce = null;
                            regionTh.Dispose();
                            regionTh = null;
                            defectData.DefectCount = regionNum;
                            defectData.ProcTime = tc1.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态面积取反";
                            rfResult.Dispose();
                            rfResult = null;
                            return true;
                        }
                    }

                    // Area-ratio rule: blobs of at least areaScalearea pixels are merged into one
                    // region. The part is defective when that merged area is at least areaScale
                    // percent of regionBase.Area. After Union1 and the final SelectShape, rfResult
                    // holds at most one region.
                    if (defect.areaScale > 0)
                    {
                        // areaScale, taken as a percentage, is turned into a pixel limit based on
                        // the area of regionBase.
                        double area = (double)(defect.areaScale / 100 * regionBase.Area);
                        // Blobs under areaScalearea pixels do not count toward the merged area.
                        var ffResult = regionTh.SelectShape("area", "and", defect.areaScalearea, 9999999);
                        var rfResult1 = ffResult.Union1();
                        rfResult = rfResult1.SelectShape("area", "and", area, 9999999);

                        regionNum = rfResult.CountObj();
                        // rrc1 is reset, so indices left over from the area rule cannot leak into
                        // this selection.
                        rrc1 = new HTuple();
                        if (regionNum > 0)
                        {
                            for (int j = 1; j <= regionNum; j++)
                            {
                                var rone1 = rfResult.SelectObj(j);
                                bool keep = true;

                                // These gray checks repeat the area-rule checks, now applied to
                                // the merged region.
                                if (defect.logicType1 != LogicType.无条件 && defect.imgchannel != 1 && keep && images.Count >= 1)
                                {
                                    var blobGray = rone1.Intensity(images[0], out double deviation);
                                    var areaGray = regionTrans.Intensity(images[0], out double deviation1);
                                    switch (defect.logicType1)
                                    {
                                        case LogicType.暗:
                                            if (blobGray > areaGray - defect.logicvalue1)
                                            {
                                                keep = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (blobGray < areaGray + defect.logicvalue1)
                                                keep = false;
                                            break;
                                        case LogicType.相等:
                                            if (blobGray < areaGray - defect.logicvalue1 || blobGray > areaGray + defect.logicvalue1)
                                                keep = false;
                                            break;
                                    }
                                }

                                if (defect.logicType2 != LogicType.无条件 && defect.imgchannel != 2 && keep && images.Count >= 2)
                                {
                                    var blobGray = rone1.Intensity(images[1], out double deviation);
                                    var areaGray = regionTrans.Intensity(images[1], out double deviation1);
                                    switch (defect.logicType2)
                                    {
                                        case LogicType.暗:
                                            if (blobGray > areaGray - defect.logicvalue2)
                                            {
                                                keep = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (blobGray < areaGray + defect.logicvalue2)
                                                keep = false;
                                            break;
                                        case LogicType.相等:
                                            if (blobGray < areaGray - defect.logicvalue2 || blobGray > areaGray + defect.logicvalue2)
                                                keep = false;
                                            break;
                                    }
                                }

                                if (defect.logicType3 != LogicType.无条件 && defect.imgchannel != 3 && keep && images.Count >= 3)
                                {
                                    var blobGray = rone1.Intensity(images[2], out double deviation);
                                    var areaGray = regionTrans.Intensity(images[2], out double deviation1);
                                    switch (defect.logicType3)
                                    {
                                        case LogicType.暗:
                                            if (blobGray > areaGray - defect.logicvalue3)
                                            {
                                                keep = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (blobGray < areaGray + defect.logicvalue3)
                                                keep = false;
                                            break;
                                        case LogicType.相等:
                                            if (blobGray < areaGray - defect.logicvalue3 || blobGray > areaGray + defect.logicvalue3)
                                                keep = false;
                                            break;
                                    }
                                }

                                if (defect.logicType4 != LogicType.无条件 && defect.imgchannel != 4 && keep && images.Count >= 4)
                                {
                                    var blobGray = rone1.Intensity(images[3], out double deviation);
                                    var areaGray = regionTrans.Intensity(images[3], out double deviation1);
                                    switch (defect.logicType4)
                                    {
                                        case LogicType.暗:
                                            if (blobGray > areaGray - defect.logicvalue4)
                                            {
                                                keep = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (blobGray < areaGray + defect.logicvalue4)
                                                keep = false;
                                            break;
                                        case LogicType.相等:
                                            if (blobGray < areaGray - defect.logicvalue4 || blobGray > areaGray + defect.logicvalue4)
                                                keep = false;
                                            break;
                                    }
                                }

                                // As in the area rule, the colour-space entries override keep.
                                for (int z = 0; z < defect.SpaceLogics.Count; z++)
                                {
                                    if (defect.SpaceLogics[z].logicType != LogicType.无条件 && spaceImages != null && spaceImages.Count >= (int)defect.SpaceLogics[z].imageSpace)
                                    {
                                        keep = IsSpaceDefect(rone1, regionTrans, defect.SpaceLogics[z], spaceImages[(int)defect.SpaceLogics[z].imageSpace - 1]);
                                        if (keep)
                                        {
                                            break;
                                        }
                                    }
                                }

                                if (keep)
                                {
                                    rrc1 = rrc1.TupleConcat(j);
                                }

                                rone1.Dispose();
                                rone1 = null;
                            }

                            regionNum = rrc1.TupleLength();
                        }
                        // Without areaScaleReverse, a passing merged region gives one result box
                        // from its bounding rectangle.
                        if (regionNum > 0 && !defect.areaScaleReverse)
                        {
                            // rfResult is narrowed to the passing index, so the box comes from the
                            // region that passed.
                            var rtemp = rfResult.SelectObj(rrc1);
                            rfResult.Dispose();
                            rfResult = rtemp;

                            var area2 = rfResult.RegionFeatures("area");
                            var rtemp2 = rfResult.Union1();

                            // The box encloses the merged region.
                            rtemp2.SmallestRectangle1(out int Row1, out int Column1, out int Row2, out int Column2);
                            GetCropPoints(Row1, Column1, Row2, Column2, RowCenter, ColCenter, imgSizeW, imgSizeH, out int crop_Row1, out int crop_Column1, out int crop_Row2, out int crop_Column2);
                            defectData.defectResults.Add(new DefectResult()
                            {
                                Row1 = crop_Row1,
                                Column1 = crop_Column1,
                                Row2 = crop_Row2,
                                Column2 = crop_Column2,
                                ImageRow1 = Row1,
                                ImageRow2 = Row2,
                                ImageColumn1 = Column1,
                                ImageColumn2 = Column2
                            });

                            rtemp2.Dispose();

                            if (AppCfg.Cfg.showTest)
                            {
                                var flaw = new FlawInfo();
                                flaw.desc = "静态面积比例";
                                var rtemp3 = rfResult.Union1();
                                flaw.CalFeatures(rtemp3);
                                flaw.imgChannel = defect.imgchannel;
                                flaw.area_rate = (int)((double)rtemp3.Area / (double)regionBase.Area * 100);
                                defectData.flawInfos.Add(flaw);
                                rtemp3.Dispose();
                                rtemp3 = null;
                            }

                            image_reduce.Dispose();
                            image_reduce = null;
                            regionTh.Dispose();
                            regionTh = null;
                            // DefectCount is 1 here, the number of passing merged regions.
                            defectData.DefectCount = regionNum;
                            defectData.ProcTime = tc1.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态面积比例";
                            rfResult.Dispose();
                            rfResult = null;
                            area2.Dispose();
                            area2 = null;
                            return true;
                        }
                        else if (regionNum == 0 && defect.areaScaleReverse)
                        {
                            // showTest records every blob of regionTh, as the reversed area exit
                            // does.
                            if (AppCfg.Cfg.showTest)
                            {
                                HRegion r3 = new HRegion();
                                int num = regionTh.CountObj();
                                for (int j = 1; j <= num; j++)
                                {
                                    var flaw = new FlawInfo();
                                    flaw.desc = "静态面积比例取反";
                                    r3.Dispose();
                                    r3 = regionTh.SelectObj(j);
                                    flaw.CalFeatures(r3);
                                    flaw.imgChannel = defect.imgchannel;
                                    flaw.area_rate = (int)((double)r3.Area / (double)regionBase.Area * 100);
                                    defectData.flawInfos.Add(flaw);
                                }
                                r3.Dispose();
                            }

                            image_reduce.Dispose();
                            image_reduce = null;
                            regionTh.Dispose();
                            regionTh = null;
                            defectData.ProcTime = tc1.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态面积比例取反";
                            rfResult.Dispose();
                            rfResult = null;
                            return true;
                        }
                        // The ratio rule did not fire, so its working regions are freed before the
                        // summed-area rule.
                        ffResult.Dispose();
                        ffResult = null;
                        rfResult1.Dispose();
                    }

                    // Summed-area rule: blobs of at least areaAddarea pixels are merged, and the
                    // merged area must lie between areaAdd and areaAddMax. The shape and gray
                    // checks then run on that merged region.
                    if (defect.areaAdd > 0)
                    {
                        // Blobs under areaAddarea pixels are left out of the sum.
                        var ffResult = regionTh.SelectShape("area", "and", defect.areaAddarea, 9999999);
                        var rfResult1 = ffResult.Union1();
                        // The region left over from the area rule is freed before rfResult is
                        // replaced.
                        rfResult.Dispose();
                        // Connected blobs do not overlap, so the merged area is their sum.
                        // Example: blobs of 40, 60 and 100 pixels merge to 200, which fires for
                        // areaAdd 150 and areaAddMax 500.
                        rfResult = rfResult1.SelectShape("area", "and", defect.areaAdd, defect.areaAddMax);
                        regionNum = rfResult.CountObj();
                        rrc1 = new HTuple();
                        if (regionNum > 0)
                        {
                            // The shape features are measured on the merged region as a whole.
                            if (defect.Condition == ConditionType.满足任意一个)
                            {
                                for (int j = 1; j <= regionNum; j++)
                                {
                                    var rone = rfResult.SelectObj(j);
                                    HTuple area = new HTuple();
                                    area.Dispose();
                                    area[0] = "area";
                                    area[1] = "circularity";
                                    area[2] = "width";
                                    area[3] = "height";
                                    area[4] = "roundness";
                                    area[5] = "compactness";
                                    area[6] = "convexity";
                                    area[7] = "rectangularity";
                                    area[8] = "rect2_len1";
                                    area[9] = "rect2_len2";
                                    area[10] = "holes_num";
                                    area[11] = "area_holes";
                                    area[12] = "dist_deviation";
                                    // This list has no rect2_phi, so neither the angle nor the
                                    // skeleton is checked in this rule.
                                    var feature = rone.RegionFeatures(area);
                                    var circularity = (double)feature[1];
                                    var width = (double)feature[2];
                                    var height = (double)feature[3];
                                    var roundness = (double)feature[4];
                                    var compactness = (double)feature[5];
                                    var convexity = (double)feature[6];
                                    var rectangularity = (double)feature[7];
                                    var rect2_len1 = (double)feature[8];
                                    var rect2_len2 = (double)feature[9];
                                    var rect2_rate = rect2_len1 / rect2_len2;
                                    var holes_num = (double)feature[10];
                                    var area_holes = (double)feature[11];
                                    var dist_deviation = (double)feature[12];

                                    // The same first-hit rule as in the area rule applies, without
                                    // the skeleton and angle checks.
                                    bool flagtemp = false;
                                    if (!flagtemp && circularity >= defect.CircularityDown && circularity <= defect.CircularityUp && defect.CircularityEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && roundness >= defect.RoundnessDown && roundness <= defect.RoundnessUp && defect.RoundnessEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }
                                    if (!flagtemp && compactness >= defect.CompactnessDown && compactness <= defect.CompactnessUp && defect.CompactnessEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }
                                    if (!flagtemp && convexity >= defect.ConvextyDown && convexity <= defect.ConvextyUp && defect.ConvextyEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }
                                    if (!flagtemp && rectangularity >= defect.RectangularityDown && rectangularity <= defect.RectangularityUp && defect.RectangularityEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }
                                    if (!flagtemp && rect2_len1 >= defect.Rect2_len1Down && rect2_len1 <= defect.Rect2_len1Up && defect.Rect2_len1Enable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }
                                    if (!flagtemp && rect2_len2 >= defect.Rect2_len2Down && rect2_len2 <= defect.Rect2_len2Up && defect.Rect2_len2Enable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && rect2_rate >= defect.Rect2_rateDown && rect2_rate <= defect.Rect2_rateUp && defect.Rect2_rateEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && holes_num >= defect.HolenumDown && holes_num <= defect.HolenumUp && defect.HolenumEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && area_holes >= defect.HoleAreaDown && area_holes <= defect.HoleAreaUp && defect.HoleAreaEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && dist_deviation >= defect.Dis_devDown && dist_deviation <= defect.Dis_devUp && defect.Dis_devEnabled)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }
                                    rone.Dispose(); area.Dispose(); feature.Dispose();
                                }
                                var rsel = rfResult.SelectObj(rrc1);
                                rfResult.Dispose();
                                rfResult = rsel;
                                // In any-feature mode the selection is split back into blobs, so
                                // the gray checks and DefectCount below work per blob. The
                                // all-features branch keeps the merged region whole.
                                var cntemp = rfResult.Connection();
                                rfResult.Dispose();
                                rfResult = cntemp;
                            }
                            else if (defect.Condition == ConditionType.满足所有)
                            {
                                // All-features mode on the merged region; disabled features pass.
                                for (int j = 1; j <= regionNum; j++)
                                {
                                    var rone = rfResult.SelectObj(j);
                                    HTuple area = new HTuple();
                                    area.Dispose();
                                    area[0] = "area";
                                    area[1] = "circularity";
                                    area[2] = "width";
                                    area[3] = "height";
                                    area[4] = "roundness";
                                    area[5] = "compactness";
                                    area[6] = "convexity";
                                    area[7] = "rectangularity";
                                    area[8] = "rect2_len1";
                                    area[9] = "rect2_len2";
                                    area[10] = "holes_num";
                                    area[11] = "area_holes";
                                    area[12] = "dist_deviation";
                                    var feature = rone.RegionFeatures(area);
                                    var circularity = (double)feature[1];
                                    var width = (double)feature[2];
                                    var height = (double)feature[3];
                                    var roundness = (double)feature[4];
                                    var compactness = (double)feature[5];
                                    var convexity = (double)feature[6];
                                    var rectangularity = (double)feature[7];
                                    var rect2_len1 = (double)feature[8];
                                    var rect2_len2 = (double)feature[9];
                                    var rect2_rate = rect2_len1 / rect2_len2;
                                    var holes_num = (double)feature[10];
                                    var area_holes = (double)feature[11];
                                    var dist_deviation = (double)feature[12];
                                    if ((circularity >= defect.CircularityDown && circularity <= defect.CircularityUp && defect.CircularityEnable || !defect.CircularityEnable) &&
                                    (roundness >= defect.RoundnessDown && roundness <= defect.RoundnessUp && defect.RoundnessEnable || !defect.RoundnessEnable) &&
                                    (compactness >= defect.CompactnessDown && compactness <= defect.CompactnessUp && defect.CompactnessEnable || !defect.CompactnessEnable) &&
                                    (convexity >= defect.ConvextyDown && convexity <= defect.ConvextyUp && defect.ConvextyEnable || !defect.ConvextyEnable) &&
                                    (rectangularity >= defect.RectangularityDown && rectangularity <= defect.RectangularityUp && defect.RectangularityEnable || !defect.RectangularityEnable) &&
                                    (rect2_len1 >= defect.Rect2_len1Down && rect2_len1 <= defect.Rect2_len1Up && defect.Rect2_len1Enable || !defect.Rect2_len1Enable) &&
                                    (rect2_len2 >= defect.Rect2_len2Down && rect2_len2 <= defect.Rect2_len2Up && defect.Rect2_len2Enable || !defect.Rect2_len2Enable) &&
                                    (rect2_rate >= defect.Rect2_rateDown && rect2_rate <= defect.Rect2_rateUp && defect.Rect2_rateEnable || !defect.Rect2_rateEnable) &&
                                    (holes_num >= defect.HolenumDown && holes_num <= defect.HolenumUp || !defect.HolenumEnable) &&
                                    (area_holes >= defect.HoleAreaDown && area_holes <= defect.HoleAreaUp || !defect.HoleAreaEnable) &&
                                    (dist_deviation >= defect.Dis_devDown && dist_deviation <= defect.Dis_devUp || !defect.Dis_devEnabled)
                                    )
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                    }
                                    rone.Dispose(); area.Dispose(); feature.Dispose();
                                }
                                var rsel = rfResult.SelectObj(rrc1);
                                rfResult.Dispose();
                                rfResult = rsel;
                            }
                        }

                        // The count is taken again after the shape filter, and rrc1 is cleared for
                        // the gray checks.
                        regionNum = rfResult.CountObj();
                        rrc1 = new HTuple();
                        if (regionNum > 0)
                        {
                            for (int j = 1; j <= regionNum; j++)
                            {
                                var rone1 = rfResult.SelectObj(j);
                                bool keep = true;

                                // The gray checks run on each remaining piece with the same
                                // channel rules as before.
                                if (defect.logicType1 != LogicType.无条件 && defect.imgchannel != 1 && keep && images.Count >= 1)
                                {
                                    var blobGray = rone1.Intensity(images[0], out double deviation);
                                    var areaGray = regionTrans.Intensity(images[0], out double deviation1);
                                    switch (defect.logicType1)
                                    {
                                        case LogicType.暗:
                                            if (blobGray > areaGray - defect.logicvalue1)
                                            {
                                                keep = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (blobGray < areaGray + defect.logicvalue1)
                                                keep = false;
                                            break;
                                        case LogicType.相等:
                                            if (blobGray < areaGray - defect.logicvalue1 || blobGray > areaGray + defect.logicvalue1)
                                                keep = false;
                                            break;
                                    }
                                }

                                if (defect.logicType2 != LogicType.无条件 && defect.imgchannel != 2 && keep && images.Count >= 2)
                                {
                                    var blobGray = rone1.Intensity(images[1], out double deviation);
                                    var areaGray = regionTrans.Intensity(images[1], out double deviation1);
                                    switch (defect.logicType2)
                                    {
                                        case LogicType.暗:
                                            if (blobGray > areaGray - defect.logicvalue2)
                                            {
                                                keep = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (blobGray < areaGray + defect.logicvalue2)
                                                keep = false;
                                            break;
                                        case LogicType.相等:
                                            if (blobGray < areaGray - defect.logicvalue2 || blobGray > areaGray + defect.logicvalue2)
                                                keep = false;
                                            break;
                                    }
                                }

                                if (defect.logicType3 != LogicType.无条件 && defect.imgchannel != 3 && keep && images.Count >= 3)
                                {
                                    var blobGray = rone1.Intensity(images[2], out double deviation);
                                    var areaGray = regionTrans.Intensity(images[2], out double deviation1);
                                    switch (defect.logicType3)
                                    {
                                        case LogicType.暗:
                                            if (blobGray > areaGray - defect.logicvalue3)
                                            {
                                                keep = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (blobGray < areaGray + defect.logicvalue3)
                                                keep = false;
                                            break;
                                        case LogicType.相等:
                                            if (blobGray < areaGray - defect.logicvalue3 || blobGray > areaGray + defect.logicvalue3)
                                                keep = false;
                                            break;
                                    }
                                }

                                if (defect.logicType4 != LogicType.无条件 && defect.imgchannel != 4 && keep && images.Count >= 4)
                                {
                                    var blobGray = rone1.Intensity(images[3], out double deviation);
                                    var areaGray = regionTrans.Intensity(images[3], out double deviation1);
                                    switch (defect.logicType4)
                                    {
                                        case LogicType.暗:
                                            if (blobGray > areaGray - defect.logicvalue4)
                                            {
                                                keep = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (blobGray < areaGray + defect.logicvalue4)
                                                keep = false;
                                            break;
                                        case LogicType.相等:
                                            if (blobGray < areaGray - defect.logicvalue4 || blobGray > areaGray + defect.logicvalue4)
                                                keep = false;
                                            break;
                                    }
                                }

                                // The colour-space entries again override the channel result for
                                // each piece.
                                for (int z = 0; z < defect.SpaceLogics.Count; z++)
                                {
                                    if (defect.SpaceLogics[z].logicType != LogicType.无条件 && spaceImages != null && spaceImages.Count >= (int)defect.SpaceLogics[z].imageSpace)
                                    {
                                        keep = IsSpaceDefect(rone1, regionTrans, defect.SpaceLogics[z], spaceImages[(int)defect.SpaceLogics[z].imageSpace - 1]);
                                        if (keep)
                                        {
                                            break;
                                        }
                                    }
                                }

                                if (keep)
                                {
                                    rrc1 = rrc1.TupleConcat(j);
                                }

                                rone1.Dispose();
                                rone1 = null;
                            }

                            regionNum = rrc1.TupleLength();
                        }

                        // Without areaAddReverse, any passing piece fires the rule, and one box
                        // covers the union of all passing pieces.
                        if (regionNum > 0 && !defect.areaAddReverse)
                        {
                            var rsel = rfResult.SelectObj(rrc1);
                            rfResult.Dispose();
                            rfResult = rsel;
                            var area2 = rfResult.RegionFeatures("area");
                            var rtemp2 = rfResult.Union1();

                            rtemp2.SmallestRectangle1(out int Row1, out int Column1, out int Row2, out int Column2);
                            GetCropPoints(Row1, Column1, Row2, Column2, RowCenter, ColCenter, imgSizeW, imgSizeH, out int crop_Row1, out int crop_Column1, out int crop_Row2, out int crop_Column2);
                            defectData.defectResults.Add(new DefectResult()
                            {
                                Row1 = crop_Row1,
                                Column1 = crop_Column1,
                                Row2 = crop_Row2,
                                Column2 = crop_Column2,
                                ImageRow1 = Row1,
                                ImageRow2 = Row2,
                                ImageColumn1 = Column1,
                                ImageColumn2 = Column2
                            });
                            rtemp2.Dispose();

                            if (AppCfg.Cfg.showTest)
                            {
                                var flaw = new FlawInfo();
                                flaw.desc = "静态面积累加";
                                var rtemp3 = rfResult.Union1();
                                flaw.CalFeatures(rtemp3);
                                flaw.imgChannel = defect.imgchannel;
                                flaw.area_rate = (int)((double)rtemp3.Area / (double)regionBase.Area * 100);
                                defectData.flawInfos.Add(flaw);
                                rtemp3.Dispose();
                                rtemp3 = null;
                            }

                            image_reduce.Dispose();
                            image_reduce = null;
                            regionTh.Dispose();
                            regionTh = null;
                            // DefectCount counts the passing pieces. This is 1 in all-features
                            // mode and can be more after the any-feature split.
                            defectData.DefectCount = regionNum;
                            defectData.ProcTime = tc1.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态面积累加";
                            rfResult.Dispose();
                            rfResult = null;
                            area2.Dispose();
                            area2 = null;
                            return true;
                        }
                        else if (regionNum == 0 && defect.areaAddReverse)
                        {
                            // In showTest mode the reversed exit records the union of whatever
                            // rfResult still holds.
                            if (AppCfg.Cfg.showTest)
                            {
                                var flaw = new FlawInfo();
                                flaw.desc = "静态面积累加取反";
                                var rtemp3 = rfResult.Union1();
                                flaw.CalFeatures(rtemp3);
                                flaw.imgChannel = defect.imgchannel;
                                flaw.area_rate = (int)((double)rtemp3.Area / (double)regionBase.Area * 100);
                                defectData.flawInfos.Add(flaw);
                                rtemp3.Dispose();
                            }

                            image_reduce.Dispose();
                            image_reduce = null;
                            regionTh.Dispose();
                            regionTh = null;
                            defectData.ProcTime = tc1.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态面积累加取反";
                            rfResult.Dispose();
                            rfResult = null;
                            return true;
                        }
                        // The summed rule did not fire, so its working regions are freed.
                        ffResult.Dispose();
                        ffResult = null;
                        rfResult1.Dispose();
                    }

                    // The threshold stage found nothing. Its regions are freed here, but
                    // image_reduce stays alive because the function stage below thresholds it.
                    regionTh.Dispose();
                    regionTh = null;
                    rfResult.Dispose();
                    rfResult = null;
                }
                // Function stage: the image is compared with a reference built from itself, so
                // slow gray changes across the ROI cancel out and local deviations remain. It runs
                // even when the threshold stage is off.
                if (defect.funenable)
                {
                    //添加函数功能
                    HImage m_DirImage = new HImage(), tempImageDirMax = new HImage(), tempMoinErosion = new HImage();
                    // The three images and region1 are created up front, so the disposals at every
                    // exit work whichever filter mode ran.
                    HRegion region1 = new HRegion();
                    // funtype selects how the reference, and with it region1, is built.
                    switch (defect.funtype)
                    {
                        //均值
                        case FunType.Mean:
                            // Mean: the reference is a matrixwidth by matrixheight mean filter.
                            // DynThreshold with light keeps pixels at least threfun above the
                            // reference, and with dark at least threfun below it. Example: with a
                            // reference of 100 and threfun 15, light marks pixels of 115 and
                            // above.
                            m_DirImage = image_reduce.MeanImage(defect.matrixwidth, defect.matrixheight);
                            region1 = image_reduce.DynThreshold(m_DirImage, defect.threfun, contrast);
                            break;
                        case FunType.Median:
                            // Median: the same comparison against a rectangular median filter,
                            // which keeps edges sharper than the mean filter.
                            m_DirImage = image_reduce.MedianRect(defect.matrixwidth, defect.matrixheight);
                            region1 = image_reduce.DynThreshold(m_DirImage, defect.threfun, contrast);
                            break;
                        case FunType.Gray:
                            // For a light contrast, an opening (erosion then dilation) removes
                            // bright spots smaller than the window, so the reference is the
                            // background and light flaws stand out. For a dark contrast, a closing
                            // does the same for dark spots.
                            if (contrast == "light")
                            {
                                tempMoinErosion = image_reduce.GrayErosionRect(defect.matrixwidth, defect.matrixheight);
                                m_DirImage = tempMoinErosion.GrayDilationRect(defect.matrixwidth, defect.matrixheight);
                            }
                            else
                            {
                                tempImageDirMax = image_reduce.GrayDilationRect(defect.matrixwidth, defect.matrixheight);
                                m_DirImage = tempImageDirMax.GrayErosionRect(defect.matrixwidth, defect.matrixheight);
                            }
                            region1 = image_reduce.DynThreshold(m_DirImage, defect.threfun, contrast);
                            break;
                        case FunType.Standard:
                            // Standard: VarThreshold judges each pixel against the mean and
                            // deviation of its matrixwidth by matrixheight window. So that pixels
                            // outside the ROI do not pull on windows at the ROI edge, a 10-pixel
                            // ring around the ROI is filled with the ROI's mean gray before the
                            // threshold.
                            var dilated = regionTrans.DilationCircle(10);
                            var ring = dilated.Difference(regionTrans);
                            // The ROI's mean gray is the fill value for the ring.
                            var fillGray = regionTrans.Intensity(image, out double deviation3);
                            // imageFilled covers the ROI plus the ring, so windows near the edge
                            // see the fill.
                            var imageFilled = image.ReduceDomain(dilated);
                            // GetRegionPoints lists the row and column of every ring pixel.
                            ring.GetRegionPoints(out HTuple row_all, out HTuple colum_all);
                            var ringGray = new HTuple();
                            bool ringFilled = false;
                            // The ring is filled only when all of its points lie inside the image,
                            // because gray access outside the image would fail.
                            if (row_all.TupleLength() >= 0 && row_all.TupleMax() < iHeight && colum_all.TupleMax() < iWidth && row_all.TupleMin() >= 0 && colum_all.TupleMin() >= 0)
                            {
                                // The ring's original gray values are read first, so the fill can
                                // be undone after the threshold.
                                ringGray = (HTuple)image.GetGrayval(row_all, colum_all);//备份原来的灰度值,主要是以免影响后续算法。提取strut图像时，要对ROI进行return操作,故改变了图像的定义域
                                int ringCount = row_all.TupleLength();
                                // The constant tuple holds one copy of the ROI mean per ring
                                // point.
                                var genConst = HTuple.TupleGenConst(ringCount, fillGray);
                                imageFilled.SetGrayval(row_all, colum_all, genConst);
                                ringFilled = true;
                            }
                            // The threshold is still limited to the ROI, and the ring only feeds
                            // the windows.
                            var imageFilledArea = imageFilled.ReduceDomain(regionTrans);
                            // StdDevScale 0.8 scales the local deviation, and threfun is the
                            // absolute minimum difference. VarThreshold uses the larger of the two
                            // as the required offset from the window mean.
                            region1 = imageFilledArea.VarThreshold((defect.matrixwidth), (defect.matrixheight), 0.8, defect.threfun, contrast);
                            // The saved gray values are written back, undoing the fill.
                            if (ringFilled)
                                imageFilled.SetGrayval(row_all, colum_all, ringGray);
                            dilated.Dispose();
                            dilated = null;
                            ring.Dispose();
                            ring = null;
                            imageFilled.Dispose();
                            imageFilled = null;
                            imageFilledArea.Dispose();
                            imageFilledArea = null;
                            break;
                        case FunType.Average:
                            // Average: a plain threshold around the ROI's mean gray. With dark
                            // contrast the range runs from 0 to the mean minus threfun, kept at
                            // least 1; otherwise it runs from the mean plus threfun to 255, capped
                            // at 255. Example: mean 120 and threfun 30 give 0–90 for dark and
                            // 150–255 for light.
                            var meanGray = regionTrans.Intensity(image, out double deviation);
                            var imageArea = image.ReduceDomain(regionTrans);
                            double min = 0, max = 255;
                            if (defect.contrast == DefectContrast.暗瑕疵)
                            {
                                min = 0;
                                max = meanGray - defect.threfun;
                                if (max <= 0)
                                    max = 1;
                            }
                            else
                            {
                                max = 255;
                                min = meanGray + defect.threfun;
                                if (min >= 255)
                                    min = 255;
                            }
                            // Threshold runs on the ROI copy and selects pixels between min and
                            // max.
                            region1 = imageArea.Threshold(min, max);
                            imageArea.Dispose();
                            break;
                    }
                    // Closing then opening clean region1, with the same radii and order as in the
                    // threshold stage.
                    if (defect.closevalue > 0)
                    {
                        HRegion addregion = region1.ClosingCircle(defect.closevalue);
                        region1.Dispose();
                        region1 = addregion;
                    }

                    if (defect.openvalue > 0)
                    {
                        HRegion addregion = region1.OpeningCircle(defect.openvalue);
                        region1.Dispose();
                        region1 = addregion;
                    }
                    // region1 is split into blobs for the rules below.
                    HRegion r1 = region1.Connection();
                    region1.Dispose();
                    region1 = r1;

                    // erovalue2 plays the role of erovalue1 for this stage, trimming a band along
                    // the inside of the ROI edge.
                    if (defect.erovalue2 > 0)
                    {
                        HRegion rEtans2 = regionTrans.ErosionCircle(defect.erovalue2 + 0.5);
                        if (AppCfg.Cfg.showTest)
                            defectData.TransRegionEro = rEtans2;
                        HRegion rsup2 = region1.Intersection(rEtans2);
                        region1.Dispose();
                        region1 = rsup2.Connection();
                        rsup2.Dispose();
                    }


                    // In showTest mode, every blob of this stage is recorded as a pre-flaw before
                    // the rules run.
                    if (AppCfg.Cfg.showTest)
                    {
                        for (int j = 1; j <= region1.CountObj(); j++)
                        {
                            var flaw = new PreFlawInfo();
                            flaw.desc = "动态";
                            var rgn = region1.SelectObj(j);
                            flaw.CalFeatures(rgn);
                            flaw.imgChannel = defect.imgchannel;
                            flaw.area_rate = (int)((double)rgn.Area / (double)regionBase.Area * 100);
                            defectData.preFlawInfos.Add(flaw);
                            rgn.Dispose();
                        }
                    }

                    // Count rule of this stage: the part is defective when more than num2 blobs
                    // reach num2area pixels. Unlike the threshold stage, there is no reversed
                    // form. Example: num2 2 fires with three such blobs but not with two.
                    int num = 0;
                    if (defect.num2 > 0)
                    {
                        var rfWhite2 = region1.SelectShape("area", "and", defect.num2area, 9999999);
                        num = rfWhite2.CountObj();
                        if (num > defect.num2)
                        {
                            var row2 = rfWhite2.RegionFeatures("area");
                            // As in the threshold stage, area receives the blob count, here of the
                            // counted blobs.
                            defectData.area = row2.TupleLength();

                            defectData.DefectCount = num;
                            // The box encloses the union of all counted blobs.
                            var rione = rfWhite2.Union1();
                            rione.SmallestRectangle1(out int Row1, out int Column1, out int Row2, out int Column2);
                            GetCropPoints(Row1, Column1, Row2, Column2, RowCenter, ColCenter, imgSizeW, imgSizeH, out int crop_Row1, out int crop_Column1, out int crop_Row2, out int crop_Column2);
                            defectData.defectResults.Add(new DefectResult()
                            {
                                Row1 = crop_Row1,
                                Column1 = crop_Column1,
                                Row2 = crop_Row2,
                                Column2 = crop_Column2,
                                ImageRow1 = Row1,
                                ImageRow2 = Row2,
                                ImageColumn1 = Column1,
                                ImageColumn2 = Column2
                            });

                            if (AppCfg.Cfg.showTest)
                            {
                                var flaw = new FlawInfo();
                                flaw.desc = "动态个数";
                                flaw.CalFeatures(rione);
                                flaw.num = num;
                                flaw.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flaw);
                            }


                            rione.Dispose();
                            rione = null;
                            // The three filter images are freed on this exit, whichever mode
                            // filled them.
                            defectData.ProcTime = tc1.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "动态个数";
                            image_reduce.Dispose();
                            image_reduce = null;
                            m_DirImage.Dispose();
                            m_DirImage = null;
                            tempImageDirMax.Dispose();
                            tempImageDirMax = null;
                            tempMoinErosion.Dispose();
                            tempMoinErosion = null;
                            region1.Dispose();
                            region1 = null;
                            rfWhite2.Dispose();
                            rfWhite2 = null;
                            row2.Dispose();
                            row2 = null;
                            return true;
                        }
                        rfWhite2.Dispose();
                        rfWhite2 = null;
                    }

                    // This stage declares its own rfResult and rrc1.
                    HRegion rfResult = new HRegion();
                    HTuple rrc1 = new HTuple();
                    // Area rule: blobs of at least areafun pixels pass the shape filter, and each
                    // remaining blob is reported. No gray, colour-space or neighbour checks apply
                    // in this stage.
                    if (defect.areafun > 0)
                    {
                        rfResult = region1.SelectShape("area", "and", defect.areafun, 9999999);
                        num = rfResult.CountObj();
                        if (num > 0)
                        {
                            if (defect.Condition == ConditionType.满足任意一个)
                            {
                                for (int j = 1; j <= num; j++)
                                {
                                    var rone = rfResult.SelectObj(j);
                                    HTuple area = new HTuple();
                                    area.Dispose();
                                    area[0] = "area";
                                    area[1] = "circularity";
                                    area[2] = "width";
                                    area[3] = "height";
                                    area[4] = "roundness";
                                    area[5] = "compactness";
                                    area[6] = "convexity";
                                    area[7] = "rectangularity";
                                    area[8] = "rect2_len1";
                                    area[9] = "rect2_len2";
                                    area[10] = "holes_num";
                                    area[11] = "area_holes";
                                    area[12] = "dist_deviation";
                                    // The same feature order as in the threshold stage, without
                                    // rect2_phi, so the skeleton and angle are not checked here.
                                    var feature = rone.RegionFeatures(area);
                                    var circularity = (double)feature[1];
                                    var width = (double)feature[2];
                                    var height = (double)feature[3];
                                    var roundness = (double)feature[4];
                                    var compactness = (double)feature[5];
                                    var convexity = (double)feature[6];
                                    var rectangularity = (double)feature[7];
                                    var rect2_len1 = (double)feature[8];
                                    var rect2_len2 = (double)feature[9];
                                    var rect2_rate = rect2_len1 / rect2_len2;
                                    var holes_num = (double)feature[10];
                                    var area_holes = (double)feature[11];
                                    var dist_deviation = (double)feature[12];

                                    // The first enabled feature in range adds the blob, and
                                    // flagtemp blocks further additions.
                                    bool flagtemp = false;
                                    if (!flagtemp && circularity >= defect.CircularityDown && circularity <= defect.CircularityUp && defect.CircularityEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && roundness >= defect.RoundnessDown && roundness <= defect.RoundnessUp && defect.RoundnessEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && compactness >= defect.CompactnessDown && compactness <= defect.CompactnessUp && defect.CompactnessEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && convexity >= defect.ConvextyDown && convexity <= defect.ConvextyUp && defect.ConvextyEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && rectangularity >= defect.RectangularityDown && rectangularity <= defect.RectangularityUp && defect.RectangularityEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && rect2_len1 >= defect.Rect2_len1Down && rect2_len1 <= defect.Rect2_len1Up && defect.Rect2_len1Enable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && rect2_len2 >= defect.Rect2_len2Down && rect2_len2 <= defect.Rect2_len2Up && defect.Rect2_len2Enable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && rect2_rate >= defect.Rect2_rateDown && rect2_rate <= defect.Rect2_rateUp && defect.Rect2_rateEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && holes_num >= defect.HolenumDown && holes_num <= defect.HolenumUp && defect.HolenumEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && area_holes >= defect.HoleAreaDown && area_holes <= defect.HoleAreaUp && defect.HoleAreaEnable)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }

                                    if (!flagtemp && dist_deviation >= defect.Dis_devDown && dist_deviation <= defect.Dis_devUp && defect.Dis_devEnabled)
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                        flagtemp = true;
                                    }
                                    rone.Dispose(); area.Dispose(); feature.Dispose();
                                }
                                // The chosen blobs are selected and split again into single blobs.
                                var rsel = rfResult.SelectObj(rrc1);
                                rfResult.Dispose();
                                rfResult = rsel.Connection();
                                rsel.Dispose();

                            }
                            else if (defect.Condition == ConditionType.满足所有)
                            {
                                // All-features mode keeps a blob only when every enabled feature
                                // is in range.
                                for (int j = 1; j <= num; j++)
                                {
                                    var rone = rfResult.SelectObj(j);
                                    HTuple area = new HTuple();
                                    area.Dispose();
                                    area[0] = "area";
                                    area[1] = "circularity";
                                    area[2] = "width";
                                    area[3] = "height";
                                    area[4] = "roundness";
                                    area[5] = "compactness";
                                    area[6] = "convexity";
                                    area[7] = "rectangularity";
                                    area[8] = "rect2_len1";
                                    area[9] = "rect2_len2";
                                    area[10] = "holes_num";
                                    area[11] = "area_holes";
                                    area[12] = "dist_deviation";
                                    var feature = rone.RegionFeatures(area);
                                    var circularity = (double)feature[1];
                                    var width = (double)feature[2];
                                    var height = (double)feature[3];
                                    var roundness = (double)feature[4];
                                    var compactness = (double)feature[5];
                                    var convexity = (double)feature[6];
                                    var rectangularity = (double)feature[7];
                                    var rect2_len1 = (double)feature[8];
                                    var rect2_len2 = (double)feature[9];
                                    var rect2_rate = rect2_len1 / rect2_len2;
                                    var holes_num = (double)feature[10];
                                    var area_holes = (double)feature[11];
                                    var dist_deviation = (double)feature[12];
                                    if ((circularity >= defect.CircularityDown && circularity <= defect.CircularityUp && defect.CircularityEnable || !defect.CircularityEnable) &&
                                    (roundness >= defect.RoundnessDown && roundness <= defect.RoundnessUp && defect.RoundnessEnable || !defect.RoundnessEnable) &&
                                    (compactness >= defect.CompactnessDown && compactness <= defect.CompactnessUp && defect.CompactnessEnable || !defect.CompactnessEnable) &&
                                    (convexity >= defect.ConvextyDown && convexity <= defect.ConvextyUp && defect.ConvextyEnable || !defect.ConvextyEnable) &&
                                    (rectangularity >= defect.RectangularityDown && rectangularity <= defect.RectangularityUp && defect.RectangularityEnable || !defect.RectangularityEnable) &&
                                    (rect2_len1 >= defect.Rect2_len1Down && rect2_len1 <= defect.Rect2_len1Up && defect.Rect2_len1Enable || !defect.Rect2_len1Enable) &&
                                    (rect2_len2 >= defect.Rect2_len2Down && rect2_len2 <= defect.Rect2_len2Up && defect.Rect2_len2Enable || !defect.Rect2_len2Enable) &&
                                    (rect2_rate >= defect.Rect2_rateDown && rect2_rate <= defect.Rect2_rateUp && defect.Rect2_rateEnable || !defect.Rect2_rateEnable) &&
                                    (holes_num >= defect.HolenumDown && holes_num <= defect.HolenumUp || !defect.HolenumEnable) &&
                                    (area_holes >= defect.HoleAreaDown && area_holes <= defect.HoleAreaUp || !defect.HoleAreaEnable) &&
                                    (dist_deviation >= defect.Dis_devDown && dist_deviation <= defect.Dis_devUp || !defect.Dis_devEnabled)
                                    )
                                    {
                                        rrc1 = rrc1.TupleConcat(j);
                                    }
                                    rone.Dispose(); area.Dispose(); feature.Dispose();
                                }
                                var rtemp = rfResult.SelectObj(rrc1);
                                rfResult.Dispose();
                                rfResult = rtemp.Connection();
                                rtemp.Dispose();
                            }

                            // The count after the shape filter decides whether the rule fires.
                            num = rfResult.CountObj();
                            if (num > 0)
                            {
                                // row2 holds the blob areas, and its maximum goes to
                                // defectData.area in showTest mode.
                                var row2 = rfResult.RegionFeatures("area");
                                if (AppCfg.Cfg.showTest)
                                {
                                    defectData.area = row2.TupleMax();
                                    defectData.DefectRegion = rfResult.Union1();
                                }

                                // Each blob gets its own result box, as in the static area rule.
                                for (int j = 1; j <= rfResult.CountObj(); j++)
                                {
                                    var rone = rfResult.SelectObj(j);
                                    rone.SmallestRectangle1(out int Row11, out int Column11, out int Row21, out int Column21);

                                    GetCropPoints(Row11, Column11, Row21, Column21, RowCenter, ColCenter, imgSizeW, imgSizeH, out int crop_Row1, out int crop_Column1, out int crop_Row2, out int crop_Column2);
                                    defectData.defectResults.Add(new DefectResult()
                                    {
                                        Row1 = crop_Row1,
                                        Column1 = crop_Column1,
                                        Row2 = crop_Row2,
                                        Column2 = crop_Column2,
                                        ImageRow1 = Row11,
                                        ImageRow2 = Row21,
                                        ImageColumn1 = Column11,
                                        ImageColumn2 = Column21
                                    });

                                    if (AppCfg.Cfg.showTest)
                                    {
                                        var flaw = new FlawInfo();
                                        flaw.desc = "动态面积";
                                        var rt = rfResult.SelectObj(j);
                                        flaw.CalFeatures(rt);
                                        flaw.imgChannel = defect.imgchannel;
                                        flaw.area_rate = (int)((double)rt.Area / (double)regionBase.Area * 100);
                                        defectData.flawInfos.Add(flaw);
                                        rt.Dispose();
                                    }

                                    rone.Dispose();
                                }

                                // DefectCount is the number of blobs that passed the shape filter.
                                defectData.DefectCount = num;
                                defectData.ProcTime = tc1.GetTime();
                                defectData.Found = true;
                                defectData.funtype = "动态面积";
                                image_reduce.Dispose();
                                image_reduce = null;
                                m_DirImage.Dispose();
                                m_DirImage = null;
                                tempImageDirMax.Dispose();
                                tempImageDirMax = null;
                                tempMoinErosion.Dispose();
                                tempMoinErosion = null;
                                region1.Dispose();
                                region1 = null;
                                rfResult.Dispose();
                                rfResult = null;
                                row2.Dispose();
                                row2 = null;
                                return true;
                            }
                        }
                    }

                    // Area-ratio rule: blobs of at least areafunScalearea pixels are merged, and
                    // the part is defective when the merged area reaches areafunScale percent of
                    // regionBase.Area. No shape or gray checks apply.
                    if (defect.areafunScale > 0)
                    {
                        var area2 = (double)(defect.areafunScale / 100 * regionBase.Area);
                        var ffResult = region1.SelectShape("area", "and", defect.areafunScalearea, 9999999);
                        var merged = ffResult.Union1();
                        rfResult.Dispose();
                        // rfResult now holds at most the merged region, kept only if it meets the
                        // percentage limit.
                        rfResult = merged.SelectShape("area", "and", area2, 9999999);
                        merged.Dispose();

                        num = rfResult.CountObj();
                        // num is 1 when the rule fires.
                        if (num > 0)
                        {
                            var rone = rfResult.RegionFeatures("area");
                            var rtemp3 = rfResult.Union1();
                            rtemp3.SmallestRectangle1(out int Row1, out int Column1, out int Row2, out int Column2);
                            GetCropPoints(Row1, Column1, Row2, Column2, RowCenter, ColCenter, imgSizeW, imgSizeH, out int crop_Row1, out int crop_Column1, out int crop_Row2, out int crop_Column2);
                            defectData.defectResults.Add(new DefectResult()
                            {
                                Row1 = crop_Row1,
                                Column1 = crop_Column1,
                                Row2 = crop_Row2,
                                Column2 = crop_Column2,
                                ImageRow1 = Row1,
                                ImageRow2 = Row2,
                                ImageColumn1 = Column1,
                                ImageColumn2 = Column2
                            });
                            rtemp3.Dispose();
                            if (AppCfg.Cfg.showTest)
                            {
                                var flaw = new FlawInfo();
                                flaw.desc = "动态面积比例";
                                var rt = rfResult.Union1();
                                flaw.CalFeatures(rt);
                                flaw.imgChannel = defect.imgchannel;
                                flaw.area_rate = (int)((double)rt.Area / (double)regionBase.Area * 100);
                                defectData.flawInfos.Add(flaw);
                                rt.Dispose();
                            }


                            defectData.DefectCount = num;
                            defectData.ProcTime = tc1.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "动态面积比例";
                            image_reduce.Dispose();
                            image_reduce = null;
                            m_DirImage.Dispose();
                            m_DirImage = null;
                            tempImageDirMax.Dispose();
                            tempImageDirMax = null;
                            tempMoinErosion.Dispose();
                            tempMoinErosion = null;
                            region1.Dispose();
                            region1 = null;
                            rfResult.Dispose();
                            rfResult = null;
                            rone.Dispose();
                            rone = null;
                            return true;
                        }
                    }

                    // Summed-area rule: the merged area of blobs of at least areafunAddarea pixels
                    // must reach areafunAdd. Unlike areaAddMax in the threshold stage, there is no
                    // upper limit here.
                    if (defect.areafunAdd > 0)
                    {
                        var ffResult = region1.SelectShape("area", "and", defect.areafunAddarea, 9999999);
                        var merged = ffResult.Union1();
                        ffResult.Dispose();
                        rfResult.Dispose();
                        // Example: blobs of 30, 50 and 80 pixels, each at least areafunAddarea,
                        // merge to 160 and fire for areafunAdd 150.
                        rfResult = merged.SelectShape("area", "and", defect.areafunAdd, 9999999);
                        merged.Dispose();

                        num = rfResult.CountObj();
                        if (num > 0)
                        {
                            var rone = rfResult.RegionFeatures("area");
                            var rtemp3 = rfResult.Union1();
                            rtemp3.SmallestRectangle1(out int Row1, out int Column1, out int Row2, out int Column2);
                            GetCropPoints(Row1, Column1, Row2, Column2, RowCenter, ColCenter, imgSizeW, imgSizeH, out int crop_Row1, out int crop_Column1, out int crop_Row2, out int crop_Column2);
                            defectData.defectResults.Add(new DefectResult()
                            {
                                Row1 = crop_Row1,
                                Column1 = crop_Column1,
                                Row2 = crop_Row2,
                                Column2 = crop_Column2,
                                ImageRow1 = Row1,
                                ImageRow2 = Row2,
                                ImageColumn1 = Column1,
                                ImageColumn2 = Column2
                            });
                            rtemp3.Dispose();

                            if (AppCfg.Cfg.showTest)
                            {
                                var flaw = new FlawInfo();
                                flaw.desc = "动态面积累加";
                                var rt = rfResult.Union1();
                                flaw.CalFeatures(rt);
                                flaw.imgChannel = defect.imgchannel;
                                flaw.area_rate = (int)((double)rt.Area / (double)regionBase.Area * 100);
                                defectData.flawInfos.Add(flaw);
                                rt.Dispose();
                            }


                            defectData.DefectCount = num;
                            defectData.ProcTime = tc1.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "动态面积累加";
                            image_reduce.Dispose();
                            image_reduce = null;
                            m_DirImage.Dispose();
                            m_DirImage = null;
                            tempImageDirMax.Dispose();
                            tempImageDirMax = null;
                            tempMoinErosion.Dispose();
                            tempMoinErosion = null;
                            region1.Dispose();
                            region1 = null;
                            rfResult.Dispose();
                            rfResult = null;
                            rone.Dispose();
                            rone = null;
                            return true;
                        }
                    }

                    // No rule fired in the function stage, so every object it created is freed.
                    image_reduce.Dispose();
                    image_reduce = null;
                    m_DirImage.Dispose();
                    m_DirImage = null;
                    tempImageDirMax.Dispose();
                    tempImageDirMax = null;
                    tempMoinErosion.Dispose();
                    tempMoinErosion = null;
                    region1.Dispose();
                    region1 = null;
                    rfResult.Dispose();
                    rfResult = null;
                }

                // ProcTime is set here only for calls that found nothing. Detection exits set it
                // earlier.
                defectData.ProcTime = tc1.GetTime();
            }
            catch (Exception ex)
            {
                // Any HALCON or indexing exception is logged, and the part counts as defective:
                // the method returns true with Found set, since it could not be inspected.
                AppLog.Error("FindBlobDefect Error:" + ex.ToString());
                defectData.Found = true;
                isFound = true;
            }
            return isFound;
        }
    }
}
