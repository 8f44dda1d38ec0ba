/*
 * Carries one inspection command's ResultInfo and its routing data, loads the result's image files
 * into HALCON images, and raises a completion callback through InspectDoneEvent. ReadImgs needs
 * result and its ImgFiles set first. Dispose hands cleanup to result and drops the reference, so a
 * second Dispose does nothing and a later ReadImgs would hit a null result.
 */
using NormeDor;
using HalconDotNet;
using System;
using System.Collections.Generic;

namespace NormeDor.Chip
{
    public class ICmd : IDisposable
    {
        public ResultInfo result { get; set; }
        public string title { get; set; }
        public int port { get; set; }
        public List<string> shmName { get; set; }
        public string CmdIndex { get; set; }

        private bool procDone = false;//当前检测是否完成
        public bool ProcDone
        {
            get { return procDone; }
            set { procDone = value; }
        }

        private ProductInfo product = null;
        public ProductInfo NewProduct
        {
            get { return product; }
            set { product = value; }
        }

        public ICmd()
        {
        }

        public ICmd(ResultInfo newResult)
        {
            result = newResult;
        }

        public void ReadImgs()
        {
            if (result.Imgs == null)
            {
                result.Imgs = new List<HImage>();
            }
            // A missing file adds a null slot, so when Imgs starts empty each index matches
            // ImgFiles; for example, files [a, b] with b absent give [image of a, null]. Calling
            // this again appends a second set rather than replacing the first.
            for (int i = 0; i < result.ImgFiles.Count; i++)
            {
                if (System.IO.File.Exists(result.ImgFiles[i]))
                {
                    HImage img = new HImage();
                    img.ReadImage(result.ImgFiles[i]);
                    result.Imgs.Add(img);
                }
                else
                {
                    result.Imgs.Add(null);
                }
            }
        }
     
        public InspectDoneHandler InspectDoneEvent;

        protected void OnInspectDone(int nBigIndex, ResultInfo result)
        {
            if (InspectDoneEvent != null)
            {
                InspectDoneEvent(nBigIndex, result);
            }
        }

        public void Dispose()
        {
            if (result != null)
            {
                result.Dispose();
                result = null;
            }
        }
    }
}
