using System;
using HalconDotNet;

namespace NormeDor.Chip
{
    /// <summary>
    /// 定义一个初检候选缺陷
    /// </summary>
    public class PreFlawInfo : IDisposable
    {
        /// <summary>
        /// 检测方法描述
        /// </summary>
        public string desc = "";
        /// <summary>
        /// 图像通道(从1开始)
        /// </summary>
        public int imgChannel;
        /// <summary>
        /// 面积占基准区域的百分比
        /// </summary>
        public int area_rate;
        /// <summary>
        /// 区域
        /// </summary>
        public HRegion region;
        /// <summary>
        /// 面积
        /// </summary>
        public double area;

        /// <summary>
        /// Reads the area of the union of hRegion and keeps that union. A null region leaves the
        /// area at 0.
        /// </summary>
        public void CalFeatures(HRegion hRegion)
        {
            if (hRegion == null) return;
            region?.Dispose();
            region = hRegion.Union1();
            area = region.Area;
        }

        public void Dispose()
        {
            if (region != null)
            {
                region.Dispose();
                region = null;
            }
        }
    }
}
