/*
 * Defines the plain data records that an inspection fills in. One BigResult per large loop gathers
 * SmallResult entries in two lists plus AI detection info. Each SmallResult carries one
 * inspection's coordinates, text, grey value, defect levels, per-channel results, file names, AI
 * detections, chip locations and a WeldingDisplayResult. Nothing here computes values. Every list
 * except SmallResult.ocrList is created empty at construction, so callers can add to it directly.
 * The only non-trivial default is a SmallResult's defect class, read from the current product
 * configuration.
 */
using HalconDotNet;
using NormeDor;
using System.Collections.Generic;

namespace NormeDor.Chip
{
    /// <summary>
    /// 定义一个大循环的结果
    /// </summary>
    public class BigResult
    {
        /// <summary>
        /// SmallLst and MarkLst hold the same SmallResult type, and SmallResult has no mark flag,
        /// so the list an entry sits in is what sets it apart.
        /// </summary>
        public List<SmallResult> SmallLst { get; set; } = new List<SmallResult>();
        public List<SmallResult> MarkLst { get; set; } = new List<SmallResult>();
        public List<AiDetectInfo> AIDetectInfos { get; set; } = new List<AiDetectInfo>();
    }

    /// <summary>
    /// 定义每次检测的结果
    /// </summary>
    public class SmallResult
    {
        /// <summary>
        /// This default is evaluated for every new SmallResult by reading AppCfg.Cfg.CurrProduct,
        /// so the configuration and a current product must be available before any instance is
        /// created. A result starts with whatever that product reports as its OK class until code
        /// assigns another ID.
        /// </summary>
        public int defectID { get; set; } = AppCfg.Cfg.CurrProduct.OKClassID();
        
        public int LabelX { get; set; }
        public int LabelY { get; set; }
        /// <summary>
        /// Unlike the other lists, ocrList has no initializer and stays null until assigned, so
        /// code adding OCR text must create it first.
        /// </summary>
        public List<string> ocrList { get; set; }
        public int GrayValue { get; set; }
        public double Row { get; set; }
        public double Column { get; set; }
        public DefectLevelInfo DLInfo { get; set; }
        /// <summary>
        /// AngleRad sits next to the rotated coordinates, but nothing here derives RowRotated and
        /// ColumnRotated from Row, Column and the angle, so whoever fills them must keep the three
        /// consistent.
        /// </summary>
        public double AngleRad { get; set; }
        public double RowRotated { get; set; }
        public double ColumnRotated { get; set; }
        public List<int> NLevels { get; set; } = new List<int>();
        /// <summary>
        /// AllDefectLevel, AiDetects, AiObjDetects and DefectResults are public fields, not
        /// properties, so reflection-based tools that read only properties, such as data binding,
        /// do not list them.
        /// </summary>
        public List<DefectLevelInfo> AllDefectLevel = new List<DefectLevelInfo>();
        public List<int> ChannelResult { get; set; } = new List<int>();
        public List<string> FileNames { get; set; } = new List<string>();
        public List<RegionDetectResult> AiDetects = new List<RegionDetectResult>();
        public List<List<RegionDetectResult>> AiObjDetects = new List<List<RegionDetectResult>>();
        public List<DefectResult> DefectResults = new List<DefectResult>();
        public List<ChipLocationResult> ChipLocations { get; set; } = new List<ChipLocationResult>();
        /// <summary>
        /// Each SmallResult owns its own WeldingDisplayResult created with all defaults, so reading
        /// it needs no null check unless code replaces it with null.
        /// </summary>
        public WeldingDisplayResult WeldingDisplay { get; set; } = new WeldingDisplayResult();
    }

