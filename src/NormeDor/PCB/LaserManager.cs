/*
 * Builds and uses a mapping from laser-camera pixel positions to laser coordinates, held on one
 * shared LaserManager instance. Calibration finds bright dots in a cross-laser image and orders
 * them into a grid with ImgProcUtil.SortMatchLaser. It then writes pixel and laser coordinates as
 * four .tup files, plus an affine matrix, into the Pos3 folder. CalibrationCSP builds the same
 * kind of point list but writes nothing. InitializeTransformer reads the four .tup files back, and
 * InitializeTransformerCSP reads a CSV instead; either one sets CoordinateTransformer, which both
 * GetCalibrationData methods call, so an initializer must succeed before those methods run. The
 * GetCalibrationData methods find marks in a new image, turn them into physical positions with
 * per-product offsets, and return them as a JSON string.
 */
using HalconDotNet;
using Newtonsoft.Json;
using NormeDor.Chip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NormeDor.PCB
{
    /// <summary>
    /// Apart from Instance, every method catches its own exceptions and logs them, then reports
    /// failure as false or as a string rather than throwing.
    /// </summary>
    public class LaserManager
    {
        /// <summary>
        /// Backing field for Instance; it stays null until the first read.
        /// </summary>
        private static LaserManager _instance;

        /// <summary>
        /// 获取LaserManager的单例实例。
        /// </summary>
        public static LaserManager Instance
        {
            get
            {
                // The instance is created on the first read and returned on every later read, so
                // CoordinateTransformer set through it is seen by all callers.
                if (_instance == null)
                {
                    _instance = new LaserManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// 坐标转换器
        /// </summary>
        public FastCoordinateTransformer CoordinateTransformer { get; private set; }

        /// <summary>
        /// 初始化坐标转换
        /// </summary>
        /// <returns></returns>
        public bool InitializeTransformer(int productID, string materialID)
        {
            try
            {
                // Non-host machines keep calibration files under base/productID/Pos3 and the host
                // under base/AlgorithmConfig/materialID/Pos3. A null materialID is replaced so
                // that Path.Combine does not throw on a null argument.
                string folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{productID}", "Pos3");
                if (BLL.IsHost)
                {
                    folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"AlgorithmConfig", materialID ?? "", "Pos3");
                }

                // Read the transformation file.
                HTuple hv_ColumnPixel = new HTuple(), hv_RowPixel = new HTuple();
                HTuple hv_ColumnReal = new HTuple(), hv_RowReal = new HTuple();
                // These are the four files Calibration writes. A HALCON error while reading any of
                // them ends in the catch, and the method returns false.
                hv_ColumnPixel = HTuple.ReadTuple(Path.Combine(folderPath, "ColumnPixel.tup"));
                hv_RowPixel = HTuple.ReadTuple(Path.Combine(folderPath, "RowPixel.tup"));
                hv_ColumnReal = HTuple.ReadTuple(Path.Combine(folderPath, "ColumnReal.tup"));
                hv_RowReal = HTuple.ReadTuple(Path.Combine(folderPath, "RowReal.tup"));

                List<CalibrationPoint> points = new List<CalibrationPoint>();
                // The loop takes its count from the RowPixel tuple and indexes the other three
                // tuples in step, so all four files must hold the same number of values, in the
                // same dot order.
                for (int i = 0; i < hv_RowPixel.Length; i++)
                {
                    var point = new CalibrationPoint
                    {
                        PixelRow = hv_RowPixel[i].D,
                        PixelCol = hv_ColumnPixel[i].D,
                        RealRow = hv_RowReal[i].D,
                        RealCol = hv_ColumnReal[i].D
                    };
                    points.Add(point);
                }

                // Initialize the transformer
                CoordinateTransformer = new FastCoordinateTransformer();
                // The newly initialised transformer replaces the previous one for every later
                // Transform call made through this instance.
                CoordinateTransformer.Initialize(points);
                return true;
            }
            catch (Exception ex)
            {
                AppLog.Error($"当前料型id:{productID},{materialID},激光初始化失败。{ex.ToString()}");
                return false;
            }
        }

        /// <summary>
        /// CSP variant: the calibration points come from one CSV under the machine path, not from
        /// per-product tuple files, so this file does not depend on productID or materialID.
        /// </summary>
        public bool InitializeTransformerCSP()
        {
            try
            {
                string folderPath = AppCfg.Cfg.MachinePath;
                string filePath = Path.Combine(folderPath, "Configurations", "CSP_LaserCalibrationPoints.csv");

                // Read the transformation file.
                var lines = File.ReadAllLines(filePath);

                List<CalibrationPoint> points = new List<CalibrationPoint>();
                for (int i = 0; i < lines.Length; i++)
                {
                    // Each line must hold at least four comma-separated numbers: pixel row, pixel
                    // column, laser row, laser column. For example, "12.5,300,1,2" gives PixelRow
                    // 12.5 and RealCol 2. No line is skipped, so a header or blank line makes
                    // double.Parse throw, and parsing follows the current culture.
                    string[] parts = lines[i].Split(',');
                    var point = new CalibrationPoint
                    {
                        PixelRow = double.Parse(parts[0]),
                        PixelCol = double.Parse(parts[1]),
                        RealRow = double.Parse(parts[2]),
                        RealCol = double.Parse(parts[3])
                    };
                    points.Add(point);
                }

                // Initialize the transformer
                CoordinateTransformer = new FastCoordinateTransformer();
                CoordinateTransformer.Initialize(points);
                return true;
            }
            catch (Exception ex)
            {
                AppLog.Error("激光初始化失败。" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 生成十字激光的标定数据（100个点）
        /// </summary>
        /// <param name="image">十字激光图像</param>
        /// <param name="productID">料型产品ID</param>
        /// <param name="materialID">料编号</param>
        /// <param name="calibrationPoints">点位数据</param>
        /// <returns></returns>
        public bool Calibration(HImage image, int productID, string materialID, out List<CalibrationPoint> calibrationPoints)
        {
            // The out list is assigned before the try so that a failing call still hands the
            // caller an empty list.
            calibrationPoints = new List<CalibrationPoint>();
            try
            {
                // Uses the same folder rule as InitializeTransformer, so the tuple files written
                // below are exactly the ones it reads.
                string folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{productID}", "Pos3");
                if (BLL.IsHost)
                {
                    folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"AlgorithmConfig", materialID ?? "", "Pos3");
                }

                //6.5.24 获取图像大小
                image.GetImageSize(out int hv_Width, out int hv_Height);
                // The domain of the live image is the starting search area; the two fixed
                // rectangles below are cut out of it.
                HRegion hv_ImageRegion = image.GetDomain();      //6.5.25 获取图像的ROI区域
                // 读取目录中保存的旋转后图像
                HImage ho_ImageOri = new HImage(Path.Combine(folderPath, "ImageRotated.bmp"));

                // The stored ImageRotated.bmp, not the live image, supplies a reference blob. Grey
                // values 60 to 255 are closed, split and turned into convex hulls, and only the
                // largest hull is kept; its distance to each dot filters the dots later.
                HRegion ho_RegionThresholdinitial = ho_ImageOri.Threshold(60, 255);

                //6.5.53 对区域执行闭运算
                HRegion hv_RegionClosing = ho_RegionThresholdinitial.ClosingCircle(3.5);

                //6.5.57 提取ROI连接区域
                HRegion hv_ConnectedRegions = hv_RegionClosing.Connection();
                HRegion hv_RegionConvex = hv_ConnectedRegions.ShapeTrans("convex");      //6.5.60 计算区域的形状特征 将区域转换为凸包
                HRegion hv_SelectedRegionsSmall = hv_RegionConvex.SelectShapeStd("max_area", 70);    //6.5.72 保留面积最大的区域
                HRegion hv_RectROI = new HRegion();
                HRegion hv_RectROI2 = new HRegion();
                // Both rotated rectangles use fixed image coordinates and do not scale with image
                // size. Whatever lies inside them is removed from the search domain and can never
                // become a dot.
                hv_RectROI.GenRectangle2(974.661, -2.19049, new HTuple(-91.2546).TupleRad().D, 571.229, 22.6045);
                hv_RectROI2.GenRectangle2(1123.57, 5480.79, new HTuple(-89.0963).TupleRad().D, 660.798, 33.3502);

                HRegion hv_RectROIUnit = hv_RectROI.Union2(hv_RectROI2);
                //6.5.65 实现图像的区域擦除操作
                HRegion hv_ErasedRegion = hv_ImageRegion.Difference(hv_RectROIUnit);

                HImage hv_ReducedImage = image.ReduceDomain(hv_ErasedRegion);
                // A pixel is kept if it is brighter than its 45x45 local mean by at least the
                // larger of 0.8 times the local standard deviation and 15.
                HRegion hv_RegionThreshold = hv_ReducedImage.VarThreshold(45, 45, 0.8, 15, "light");

                HRegion hv_ConnectedRegionsSIngle = hv_RegionThreshold.Connection();

                //6.5.66 依据形状特征选择区域
                HRegion hv_SelectedRegions = hv_ConnectedRegionsSIngle.SelectShape("area", "and", 100, 9.99999900E7);

                //7.5.51 拼接细碎区域
                HRegion hv_RegionUnion = hv_SelectedRegions.Union1();
                // Regions of at least 100 pixels are merged, closed with radius 3.5 and split
                // again, so pieces of one dot that thresholding broke apart rejoin into a single
                // region.
                HRegion hv_RegionClosingConcatenated = hv_RegionUnion.ClosingCircle(3.5);
                ((HObjectBase)hv_RegionUnion).Dispose();
                hv_RegionUnion = hv_RegionClosingConcatenated.Connection();
                //6.5.68 将区域的孔洞填补。
                HRegion hv_RegionFillUp = hv_RegionUnion.FillUp();

                ((HObjectBase)hv_SelectedRegions).Dispose();
                // After holes are filled, only regions with circularity from 0.6 to 1 count as
                // dots; the centre of each one's smallest enclosing circle becomes its position.
                hv_SelectedRegions = hv_RegionFillUp.SelectShape("circularity", "and", 0.6, 1);
                HTuple hv_Row, hv_Column, hv_Radius;
                hv_SelectedRegions.SmallestCircle(out hv_Row, out hv_Column, out hv_Radius);



                // This ProductInfo exists only to describe the dot grid to SortMatchLaser: one
                // position, spacing 30 on both axes, and one laser area whose PointNumX by
                // PointNumY size comes from AppCfg.
                ProductInfo productInfo = new ProductInfo();
                productInfo.Positions.Add(new PositionInfo
                {
                    id = 1,
                    DistanceY = 30,
                    DistanceX = 30
                });
                productInfo.DistanceX = 30;
                productInfo.DistanceY = 30;
                productInfo.LaserConfig = new LaserConfigInfo()
                {
                    LaserAreas = new List<LaserAreaInfo>()
                    {
                        new LaserAreaInfo()
                        {
                            ChipNumX = AppCfg.Cfg.LaserCali.PointNumX,
                            ChipNumY=AppCfg.Cfg.LaserCali.PointNumY,
                        }
                    }
                };

                HTuple hv_ShapeInspectionID = new HTuple();
                HTuple hv_ShapeTransID = new HTuple();
                // Both ID tuples have one entry per detected centre, so they stay parallel to
                // hv_Row and hv_Column.
                hv_ShapeInspectionID = HTuple.TupleGenConst((new HTuple(hv_Row.TupleLength())), 0);
                hv_ShapeTransID = HTuple.TupleGenConst((new HTuple(hv_Row.TupleLength())), 1);

                ResultInfo resultInfo = new ResultInfo();
                resultInfo.SmallsByRow = new Dictionary<int, SmallInfoMap>();
                ParamFile param = new ParamFile();
                // SortMatchLaser fills resultInfo.SmallsByRow. The loop below reads each
                // SmallInfo's pixel Row and Column together with its grid X and Y.
                ImgProcUtil.SortMatchLaser(productInfo, hv_Row, hv_Column, hv_ShapeInspectionID, hv_ShapeTransID, ref resultInfo, param, true);

                HTuple productRowTrans = new HTuple();
                HTuple productColumnTrans = new HTuple();
                HTuple productRow = new HTuple();
                HTuple productColumn = new HTuple();

                //6.8.23 遍历并保存结果
                foreach (var item in resultInfo.SmallsByRow)
                {
                    foreach (var smallInfo in item.Value.SmallInfos)
                    {
                        // The first output of DistancePr is the nearest distance from the centre
                        // to the reference blob. Dots more than 50 away are neither written to
                        // file nor returned.
                        hv_SelectedRegionsSmall.DistancePr(smallInfo.Row, smallInfo.Column, out double distance, out double phi);
                        if (distance > 50)
                        {
                            continue;
                        }
                        // Grid indices become laser coordinates with fixed offsets, and the row
                        // axis is flipped. For example, Y = 10 and X = 100 give RowTrans = 44 − 10
                        // + 0.5 = 34.5 and ColumnTrans = 100 − 89 − 0.5 = 10.5.
                        smallInfo.RowTrans = 44 - smallInfo.Y + 0.5;
                        smallInfo.ColumnTrans = smallInfo.X - 89 + -0.5;

                        // The four tuples grow together, so index i in each refers to the same
                        // dot, which both the files and VectorToHomMat2d rely on.
                        productRow = productRow.TupleConcat(smallInfo.Row);
                        productColumn = productColumn.TupleConcat(smallInfo.Column);
                        productRowTrans = productRowTrans.TupleConcat(smallInfo.RowTrans);
                        productColumnTrans = productColumnTrans.TupleConcat(smallInfo.ColumnTrans);
                        CalibrationPoint calibrationPoint = new CalibrationPoint
                        {
                            PixelRow = smallInfo.Row,
                            PixelCol = smallInfo.Column,
                            RealRow = smallInfo.RowTrans,
                            RealCol = smallInfo.ColumnTrans
                        };
                        calibrationPoints.Add(calibrationPoint);
                    }
                }

                // These writes overwrite any previous calibration in the folder, and
                // InitializeTransformer reads them back.
                productColumn.WriteTuple(Path.Combine(folderPath, "ColumnPixel.tup"));
                productRow.WriteTuple(Path.Combine(folderPath, "RowPixel.tup"));
                productColumnTrans.WriteTuple(Path.Combine(folderPath, "ColumnReal.tup"));
                productRowTrans.WriteTuple(Path.Combine(folderPath, "RowReal.tup"));

                //6.7.22 计算图像坐标到激光坐标的仿射变换矩阵。
                HHomMat2D hv_HomMat2DLaserCalibration;
                hv_HomMat2DLaserCalibration = new HHomMat2D();
                // Columns are passed as x and rows as y, and the affine fit uses least squares.
                // Fewer than three usable points make the call throw; by then the four tuple files
                // are already written, and the method returns false.
                hv_HomMat2DLaserCalibration.VectorToHomMat2d(productColumn, productRow, productColumnTrans, productRowTrans);
                // GetCalibrationData checks that this file exists before it does anything else.
                HOperatorSet.WriteTuple(hv_HomMat2DLaserCalibration, Path.Combine(folderPath, "laser_calibration.tup"));
                return true;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 生成十字激光的标定数据（100个点），CSP专属
        /// </summary>
        /// <param name="image">十字激光图像</param>
        /// <param name="rectRegion">转换前的激光区域</param>
        /// <param name="pointNumX">点位数量X方向</param>
        /// <param name="pointNumY">点位数量Y方向</param>
        /// <param name="pointDistance">点位距离</param>
        /// <param name="laserCali">满足点数的激光坐标系中的坐标信息</param>
        /// <param name="calibrationPoints">点位数据</param>
        /// <returns></returns>
        public bool CalibrationCSP(HImage image, HRegion rectRegion, int pointNumX, int pointNumY, int pointDistance, LaserCaliInfo laserCali, out List<CalibrationPoint> calibrationPoints)
        {
            // Assigned first so that callers get an empty list on failure.
            calibrationPoints = new List<CalibrationPoint>();
            try
            {
                //获取图像大小
                image.GetImageSize(out int hv_Width, out int hv_Height);
                // Only rectRegion of the live image is searched. No reference image or fixed
                // rectangles are used, and the threshold uses a 30x30 window with an absolute
                // floor of 10.
                HImage CropImg = image.ReduceDomain(rectRegion);
                HRegion hv_RegionThreshold = CropImg.VarThreshold(30, 30, 0.8, 10, "light");
                HRegion hv_RegionClosingConnected = hv_RegionThreshold.ClosingCircle(3.5);
                HRegion hv_ConnectedRegions = hv_RegionClosingConnected.Connection();
                HTuple RigionRow, RigionCol, Radius;
                // Each blob is replaced by its smallest enclosing circle, and circles under 150
                // pixels of area are dropped. For example, radius 7 (about 154) is kept and radius
                // 6 (about 113) is dropped; the survivors' centres become the dots.
                hv_ConnectedRegions.SmallestCircle(out RigionRow, out RigionCol, out Radius);

                HRegion CircleOut = new HRegion();
                CircleOut.GenCircle(RigionRow, RigionCol, Radius);
                HRegion ConnectedRegionsOut = CircleOut.SelectShape("area", "and", 150, double.MaxValue);
                ConnectedRegionsOut.SmallestCircle(out RigionRow, out RigionCol, out Radius);

                ProductInfo productInfo = new ProductInfo();
                productInfo.Positions.Add(new PositionInfo
                {
                    id = 1,
                    DistanceY = pointDistance,
                    DistanceX = pointDistance
                });
                // Point spacing comes from pointDistance, while the grid size is read from
                // AppCfg.Cfg.LaserCali.
                productInfo.DistanceX = pointDistance;
                productInfo.DistanceY = pointDistance;
                productInfo.LaserConfig = new LaserConfigInfo()
                {
                    LaserAreas = new List<LaserAreaInfo>()
                    {
                        new LaserAreaInfo()
                        {
                            ChipNumX = AppCfg.Cfg.LaserCali.PointNumX,
                            ChipNumY=AppCfg.Cfg.LaserCali.PointNumY,
                        }
                    }
                };

                HTuple hv_ShapeInspectionID = new HTuple();
                HTuple hv_ShapeTransID = new HTuple();
                hv_ShapeInspectionID = HTuple.TupleGenConst((new HTuple(RigionRow.TupleLength())), 0);
                hv_ShapeTransID = HTuple.TupleGenConst((new HTuple(RigionRow.TupleLength())), 1);

                ResultInfo resultInfo = new ResultInfo();
                resultInfo.SmallsByRow = new Dictionary<int, SmallInfoMap>();
                ParamFile param = new ParamFile();
                ImgProcUtil.SortMatchLaser(productInfo, RigionRow, RigionCol, hv_ShapeInspectionID, hv_ShapeTransID, ref resultInfo, param, true);

                HTuple productRowTrans = new HTuple();
                HTuple productColumnTrans = new HTuple();
                HTuple productRow = new HTuple();
                HTuple productColumn = new HTuple();

                //6.8.23 遍历并保存结果
                foreach (var item in resultInfo.SmallsByRow)
                {
                    foreach (var smallInfo in item.Value.SmallInfos)
                    {
                        // The row coordinate uses the dictionary key, flipped against pointNumY
                        // and shifted by the left-bottom origin; the column uses grid X. For
                        // example, pointNumY 10, key 3 and PointLeftBottomY 2 give RowTrans 9; X 4
                        // with PointLeftBottomX 1 gives 5.
                        smallInfo.RowTrans = pointNumY - item.Key + laserCali.PointLeftBottomY;
                        smallInfo.ColumnTrans = smallInfo.X + laserCali.PointLeftBottomX;

                        productRow = productRow.TupleConcat(smallInfo.Row);
                        productColumn = productColumn.TupleConcat(smallInfo.Column);
                        productRowTrans = productRowTrans.TupleConcat(smallInfo.RowTrans);
                        productColumnTrans = productColumnTrans.TupleConcat(smallInfo.ColumnTrans);

                        CalibrationPoint calibrationPoint = new CalibrationPoint
                        {
                            PixelRow = smallInfo.Row,
                            PixelCol = smallInfo.Column,
                            RealRow = smallInfo.RowTrans,
                            RealCol = smallInfo.ColumnTrans
                        };
                        calibrationPoints.Add(calibrationPoint);
                    }
                }
                // No file is written and no distance filter is applied here, so every sorted dot
                // ends up in the returned list, which is the method's only output.
                return true;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 测试激光，获取激光坐标
        /// </summary>
        /// <param name="imageLaser">激光图像</param>
        /// <param name="productID">料型id</param>
        /// <param name="materialID">料型编号</param>
        /// <returns></returns>
        public string GetCalibrationData(HImage imageLaser, int productID, string materialID, string title, out List<LaserPoint> laserPoints)
        {
            // Assigned first so that callers get an empty list on every failure path.
            laserPoints = new List<LaserPoint>();
            try
            {
                string folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{productID}", "Pos3");
                if (BLL.IsHost)
                {
                    folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"AlgorithmConfig", materialID ?? "", "Pos3");
                }

                // The product is used only for the LaserConfig offsets added to each physical
                // position.
                var product = AppCfg.Cfg.GetProduct(productID);
                var tupFile = Path.Combine(folderPath, "laser_calibration.tup");
                // Each missing required file makes the method return an empty string, not an
                // exception, so callers must treat an empty string as failure.
                if (!File.Exists(tupFile))
                    return string.Empty;

                //6.5.9 基于齐次矩阵，构建仿射变换矩阵
                HTuple hv_HomMat2DLaserCalibrationData = new HTuple();
                HOperatorSet.ReadTuple(tupFile, out hv_HomMat2DLaserCalibrationData);
                HHomMat2D hv_HomMat2DLaserCalibration = new HHomMat2D(hv_HomMat2DLaserCalibrationData);

                //6.5.29 读取模板 laser_mark
                string modelFile = Path.Combine(folderPath, "laser_mark.shm");
                if (!File.Exists(modelFile))
                    return string.Empty;
                HShapeModel hv_ShapeModel = new HShapeModel();
                hv_ShapeModel.ReadShapeModel(modelFile);

                // 初始模板
                string markPos = Path.Combine(folderPath, "Template_Info.csv");
                if (!File.Exists(markPos))
                    return string.Empty;

                // Template_Info.csv holds the reference mark pose as row, column, angle. The angle
                // feeds VectorAngleToRigid next to the found angle, so it must be in radians.
                string input = File.ReadAllText(markPos);
                string[] coordinates = input.Split(",");
                double hv_RowMark = double.Parse(coordinates[0]);
                double hv_ColMark = double.Parse(coordinates[1]);
                double hv_AngleMark = double.Parse(coordinates[2]);

                //6.5.9 基于识别，读入laser_3.tif图像区域
                string region3Path = Path.Combine(folderPath, "laser_3.tif");
                if (!File.Exists(region3Path))
                    return string.Empty;

                HRegion hv_RegionPoint3 = new HRegion();
                hv_RegionPoint3.ReadRegion(region3Path);

                //read laser_2.shm
                string shm2Path = Path.Combine(folderPath, "laser_2.shm");
                if (!File.Exists(shm2Path))
                    return string.Empty;
                HShapeModel hv_ShapeModel2 = new HShapeModel();
                hv_ShapeModel2.ReadShapeModel(shm2Path);

                // laser_mark is searched only inside the laser_3 region, within ±0.39 rad (about
                // ±22°), and only the single best match scoring at least 0.5 is kept. With no
                // match, the method returns an empty string.
                HImage hv_ImageReduced = imageLaser.ReduceDomain(hv_RegionPoint3);

                //6.5.31 根据模板搜索仅输出最佳结果
                HTuple hv_Row4, hv_Column4, hv_Angle4, hv_Score4;
                const double hv_AngleStart = -0.39, hv_AngleEnd = 0.39;
                const int hv_NumLevels = 0, hv_NumMatches = 1;
                const double hv_MaxOverlap = 0.5, hv_MinScore = 0.5, hv_Greediness = 0.9;
                hv_ImageReduced.FindShapeModel(hv_ShapeModel, hv_AngleStart, hv_AngleEnd, hv_MinScore,
                    hv_NumMatches, hv_MaxOverlap, "least_squares", hv_NumLevels, hv_Greediness, out hv_Row4,
                    out hv_Column4, out hv_Angle4, out hv_Score4);
                hv_ShapeModel.Dispose();
                if (hv_Row4.Length == 0)
                    return string.Empty;

                //6.6.8 以分隔符 ， 读取点位文件
                string referencePos = Path.Combine(folderPath, "Reference_Info_Test.csv");
                // Fields are key, LabelY, LabelX, pixel row, pixel column. Lines with fewer than
                // five fields are skipped. This file's existence is not checked first, so a
                // missing file ends in the catch.
                IEnumerable<string> lines = File.ReadLines(referencePos);
                foreach (var item in lines)
                {
                    string[] substrings = item.Split(',');
                    if (substrings.Length < 5)
                        continue;
                    LaserPoint markPoint = new LaserPoint()
                    {
                        RegionKey = substrings[0],
                        LabelY = int.Parse(substrings[1]),
                        LabelX = int.Parse(substrings[2]),
                        PixelRow = double.Parse(substrings[3]),
                        PixelColumn = double.Parse(substrings[4])
                    };
                    laserPoints.Add(markPoint);
                }
                // If the point labelled (0,0), (1,0) or (0,1) is absent, FirstOrDefault yields
                // null and the spacing lines throw into the catch. For example, columns 200 and
                // 260 give distanceWidth 60.
                var origin = laserPoints.FirstOrDefault(p => p.LabelX == 0 && p.LabelY == 0);
                var nextColumn = laserPoints.FirstOrDefault(p => p.LabelX == 1 && p.LabelY == 0);
                var nextRow = laserPoints.FirstOrDefault(p => p.LabelX == 0 && p.LabelY == 1);
                //6.6.9 计算相邻点位的像素间距
                double distanceWidth = Math.Abs(nextColumn.PixelColumn - origin.PixelColumn);
                double distanceHeight = Math.Abs(nextRow.PixelRow - origin.PixelRow);

                //6.6.10 计算参考模板位置到当前模板位置的刚体变换
                HHomMat2D hv_HomMat2DReferenceTrans = new HHomMat2D();
                // The rigid transform carries the reference mark pose onto the pose found now, so
                // every reference point moves with the mark's shift and rotation.
                hv_HomMat2DReferenceTrans.VectorAngleToRigid(hv_RowMark, hv_ColMark, hv_AngleMark,
                    hv_Row4[0], hv_Column4[0], hv_Angle4[0]);

                //6.6.20 准备循环处理每一个标记图形
                HRegion selectedRegionRect = new HRegion();
                HImage imageRectLaser = new HImage();
                List<string[]> result_list = new List<string[]>();

                // Each reference point is moved, then searched in an axis-aligned box one grid
                // pitch wide and high around its new position; half-lengths are half the spacing,
                // so 60 gives 30.
                foreach (LaserPoint laserPoint in laserPoints)
                {
                    //6.6.25 计算各点行 行列坐标
                    hv_HomMat2DReferenceTrans.AffineTransPixel(laserPoint.PixelRow,
                        laserPoint.PixelColumn, out double rowReferenceTrans, out double columnReferenceTrans);
                    laserPoint.TransRow = rowReferenceTrans;
                    laserPoint.TransColumn = columnReferenceTrans;

                    //6.6.26 并在参考图像上提取矩形区域
                    selectedRegionRect.Dispose();
                    selectedRegionRect.GenRectangle2(rowReferenceTrans, columnReferenceTrans, 0,
                        distanceWidth * 0.5, distanceHeight * 0.5);

                    imageRectLaser.Dispose();
                    imageRectLaser = imageLaser.ReduceDomain(selectedRegionRect);

                    //6.6.28 估计标记图形的行列坐标
                    HTuple hv_Row, hv_Column, hv_Angle, hv_Score;
                    const double hv_MaxOverlap2 = 0.5, hv_MinScore2 = 0.5, hv_Greediness2 = 0.9;
                    // laser_2 is searched from −60° to 120°, a 180° span, and only the best match
                    // scoring at least 0.5 is kept.
                    const double hv_AngleStart2 = -60.0 / 180 * Math.PI, hv_AngleEnd2 = 120.0 / 180 * Math.PI;
                    const int hv_NumLevels2 = 0, hv_NumMatches2 = 1;
                    imageRectLaser.FindShapeModel(hv_ShapeModel2, hv_AngleStart2, hv_AngleEnd2, hv_MinScore2,
                        hv_NumMatches2, hv_MaxOverlap2, "least_squares", hv_NumLevels2, hv_Greediness2, out hv_Row,
                        out hv_Column, out hv_Angle, out hv_Score);

                    HTuple physicalRow2, physicalColumn2;
                    // CoordinateTransformer is set only by an initializer; before that, this call
                    // throws into the catch. If laser_2 is found, the match is converted and
                    // IsFound is set. Otherwise the moved reference position is converted, so
                    // every point still gets a physical position.
                    if (hv_Row.Length != 0)
                    {
                        var result = CoordinateTransformer.Transform(hv_Row[0].D, hv_Column[0].D);
                        physicalRow2 = result.physicalRow;
                        physicalColumn2 = result.physicalColumn;
                        laserPoint.IsFound = true;
                        laserPoint.MatchRow = hv_Row.D;
                        laserPoint.MatchColumn = hv_Column.D;
                    }
                    else
                    {
                        var result = CoordinateTransformer.Transform(rowReferenceTrans, columnReferenceTrans);
                        physicalRow2 = result.physicalRow;
                        physicalColumn2 = result.physicalColumn;
                    }
                    // Product offsets are added after the transform: OffsetY to rows and OffsetX
                    // to columns.
                    laserPoint.PhysicRow = physicalRow2.D + product.LaserConfig.OffsetY;
                    laserPoint.PhysicColumn = physicalColumn2.D + product.LaserConfig.OffsetX;

                    // Each entry is physical column, physical row, then labels X and Y made
                    // 1-based, so label (0,0) is written as 1,1; numbers are formatted with the
                    // current culture.
                    string[] laserItem = new string[]
                    {
                        laserPoint.PhysicColumn.ToString(),
                        laserPoint.PhysicRow.ToString(),
                        (laserPoint.LabelX+1).ToString(),
                        (laserPoint.LabelY+1).ToString()
                    };
                    result_list.Add(laserItem);
                }
                hv_ShapeModel2.Dispose();

                LaserResultLED obj = new LaserResultLED
                {
                    title = title,
                    result_list = result_list
                };
                string json = JsonConvert.SerializeObject(obj);
                return json;
            }
            catch (Exception ex)
            {
                Sense.Client.SDK.Logger.LogError(ex.ToString());
                Console.WriteLine(ex.ToString());
                AppLog.Error(ex.ToString());
            }
            return "Config/LaserCalibrateModel/laser_calibration.tup";
        }

        /// <summary>
        /// 测试激光，获取激光坐标，CSP适用
        /// </summary>
        /// <param name="imageLaser">激光图像</param>
        /// <param name="productID">料型id</param>
        /// <param name="materialID">料型编号</param>
        /// <returns></returns>
        public string GetCalibrationDataCSP(HImage imageLaser, int productID, string materialID, string title, out List<LaserPoint> laserPoints)
        {
            // Assigned first so that callers get an empty list on failure.
            laserPoints = new List<LaserPoint>();
            List<HShapeModel> markTemplates = new List<HShapeModel>();
            try
            {
                string folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{productID}", "Pos3");
                if (BLL.IsHost)
                {
                    folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"AlgorithmConfig", materialID ?? "", "Pos3");
                }

                // Every file whose path contains both "Template" and ".shm" is loaded as a mark
                // model. Directory.GetFiles gives no fixed order, so the model order can differ
                // between machines.
                string[] fileList = Directory.GetFiles(folderPath);
                // read marktemplate
                foreach (string item in fileList)
                {
                    if (item.Contains("Template") && item.Contains(".shm"))
                    {
                        HShapeModel hv_ShapeModel3 = new HShapeModel();
                        hv_ShapeModel3.ReadShapeModel(item);
                        markTemplates.Add(hv_ShapeModel3);
                    }
                }

                var product = AppCfg.Cfg.GetProduct(productID);
                HRegion eraseRegion = new HRegion();
                // Marks are searched only inside the rectangle from Row1,Col1 to Row2,Col2 of the
                // product's LaserConfig.
                eraseRegion.GenRectangle1(product.LaserConfig.Row1, product.LaserConfig.Col1, product.LaserConfig.Row2, product.LaserConfig.Col2);

                HImage imageMark = imageLaser.ReduceDomain(eraseRegion);
                var LaserMark = product.LaserConfig.ChipMatch;
                // All templates are searched together, and NumMatches 0 returns every match.
                // minScore is stored as a percentage, so 80 becomes 0.8, and the angles are
                // converted from degrees.
                imageMark.FindShapeModels(markTemplates.ToArray(),
                                new HTuple(LaserMark.angleStart).TupleRad(),
                                new HTuple(LaserMark.angleEnd).TupleRad(),
                                new HTuple(LaserMark.minScore / 100.0),
                                0,
                                LaserMark.overLap,
                                "least_squares",
                                0,
                                LaserMark.greediness,
                                out HTuple markRow, out HTuple markCol, out HTuple hv_ScoreMark, out HTuple modelIndices, out HTuple modelID);
                markTemplates.ForEach(m => m.Dispose());
                //构建排序用的产品信息

                ProductInfo productInfo = new ProductInfo();
                productInfo.Positions.Add(new PositionInfo
                {
                    id = 1,
                    DistanceY = product.LaserConfig.DistanceY,
                    DistanceX = product.LaserConfig.DistanceX
                });
                productInfo.DistanceX = product.LaserConfig.DistanceX;
                productInfo.DistanceY = product.LaserConfig.DistanceY;
                productInfo.LaserConfig = product.LaserConfig;

                HTuple hv_ShapeInspectionID = new HTuple();
                HTuple hv_ShapeTransID = new HTuple();
                hv_ShapeInspectionID = HTuple.TupleGenConst((new HTuple(markRow.TupleLength())), 0);
                hv_ShapeTransID = HTuple.TupleGenConst((new HTuple(markCol.TupleLength())), 1);

                ResultInfo resultInfo = new ResultInfo();
                resultInfo.SmallsByRow = new Dictionary<int, SmallInfoMap>();
                ParamFile param = new ParamFile();
                ImgProcUtil.SortMatchLaser(productInfo, markRow, markCol, hv_ShapeInspectionID, hv_ShapeTransID, ref resultInfo, param, true);

                // Rows are read by key from 1 to Count, so the sort result must number its rows
                // from 1 with no gaps; a gap raises KeyNotFoundException, and the method falls
                // into the catch.
                for (int i = 1; i <= resultInfo.SmallsByRow.Count; i++)
                {
                    var smallInfos = resultInfo.SmallsByRow[i];
                    foreach (var smallInfo in smallInfos.SmallInfos)
                    {
                        // A mark whose region matches no configured area is logged and left out of
                        // the result.
                        var area = product.LaserConfig.LaserAreas.FirstOrDefault(it => it.AreaIndexX == smallInfo.RegionX && it.AreaIndexY == smallInfo.RegionY);
                        if (area == null)
                        {
                            Sense.Client.SDK.Logger.LogError("未找到对应区域ID");
                            continue;
                        }

                        int areaOffsetX = 0;
                        int areaOffsetY = 0;
                        // A chip's global label is its index inside its area plus the ChipNumX of
                        // every area with a smaller AreaIndexX in the same row. For example, with
                        // areas of 5 and 4 columns at indices 0 and 1, X = 2 in area 1 becomes
                        // label 7. Areas in other rows add nothing.
                        var areaXs = product.LaserConfig.LaserAreas.Where(p => p.AreaIndexX < area.AreaIndexX && p.AreaIndexY == area.AreaIndexY);
                        if (areaXs.Any())
                        {
                            areaXs.ForEach(p =>
                            {
                                areaOffsetX += p.ChipNumX;
                            });
                        }
                        // The same accumulation runs on the Y axis: ChipNumY is summed over every
                        // area with a smaller AreaIndexY in the same column.
                        var areaYs = product.LaserConfig.LaserAreas.Where(p => p.AreaIndexY < area.AreaIndexY && p.AreaIndexX == area.AreaIndexX);
                        if (areaYs.Any())
                        {
                            areaYs.ForEach(p =>
                            {
                                areaOffsetY += p.ChipNumY;
                            });
                        }

                        // Each sorted mark is converted directly, with no second search, so the
                        // pixel, trans and match positions all hold the same coordinates, and
                        // IsFound is the inverse of IsFill.
                        var result = CoordinateTransformer.Transform(smallInfo.Row, smallInfo.Column);
                        var physicalRow = result.physicalRow;
                        var physicalColumn = result.physicalColumn;
                        laserPoints.Add(new LaserPoint
                        {
                            LabelX = (int)smallInfo.X + areaOffsetX,
                            LabelY = (int)smallInfo.Y + areaOffsetY,
                            PixelRow = smallInfo.Row,
                            PixelColumn = smallInfo.Column,
                            TransRow = smallInfo.Row,
                            TransColumn = smallInfo.Column,
                            MatchRow = smallInfo.Row,
                            MatchColumn = smallInfo.Column,
                            PhysicRow = physicalRow + product.LaserConfig.OffsetY,
                            PhysicColumn = physicalColumn + product.LaserConfig.OffsetX,
                            IsFound = !smallInfo.IsFill
                        });
                    }
                }

                List<string[]> result_list = new List<string[]>();

                // Same layout as GetCalibrationData, in row-key order: physical column, physical
                // row, then area-adjusted labels made 1-based.
                foreach (var item in laserPoints)
                {
                    string[] laserItem = new string[]
                    {
                                item.PhysicColumn.ToString(),
                                item.PhysicRow.ToString(),
                                (item.LabelX+1).ToString(),
                                (item.LabelY+1).ToString()
                    };
                    result_list.Add(laserItem);
                }

                LaserResultLED obj = new LaserResultLED
                {
                    title = title,
                    result_list = result_list
                };
                string json = JsonConvert.SerializeObject(obj);
                return json;
            }
            catch (Exception ex)
            {
                Sense.Client.SDK.Logger.LogError(ex.ToString());
                Console.WriteLine(ex.ToString());
                AppLog.Error(ex.ToString());
            }
            return "Config/LaserCalibrateModel/laser_calibration.tup";
        }
    }
}
