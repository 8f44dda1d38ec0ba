using HalconDotNet;
using System.Collections.Generic;

namespace NormeDor.Chip
{
    /// <summary>
    /// The models, regions and classifiers loaded from a product's folder, keyed by position
    /// ((int)InspectPos). Inner lists are indexed by channel, then by region. A position without
    /// an entry has nothing of that kind.
    /// </summary>
    public class ParamFile
    {
        /// <summary>
        /// Die shape model of each channel.
        /// </summary>
        public Dictionary<int, List<HShapeModel>> Models { get; set; } = new Dictionary<int, List<HShapeModel>>();
        /// <summary>
        /// With MulShapeModel, a tuple of shape-model handles for each channel.
        /// </summary>
        public Dictionary<int, List<HTuple>> ShapeModelTuple { get; set; } = new Dictionary<int, List<HTuple>>();
        /// <summary>
        /// Inspection regions [channel][region], in model coordinates.
        /// </summary>
        public Dictionary<int, List<List<HRegion>>> Regions { get; set; } = new Dictionary<int, List<List<HRegion>>>();
        public Dictionary<int, List<HXLDCont>> ModelContours { get; set; } = new Dictionary<int, List<HXLDCont>>();
        /// <summary>
        /// Templates of the offset check [channel][region].
        /// </summary>
        public Dictionary<int, List<List<HShapeModel[][]>>> OffsetModels { get; set; } = new Dictionary<int, List<List<HShapeModel[][]>>>();
        /// <summary>
        /// Shape models of match segmentation [channel][region][part].
        /// </summary>
        public Dictionary<int, List<List<List<HShapeModel>>>> MatchRegionModels { get; set; } = new Dictionary<int, List<List<List<HShapeModel>>>>();
        /// <summary>
        /// Colour classifier of the chip-location check.
        /// </summary>
        public Dictionary<int, HClassMlp> ClassifyMlps { get; set; } = new Dictionary<int, HClassMlp>();
        /// <summary>
        /// OCR classifier shared by every position; null when there is none.
        /// </summary>
        public HOCRMlp OcrMlp { get; set; }
    }
}
