using HalconDotNet;
using Newtonsoft.Json.Linq;
using NormeDor.Chip.JsonConfig;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NormeDor.Chip
{
    /// <summary>
    /// The start: NormeDor.Chip productId image..., run in a recipe folder (config.json,
    /// products.json and a folder per product, README). The images are one per light channel, in
    /// channel order. Every position of the product inspects the dies its model finds in the
    /// first image; one line is printed per die. Errors print and give a non-zero exit code.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                if (args.Length < 2)
                    throw new ArgumentException("用法: NormeDor.Chip <产品ID> <图像>...");
                JObject cfg = JObject.Parse(File.ReadAllText("config.json"));
                AppCfg.Cfg = cfg.ToObject<AppCfg>();
                JToken share = cfg["CreateWaferPie"];
                CreateWaferPie.AccountName = (string)share?["AccountName"] ?? "";
                CreateWaferPie.PassWord = (string)share?["PassWord"] ?? "";
                CreateWaferPie.Address = (string)share?["Address"] ?? "";
                ProductInfo product = new ConfigManager<ProductInfo>("products.json").GetConfiguration(args[0]);
                if (product == null)
                    throw new ArgumentException("产品不存在: " + args[0]);
                AppCfg.Cfg.CurrProduct = product;

                ICmd cmd = new ICmd(new ResultInfo { ImgFiles = args.Skip(1).ToList() }) { NewProduct = product, CmdIndex = "1" };
                cmd.ReadImgs();
                int missing = cmd.result.Imgs.IndexOf(null);
                if (missing >= 0)
                    throw new FileNotFoundException("图像不存在: " + cmd.result.ImgFiles[missing]);

                AppCfg.ImgWriter.Start();
                foreach (PositionInfo pos in product.Positions)
                {
                    ParamFile paramFile = LoadParamFile(product, pos);
                    SmallInfoMap map = new SmallInfoMap(cmd.CmdIndex, Path.GetFileNameWithoutExtension(cmd.result.ImgFiles[0]), product,
                        LoadDeforms(product, pos), paramFile, (InspectPos)pos.id);
                    map.BigIndex = 1;
                    map.Imgs = cmd.result.Imgs;
                    foreach (HImage img in map.Imgs)
                    {
                        map.SpaceImgs.Add(SpaceImages(img));
                        map.SobelImgs.Add(img.SobelAmp("sum_abs", 3));
                    }
                    FindDies(map, pos, pos.MulShapeModel ? paramFile.ShapeModelTuple[pos.id][0] : new HTuple(paramFile.Models[pos.id][0]));
                    map.ProcSmall();
                    foreach (SmallInfo die in map.SmallInfos)
                    {
                        Console.WriteLine(DieLine(product, pos, die));
                    }
                    map.Dispose();
                }
                AppCfg.ImgWriter.Stop();
                cmd.ProcDone = true;
                cmd.Dispose();
                return 0;
            }
            catch (Exception ex)
            {
                AppCfg.ImgWriter.Stop();
                Console.Error.WriteLine("错误: " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Reads the position's folder id/Pos<n>/: model_<channel>.shm, the die model of each
        /// channel (channels from 0), and with it model_<channel>_2.shm, _3, … in the channel's
        /// tuple; per region, in model coordinates, region_<channel>_<regionId>.tif,
        /// the offset check's small and big templates offset1_<channel>_<regionId>_<part>.shm and
        /// offset2_…, and match segmentation's match_<channel>_<regionId>_<part>.shm (parts from 1);
        /// classify.gmc, the colour classifier; and the product's ocr.omc. A missing file gives null
        /// or no entry. The contours and chip.shm are read by SmallInfoMap itself.
        /// </summary>
        public static ParamFile LoadParamFile(ProductInfo product, PositionInfo pos)
        {
            ParamFile paramFile = new ParamFile();
            string dir = product.id + "/Pos" + pos.id + "/";
            List<HShapeModel> models = new List<HShapeModel>();
            List<HTuple> modelTuples = new List<HTuple>();
            List<List<HRegion>> regions = new List<List<HRegion>>();
            List<List<HShapeModel[][]>> offsetModels = new List<List<HShapeModel[][]>>();
            List<List<List<HShapeModel>>> matchModels = new List<List<List<HShapeModel>>>();
            for (int ch = 0; ch < pos.ChannelCount; ch++)
            {
                HShapeModel model = ReadModel(dir + "model_" + ch + ".shm");
                models.Add(model);
                modelTuples.Add(model == null ? new HTuple() : new HTuple(new[] { model }.Concat(ReadModels(dir + "model_" + ch + "_", 2)).ToArray()));
                List<HRegion> channelRegions = new List<HRegion>();
                List<HShapeModel[][]> channelOffsets = new List<HShapeModel[][]>();
                List<List<HShapeModel>> channelMatches = new List<List<HShapeModel>>();
                foreach (RegionInfo region in pos.MulRegions[ch])
                {
                    string name = ch + "_" + region.id;
                    HRegion shape = null;
                    if (File.Exists(dir + "region_" + name + ".tif"))
                    {
                        shape = new HRegion();
                        shape.ReadRegion(dir + "region_" + name + ".tif");
                    }
                    channelRegions.Add(shape);
                    channelOffsets.Add(new[] { ReadModels(dir + "offset1_" + name + "_"), ReadModels(dir + "offset2_" + name + "_") });
                    channelMatches.Add(ReadModels(dir + "match_" + name + "_").ToList());
                }
                regions.Add(channelRegions);
                offsetModels.Add(channelOffsets);
                matchModels.Add(channelMatches);
            }
            paramFile.Models[pos.id] = models;
            paramFile.ShapeModelTuple[pos.id] = modelTuples;
            paramFile.Regions[pos.id] = regions;
            paramFile.OffsetModels[pos.id] = offsetModels;
            paramFile.MatchRegionModels[pos.id] = matchModels;
            if (File.Exists(dir + "classify.gmc"))
            {
                paramFile.ClassifyMlps[pos.id] = new HClassMlp();
                paramFile.ClassifyMlps[pos.id].ReadClassMlp(dir + "classify.gmc");
            }
            if (File.Exists(product.id + "/ocr.omc"))
            {
                paramFile.OcrMlp = new HOCRMlp();
                paramFile.OcrMlp.ReadOcrClassMlp(product.id + "/ocr.omc");
            }
            return paramFile;
        }

        /// <summary>
        /// The shape model in file, or null when there is none.
        /// </summary>
        private static HShapeModel ReadModel(string file)
        {
            if (!File.Exists(file))
                return null;
            HShapeModel model = new HShapeModel();
            model.ReadShapeModel(file);
            return model;
        }

        /// <summary>
        /// The shape models prefix<first>.shm, prefix<first + 1>.shm, … up to the first missing one.
        /// </summary>
        private static HShapeModel[] ReadModels(string prefix, int first = 1)
        {
            List<HShapeModel> models = new List<HShapeModel>();
            for (int i = first; File.Exists(prefix + i + ".shm"); i++)
            {
                models.Add(ReadModel(prefix + i + ".shm"));
            }
            return models.ToArray();
        }

        /// <summary>
        /// Per channel and region, the outline deform_<channel>_<regionId>.hobj of the position's
        /// folder at the channel's region model pose, for deform segmentation; null without the file.
        /// </summary>
        private static List<List<DeformInfo>> LoadDeforms(ProductInfo product, PositionInfo pos)
        {
            List<List<DeformInfo>> deforms = new List<List<DeformInfo>>();
            for (int ch = 0; ch < pos.ChannelCount; ch++)
            {
                deforms.Add(pos.MulRegions[ch].Select(region =>
                {
                    string file = product.id + "/Pos" + pos.id + "/deform_" + ch + "_" + region.id + ".hobj";
                    if (!File.Exists(file))
                        return null;
                    HXLDCont contour = new HXLDCont();
                    contour.ReadObject(file);
                    return new DeformInfo { Row = pos.RegionModelRows[ch], Col = pos.RegionModelCols[ch], Angle = pos.RegionModelAngles[ch], deformedContour = contour };
                }).ToList());
            }
            return deforms;
        }

        /// <summary>
        /// The image spaces in ImageSpace order from 灰度 to 明度V: gray, R, G, B, H, S, V. A
        /// one-channel image serves as R, G and B.
        /// </summary>
        public static List<HImage> SpaceImages(HImage img)
        {
            HImage rgb = img.CountChannels() == 3 ? img : img.Compose3(img, img);
            HImage r = rgb.Decompose3(out HImage g, out HImage b);
            HImage h = r.TransFromRgb(g, b, out HImage s, out HImage v, "hsv");
            return new List<HImage> { rgb.Rgb1ToGray(), r, g, b, h, s, v };
        }

        /// <summary>
        /// One die per match of the first channel's models (the first one, or with MulShapeModel all
        /// of them) in the whole first image, with the first fine-match settings; the die position
        /// is the match less the RectOff offsets, and the dies are ordered by row, then column.
        /// </summary>
        public static void FindDies(SmallInfoMap map, PositionInfo pos, HTuple models)
        {
            MatchInfo match = pos.FineMatchs[0];
            HOperatorSet.FindShapeModels(map.Imgs[0], models, new HTuple(match.angleStart).TupleRad(), new HTuple(match.angleEnd).TupleRad(), match.minScore / 100, 0,
                match.overLap, "least_squares", match.numLevels, match.greediness, out HTuple rows, out HTuple cols, out HTuple angles, out HTuple scores, out HTuple _);
            for (int i = 0; i < rows.TupleLength(); i++)
            {
                map.SmallInfos.Add(new SmallInfo { Row = rows[i].D - pos.RectOffRow, Column = cols[i].D - pos.RectOffCol, Angle = angles[i].D });
            }
            map.SmallInfos = map.SmallInfos.OrderBy(d => Math.Round(d.Row / pos.WaferHeight)).ThenBy(d => d.Column).ToList();
        }

        /// <summary>
        /// Position, row, column, the grading defect (ID and class, or OK), its channel, the check
        /// of its flaw (the first flaw of its defect ID) and the flaws found.
        /// </summary>
        public static string DieLine(ProductInfo product, PositionInfo pos, SmallInfo die)
        {
            string line = "Pos" + pos.id + " row " + die.Row.ToString("0.0") + " col " + die.Column.ToString("0.0");
            if (die.IsRepeat)
                return line + " 未匹配";
            if (die.DLInfo == null || die.DLInfo.DefectID == product.OKClassID())
                return line + " OK";
            line += " NG " + die.DLInfo.DefectID + " " + product.GetNGClassName(die.DLInfo.DefectID) + " 通道 " + die.DLInfo.ChannelID;
            FlawInfo grading = die.Flaws.Find(f => f.defectID == die.DLInfo.DefectID);
            if (grading != null)
                line += " " + grading.desc;
            foreach (FlawInfo flaw in die.Flaws)
            {
                line += " [" + flaw.desc + " 面积 " + flaw.area + "]";
            }
            return line;
        }
    }
}
