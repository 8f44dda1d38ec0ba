/*
 * Defines the editable settings of a location-offset check and a type converter that lets a
 * property grid show and edit them as one line of text. LocOffsetInfo holds minimum row, column
 * and angle offsets, channel choices, two template match settings and two lists of stored template
 * poses. Its attributes group and label these for the grid, and Json.NET serializes every public
 * property. LocOffsetInfoConverter writes five labelled pairs and parses that same layout back
 * into a new instance, so ConvertTo and ConvertFrom must change together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;

namespace NormeDor.Chip
{
    /// <summary>
    /// Browsable(false) members stay out of the property grid but are still written by Json.NET,
    /// because JsonObject with its default opt-out mode includes every public property.
    /// </summary>
    [Newtonsoft.Json.JsonObject]
    [TypeConverter(typeof(LocOffsetInfoConverter))]
    public class LocOffsetInfo
    {
        /// <summary>
        /// 是否启用
        /// </summary>
        [Category("参数信息")]
        [Description("是否启用，")]
        [DisplayName("启用")]
        [Browsable(true)]
        public bool enabled { get; set; }
        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷类型ID")]
        [ReadOnly(false)]
        [Browsable(true)]
        public int defectID { get; set; }
        /// <summary>
        /// Shown read-only in the grid, so this name can only be set from code or from deserialized
        /// data.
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
        /// rowOffMin, colOffMin and angleOffMin travel through the converter text, where a comma
        /// ends a value, so their text form must not contain a comma.
        /// </summary>
        [Category("参数信息")]
        [Description("行偏移最小值")]
        [DisplayName("行偏移最小值")]
        [Browsable(true)]
        public double rowOffMin { get; set; }
        [Category("参数信息")]
        [Description("列偏移最小值")]
        [DisplayName("列偏移最小值")]
        [Browsable(true)]
        public double colOffMin { get; set; }
        [Category("参数信息")]
        [Description("角度偏移最小值")]
        [DisplayName("角度偏移最小值")]
        [Browsable(true)]
        public double angleOffMin { get; set; }
        /// <summary>
        /// This trio and the matching rowModel2, colModel2 and angleModel2 are hidden from the grid
        /// and left out of the converter text, so they change only through code or serialized data.
        /// </summary>
        [Category("参数信息")]
        [Description("标准值必须大于等于此值")]
        [DisplayName("最小值")]
        [Browsable(false)]
        public double rowModel1 { get; set; }
        [Category("参数信息")]
        [Description("标准值必须小于此值")]
        [DisplayName("最大值")]
        [Browsable(false)]
        public double colModel1 { get; set; }
        [Category("参数信息")]
        [Description("差值必须小于此值")]
        [DisplayName("差值")]
        [Browsable(false)]
        public double angleModel1 { get; set; }
        [Category("参数信息")]
        [Description("标准值必须大于等于此值")]
        [DisplayName("最小值")]
        [Browsable(false)]
        public double rowModel2 { get; set; }
        [Category("参数信息")]
        [Description("标准值必须小于此值")]
        [DisplayName("最大值")]
        [Browsable(false)]
        public double colModel2 { get; set; }
        [Category("参数信息")]
        [Description("差值必须小于此值")]
        [DisplayName("差值")]
        [Browsable(false)]
        public double angleModel2 { get; set; }
        /// <summary>
        /// Defaults to 1; the 1~3 range in the description is not checked by this class.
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
        /// Defaults to 1, the top of the 0~1 range named in its description.
        /// </summary>
        [Category("1基本信息")]
        [Description("区域转换的模板序号0~1")]
        [DisplayName("模板序号")]
        [Browsable(true)]
        public int modelChannel { get; set; } = 1;
        [Category("参数信息")]
        [Description("是否使用0角度计算偏移")]
        [DisplayName("使用0度")]
        [Browsable(true)]
        public bool useZeroAngle { get; set; } = false;
        /// <summary>
        /// Starts as an empty list rather than null; ModelInfos2 below is set up the same way.
        /// </summary>
        [Category("参数信息")]
        [Description("模板1初始位置信息")]
        [DisplayName("模板1初始位置信息")]
        [Browsable(false)]
        public List<ModelInfo> ModelInfos1 { get; set; } = new List<ModelInfo>();
        [Category("参数信息")]
        [Description("模板2初始位置信息")]
        [DisplayName("模板2初始位置信息")]
        [Browsable(false)]
        public List<ModelInfo> ModelInfos2 { get; set; } = new List<ModelInfo>();
        /// <summary>
        /// 定位模板1信息
        /// </summary>
        [Category("定位信息")]
        [Description("小模板匹配信息")]
        [DisplayName("匹配信息1")]
        [Browsable(true)]
        public MatchInfo matchInfo1 { get; set; } = new MatchInfo();
        /// <summary>
        /// 定位模板2信息
        /// </summary>
        [Category("定位信息")]
        [Description("大模板匹配信息")]
        [DisplayName("匹配信息2")]
        [Browsable(true)]
        public MatchInfo matchInfo2 { get; set; } = new MatchInfo();
        /// <summary>
        /// modelCount1 and modelCount2 default to 1 and are hidden from the grid; this class does
        /// not tie them to the length of ModelInfos1 or ModelInfos2.
        /// </summary>
        [Browsable(false)]
        public int modelCount1 { get; set; }=1;
        [Browsable(false)]
        public int modelCount2 { get; set; }=1;

    }

    /// <summary>
    /// ExpandableObjectConverter lets the grid expand the object into its own properties, while the
    /// string forms below give the collapsed one-line text and accept edits typed into it.
    /// </summary>
    public class LocOffsetInfoConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// 【转换类型】重写 序列化-类型转换，重写Convert类型转换
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
        {
            // Reports support for converting to LocOffsetInfo itself, though ConvertTo has no
            // branch for that type and passes it to the base.
            if (destinationType == typeof(LocOffsetInfo))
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

            if (destinationType == typeof(string) && value is LocOffsetInfo)
            {
                LocOffsetInfo info = (LocOffsetInfo)value;

                // Example: enabled true, channel 2 and minimums 1.5, 3 and 0.1 give
                // 启用:True,检测通道:2,行最小值:1.5,列最小值:3,角度最小值:0.1. Numbers are formatted with the current
                // culture, as ConvertFrom parses them, and the culture argument is not used.
                return $"启用:{info.enabled},检测通道:{info.imgchannel},行最小值:{info.rowOffMin},列最小值:{info.colOffMin},角度最小值:{info.angleOffMin}";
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
            // Accepting string is what makes the one-line text editable; the typed text then goes
            // to ConvertFrom.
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
                // Each value is read as the text between a colon and the next comma (the last one
                // to the end), searching forward from the previous comma. Input with no colon or
                // no comma skips parsing and goes to the base converter.
                int indexmaohao = data.IndexOf(':');
                int indexdouhao = data.IndexOf(",");
                if (indexmaohao != -1 && indexdouhao != -1)
                {
                    // Traced on the example text: the first colon is at index 2 and the first
                    // comma at 7, so enabledText is the 4 characters from index 3, True.
                    string enabledText = data.Substring(indexmaohao + 1, indexdouhao - indexmaohao - 1);

                    indexmaohao = data.IndexOf(':', indexdouhao + 1);
                    indexdouhao = data.IndexOf(',', indexdouhao + 1);
                    string channelText = data.Substring(indexmaohao + 1, indexdouhao - indexmaohao - 1);

                    indexmaohao = data.IndexOf(':', indexdouhao + 1);
                    indexdouhao = data.IndexOf(',', indexdouhao + 1);
                    string rowOffMinText = data.Substring(indexmaohao + 1, indexdouhao - indexmaohao - 1);

                    indexmaohao = data.IndexOf(':', indexdouhao + 1);
                    indexdouhao = data.IndexOf(',', indexdouhao + 1);
                    string colOffMinText = data.Substring(indexmaohao + 1, indexdouhao - indexmaohao - 1);

                    indexmaohao = data.IndexOf(':', indexdouhao + 1);
                    string angleOffMinText = data.Substring(indexmaohao + 1);
                    // Only the five parsed values are set. defectID, SolidType, the match
                    // settings, the pose lists and the rest keep their initializer defaults, such
                    // as modelChannel 1 and empty ModelInfos lists.
                    LocOffsetInfo info = new LocOffsetInfo();
                    // All Substring calls run before any Parse, and the object is returned only
                    // after all five parses. Text with a missing pair fails in Substring or in a
                    // Parse and throws, so no partly filled object is returned.
                    info.enabled = bool.Parse(enabledText);
                    info.imgchannel = int.Parse(channelText);
                    info.rowOffMin = double.Parse(rowOffMinText);
                    info.colOffMin = double.Parse(colOffMinText);
                    info.angleOffMin = double.Parse(angleOffMinText);
                    return info;
                }
                #endregion

            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
