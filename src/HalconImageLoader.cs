/*
 * Turns an image file into a Halcon image, choosing between Halcon's decoder and a raw pixel
 * interpretation. LoadFromFile reads the whole file first. For a known image extension it uses the
 * decoder only when the file header agrees with that extension, and otherwise goes straight to raw
 * parsing. For any other extension it tries the decoder and falls back to raw parsing. Raw parsing
 * treats the entire file as width x height pixels, each of one byte or three interleaved bgr
 * bytes, with dimensions supplied by the caller.
 */
using HalconDotNet;
using System;
using System.IO;

namespace NormeDor.Chip
{
    /// <summary>
    /// 按<b>文件头</b>与常见离线图格式判定 Halcon 能否解码；格式与扩展名一致时不走裸数据分支。
    /// 扩展 <c>.tif</c> 与 <c>.tiff</c> 等同。标准格式用 Halcon 读取并返回单张图。
    /// </summary>
    public static class HalconImageLoader
    {
        /// <summary>
        /// Each header check tests the length first, so a file shorter than the signature returns
        /// false instead of indexing past the end.
        /// </summary>
        private static bool IsBmpMagic(byte[] d) => d.Length >= 2 && d[0] == 0x42 && d[1] == 0x4D;

        private static bool IsJpegMagic(byte[] d) => d.Length >= 3 && d[0] == 0xFF && d[1] == 0xD8 && d[2] == 0xFF;

        private static bool IsPngMagic(byte[] d) =>
            d.Length >= 8 && d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47
            && d[4] == 0x0D && d[5] == 0x0A && d[6] == 0x1A && d[7] == 0x0A;

        private static bool IsGifMagic(byte[] d) =>
            d.Length >= 6 && d[0] == 0x47 && d[1] == 0x49 && d[2] == 0x46
            && d[3] == 0x38 && (d[4] == 0x37 || d[4] == 0x39) && d[5] == 0x61;

        private static bool IsTiffMagic(byte[] d)
        {
            if (d.Length < 4) return false;

            // Either of two four-byte headers counts as a match.
            return (d[0] == 0x49 && d[1] == 0x49 && d[2] == 0x2A && d[3] == 0x00)
                   || (d[0] == 0x4D && d[1] == 0x4D && d[2] == 0x00 && d[3] == 0x2A);
        }

        /// <summary>
        /// 扩展名对应的格式是否与<b>当前文件头</b>一致；若文件像 BMP 却扩展名为 .tif，应返回 false 并走裸数据。
        /// </summary>
        private static bool ExtensionMatchesContent(string ext, byte[] data)
        {
            // Extensions arrive lowercased and without the dot; any extension not listed here
            // yields false.
            switch (ext)
            {
                case "bmp":
                case "dib":
                    return IsBmpMagic(data);
                case "jpg":
                case "jpeg":
                case "jpe":
                    return IsJpegMagic(data);
                case "png":
                    return IsPngMagic(data);
                case "gif":
                    return IsGifMagic(data);
                case "tif":
                case "tiff":
                    return IsTiffMagic(data);
                default:
                    return false;
            }
        }

        private static bool TryReadImageFile(string path, out HImage image)
        {
            image = new HImage();
            // Any exception from ReadImage is swallowed and the half-built image disposed, so
            // callers see either true with an image or false with null.
            try
            {
                image.ReadImage(path);
                return true;
            }
            catch
            {
                image?.Dispose();
                image = null;
                return false;
            }
        }

        internal static HImage FromRawPixelBuffer(byte[] data, int width, int height, int channels, string pathForMessage)
        {
            // Dimensions are checked before the channel count, so a zero width fails here even
            // when the channel count is also unsupported.
            if (width <= 0 || height <= 0)
                throw new InvalidOperationException(
                    $"文件内容与扩展名不匹配且无法按裸数据解析：当前工位 ShmWidth/ShmHeight 无效（{width}x{height}）。路径：{pathForMessage}");

            int oneChannelSize = width * height;
            int threeChannelSize = width * height * 3;
            if (channels == 1)
            {
                // The whole array must match exactly, header bytes included: 640x480 needs exactly
                // 307200 bytes with one channel and 921600 with three.
                if (data.Length != oneChannelSize)
                    throw new InvalidOperationException(
                        $"按单通道裸数据解析失败：字节数 {data.Length} 与期望 {oneChannelSize}（{width}x{height}）不一致。路径：{pathForMessage}");

                // The array is pinned so the garbage collector cannot move it while Halcon reads
                // from its address, and the handle is freed in finally whether or not image
                // creation throws.
                var gch = System.Runtime.InteropServices.GCHandle.Alloc(
                    data, System.Runtime.InteropServices.GCHandleType.Pinned);
                try
                {
                    var image = new HImage();
                    image.GenImage1("byte", width, height, gch.AddrOfPinnedObject());
                    return image;
                }
                finally
                {
                    gch.Free();
                }
            }

            if (channels == 3)
            {
                if (data.Length != threeChannelSize)
                    throw new InvalidOperationException(
                        $"按三通道裸数据解析失败：字节数 {data.Length} 与期望 {threeChannelSize}（{width}x{height}x3）不一致。路径：{pathForMessage}");

                var gch = System.Runtime.InteropServices.GCHandle.Alloc(
                    data, System.Runtime.InteropServices.GCHandleType.Pinned);
                try
                {
                    var image = new HImage();
                    // Pixels are read as interleaved bgr triples with a row pitch equal to width,
                    // and the result covers the full width x height starting at row 0, column 0.
                    image.GenImageInterleaved(gch.AddrOfPinnedObject(), "bgr",
                        width, height, -1, "byte", width, height, 0, 0, -1, 0);
                    return image;
                }
                finally
                {
                    gch.Free();
                }
            }

            // Channel counts other than 1 or 3, such as 4, end here.
            throw new InvalidOperationException(
                $"不支持的 ImageChannelCount={channels}（仅支持 1 或 3）。路径：{pathForMessage}");
        }

        public static HImage LoadFromFile(string path, int rawWidth, int rawHeight, int rawChannels)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("路径为空。", nameof(path));

            if (!File.Exists(path))
                throw new FileNotFoundException("找不到图像文件。", path);

            // The file is read fully up front because both the header checks and raw parsing work
            // on the in-memory bytes.
            byte[] data = File.ReadAllBytes(path);
            // Normalising makes .TIF and .tif both become tif; a path without an extension gives
            // an empty string and takes the decode-then-raw route.
            string ext = (Path.GetExtension(path) ?? "").TrimStart('.').ToLowerInvariant();

            bool isCommonExt = ext is "bmp" or "dib" or "jpg" or "jpeg" or "jpe" or "png" or "gif" or "tif" or "tiff";
            if (isCommonExt)
            {
                if (ExtensionMatchesContent(ext, data))
                {
                    // When header and extension agree, a decoder failure is raised as an error and
                    // does not fall back to raw parsing.
                    if (TryReadImageFile(path, out var hDec))
                        return hDec;
                    throw new InvalidOperationException(
                        $"文件头与扩展名一致，但 Halcon 无法解码。路径：{path}");
                }

                // 扩展名为 .tif 却 BMP 文件头等：不走 ReadImage，直接裸数据
                return FromRawPixelBuffer(data, rawWidth, rawHeight, rawChannels, path);
            }

            // For an unlisted extension such as raw, a successful decode wins; only a decoder
            // failure leads to raw parsing, and any exception from that reaches the caller.
            if (TryReadImageFile(path, out var image))
                return image;

            return FromRawPixelBuffer(data, rawWidth, rawHeight, rawChannels, path);
        }
    }
}
