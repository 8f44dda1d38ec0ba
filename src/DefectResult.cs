namespace NormeDor.Chip
{
    /// <summary>
    /// The box of one reported defect, both in crop coordinates (Row1…Column2, relative to the die
    /// crop) and in image coordinates (ImageRow1…ImageColumn2).
    /// </summary>
    public class DefectResult
    {
        public int Row1 { get; set; }
        public int Column1 { get; set; }
        public int Row2 { get; set; }
        public int Column2 { get; set; }
        public int ImageRow1 { get; set; }
        public int ImageColumn1 { get; set; }
        public int ImageRow2 { get; set; }
        public int ImageColumn2 { get; set; }
        /// <summary>
        /// 0-based light channel, unlike the 1-based channels of FlawInfo and DefectLevelInfo.
        /// </summary>
        public int ImgChannel { get; set; }
    }
}
