using HalconDotNet;
using System;
using System.Collections.Generic;

namespace NormeDor.Chip
{
    /// <summary>
    /// The input and result of one inspection run: the image files, one per light channel in
    /// channel order, and the images ICmd.ReadImgs reads from them (null where a file is missing).
    /// </summary>
    public class ResultInfo : IDisposable
    {
        public List<string> ImgFiles { get; set; } = new List<string>();
        public List<HImage> Imgs { get; set; } = new List<HImage>();

        /// <summary>
        /// Frees the images; a second call finds nothing left.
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
        }
    }
}