    /// <summary>
    /// The two-digit prefix on each Category keeps property-grid categories, which sort
    /// alphabetically, in inspection order. Each measurement with a Real twin holds the same
    /// quantity as a physical value. A new instance reads as defect-free, with every measurement at
    /// zero.
    /// </summary>
    public class WeldingDisplayResult
    {
        [System.ComponentModel.Category("01无芯片"), System.ComponentModel.DisplayName("无芯片"), System.ComponentModel.Description("正常为False，如果有此缺陷则为True")]
        public bool NoChip { get; set; } = false;
        [System.ComponentModel.Category("02芯片位偏"), System.ComponentModel.DisplayName("芯片行偏移"), System.ComponentModel.Description("芯片行偏移")]
        public double ChipRowOff { get; set; } = 0;
        [System.ComponentModel.Category("02芯片位偏"), System.ComponentModel.DisplayName("芯片行偏移物理值"), System.ComponentModel.Description("芯片行偏移物理值")]
        public double ChipRowOffReal { get; set; } = 0;
        [System.ComponentModel.Category("02芯片位偏"), System.ComponentModel.DisplayName("芯片列偏移"), System.ComponentModel.Description("芯片列偏移")]
        public double ChipColOff { get; set; } = 0;
        [System.ComponentModel.Category("02芯片位偏"), System.ComponentModel.DisplayName("芯片列偏移物理值"), System.ComponentModel.Description("芯片列偏移物理值")]
        public double ChipColOffReal { get; set; } = 0;
        [System.ComponentModel.Category("02芯片位偏"), System.ComponentModel.DisplayName("芯片长度"), System.ComponentModel.Description("芯片尺寸长度")]
        public double ChipLength { get; set; } = 0;
        [System.ComponentModel.Category("02芯片位偏"), System.ComponentModel.DisplayName("芯片长度物理值"), System.ComponentModel.Description("芯片尺寸长度物理值")]
        public double ChipLengthReal { get; set; } = 0;
        [System.ComponentModel.Category("02芯片位偏"), System.ComponentModel.DisplayName("芯片宽度"), System.ComponentModel.Description("芯片尺寸宽度")]
        public double ChipWidth { get; set; } = 0;
        [System.ComponentModel.Category("02芯片位偏"), System.ComponentModel.DisplayName("芯片宽度物理值"), System.ComponentModel.Description("芯片尺寸宽度物理值")]
        public double ChipWidthReal { get; set; } = 0;
        [System.ComponentModel.Category("03芯片旋转"), System.ComponentModel.DisplayName("芯片角度"), System.ComponentModel.Description("芯片角度")]
        public double ChipAngle { get; set; } = 0;
        [System.ComponentModel.Category("04无金线"), System.ComponentModel.DisplayName("无金线"), System.ComponentModel.Description("正常为False，如果有此缺陷则为True")]
        public bool NoLine { get; set; } = false;
        [System.ComponentModel.Category("05金线伏倒"), System.ComponentModel.DisplayName("金线伏倒"), System.ComponentModel.Description("正常为False，如果有此缺陷则为True")]
        public bool LineFalldown { get; set; } = false;
        [System.ComponentModel.Category("06双焊线"), System.ComponentModel.DisplayName("双焊线"), System.ComponentModel.Description("正常为False，如果有此缺陷则为True")]
        public bool DoubleLine { get; set; } = false;
        [System.ComponentModel.Category("07无膜片"), System.ComponentModel.DisplayName("无膜片"), System.ComponentModel.Description("正常为False，如果有此缺陷则为True")]
        public bool NoDiaphragm { get; set; } = false;
        [System.ComponentModel.Category("08膜片偏移"), System.ComponentModel.DisplayName("膜片行偏移"), System.ComponentModel.Description("膜片行偏移")]
        public double DiaphragmRowOff { get; set; } = 0;
        [System.ComponentModel.Category("08膜片偏移"), System.ComponentModel.DisplayName("膜片行偏移物理值"), System.ComponentModel.Description("膜片行偏移物理值")]
        public double DiaphragmRowOffReal { get; set; } = 0;
        [System.ComponentModel.Category("08膜片偏移"), System.ComponentModel.DisplayName("膜片列偏移"), System.ComponentModel.Description("膜片列偏移")]
        public double DiaphragmColOff { get; set; } = 0;
        [System.ComponentModel.Category("08膜片偏移"), System.ComponentModel.DisplayName("膜片列偏移物理值"), System.ComponentModel.Description("膜片列偏移物理值")]
        public double DiaphragmColOffReal { get; set; } = 0;
        [System.ComponentModel.Category("08膜片偏移"), System.ComponentModel.DisplayName("膜片长度"), System.ComponentModel.Description("膜片尺寸长度")]
        public double DiaphragmLength { get; set; } = 0;
        [System.ComponentModel.Category("08膜片偏移"), System.ComponentModel.DisplayName("膜片长度物理值"), System.ComponentModel.Description("膜片尺寸长度物理值")]
        public double DiaphragmLengthReal { get; set; } = 0;
        [System.ComponentModel.Category("08膜片偏移"), System.ComponentModel.DisplayName("膜片宽度"), System.ComponentModel.Description("膜片尺寸宽度")]
        public double DiaphragmWidth { get; set; } = 0;
        [System.ComponentModel.Category("08膜片偏移"), System.ComponentModel.DisplayName("膜片宽度物理值"), System.ComponentModel.Description("膜片尺寸宽度物理值")]
        public double DiaphragmWidthReal { get; set; } = 0;
        [System.ComponentModel.Category("08膜片偏移"), System.ComponentModel.DisplayName("膜片X方向大小边"), System.ComponentModel.Description("膜片X方向大小边")]
        public double DiaphragmSideSizeColumn { get; set; } = 0;
        [System.ComponentModel.Category("08膜片偏移"), System.ComponentModel.DisplayName("膜片X方向大小边物理值"), System.ComponentModel.Description("膜片X方向大小边物理值")]
        public double DiaphragmSideSizeColumnReal { get; set; } = 0;
        [System.ComponentModel.Category("08膜片偏移"), System.ComponentModel.DisplayName("膜片Y方向大小边"), System.ComponentModel.Description("膜片Y方向大小边")]
        public double DiaphragmSideSizeRow { get; set; } = 0;
        [System.ComponentModel.Category("08膜片偏移"), System.ComponentModel.DisplayName("膜片Y方向大小边物理值"), System.ComponentModel.Description("膜片Y方向大小边物理值")]
        public double DiaphragmSideSizeRowReal { get; set; } = 0;
        [System.ComponentModel.Category("09膜片旋转"), System.ComponentModel.DisplayName("膜片角度"), System.ComponentModel.Description("膜片角度")]
        public double DiaphragmAngle { get; set; } = 0;
        [System.ComponentModel.Category("10偏焊"), System.ComponentModel.DisplayName("偏焊"), System.ComponentModel.Description("正常为False，如果有此缺陷则为True")]
        public bool WeldOffset { get; set; } = false;
        /// <summary>
        /// WeldBallSize is the only size here without a Real counterpart.
        /// </summary>
        [System.ComponentModel.Category("11球大球小"), System.ComponentModel.DisplayName("焊球尺寸"), System.ComponentModel.Description("焊球尺寸，直径")]
        public double WeldBallSize { get; set; } = 0;
    }

    /// <summary>
    /// Repeats the chip fields of WeldingDisplayResult without display attributes or explicit
    /// defaults. SmallResult keeps these in a list, so one inspection can record several chip
    /// locations, while its WeldingDisplay holds a single set.
    /// </summary>
    public class ChipLocationResult
    {
        public bool NoChip { get; set; }
        public double RowOff { get; set; }
        public double RowOffReal { get; set; }
        public double ColumnOff { get; set; }
        public double ColumnOffReal { get; set; }
        public double Angle { get; set; }
        public double Length { get; set; }
        public double LengthReal { get; set; }
        public double Width { get; set; }
        public double WidthReal { get; set; }
    }
}
