namespace NormeDor.Chip
{
    /// <summary>
    /// 一个检出的缺陷: a candidate (PreFlawInfo: method, channel, share of the base region and the
    /// features CalFeatures reads) that the check reports, with where it was found, its count and
    /// gray value.
    /// </summary>
    public class FlawInfo : PreFlawInfo
    {
        /// <summary>
        /// 区域ID, 1-based
        /// </summary>
        public int regionID;
        /// <summary>
        /// 缺陷类型ID
        /// </summary>
        public int defectID;
        /// <summary>
        /// 检测项编号 (the fixed code of the check)
        /// </summary>
        public int defectIndex;
        /// <summary>
        /// 缺陷个数
        /// </summary>
        public int num;
        /// <summary>
        /// 灰度值
        /// </summary>
        public double grayvalue;
    }
}
