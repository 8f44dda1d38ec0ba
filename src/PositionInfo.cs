/*
 * Holds one inspection position's settings. A die is matched on model_channel, and on the other
 * channels too when mul_model_channel is set. The poses in the Model and RegionModel lists are
 * kept per channel, and MulRegions holds the regions to inspect in each channel. All per-channel
 * lists are 0-based, while the channel numbers stored in settings are 1-based.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// The settings of one inspection position (工位): its light channels, how a die is matched in
    /// each, the model poses the regions were drawn at, and the regions of each channel. Lists are
    /// indexed by channel (0-based) and must hold ChannelCount entries.
    /// </summary>
    public class PositionInfo
    {
        [Category("1基本信息")]
        [Description("工位号,与InspectPos对应")]
        [DisplayName("工位号")]
        [Browsable(true)]
        public int id { get; set; } = 1;
        /// <summary>
        /// Sets how many entries each per-channel list needs. A new instance has ChannelCount 1 but
        /// empty lists, so entries must be added before index 0 is read.
        /// </summary>
        [Category("1基本信息")]
        [Description("光源通道数,每个通道一张图")]
        [DisplayName("通道数")]
        [Browsable(true)]
        public int ChannelCount { get; set; } = 1;
        /// <summary>
        /// 1-based, so channel 2 reads index 1 of the per-channel lists. A failed match on this
        /// channel skips the die.
        /// </summary>
        [Category("定位信息")]
        [Description("晶粒定位以此通道为准,1~n;此通道匹配失败则晶粒跳过")]
        [DisplayName("定位通道")]
        [Browsable(true)]
        public int model_channel { get; set; } = 1;
        /// <summary>
        /// When false, the match found on the first channel is reused for every channel.
        /// </summary>
        [Category("定位信息")]
        [Description("每个通道分别匹配;否则全部通道用第一个通道的匹配")]
        [DisplayName("多通道定位")]
        [Browsable(true)]
        public bool mul_model_channel { get; set; }
        /// <summary>
        /// When true, the per-channel, per-template MulRegionModel lists hold the region poses
        /// instead of the single-pose RegionModel lists.
        /// </summary>
        [Category("定位信息")]
        [Description("每个通道用多个形状模板匹配")]
        [DisplayName("多模板")]
        [Browsable(true)]
        public bool MulShapeModel { get; set; }
        [Category("定位信息")]
        [Description("每个通道的匹配参数")]
        [DisplayName("匹配参数")]
        [Browsable(true)]
        public List<MatchInfo> FineMatchs { get; set; } = new List<MatchInfo>();
        [Category("定位信息")]
        [Description("每个通道是否匹配和检测")]
        [DisplayName("通道启用")]
        [Browsable(true)]
        public List<bool> LightModelEnables { get; set; } = new List<bool>();
        /// <summary>
        /// Together with ModelZoomSize, this sets the search range. Example: width 100 gives a
        /// half-size of 50, and 1.5 × 50 = 75 pixels each side of the die centre.
        /// </summary>
        [Category("定位信息")]
        [Description("晶粒宽度(像素)")]
        [DisplayName("晶粒宽")]
        [Browsable(true)]
        public int WaferWidth { get; set; } = 100;
        [Category("定位信息")]
        [Description("晶粒高度(像素)")]
        [DisplayName("晶粒高")]
        [Browsable(true)]
        public int WaferHeight { get; set; } = 100;
        /// <summary>
        /// Moves the die centre away from the input position. Example: RectOffRow 12 places the
        /// centre 12 rows below it.
        /// </summary>
        [Category("定位信息")]
        [Description("晶粒中心相对输入位置的行偏移")]
        [DisplayName("行偏移")]
        [Browsable(true)]
        public int RectOffRow { get; set; } = 0;
        [Category("定位信息")]
        [Description("晶粒中心相对输入位置的列偏移")]
        [DisplayName("列偏移")]
        [Browsable(true)]
        public int RectOffCol { get; set; } = 0;
        [Category("定位信息")]
        [Description("匹配搜索范围相对晶粒半尺寸的倍数")]
        [DisplayName("搜索倍数")]
        [Browsable(true)]
        public double ModelZoomSize { get; set; } = 1.5;
        /// <summary>
        /// Model lists hold each channel's template pose, while RegionModel lists hold the pose at
        /// which that channel's regions were drawn. Angles in both are in radians, unlike the
        /// degrees used by DefectInfo's angle filter.
        /// </summary>
        [Category("定位信息")]
        [Description("每个通道模板的行")]
        [DisplayName("模板行")]
        [Browsable(true)]
        public List<double> ModelRows { get; set; } = new List<double>();
        [Category("定位信息")]
        [Description("每个通道模板的列")]
        [DisplayName("模板列")]
        [Browsable(true)]
        public List<double> ModelCols { get; set; } = new List<double>();
        [Category("定位信息")]
        [Description("每个通道模板的角度(弧度)")]
        [DisplayName("模板角度")]
        [Browsable(true)]
        public List<double> ModelAngles { get; set; } = new List<double>();
        [Category("区域信息")]
        [Description("每个通道画区域时模板的行")]
        [DisplayName("区域模板行")]
        [Browsable(true)]
        public List<double> RegionModelRows { get; set; } = new List<double>();
        [Category("区域信息")]
        [Description("每个通道画区域时模板的列")]
        [DisplayName("区域模板列")]
        [Browsable(true)]
        public List<double> RegionModelCols { get; set; } = new List<double>();
        [Category("区域信息")]
        [Description("每个通道画区域时模板的角度(弧度)")]
        [DisplayName("区域模板角度")]
        [Browsable(true)]
        public List<double> RegionModelAngles { get; set; } = new List<double>();
        [Category("区域信息")]
        [Description("多模板时每个通道每个模板的行")]
        [DisplayName("多模板区域行")]
        [Browsable(true)]
        public List<List<double>> MulRegionModelRows { get; set; } = new List<List<double>>();
        [Category("区域信息")]
        [Description("多模板时每个通道每个模板的列")]
        [DisplayName("多模板区域列")]
        [Browsable(true)]
        public List<List<double>> MulRegionModelCols { get; set; } = new List<List<double>>();
        [Category("区域信息")]
        [Description("多模板时每个通道每个模板的角度(弧度)")]
        [DisplayName("多模板区域角度")]
        [Browsable(true)]
        public List<List<double>> MulRegionModelAngles { get; set; } = new List<List<double>>();
        /// <summary>
        /// MulRegions[c] lists the regions of channel c, counted from 0.
        /// </summary>
        [Category("区域信息")]
        [Description("每个通道的检测区域")]
        [DisplayName("检测区域")]
        [Browsable(true)]
        public List<List<RegionInfo>> MulRegions { get; set; } = new List<List<RegionInfo>>();
        /// <summary>
        /// When true, a reduced copy of the regions is generated for saving.
        /// </summary>
        [Category("区域信息")]
        [Description("是否生成保存用的缩小区域")]
        [DisplayName("保存缩小区域")]
        [Browsable(true)]
        public bool IsReduceSave { get; set; }
    }
}
