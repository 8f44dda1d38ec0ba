using System;
using HalconDotNet;

namespace NormeDor.Chip
{
    /// <summary>
    /// 初检候选缺陷: a candidate a check saw before its limits were applied, kept for display with
    /// the features CalFeatures reads from its region.
    /// </summary>
    public class PreFlawInfo : IDisposable
    {
        /// <summary>
        /// 检测方法描述
        /// </summary>
        public string desc = "";
        /// <summary>
        /// 图像通道, 1-based
        /// </summary>
        public int imgChannel;
        /// <summary>
        /// 面积占基准区域的百分比
        /// </summary>
        public int area_rate;
        /// <summary>
        /// 区域, the union of the region given to CalFeatures
        /// </summary>
        public HRegion region;
        /// <summary>
        /// 面积与中心
        /// </summary>
        public double area;
        public double row;
        public double column;
        /// <summary>
        /// 外接矩形; width and height are 0 for an empty region
        /// </summary>
        public int row1;
        public int column1;
        public int row2;
        public int column2;
        public int width;
        public int height;

        /// <summary>
        /// Reads area, centre and bounding box from the union of hRegion and keeps that union.
        /// A null or empty region leaves the features at 0.
        /// </summary>
        public void CalFeatures(HRegion hRegion)
        {
            if (hRegion == null) return;
            region?.Dispose();
            region = hRegion.Union1();
            area = (double)region.Area;
            if (area <= 0) return;
            row = (double)region.Row;
            column = (double)region.Column;
            region.SmallestRectangle1(out row1, out column1, out row2, out column2);
            width = column2 - column1 + 1;
            height = row2 - row1 + 1;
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
