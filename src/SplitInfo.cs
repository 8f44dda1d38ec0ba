/*
 * Holds the settings of one split check. Segments that differ from their local mean by threshold,
 * in the contrast direction, are kept when they are large enough. They are then graded by their
 * count and by how much of the region's length they cover. Enabled starts false, and every limit
 * has a default, so a new instance is complete but inactive.
 */
using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// Settings of the split check (FindSplitDefect): local-contrast segments along the region,
    /// counted and measured against the region's length.
    /// </summary>
    public class SplitInfo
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
        [Category("参数信息")]
        [Description("检测暗缺陷或亮缺陷")]
        [DisplayName("缺陷对比")]
        [Browsable(true)]
        public DefectContrast contrast { get; set; } = DefectContrast.暗瑕疵;
        [Category("参数信息")]
        [Description("与局部均值的灰度差")]
        [DisplayName("阈值")]
        [Browsable(true)]
        public double threshold { get; set; } = 20;
        [Category("参数信息")]
        [Description("缺陷膨胀半径,0不处理")]
        [DisplayName("膨胀")]
        [Browsable(true)]
        public double dilaWidth { get; set; } = 0;
        /// <summary>
        /// area, width and height are minimums a segment must meet to count; with the defaults 10,
        /// 1 and 1, area is the limit that filters most.
        /// </summary>
        [Category("参数信息")]
        [Description("断开段最小面积")]
        [DisplayName("面积")]
        [Browsable(true)]
        public double area { get; set; } = 10;
        [Category("参数信息")]
        [Description("断开段最小宽度")]
        [DisplayName("宽度")]
        [Browsable(true)]
        public double width { get; set; } = 1;
        [Category("参数信息")]
        [Description("断开段最小高度")]
        [DisplayName("高度")]
        [Browsable(true)]
        public double height { get; set; } = 1;
        /// <summary>
        /// Worked through the descriptions with the defaults: segments covering 85 of a region's
        /// 100 pixels give 85 percent, which is below 90 and NG. Two segments exceed splitCount 1
        /// and are NG as well. One segment covering 95 passes both limits.
        /// </summary>
        [Category("参数信息")]
        [Description("断开段长度占区域长度的百分比,小于此值为NG")]
        [DisplayName("百分比")]
        [Browsable(true)]
        public double percent { get; set; } = 90;
        [Category("参数信息")]
        [Description("断开段数大于此值为NG")]
        [DisplayName("断开数")]
        [Browsable(true)]
        public int splitCount { get; set; } = 1;
    }
}
