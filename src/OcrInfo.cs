/*
 * Defines the settings of a character-recognition check and a type converter that shows and edits
 * them as one line of text in a property grid. OcrInfo holds the expected string and whether to
 * compare against it, channel and color-space choices, gray limits, morphological connection sizes
 * and length and width limits for character rectangles. Json.NET serializes all its public
 * properties. OcrInfoConverter writes six labelled pairs and parses that layout back into a new
 * OcrInfo, so ConvertTo and ConvertFrom must change together.
 */
using System;
using System.ComponentModel;
using System.Drawing.Imaging;

namespace NormeDor.Chip
{
    /// <summary>
    /// No member is marked Browsable(false), so every property appears in the grid, including those
    /// with no Browsable attribute.
    /// </summary>
    [Newtonsoft.Json.JsonObject]
    [TypeConverter(typeof(OcrInfoConverter))]
    public class OcrInfo
    {
        /// <summary>
        /// 是否启用
        /// </summary>
        [Category("参数信息")]
        [Description("是否启用，")]
        [DisplayName("启用")]
        [Browsable(true)]
        public bool enabled { get; set; }
        [Category("基本信息")]
        [Description("1基本信息:代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷类型ID")]
        [ReadOnly(false)]
        [Browsable(true)]
        public int defectID { get; set; }
        /// <summary>
        /// Read-only in the grid, so this name is set only from code or serialized data.
        /// </summary>
        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷名称")]
        [Browsable(true)]
        [ReadOnly(true)]
        public string defectClass { get; set; }
        [Category("1基本信息")]
        [Description("固焊项目检测数值输出类别")]
        [DisplayName("检测数值输出类别")]
        [Browsable(true)]
        public SolidWeldingDefectType SolidType { get; set; } = SolidWeldingDefectType.None;
        /// <summary>
        /// 字符预设值
        /// </summary>
        [Category("基本信息")]
        [Description("预设识别出此字符为合格，否则不合格")]
        [DisplayName("预设字符")]
        [Browsable(true)]
        public string strOCR { get; set; }
        /// <summary>
        /// 图片通道
        /// </summary>
        [Category("参数信息")]
        [Description("检测通道1~3,指相机第n次拍到的照片")]
        [DisplayName("检测通道")]
        public int imgchannel { get; set; } = 1;
        [Category("1基本信息")]
        [Description("如果是彩色图片，则区分颜色空间")]
        [DisplayName("图片空间")]
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;
        /// <summary>
        /// Defaults to 1 like imgchannel. The two are separate settings, and neither is
        /// range-checked here.
        /// </summary>
        [Category("参数信息")]
        [Description("定位通道1~3,指相机第n次拍到的照片")]
        [DisplayName("定位通道")]
        public int modelChannel { get; set; } = 1;
        /// <summary>
        /// 字符排列方向
        /// </summary>
        [Category("基本信息")]
        [Description("字符排列方向，水平则为true")]
        [DisplayName("字符方向是否水平")]
        [Browsable(true)]
        public bool ocrDirection { get; set; } = true;
        /// <summary>
        /// closeWidth and closeHeight default to 3. The gray band below defaults to 128 to 255, the
        /// rectangle length band to 30 to 40 and the width band to 5 to 40.
        /// </summary>
        [Category("基本信息")]
        [Description("形态学宽度连接值")]
        [DisplayName("形态学宽度连接值")]
        [Browsable(true)]
        public int closeWidth { get; set; } = 3;
        /// <summary>
        /// 形态学高度连接
        /// </summary>
        [Category("基本信息")]
        [Description("形态学高度连接值")]
        [DisplayName("形态学高度连接值")]
        [Browsable(true)]
        public int closeHeight { get; set; } = 3;
        /// <summary>
        /// 阈值选择出字符部分的阈值下限
        /// </summary>
        [Category("基本信息")]
        [Description("字符部分灰度下限")]
        [DisplayName("灰度下限")]
        [Browsable(true)]
        public double threDown { get; set; } = 128;
        /// <summary>
        /// 阈值选择出字符部分的阈值上限
        /// </summary>
        [Category("基本信息")]
        [Description("字符部分灰度上限")]
        [DisplayName("灰度上限")]
        [Browsable(true)]
        public double threUp { get; set; } = 255;
        /// <summary>
        /// 筛选字符部分的下限
        /// </summary>
        [Category("基本信息")]
        [Description("字符部分长度下限")]
        [DisplayName("矩形长下限")]
        [Browsable(true)]
        public double rect2Length1Down { get; set; } = 30;
        /// <summary>
        /// 筛选字符部分的上限
        /// </summary>
        [Category("基本信息")]
        [Description("字符部分长度上限")]
        [DisplayName("矩形长上限")]
        [Browsable(true)]
        public double rect2Length1Up { get; set; } = 40;
        /// <summary>
        /// 筛选字符部分的下限
        /// </summary>
        [Category("基本信息")]
        [Description("字符部分宽度下限")]
        [DisplayName("矩形宽下限")]
        [Browsable(true)]
        public double rect2Length2Down { get; set; } = 5;
        /// <summary>
        /// 筛选字符部分的上限
        /// </summary>
        [Category("基本信息")]
        [Description("字符部分宽度上限")]
        [DisplayName("矩形宽上限")]
        [Browsable(true)]
        public double rect2Length2Up { get; set; } = 40;
        /// <summary>
        /// Defaults to true. The grid and the converter still show and carry strOCR when it is
        /// false, since neither reads this flag.
        /// </summary>
        [Category("基本信息")]
        [Description("是否对比预设ocr字符")]
        [DisplayName("是否对比预设字符")]
        [Browsable(true)]
        public bool checkStr { get; set; } = true;
    }

