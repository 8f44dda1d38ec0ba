/*
 * Holds everything needed to place, segment and check one region: the segmentation mode with its
 * threshold, morphology and match settings, the pose offsets, and one settings object per check.
 * Every property carries System.ComponentModel attributes, which a PropertyGrid reads for
 * grouping, labels and help text. Newtonsoft.Json, as StartTests uses it to write products.json,
 * keys each value by its property name instead. A region sits in a list inside
 * PositionInfo.MulRegions. StartTests switches one check on by setting that check's enabled flag
 * on the region's existing settings object.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// One inspection region of a light channel: how it is placed and segmented on each die, and
    /// the settings of every check run on it. Every check object exists, enabled or not.
    /// </summary>
    public class RegionInfo
    {
        /// <summary>
        /// Defaults to true, whereas the shown check settings, SideSizeInfo and SplitInfo, default
        /// enabled to false, so a new region is on while those checks start off. Changing a
        /// DisplayName or Category only alters what the editor shows. Renaming a property changes
        /// its JSON key, and a recipe saved under the old key then loads with this initializer's
        /// default.
        /// </summary>
        [Category("参数信息")]
        [Description("是否启用此区域")]
        [DisplayName("启用")]
        [Browsable(true)]
        public bool enabled { get; set; } = true;
        /// <summary>
        /// The leading 1 in this category name sorts it ahead of the others in a categorized
        /// PropertyGrid, which orders categories by name. In StartTests, region id 1 goes with
        /// region_0_1.tif and id 2 with region_0_2.tif, so the id and the region file's name belong
        /// together.
        /// </summary>
        [Category("1基本信息")]
        [Description("区域ID")]
        [DisplayName("区域ID")]
        [Browsable(true)]
        public int id { get; set; }
        /// <summary>
        /// Starts as 固定区域. StartTests sets 形变动态分割 and also writes deform_0_1.hobj, an outline the
        /// region is then placed on, so choosing that mode goes together with supplying the file.
        /// </summary>
        [Category("区域分割")]
        [Description("区域分割方式")]
        [DisplayName("分割方式")]
        [Browsable(true)]
        public RegionSegType SegType { get; set; } = RegionSegType.固定区域;
        [Category("区域分割")]
        [Description("形变分割时取轮廓凸包内未覆盖的部分")]
        [DisplayName("取反")]
        [Browsable(true)]
        public bool IsReverse { get; set; }
        [Category("区域分割")]
        [Description("阈值分割时每个连通域只保留最大的部分")]
        [DisplayName("选最大")]
        [Browsable(true)]
        public bool selectstd { get; set; }
        [Category("区域分割")]
        [Description("阈值分割结果取凸包")]
        [DisplayName("凸包")]
        [Browsable(true)]
        public bool shapetrans { get; set; }
        /// <summary>
        /// This radius and the closing, erosion and dilation radii below all default to 0, so a new
        /// region keeps its segmented shape unchanged.
        /// </summary>
        [Category("区域分割")]
        [Description("开运算半径,0不处理")]
        [DisplayName("开运算")]
        [Browsable(true)]
        public double openvalue { get; set; } = 0;
        [Category("区域分割")]
        [Description("闭运算半径,0不处理")]
        [DisplayName("闭运算")]
        [Browsable(true)]
        public double closevalue { get; set; } = 0;
        [Category("区域分割")]
        [Description("腐蚀半径,0不处理")]
        [DisplayName("腐蚀")]
        [Browsable(true)]
        public double erovalue { get; set; } = 0;
        [Category("区域分割")]
        [Description("膨胀半径,0不处理")]
        [DisplayName("膨胀")]
        [Browsable(true)]
        public double dilavalue { get; set; } = 0;
        [Category("区域分割")]
        [Description("阈值或匹配分割用的颜色空间")]
        [DisplayName("图片空间")]
        [Browsable(true)]
        public ImageSpace imgspace { get; set; } = ImageSpace.原始;
        /// <summary>
        /// With the defaults 128 and 255, a threshold segmentation keeps the brighter half of an
        /// 8-bit gray range.
        /// </summary>
        [Category("区域分割")]
        [Description("阈值分割灰度下限")]
        [DisplayName("灰度下限")]
        [Browsable(true)]
        public double minthreshold { get; set; } = 128;
        [Category("区域分割")]
        [Description("阈值分割灰度上限")]
        [DisplayName("灰度上限")]
        [Browsable(true)]
        public double maxthreshold { get; set; } = 255;
        /// <summary>
        /// Starts as an empty list, not null. Newtonsoft's default object-creation handling reuses
        /// an existing list and adds the saved items to it, so a loaded region holds exactly the
        /// saved entries.
        /// </summary>
        [Category("区域分割")]
        [Description("匹配分割时每个连通域的匹配参数")]
        [DisplayName("匹配参数")]
        [Browsable(true)]
        public List<MatchInfo> MatchRegionInfo { get; set; } = new List<MatchInfo>();
        /// <summary>
        /// OffsetRow, OffsetCol and OffsetAngle all default to 0, so a new region carries no
        /// offset.
        /// </summary>
        [Category("区域偏移")]
        [Description("区域行偏移(像素)")]
        [DisplayName("行偏移")]
        [Browsable(true)]
        public double OffsetRow { get; set; } = 0;
        [Category("区域偏移")]
        [Description("区域列偏移(像素)")]
        [DisplayName("列偏移")]
        [Browsable(true)]
        public double OffsetCol { get; set; } = 0;
        [Category("区域偏移")]
        [Description("区域角度偏移(毫弧度)")]
        [DisplayName("角度偏移")]
        [Browsable(true)]
        public double OffsetAngle { get; set; } = 0;
        [Category("区域偏移")]
        [Description("是否加入保存时的缩小区域")]
        [DisplayName("缩小区域")]
        [Browsable(true)]
        public bool isReduce { get; set; }
        [Category("区域偏移")]
        [Description("缩小区域腐蚀半径")]
        [DisplayName("缩小腐蚀")]
        [Browsable(true)]
        public double reduceErosion { get; set; } = 0;
        [Category("区域偏移")]
        [Description("缩小区域膨胀半径")]
        [DisplayName("缩小膨胀")]
        [Browsable(true)]
        public double reduceDilation { get; set; } = 0;
        [Category("区域偏移")]
        [Description("芯片缺损检出的区域是否作为去除区域")]
        [DisplayName("分组")]
        [Browsable(true)]
        public GroupType GPType { get; set; } = GroupType.不作处理;
        /// <summary>
        /// Each check below gets its own instance from an initializer. Newtonsoft by default fills
        /// that existing instance on load, so a recipe that lists only some of a check's fields
        /// keeps the initializer values for the rest.
        /// </summary>
        [Category("检测项")]
        [Description("AI检测区域")]
        [DisplayName("AI检测")]
        [Browsable(true)]
        public AiDetectInfo AiDetect { get; set; } = new AiDetectInfo();
        /// <summary>
        /// HeiDianDefect and HeiXianDefect share the DefectInfo type but are separate instances, so
        /// settings made on one never change the other.
        /// </summary>
        [Category("检测项")]
        [Description("黑点检测")]
        [DisplayName("黑点")]
        [Browsable(true)]
        public DefectInfo HeiDianDefect { get; set; } = new DefectInfo();
        [Category("检测项")]
        [Description("黑线检测")]
        [DisplayName("黑线")]
        [Browsable(true)]
        public DefectInfo HeiXianDefect { get; set; } = new DefectInfo();
        [Category("检测项")]
        [Description("指印胶水检测")]
        [DisplayName("指印胶水")]
        [Browsable(true)]
        public FingerDuoJin FingerDJ { get; set; } = new FingerDuoJin();
        [Category("检测项")]
        [Description("断开检测")]
        [DisplayName("断开")]
        [Browsable(true)]
        public SplitInfo SplitDefect { get; set; } = new SplitInfo();
        [Category("检测项")]
        [Description("槽壁凸起检测")]
        [DisplayName("槽壁凸起")]
        [Browsable(true)]
        public CBHuanInfo CBHuanDefect { get; set; } = new CBHuanInfo();
        [Category("检测项")]
        [Description("槽壁竖条检测")]
        [DisplayName("槽壁竖条")]
        [Browsable(true)]
        public CBZhuTiaoInfo CBZhuTiaoDefect { get; set; } = new CBZhuTiaoInfo();
        [Category("检测项")]
        [Description("台面缺失检测")]
        [DisplayName("台面缺失")]
        [Browsable(true)]
        public MesaLostInfo MesaLostDefect { get; set; } = new MesaLostInfo();
        [Category("检测项")]
        [Description("区域平均灰度检测")]
        [DisplayName("区域平均灰度")]
        [Browsable(true)]
        public AnnualInfo AnnualDefect { get; set; } = new AnnualInfo();
        /// <summary>
        /// StartTests turns this check on by setting enabled, defectID, area and usethreshold on
        /// this instance. Its defectID 2 is the DefectClass that the expected output then names.
        /// </summary>
        [Category("检测项")]
        [Description("二值化检测")]
        [DisplayName("二值化")]
        [Browsable(true)]
        public BinaryInfo BinaryDefect { get; set; } = new BinaryInfo();
        [Category("检测项")]
        [Description("PV残留检测")]
        [DisplayName("PV残留")]
        [Browsable(true)]
        public PVCanLiuInfo PVCanLiuDefect { get; set; } = new PVCanLiuInfo();
        [Category("检测项")]
        [Description("隔膜跨槽检测")]
        [DisplayName("隔膜跨槽")]
        [Browsable(true)]
        public StraddleDefectInfo StraddleDefect { get; set; } = new StraddleDefectInfo();
        [Category("检测项")]
        [Description("双D检测")]
        [DisplayName("双D")]
        [Browsable(true)]
        public DoubleDDefectInfo DoubleDDefect { get; set; } = new DoubleDDefectInfo();
        [Category("检测项")]
        [Description("暗裂检测")]
        [DisplayName("暗裂")]
        [Browsable(true)]
        public DarkSplitInfo DarkSplitDefect { get; set; } = new DarkSplitInfo();
        [Category("检测项")]
        [Description("芯片缺损检测")]
        [DisplayName("芯片缺损")]
        [Browsable(true)]
        public ChipErrorInfo ChipErrorDefect { get; set; } = new ChipErrorInfo();
        [Category("检测项")]
        [Description("划伤检测")]
        [DisplayName("划伤")]
        [Browsable(true)]
        public ScratchesInfo ScratchesDefect { get; set; } = new ScratchesInfo();
        [Category("检测项")]
        [Description("灰度检测")]
        [DisplayName("灰度")]
        [Browsable(true)]
        public SizeInfo SizeGray { get; set; } = new SizeInfo();
        [Category("检测项")]
        [Description("测量检测")]
        [DisplayName("测量")]
        [Browsable(true)]
        public MeasureInfo MeasureDefect { get; set; } = new MeasureInfo();
        [Category("检测项")]
        [Description("位置偏移检测")]
        [DisplayName("位置偏移")]
        [Browsable(true)]
        public LocOffsetInfo OffsetDefect { get; set; } = new LocOffsetInfo();
        [Category("检测项")]
        [Description("字符识别检测")]
        [DisplayName("字符识别")]
        [Browsable(true)]
        public OcrInfo OcrDefect { get; set; } = new OcrInfo();
        [Category("检测项")]
        [Description("切割波浪检测")]
        [DisplayName("切割波浪")]
        [Browsable(true)]
        public CutWavesInfo CutWavesDefect { get; set; } = new CutWavesInfo();
        [Category("检测项")]
        [Description("色差检测")]
        [DisplayName("色差")]
        [Browsable(true)]
        public FFTDetectInfo FFTDefect { get; set; } = new FFTDetectInfo();
        [Category("检测项")]
        [Description("芯片定位检测")]
        [DisplayName("芯片定位")]
        [Browsable(true)]
        public ExtractChipLocInfo ExtractDefect { get; set; } = new ExtractChipLocInfo();
        [Category("检测项")]
        [Description("大小边检测")]
        [DisplayName("大小边")]
        [Browsable(true)]
        public SideSizeInfo SideSizeDefect { get; set; } = new SideSizeInfo();
    }
}
