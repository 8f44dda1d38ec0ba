/*
 * Holds every setting of the blob check. There are two independent detection branches: a static
 * branch with gray or colour thresholds, and a dynamic branch against a filtered background. Each
 * branch has its own region erosion and its own count, area, area-rate and area-sum limits. Shape,
 * channel-logic, colour-space and neighbour filters follow and narrow which blobs count.
 * Everything is a plain property with a default, so a newly created instance is already a usable
 * configuration.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// Settings of the blob check (FindBlobDefect) that HeiDian and HeiXian use: a static
    /// threshold branch (enabled) and a dynamic, local-background branch (funenable), each with
    /// count, area, area-rate and area-sum limits, then shape, channel and neighbour filters.
    /// A threshold pair with -1 is off; a count or area limit of 0 is off.
    /// </summary>
    public class DefectInfo
    {
        /// <summary>
        /// enabled and funenable are read separately. With both false the check has nothing to
        /// find. With both true, each branch is judged by its own limits: the num1, area and
        /// areaScale group for static, and the num2, areafun and areafunScale group for dynamic.
        /// </summary>
        [Category("参数信息")]
        [Description("是否启用静态阈值检测")]
        [DisplayName("启用")]
        [Browsable(true)]
        public bool enabled { get; set; }
        [Category("参数信息")]
        [Description("是否启用动态(函数)阈值检测")]
        [DisplayName("启用动态")]
        [Browsable(true)]
        public bool funenable { get; set; }
        /// <summary>
        /// This ID is the defect type reported when the check fires. Two entries that share an ID
        /// cannot be told apart in the results.
        /// </summary>
        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷类型ID")]
        [Browsable(true)]
        public int defectID { get; set; }
        /// <summary>
        /// Channels here are 1-based: 2 means the second captured image. In PositionInfo's 0-based
        /// per-channel lists, that is index 1.
        /// </summary>
        [Category("参数信息")]
        [Description("检测通道1~3,指相机第n次拍到的照片")]
        [DisplayName("检测通道")]
        [Browsable(true)]
        public int imgchannel { get; set; } = 1;
        [Category("参数信息")]
        [Description("定位通道1~3,指相机第n次拍到的照片")]
        [DisplayName("定位通道")]
        [Browsable(true)]
        public int modelChannel { get; set; } = 1;
        [Category("1基本信息")]
        [Description("如果是彩色图片，则区分颜色空间")]
        [DisplayName("图片空间")]
        [Browsable(true)]
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;
        /// <summary>
        /// 0 means the region under inspection. Any other value names another region's ID, and that
        /// region's area becomes the denominator of areaScale and areafunScale.
        /// </summary>
        [Category("参数信息")]
        [Description("面积比例的基准区域ID,0为本区域")]
        [DisplayName("基准区域")]
        [Browsable(true)]
        public int baseRegion { get; set; } = 0;
        /// <summary>
        /// When true, the region is split into connected components and each component is judged on
        /// its own. Limits such as num1 then apply per component, not to the whole region.
        /// </summary>
        [Category("参数信息")]
        [Description("区域的每个连通域分别检测")]
        [DisplayName("连通域检测")]
        [Browsable(true)]
        public bool connInspect { get; set; }
        [Category("参数信息")]
        [Description("检测暗缺陷或亮缺陷")]
        [DisplayName("缺陷对比")]
        [Browsable(true)]
        public DefectContrast contrast { get; set; } = DefectContrast.暗瑕疵;
        /// <summary>
        /// Selects which static threshold settings are read. The three down/up pairs are described
        /// as gray ranges, and colorPlus as the colour threshold.
        /// </summary>
        [Category("静态检测")]
        [Description("阈值方式:普通、循环、颜色")]
        [DisplayName("阈值类型")]
        [Browsable(true)]
        public ThresholdType thresholdType { get; set; } = ThresholdType.普通;
        /// <summary>
        /// There are up to three gray ranges, and a pair holding -1 is off. The defaults leave only
        /// 0..50 active, which picks dark pixels. Example: setting thresholddown2 200 and
        /// thresholdup2 255 adds a bright range alongside it.
        /// </summary>
        [Category("静态检测")]
        [Description("第一组阈值下限,-1不启用")]
        [DisplayName("阈值下限1")]
        [Browsable(true)]
        public int thresholddown { get; set; } = 0;
        [Category("静态检测")]
        [Description("第一组阈值上限,-1不启用")]
        [DisplayName("阈值上限1")]
        [Browsable(true)]
        public int thresholdup { get; set; } = 50;
        [Category("静态检测")]
        [Description("第二组阈值下限,-1不启用")]
        [DisplayName("阈值下限2")]
        [Browsable(true)]
        public int thresholddown2 { get; set; } = -1;
        [Category("静态检测")]
        [Description("第二组阈值上限,-1不启用")]
        [DisplayName("阈值上限2")]
        [Browsable(true)]
        public int thresholdup2 { get; set; } = -1;
        [Category("静态检测")]
        [Description("第三组阈值下限,-1不启用")]
        [DisplayName("阈值下限3")]
        [Browsable(true)]
        public int thresholddown3 { get; set; } = -1;
        [Category("静态检测")]
        [Description("第三组阈值上限,-1不启用")]
        [DisplayName("阈值上限3")]
        [Browsable(true)]
        public int thresholdup3 { get; set; } = -1;
        /// <summary>
        /// Only the first element is used. The default one-element array should therefore not be
        /// emptied, and any further entries have no effect.
        /// </summary>
        [Category("静态检测")]
        [Description("颜色Plus阈值,只用第一项")]
        [DisplayName("颜色阈值")]
        [Browsable(true)]
        public ColorPlusInfo[] colorPlus { get; set; } = new ColorPlusInfo[] { new ColorPlusInfo() };
        /// <summary>
        /// When true, only defects touching the region's border are kept; blobs lying fully inside
        /// the region are dropped.
        /// </summary>
        [Category("静态检测")]
        [Description("只保留接触检测区域边界的缺陷")]
        [DisplayName("边界过滤")]
        [Browsable(true)]
        public bool filterBorder { get; set; }
        /// <summary>
        /// closevalue and openvalue are radii, and 0 skips the step. Closing joins pieces separated
        /// by gaps up to about twice the radius. Opening removes specks thinner than about twice
        /// the radius; for example, radius 1.5 clears lines two or three pixels wide.
        /// </summary>
        [Category("参数信息")]
        [Description("闭运算半径,0不处理")]
        [DisplayName("闭运算")]
        [Browsable(true)]
        public double closevalue { get; set; } = 0;
        [Category("参数信息")]
        [Description("开运算半径,0不处理")]
        [DisplayName("开运算")]
        [Browsable(true)]
        public double openvalue { get; set; } = 0;
        /// <summary>
        /// erovalue1 shrinks only the static search region, and erovalue2 only the dynamic one. An
        /// erosion of 3 keeps pixels within 3 of the region edge out of that branch's search.
        /// </summary>
        [Category("静态检测")]
        [Description("静态检测区域腐蚀半径,0不处理")]
        [DisplayName("静态腐蚀")]
        [Browsable(true)]
        public double erovalue1 { get; set; } = 0;
        [Category("动态检测")]
        [Description("动态检测区域腐蚀半径,0不处理")]
        [DisplayName("动态腐蚀")]
        [Browsable(true)]
        public double erovalue2 { get; set; } = 0;
        /// <summary>
        /// Example: with num1 3 and num1area 5, only blobs of at least 5 pixels are counted, and 4
        /// such blobs is NG. With num1Reverse set, 3 or fewer is NG instead. num1 0 turns the count
        /// off.
        /// </summary>
        [Category("静态检测")]
        [Description("缺陷个数大于此值为NG,0不检测")]
        [DisplayName("个数")]
        [Browsable(true)]
        public int num1 { get; set; } = 0;
        [Category("静态检测")]
        [Description("参与计数的缺陷最小面积")]
        [DisplayName("个数面积")]
        [Browsable(true)]
        public double num1area { get; set; } = 0;
        [Category("静态检测")]
        [Description("个数取反:个数不大于此值为NG")]
        [DisplayName("个数取反")]
        [Browsable(true)]
        public bool num1Reverse { get; set; }
        /// <summary>
        /// area and areaUp form a size window for single blobs. With the default upper bound
        /// effectively open, any blob of 10 or more pixels qualifies. area 0 turns this test off,
        /// and areaReverse makes "no blob fits the window" the NG case.
        /// </summary>
        [Category("静态检测")]
        [Description("单个缺陷面积下限,0不检测")]
        [DisplayName("面积下限")]
        [Browsable(true)]
        public double area { get; set; } = 10;
        [Category("静态检测")]
        [Description("单个缺陷面积上限")]
        [DisplayName("面积上限")]
        [Browsable(true)]
        public double areaUp { get; set; } = 99999999;
        [Category("静态检测")]
        [Description("面积取反:没有符合面积的缺陷为NG")]
        [DisplayName("面积取反")]
        [Browsable(true)]
        public bool areaReverse { get; set; }
        /// <summary>
        /// A percentage of the base region. Example: blobs of at least areaScalearea pixels
        /// totalling 1,200 in a 50,000-pixel base region give 1,200 / 50,000 = 2.4%, which is
        /// compared with areaScale.
        /// </summary>
        [Category("静态检测")]
        [Description("缺陷总面积占基准区域的百分比,0不检测")]
        [DisplayName("面积比例")]
        [Browsable(true)]
        public double areaScale { get; set; } = 0;
        [Category("静态检测")]
        [Description("参与面积比例的缺陷最小面积")]
        [DisplayName("面积比例面积")]
        [Browsable(true)]
        public double areaScalearea { get; set; } = 0;
        [Category("静态检测")]
        [Description("面积比例取反")]
        [DisplayName("面积比例取反")]
        [Browsable(true)]
        public bool areaScaleReverse { get; set; }
        /// <summary>
        /// Bounds the summed area of blobs that are at least areaAddarea large. Example: blobs of
        /// 30, 40 and 8 pixels with areaAddarea 10 sum to 70. areaAdd 0 turns the test off, and
        /// areaAddReverse flips the verdict.
        /// </summary>
        [Category("静态检测")]
        [Description("缺陷面积累加下限,0不检测")]
        [DisplayName("累加面积下限")]
        [Browsable(true)]
        public double areaAdd { get; set; } = 0;
        [Category("静态检测")]
        [Description("缺陷面积累加上限")]
        [DisplayName("累加面积上限")]
        [Browsable(true)]
        public double areaAddMax { get; set; } = 99999999;
        [Category("静态检测")]
        [Description("参与累加的缺陷最小面积")]
        [DisplayName("累加面积面积")]
        [Browsable(true)]
        public double areaAddarea { get; set; } = 0;
        [Category("静态检测")]
        [Description("面积累加取反")]
        [DisplayName("面积累加取反")]
        [Browsable(true)]
        public bool areaAddReverse { get; set; }
        /// <summary>
        /// While Condition is 关闭, every shape filter below is ignored, even one whose Enable flag
        /// is set. Otherwise, the enabled filters combine as "any one satisfied" or "all
        /// satisfied".
        /// </summary>
        [Category("形状筛选")]
        [Description("形状条件:满足任意一个、满足所有或关闭")]
        [DisplayName("形状条件")]
        [Browsable(true)]
        public ConditionType Condition { get; set; } = ConditionType.关闭;
        /// <summary>
        /// Each shape filter has its own Enable flag and bounds. The default 0..99999 ranges accept
        /// nearly any value, so enabling a filter without editing its bounds keeps almost every
        /// blob.
        /// </summary>
        [Category("形状筛选")]
        [Description("是否按圆度筛选")]
        [DisplayName("圆度启用")]
        [Browsable(true)]
        public bool CircularityEnable { get; set; }
        [Category("形状筛选")]
        [Description("圆度下限")]
        [DisplayName("圆度下限")]
        [Browsable(true)]
        public double CircularityDown { get; set; } = 0;
        [Category("形状筛选")]
        [Description("圆度上限")]
        [DisplayName("圆度上限")]
        [Browsable(true)]
        public double CircularityUp { get; set; } = 99999;
        [Category("形状筛选")]
        [Description("是否按圆滑度筛选")]
        [DisplayName("圆滑度启用")]
        [Browsable(true)]
        public bool RoundnessEnable { get; set; }
        [Category("形状筛选")]
        [Description("圆滑度下限")]
        [DisplayName("圆滑度下限")]
        [Browsable(true)]
        public double RoundnessDown { get; set; } = 0;
        [Category("形状筛选")]
        [Description("圆滑度上限")]
        [DisplayName("圆滑度上限")]
        [Browsable(true)]
        public double RoundnessUp { get; set; } = 99999;
        [Category("形状筛选")]
        [Description("是否按紧密度筛选")]
        [DisplayName("紧密度启用")]
        [Browsable(true)]
        public bool CompactnessEnable { get; set; }
        [Category("形状筛选")]
        [Description("紧密度下限")]
        [DisplayName("紧密度下限")]
        [Browsable(true)]
        public double CompactnessDown { get; set; } = 0;
        [Category("形状筛选")]
        [Description("紧密度上限")]
        [DisplayName("紧密度上限")]
        [Browsable(true)]
        public double CompactnessUp { get; set; } = 99999;
        [Category("形状筛选")]
        [Description("是否按凸性筛选")]
        [DisplayName("凸性启用")]
        [Browsable(true)]
        public bool ConvextyEnable { get; set; }
        [Category("形状筛选")]
        [Description("凸性下限")]
        [DisplayName("凸性下限")]
        [Browsable(true)]
        public double ConvextyDown { get; set; } = 0;
        [Category("形状筛选")]
        [Description("凸性上限")]
        [DisplayName("凸性上限")]
        [Browsable(true)]
        public double ConvextyUp { get; set; } = 99999;
        [Category("形状筛选")]
        [Description("是否按矩形度筛选")]
        [DisplayName("矩形度启用")]
        [Browsable(true)]
        public bool RectangularityEnable { get; set; }
        [Category("形状筛选")]
        [Description("矩形度下限")]
        [DisplayName("矩形度下限")]
        [Browsable(true)]
        public double RectangularityDown { get; set; } = 0;
        [Category("形状筛选")]
        [Description("矩形度上限")]
        [DisplayName("矩形度上限")]
        [Browsable(true)]
        public double RectangularityUp { get; set; } = 99999;
        /// <summary>
        /// Half-lengths of the blob's rotated rectangle. A blob 40 by 10 pixels has len1 20 and
        /// len2 5, and its length-to-width ratio is 4 whether computed from full or half lengths.
        /// </summary>
        [Category("形状筛选")]
        [Description("是否按半长筛选")]
        [DisplayName("半长启用")]
        [Browsable(true)]
        public bool Rect2_len1Enable { get; set; }
        [Category("形状筛选")]
        [Description("半长下限")]
        [DisplayName("半长下限")]
        [Browsable(true)]
        public double Rect2_len1Down { get; set; } = 0;
        [Category("形状筛选")]
        [Description("半长上限")]
        [DisplayName("半长上限")]
        [Browsable(true)]
        public double Rect2_len1Up { get; set; } = 99999;
        [Category("形状筛选")]
        [Description("是否按半宽筛选")]
        [DisplayName("半宽启用")]
        [Browsable(true)]
        public bool Rect2_len2Enable { get; set; }
        [Category("形状筛选")]
        [Description("半宽下限")]
        [DisplayName("半宽下限")]
        [Browsable(true)]
        public double Rect2_len2Down { get; set; } = 0;
        [Category("形状筛选")]
        [Description("半宽上限")]
        [DisplayName("半宽上限")]
        [Browsable(true)]
        public double Rect2_len2Up { get; set; } = 99999;
        [Category("形状筛选")]
        [Description("是否按长宽比筛选")]
        [DisplayName("长宽比启用")]
        [Browsable(true)]
        public bool Rect2_rateEnable { get; set; }
        [Category("形状筛选")]
        [Description("长宽比下限")]
        [DisplayName("长宽比下限")]
        [Browsable(true)]
        public double Rect2_rateDown { get; set; } = 0;
        [Category("形状筛选")]
        [Description("长宽比上限")]
        [DisplayName("长宽比上限")]
        [Browsable(true)]
        public double Rect2_rateUp { get; set; } = 99999;
        /// <summary>
        /// Hole count and hole area are bounded separately, so a ring with one large hole and a
        /// blob with many small holes can be told apart.
        /// </summary>
        [Category("形状筛选")]
        [Description("是否按孔洞数筛选")]
        [DisplayName("孔洞数启用")]
        [Browsable(true)]
        public bool HolenumEnable { get; set; }
        [Category("形状筛选")]
        [Description("孔洞数下限")]
        [DisplayName("孔洞数下限")]
        [Browsable(true)]
        public double HolenumDown { get; set; } = 0;
        [Category("形状筛选")]
        [Description("孔洞数上限")]
        [DisplayName("孔洞数上限")]
        [Browsable(true)]
        public double HolenumUp { get; set; } = 99999;
        [Category("形状筛选")]
        [Description("是否按孔洞面积筛选")]
        [DisplayName("孔洞面积启用")]
        [Browsable(true)]
        public bool HoleAreaEnable { get; set; }
        [Category("形状筛选")]
        [Description("孔洞面积下限")]
        [DisplayName("孔洞面积下限")]
        [Browsable(true)]
        public double HoleAreaDown { get; set; } = 0;
        [Category("形状筛选")]
        [Description("孔洞面积上限")]
        [DisplayName("孔洞面积上限")]
        [Browsable(true)]
        public double HoleAreaUp { get; set; } = 99999;
        /// <summary>
        /// Measured in degrees. The default -90..90 spans every orientation a rectangle can have,
        /// so the filter does nothing until narrowed. PositionInfo keeps its model angles in
        /// radians instead.
        /// </summary>
        [Category("形状筛选")]
        [Description("是否按角度筛选")]
        [DisplayName("角度启用")]
        [Browsable(true)]
        public bool Rect2_angleEnable { get; set; }
        [Category("形状筛选")]
        [Description("角度下限(度)")]
        [DisplayName("角度下限")]
        [Browsable(true)]
        public double Rect2_angleDown { get; set; } = -90;
        [Category("形状筛选")]
        [Description("角度上限(度)")]
        [DisplayName("角度上限")]
        [Browsable(true)]
        public double Rect2_angleUp { get; set; } = 90;
        [Category("形状筛选")]
        [Description("是否按距离偏差筛选")]
        [DisplayName("距离偏差启用")]
        [Browsable(true)]
        public bool Dis_devEnabled { get; set; }
        [Category("形状筛选")]
        [Description("距离偏差下限")]
        [DisplayName("距离偏差下限")]
        [Browsable(true)]
        public double Dis_devDown { get; set; } = 0;
        [Category("形状筛选")]
        [Description("距离偏差上限")]
        [DisplayName("距离偏差上限")]
        [Browsable(true)]
        public double Dis_devUp { get; set; } = 99999;
        /// <summary>
        /// Bounds the length of the blob's skeleton, which helps separate thin, long marks from
        /// compact spots of the same area.
        /// </summary>
        [Category("形状筛选")]
        [Description("是否按骨架长度筛选")]
        [DisplayName("骨架启用")]
        [Browsable(true)]
        public bool SkeletonEnabled { get; set; }
        [Category("形状筛选")]
        [Description("骨架长度下限")]
        [DisplayName("骨架下限")]
        [Browsable(true)]
        public double SkeletonDown { get; set; } = 0;
        [Category("形状筛选")]
        [Description("骨架长度上限")]
        [DisplayName("骨架上限")]
        [Browsable(true)]
        public double SkeletonUp { get; set; } = 99999;
        /// <summary>
        /// Each type and value pair sets one comparison, dark, bright or equal, against the whole
        /// gray of channel 1 to 4, with the value as the margin. A channel whose comparison is left
        /// at its default still carries the margin 0.
        /// </summary>
        [Category("通道逻辑")]
        [Description("与通道1整体灰度比较:暗、亮或相等")]
        [DisplayName("通道1逻辑")]
        [Browsable(true)]
        public LogicType logicType1 { get; set; }
        [Category("通道逻辑")]
        [Description("与通道1整体灰度的差值")]
        [DisplayName("通道1差值")]
        [Browsable(true)]
        public double logicvalue1 { get; set; } = 0;
        [Category("通道逻辑")]
        [Description("与通道2整体灰度比较:暗、亮或相等")]
        [DisplayName("通道2逻辑")]
        [Browsable(true)]
        public LogicType logicType2 { get; set; }
        [Category("通道逻辑")]
        [Description("与通道2整体灰度的差值")]
        [DisplayName("通道2差值")]
        [Browsable(true)]
        public double logicvalue2 { get; set; } = 0;
        [Category("通道逻辑")]
        [Description("与通道3整体灰度比较:暗、亮或相等")]
        [DisplayName("通道3逻辑")]
        [Browsable(true)]
        public LogicType logicType3 { get; set; }
        [Category("通道逻辑")]
        [Description("与通道3整体灰度的差值")]
        [DisplayName("通道3差值")]
        [Browsable(true)]
        public double logicvalue3 { get; set; } = 0;
        [Category("通道逻辑")]
        [Description("与通道4整体灰度比较:暗、亮或相等")]
        [DisplayName("通道4逻辑")]
        [Browsable(true)]
        public LogicType logicType4 { get; set; }
        [Category("通道逻辑")]
        [Description("与通道4整体灰度的差值")]
        [DisplayName("通道4差值")]
        [Browsable(true)]
        public double logicvalue4 { get; set; } = 0;
        /// <summary>
        /// Empty by default. A blob is kept when it satisfies any one entry, so a single entry must
        /// be met, and more entries only widen what is kept.
        /// </summary>
        [Category("通道逻辑")]
        [Description("与颜色空间整体灰度比较,满足一项即保留")]
        [DisplayName("空间逻辑")]
        [Browsable(true)]
        public List<SpaceLogic> SpaceLogics { get; set; } = new List<SpaceLogic>();
        /// <summary>
        /// The defect is shifted OffSetValue pixels outward, 10 by default, and the gray found
        /// there must lie within NeiberThreDown..NeiberThreUp. The default 0..255 lets every
        /// neighbour pass. ShowNeiber is described only as showing the result.
        /// </summary>
        [Category("邻域检测")]
        [Description("缺陷外侧邻域灰度检测")]
        [DisplayName("邻域启用")]
        [Browsable(true)]
        public bool NeiberEnabled { get; set; }
        [Category("邻域检测")]
        [Description("显示邻域检测结果")]
        [DisplayName("显示邻域")]
        [Browsable(true)]
        public bool ShowNeiber { get; set; }
        [Category("邻域检测")]
        [Description("缺陷向外平移的距离(像素)")]
        [DisplayName("邻域偏移")]
        [Browsable(true)]
        public double OffSetValue { get; set; } = 10;
        [Category("邻域检测")]
        [Description("邻域灰度下限")]
        [DisplayName("邻域灰度下限")]
        [Browsable(true)]
        public double NeiberThreDown { get; set; } = 0;
        [Category("邻域检测")]
        [Description("邻域灰度上限")]
        [DisplayName("邻域灰度上限")]
        [Browsable(true)]
        public double NeiberThreUp { get; set; } = 255;
        /// <summary>
        /// The background comes from the funtype filter over a matrixwidth by matrixheight window,
        /// 15 by 15 by default. Pixels differing from it by threfun count as candidates. Example:
        /// with background 140 and threfun 20, a pixel at 115 differs by 25 and is taken.
        /// </summary>
        [Category("动态检测")]
        [Description("动态阈值的背景函数")]
        [DisplayName("函数类型")]
        [Browsable(true)]
        public FunType funtype { get; set; } = FunType.Mean;
        [Category("动态检测")]
        [Description("背景滤波窗口宽")]
        [DisplayName("窗口宽")]
        [Browsable(true)]
        public int matrixwidth { get; set; } = 15;
        [Category("动态检测")]
        [Description("背景滤波窗口高")]
        [DisplayName("窗口高")]
        [Browsable(true)]
        public int matrixheight { get; set; } = 15;
        [Category("动态检测")]
        [Description("与背景的灰度差")]
        [DisplayName("动态阈值")]
        [Browsable(true)]
        public double threfun { get; set; } = 20;
        /// <summary>
        /// These limits mirror the static ones: num2 and num2area for count, areafun for single
        /// size, areafunScale and areafunScalearea for rate, and areafunAdd and areafunAddarea for
        /// sum. The dynamic side has no reverse flags and no upper bounds, and 0 turns each test
        /// off.
        /// </summary>
        [Category("动态检测")]
        [Description("缺陷个数大于此值为NG,0不检测")]
        [DisplayName("动态个数")]
        [Browsable(true)]
        public int num2 { get; set; } = 0;
        [Category("动态检测")]
        [Description("参与计数的缺陷最小面积")]
        [DisplayName("动态个数面积")]
        [Browsable(true)]
        public double num2area { get; set; } = 0;
        [Category("动态检测")]
        [Description("单个缺陷面积下限,0不检测")]
        [DisplayName("动态面积")]
        [Browsable(true)]
        public double areafun { get; set; } = 10;
        [Category("动态检测")]
        [Description("缺陷总面积占基准区域的百分比,0不检测")]
        [DisplayName("动态面积比例")]
        [Browsable(true)]
        public double areafunScale { get; set; } = 0;
        [Category("动态检测")]
        [Description("参与面积比例的缺陷最小面积")]
        [DisplayName("动态比例面积")]
        [Browsable(true)]
        public double areafunScalearea { get; set; } = 0;
        [Category("动态检测")]
        [Description("缺陷面积累加下限,0不检测")]
        [DisplayName("动态累加面积")]
        [Browsable(true)]
        public double areafunAdd { get; set; } = 0;
        [Category("动态检测")]
        [Description("参与累加的缺陷最小面积")]
        [DisplayName("动态累加面积面积")]
        [Browsable(true)]
        public double areafunAddarea { get; set; } = 0;
    }
}
