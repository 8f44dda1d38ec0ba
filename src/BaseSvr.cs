using System.Collections.Generic;
using System.IO.MemoryMappedFiles;

namespace NormeDor.Chip
{
    /// <summary>
    /// The image server's shared memory, one block per image index. The server that fills it is
    /// not part of this program, so the list stays empty here.
    /// </summary>
    public static class BaseSvr
    {
        public static Dictionary<int, MemoryMappedFile> ShareList { get; } = new Dictionary<int, MemoryMappedFile>();
    }
}
