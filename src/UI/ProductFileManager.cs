/*
 * Holds the images, regions and matching model loaded for the currently selected product, shared
 * through the lazily created Instance. Each Read method builds a folder path from the product id,
 * or from the material ID when BLL.IsHost is set, disposes what it held before, loads new HALCON
 * objects and then raises its delegate with them. ReadModelFileAsync, ReadLaserFileAsync and
 * ReadRegionImageAsync do this on a new thread and return at once, so their delegates fire on that
 * thread; ReadRegionFileAsync runs on the caller's thread. Dispose frees every held HALCON object.
 */
using HalconDotNet;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NormeDor.Chip.UI
{
    /// <summary>
    ///  PanelModelInfo 产品数据文件管理单例类
    /// </summary>
    public class ProductFileManager : IDisposable
    {
        private static ProductFileManager _instance; // 静态实例

        /// <summary>
        /// Created on first access and reused afterwards; _instance still refers to the same object
        /// after Dispose.
        /// </summary>
        public static ProductFileManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProductFileManager(); // 创建实例
                }
                return _instance;
            }
        }
        /// <summary>
        /// A 1-based position number, matching the Pos folder names and the GetPos indices the
        /// loops below use from 1.
        /// </summary>
        public int CurPos { get; set; } = 1;
        private int _curChannel = 0;
        /// <summary>
        /// Keyed by 1-based position; each list holds one image per channel in channel order, with
        /// null where the crop file was missing.
        /// </summary>
        public Dictionary<int, List<HImage>> ModelCropImages { get; set; } = new Dictionary<int, List<HImage>>();// 当前选中的产品<位置，模板图像列表>
        public Dictionary<int, List<HImage>> RegionCropImages { get; set; } = new Dictionary<int, List<HImage>>();// 当前选中的产品<位置，模板图像列表>
        
        public ProductRegionChangedEventHandler RegionChanged;
        /// <summary>
        /// One slot per region of the current position and channel, in region-list order; disabled
        /// or missing regions hold null so indices still match the region list.
        /// </summary>
        public List<HRegion> SavedRegions { get; set; } = new List<HRegion>();// 当前选中产品当前角度的已框区域切片列表;
        /// <summary>
        /// Dispose calls Dispose on each element without a null check, so this list must not hold
        /// nulls.
        /// </summary>
        public List<HImage> ModelSpaceImages { get; set; } = new List<HImage>();
        
        
        
        public ProductImageChangedEventHandler ModelImageChanged;
        public ProductRotateImageChangedEventHandler RotateImageChanged;
        public ProductRegionImageChangedEventHandler RegionImageChanged;
        
        
        public ProductFileManager()
        {

        }
        public int CurrentProductID { get; set; } // 当前选中的产品号
        /// <summary>
        /// A 0-based channel index used to pick MulRegions; setting it loads nothing by itself.
        /// </summary>
        public int CurChannel
        {
            get => _curChannel;
            set
            {
                if (_curChannel != value)
                {
                    _curChannel = value;
                }
            }
        }

        public HImage LaserRotateImage { get; set; }
        public HRegion LaserNccModelROI { get; set; }
        public HNCCModel LaserNccModel { get; set; }

        /// <summary>
        /// Looked up again on every read, so changing CurrentProductID changes which product the
        /// next load uses.
        /// </summary>
        public ProductInfo CurrProduct => AppCfg.Cfg.GetProduct(CurrentProductID);

        /// <summary>
        ///  在UI上显示PanelModelSet小图集
        /// </summary>
        public void ReadModelFileAsync()
        {
            try
            {
                #region 读算法小图到内存
                // The work runs on a new thread, so this method returns before loading ends and
                // the outer catch only sees a failure to start the thread; errors during loading
                // are logged by the inner catch and the event is then not raised.
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                    // One load at a time fills the dictionary; a reader that locks it too never
                    // sees it half filled or its images disposed.
                    lock (ModelCropImages)
                    {
                    // Images from the previous load are disposed before the clear to free their
                    // HALCON memory, so listeners must not keep using the old lists.
                    foreach (var model in ModelCropImages)
                    {
                        foreach (var img in model.Value)
                        {
                            img?.Dispose();
                        }
                    }
                    ModelCropImages.Clear();

                    for (int i = 1; i <= CurrProduct.Positions.Count; i++)// 分位置
                    {
                        List<HImage> channelImages = new List<HImage>();
                        for (int j = 0; j < CurrProduct.GetPos(i).ChannelCount; j++)
                        {
                            List<string> strName = new List<string>();
                            var encoding = new ASCIIEncoding();
                            // The channel index becomes a lowercase ASCII letter: j = 0 gives byte
                            // 97, which is a, and j = 2 gives c, so the files are small_a.bmp,
                            // small_b.bmp and so on.
                            byte[] byteArrray = new byte[] { (byte)(97 + j) };
                            string channelLetter = encoding.GetString(byteArrray);
                            strName.Add(channelLetter);

                            // Relative paths resolve against the process working directory; for
                            // example product 12, position 2 gives 12/Pos2/small_a.bmp, while the
                            // host reads from the AlgorithmConfig material folder.
                            string sDirPath = $"{CurrProduct.id}/Pos{i}/";
                            if (BLL.IsHost)
                            {
                                sDirPath = $@"AlgorithmConfig/{CurrProduct.materialID}/Pos{i}/";
                            }
                            string strCrop = $"small_{strName[0]}.bmp";

                            if (File.Exists(sDirPath + strCrop))
                            {
                                HImage cropImg = new HImage(sDirPath + strCrop);
                                AppLog.Info($"{sDirPath + strCrop}" + "读取完成");
                                channelImages.Add(cropImg);
                            }
                            else
                            {
                                // The null placeholder keeps each list index equal to its channel
                                // index.
                                channelImages.Add(null);
                                AppLog.Error($"PanelModelSet通道{strName[0]}小图不存在");
                            }
                        }

                        // TryAdd cannot fail here because the dictionary was cleared and each
                        // position is added once.
                        ModelCropImages.TryAdd(i, channelImages);
                    }
                    }

                    // Raised after the lock is released and on the background thread, so handlers
                    // do not run on the caller's thread.
                    ModelImageChanged?.Invoke(ModelCropImages);
                    }
                    catch (Exception e)
                    {
                        AppLog.Error(e.ToString());
                    }
                })).Start();
                #endregion
              
            }
            catch(Exception e)
            {
                AppLog.Error(e.ToString());
            }
        }
        
        public void ReadLaserFileAsync()
        {
            try
            {
                #region 读Pos3的RotateImage
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                    // Unlike the crop readers, this path is rooted at the application base
                    // directory, and it always reads the Pos3 folder.
                    string sDirPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CurrentProductID.ToString(), $"Pos3");
                    
                    if (BLL.IsHost)
                    {
                        sDirPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlgorithmConfig", CurrProduct.materialID, "Pos3");
                    }
                    // A missing rotated image stops the load with no event, leaving the previous
                    // image, model and ROI in place.
                    if (!File.Exists(Path.Combine(sDirPath, "ImageRotated.bmp")))
                    {
                        AppLog.Error("Laser RotateImage不存在");
                        
                        return;
                    }
                    LaserRotateImage?.Dispose();
                    LaserRotateImage = new HImage(Path.Combine(sDirPath, "ImageRotated.bmp"));
                    // The model and ROI files are optional; when one is missing the previous
                    // object, possibly null, is what the event passes on.
                    if (File.Exists(Path.Combine(sDirPath, "laser_2.ncm")))
                    {
                        LaserNccModel?.Dispose();
                        LaserNccModel = new HNCCModel();
                        LaserNccModel.ReadNccModel(Path.Combine(sDirPath, "laser_2.ncm"));
                    }
                    if (File.Exists(Path.Combine(sDirPath, "laser_3.tif")))
                    {
                        LaserNccModelROI?.Dispose();
                        LaserNccModelROI = new HRegion();
                        LaserNccModelROI.ReadRegion(Path.Combine(sDirPath, "laser_3.tif"));

                        
                    }
                    RotateImageChanged?.Invoke(LaserRotateImage, LaserNccModelROI,LaserNccModel);
                    }
                    catch (Exception e)
                    {
                        AppLog.Error(e.ToString());
                    }
                })).Start();
                #endregion

            }
            catch (Exception e)
            {
                AppLog.Error(e.ToString());
            }
        }

        public void ReadRegionImageAsync()
        {
            try
            {
                #region 读算法小图到内存
                // Follows the same steps as ReadModelFileAsync but reads smallregion crops into
                // RegionCropImages, for example 12/Pos1/smallregion_a.bmp.
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                    lock (RegionCropImages)
                    {
                    foreach (var model in RegionCropImages)
                    {
                        foreach (var img in model.Value)
                        {
                            img?.Dispose();
                        }
                    }
                    RegionCropImages.Clear();

                    for (int i = 1; i <= CurrProduct.Positions.Count; i++)// 分位置
                    {
                        List<HImage> channelImages = new List<HImage>();
                        for (int j = 0; j < CurrProduct.GetPos(i).ChannelCount; j++)
                        {
                            string sDirPath = $"{CurrProduct.id}/Pos{i}/";
                            if (BLL.IsHost)
                            {
                                sDirPath = $@"AlgorithmConfig/{CurrProduct.materialID}/Pos{i}/";
                            }
                            List<string> strName = new List<string>();
                            var encoding = new ASCIIEncoding();
                            byte[] byteArrray = new byte[] { (byte)(97 + j) };
                            string channelLetter = encoding.GetString(byteArrray);
                            strName.Add(channelLetter);

                            string strCrop = $"smallregion_{strName[0]}.bmp";

                            if (File.Exists(sDirPath + strCrop))
                            {
                                HImage cropImg = new HImage(sDirPath + strCrop);
                                AppLog.Info($"{sDirPath + strCrop}" + "读取完成");
                                channelImages.Add(cropImg);
                            }
                            else
                            {
                                channelImages.Add(null);
                                // The crop name uses the same channel letters as small_a.bmp, so
                                // channel 0 reads smallregion_a.bmp.
                                AppLog.Error($"PanelModelSet通道{strName[0]}小图不存在");
                            }
                        }

                        RegionCropImages.TryAdd(i, channelImages);
                    }
                    }

                    // Handlers get RegionCropImages itself, not a copy, and run on the background
                    // thread.
                    RegionImageChanged?.Invoke(RegionCropImages);
                    }
                    catch (Exception e)
                    {
                        AppLog.Error(e.ToString());
                    }
                })).Start();
                #endregion

            }
            catch (Exception e)
            {
                AppLog.Error(e.ToString());
            }
        }
        /// <summary>
        /// 读取对应产品、当前位置、当前通道的区域
        /// </summary>
        public void ReadRegionFileAsync()
        {
            // Runs on the caller's thread; the old regions are disposed and the same list object
            // is cleared and refilled.
            foreach (var region in SavedRegions)
            {
                region?.Dispose();
            }
            SavedRegions.Clear();

            string sDirPath = $"{CurrProduct.id}/Pos{CurPos}/";
            if (BLL.IsHost)
            {
                sDirPath = $@"AlgorithmConfig/{CurrProduct.materialID}/Pos{CurPos}/";
            }
            var position = CurrProduct.GetPos(CurPos);
            // There is no catch in this method, so a failed channel lookup or region read reaches
            // the caller and leaves SavedRegions partly filled.
            var regions = position.MulRegions[CurChannel];
            for (int j = 0; j < regions.Count; j++) // 区域列表
            {
                if (regions[j].enabled)// 启用
                {

                    // For example channel 1 and region id 4 give region_1_4.tif; these names use
                    // the channel number, whereas the crop files use a letter.
                    string strRegion = "region_" + $"{CurChannel}_{regions[j].id}.tif";
                    if (File.Exists(sDirPath + strRegion))
                    {
                        HRegion region = new HRegion();
                        region.ReadRegion(sDirPath + strRegion);
                        SavedRegions.Add(region);
                    }
                    else // 没有文件
                    {
                        SavedRegions.Add(null);
                    }
                }
                else
                {
                    SavedRegions.Add(null);
                }
            }

            // Handlers receive SavedRegions itself, so the next call clears and disposes what they
            // were given.
            RegionChanged?.Invoke(SavedRegions);
        }
      

        /// <summary>
        /// Releases the model and region crops, space images, saved regions and laser objects.
        /// </summary>
        public void Dispose()
        {
            // Each collection is cleared after its contents are disposed so a later load starts
            // empty; the laser properties keep their now disposed objects.
            foreach (var model in ModelCropImages)
            {
                foreach (var img in model.Value)
                {
                    img?.Dispose();
                }
            }
            ModelCropImages.Clear();
            
            foreach (var model in ModelSpaceImages)
            {
                model.Dispose();
            }
            ModelSpaceImages.Clear();

            foreach (var model in RegionCropImages)
            {
                foreach (var img in model.Value)
                {
                    img?.Dispose();
                }
            }
            RegionCropImages.Clear();
            foreach (var region in SavedRegions)
            {
                region?.Dispose();
            }
            SavedRegions.Clear();
            LaserRotateImage?.Dispose();
            LaserNccModelROI?.Dispose();
            LaserNccModel?.Dispose();
        }
    }
    /// <summary>
    /// 断言存储进程就绪调用返回的区域数据
    /// </summary>
    public delegate void ProductRegionChangedEventHandler(List<HRegion> savedRegions);
    /// <summary>
    /// 断言存储进程就绪调用返回的切片数据
    /// </summary>
    public delegate void ProductImageChangedEventHandler(Dictionary<int, List<HImage>> cropImages);
    /// <summary>
    /// Receives RegionCropImages itself, keyed by position with one image per channel.
    /// </summary>
    public delegate void ProductRegionImageChangedEventHandler(Dictionary<int, List<HImage>> cropImages);
    public delegate void ProductSpaceImageChangedEventHandler(List<HImage> spaceImages);
    /// <summary>
    /// The ROI and model may be null when their files were never loaded.
    /// </summary>
    public delegate void ProductRotateImageChangedEventHandler(HImage rotateImage,HRegion laserROI, HNCCModel laserModel);
    public delegate void ProductRoughModelChangedEventHandler(HNCCModel roughModel);
}
