/*
 * Runs the per-die inspection for one inspection position. Each SmallInfo in SmallInfos is located
 * by shape or threshold matching in a window around its nominal position. The taught regions of
 * every channel are then moved onto the pose found, and each enabled check of each region runs
 * through DefectTool, with results, NG levels, flaws and timings written back onto that SmallInfo.
 * The constructor pulls this position's templates, regions, match-region models and classifiers
 * out of the ParamFile dictionaries keyed by (int)Pos, and reads optional chip and contour files
 * from the product folder. The caller fills SmallInfos, Imgs, SpaceImgs and, for scratch checks
 * with useSobel, SobelImgs before ProcSmall walks dies, then channels, then regions, then a fixed
 * sequence of checks. With saveReport on, ProcSmall also writes a crop of each defective die;
 * Dispose later releases the images, dies, deforms and regions this object holds.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NormeDor.Chip
{
    /// <summary>
    /// Holds one position's templates and taught regions together with the dies and images of one
    /// batch. Dispose sets SmallInfos and SobelImgs to null, so an instance cannot be processed
    /// again after it, while the ParamFile models it refers to stay with their owner.
    /// </summary>
    public class SmallInfoMap : IDisposable
    {
        /// <summary>
        /// Deform data indexed [channelID][regionIndex], read by the 形变动态分割 segmentation only when
        /// the entry for that channel and region exists and is not null. It is handed in by the
        /// caller, yet Dispose disposes every entry and clears the lists.
        /// </summary>
        public List<List<DeformInfo>> Deforms;
        /// <summary>
        /// One entry per die to inspect. ProcSmall only logs an error when the list is empty;
        /// otherwise every die's match poses, check results, levels and flaws are written into its
        /// own entry, and entries already flagged IsRepeat are skipped.
        /// </summary>
        public List<SmallInfo> SmallInfos { get; set; } = new List<SmallInfo>();
        /// <summary>
        /// ProcSmall refuses to run while this is empty, and the saved defect crops go into a
        /// folder named after it.
        /// </summary>
        public string WaferTitle { get; set; } = "";
        public HImage ImgEmp { get; set; }
        private List<string> regionFiles;
        private List<HRegion> hRegions;
        /// <summary>
        /// Taught regions in model coordinates, indexed [channel][region]. Each die gets
        /// transformed copies, and several checks take unplaced clones, so the stored regions are
        /// only read here. The constructor needs one list per channel, and ProcSmall inspects
        /// regions only when the outer count equals ChannelCount.
        /// </summary>
        private List<List<HRegion>> hMulRegions;

        /// <summary>
        /// Runs every check. Each Find method returns a pass flag and hands back a DefectData
        /// through its out parameter, which ProcSmall reads for Found, defect results, candidates
        /// and flaws.
        /// </summary>
        public DefectTool _TDefect = new DefectTool();

        public string CmdIndex { get; set; }
        /// <summary>
        /// Raw image per channel, index 0 for channel 1. Checks name a 1-based imgchannel and read
        /// Imgs[imgchannel − 1]. Dispose does not release these images, so their owner has to.
        /// </summary>
        public List<HImage> Imgs { get; set; } = new List<HImage>();
        /// <summary>
        /// Per-channel gradient images, read only by the scratch check when useSobel is set and its
        /// imgSpace is ImageSpace.原始. Dispose releases them and sets the list to null.
        /// </summary>
        public List<HImage> SobelImgs { get; set; } = new List<HImage>();
        /// <summary>
        /// Converted images per channel, indexed [channel][space − 1]: an ImageSpace value v other
        /// than ImageSpace.原始 reads SpaceImgs[ch][v − 1]. Dispose releases every image and empties
        /// the lists but keeps the outer list.
        /// </summary>
        public List<List<HImage>> SpaceImgs { get; set; } = new List<List<HImage>>();
        /// <summary>
        /// Leads the file name of each defect crop saved by the report step.
        /// </summary>
        public int BigIndex { get; set; }
        /// <summary>
        /// Read only for a log message and to set the traced flag of the CBZhuTiao check.
        /// </summary>
        public int RowIndex { get; set; }
        /// <summary>
        /// One template per channel, searched with FindShapeModel when the position's MulShapeModel
        /// is off; left null when ParamFile has none for this position.
        /// </summary>
        private List<HShapeModel> hModels;
        /// <summary>
        /// Per-channel tuple of several template handles searched together with FindShapeModels
        /// when MulShapeModel is on; the index of the template that matched later picks the
        /// reference pose for region placement.
        /// </summary>
        private List<HTuple> hShapesModels;
        /// <summary>
        /// Template contour per channel, rebuilt by the constructor with a null wherever no contour
        /// file exists; in showTest mode it is drawn onto each die at the pose found.
        /// </summary>
        private List<HXLDCont> ModelContours;
        /// <summary>
        /// Product settings; ProcSmall reads all position data through CurrProduct.GetPos((int)Pos)
        /// and defect classes through GetDefectByID.
        /// </summary>
        public ProductInfo CurrProduct { get; set; }

        /// <summary>
        /// Elapsed TimeCount value of the last ProcSmall call, stored as an int whether or not the
        /// input check passed.
        /// </summary>
        public int ProcTime { get; set; } = 0;
        /// <summary>
        /// Set true only when ProcSmall got past its input check and walked the dies; a rejected
        /// call leaves it as it was.
        /// </summary>
        public bool ProcDone { get; set; } = false;
        /// <summary>
        /// Inspection time per [channel][region], summed over every die and every ProcSmall call;
        /// the constructor sizes it from hMulRegions and fills it with zeros.
        /// </summary>
        public List<List<double>> RegionTime { get; set; } = new List<List<double>>();

        /// <summary>
        /// Classifier handed to the OCR check; unlike the other models it is taken from ParamFile
        /// without a position key.
        /// </summary>
        HOCRMlp OcrMlp;
        //全图匹配模板
        private List<List<List<HShapeModel>>> MatchRegionModels;

        /// <summary>
        /// Template read from the product's chip.shm file and passed to the chip-error check; it
        /// stays null when the file is missing.
        /// </summary>
        public HShapeModel ChipModel;
        /// <summary>
        /// Selects which entry of every ParamFile dictionary and which product position settings
        /// are used, cast to int as the key.
        /// </summary>
        public InspectPos Pos { get; set; } = InspectPos.Pos1;

        /// <summary>
        /// Union of the placed regions marked isReduce, gathered over all dies of one ProcSmall
        /// call when IsReduceSave is on; null when it is off.
        /// </summary>
        public HRegion ReduceRegion;

        /// <summary>
        /// Per-channel corrections, one zero per channel from the constructor. They are added to
        /// the match pose of every rigid region placement and of every TransInfo built for a region
        /// of that channel.
        /// </summary>
        public List<double> RowOffset { get; set; } = new List<double>();
        public List<double> ColOffset { get; set; } = new List<double>();
        public List<double> AngleOffset { get; set; } = new List<double>();

        /// <summary>
        /// Templates for the offset check, indexed [channel][region]; the check receives the whole
        /// array for the region together with the 1-based part number.
        /// </summary>
        private List<List<HShapeModel[][]>> OffsetModels { get; set; }

        /// <summary>
        /// Classifier for the chip extract check; null when ParamFile has none for this position.
        /// </summary>
        public HClassMlp ClassifyMlp { get; set; }

        /// <summary>
        /// Takes this position's models and regions out of the ParamFile dictionaries and reads the
        /// optional chip template and per-channel contours from the folder named by the product id.
        /// A lookup without a key leaves its field null, but the channel loop below needs
        /// hMulRegions to hold a list for every channel.
        /// </summary>
        public SmallInfoMap(string cmdIndex, string waferTitle, ProductInfo currProduct, List<List<DeformInfo>> deforms, ParamFile paramFile, InspectPos pos)
        {
            CmdIndex = cmdIndex;
            WaferTitle = waferTitle;
            CurrProduct = currProduct;
            regionFiles = new List<string>();
            Pos = pos;
            // A missing key leaves hModels null, and ProcSmall then finds no single templates and
            // refuses to run when MulShapeModel is off.
            if (paramFile.Models.ContainsKey((int)Pos))
                hModels = paramFile.Models[(int)Pos];
            if (paramFile.ShapeModelTuple.ContainsKey((int)Pos))
                hShapesModels = paramFile.ShapeModelTuple[(int)Pos];
            if (paramFile.Regions.ContainsKey((int)Pos))
                hMulRegions = paramFile.Regions[(int)Pos];
            // Relative path built from the product id and the position number; with id 12 and
            // (int)Pos equal to 2 it is "12/Pos2/chip.shm".
            string modelPath = currProduct.id.ToString() + "/Pos" + (int)Pos + "/chip.shm";
            if (File.Exists(modelPath))
            {
                ChipModel = new HShapeModel();
                ChipModel.ReadShapeModel(modelPath);
            }

            Deforms = deforms;
            if (paramFile.ModelContours.ContainsKey((int)Pos))
                ModelContours = paramFile.ModelContours[(int)Pos];
            if (paramFile.OffsetModels.ContainsKey((int)Pos))
                OffsetModels = paramFile.OffsetModels[(int)Pos];
            // The pos argument is used here; Pos was set from it above, so the key matches the
            // other lookups.
            if (paramFile.MatchRegionModels.ContainsKey((int)pos))
            {
                MatchRegionModels = paramFile.MatchRegionModels[(int)pos];
            }
            if (paramFile.ClassifyMlps.ContainsKey((int)Pos))
            {
                ClassifyMlp = paramFile.ClassifyMlps[(int)Pos];
            }
            OcrMlp = paramFile.OcrMlp;
            string dirPath = currProduct.id.ToString() + "/Pos" + (int)Pos + "/";
            // The list taken from ParamFile above is replaced here by one read from disk, with one
            // slot per channel in channel order.
            ModelContours = new List<HXLDCont>();
            // Every channel gets its timing list, contour slot and three zero corrections, so
            // RegionTime, ModelContours, RowOffset, ColOffset and AngleOffset all have
            // ChannelCount entries indexed by channel.
            for (int i = 0; i < currProduct.GetPos((int)Pos).ChannelCount; i++)
            {
                List<double> times = new List<double>();
                // hMulRegions must hold an entry for each channel at this point, since its count
                // sizes the timing list; a null here stops construction.
                for (int j = 0; j < hMulRegions[i].Count; j++)
                {
                    times.Add(0);
                }
                RegionTime.Add(times);

                HXLDCont modelContour = new HXLDCont();
                // For channel 0 in the example above the file is "12/Pos2/model_contour_0.hobj".
                if (File.Exists(dirPath + "model_contour_" + i + ".hobj"))
                {
                    modelContour.ReadObject(dirPath + "model_contour_" + i + ".hobj");
                    ModelContours.Add(modelContour);
                }
                else
                {
                    // The null keeps ModelContours[channel] aligned with the channel index, which
                    // the showTest drawing relies on.
                    ModelContours.Add(null);
                }
                RowOffset.Add(0);
                ColOffset.Add(0);
                AngleOffset.Add(0);
            }
        }
        /// <summary>
        /// Leaves models, regions and CurrProduct unset; ProcSmall reads CurrProduct before its
        /// input check, so it needs the other constructor's state.
        /// </summary>
        public SmallInfoMap() { }
        /// <summary>
        /// Images in SpaceImgs and SobelImgs, the SmallInfos, the Deforms handed to the constructor,
        /// ReduceRegion and the ChipModel the constructor read are disposed here. Imgs and the models
        /// from paramFile are not, so their owners must release them. Callers must not use Deforms
        /// after disposal.
        /// </summary>
        public void Dispose()
        {
            if (regionFiles != null)
            {
                regionFiles.Clear();
                regionFiles = null;
            }
            // Every converted image is released and its slot set to null before the lists are
            // cleared; together with the nulling below, a second Dispose finds nothing left to
            // release.
            if (SpaceImgs != null && SpaceImgs.Count > 0)
            {
                for (int i = 0; i < SpaceImgs.Count; i++)
                {
                    if (SpaceImgs[i] != null && SpaceImgs.Count > 0)
                    {
                        for (int j = 0; j < SpaceImgs[i].Count; j++)
                        {
                            SpaceImgs[i][j]?.Dispose();
                            SpaceImgs[i][j] = null;
                        }
                        SpaceImgs[i].Clear();
                    }
                }
                SpaceImgs.Clear();
            }
            if (SobelImgs != null && SobelImgs.Count > 0)
            {
                for (int i = 0; i < SobelImgs.Count; i++)
                {
                    if (SobelImgs[i] != null)
                    {
                        SobelImgs[i].Dispose();
                        SobelImgs[i] = null;
                    }
                }
                SobelImgs.Clear();
                SobelImgs = null;
            }
            // Each die's own Dispose runs here, so callers must take what they need from
            // SmallInfos before disposing the map; the list is then set to null.
            if (SmallInfos != null && SmallInfos.Count > 0)
            {
                for (int i = 0; i < SmallInfos.Count; i++)
                {
                    if (SmallInfos[i] != null)
                    {
                        SmallInfos[i].Dispose();
                        SmallInfos[i] = null;
                    }
                }
                SmallInfos.Clear();
                SmallInfos = null;
            }
            if (Deforms != null)
            {
                for (int i = 0; i < Deforms.Count; i++)
                {
                    if (Deforms[i] != null)
                    {
                        for (int j = 0; j < Deforms[i].Count; j++)
                        {
                            if (Deforms[i][j] != null)
                            {
                                Deforms[i][j].Dispose();
                                Deforms[i][j] = null;
                            }
                        }
                        Deforms[i].Clear();
                        Deforms[i] = null;
                    }
                }
                Deforms.Clear();
                Deforms = null;
            }
            ReduceRegion?.Dispose();
            ReduceRegion = null;
            ChipModel?.Dispose();
            ChipModel = null;
        }

        /// <summary>
        /// Inspects every die in SmallInfos that is not already flagged IsRepeat. Per die it finds
        /// the pose in each matching channel, then for each channel places every enabled region on
        /// that pose, segments it, runs the region's checks in a fixed order and records results on
        /// the die; last it sorts the die's defect levels and can save a crop. Unless SmallInfos,
        /// WaferTitle, CurrProduct, Imgs and the templates of the chosen model mode are all
        /// present, it only logs an error and sets ProcTime.
        /// </summary>
        public void ProcSmall()
        {
            // tc times the whole call for ProcTime, tcOne below times each die, tc2 times each
            // region for RegionTime, and tc1 is restarted between checks.
            TimeCount tc = new TimeCount();
            tc.Reset();
            TimeCount tc1 = new TimeCount();
            tc1.Reset();
            TimeCount tc2 = new TimeCount();
            tc2.Reset();
            // Each call starts a new ReduceRegion, an empty region only when IsReduceSave is on,
            // so reduce areas gathered by an earlier call are not carried over.
            ReduceRegion = null;
            if (CurrProduct.GetPos((int)Pos).IsReduceSave)
            {
                ReduceRegion = new HRegion();
                ReduceRegion.GenEmptyRegion();
            }
            // The template set checked here follows MulShapeModel: hShapesModels when it is on and
            // hModels otherwise. A null or empty set stops the whole call through the input check
            // below.
            bool hasModels = false;
            int countModel = 0;
            if(CurrProduct.GetPos((int)Pos).MulShapeModel)
            {
                hasModels = hShapesModels != null;
                if (hasModels) countModel = hShapesModels.Count;
            }
            else
            {
                hasModels = hModels != null;
                if (hasModels) countModel = hModels.Count;
            }

            // All listed inputs must be present and the chosen template set non-empty; otherwise
            // the else branch only logs an error and ProcDone keeps its value.
            if (SmallInfos.Count > 0 && WaferTitle != "" && CurrProduct != null && Imgs != null && Imgs.Count > 0 && hasModels && countModel > 0)
            {
                
                for (int i = 0; i < SmallInfos.Count; i++)
                {
                    var smallInfo = SmallInfos[i];
                    // Dies flagged IsRepeat before this call are skipped whole. A die that fails
                    // on the model channel below gets the same flag and leaves the loop before any
                    // region is inspected.
                    if(smallInfo.IsRepeat) continue;
                    // tcOne times this die alone; its value is written to the die's ProcTime at
                    // each found defect and once more after the report step.
                    TimeCount tcOne = new TimeCount();
                    tcOne.Reset();
                    tc1 = new TimeCount();
                    tc1.Reset();
                    // Numbers the entries this die adds to AllDefectLevel, starting at 1 for each
                    // die.
                    int defectResultIndex = 0;
                    //定位出晶粒的位置
                    double dieRow = smallInfo.Row + CurrProduct.GetPos((int)Pos).RectOffRow;
                    // dieRow and dieCol are the die's stored position shifted by RectOffRow and
                    // RectOffCol. They centre the search window and are also handed to the HeiDian
                    // and HeiXian checks together with the wafer width and height.
                    double dieCol = smallInfo.Column + CurrProduct.GetPos((int)Pos).RectOffCol;

                    int waferW = CurrProduct.GetPos((int)Pos).WaferWidth;
                    int waferH = CurrProduct.GetPos((int)Pos).WaferHeight;

                    HTuple hRows = new HTuple();
                    HTuple hColumns = new HTuple();
                    HTuple hAngle = new HTuple();
                    HTuple hModelIDs = new HTuple();
                    HTuple hMatched = new HTuple();

                    // With mul_model_channel off only channel 0 is matched and its pose serves
                    // every channel later on; with it on, each of the ChannelCount channels gets
                    // its own match.
                    int channelCount = CurrProduct.GetPos((int)Pos).mul_model_channel ? CurrProduct.GetPos((int)Pos).ChannelCount : 1;
                    HRegion matchRegion = new HRegion();
                    matchRegion.GenEmptyRegion();
                    // The search window is a rectangle around the die with half-lengths WaferWidth
                    // × ModelZoomSize and WaferHeight × ModelZoomSize, turned by the die's angle
                    // and then replaced by its axis-parallel bounding box. A die at row 500,
                    // column 800 with angle 0, width 100, height 80 and zoom 1.5 gives
                    // half-lengths 150 and 120, so the box spans rows 380 to 620 and columns 650
                    // to 950.
                    matchRegion.GenRectangle2(dieRow, dieCol, smallInfo.Angle, CurrProduct.GetPos((int)Pos).WaferWidth * CurrProduct.GetPos((int)Pos).ModelZoomSize, CurrProduct.GetPos((int)Pos).WaferHeight * CurrProduct.GetPos((int)Pos).ModelZoomSize);
                    matchRegion = matchRegion.ShapeTrans("rectangle1");
                    // row1 and column1 are the window's top-left corner; matches found in the
                    // cropped image are shifted by them back into full-image coordinates.
                    matchRegion.SmallestRectangle1(out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2);
                    // A window reaching past the top or left border is cropped at the image edge,
                    // so the shift must start at 0 there too; with the die at row 100 in the
                    // example the box would start at row −20, and row1 becomes 0.
                    if (row1[0] < 0)
                    {
                        row1[0] = 0;
                    }
                    if (column1[0] < 0)
                    {
                        column1[0] = 0;
                    }
                    double angleOverride = -1000;
                    MatchInfo rect2Match = null;
                    // Only the first FineMatchs entry with useRect2 set is taken. If one exists,
                    // angleOverride becomes 0 and every hAngle entry written for this die below is
                    // replaced by 0.
                    for (int k = 0; k < CurrProduct.GetPos((int)Pos).FineMatchs.Count; k++) 
                    {
                        if (CurrProduct.GetPos((int)Pos).FineMatchs[k].useRect2)
                        {
                            rect2Match = CurrProduct.GetPos((int)Pos).FineMatchs[k];
                            break;
                        }
                    }
                    if(rect2Match != null)
                    {
                        angleOverride = 0;
                    }

                    #region 晶粒匹配
                    // rowFix, colFix, angleFix and modelIdFix hold the pose of the first channel
                    // that matched. Channels that fail or are skipped later copy it, while
                    // channels handled before any match copy zeros.
                    double rowFix = 0, colFix = 0, angleFix = 0, modelIdFix = 0;
                    for (int channel = 0; channel < channelCount; channel++)
                    {
                        HTuple row = new HTuple();
                        HTuple column = new HTuple();
                        HTuple angle = new HTuple();
                        HTuple score = new HTuple();
                        HTuple modelID = new HTuple();
                        // FineMatchs is indexed by channel, so it needs at least channelCount
                        // entries; LightModelEnables is read with the same index.
                        MatchInfo matchInfo = CurrProduct.GetPos((int)Pos).FineMatchs[channel];
                        // A channel is matched only when its light model is enabled, its image
                        // exists and its match settings are enabled; otherwise the else branch
                        // gives it the shared pose and marks it unmatched.
                        if (CurrProduct.GetPos((int)Pos).LightModelEnables[channel] && Imgs[channel] != null && matchInfo.enabled)
                        {
                            HImage image = null;
                            // Matching runs on the raw image for ImageSpace.原始 and on
                            // SpaceImgs[channel][imgspace − 1] otherwise, reduced to the search
                            // window and cropped, so the cropped image's origin is the window's
                            // top-left corner.
                            if (matchInfo.imgspace == ImageSpace.原始)
                            {
                                image = Imgs[channel].ReduceDomain(matchRegion).CropDomain();
                            }
                            else
                            {
                                image = SpaceImgs[channel][(int)matchInfo.imgspace - 1].ReduceDomain(matchRegion).CropDomain();
                            }
                            
                            // Shape matching asks for at most one instance, with the angles given
                            // in degrees and turned into radians. In the several-template mode
                            // modelID is the index, within hShapesModels[channel], of the template
                            // that matched.
                            if (!matchInfo.useThreshold)
                            {
                                if(CurrProduct.GetPos((int)Pos).MulShapeModel)
                                {
                                    HOperatorSet.FindShapeModels(image, hShapesModels[channel], new HTuple(matchInfo.angleStart).TupleRad(), new HTuple(matchInfo.angleEnd).TupleRad(), matchInfo.minScore / 100, 1, matchInfo.overLap, "least_squares_very_high", matchInfo.numLevels, matchInfo.greediness, out row, out column, out angle, out score, out modelID);
                                }
                                else
                                {
                                    image.FindShapeModel(hModels[channel], new HTuple(matchInfo.angleStart).TupleRad(), new HTuple(matchInfo.angleEnd).TupleRad(), matchInfo.minScore / 100, 1, matchInfo.overLap, "least_squares_very_high", matchInfo.numLevels, matchInfo.greediness, out row, out column, out angle, out score);
                                    // A single template is recorded as template index 0, which is
                                    // the form the region placement and later checks expect.
                                    modelID = 0;
                                }
                            }
                            else
                            {
                                //根据阈值匹配
                                HRegion hRegionT = image.Threshold(matchInfo.threDown, matchInfo.threUp);
                                // Without templates the die is found as the centre of the largest
                                // blob between threDown and threUp after two closings with radius
                                // 3.5; its angle and template index are set to 0.
                                HRegion hRegionClos = hRegionT.ClosingCircle(3.5);
                                HRegion hRegionCloss = hRegionClos.ClosingCircle(3.5);
                                HRegion hRegionCon = hRegionCloss.Connection();
                                HRegion hRegionSS = hRegionCon.SelectShapeStd("max_area", 70);
                                hRegionSS.AreaCenter(out row, out column);
                                angle = 0;
                                modelID = 0;
                            }
                            // A match exists, so its crop coordinates are shifted by the window
                            // corner; with row1 380 and column1 650, a match at row 120, column
                            // 150 of the crop lies at row 500, column 800 of the full image.
                            if (row.TupleLength() > 0)//存在
                            {

                                HTuple hRowT = row + row1[0];
                                HTuple hColumnT = column + column1[0];
                                hRows[channel] = hRowT[0];
                                hColumns[channel] = hColumnT[0];
                                hAngle[channel] = angle[0];
                                // rect2Match is set exactly when angleOverride was set to 0, so
                                // this replaces the found angle with 0.
                                if(rect2Match != null && angleOverride != -1000)
                                {
                                    hAngle[channel] = angleOverride;
                                }
                                hModelIDs[channel] = modelID[0];
                                hMatched[channel] = 1;
                                // Only the first successful channel fills the shared pose,
                                // detected by rowFix still being 0. angleFix keeps the raw angle,
                                // and wherever it is copied later the override is applied again.
                                if (rowFix == 0)
                                {
                                    rowFix = hRowT[0];
                                    colFix = hColumnT[0];
                                    angleFix = angle[0];
                                    modelIdFix = modelID[0];
                                }
                            }
                            else
                            {
                                // A failed channel is marked unmatched. Unless it is the model
                                // channel it then takes the shared pose, so later steps still find
                                // a pose in every slot up to here.
                                hMatched[channel] = 0;
                                // model_channel is 1-based, so a value of 1 means channel 0. A
                                // failure there flags the die IsRepeat and stops matching, and the
                                // channels after it get no entries.
                                if (channel == CurrProduct.GetPos((int)Pos).model_channel - 1)
                                {
                                    //没有匹配到，标记为重复值
                                    smallInfo.IsRepeat = true;
                                    break;
                                }
                                hRows[channel] = rowFix;
                                hColumns[channel] = colFix;
                                hAngle[channel] = angleFix;
                                if (rect2Match != null && angleOverride != -1000)
                                {
                                    hAngle[channel] = angleOverride;
                                }
                                hModelIDs[channel] = modelIdFix;
                            }

                            image.Dispose();
                            image = null;
                        }
                        else
                        {
                            // Channels that are not matched take the shared pose and count as
                            // unmatched; the showTest drawing below then adds null for them.
                            hRows[channel] = rowFix;
                            hColumns[channel] = colFix;
                            hAngle[channel] = angleFix;
                            if (rect2Match != null && angleOverride != -1000)
                            {
                                hAngle[channel] = angleOverride;
                            }
                            hModelIDs[channel] = modelIdFix;
                            hMatched[channel] = 0;
                        }
                        // In showTest mode hMatchContours gets one entry per channel reached, so
                        // its index follows the channel. The entry is the template contour moved
                        // from its taught pose (ModelRows, ModelCols, ModelAngles) to the pose
                        // found, or null when there is no contour, the light model is off or the
                        // channel did not match.
                        if(AppCfg.Cfg.showTest)
                        {
                            if(ModelContours[channel] != null && CurrProduct.GetPos((int)Pos).LightModelEnables[channel] && (int)hMatched[channel] == 1)
                            {
                                HXLDCont modelContour = ModelContours[channel];
                                HHomMat2D hHomMat2D1 = new HHomMat2D();
                                hHomMat2D1.VectorAngleToRigid(CurrProduct.GetPos((int)Pos).ModelRows[channel], CurrProduct.GetPos((int)Pos).ModelCols[channel], CurrProduct.GetPos((int)Pos).ModelAngles[channel], (double)hRows[channel], (double)hColumns[channel], (double)hAngle[channel]);
                                smallInfo.hMatchContours.Add(modelContour.AffineTransContourXld(hHomMat2D1));
                            }
                            else
                            {
                                smallInfo.hMatchContours.Add(null);
                            }
                        }
                    }
                    matchRegion.Dispose();
                    matchRegion = null;
                    // The per-channel poses are stored on the die; region placement below reads
                    // the local hRows, hColumns and hAngle, while the image turn reads these
                    // stored copies.
                    smallInfo.MatchRows = hRows;
                    smallInfo.MatchColumns = hColumns;
                    smallInfo.MatchAngle = hAngle;

                    bool pass = false;
                    // A die flagged on its model channel gets no region inspection, no level sort
                    // and no report crop, and its ProcTime is not set.
                    if (smallInfo.IsRepeat)
                    {
                        continue;
                    }
                    #endregion
                    // Regions are inspected only when hMulRegions has exactly one list per
                    // channel; otherwise the die keeps only its match results and goes on to the
                    // level sort.
                    if (hMulRegions != null && hMulRegions.Count == CurrProduct.GetPos((int)Pos).ChannelCount)
                    {
                        for (int channelID = 0; channelID < CurrProduct.GetPos((int)Pos).ChannelCount; channelID++)
                        {
                            // hHomMat2D turns the image about the pose of poseChannel by minus its
                            // angle while leaving that point in place. For a pose at row 500,
                            // column 800 with angle 0.02 it rotates by −0.02 around that point;
                            // only the FFT check uses these rotated images and this transform.
                            HHomMat2D hHomMat2D = new HHomMat2D();
                            // With mul_model_channel off, only channel 0 holds a pose.
                            int poseChannel = channelCount == 1 ? 0 : channelID;
                            hHomMat2D.VectorAngleToRigid((double)smallInfo.MatchRows[poseChannel], (double)smallInfo.MatchColumns[poseChannel], (double)smallInfo.MatchAngle[poseChannel], (double)smallInfo.MatchRows[poseChannel], (double)smallInfo.MatchColumns[poseChannel], 0);
                            #region 图像变换
                            // One rotated copy is made per image space used by an enabled FFT
                            // check in any region of this channel, from the channel's raw image
                            // for space 0 and SpaceImgs[channelID][space − 1] otherwise. The
                            // copies are shared by all regions of the channel and released after
                            // them.
                            Dictionary<int, HImage> reflectImgs = new Dictionary<int, HImage>();
                            List<int> fftSpaces = GetFFT(CurrProduct.GetPos((int)Pos).MulRegions[channelID]);
                             
                            foreach (int id in fftSpaces)
                            {
                                HImage curr;
                                if (id == 0)
                                {
                                    curr = Imgs[channelID];
                                }
                                else
                                {
                                    curr = SpaceImgs[channelID][id - 1];
                                }
                                if (!reflectImgs.ContainsKey(id)) reflectImgs.Add(id, curr.AffineTransImage(hHomMat2D, "constant", "false"));
                            }
                            #endregion

                            // Candidate lists per region, keyed by regionIndex; the map is added
                            // to the die once per channel even when no region runs.
                            Dictionary<int, List<List<PreFlawInfo>>> preFlaws = new Dictionary<int, List<List<PreFlawInfo>>>();
                            // One entry per channel is appended to each of these lists in channel
                            // order, so their index matches channelID. ChannelResult turns to 1
                            // when any check of the channel finds a defect.
                            smallInfo.ChannelResult.Add(0);
                            smallInfo.RegionTransTuple.Add(new List<RegionTuple>());
                            smallInfo.RegionTransTupleEro.Add(new List<RegionTuple>());
                            smallInfo.RegionResult.Add(new Dictionary<int, List<bool>>());
                            // Regions of a channel run only when its light model is enabled and it
                            // has region settings; otherwise only the empty per-channel entries
                            // are left.
                            if (CurrProduct.GetPos((int)Pos).LightModelEnables[channelID] && CurrProduct.GetPos((int)Pos).MulRegions[channelID] != null && CurrProduct.GetPos((int)Pos).MulRegions[channelID].Count > 0)
                            {
                                // removalRegion collects the chip-error areas of regions grouped
                                // as 作为去除区域 and is released when the channel is done.
                                HRegion removalRegion = new HRegion();
                                removalRegion.GenEmptyRegion();
                                // Regions run in their configured order. Each runs every check in
                                // a fixed order and every check adds one candidate list to
                                // resultFlaws, so a list's index identifies its check: the
                                // defectID a check writes on a found defect is that index plus 2,
                                // e.g. the HeiDian check sits at index 0 and writes defectID 2.
                                for (int regionIndex = 0; regionIndex < CurrProduct.GetPos((int)Pos).MulRegions[channelID].Count; regionIndex++)//前后检区域
                                {
                                    List<List<PreFlawInfo>> resultFlaws = new List<List<PreFlawInfo>>();
                                    // tc2 restarts per region; its time is added to RegionTime
                                    // below unless the region loop is left before the end of this
                                    // region.
                                    tc2.Reset();
                                    // The region's RegionResult list is keyed by regionIndex. In
                                    // showTest mode each check adds true for a pass or a disabled
                                    // check and false for a found defect, in check order.
                                    smallInfo.RegionResult[channelID].Add(regionIndex, new List<bool>());
                                    // RegionTransTupleEro gets a null per region so that its index
                                    // follows regionIndex.
                                    smallInfo.RegionTransTupleEro[channelID].Add(null);
                                    RegionInfo regionInfo = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex];
                                    // A region is processed only when its taught region exists and
                                    // it is enabled; a skipped one still gets its timing and an
                                    // empty preFlaws entry.
                                    if (hMulRegions[channelID][regionIndex] != null && regionInfo.enabled)
                                    {
                                    // transLst has one slot per channel: slot j holds j when an
                                    // enabled check of this region works on model channel j + 1,
                                    // and −1 otherwise. Since it always has ChannelCount entries,
                                    // the continue only fires with ChannelCount 0, and it then
                                    // skips this region's timing and preFlaws entry.
                                    List<int> transLst = GetTransLst(regionInfo);
                                    if (transLst.Count == 0) continue;

                                    #region 分割区域
                                    // With a single matched channel only slot 0 is kept, so the
                                    // region is placed once with channel 0's pose, which is where
                                    // each check's pm (0 when mul_model_channel is off) looks.
                                    if (channelCount == 1)
                                    {
                                        transLst.Clear();
                                        transLst.Add(0);
                                    }
                                    // hRegionCir is set only by the chip-error check and read when
                                    // the region is merged into the removal area at its end.
                                    HRegion hRegionCir = null;
                                    HRegion hRegionCur = null;
                                    // hRegionCurT[j] will hold the region placed with channel j's
                                    // pose, or null where slot j is −1; checks pick slot pm, the
                                    // 0-based model channel they name. All slots are released at
                                    // the end of the region or before an early exit.
                                    List<HRegion> hRegionCurT = new List<HRegion>();
                                    for (int j = 0; j < transLst.Count; j++)
                                    {
                                        hRegionCurT.Add(null);
                                        if (transLst[j] != -1)
                                        {
                                            HHomMat2D hHomMat2D1 = new HHomMat2D();
                                            // The region is moved from its taught reference pose
                                            // to the match pose of channel j plus the region's own
                                            // offsets and the channel's correction. In the
                                            // several-template mode the reference pose is chosen
                                            // by the template index found for channel j.
                                            // OffsetAngle is divided by 1000 before it is added,
                                            // so a setting of 5 adds 0.005 to the angle.
                                            if (CurrProduct.GetPos((int)Pos).MulShapeModel)
                                            {
                                                hHomMat2D1.VectorAngleToRigid(CurrProduct.GetPos((int)Pos).MulRegionModelRows[transLst[j]][(int)hModelIDs[j]], CurrProduct.GetPos((int)Pos).MulRegionModelCols[transLst[j]][(int)hModelIDs[j]],
                                                    CurrProduct.GetPos((int)Pos).MulRegionModelAngles[transLst[j]][(int)hModelIDs[j]], (double)hRows[j] + regionInfo.OffsetRow + RowOffset[channelID], (double)hColumns[j] + regionInfo.OffsetCol + ColOffset[channelID], (double)hAngle[j] + regionInfo.OffsetAngle / 1000 + AngleOffset[channelID]);
                                                hRegionCur = hMulRegions[channelID][regionIndex].AffineTransRegion(hHomMat2D1, "nearest_neighbor");
                                            }
                                            else
                                            {
                                                hHomMat2D1.VectorAngleToRigid(CurrProduct.GetPos((int)Pos).RegionModelRows[transLst[j]], CurrProduct.GetPos((int)Pos).RegionModelCols[transLst[j]],
                                                    CurrProduct.GetPos((int)Pos).RegionModelAngles[transLst[j]], (double)hRows[j] + regionInfo.OffsetRow + RowOffset[channelID], (double)hColumns[j] + regionInfo.OffsetCol + ColOffset[channelID], (double)hAngle[j] + regionInfo.OffsetAngle / 1000 + AngleOffset[channelID]);
                                                hRegionCur = hMulRegions[channelID][regionIndex].AffineTransRegion(hHomMat2D1, "nearest_neighbor");
                                            }

                                            // With AI detection on for light j + 1 (LightID is
                                            // 1-based), every connected part of the placed region
                                            // gives one result built from the points GetRect2Point
                                            // returns for the part and for its holes.
                                            if (regionInfo.AiDetect.enabled && regionInfo.AiDetect.LightID.Contains(j + 1))
                                            {
                                                HRegion parts = hRegionCur.Connection();
                                                int partCount = parts.CountObj();
                                                List<RegionDetectResult> objDetectResults = new List<RegionDetectResult>();
                                                for (int num = 0; num < partCount; num++)
                                                {
                                                    HRegion oneRegion = parts.SelectObj(num + 1);
                                                    //运算出最小外接矩形的角度
                                                    double angle = ImgProcUtil.GetRect2Point(oneRegion, out HTuple row, out HTuple column);
                                                    //填充缺陷内部孔洞
                                                    HRegion regionFill = oneRegion.FillUp();
                                                    //实心部分做差得到圆环
                                                    HRegion regionDif = regionFill.Difference(oneRegion);
                                                    HRegion regionConn = regionDif.Connection();
                                                    HRegion regionMax = regionConn.SelectShapeStd("max_area", 70);
                                                    // The hole area is the filled part minus the part;
                                                    // points 5 to 8 and Angle1 come from it, while
                                                    // points 1 to 4 and Angle come from the part itself.
                                                    double angle1 = ImgProcUtil.GetRect2Point(regionDif, out HTuple rowHole, out HTuple columnHole);
                                                    regionFill.Dispose(); regionDif.Dispose(); regionConn.Dispose(); regionMax.Dispose();
                                                    oneRegion.Dispose();
                                                    // In the classification mode each part becomes its
                                                    // own entry in AiDetects. In the detection mode all
                                                    // parts of the region go into one list added to
                                                    // AiObjDetects, and Angle1 is not set.
                                                    if (regionInfo.AiDetect.Mode == AIMode.图像分类)
                                                    {
                                                        smallInfo.AiDetects.Add(new RegionDetectResult()
                                                        {
                                                            Enabled = true,
                                                            Point1 = new HPoint() { X = column[0].D, Y = row[0].D },
                                                            Point2 = new HPoint() { X = column[1].D, Y = row[1].D },
                                                            Point3 = new HPoint() { X = column[2].D, Y = row[2].D },
                                                            Point4 = new HPoint() { X = column[3].D, Y = row[3].D },
                                                            Point5 = new HPoint() { X = columnHole[0].D, Y = rowHole[0].D },
                                                            Point6 = new HPoint() { X = columnHole[1].D, Y = rowHole[1].D },
                                                            Point7 = new HPoint() { X = columnHole[2].D, Y = rowHole[2].D },
                                                            Point8 = new HPoint() { X = columnHole[3].D, Y = rowHole[3].D },
                                                            Angle = angle,
                                                            Angle1 = angle1,
                                                            ModelID = regionInfo.AiDetect.modelID,
                                                            ChannelIDs = regionInfo.AiDetect.LightID,
                                                            ID = regionInfo.id,
                                                            Name = regionInfo.AiDetect.Name,
                                                            Type = regionInfo.AiDetect.Type,
                                                            AiDefects = regionInfo.AiDetect.aiDefects
                                                        });
                                                    }
                                                    else if (regionInfo.AiDetect.Mode == AIMode.目标检测)
                                                    {
                                                        objDetectResults.Add(new RegionDetectResult()
                                                        {
                                                            Enabled = true,
                                                            Point1 = new HPoint() { X = column[0].D, Y = row[0].D },
                                                            Point2 = new HPoint() { X = column[1].D, Y = row[1].D },
                                                            Point3 = new HPoint() { X = column[2].D, Y = row[2].D },
                                                            Point4 = new HPoint() { X = column[3].D, Y = row[3].D },
                                                            Point5 = new HPoint() { X = columnHole[0].D, Y = rowHole[0].D },
                                                            Point6 = new HPoint() { X = columnHole[1].D, Y = rowHole[1].D },
                                                            Point7 = new HPoint() { X = columnHole[2].D, Y = rowHole[2].D },
                                                            Point8 = new HPoint() { X = columnHole[3].D, Y = rowHole[3].D },
                                                            Angle = angle,
                                                            ModelID = regionInfo.AiDetect.modelID,
                                                            ChannelIDs = regionInfo.AiDetect.LightID,
                                                            ID = regionInfo.id,
                                                            Name = regionInfo.AiDetect.Name,
                                                            Type = regionInfo.AiDetect.Type,
                                                            AiDefects = regionInfo.AiDetect.aiDefects
                                                        });
                                                    }
                                                }
                                                if (regionInfo.AiDetect.Mode == AIMode.目标检测)
                                                    smallInfo.AiObjDetects.Add(objDetectResults);
                                                else
                                                    objDetectResults = null;
                                                parts.Dispose();
                                            }
                                            // Deform segmentation runs only when deform data
                                            // exists for this channel and region; it replaces the
                                            // rigidly placed region with the deformed contour of
                                            // that data.
                                            if (regionInfo.SegType == RegionSegType.形变动态分割 && Deforms.Count > channelID && Deforms[channelID].Count > regionIndex
                                                && Deforms[channelID][regionIndex] != null)//形变分割
                                            {
                                                #region 加载FeatureModel数据
                                                if (hRows.TupleLength() > 0)
                                                {
                                                    HHomMat2D hom = new HHomMat2D();
                                                    // The deformed contour is moved from the pose stored
                                                    // with the deform data to the match pose of
                                                    // poseChannel, channel 0 when only one channel is
                                                    // matched, and filled. The region offsets and
                                                    // channel corrections of the rigid placement above
                                                    // are not applied to it.
                                                    hom.VectorAngleToRigid(Deforms[channelID][regionIndex]
                                                    .Row, Deforms[channelID][regionIndex]
                                                    .Col, Deforms[channelID][regionIndex]
                                                    .Angle, (double)hRows[poseChannel], (double)hColumns[poseChannel], (double)hAngle[poseChannel]);
                                                    HXLDCont xldCurAff = Deforms[channelID][regionIndex]
                                                        .deformedContour.AffineTransContourXld(hom);
                                                    hRegionCur.Dispose();
                                                    hRegionCur = xldCurAff.GenRegionContourXld("filled");
                                                    // IsReverse keeps the rest of the convex hull, so
                                                    // the inspected area becomes the part of the hull
                                                    // outside the contour.
                                                    if (regionInfo.IsReverse)
                                                    {
                                                        HRegion convexArea = hRegionCur.ShapeTrans("convex");
                                                        hRegionCur = convexArea.Difference(hRegionCur);
                                                        convexArea.Dispose();
                                                    }
                                                    // Morphology runs in the order open, close, erode,
                                                    // dilate, each only for a value above 0, and Union1
                                                    // then merges all parts into one region.
                                                    if (regionInfo.openvalue > 0) hRegionCur = hRegionCur.OpeningCircle(regionInfo.openvalue);
                                                    if (regionInfo.closevalue > 0) hRegionCur = hRegionCur.ClosingCircle(regionInfo.closevalue);
                                                    if (regionInfo.erovalue > 0) hRegionCur = hRegionCur.ErosionCircle(regionInfo.erovalue);
                                                    if (regionInfo.dilavalue > 0) hRegionCur = hRegionCur.DilationCircle(regionInfo.dilavalue);
                                        
                                                    hRegionCur = hRegionCur.Union1();

                                                    xldCurAff.Dispose();
                                                    hom = null;
                                                }
                                                else
                                                {
                                                    // hRows is empty only when no channel set a pose;
                                                    // the rigidly placed region is then kept and the
                                                    // error is logged with the batch row and die index.
                                                    AppLog.Error("RowIndex:" + RowIndex + ",i:" + i + ",shape模板未找到！");
                                                }
                                                #endregion
                                            }
                                            else if (regionInfo.SegType == RegionSegType.阈值动态分割)
                                            {
                                                // Threshold segmentation works on each connected
                                                // part of the placed region alone, in the raw image
                                                // for ImageSpace.原始 and in
                                                // SpaceImgs[channelID][imgspace − 1] otherwise. A
                                                // region of three parts gives three thresholds whose
                                                // results are merged.
                                                HImage reflectImg;
                                                if (regionInfo.imgspace == ImageSpace.原始)
                                                {
                                                    reflectImg = Imgs[channelID];
                                                }
                                                else
                                                {
                                                    reflectImg = SpaceImgs[channelID][(int)regionInfo.imgspace - 1];
                                                }
                                                HRegion parts = hRegionCur.Connection();
                                                int partCount = parts.CountObj();
                                                HRegion thresholded = new HRegion();
                                                thresholded.GenEmptyRegion();
                                                for (int num = 1; num <= partCount; num++)
                                                {
                                                    HImage partImg = reflectImg.ReduceDomain(parts.SelectObj(num));
                                                    HRegion partRegion = partImg.Threshold(regionInfo.minthreshold, regionInfo.maxthreshold);
                                                    // selectstd keeps only the largest blob of each
                                                    // part, and shapetrans then replaces it by its
                                                    // convex hull before the same morphology chain as
                                                    // the deform branch.
                                                    if (regionInfo.selectstd) 
                                                    {
                                                        partRegion = partRegion.Connection();
                                                        partRegion = partRegion.SelectShapeStd("max_area", 70);
                                                    }
                                                    if (regionInfo.shapetrans) partRegion = partRegion.ShapeTrans("convex");
                                                    if (regionInfo.openvalue > 0) partRegion = partRegion.OpeningCircle(regionInfo.openvalue);
                                                    if (regionInfo.closevalue > 0) partRegion = partRegion.ClosingCircle(regionInfo.closevalue);
                                                    if (regionInfo.erovalue > 0) partRegion = partRegion.ErosionCircle(regionInfo.erovalue);
                                                    if (regionInfo.dilavalue > 0) partRegion = partRegion.DilationCircle(regionInfo.dilavalue);
                                                    thresholded = thresholded.Union2(partRegion);
                                                    partRegion.Dispose();
                                                }
                                                // Connection followed by Union1 leaves one region. A
                                                // part with no pixels in range adds nothing, and
                                                // when no part has any, the empty result still
                                                // replaces the placed region.
                                                thresholded = thresholded.Connection().Union1();
                                                hRegionCur.Dispose();
                                                hRegionCur = thresholded;
                                                parts.Dispose();
                                                parts = null;
                                            }
                                            else if (regionInfo.SegType == RegionSegType.匹配动态分割)
                                            {
                                                // Match segmentation needs a template list for this
                                                // channel and region; without one the rigidly placed
                                                // region stays as it is.
                                                if (MatchRegionModels != null && MatchRegionModels.Count > channelID
                                                    && MatchRegionModels[channelID] != null
                                                    && MatchRegionModels[channelID].Count > regionIndex
                                                    && MatchRegionModels[channelID][regionIndex] != null)
                                                {
                                                    HImage reflectImg;
                                                    if (regionInfo.imgspace == ImageSpace.原始)
                                                    {
                                                        reflectImg = Imgs[channelID];
                                                    }
                                                    else
                                                    {
                                                        reflectImg = SpaceImgs[channelID][(int)regionInfo.imgspace - 1];
                                                    }
                                                    // The parts come from the taught region, not the
                                                    // placed one. Part k (1-based, in Connection order)
                                                    // pairs with template k − 1 and MatchRegionInfo[k −
                                                    // 1], so the templates must be listed in the order
                                                    // Connection returns the parts; a part without a
                                                    // template or settings is skipped.
                                                    HRegion parts = hMulRegions[channelID][regionIndex].Connection();
                                                    int partCount = parts.CountObj();
                                                    HRegion matchRst = new HRegion();
                                                    matchRst.GenEmptyRegion();
                                                    for (int conIndex = 1; conIndex <= partCount; conIndex++)
                                                    {
                                                        if (MatchRegionModels[channelID][regionIndex].Count < conIndex || MatchRegionModels[channelID][regionIndex][conIndex - 1] == null
                                                            || regionInfo.MatchRegionInfo.Count < conIndex)
                                                            continue;
                                                        HShapeModel model = MatchRegionModels[channelID][regionIndex][conIndex - 1];
                                                        HRegion hRegionOne = parts.SelectObj(conIndex);
                                                        // Each part is moved with the same transform as the
                                                        // whole region and widened by a circle of radius
                                                        // 6.5, which bounds the search for its template.
                                                        HRegion hRegionAfOne = hRegionOne.AffineTransRegion(hHomMat2D1, "nearest_neighbor");
                                                        HRegion searchRegion = hRegionAfOne.DilationCircle(6.5);
                                                        HImage searchImg = reflectImg.ReduceDomain(searchRegion);

                                                        MatchInfo hMatchInfo = regionInfo.MatchRegionInfo[conIndex - 1];
                                                        HTuple mrow, mcolumn, mangle, mscore;

                                                        // One instance is searched with least-squares
                                                        // refinement, angles given in degrees and turned
                                                        // into radians.
                                                        searchImg.FindShapeModel(model, new HTuple(hMatchInfo.angleStart).TupleRad(), new HTuple(hMatchInfo.angleEnd).TupleRad(), 
                                                            hMatchInfo.minScore / 100, 1, hMatchInfo.overLap, "least_squares", hMatchInfo.numLevels, hMatchInfo.greediness, out mrow, out mcolumn, out mangle, out mscore);
                                                        if (mrow.TupleLength() > 0)
                                                        {
                                                            // The template's contour is taken at pyramid level 1
                                                            // relative to the template origin, so a rigid move
                                                            // from (0, 0, 0) to the match pose puts it onto the
                                                            // die.
                                                            HXLDCont hXLDCont = model.GetShapeModelContours(1);
                                                            HHomMat2D hom = new HHomMat2D();
                                                            hom.VectorAngleToRigid(0, 0, 0, (double)mrow[0], (double)mcolumn[0], (double)mangle[0]);
                                                            HXLDCont xldCurAff = hXLDCont.AffineTransContourXld(hom);
                                                            HRegion partRegion = xldCurAff.GenRegionContourXld("filled");
                                                            if (regionInfo.openvalue > 0) partRegion = partRegion.OpeningCircle(regionInfo.openvalue);
                                                            if (regionInfo.closevalue > 0) partRegion = partRegion.ClosingCircle(regionInfo.closevalue);
                                                            if (regionInfo.erovalue > 0) partRegion = partRegion.ErosionCircle(regionInfo.erovalue);
                                                            if (regionInfo.dilavalue > 0) partRegion = partRegion.DilationCircle(regionInfo.dilavalue);
                                                            matchRst = matchRst.Union2(partRegion);
                                                            hXLDCont.Dispose();
                                                            xldCurAff.Dispose();
                                                            partRegion.Dispose();
                                                        }
                                                        else
                                                        {
                                                            // A part that is not found is logged with 1-based
                                                            // channel and region numbers and adds no area.
                                                            AppLog.Error($"工位:{Pos}，通道:{channelID + 1},区域:{regionIndex + 1},连通域:{conIndex}匹配失败，请调整参数或模板!");
                                                        }
                                                        hRegionOne.Dispose();
                                                        searchRegion.Dispose();
                                                        hRegionAfOne.Dispose();
                                                        mrow.Dispose(); mcolumn.Dispose(); mangle.Dispose(); mscore.Dispose();
                                                    }
                                                    // The placed region is replaced only when at least
                                                    // one part was found and gave area; otherwise the
                                                    // rigidly placed region is used.
                                                    if (matchRst.Area > 0)
                                                    {
                                                        hRegionCur.Dispose();
                                                        hRegionCur = matchRst;
                                                    }
                                                    parts.Dispose();
                                                }
                                            }
                                            // Slot j keeps the final region of whichever
                                            // segmentation ran; the checks below read it in place,
                                            // except the DoubleD check, which works on a clone.
                                            hRegionCurT[j] = hRegionCur;
                                            // With IsReduceSave on, regions marked isReduce are
                                            // eroded and then dilated on a clone, and the clone is
                                            // added to ReduceRegion, which grows over all dies of
                                            // this call.
                                            if (CurrProduct.GetPos((int)Pos).IsReduceSave)
                                            {
                                                if (regionInfo.isReduce)
                                                {
                                                    HRegion hCur = hRegionCur.Clone();
                                                    if (regionInfo.reduceErosion > 0)
                                                    {
                                                        hCur = hCur.ErosionCircle(regionInfo.reduceErosion);
                                                    }
                                                    if (regionInfo.reduceDilation > 0)
                                                    {
                                                        hCur = hCur.DilationCircle(regionInfo.reduceDilation);
                                                    }

                                                    ReduceRegion = ReduceRegion.Union2(hCur);
                                                    hCur.Dispose();
                                                }
                                            }

                                            hHomMat2D1 = null;
                                        }
                                    }
                                    tc1.Reset();
                                    #endregion
                                    #region 执行检测
                                    //亮斑
                                    List<PreFlawInfo> hPreFlawInfos = new List<PreFlawInfo>();
                                    // HeiDianDefect check (defectID 2, index 0). flawInfos is
                                    // declared here and reused by every later check through its
                                    // out parameter, and each check writes a new result into it
                                    // when it runs.
                                    DefectInfo defectInfo = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].HeiDianDefect;
                                    DefectData flawInfos = new DefectData();
                                    if (defectInfo.enabled || defectInfo.funenable)
                                    {
                                        // pm is the 0-based model channel the check names; with
                                        // mul_model_channel off it is 0, the only slot that is
                                        // filled in that mode.
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        HRegion regionBase = hR;

                                        // baseRegion is a region id, not an index. The last region
                                        // with that id wins. If none matches, baseIndex stays 0 and the
                                        // first region is used. The region passed on is the one
                                        // from hMulRegions in model coordinates, not a copy placed
                                        // on this die.
                                        if (defectInfo.baseRegion > 0)
                                        {
                                            int baseIndex = 0;
                                            for (int rr = 0; rr < CurrProduct.GetPos((int)Pos).MulRegions[channelID].Count; rr++)
                                            {
                                                if (CurrProduct.GetPos((int)Pos).MulRegions[channelID][rr].id == defectInfo.baseRegion)
                                                {
                                                    baseIndex = rr;
                                                }
                                            }
                                            regionBase = hMulRegions[channelID][baseIndex];
                                        }
                                        else
                                        {
                                            regionBase = hR;
                                        }
                                        #region 原图/空间转换过的图
                                        // imgchannel is 1-based. A null raw image skips the
                                        // search; otherwise the image is Imgs[imgchannel − 1] for
                                        // ImageSpace.原始 and SpaceImgs[imgchannel − 1][imgSpace −
                                        // 1] for any other space.
                                        if (Imgs[defectInfo.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo.imgchannel - 1][(int)defectInfo.imgSpace - 1];

                                            }

                                            // The converted images of the check's channel are
                                            // passed along when SpaceImgs reaches that channel,
                                            // and null otherwise.
                                            List<HImage> colorSpaceImgsByColor = null;
                                            if (SpaceImgs != null && SpaceImgs.Count >= defectInfo.imgchannel)
                                            {
                                                colorSpaceImgsByColor = SpaceImgs[defectInfo.imgchannel - 1];
                                            }
                                            // With connInspect each connected part of the placed
                                            // region is searched alone, in Connection order, and
                                            // the loop stops at the first part with a found
                                            // defect; pass and flawInfos then come from that part
                                            // or, when nothing is found, from the last part.
                                            if (defectInfo.connInspect)
                                            {
                                                HRegion hCon = hR.Connection();
                                                int hCountCon = hCon.CountObj();
                                                for (int hConI = 1; hConI <= hCountCon; hConI++)
                                                {
                                                    HRegion hConS = hCon.SelectObj(hConI);
                                                    pass = _TDefect.FindBlobDefect(defectInfo, hConS, regionBase, curImg, Imgs, out flawInfos, colorSpaceImgsByColor, dieRow, dieCol, waferW, waferH);
                                                    hConS.Dispose();
                                                    if (flawInfos.Found)
                                                    {
                                                        break;
                                                    }
                                                }
                                                hCon.Dispose();
                                            }
                                            else
                                            {
                                                // Without connInspect the whole placed region is
                                                // searched once against the base region.
                                                pass = _TDefect.FindBlobDefect(defectInfo, hR, regionBase, curImg, Imgs, out flawInfos, colorSpaceImgsByColor, dieRow, dieCol, waferW, waferH);
                                            }
                                        }
                                        #endregion

                                        // Candidates are kept only in showTest mode, and for a
                                        // passing check as well as a failing one.
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            // ImgChannel of each result is set to the region's
                                            // 0-based channel, not to the check's imgchannel.
                                            foreach (DefectResult one in flawInfos.defectResults)
                                            {
                                                one.ImgChannel = channelID;
                                            }
                                            smallInfo.DefectResults.AddRange(flawInfos.defectResults);
                                            // The die's defectID and defectData are overwritten by
                                            // every later check that finds a defect, so with
                                            // procAll on they end up holding the last one, while
                                            // DefectLst keeps all of them in order.
                                            flawInfos.defectID = 2;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo.imgchannel;
                                            smallInfo.defectID = defectInfo.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;

                                            // A missing defect class is replaced by a new
                                            // DefectClass, so levelID is taken from NGLevel in
                                            // both cases and the 1000 start value is overwritten.
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            // wflevel is 1 for a check set to 暗瑕疵 contrast and 2
                                            // for any other; some later checks fix it at 1 or 2
                                            // instead.
                                            int wflevel = defectInfo.contrast == DefectContrast.暗瑕疵 ? 1 : 2;
                                            // AllDefectLevel keeps one entry per NG level for the
                                            // die: a second defect with a level already present
                                            // adds nothing, and a new level takes the next
                                            // defectResultIndex, so levels 3, 3 and 5 give entries
                                            // numbered 1 and 2.
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo.defectID, levelID, defectInfo.imgchannel, defectClass.ReportID, wflevel));
                                            }

                                            // In showTest mode the found flaws are tagged with the
                                            // 1-based region, the 1-based channel and the check's
                                            // defect ids before they are added to the die's Flaws;
                                            // null entries are added untagged.
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                // A break here leaves the whole region loop for this
                                                // channel, not just this check. The remaining checks
                                                // of this region and all later regions of the
                                                // channel are skipped, and this region gets no
                                                // preFlaws or RegionTime entry. The channel loop
                                                // still goes on, so other channels are inspected.
                                                // With procAll on, every check and region runs and a
                                                // die can collect several defects. The region's
                                                // placed copies are released before the break.
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    // The candidate list is added whether the check ran or not, so
                                    // the index of each later check stays fixed.
                                    resultFlaws.Add(hPreFlawInfos);
                                    tc1.Reset();
                                    //黑线
                                    List<PreFlawInfo> hPreFlawInfos1 = new List<PreFlawInfo>();
                                    // HeiXianDefect check (defectID 3, index 1). It follows the
                                    // same flow as the HeiDian check with its own settings,
                                    // including the base-region lookup by id and the per-part
                                    // search.
                                    DefectInfo defectInfo1 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].HeiXianDefect;
                                    if (defectInfo1.enabled || defectInfo1.funenable)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo1.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        HRegion regionBase = hR;
                                        // As in the check above, the last region with this id
                                        // wins, index 0 is used when none matches, and the region
                                        // is taken unplaced from hMulRegions.
                                        if (defectInfo1.baseRegion > 0)
                                        {
                                            int baseIndex = 0;
                                            for (int rr = 0; rr < CurrProduct.GetPos((int)Pos).MulRegions[channelID].Count; rr++)
                                            {
                                                if (CurrProduct.GetPos((int)Pos).MulRegions[channelID][rr].id == defectInfo1.baseRegion)
                                                {
                                                    baseIndex = rr;
                                                }
                                            }
                                            regionBase = hMulRegions[channelID][baseIndex];
                                        }
                                        else
                                        {
                                            regionBase = hR;
                                        }
                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo1.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo1.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo1.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo1.imgchannel - 1][(int)defectInfo1.imgSpace - 1];
                                            }

                                            List<HImage> colorSpaceImgsByColor = null;
                                            if (SpaceImgs != null && SpaceImgs.Count >= defectInfo1.imgchannel)
                                            {
                                                colorSpaceImgsByColor = SpaceImgs[defectInfo1.imgchannel - 1];
                                            }
                                            // Per-part search as above: parts in Connection order,
                                            // stop at the first part with a found defect.
                                            if (defectInfo1.connInspect)
                                            {
                                                HRegion hCon = hR.Connection();
                                                int hCountCon = hCon.CountObj();
                                                for (int hConI = 1; hConI <= hCountCon; hConI++)
                                                {
                                                    HRegion hConS = hCon.SelectObj(hConI);
                                                    pass = _TDefect.FindBlobDefect(defectInfo1, hConS, regionBase, curImg, Imgs, out flawInfos, colorSpaceImgsByColor, dieRow, dieCol, waferW, waferH);
                                                    hConS.Dispose();
                                                    if (flawInfos.Found)
                                                    {
                                                        break;
                                                    }
                                                }
                                                hCon.Dispose();
                                            }
                                            else
                                            {
                                                pass = _TDefect.FindBlobDefect(defectInfo1, hR, regionBase, curImg, Imgs, out flawInfos, colorSpaceImgsByColor, dieRow, dieCol, waferW, waferH);
                                            }
                                        }
                                        #endregion

                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos1.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            foreach (DefectResult one in flawInfos.defectResults)
                                            {
                                                one.ImgChannel = channelID;
                                            }
                                            smallInfo.DefectResults.AddRange(flawInfos.defectResults);
                                            // defectID 3 marks this result as coming from the
                                            // HeiXian check, in line with its index 1.
                                            flawInfos.defectID = 3;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo1.imgchannel;
                                            smallInfo.defectID = defectInfo1.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo1.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo1.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = defectInfo1.contrast == DefectContrast.暗瑕疵 ? 1 : 2;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo1.defectID, levelID, defectInfo1.imgchannel, defectClass.ReportID, wflevel));
                                            }

                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo1.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                            // Same early exit as the HeiDian check; the region's
                                            // placed copies are released first, and this region
                                            // adds no preFlaws or timing.
                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos1);
                                    tc1.Reset();

                                    //指印胶水
                                    List<PreFlawInfo> hPreFlawInfos2 = new List<PreFlawInfo>();
                                    // FingerDJ check (defectID 4, index 2). It searches the placed
                                    // region in an image whose domain is cut down to that region,
                                    // and the cut image is released right after the call.
                                    FingerDuoJin defectInfo2 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].FingerDJ;
                                    if (defectInfo2.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo2.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo2.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo2.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo2.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo2.imgchannel - 1][(int)defectInfo2.imgSpace - 1];
                                            }
                                            HImage timg = curImg.ReduceDomain(hR);
                                            // pass and flawInfos are taken from this single call;
                                            // there is no per-part search for this check.
                                            pass = _TDefect.FindFingerDuoJin(defectInfo2, hR, timg, out flawInfos);
                                            timg.Dispose();
                                            timg = null;
                                        }
                                        #endregion
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos2.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            flawInfos.defectID = 4;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo2.imgchannel;
                                            smallInfo.defectID = defectInfo2.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo2.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo2.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            // wflevel is fixed at 1 for this check whatever its
                                            // contrast.
                                            int wflevel = 1;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo2.defectID, levelID, defectInfo2.imgchannel, defectClass.ReportID, wflevel));
                                            }
                                            // Here the early exit comes before the showTest block,
                                            // so with procAll off a found defect leaves no false
                                            // RegionResult entry and no Flaws for this check. The
                                            // same order holds for every later check up to the
                                            // offset check.
                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo2.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos2);
                                    tc1.Reset();
                                    //隔膜裂片
                                    List<PreFlawInfo> hPreFlawInfos3 = new List<PreFlawInfo>();
                                    // Split check (defectID 5, index 3). FindSplitDefect receives
                                    // the full image curImg together with the placed region.
                                    SplitInfo defectInfo3 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].SplitDefect;
                                    if (defectInfo3.enabled)
                                    {

                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo3.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo3.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo3.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo3.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo3.imgchannel - 1][(int)defectInfo3.imgSpace - 1];

                                            }
                                            HImage timg = curImg.ReduceDomain(hR);
                                            pass = _TDefect.FindSplitDefect(defectInfo3, hR, curImg, out flawInfos);
                                            timg.Dispose();
                                            timg = null;
                                        }
                                        #endregion
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos3.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            // defectID 5 ties the result to index 3 of
                                            // resultFlaws.
                                            flawInfos.defectID = 5;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo3.imgchannel;
                                            smallInfo.defectID = defectInfo3.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo3.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo3.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = defectInfo3.contrast == DefectContrast.暗瑕疵 ? 1 : 2;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo3.defectID, levelID, defectInfo3.imgchannel, defectClass.ReportID, wflevel));
                                            }
                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo3.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos3);
                                    tc1.Reset();


                                    //槽壁凸起异常
                                    List<PreFlawInfo> hPreFlawInfos4 = new List<PreFlawInfo>();
                                    // CBHuan check (defectID 6, index 4). FindCBHuan receives the
                                    // raw image Imgs[imgchannel − 1] whatever imgSpace selects,
                                    // and wflevel is fixed at 1.
                                    CBHuanInfo defectInfo4 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].CBHuanDefect;
                                    if (defectInfo4.enabled)
                                    {

                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo4.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo4.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo4.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo4.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo4.imgchannel - 1][(int)defectInfo4.imgSpace - 1];
                                            }

                                            HImage timg = curImg.ReduceDomain(hR);
                                            pass = _TDefect.FindCBHuan(defectInfo4, hR, Imgs[defectInfo4.imgchannel - 1], out flawInfos);
                                            timg.Dispose();
                                            timg = null;
                                        }
                                        #endregion
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos4.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            flawInfos.defectID = 6;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo4.imgchannel;
                                            smallInfo.defectID = defectInfo4.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo4.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;

                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo4.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = 1;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo4.defectID, levelID, defectInfo4.imgchannel, defectClass.ReportID, wflevel));
                                            }

                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo4.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos4);
                                    tc1.Reset();

                                    //槽壁竖条异常
                                    List<PreFlawInfo> hPreFlawInfos5 = new List<PreFlawInfo>();
                                    // CBZhuTiao check (defectID 7, index 5).
                                    CBZhuTiaoInfo defectInfo5 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].CBZhuTiaoDefect;
                                    if (defectInfo5.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo5.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        HRegion baseRegion = hR;
                                        // With funtype above 0 a second base region is used: the
                                        // taught region numbered baseID (1-based) of this channel,
                                        // placed with the pose of channel pm taken from the
                                        // position's ModelRows, ModelCols and ModelAngles plus
                                        // this region's offsets. RowOffset, ColOffset and
                                        // AngleOffset are not added to this placement.
                                        if (defectInfo5.funtype > 0)
                                        {
                                            // A baseID of 0 is treated as region 1 and written
                                            // back into the settings object, so later dies read 1
                                            // directly.
                                            if (defectInfo5.baseID == 0)
                                            {
                                                defectInfo5.baseID = 1;
                                            }
                                            baseRegion = hMulRegions[channelID][defectInfo5.baseID - 1];
                                            HHomMat2D baseHomMat2D = new HHomMat2D();
                                            baseHomMat2D.VectorAngleToRigid(CurrProduct.GetPos((int)Pos).ModelRows[pm], CurrProduct.GetPos((int)Pos).ModelCols[pm], CurrProduct.GetPos((int)Pos).ModelAngles[pm], (double)hRows[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetRow, 
                                                (double)hColumns[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetCol, (double)hAngle[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetAngle / 1000);
                                            baseRegion = baseRegion.AffineTransRegion(baseHomMat2D, "nearest_neighbor");
                                        }
                                        else
                                        {
                                            baseRegion = hR;
                                        }
                                        bool traced = false;
                                        // traced is passed to FindCBZhuTiao and is true only for die 0
                                        // of row 11.
                                        if(RowIndex == 11 && i == 0)
                                        {
                                            traced = true;
                                        }
                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo5.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo5.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo5.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo5.imgchannel - 1][(int)defectInfo5.imgSpace - 1];
                                            }

                                            // The traced flag and both regions go to
                                            // FindCBZhuTiao; hR is the placed region of slot pm
                                            // and baseRegion either the same region or the placed
                                            // base copy.
                                            pass = _TDefect.FindCBZhuTiao(defectInfo5, traced, hR, baseRegion, curImg, out flawInfos);
                                        }
                                        #endregion
                                        // The base region placed above is this die's own copy; hR stays with hRegionCurT.
                                        if (defectInfo5.funtype > 0) baseRegion.Dispose();
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos5.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            // defectID 7 ties the result to index 5 of
                                            // resultFlaws.
                                            flawInfos.defectID = 7;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo5.imgchannel;
                                            smallInfo.defectID = defectInfo5.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo5.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo5.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = defectInfo5.contrast == DefectContrast.暗瑕疵 ? 1 : 2;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo5.defectID, levelID, defectInfo5.imgchannel, defectClass.ReportID, wflevel));
                                            }
                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo5.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos5);
                                    tc1.Reset();
                                    //mesa缺失
                                    List<PreFlawInfo> hPreFlawInfos6 = new List<PreFlawInfo>();
                                    // MesaLost check (defectID 8, index 6). Its base region is
                                    // built the same way as for the CBZhuTiao check, baseID 0
                                    // again becoming 1 in the settings, and wflevel is fixed at 1.
                                    MesaLostInfo defectInfo6 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].MesaLostDefect;
                                    if (defectInfo6.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo6.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        HRegion baseRegion = hR;
                                        if (defectInfo6.funtype > 0)
                                        {
                                            if (defectInfo6.baseID == 0)
                                            {
                                                defectInfo6.baseID = 1;
                                            }
                                            baseRegion = hMulRegions[channelID][defectInfo6.baseID - 1];
                                            HHomMat2D baseHomMat2D = new HHomMat2D();
                                            baseHomMat2D.VectorAngleToRigid(CurrProduct.GetPos((int)Pos).ModelRows[pm], CurrProduct.GetPos((int)Pos).ModelCols[pm], CurrProduct.GetPos((int)Pos).ModelAngles[pm], (double)hRows[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetRow,
                                                (double)hColumns[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetCol, (double)hAngle[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetAngle / 1000);
                                            baseRegion = baseRegion.AffineTransRegion(baseHomMat2D, "nearest_neighbor");
                                        }
                                        else
                                        {
                                            baseRegion = hR;
                                        }
                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo6.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo6.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo6.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo6.imgchannel - 1][(int)defectInfo6.imgSpace - 1];
                                            }

                                            pass = _TDefect.FindMesaLost(defectInfo6, hR, baseRegion, curImg, out flawInfos);
                                        }
                                        #endregion
                                        // The placed base copy belongs to this die and is released
                                        // here; hR stays in hRegionCurT until the region ends.
                                        if (defectInfo6.funtype > 0) baseRegion.Dispose();
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos6.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            flawInfos.defectID = 8;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo6.imgchannel;
                                            smallInfo.defectID = defectInfo6.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo6.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo6.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = 1;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo6.defectID, levelID, defectInfo6.imgchannel, defectClass.ReportID, wflevel));
                                            }
                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo6.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos6);
                                    tc1.Reset();
                                    //区域平均灰度缺失
                                    List<PreFlawInfo> hPreFlawInfos7 = new List<PreFlawInfo>();
                                    // Annual check (defectID 9, index 7). It searches the placed
                                    // region in the chosen image; wflevel is fixed at 1.
                                    AnnualInfo defectInfo7 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].AnnualDefect;
                                    if (defectInfo7.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo7.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo7.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo7.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo7.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo7.imgchannel - 1][(int)defectInfo7.imgSpace - 1];
                                            }
                                            pass = _TDefect.FindAnnualDefect(defectInfo7, hR, curImg, out flawInfos);
                                        }
                                        #endregion
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos7.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            flawInfos.defectID = 9;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo7.imgchannel;
                                            smallInfo.defectID = defectInfo7.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo7.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo7.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = 1;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo7.defectID, levelID, defectInfo7.imgchannel, defectClass.ReportID, wflevel));
                                            }

                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo7.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos7);
                                    tc1.Reset();

                                    //二值化缺陷
                                    List<PreFlawInfo> hPreFlawInfos8 = new List<PreFlawInfo>();
                                    // Binary check (defectID 10, index 8). It searches the placed
                                    // region in the chosen image, and wflevel follows the contrast
                                    // setting.
                                    BinaryInfo defectInfo8 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].BinaryDefect;
                                    if (defectInfo8.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo8.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo8.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo8.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo8.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo8.imgchannel - 1][(int)defectInfo8.imgSpace - 1];
                                            }

                                            pass = _TDefect.FindBinaryDefect(defectInfo8, hR, curImg, out flawInfos);
                                        }
                                        #endregion
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos8.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            flawInfos.defectID = 10;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo8.imgchannel;
                                            smallInfo.defectID = defectInfo8.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo8.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo8.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = defectInfo8.contrast == DefectContrast.暗瑕疵 ? 1 : 2;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo8.defectID, levelID, defectInfo8.imgchannel, defectClass.ReportID, wflevel));
                                            }

                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo8.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos8);
                                    tc1.Reset();
                                    //pv残留
                                    List<PreFlawInfo> hPreFlawInfos9 = new List<PreFlawInfo>();
                                    // PVCanLiu check (defectID 11, index 9). It searches the
                                    // placed region in the chosen image, and wflevel follows the
                                    // contrast setting.
                                    PVCanLiuInfo defectInfo9 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].PVCanLiuDefect;
                                    if (defectInfo9.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo9.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo9.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo9.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo9.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo9.imgchannel - 1][(int)defectInfo9.imgSpace - 1];
                                            }

                                            pass = _TDefect.FindPVCanLiuDefect(defectInfo9, hR, curImg, out flawInfos);
                                        }
                                        #endregion
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos9.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            flawInfos.defectID = 11;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo9.imgchannel;
                                            smallInfo.defectID = defectInfo9.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo9.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo9.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = defectInfo9.contrast == DefectContrast.暗瑕疵 ? 1 : 2;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo9.defectID, levelID, defectInfo9.imgchannel, defectClass.ReportID, wflevel));
                                            }

                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo9.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos9);
                                    tc1.Reset();

                                    //隔膜跨槽
                                    List<PreFlawInfo> hPreFlawInfos10 = new List<PreFlawInfo>();
                                    // Straddle check (defectID 12, index 10). Like the CBHuan
                                    // check it passes the raw image Imgs[imgchannel − 1] to its
                                    // Find method.
                                    StraddleDefectInfo defectInfo10 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].StraddleDefect;
                                    if (defectInfo10.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo10.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo10.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo10.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo10.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo10.imgchannel - 1][(int)defectInfo10.imgSpace - 1];
                                            }
                                            pass = _TDefect.FindStraddleDefect(defectInfo10, hR, Imgs[defectInfo10.imgchannel - 1], out flawInfos);
                                        }
                                        #endregion
                                        if(AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos10.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            flawInfos.defectID = 12;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo10.imgchannel;
                                            smallInfo.defectID = defectInfo10.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo10.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo10.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = defectInfo10.contrast == DefectContrast.暗瑕疵 ? 1 : 2;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo10.defectID, levelID, defectInfo10.imgchannel, defectClass.ReportID, wflevel));
                                            }

                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo10.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos10);
                                    tc1.Reset();

                                    //DoubleD
                                    List<PreFlawInfo> hPreFlawInfos11 = new List<PreFlawInfo>();
                                    // DoubleD check (defectID 13, index 11).
                                    DoubleDDefectInfo defectInfo11 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].DoubleDDefect;
                                    if (defectInfo11.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo11.modelChannel - 1;
                                        }
                                        // The check gets a clone by ref, so FindDoubleDDefect can
                                        // replace the region without touching slot pm; the clone
                                        // is released only when showTest is off.
                                        HRegion hR = hRegionCurT[pm].Clone();
                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo11.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo11.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo11.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo11.imgchannel - 1][(int)defectInfo11.imgSpace - 1];
                                            }
                                            pass = _TDefect.FindDoubleDDefect(defectInfo11, ref hR, curImg, out flawInfos);
                                        }
                                        #endregion
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos11.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            flawInfos.defectID = 13;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo11.imgchannel;
                                            smallInfo.defectID = defectInfo11.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo11.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo11.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = defectInfo11.contrast == DefectContrast.暗瑕疵 ? 1 : 2;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo11.defectID, levelID, defectInfo11.imgchannel, defectClass.ReportID, wflevel));
                                            }

                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo11.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                        if (!AppCfg.Cfg.showTest) hR.Dispose();
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos11);
                                    tc1.Reset();

                                    //暗裂
                                    List<PreFlawInfo> hPreFlawInfos12 = new List<PreFlawInfo>();
                                    // DarkSplit check (defectID 14, index 12).
                                    DarkSplitInfo defectInfo12 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].DarkSplitDefect;
                                    if (defectInfo12.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo12.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        HRegion threRegion = hR;
                                        // threfunid names a region id: the last region with that
                                        // id is used, index 0 when none matches, and it is placed
                                        // with the pose of channel pm and this region's offsets in
                                        // the same way as the CBZhuTiao base region; the copy is
                                        // released after the call.
                                        if (defectInfo12.threfunid > 0)
                                        {
                                            int threIndex = 0;
                                            for (int rr = 0; rr < CurrProduct.GetPos((int)Pos).MulRegions[channelID].Count; rr++)
                                            {
                                                if (CurrProduct.GetPos((int)Pos).MulRegions[channelID][rr].id == defectInfo12.threfunid)
                                                {
                                                    threIndex = rr;
                                                }
                                            }
                                            threRegion = hMulRegions[channelID][threIndex];
                                            HHomMat2D threHomMat2D = new HHomMat2D();
                                            threHomMat2D.VectorAngleToRigid(CurrProduct.GetPos((int)Pos).ModelRows[pm], CurrProduct.GetPos((int)Pos).ModelCols[pm], CurrProduct.GetPos((int)Pos).ModelAngles[pm], (double)hRows[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetRow,
                                                (double)hColumns[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetCol, (double)hAngle[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetAngle / 1000);
                                            threRegion = threRegion.AffineTransRegion(threHomMat2D, "nearest_neighbor");
                                        }
                                        else
                                        {
                                            threRegion = hR;
                                        }
                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo12.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo12.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo12.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo12.imgchannel - 1][(int)defectInfo12.imgSpace - 1];
                                            }
                                            pass = _TDefect.FindDarkSplit(defectInfo12, hR, threRegion, curImg, out flawInfos);
                                        }
                                        #endregion
                                        if (defectInfo12.threfunid > 0) threRegion.Dispose();
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos12.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            flawInfos.defectID = 14;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo12.imgchannel;
                                            smallInfo.defectID = defectInfo12.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo12.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo12.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = defectInfo12.contrast == DefectContrast.暗瑕疵 ? 1 : 2;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo12.defectID, levelID, defectInfo12.imgchannel, defectClass.ReportID, wflevel));
                                            }

                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo12.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos12);
                                    tc1.Reset();
                                    //硅晶粒缺损
                                    List<PreFlawInfo> hPreFlawInfos13 = new List<PreFlawInfo>();
                                    // ChipError check (defectID 15, index 13). It gets an unplaced
                                    // clone of the taught region, a TransInfo with the reference
                                    // pose and the match pose, the chip template and the chosen
                                    // image, and returns hRegionCir; wflevel is fixed at 2.
                                    ChipErrorInfo defectInfo13 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].ChipErrorDefect;
                                    if (defectInfo13.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo13.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        TransInfo transInfo = new TransInfo();
                                        // In the several-template mode the reference pose is that
                                        // of the template found for channel pm; otherwise it is
                                        // the single reference pose of slot pm.
                                        if (CurrProduct.GetPos((int)Pos).MulShapeModel)
                                        {
                                            transInfo.ModelRow = CurrProduct.GetPos((int)Pos).MulRegionModelRows[pm][(int)hModelIDs[pm]];
                                            transInfo.ModelCol = CurrProduct.GetPos((int)Pos).MulRegionModelCols[pm][(int)hModelIDs[pm]];
                                            transInfo.ModelAngle = CurrProduct.GetPos((int)Pos).MulRegionModelAngles[pm][(int)hModelIDs[pm]];
                                        }
                                        else
                                        {
                                            transInfo.ModelRow = CurrProduct.GetPos((int)Pos).RegionModelRows[pm];
                                            transInfo.ModelCol = CurrProduct.GetPos((int)Pos).RegionModelCols[pm];
                                            transInfo.ModelAngle = CurrProduct.GetPos((int)Pos).RegionModelAngles[pm];
                                        }

                                        // The match pose adds the region's offsets and the
                                        // channel's corrections just as the rigid placement above
                                        // does, so TransInfo describes the same move as
                                        // hRegionCurT[pm].
                                        transInfo.MatchRow = (double)hRows[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetRow + RowOffset[channelID];
                                        transInfo.MatchCol = (double)hColumns[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetCol + ColOffset[channelID];
                                        transInfo.MatchAngle = (double)hAngle[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetAngle / 1000 + AngleOffset[channelID];
                                        HRegion modelRegion = hMulRegions[channelID][regionIndex].Clone();

                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo13.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo13.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo13.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo13.imgchannel - 1][(int)defectInfo13.imgSpace - 1];
                                            }

                                            pass = _TDefect.FindChipError(defectInfo13, transInfo, modelRegion, curImg, ChipModel, out flawInfos, out hRegionCir);
                                        }
                                        #endregion
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos13.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            flawInfos.defectID = 15;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo13.imgchannel;
                                            smallInfo.defectID = defectInfo13.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo13.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo13.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = 2;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo13.defectID, levelID, defectInfo13.imgchannel, defectClass.ReportID, wflevel));
                                            }

                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo13.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }

                                    resultFlaws.Add(hPreFlawInfos13);
                                    //划痕检测
                                    List<PreFlawInfo> hPreFlawInfos14 = new List<PreFlawInfo>();
                                    // Scratches check (defectID 16, index 14). For ImageSpace.原始
                                    // it takes SobelImgs instead of Imgs when useSobel is set, and
                                    // the search gets an image cut down to the placed region.
                                    ScratchesInfo defectInfo14 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].ScratchesDefect;
                                    if (defectInfo14.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo14.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo14.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo14.imgSpace == ImageSpace.原始)
                                            {
                                                if (defectInfo14.useSobel)
                                                {
                                                    curImg = SobelImgs[defectInfo14.imgchannel - 1];
                                                }
                                                else
                                                {
                                                    curImg = Imgs[defectInfo14.imgchannel - 1];
                                                }
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo14.imgchannel-1][(int)defectInfo14.imgSpace - 1];
                                            }
                                            HImage timg = curImg.ReduceDomain(hR);
                                            pass = _TDefect.FindScratchesDefect(defectInfo14, hR, timg, out flawInfos);
                                            timg.Dispose();
                                            timg = null;
                                        }
                                        #endregion
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos14.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            // defectID 16 ties the result to index 14; index 15
                                            // belongs to SizeGray, which writes no defectID.
                                            flawInfos.defectID = 16;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo14.imgchannel;
                                            smallInfo.defectID = defectInfo14.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo14.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;

                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo14.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = defectInfo14.contrast == DefectContrast.暗瑕疵 ? 1 : 2;
                                            
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo14.defectID, levelID, defectInfo14.imgchannel, defectClass.ReportID, wflevel));
                                            }

                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo14.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos14);


                                    //SizeGray：尺寸、灰度
                                    List<PreFlawInfo> hPreFlawInfos15 = new List<PreFlawInfo>();
                                    // SizeGray check (index 15) only stores the measured gray
                                    // value on the die and, in showTest mode, its candidates. It
                                    // never marks a defect, and it adds a RegionResult entry only
                                    // when disabled, so an enabled SizeGray leaves no entry in the
                                    // region's list.
                                    SizeInfo defectInfo15 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].SizeGray;
                                    if (defectInfo15.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo15.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];

                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo15.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo15.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo15.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo15.imgchannel - 1][(int)defectInfo15.imgSpace - 1];
                                            }
                                            pass = _TDefect.FindGrayDefect(defectInfo15, hR, curImg, out flawInfos, out int gray);
                                            // GrayValue is overwritten by each region of each
                                            // channel that runs this check, so it holds the last
                                            // one measured for the die.
                                            smallInfo.GrayValue = gray;
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                hPreFlawInfos15.AddRange(flawInfos.preFlawInfos);
                                            }
                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }
                                    resultFlaws.Add(hPreFlawInfos15);


                                    //测量
                                    List<PreFlawInfo> hPreFlawInfos16 = new List<PreFlawInfo>();
                                    // Measure check (defectID 18, index 16). Like the chip-error
                                    // check it gets the unplaced taught region and a TransInfo,
                                    // plus two more images of the same channel chosen by
                                    // ImageSpace1 and ImageSpace2.
                                    MeasureInfo defectInfo16 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].MeasureDefect;
                                    if (defectInfo16.Enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo16.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        TransInfo transInfo = new TransInfo();
                                        if (CurrProduct.GetPos((int)Pos).MulShapeModel)
                                        {
                                            transInfo.ModelRow = CurrProduct.GetPos((int)Pos).MulRegionModelRows[pm][(int)hModelIDs[pm]];
                                            transInfo.ModelCol = CurrProduct.GetPos((int)Pos).MulRegionModelCols[pm][(int)hModelIDs[pm]];
                                            transInfo.ModelAngle = CurrProduct.GetPos((int)Pos).MulRegionModelAngles[pm][(int)hModelIDs[pm]];
                                        }
                                        else
                                        {
                                            transInfo.ModelRow = CurrProduct.GetPos((int)Pos).RegionModelRows[pm];
                                            transInfo.ModelCol = CurrProduct.GetPos((int)Pos).RegionModelCols[pm];
                                            transInfo.ModelAngle = CurrProduct.GetPos((int)Pos).RegionModelAngles[pm];
                                        }
                                        transInfo.MatchRow = (double)hRows[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetRow + RowOffset[channelID];
                                        transInfo.MatchCol = (double)hColumns[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetCol + ColOffset[channelID];
                                        transInfo.MatchAngle = (double)hAngle[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetAngle / 1000 + AngleOffset[channelID];

                                        HRegion modelRegion = hMulRegions[channelID][regionIndex].Clone();
                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo16.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo16.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo16.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo16.imgchannel - 1][(int)defectInfo16.imgSpace - 1];
                                            }

                                            HImage image1 = defectInfo16.ImageSpace1 == ImageSpace.原始 ? Imgs[defectInfo16.imgchannel - 1] : SpaceImgs[defectInfo16.imgchannel - 1][(int)defectInfo16.ImageSpace1 - 1];
                                            HImage image2 = defectInfo16.ImageSpace2 == ImageSpace.原始 ? Imgs[defectInfo16.imgchannel - 1] : SpaceImgs[defectInfo16.imgchannel - 1][(int)defectInfo16.ImageSpace2 - 1];
                                            // Every searched part adds its meaData to the die's
                                            // MeaDatas, so with connInspect a region can add
                                            // several entries; the part loop stops at the first
                                            // part with a found defect.
                                            if (defectInfo16.connInspect)
                                            {
                                                HRegion hConS = modelRegion.Connection();
                                                int hCountCon = hConS.CountObj();
                                                for (int hConI = 1; hConI <= hCountCon; hConI++)
                                                {
                                                    HRegion hConSelect = hConS.SelectObj(hConI);
                                                    pass = _TDefect.FindMeasureDefect(transInfo, defectInfo16, hConSelect, curImg, image1, image2, out flawInfos);

                                                    smallInfo.MeaDatas.Add(flawInfos.meaData);
                                                    
                                                    hConSelect.Dispose();

                                                    if (AppCfg.Cfg.showTest)
                                                    {
                                                        hPreFlawInfos16.AddRange(flawInfos.preFlawInfos);
                                                    }
                                                    if (flawInfos.Found)
                                                    {
                                                        break;
                                                    }
                                                }
                                                hConS.Dispose();
                                            }
                                            else
                                            {
                                                pass = _TDefect.FindMeasureDefect(transInfo, defectInfo16, modelRegion, curImg, image1, image2, out flawInfos);
                                                smallInfo.MeaDatas.Add(flawInfos.meaData);
                                                if (AppCfg.Cfg.showTest)
                                                {
                                                    hPreFlawInfos16.AddRange(flawInfos.preFlawInfos);
                                                }
                                            }
                                        }
                                        
                                        #endregion
                                        if (flawInfos.Found)
                                        {
                                            flawInfos.defectID = 18;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo16.imgchannel;
                                            smallInfo.defectID = defectInfo16.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo16.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo16.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = 2;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo16.defectID, levelID, defectInfo16.imgchannel, defectClass.ReportID, wflevel));
                                            }

                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo16.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                        modelRegion.Dispose();
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos16);

                                    //偏移检查
                                    List<PreFlawInfo> hPreFlawInfos17 = new List<PreFlawInfo>();
                                    // Offset check (defectID 19, index 17).
                                    LocOffsetInfo defectInfo17 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetDefect;
                                    // flawInfos starts fresh here, so Found and the candidates are
                                    // empty when the image is null or no part is searched.
                                    flawInfos = new DefectData();
                                    if (defectInfo17.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo17.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo17.imgchannel - 1] != null)
                                        {
                                            // Each of the two match settings picks its own image:
                                            // 0 means the raw image, and any other value v the
                                            // converted image SpaceImgs[imgchannel − 1][v − 1].
                                            int space1 = (int)defectInfo17.matchInfo1.imgspace;
                                            int space2 = (int)defectInfo17.matchInfo2.imgspace;
                                            HImage hImg1, hImg2;
                                            if (space1 == 0) hImg1 = Imgs[defectInfo17.imgchannel - 1];
                                            else hImg1 = SpaceImgs[defectInfo17.imgchannel - 1][space1 - 1];
                                            if (space2 == 0) hImg2 = Imgs[defectInfo17.imgchannel - 1];
                                            else hImg2 = SpaceImgs[defectInfo17.imgchannel - 1][space2 - 1];
                                            TransInfo transInfo = new TransInfo();
                                            if (CurrProduct.GetPos((int)Pos).MulShapeModel)
                                            {
                                                transInfo.ModelRow = CurrProduct.GetPos((int)Pos).MulRegionModelRows[pm][(int)hModelIDs[pm]];
                                                transInfo.ModelCol = CurrProduct.GetPos((int)Pos).MulRegionModelCols[pm][(int)hModelIDs[pm]];
                                                transInfo.ModelAngle = CurrProduct.GetPos((int)Pos).MulRegionModelAngles[pm][(int)hModelIDs[pm]];
                                            }
                                            else
                                            {
                                                transInfo.ModelRow = CurrProduct.GetPos((int)Pos).RegionModelRows[pm];
                                                transInfo.ModelCol = CurrProduct.GetPos((int)Pos).RegionModelCols[pm];
                                                transInfo.ModelAngle = CurrProduct.GetPos((int)Pos).RegionModelAngles[pm];
                                            }
                                            transInfo.MatchRow = (double)hRows[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetRow + RowOffset[channelID];
                                            transInfo.MatchCol = (double)hColumns[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetCol + ColOffset[channelID];
                                            transInfo.MatchAngle = (double)hAngle[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetAngle / 1000 + AngleOffset[channelID];
                                            HHomMat2D hom1 = new HHomMat2D();
                                            // Both angles are MatchAngle, so hom1 is a pure shift
                                            // from the reference point to the match point;
                                            // reference (100, 200) and match (130, 190) move every
                                            // part by +30 rows and −10 columns without turning it.
                                            hom1.VectorAngleToRigid(transInfo.ModelRow, transInfo.ModelCol, transInfo.MatchAngle, transInfo.MatchRow, transInfo.MatchCol, transInfo.MatchAngle);
                                            HRegion hRegion = hMulRegions[channelID][regionIndex].Clone();
                                            HRegion hConS = hRegion.Connection();
                                            // Parts are numbered from 1 in Connection order, and
                                            // that number goes to FindOffsetDefect with the
                                            // region's template array; the loop ends at the first
                                            // part whose call returns true.
                                            for (int hConI = 1; hConI <= hConS.CountObj(); hConI++)
                                            {
                                                HRegion hConSelect = hConS.SelectObj(hConI);
                                                HRegion placedPart = hConSelect.AffineTransRegion(hom1, "nearest_neighbor");
                                                pass = _TDefect.FindOffsetDefect(defectInfo17, placedPart, hImg1, hImg2, OffsetModels[channelID][regionIndex], hConI, out flawInfos);
                                                placedPart.Dispose();
                                                hConSelect.Dispose();
                                                if (pass)
                                                {
                                                    break;
                                                }
                                            }
                                            hConS.Dispose();
                                            hRegion.Dispose();
                                            hom1 = null;
                                        }
                                        #endregion
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos17.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            flawInfos.defectID = 19;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo17.imgchannel;
                                            smallInfo.defectID = defectInfo17.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo17.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo17.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = 1;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo17.defectID, levelID, defectInfo17.imgchannel, defectClass.ReportID, wflevel));
                                            }

                                            if (!AppCfg.Cfg.procAll)
                                            {
                                                hRegionCurT.ForEach(r => r?.Dispose());
                                                break;
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo17.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos17);
                                    tc1.Reset();

                                    //OCR
                                    List<PreFlawInfo> hPreFlawInfos18 = new List<PreFlawInfo>();
                                    // OCR check (defectID 20, index 18). The recognised result is
                                    // added to the die's ocrList whenever the check runs, found or
                                    // not, and a found defect does not end the region loop.
                                    OcrInfo defectInfo18 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OcrDefect;
                                    if (defectInfo18.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo18.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        TransInfo transInfo = new TransInfo();
                                        if (CurrProduct.GetPos((int)Pos).MulShapeModel)
                                        {
                                            transInfo.ModelRow = CurrProduct.GetPos((int)Pos).MulRegionModelRows[pm][(int)hModelIDs[pm]];
                                            transInfo.ModelCol = CurrProduct.GetPos((int)Pos).MulRegionModelCols[pm][(int)hModelIDs[pm]];
                                            transInfo.ModelAngle = CurrProduct.GetPos((int)Pos).MulRegionModelAngles[pm][(int)hModelIDs[pm]];
                                        }
                                        else
                                        {
                                            transInfo.ModelRow = CurrProduct.GetPos((int)Pos).RegionModelRows[pm];
                                            transInfo.ModelCol = CurrProduct.GetPos((int)Pos).RegionModelCols[pm];
                                            transInfo.ModelAngle = CurrProduct.GetPos((int)Pos).RegionModelAngles[pm];
                                        }
                                        transInfo.MatchRow = (double)hRows[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetRow + RowOffset[channelID];
                                        transInfo.MatchCol = (double)hColumns[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetCol + ColOffset[channelID];
                                        transInfo.MatchAngle = (double)hAngle[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetAngle / 1000 + AngleOffset[channelID];

                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo18.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo18.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo18.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo18.imgchannel - 1][(int)defectInfo18.imgSpace - 1];
                                            }
                                            // The reference and match poses go along in transInfo
                                            // with the placed region, the shared OcrMlp classifier
                                            // and the chosen image.
                                            pass = _TDefect.FindOcrDefect(defectInfo18, OcrMlp, transInfo, hR, curImg, out flawInfos);
                                        }
                                        #endregion
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos18.AddRange(flawInfos.preFlawInfos);
                                        }
                                        smallInfo.ocrList.Add(flawInfos.ocr);
                                        if (flawInfos.Found)
                                        {
                                            flawInfos.defectID = 20;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo18.imgchannel;
                                            smallInfo.defectID = defectInfo18.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo18.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo18.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = 2;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo18.defectID, levelID, defectInfo18.imgchannel, defectClass.ReportID, wflevel));
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo18.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos18);

                                    // An empty entry at index 19 keeps CutWaves at index 20, in
                                    // line with its defectID 22; no check writes defectID 21.
                                    resultFlaws.Add(new List<PreFlawInfo>());

                                    List<PreFlawInfo> hPreFlawInfos19 = new List<PreFlawInfo>();
                                    // CutWaves check (defectID 22, index 20). It chooses pm from
                                    // the product-level mul_model_channel rather than the
                                    // position's, and a found defect does not end the region loop.
                                    CutWavesInfo defectInfo19 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].CutWavesDefect;
                                    if (defectInfo19.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.mul_model_channel)
                                        {
                                            pm = defectInfo19.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];

                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo19.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo19.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo19.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo19.imgchannel - 1][(int)defectInfo19.imgSpace - 1];
                                            }
                                            pass = _TDefect.FindCutWavesDefect(defectInfo19, hR, curImg, out flawInfos);
                                        }
                                        #endregion
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos19.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            flawInfos.defectID = 22;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo19.imgchannel;
                                            smallInfo.defectID = defectInfo19.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo19.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo19.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = 2;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo19.defectID, levelID, defectInfo19.imgchannel, defectClass.ReportID, wflevel));
                                            }
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo19.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    else
                                    {
                                        if (AppCfg.Cfg.showTest)
                                            smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                    }

                                    resultFlaws.Add(hPreFlawInfos19);


                                    //FFT
                                    List<PreFlawInfo> hPreFlawInfos20 = new List<PreFlawInfo>();
                                    // FFT check (defectID 23, index 21). It reads the rotated
                                    // image made for its imgSpace at the start of the channel and
                                    // also gets the turn transform hHomMat2D; that image came from
                                    // the region's channel, and imgchannel is only recorded on the
                                    // result. When disabled it adds no RegionResult entry.
                                    FFTDetectInfo defectInfo20 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].FFTDefect;
                                    if (defectInfo20.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo20.modelChannel - 1;
                                        }

                                        HRegion hR = hRegionCurT[pm];

                                        #region 原图/空间转换过的图
                                        // The key exists because GetFFT collected the imgSpace of
                                        // every enabled FFT check in this channel's regions before
                                        // the loop.
                                        if (reflectImgs[(int)defectInfo20.imgSpace] != null)
                                        {
                                            HImage curImg = reflectImgs[(int)defectInfo20.imgSpace];
                                            pass = _TDefect.FindFFTDefect(defectInfo20, hR, curImg, hHomMat2D, out flawInfos);
                                        }
                                        #endregion
                                        if (AppCfg.Cfg.showTest)
                                        {
                                            hPreFlawInfos20.AddRange(flawInfos.preFlawInfos);
                                        }
                                        if (flawInfos.Found)
                                        {
                                            flawInfos.defectID = 23;
                                            flawInfos.regionID = regionIndex + 1;
                                            flawInfos.imgchannel = defectInfo20.imgchannel;
                                            smallInfo.defectID = defectInfo20.defectID;
                                            smallInfo.defectData = flawInfos;
                                            smallInfo.ProcTime = tcOne.GetTime();
                                            smallInfo.DefectLst.Add(defectInfo20.defectID);
                                            smallInfo.ChannelResult[channelID] = 1;
                                            int levelID = 1000;
                                            DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo20.defectID);
                                            if (defectClass == null) defectClass = new DefectClass();
                                            if (defectClass != null) levelID = defectClass.NGLevel;
                                            int wflevel = 2;
                                            bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                            if (!exists)
                                            {
                                                smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo20.defectID, levelID, defectInfo20.imgchannel, defectClass.ReportID, wflevel));
                                            }

                                            if (AppCfg.Cfg.showTest)
                                            {
                                                smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                if (flawInfos.flawInfos.Count > 0)
                                                {
                                                    foreach (FlawInfo one in flawInfos.flawInfos)
                                                    {
                                                        if (one != null)
                                                        {
                                                            one.regionID = regionIndex + 1;
                                                            one.defectID = defectInfo20.defectID;
                                                            one.imgChannel = channelID + 1;
                                                            one.defectIndex = flawInfos.defectID;
                                                        }
                                                    }
                                                    smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showTest)
                                                smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                        }
                                    }
                                    resultFlaws.Add(hPreFlawInfos20);

                                    //芯片切割分选不良检测
                                    List<PreFlawInfo> hPreFlawInfos21 = new List<PreFlawInfo>();
                                    // Extract check (defectID 24, index 22). With the classifier,
                                    // the raw and chosen images and the channel's converted
                                    // images, it searches the unplaced taught region with the pose
                                    // in transInfo; each searched part adds its location result to
                                    // ChipLocations.
                                    ExtractChipLocInfo defectInfo21 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].ExtractDefect;
                                    if (defectInfo21.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo21.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        TransInfo transInfo = new TransInfo();
                                        if (CurrProduct.GetPos((int)Pos).MulShapeModel)
                                        {
                                            transInfo.ModelRow = CurrProduct.GetPos((int)Pos).MulRegionModelRows[pm][(int)hModelIDs[pm]];
                                            transInfo.ModelCol = CurrProduct.GetPos((int)Pos).MulRegionModelCols[pm][(int)hModelIDs[pm]];
                                            transInfo.ModelAngle = CurrProduct.GetPos((int)Pos).MulRegionModelAngles[pm][(int)hModelIDs[pm]];
                                        }
                                        else
                                        {
                                            transInfo.ModelRow = CurrProduct.GetPos((int)Pos).RegionModelRows[pm];
                                            transInfo.ModelCol = CurrProduct.GetPos((int)Pos).RegionModelCols[pm];
                                            transInfo.ModelAngle = CurrProduct.GetPos((int)Pos).RegionModelAngles[pm];
                                        }
                                        transInfo.MatchRow = (double)hRows[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetRow + RowOffset[channelID];
                                        transInfo.MatchCol = (double)hColumns[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetCol + ColOffset[channelID];
                                        transInfo.MatchAngle = (double)hAngle[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetAngle / 1000 + AngleOffset[channelID];
                                        HRegion hProcessRegion = hMulRegions[channelID][regionIndex].Clone();

                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo21.imgchannel - 1] != null)
                                        {
                                            HImage curImg = null;
                                            if (defectInfo21.imgSpace == ImageSpace.原始)
                                            {
                                                curImg = Imgs[defectInfo21.imgchannel - 1];
                                            }
                                            else
                                            {
                                                curImg = SpaceImgs[defectInfo21.imgchannel - 1][(int)defectInfo21.imgSpace - 1];
                                            }

                                            // With connInspect the parts are searched in
                                            // Connection order and the loop stops at the first
                                            // part with a found defect.
                                            if (defectInfo21.connInspect)
                                            {
                                                HRegion hConS = hProcessRegion.Connection();
                                                int hCountCon = hConS.CountObj();
                                                for (int hConI = 1; hConI <= hCountCon; hConI++)
                                                {
                                                    HRegion hConSelect = hConS.SelectObj(hConI);
                                                    pass = _TDefect.FindExtractDefect(defectInfo21, ClassifyMlp, hConSelect, Imgs[defectInfo21.imgchannel - 1], curImg, SpaceImgs[defectInfo21.imgchannel - 1],
                                                        transInfo, out flawInfos);
                                                    smallInfo.ChipLocations.Add(flawInfos.locationResult);
                                                    if (AppCfg.Cfg.showTest)
                                                    {
                                                        hPreFlawInfos21.AddRange(flawInfos.preFlawInfos);
                                                    }
                                                    hConSelect.Dispose();
                                                    if (flawInfos.Found)
                                                    {
                                                        break;
                                                    }
                                                }
                                                hConS.Dispose();
                                            }
                                            else
                                            {
                                                pass = _TDefect.FindExtractDefect(defectInfo21, ClassifyMlp, hProcessRegion, Imgs[defectInfo21.imgchannel - 1], curImg, SpaceImgs[defectInfo21.imgchannel - 1],
                                                        transInfo, out flawInfos);
                                                smallInfo.ChipLocations.Add(flawInfos.locationResult);
                                                if (AppCfg.Cfg.showTest)
                                                {
                                                    hPreFlawInfos21.AddRange(flawInfos.preFlawInfos);
                                                }
                                            }
                                            // The location values of the last searched part are
                                            // copied to the die's welding display according to
                                            // SolidType, whether a defect was found or not.
                                            DeliveryWeld(ref smallInfo, defectInfo21.SolidType, flawInfos);
                                            
                                            if (flawInfos.Found)
                                            {
                                                flawInfos.defectID = 24;
                                                flawInfos.regionID = regionIndex + 1;
                                                flawInfos.imgchannel = defectInfo21.imgchannel;
                                                smallInfo.defectID = defectInfo21.defectID;
                                                smallInfo.defectData = flawInfos;
                                                smallInfo.ProcTime = tcOne.GetTime();
                                                smallInfo.DefectLst.Add(defectInfo21.defectID);
                                                smallInfo.ChannelResult[channelID] = 1;
                                                int levelID = 1000;
                                                DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo21.defectID);
                                                if (defectClass == null) defectClass = new DefectClass();
                                                if (defectClass != null) levelID = defectClass.NGLevel;
                                                int wflevel = 2;
                                                bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                                if (!exists)
                                                {
                                                    smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo21.defectID, levelID, defectInfo21.imgchannel, defectClass.ReportID, wflevel));
                                                }

                                                if (AppCfg.Cfg.showTest)
                                                {
                                                    smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                    if (flawInfos.flawInfos.Count > 0)
                                                    {
                                                        foreach (FlawInfo one in flawInfos.flawInfos)
                                                        {
                                                            if (one != null)
                                                            {
                                                                one.regionID = regionIndex + 1;
                                                                one.defectID = defectInfo21.defectID;
                                                                one.imgChannel = channelID + 1;
                                                                one.defectIndex = flawInfos.defectID;
                                                            }
                                                        }
                                                        smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // RegionResult gets an entry from this check only
                                                // when it ran with an image; a disabled check or a
                                                // null image adds none. A found defect does not end
                                                // the region loop.
                                                if (AppCfg.Cfg.showTest)
                                                    smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                            }
                                        }
                                        #endregion
                                        hProcessRegion.Dispose();
                                    }

                                    resultFlaws.Add(hPreFlawInfos21);


                                    //切割不良检测
                                    List<PreFlawInfo> hPreFlawInfos22 = new List<PreFlawInfo>();
                                    // SideSize check (defectID 25, index 23). It always uses the
                                    // raw image and the channel's converted images with an
                                    // unplaced clone of the taught region, and its measured values
                                    // also go to the welding display.
                                    SideSizeInfo defectInfo22 = CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].SideSizeDefect;
                                    if (defectInfo22.enabled)
                                    {
                                        int pm = 0;
                                        if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                        {
                                            pm = defectInfo22.modelChannel - 1;
                                        }
                                        HRegion hR = hRegionCurT[pm];
                                        TransInfo transInfo = new TransInfo();
                                        if (CurrProduct.GetPos((int)Pos).MulShapeModel)
                                        {
                                            transInfo.ModelRow = CurrProduct.GetPos((int)Pos).MulRegionModelRows[pm][(int)hModelIDs[pm]];
                                            transInfo.ModelCol = CurrProduct.GetPos((int)Pos).MulRegionModelCols[pm][(int)hModelIDs[pm]];
                                            transInfo.ModelAngle = CurrProduct.GetPos((int)Pos).MulRegionModelAngles[pm][(int)hModelIDs[pm]];
                                        }
                                        else
                                        {
                                            transInfo.ModelRow = CurrProduct.GetPos((int)Pos).RegionModelRows[pm];
                                            transInfo.ModelCol = CurrProduct.GetPos((int)Pos).RegionModelCols[pm];
                                            transInfo.ModelAngle = CurrProduct.GetPos((int)Pos).RegionModelAngles[pm];
                                        }
                                        transInfo.MatchRow = (double)hRows[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetRow + RowOffset[channelID];
                                        transInfo.MatchCol = (double)hColumns[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetCol + ColOffset[channelID];
                                        transInfo.MatchAngle = (double)hAngle[pm] + CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].OffsetAngle / 1000 + AngleOffset[channelID];
                                        HRegion hProcessRegion = hMulRegions[channelID][regionIndex].Clone();

                                        #region 原图/空间转换过的图
                                        if (Imgs[defectInfo22.imgchannel - 1] != null)
                                        {
                                            HImage curImg = Imgs[defectInfo22.imgchannel - 1];
                                            pass = _TDefect.FindSideSizeDefect(defectInfo22, hProcessRegion, curImg, SpaceImgs[defectInfo22.imgchannel - 1], transInfo, out flawInfos);
                                            if (AppCfg.Cfg.showTest)
                                            {
                                                hPreFlawInfos22.AddRange(flawInfos.preFlawInfos);
                                            }
                                            // As with the extract check, the welding display is
                                            // filled from this result before and whatever Found
                                            // says; RegionResult gets an entry only when the check
                                            // ran with an image.
                                            DeliveryWeld(ref smallInfo, defectInfo22.SolidType, flawInfos);
                                            if (flawInfos.Found)
                                            {
                                                flawInfos.defectID = 25;
                                                flawInfos.regionID = regionIndex + 1;
                                                flawInfos.imgchannel = defectInfo22.imgchannel;
                                                smallInfo.defectID = defectInfo22.defectID;
                                                smallInfo.defectData = flawInfos;
                                                smallInfo.ProcTime = tcOne.GetTime();
                                                smallInfo.DefectLst.Add(defectInfo22.defectID);
                                                smallInfo.ChannelResult[channelID] = 1;
                                                int levelID = 1000;
                                                DefectClass defectClass = CurrProduct.GetDefectByID(defectInfo22.defectID);
                                                if (defectClass == null) defectClass = new DefectClass();
                                                if (defectClass != null) levelID = defectClass.NGLevel;
                                                int wflevel = 2;
                                                bool exists = smallInfo.AllDefectLevel.Exists(d => d.LevelID == levelID);
                                                if (!exists)
                                                {
                                                    smallInfo.AllDefectLevel.Add(new DefectLevelInfo(++defectResultIndex, defectInfo22.defectID, levelID, defectInfo22.imgchannel, defectClass.ReportID, wflevel));
                                                }

                                                if (AppCfg.Cfg.showTest)
                                                {
                                                    smallInfo.RegionResult[channelID][regionIndex].Add(false);
                                                    if (flawInfos.flawInfos.Count > 0)
                                                    {
                                                        foreach (FlawInfo one in flawInfos.flawInfos)
                                                        {
                                                            if (one != null)
                                                            {
                                                                one.regionID = regionIndex + 1;
                                                                one.defectID = defectInfo22.defectID;
                                                                one.imgChannel = channelID + 1;
                                                                one.defectIndex = flawInfos.defectID;
                                                            }
                                                        }
                                                        smallInfo.Flaws.AddRange(flawInfos.flawInfos);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (AppCfg.Cfg.showTest)
                                                    smallInfo.RegionResult[channelID][regionIndex].Add(true);
                                            }
                                        }
                                        #endregion
                                    }

                                    resultFlaws.Add(hPreFlawInfos22);
                                    #endregion

                                    //是否将透光替换为检测区域
                                    if (CurrProduct.GetPos((int)Pos).MulRegions[channelID][regionIndex].GPType == GroupType.作为去除区域)
                                    {
                                        // For regions grouped as 作为去除区域 the area returned by the
                                        // chip-error check is merged into removalRegion; when that
                                        // check did not run in this region hRegionCir is still
                                        // null and nothing is added.
                                        if (hRegionCir != null)
                                        {
                                            removalRegion = removalRegion.Union2(hRegionCir);
                                        }
                                    }

                                    // The placed copies of this region are released once all its
                                    // checks have run, so hRegionCurT holds nothing into the next
                                    // region.
                                    for (int hs = 0; hs < hRegionCurT.Count; hs++)
                                    {
                                        hRegionCurT[hs]?.Dispose();
                                        hRegionCurT[hs] = null;
                                    }
                                    }
                                    // Reached for every region unless the region loop was left by
                                    // an early exit or by the continue above; the time adds to
                                    // RegionTime across dies and calls.
                                    RegionTime[channelID][regionIndex] += tc2.GetTime();
                                    preFlaws.Add(regionIndex, resultFlaws);
                                }
                                removalRegion.Dispose();
                                removalRegion = null;
                            }
                            // The channel's candidate map is added even when no region ran, so
                            // PreFlaws stays indexed by channel like the other per-channel lists.
                            smallInfo.PreFlaws.Add(preFlaws);

                            // The rotated FFT images belong to this channel and are released after
                            // all its regions.
                            foreach (HImage one in reflectImgs.Values)
                            {
                                one.Dispose();
                            }
                            reflectImgs.Clear();
                            reflectImgs = null;
                        }
                    }
                    // SortDefectLevel runs for every inspected die, including dies without region
                    // inspection; the report step below then reads DLInfo.
                    smallInfo.SortDefectLevel();
                    // With saveReport on, each die whose DLInfo.DefectID differs from the
                    // product's OK class gets a crop written as a jpg file.
                    if (AppCfg.Cfg.saveReport)
                    {
                        if (smallInfo.DLInfo.DefectID != CurrProduct.OKClassID())
                        {
                            // DLInfo.ChannelID is 1-based, so the crop comes from Imgs[ChannelID −
                            // 1].
                            int imgIndex = smallInfo.DLInfo.ChannelID - 1;
                            // Without a stored rectangle one is built around the die,
                            // axis-parallel, with half-lengths WaferWidth / 2 and WaferHeight / 2,
                            // so the crop is about one die in size.
                            if (smallInfo.Rect == null)
                            {
                                smallInfo.Rect = new HRegion();
                                smallInfo.Rect.Dispose();
                                smallInfo.Rect.GenRectangle2(smallInfo.Row + CurrProduct.GetPos((int)Pos).RectOffRow, smallInfo.Column + CurrProduct.GetPos((int)Pos).RectOffCol, 0, CurrProduct.GetPos((int)Pos).WaferWidth / 2, CurrProduct.GetPos((int)Pos).WaferHeight / 2);
                            }
                            string ngClassName = CurrProduct.GetNGClassName(smallInfo.DLInfo.DefectID);
                            // The crop is cut from the raw image of the defect's channel. reducedImg and
                            // cropImg are released after the write is queued or done.
                            HImage reducedImg = Imgs[imgIndex].ReduceDomain(smallInfo.Rect);
                            HImage cropImg = reducedImg.CropDomain();

                            // The folder is split at the colon: disk gets the part before it and
                            // dir the rest, here "F" and "/npy_path/AoiImages/<WaferTitle>/".
                            string fileDir = "F:/npy_path/AoiImages/" + WaferTitle + "/";
                            string disk = fileDir.Split(':')[0];
                            string dir = fileDir.Split(':')[1];

                            // File name: BigIndex, ChannelID, column and row (truncated, plus the
                            // rect offsets), then "_L", ChannelID and the NG class name. BigIndex
                            // 3, ChannelID 2, column 812.7 with RectOffCol 5, row 400.2 with
                            // RectOffRow −3 and class "X" give "3_2_817_397_L2X.jpg".
                            string fileName = BigIndex + "_" + smallInfo.DLInfo.ChannelID + "_" + ((int)smallInfo.Column + CurrProduct.GetPos((int)Pos).RectOffCol) + "_" + ((int)smallInfo.Row + CurrProduct.GetPos((int)Pos).RectOffRow) + "_L" + smallInfo.DLInfo.ChannelID + ngClassName + ".jpg";
                            bool saveSuccess = false;

                            // Drive D is written locally, with the folder created first; when the
                            // image writer is running the crop is queued, otherwise it is written
                            // at once.
                            if (disk == "D" || disk == "d")
                            {
                                if (!Directory.Exists(fileDir))
                                {
                                    Directory.CreateDirectory(fileDir);
                                }
                                if (AppCfg.ImgWriter.IsRunning)
                                {
                                    AppCfg.ImgWriter.AddFile(fileDir, fileName, cropImg, "jpg");
                                }
                                else
                                {
                                    cropImg.WriteImage("jpg", 0, fileDir + fileName);
                                }
                                saveSuccess = true;
                            }
                            else
                            {
                                // Any other drive is reached as a network share on the host named
                                // by CreateWaferPie.Address, opened with the stored account; the
                                // path is the host, then the disk letter, then dir.
                                using (NewImgItem.SharedTool node = new NewImgItem.SharedTool(CreateWaferPie.AccountName, CreateWaferPie.PassWord, CreateWaferPie.Address))
                                {
                                    string dirPath = @"\\" + CreateWaferPie.Address + "\\" + disk;
                                    DirectoryInfo theFolder = new DirectoryInfo(dirPath);
                                    // saveSuccess is set only when the share folder exists; the
                                    // subfolder is created first, then the crop is queued or
                                    // written as on the local drive.
                                    if (theFolder.Exists == true)
                                    {
                                        if (!Directory.Exists(dirPath + dir))
                                        {
                                            Directory.CreateDirectory(dirPath + dir);
                                        }
                                        if (AppCfg.ImgWriter.IsRunning)
                                        {
                                            AppCfg.ImgWriter.AddFile(dirPath + dir, fileName, cropImg, "jpg");
                                        }
                                        else
                                        {
                                            cropImg.WriteImage("jpg", 0, dirPath + dir + fileName);
                                        }
                                        saveSuccess = true;
                                    }
                                    node.Dispose();
                                }
                            }

                            smallInfo.fileName = fileName;
                            cropImg.Dispose();
                            reducedImg.Dispose();
                            // A false saveSuccess means the share folder was not found; the error
                            // is logged, and the file name has already been stored on the die.
                            if (!saveSuccess)
                            {
                                AppLog.Error("saveReport小图保存失败，从机连接失败，请检查账号、密码、IP地址！");
                            }
                        }
                    }
                    // The die's final ProcTime covers matching, all checks and the report step,
                    // replacing the values written at each found defect.
                    smallInfo.ProcTime = tcOne.GetTime();
                }
                ProcDone = true;
            }
            else
            {
                AppLog.Error("小料队列信息错误！");
            }
            // ProcTime is set on both paths, including a call that failed its input check.
            ProcTime = (int)tc.GetTime();
            tc = null;
        }

        /// <summary>
        /// Copies the location result of a chip extract or side-size check into the die's
        /// WeldingDisplay. SolidType picks the target: the three chip types fill the chip fields,
        /// the three diaphragm types the diaphragm fields, WeldBallSize the ball diameter, and the
        /// two side-size types their row or column field; any other value changes nothing.
        /// </summary>
        private void DeliveryWeld(ref SmallInfo smallInfo, SolidWeldingDefectType weldingType, DefectData defectData)
        {
            switch (weldingType)
            {
                case SolidWeldingDefectType.NoChip:
                case SolidWeldingDefectType.ChipOffSet:
                case SolidWeldingDefectType.ChipRotate:
                    {
                        smallInfo.WeldingDisplay.NoChip = defectData.locationResult.NoChip;
                        smallInfo.WeldingDisplay.ChipRowOff = defectData.locationResult.RowOff;
                        smallInfo.WeldingDisplay.ChipColOff = defectData.locationResult.ColumnOff;
                        smallInfo.WeldingDisplay.ChipAngle = defectData.locationResult.Angle;
                        smallInfo.WeldingDisplay.ChipWidth = defectData.locationResult.Width;
                        smallInfo.WeldingDisplay.ChipLength = defectData.locationResult.Length;

                        smallInfo.WeldingDisplay.ChipRowOffReal = defectData.locationResult.RowOffReal;
                        smallInfo.WeldingDisplay.ChipColOffReal = defectData.locationResult.ColumnOffReal;
                        smallInfo.WeldingDisplay.ChipWidthReal = defectData.locationResult.WidthReal;
                        smallInfo.WeldingDisplay.ChipLengthReal = defectData.locationResult.LengthReal;
                        break;
                    }
                case SolidWeldingDefectType.NoDiaphragm:
                case SolidWeldingDefectType.DiaphramOffset:
                case SolidWeldingDefectType.DiaphramRotate:
                    {
                        // The diaphragm fields read the same locationResult members as the chip
                        // fields, with NoChip supplying NoDiaphragm.
                        smallInfo.WeldingDisplay.NoDiaphragm = defectData.locationResult.NoChip;
                        smallInfo.WeldingDisplay.DiaphragmRowOff = defectData.locationResult.RowOff;
                        smallInfo.WeldingDisplay.DiaphragmColOff = defectData.locationResult.ColumnOff;
                        smallInfo.WeldingDisplay.DiaphragmAngle = defectData.locationResult.Angle;
                        smallInfo.WeldingDisplay.DiaphragmWidth = defectData.locationResult.Width;
                        smallInfo.WeldingDisplay.DiaphragmLength = defectData.locationResult.Length;

                        smallInfo.WeldingDisplay.DiaphragmRowOffReal = defectData.locationResult.RowOffReal;
                        smallInfo.WeldingDisplay.DiaphragmColOffReal = defectData.locationResult.ColumnOffReal;
                        smallInfo.WeldingDisplay.DiaphragmWidthReal = defectData.locationResult.WidthReal;
                        smallInfo.WeldingDisplay.DiaphragmLengthReal = defectData.locationResult.LengthReal;
                        break;
                    }
                case SolidWeldingDefectType.WeldBallSize:
                    {
                        smallInfo.WeldingDisplay.WeldBallSize = defectData.diamater;
                        break;
                    }
                case SolidWeldingDefectType.SideSizeRowOff:
                    {
                        smallInfo.WeldingDisplay.DiaphragmSideSizeRow = defectData.locationResult.RowOff;
                        smallInfo.WeldingDisplay.DiaphragmSideSizeRowReal = defectData.locationResult.RowOffReal;
                        break;
                    }
                case SolidWeldingDefectType.SideSizeColOff:
                    {
                        // The side-size check writes its difference to RowOff whatever its
                        // direction, so the column display reads it there too.
                        smallInfo.WeldingDisplay.DiaphragmSideSizeColumn = defectData.locationResult.RowOff;
                        smallInfo.WeldingDisplay.DiaphragmSideSizeColumnReal = defectData.locationResult.RowOffReal;
                        break;
                    }
            }
        }



        /// <summary>
        /// Lists the distinct imgSpace values of the enabled FFT checks in these regions, in
        /// first-seen order; FFT spaces 2, 0 and 2 give [2, 0]. ProcSmall makes one rotated image
        /// per entry.
        /// </summary>
        private List<int> GetFFT(List<RegionInfo> regions)
        {
            List<int> reflects = new List<int>();
            foreach (RegionInfo region in regions)
            {
                if (region.FFTDefect.enabled)
                {
                    if (!reflects.Contains((int)region.FFTDefect.imgSpace))
                    {
                        reflects.Add((int)region.FFTDefect.imgSpace);
                    }
                }
            }
            return reflects;
        }

        /// <summary>
        /// 返回的列表中顺序存储使用的模板id
        /// -1说明不存在该检测区域
        /// </summary>
        /// <param name="region"></param>
        /// <returns></returns>
        private List<int> GetTransLst(RegionInfo region)
        {
            // ret has ChannelCount slots, all −1 at first, so its length never depends on which
            // checks are enabled.
            List<int> ret = new List<int>();
            for (int i = 0; i < CurrProduct.GetPos((int)Pos).ChannelCount; i++)
            {
                ret.Add(-1);
            }
            // A disabled region returns all −1; ProcSmall only calls this for enabled regions.
            if (region.enabled)
            {
                // Each enabled check marks the slot of its 1-based modelChannel with that 0-based
                // index, and Contains skips an index already marked. With ChannelCount 3, HeiDian
                // on modelChannel 2, Binary on 2 and AI on lights [3], the result is [−1, 1, 2].
                if ((region.HeiDianDefect.enabled || region.HeiDianDefect.funenable) && !ret.Contains(region.HeiDianDefect.modelChannel - 1))
                {
                    ret[region.HeiDianDefect.modelChannel - 1] = region.HeiDianDefect.modelChannel - 1;
                }
                if ((region.HeiXianDefect.enabled || region.HeiXianDefect.funenable) && !ret.Contains(region.HeiXianDefect.modelChannel - 1))
                {
                    ret[region.HeiXianDefect.modelChannel - 1] = region.HeiXianDefect.modelChannel - 1;
                }
                if (region.FingerDJ.enabled && !ret.Contains(region.FingerDJ.modelChannel - 1))
                {
                    ret[region.FingerDJ.modelChannel - 1] = region.FingerDJ.modelChannel - 1;
                }
                if (region.SplitDefect.enabled && !ret.Contains(region.SplitDefect.modelChannel - 1))
                {
                    ret[region.SplitDefect.modelChannel - 1] = region.SplitDefect.modelChannel - 1;
                }
                if (region.CBHuanDefect.enabled && !ret.Contains(region.CBHuanDefect.modelChannel - 1))
                {
                    ret[region.CBHuanDefect.modelChannel - 1] = region.CBHuanDefect.modelChannel - 1;
                }
                if (region.CBZhuTiaoDefect.enabled && !ret.Contains(region.CBZhuTiaoDefect.modelChannel - 1))
                {
                    ret[region.CBZhuTiaoDefect.modelChannel - 1] = region.CBZhuTiaoDefect.modelChannel - 1;
                }
                if (region.MesaLostDefect.enabled && !ret.Contains(region.MesaLostDefect.modelChannel - 1))
                {
                    ret[region.MesaLostDefect.modelChannel - 1] = region.MesaLostDefect.modelChannel - 1;
                }
                if (region.AnnualDefect.enabled && !ret.Contains(region.AnnualDefect.modelChannel - 1))
                {
                    ret[region.AnnualDefect.modelChannel - 1] = region.AnnualDefect.modelChannel - 1;
                }
                if (region.BinaryDefect.enabled && !ret.Contains(region.BinaryDefect.modelChannel - 1))
                {
                    ret[region.BinaryDefect.modelChannel - 1] = region.BinaryDefect.modelChannel - 1;
                }
                if (region.PVCanLiuDefect.enabled && !ret.Contains(region.PVCanLiuDefect.modelChannel - 1))
                {
                    ret[region.PVCanLiuDefect.modelChannel - 1] = region.PVCanLiuDefect.modelChannel - 1;
                }
                if (region.StraddleDefect.enabled && !ret.Contains(region.StraddleDefect.modelChannel - 1))
                {
                    ret[region.StraddleDefect.modelChannel - 1] = region.StraddleDefect.modelChannel - 1;
                }
                if (region.DoubleDDefect.enabled && !ret.Contains(region.DoubleDDefect.modelChannel - 1))
                {
                    ret[region.DoubleDDefect.modelChannel - 1] = region.DoubleDDefect.modelChannel - 1;
                }
                if (region.DarkSplitDefect.enabled && !ret.Contains(region.DarkSplitDefect.modelChannel - 1))
                {
                    ret[region.DarkSplitDefect.modelChannel - 1] = region.DarkSplitDefect.modelChannel - 1;
                }
                if (region.ChipErrorDefect.enabled && !ret.Contains(region.ChipErrorDefect.modelChannel - 1))
                {
                    ret[region.ChipErrorDefect.modelChannel - 1] = region.ChipErrorDefect.modelChannel - 1;
                }
                if (region.ScratchesDefect.enabled && !ret.Contains(region.ScratchesDefect.modelChannel - 1))
                {
                    ret[region.ScratchesDefect.modelChannel - 1] = region.ScratchesDefect.modelChannel - 1;
                }
                if (region.SizeGray.enabled && !ret.Contains(region.SizeGray.modelChannel - 1))
                {
                    ret[region.SizeGray.modelChannel - 1] = region.SizeGray.modelChannel - 1;
                }
                if (region.MeasureDefect.Enabled && !ret.Contains(region.MeasureDefect.modelChannel - 1))
                {
                    ret[region.MeasureDefect.modelChannel - 1] = region.MeasureDefect.modelChannel - 1;
                }
                if (region.OffsetDefect.enabled && !ret.Contains(region.OffsetDefect.modelChannel - 1))
                {
                    ret[region.OffsetDefect.modelChannel - 1] = region.OffsetDefect.modelChannel - 1;
                }
                if (region.OcrDefect.enabled && !ret.Contains(region.OcrDefect.modelChannel - 1))
                {
                    ret[region.OcrDefect.modelChannel - 1] = region.OcrDefect.modelChannel - 1;
                }
                if (region.CutWavesDefect.enabled && !ret.Contains(region.CutWavesDefect.modelChannel - 1))
                {
                    ret[region.CutWavesDefect.modelChannel - 1] = region.CutWavesDefect.modelChannel - 1;
                }
                if (region.FFTDefect.enabled && !ret.Contains(region.FFTDefect.modelChannel - 1))
                {
                    ret[region.FFTDefect.modelChannel - 1] = region.FFTDefect.modelChannel - 1;
                }

                if (region.ExtractDefect.enabled && !ret.Contains(region.ExtractDefect.modelChannel - 1))
                {
                    ret[region.ExtractDefect.modelChannel - 1] = region.ExtractDefect.modelChannel - 1;
                }

                // AI detection marks one slot for each 1-based light in LightID, the same lights
                // that ProcSmall checks with LightID.Contains(j + 1).
                if (region.AiDetect.enabled)
                {
                    for (int j = 0; j < region.AiDetect.LightID.Count; j++)
                    {
                        if (!ret.Contains(region.AiDetect.LightID[j] - 1))
                        {
                            ret[region.AiDetect.LightID[j] - 1] = region.AiDetect.LightID[j] - 1;
                        }
                    }
                }

                // An enabled region with no enabled check still gets slot 0, so it is placed with
                // channel 0's pose; with three channels the result is then [0, −1, −1].
                bool anyMarked = false;
                for (int i = 0; i < CurrProduct.GetPos((int)Pos).ChannelCount; i++)
                {
                    if (ret[i] != -1)
                    {
                        anyMarked = true;
                    }
                }
                if (!anyMarked)
                {
                    ret[0] = 0;
                }
            }
            return ret;
        }
    }
}
