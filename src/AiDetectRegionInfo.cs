/*
 * Plain data holder for one detection region: an enable flag, four points, an angle, a model ID
 * and channel IDs.
 */
using System.Collections.Generic;

namespace NormeDor.Chip
{
    public class AiDetectRegionInfo
    {
        /// <summary>
        /// ChannelIds stays null until a caller assigns a list.
        /// </summary>
        public AiDetectRegionInfo() { }
        //region 是否生效
        public bool enabled { get; set; }

        public HPoint point1 { get; set; }
        public HPoint point2 { get; set; }
        public HPoint point3 { get; set; }
        public HPoint point4 { get; set; }

        public double angle { get; set; }

        /// <summary>
        /// 模型ID
        /// </summary>
        public int modelID { get; set; }

        /// <summary>
        /// 对应图片ID
        /// </summary>
        public List<int> ChannelIds { get; set; }

    }

}