    /// <summary>
    /// The base class lets the grid expand OcrInfo into its properties, and the string conversions
    /// below supply and accept the collapsed one-line text.
    /// </summary>
    public class OcrInfoConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// 【转换类型】重写 序列化-类型转换，重写Convert类型转换
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
        {
            // Reports support for converting to OcrInfo itself, though ConvertTo has no branch for
            // it and hands that case to the base.
            if (destinationType == typeof(OcrInfo))
            {
                return true;
            }
            //其它类型 如按照class进行呢序列化输出
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// 【转换类型】重写 序列化-类型转换，输出为文本
        /// </summary>
        /// <param name="context"></param>
        /// <param name="value"></param>
        /// <param name="culture"></param>
        /// <param name="destinationType"></param>
        /// <returns></returns>
        public override object? ConvertTo(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, object? value, Type? destinationType)
        {

            if (destinationType == typeof(string) && value is OcrInfo)
            {
                OcrInfo info = (OcrInfo)value;
                // Example: False, 1, 4, 128, 255 and A,B give
                // 启用:False,检测通道:1,缺陷类型:4,灰度下限:128,灰度上限:255,预设字符:A,B. A null strOCR prints as
                // nothing after the last colon, so ConvertFrom reads it back as an empty string,
                // not null.
                return $"启用:{info.enabled},检测通道:{info.imgchannel},缺陷类型:{info.defectID},灰度下限:{info.threDown},灰度上限:{info.threUp},预设字符:{info.strOCR}";
            }
            else
            {
                //其它类型 如按照class进行呢序列化输出
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        /// <summary>
        /// 重写类型转换(obj-inner)
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
        {
            // Accepting string lets text typed into the grid reach ConvertFrom.
            if (sourceType == typeof(string)) return true;
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// 重写类型转换(obj-inner)
        /// </summary>
        public override object? ConvertFrom(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, object value)
        {
            if (value is string)
            {


                string data = ((string)value);
                #region 字符解析
                int indexmaohao = data.IndexOf(':');
                int indexdouhao = data.IndexOf(",");
                if (indexmaohao != -1 && indexdouhao != -1)
                {
                    // Each value runs from its colon to the next comma; 预设字符, the last, runs to
                    // the end of the text, so it may hold commas and colons.
                    string[] items = new string[6];
                    for (int k = 0; k < 6; k++)
                    {
                        // Traced on the example: for k=0 the colon is at 2 and the comma search,
                        // starting at that colon, finds index 8, so items[0] is False. For k=5 the
                        // value is everything after the colon that follows 预设字符, here A,B.
                        indexdouhao = k < 5 ? data.IndexOf(',', indexmaohao) : data.Length;
                        items[k] = data.Substring(indexmaohao + 1, indexdouhao - indexmaohao - 1);
                        // After the last item this search starts at the text end and returns -1,
                        // which is never used.
                        indexmaohao = data.IndexOf(':', indexdouhao);
                    }
                    // Parsing runs only after all six items are cut out. Text with fewer than six
                    // pairs throws in IndexOf or Substring, and bad values throw in Parse, so no
                    // partial object comes back. closeWidth, the rectangle limits, checkStr and
                    // every other unlisted property keep their defaults.
                    return new OcrInfo { enabled = bool.Parse(items[0]), imgchannel = int.Parse(items[1]), defectID = int.Parse(items[2]),
                        threDown = double.Parse(items[3]), threUp = double.Parse(items[4]), strOCR = items[5] };
                }
                #endregion

            }
            // Text without both separators, or a non-string, goes to the base converter.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
