namespace NormeDor.Chip
{
    /// <summary>
    /// 定义一个检出的缺陷
    /// </summary>
    public class FlawInfo : PreFlawInfo
    {
        /// <summary>
        /// 区域ID(从1开始)
        /// </summary>
        public int regionID;
        /// <summary>
        /// 缺陷类型ID
        /// </summary>
        public int defectID;
        /// <summary>
        /// 检测项编号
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
