/*
 * Holds the chip-location settings. The pocket is segmented as a base region; the chip is
 * segmented by gray threshold with MLP classification, or by colour bands. The chip's size is
 * checked against full-length limits, and its row, column and angle offsets from the pocket are
 * judged. Pixel offsets go through keyValue and bValue before they are compared with rowOffset and
 * colOffset; the angle is compared in degrees without conversion.
 */
using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// Settings of the chip-location check (FindExtractDefect): the pocket is segmented as the base,
    /// the chip by gray threshold and MLP classes or by HSV bands, and the chip's offset and angle
    /// against the pocket are judged after the linear calibration keyValue, bValue.
    /// </summary>
    public class ExtractChipLocInfo
    {
        [Category("参数信息")]
        [Description("是否启用，")]
        [DisplayName("启用")]
        [Browsable(true)]
        public bool enabled { get; set; }
        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷类型ID")]
        [Browsable(true)]
        public int defectID { get; set; }
        [Category("参数信息")]
        [Description("检测通道1~3,指相机第n次拍到的照片")]
        [DisplayName("检测通道")]
        [Browsable(true)]
        public int imgchannel { get; set; } = 1;
        [Category("1基本信息")]
        [Description("如果是彩色图片，则区分颜色空间")]
        [DisplayName("图片空间")]
        [Browsable(true)]
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;
        [Category("参数信息")]
        [Description("定位通道1~3,指相机第n次拍到的照片")]
        [DisplayName("定位通道")]
        [Browsable(true)]
        public int modelChannel { get; set; } = 1;
        /// <summary>
        /// Selects which measured value is output for the solid-welding item. The default None
        /// selects no specific value.
        /// </summary>
        [Category("1基本信息")]
        [Description("固焊项目检测数值输出类别")]
        [DisplayName("检测数值输出类别")]
        [Browsable(true)]
        public SolidWeldingDefectType SolidType { get; set; } = SolidWeldingDefectType.None;
        [Category("参数信息")]
        [Description("区域的每个连通域分别检测")]
        [DisplayName("连通域检测")]
        [Browsable(true)]
        public bool connInspect { get; set; }
        /// <summary>
        /// The pocket base is taken from the baseSpace image within baseGrayDown..baseGrayUp, where
        /// the default 0..128 selects the darker half. It is then closed with radius
        /// baseCloseValue; a fractional radius such as 3.5 is accepted.
        /// </summary>
        [Category("颜色分割")]
        [Description("料槽基准区域的颜色空间")]
        [DisplayName("基准图片空间")]
        [Browsable(true)]
        public ImageSpace baseSpace { get; set; } = ImageSpace.原始;
        [Category("颜色分割")]
        [Description("料槽基准区域灰度下限")]
        [DisplayName("基准灰度下限")]
        [Browsable(true)]
        public double baseGrayDown { get; set; } = 0;
        [Category("颜色分割")]
        [Description("料槽基准区域灰度上限")]
        [DisplayName("基准灰度上限")]
        [Browsable(true)]
        public double baseGrayUp { get; set; } = 128;
        [Category("颜色分割")]
        [Description("料槽基准区域闭运算半径")]
        [DisplayName("基准闭运算")]
        [Browsable(true)]
        public double baseCloseValue { get; set; } = 3.5;
        /// <summary>
        /// 0 thresholds grayDown..grayUp and then keeps the MLP class given by classifyID.
        /// classifyID is 1-based, so 2 means the second class. 1 uses the HSV ranges instead. No
        /// other value is described.
        /// </summary>
        [Category("颜色分割")]
        [Description("芯片分割方式:0-灰度阈值加MLP分类,1-HSV阈值")]
        [DisplayName("分割方式")]
        [Browsable(true)]
        public int inspectType { get; set; } = 0;
        [Category("颜色分割")]
        [Description("MLP分类结果中芯片的类别序号,从1开始")]
        [DisplayName("分类序号")]
        [Browsable(true)]
        public int classifyID { get; set; } = 1;
        [Category("颜色分割")]
        [Description("芯片灰度下限")]
        [DisplayName("灰度下限")]
        [Browsable(true)]
        public double grayDown { get; set; } = 128;
        [Category("颜色分割")]
        [Description("芯片灰度上限")]
        [DisplayName("灰度上限")]
        [Browsable(true)]
        public double grayUp { get; set; } = 255;
        /// <summary>
        /// Each colour and HSV pair is a range on 0..255, and its default full range leaves that
        /// channel unrestricted.
        /// </summary>
        [Category("颜色分割")]
        [Description("红色下限")]
        [DisplayName("红下限")]
        [Browsable(true)]
        public double redDown { get; set; } = 0;
        [Category("颜色分割")]
        [Description("红色上限")]
        [DisplayName("红上限")]
        [Browsable(true)]
        public double redUp { get; set; } = 255;
        [Category("颜色分割")]
        [Description("绿色下限")]
        [DisplayName("绿下限")]
        [Browsable(true)]
        public double greenDown { get; set; } = 0;
        [Category("颜色分割")]
        [Description("绿色上限")]
        [DisplayName("绿上限")]
        [Browsable(true)]
        public double greenUp { get; set; } = 255;
        [Category("颜色分割")]
        [Description("蓝色下限")]
        [DisplayName("蓝下限")]
        [Browsable(true)]
        public double blueDown { get; set; } = 0;
        [Category("颜色分割")]
        [Description("蓝色上限")]
        [DisplayName("蓝上限")]
        [Browsable(true)]
        public double blueUp { get; set; } = 255;
        [Category("颜色分割")]
        [Description("明度下限")]
        [DisplayName("明度下限")]
        [Browsable(true)]
        public double valueDown { get; set; } = 0;
        [Category("颜色分割")]
        [Description("明度上限")]
        [DisplayName("明度上限")]
        [Browsable(true)]
        public double valueUp { get; set; } = 255;
        /// <summary>
        /// Saturation and hue may wrap: hueDown 240 with hueUp 15 selects 240..255 together with
        /// 0..15. Value has no wrap rule.
        /// </summary>
        [Category("颜色分割")]
        [Description("饱和度下限,大于上限时跨过255")]
        [DisplayName("饱和度下限")]
        [Browsable(true)]
        public double saturaDown { get; set; } = 0;
        [Category("颜色分割")]
        [Description("饱和度上限")]
        [DisplayName("饱和度上限")]
        [Browsable(true)]
        public double saturaUp { get; set; } = 255;
        [Category("颜色分割")]
        [Description("色调下限,大于上限时跨过255")]
        [DisplayName("色调下限")]
        [Browsable(true)]
        public double hueDown { get; set; } = 0;
        [Category("颜色分割")]
        [Description("色调上限")]
        [DisplayName("色调上限")]
        [Browsable(true)]
        public double hueUp { get; set; } = 255;
        /// <summary>
        /// Full lengths, unlike DefectInfo's half-lengths. A chip 120 by 60 pixels passes the
        /// defaults of 10..9999 on both sides.
        /// </summary>
        [Category("尺寸与偏移")]
        [Description("芯片长度下限(像素,全长)")]
        [DisplayName("长度下限")]
        [Browsable(true)]
        public double rect1Down { get; set; } = 10;
        [Category("尺寸与偏移")]
        [Description("芯片长度上限(像素,全长)")]
        [DisplayName("长度上限")]
        [Browsable(true)]
        public double rect1Up { get; set; } = 9999;
        [Category("尺寸与偏移")]
        [Description("芯片宽度下限(像素,全长)")]
        [DisplayName("宽度下限")]
        [Browsable(true)]
        public double rect2Down { get; set; } = 10;
        [Category("尺寸与偏移")]
        [Description("芯片宽度上限(像素,全长)")]
        [DisplayName("宽度上限")]
        [Browsable(true)]
        public double rect2Up { get; set; } = 9999;
        /// <summary>
        /// When true, the chip is fitted from its left and right end pads only, not from the whole
        /// segmented chip.
        /// </summary>
        [Category("尺寸与偏移")]
        [Description("只用左右两端的焊盘拟合芯片")]
        [DisplayName("两端分割")]
        [Browsable(true)]
        public bool sideSeg { get; set; }
        /// <summary>
        /// Read as a linear map: physical = keyValue × pixels + bValue. Example: with keyValue 0.5
        /// and bValue 1, a 16-pixel row offset gives 9, under rowOffset 10, while 20 pixels gives
        /// 11, which is NG. The defaults 1 and 0 leave the values in pixels.
        /// </summary>
        [Category("尺寸与偏移")]
        [Description("像素到物理值的比例")]
        [DisplayName("转换比例")]
        [Browsable(true)]
        public double keyValue { get; set; } = 1;
        [Category("尺寸与偏移")]
        [Description("像素到物理值的补偿")]
        [DisplayName("转换补偿")]
        [Browsable(true)]
        public double bValue { get; set; } = 0;
        [Category("尺寸与偏移")]
        [Description("行偏移物理值大于此值为NG")]
        [DisplayName("行偏移上限")]
        [Browsable(true)]
        public double rowOffset { get; set; } = 10;
        [Category("尺寸与偏移")]
        [Description("列偏移物理值大于此值为NG")]
        [DisplayName("列偏移上限")]
        [Browsable(true)]
        public double colOffset { get; set; } = 10;
        /// <summary>
        /// In degrees, and not passed through keyValue or bValue.
        /// </summary>
        [Category("尺寸与偏移")]
        [Description("角度偏移大于此值为NG(度)")]
        [DisplayName("角度偏移上限")]
        [Browsable(true)]
        public double angleOffset { get; set; } = 5;
    }
}
