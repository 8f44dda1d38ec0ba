using HalconDotNet;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace NormeDor.Chip
{
    /// <summary>
    /// Writes images on a worker thread, so inspection does not wait for the disk. AddFile queues
    /// a copy of the image; Stop lets the worker finish the queue and waits for it.
    /// </summary>
    public class ImgWriter
    {
        private BlockingCollection<Tuple<string, HImage, string>> queue;
        private Thread worker;

        /// <summary>
        /// True between Start and Stop.
        /// </summary>
        public bool IsRunning { get; private set; }

        public void Start()
        {
            if (IsRunning) return;
            queue = new BlockingCollection<Tuple<string, HImage, string>>();
            worker = new Thread(Write) { IsBackground = true, Name = "ImgWriter" };
            IsRunning = true;
            worker.Start();
        }

        /// <summary>
        /// Queues a copy of image (its domain, cropped) to be written as dir + fileName in format
        /// ("jpg", "bmp", …); the caller keeps its image. Ignored when the writer is not running.
        /// </summary>
        public void AddFile(string dir, string fileName, HImage image, string format)
        {
            if (!IsRunning) return;
            queue.Add(Tuple.Create(Path.Combine(dir, fileName), image.CropDomain(), format));
        }

        /// <summary>
        /// Takes no more files, and returns once every queued file is written.
        /// </summary>
        public void Stop()
        {
            if (!IsRunning) return;
            IsRunning = false;
            queue.CompleteAdding();
            worker.Join();
        }

        private void Write()
        {
            foreach (Tuple<string, HImage, string> file in queue.GetConsumingEnumerable())
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file.Item1));
                    file.Item2.WriteImage(file.Item3, 0, file.Item1);
                }
                catch (Exception ex)
                {
                    AppLog.Error("ImgWriter Error:" + file.Item1 + "," + ex);
                }
                finally
                {
                    file.Item2.Dispose();
                }
            }
        }
    }
}
