using System.Collections.Generic;

namespace NormeDor.Chip
{
    /// <summary>
    /// One region handed to AI detection: the corners of its smallest rotated rectangle (Point1 to
    /// Point4), those of its holes (Point5 to Point8), and the AI settings of the region.
    /// </summary>
    public class RegionDetectResult
    {
        public bool Enabled { get; set; }
        public HPoint Point1 { get; set; }
        public HPoint Point2 { get; set; }
        public HPoint Point3 { get; set; }
        public HPoint Point4 { get; set; }
        public HPoint Point5 { get; set; }
        public HPoint Point6 { get; set; }
        public HPoint Point7 { get; set; }
        public HPoint Point8 { get; set; }
        /// <summary>
        /// Angle of the region's rectangle, in radians; Angle1 that of its holes.
        /// </summary>
        public double Angle { get; set; }
        public double Angle1 { get; set; }
        public int ModelID { get; set; }
        /// <summary>
        /// 1-based light channels the region is detected in.
        /// </summary>
        public List<int> ChannelIDs { get; set; }
        /// <summary>
        /// ID of the inspection region.
        /// </summary>
        public int ID { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public List<AiDefectInfo> AiDefects { get; set; }
    }
}
