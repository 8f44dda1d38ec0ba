using HalconDotNet;
using System;
using System.Collections.Generic;

namespace NormeDor.Chip
{
    /// <summary>
    /// The input and result of one inspection run: the image files, one per light channel in
    /// channel order, the images ICmd.ReadImgs reads from them (null where a file is missing), and
    /// the die maps of each image row.
    /// </summary>
    public class ResultInfo : IDisposable
    {
        public List<string> ImgFiles { get; set; } = new List<string>();
        public List<HImage> Imgs { get; set; } = new List<HImage>();
        /// <summary>
        /// The die map of each row, keyed by row index.
        /// </summary>
        public Dictionary<int, SmallInfoMap> SmallsByRow { get; set; } = new Dictionary<int, SmallInfoMap>();

        /// <summary>
        /// Frees the images and the die maps; a second call finds nothing left.
        /// </summary>
        public void Dispose()
        {
            if (Imgs != null)
            {
                foreach (HImage one in Imgs)
                {
                    one?.Dispose();
                }
                Imgs.Clear();
            }
            foreach (SmallInfoMap one in SmallsByRow.Values)
            {
                one?.Dispose();
            }
            SmallsByRow.Clear();
        }
    }
}
