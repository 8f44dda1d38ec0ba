namespace NormeDor.Chip
{
    /// <summary>
    /// One graded defect of a die: the check that found it, its class's NG level and report
    /// number, and the light channel. A die keeps one entry per NG level in AllDefectLevel, and
    /// SortDefectLevel picks the gravest as DLInfo.
    /// </summary>
    public class DefectLevelInfo
    {
        /// <summary>
        /// Order in which the entry was added for the die, counted from 1.
        /// </summary>
        public int Index { get; set; }
        public int DefectID { get; set; }
        /// <summary>
        /// The NG level of the defect class; lower is graver.
        /// </summary>
        public int LevelID { get; set; }
        /// <summary>
        /// 1-based light channel the defect was found in.
        /// </summary>
        public int ChannelID { get; set; }
        public int ReportID { get; set; }
        /// <summary>
        /// 1 for a dark defect, 2 for a light one (or the fixed value the check gives).
        /// </summary>
        public int WFLevel { get; set; }

        public DefectLevelInfo(int index, int defectID, int levelID, int channel, int reportID, int wflevel)
        {
            Index = index;
            DefectID = defectID;
            LevelID = levelID;
            ChannelID = channel;
            ReportID = reportID;
            WFLevel = wflevel;
        }
    }
}
