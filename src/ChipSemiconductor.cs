/*
 * Describes the settings for AI defect checking of one region. AiDetectInfo holds whether the
 * check is on, the region name and type, the model, the light channels and the mode. It also
 * carries a list of AiDefectInfo entries, each naming a defect category with its confidence score
 * and minimum width, height and area filters. AiDetectInfoConverter lets a property grid unfold an
 * AiDetectInfo and shows a short summary when the row is collapsed. Text typed into that row is
 * not parsed here but passed to the base converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// One defect category in a region's NG list. It has no converter or JSON attribute of its own,
    /// and used is stored as an int that starts at 0.
    /// </summary>
    public class AiDefectInfo
    {
        [Category("1基本信息")]
        [Description("此检测项对应的缺陷类型.按\"缺陷类别\"获取,与\"软件NG模板\"对应"),
        DisplayName("缺陷名称"), Browsable(true), ReadOnly(true)]
        public string name { get; set; } = "YiJiao";

        [Category("1基本信息")]
        [Description("此检测项对应的缺陷类型,与\"软件NG模板\"对应"),
        DisplayName("缺陷类别"), Browsable(true)]
        public int id { get; set; } = 0;

        [Category("1基本信息")]
        [Description("是否使用"),
        DisplayName("是否使用"), Browsable(true)]
        public int used { get; set; } = 0;

        [Category("1基本信息")]
        [Description("AI判定分数"),
        DisplayName("置信度"), Browsable(true)]
        public double confidence { get; set; }= 0.3;

        [Category("1基本信息")]
        [Description("AI筛选最小宽度"),
        DisplayName("最小宽度"), Browsable(true)]
        public double min_width { get; set; } = 10.0;

        [Category("1基本信息")]
        [Description("AI筛选最小高度"),
        DisplayName("最小高度"), Browsable(true)]
        public double min_height { get; set; } = 20.0;

        [Category("1基本信息")]
        [Description("AI筛选最小面积"),
        DisplayName("最小面积"), Browsable(true)]
        public double min_area { get; set; } = 300.0;

    }
    [Newtonsoft.Json.JsonObject]
    [TypeConverter(typeof(AiDetectInfoConverter))]
    public class AiDetectInfo
    {

        [Category("参数信息"), Description("是否启用ai检测"),
        DisplayName("启用"), Browsable(true)]
        public bool enabled { get; set; } = false;

        [Category("参数信息"), Description("区域名称"),
        DisplayName("区域名称")]
        public string Name { get; set; } = "A";

        [Category("参数信息"), Description("区域类型，0-正常，1-其他"),
        DisplayName("类型")]
        public int Type { get; set; } = 0;

        [Category("参数信息"), Description("AI检测所选模型"),
        DisplayName("模型id")]
        public int modelID { get; set; } = 0;

        /// <summary>
        /// Starts as an empty list, in which case the converter summary ends right after its label.
        /// </summary>
        [Category("参数信息"), Description("光源通道，可多选"),
        DisplayName("光源通道"), Browsable(true)]
        public List<int> LightID { get; set; }=new List<int> { };

        [Category("参数信息"), Description("AI检测模式"),
        DisplayName("模式"), Browsable(true)]
        public AIMode Mode { get; set; } = AIMode.图像分类;

        /// <summary>
        /// Starts empty rather than null, so code can add entries to a new object straight away.
        /// </summary>
        [Category("参数信息"), Description("AI检测区域内要检测的缺陷列表"),
        DisplayName("NG列表"), Browsable(true)]
        public List<AiDefectInfo> aiDefects { get; set; } = new List<AiDefectInfo> { };

    }

    //此类为AiDetectInfo类型转换类
    public class AiDetectInfoConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {

            if (destinationType == typeof(AiDetectInfo))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // The summary covers only enabled, modelID and the light channels. For example,
            // enabled true, modelID 2 and LightID [1, 3] give 启用:True,模型id:2,光源通道:1,3. Name, Type,
            // Mode and aiDefects are not shown.
            if (destinationType == typeof(string) && value is AiDetectInfo)
            {
                AiDetectInfo info = (AiDetectInfo)value;
                string str = "";
                str =str+ "启用:" + info.enabled.ToString()+",";
                str =str+ "模型id:" + info.modelID.ToString() + ",";
                str =str+ "光源通道:";
                for (int i = 0; i < info.LightID.Count(); i++)
				{
                    str = str + info.LightID[i].ToString();
                    // Stops before the last separator, so ids are joined by commas with none at
                    // the end. An empty list skips the loop entirely.
                    if (i == info.LightID.Count()-1)
                    {
                        break;
                    }
                    str =str+ ",";

                }
                return str;

            }
            return base.ConvertTo(context, culture, value, destinationType);

        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            else
                return base.CanConvertFrom(context, sourceType);
        }
        /// <summary>
        /// Strings pass CanConvertFrom but are handed here straight to the base converter without
        /// any parsing.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            return base.ConvertFrom(context, culture, value);
        }
    }
}
