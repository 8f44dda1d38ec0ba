using HalconDotNet;
using System;
using System.Collections.Generic;

namespace NormeDor.Chip
{
    /// <summary>
    /// One die of an image block: where it is expected (Row, Column, Angle from SmallResult and
    /// here), where it was matched in each channel, and everything the checks record on it. The
    /// constructor creates every list, so ProcSmall can fill them at once.
    /// </summary>
    public class SmallInfo : SmallResult, IDisposable
    {
        /// <summary>
        /// Expected die angle in radians; the match window is turned by it.
        /// </summary>
        public double Angle { get; set; }
        /// <summary>
        /// Set when the die's reference channel did not match; ProcSmall then skips the die.
        /// </summary>
        public bool IsRepeat { get; set; }
        /// <summary>
        /// Match pose per channel, in image coordinates; the angle in radians.
        /// </summary>
        public HTuple MatchRows { get; set; }
        public HTuple MatchColumns { get; set; }
        public HTuple MatchAngle { get; set; }
        /// <summary>
        /// With showTest, the model contour placed at each channel's match (null where none).
        /// </summary>
        public List<HXLDCont> hMatchContours { get; set; }
        public List<List<RegionTuple>> RegionTransTuple { get; set; }
        public List<List<RegionTuple>> RegionTransTupleEro { get; set; }
        /// <summary>
        /// Per channel, per region index: with showTest, one bool per check, false when it found
        /// a defect.
        /// </summary>
        public List<Dictionary<int, List<bool>>> RegionResult { get; set; }
        /// <summary>
        /// The result of the last check that found a defect.
        /// </summary>
        public DefectData defectData { get; set; }
        /// <summary>
        /// Milliseconds spent on the die.
        /// </summary>
        public double ProcTime { get; set; }
        /// <summary>
        /// Defect class IDs found, in order of finding.
        /// </summary>
        public List<int> DefectLst { get; set; }
        /// <summary>
        /// With showTest, the flaws of every finding.
        /// </summary>
        public List<FlawInfo> Flaws { get; set; }
        public List<MeaData> MeaDatas { get; set; }
        /// <summary>
        /// Per channel, per region index, per check: with showTest, the candidate flaws.
        /// </summary>
        public List<Dictionary<int, List<List<PreFlawInfo>>>> PreFlaws { get; set; }
        /// <summary>
        /// The crop box of the saved NG image; null until the first save.
        /// </summary>
        public HRegion Rect { get; set; }
        /// <summary>
        /// File name of the saved NG image.
        /// </summary>
        public string fileName { get; set; }

        public SmallInfo()
        {
            ocrList = new List<string>();
            MatchRows = new HTuple();
            MatchColumns = new HTuple();
            MatchAngle = new HTuple();
            hMatchContours = new List<HXLDCont>();
            RegionTransTuple = new List<List<RegionTuple>>();
            RegionTransTupleEro = new List<List<RegionTuple>>();
            RegionResult = new List<Dictionary<int, List<bool>>>();
            DefectLst = new List<int>();
            Flaws = new List<FlawInfo>();
            MeaDatas = new List<MeaData>();
            PreFlaws = new List<Dictionary<int, List<List<PreFlawInfo>>>>();
            fileName = "";
        }

        /// <summary>
        /// Sets DLInfo to the gravest entry of AllDefectLevel: the lowest LevelID, the first added
        /// among equals. With no entry, DLInfo is the current product's OK class on channel 1.
        /// </summary>
        public void SortDefectLevel()
        {
            if (AllDefectLevel.Count == 0)
            {
                int okID = AppCfg.Cfg.CurrProduct.OKClassID();
                DefectClass okClass = AppCfg.Cfg.CurrProduct.GetDefectByID(okID);
                DLInfo = new DefectLevelInfo(0, okID, okClass == null ? 0 : okClass.NGLevel, 1, okClass == null ? 0 : okClass.ReportID, 0);
                return;
            }
            DefectLevelInfo best = AllDefectLevel[0];
            foreach (DefectLevelInfo one in AllDefectLevel)
            {
                if (one.LevelID < best.LevelID)
                {
                    best = one;
                }
            }
            DLInfo = best;
        }

        /// <summary>
        /// Frees the HALCON objects the die holds. Flaws and defectData may share FlawInfo and
        /// PreFlawInfo objects; their Dispose is repeatable.
        /// </summary>
        public void Dispose()
        {
            MatchRows?.Dispose();
            MatchColumns?.Dispose();
            MatchAngle?.Dispose();
            foreach (HXLDCont one in hMatchContours)
            {
                one?.Dispose();
            }
            hMatchContours.Clear();
            foreach (FlawInfo one in Flaws)
            {
                one?.Dispose();
            }
            Flaws.Clear();
            foreach (Dictionary<int, List<List<PreFlawInfo>>> channel in PreFlaws)
            {
                foreach (List<List<PreFlawInfo>> region in channel.Values)
                {
                    foreach (List<PreFlawInfo> check in region)
                    {
                        foreach (PreFlawInfo one in check)
                        {
                            one?.Dispose();
                        }
                    }
                }
            }
            PreFlaws.Clear();
            foreach (MeaData one in MeaDatas)
            {
                foreach (HObject obj in one.hObjects)
                {
                    obj?.Dispose();
                }
                one.hObjects.Clear();
            }
            MeaDatas.Clear();
            defectData?.Dispose();
            defectData = null;
            Rect?.Dispose();
            Rect = null;
        }
    }
}
