/*
 * Holds the result of one defect inspection: the Halcon regions found, the count, the size
 * measurements, the flaw lists, the measurement data and the chip location. The constructor sets a
 * known empty state, with lists and helper objects already created. Dispose releases the Halcon
 * regions and flaw objects this instance holds. ToString turns the identifying fields and sizes
 * into one text line.
 */
using System;
using HalconDotNet;
using System.Collections.Generic;

namespace NormeDor.Chip
{
    /// <summary>
    /// 定义一个检测数据的类型
    /// </summary>
    public class DefectData : IDisposable
    {
        /// <summary>
        /// 经图像预处理后的区域
        /// </summary>
        public HRegion TransRegion;
        /// <summary>
        /// 缩小区域
        /// </summary>
        public HRegion TransRegionEro;
        /// <summary>
        /// 检出缺陷区域
        /// </summary>
        public HRegion DefectRegion;
        /// <summary>
        /// 检出缺陷数量
        /// </summary>
        public int DefectCount;
        /// <summary>
        /// 处理时间
        /// </summary>
        public double ProcTime;
        /// <summary>
        /// 查找结果
        /// </summary>
        public bool Found;
        /// <summary>
        /// 缺陷宽
        /// </summary>
        public double width = 0;
        /// <summary>
        /// 区域高
        /// </summary>
        public double height = 0;
        /// <summary>
        /// 直径
        /// </summary>
        public double diamater = 0;
        /// <summary>
        /// 面积
        /// </summary>
        public double area = 0;
        /// <summary>
        /// 区域ID
        /// </summary>
        public int regionID;
        /// <summary>
        /// 缺陷ID
        /// </summary>
        public int defectID;
        /// <summary>
        /// 缺陷方法类型
        /// </summary>
        public string funtype;
        /// <summary>
        /// 图像通道
        /// </summary>
        public int imgchannel;
        /// <summary>
        /// 缺陷类型
        /// </summary>
        public FlawInfo flawInfo;
        /// <summary>
        /// 缺陷
        /// </summary>
        public List<FlawInfo> flawInfos;
        /// <summary>
        /// 初检判图信息
        /// </summary>
        public List<PreFlawInfo> preFlawInfos;
        /// <summary>
        /// 测量数据
        /// </summary>
        public MeaData meaData;
        /// <summary>
        /// 实际值最大
        /// </summary>
        public double MaxRealValue;

        /// <summary>
        /// 实际值最小
        /// </summary>
        public double MinRealValue;
        /// <summary>
        /// 实际值
        /// </summary>
        public double RealValue;
        /// <summary>
        /// 像素值
        /// </summary>
        public double PixelValue;
        /// <summary>
        /// 缺陷结果类型
        /// </summary>
        public string ocr;
        /// <summary>
        /// 缺陷结果
        /// </summary>
        public List<DefectResult> defectResults;
        /// <summary>
        /// 芯片定位
        /// </summary>
        public ChipLocationResult locationResult;
        /// <summary>
        /// Gives every field an explicit start value. The three regions and flawInfo start null, so
        /// Dispose has nothing to release until they are assigned. The three lists, meaData and
        /// locationResult are created up front, so callers can add to them or read them without a
        /// null check. MaxRealValue and MinRealValue are not set here and keep the field default of
        /// 0.
        /// </summary>
        public DefectData()
        {
            TransRegion = null;
            TransRegionEro = null;
            DefectRegion = null;
            DefectCount = 0;
            ProcTime = 0;
            Found = false;
            width = 0;
            height = 0;
            diamater = 0;
            area = 0;
            regionID = 0;
            defectID = 0;
            funtype = "";
            ocr = "";
            imgchannel = 0;
            flawInfo = null;
            flawInfos = new List<FlawInfo>();
            preFlawInfos = new List<PreFlawInfo>();
            defectResults = new List<DefectResult>();
            meaData = new MeaData();
            RealValue = 0;
            PixelValue = 0;
            locationResult = new ChipLocationResult();
        }
        /// <summary>
        /// Each reference is set to null after disposal, so a second call finds nothing to release
        /// and skips it. Only the three regions, flawInfo and the entries of the two flaw lists are
        /// disposed. defectResults, meaData and locationResult are left as they are.
        /// </summary>
        public void Dispose()
        {
            if (TransRegion != null) { TransRegion.Dispose(); TransRegion = null; }
            if (TransRegionEro != null) { TransRegionEro.Dispose(); TransRegionEro = null; }
            if (DefectRegion != null) { DefectRegion.Dispose(); DefectRegion = null; }
            if (flawInfo != null) { flawInfo.Dispose(); flawInfo = null; }
            // The null and Count checks let an empty or missing list pass without entering the
            // loop.
            if (flawInfos != null && flawInfos.Count > 0)
            {
                for (int i = 0; i < flawInfos.Count; i++)
                {
                    // Entries are set to null in place rather than removed, so the list keeps its
                    // length and the index stays valid through the loop. Any null entry that is
                    // already in the list is skipped.
                    if (flawInfos[i] != null)
                    {
                        flawInfos[i].Dispose();
                        flawInfos[i] = null;
                    }
                }
            }
            if (preFlawInfos != null && preFlawInfos.Count > 0)
            {
                for (int i = 0; i < preFlawInfos.Count; i++)
                {
                    if (preFlawInfos[i] != null)
                    {
                        preFlawInfos[i].Dispose();
                        preFlawInfos[i] = null;
                    }
                }
            }
        }
        /// <summary>
        /// Numbers are formatted with the current culture. For example, channel 1, region 2, defect
        /// 3, method "m", area 12.5, width 4 and height 5 give
        /// "通道:1区域:2,缺陷:3,方法:m,特征值:12.5,宽:4,高:5". There is no comma between the channel and region
        /// parts, and area is written under the feature value label.
        /// </summary>
        public override string ToString()
        {
            return "通道:" + imgchannel.ToString() + "区域:" + regionID.ToString() + ",缺陷:" + defectID.ToString() + ",方法:" + funtype + ",特征值:" + area.ToString() + ",宽:" + width.ToString() + ",高:" + height.ToString();
        }

    }
    /// <summary>
    /// Has no fields and only an empty constructor, so creating one carries no data.
    /// </summary>
    public class DefectShow
    {

        public DefectShow()
        {

        }
    }
}
