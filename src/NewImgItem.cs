/*
 * Describes one incoming image and how its pixels are fetched. TxtItem pairs a text payload with
 * an index and its text file path. NewImgItem carries an image's metadata, its shared-memory block
 * name, length and dimensions, a TCP receive buffer and a decoded HImage. ReadHImage finds the
 * block in BaseSvr.ShareList, copies its bytes, builds the image through
 * HalconImageLoader.FromRawPixelBuffer and then sets read_done. SharedTool logs on with network
 * credentials and impersonates that account until it is disposed.
 */
using HalconDotNet;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using static NormeDor.Chip.NewImgItem;

namespace NormeDor.Chip
{
    public class TxtItem
    {
        public string Data;
        public string bigIndex;
        public string Path; // txt 路径

        public TxtItem(string data, string index, string path)
        {
            Data = data;
            bigIndex = index;
            Path = path;
        }
    }

    public partial class NewImgItem : IDisposable
    {
        /// <summary>
        /// 第一个IN 时间
        /// </summary>
        public string first_in_time;
        /// <summary>
        /// 料号: second of tagA receive
        /// </summary>
        public string title;
        /// <summary>
        /// lot: reel number. tagA receive from "True"
        /// </summary>
        public int index;
        /// <summary>
        /// light type enum size
        /// </summary>
        public int light_type;
        /// <summary>
        /// 路径如果是csv,不需要读取大图，只需要把转换后的数据返回。
        /// </summary>
        public string csv_path;
        /// <summary>
        /// shm_name, shm_length, width and height together describe one shared-memory block that
        /// ReadHImage reads.
        /// </summary>
        public string shm_name;
        public UInt32 shm_length;
        public string is_rotate;
        public int width;
        public int height;

        /// <summary>
        /// ReadHImage sets this in every outcome (success, missing block or error), so it marks
        /// that an attempt finished, not that an image was produced.
        /// </summary>
        public bool read_done; // 本张图片读取完成.

        // TCP receive
        public int port = 0;
        public HImage img
        {
            get;
            set;
        }
    public byte[] receive_data = null;

        /// <summary>
        /// 实际赋值的长度
        /// </summary>
        public int receive_length = 0;

        public int rec_index = 0;

        public NewImgItem()
        {

            first_in_time = "";
            title = "";
            index = 0;
            light_type = 0; // default, use the gloabal now.
            csv_path = "";
            shm_name = "";
            shm_length = 0;
            width = 0;
            height = 0;
            is_rotate = "";
            read_done = false;
            port = 0;
            img = null;
            receive_data = null;
            receive_length = 0;
            rec_index = 0;
        }

        public void Dispose()
        {
            // img is nulled after disposal, so a second Dispose does no further work.
            if (img!=null)
            {
                img.Dispose();
                img = null;
            }
            receive_data = null;
        }

        /// <summary>
        /// 新：下行直接读取
        /// </summary>
        public HImage ReadHImage()
        {
            HImage cur_img = null;

            try
            {
                // The block key is the number after the first five characters of shm_name; for
                // example, a seven-character name ending in 12 gives key 12. A name of five
                // characters or fewer, or a non-numeric tail, throws, and the error is logged.
                string index_str = this.shm_name.Substring(5, shm_name.Length - 5);
                int img_index = int.Parse(index_str);
                // A key missing from ShareList is not logged; the method simply returns null.
                if (BaseSvr.ShareList.ContainsKey(img_index))
                {
                    // The block holds width x height pixels, one byte each or three interleaved (bgr).
                    byte[] data = new byte[shm_length];
                    // The view is opened read-only and disposed right after the copy, so the image
                    // is built from a separate array rather than the mapped memory.
                    using (var view = BaseSvr.ShareList[img_index].CreateViewStream(0, shm_length, MemoryMappedFileAccess.Read))
                        view.ReadExactly(data);
                    // The channel count is inferred from the block size: 640x480 with shm_length
                    // 921600 gives 3. A size that does not divide evenly is truncated, and the
                    // loader then rejects the length. A width or height of zero throws on the
                    // division. Either error is logged and null is returned.
                    cur_img = HalconImageLoader.FromRawPixelBuffer(data, width, height, (int)(shm_length / (width * height)), shm_name);
                }

            }
            catch (Exception ex)
            {
                AppLog.Error("Read ShareMemory Error,shm_name:" + shm_name + "," + ex.ToString());
            }
            finally
            {
                read_done = true; // 判断读取完成.
            }

            return cur_img;
        }

        public class SharedTool : IDisposable
        {
            [DllImport("advapi32.dll", SetLastError = true)]
            private static extern bool LogonUser(
                  string pszUsername,
                  string pszDomain,
                  string pszPassword,
                  int dwLogonType,
                  int dwLogonProvider,
                  ref IntPtr phToken);

            [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
            private static extern bool CloseHandle(IntPtr handle);

            [DllImport("Advapi32.DLL")]
            private static extern bool ImpersonateLoggedOnUser(IntPtr hToken);

            [DllImport("Advapi32.DLL")]
            private static extern bool RevertToSelf();

            private const int LOGON32_PROVIDER_DEFAULT = 0;

            private const int LOGON32_LOGON_NEWCREDENTIALS = 9;

            private bool disposed = false;

            private IntPtr token = IntPtr.Zero;

            /// <summary>
            /// Logs on to the share at address with the account's network credentials and acts as
            /// that user until Dispose.
            /// </summary>
            public SharedTool(string account, string password, string address)
            {
                // This logon type keeps the local identity and applies the account and password
                // only to outbound network access, with address passed as the domain. If the logon
                // fails, no impersonation happens and token stays zero.
                if (LogonUser(account, address, password, LOGON32_LOGON_NEWCREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref token))
                    ImpersonateLoggedOnUser(token);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    // RevertToSelf runs even when the logon failed, and the disposed flag stops
                    // repeated Dispose calls from reverting or closing the handle twice.
                    RevertToSelf();
                    if (token != IntPtr.Zero) CloseHandle(token);

                    disposed = true;
                }
            }

            public void Dispose()
            {
                Dispose(true);
            }
        }
    }
}
