/*
 * Tests FileExec against throwaway folders under the system temp directory, and tests its process
 * kill against a renamed copy of /bin/sleep, so the last test needs a Unix host.
 */
using System.Diagnostics;
using System.IO;
using NormeDor.Chip;
using Xunit;

namespace NormeDor.Chip.Tests
{
    public class FileExecTests
    {
        /// <summary>
        /// Builds root/src holding a.txt and sub/deep/b.txt, two levels deep so that recursion is
        /// exercised, and returns root.
        /// </summary>
        private static string MakeTree()
        {
            string root = Directory.CreateTempSubdirectory("fe").FullName;
            string src = Path.Combine(root, "src");
            Directory.CreateDirectory(Path.Combine(src, "sub", "deep"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "a");
            File.WriteAllText(Path.Combine(src, "sub", "deep", "b.txt"), "b");
            return root;
        }

        [Fact]
        public void CopyDirectoryKeepsTheTreeAndCopyAndDelRemovesTheSource()
        {
            string root = MakeTree();
            string dst = Directory.CreateDirectory(Path.Combine(root, "dst")).FullName;

            // The check looks under dst/src, so CopyDirectory is expected to copy the src folder
            // itself into dst, not only its contents.
            FileExec.CopyDirectory(Path.Combine(root, "src"), dst);
            Assert.Equal("b", File.ReadAllText(Path.Combine(dst, "src", "sub", "deep", "b.txt")));

            string dst2 = Directory.CreateDirectory(Path.Combine(root, "dst2")).FullName;
            // Runs on the same src that the first copy left intact, and expects src itself to be
            // gone afterwards.
            FileExec.CopyAndDelDirectory(Path.Combine(root, "src"), dst2);
            Assert.True(File.Exists(Path.Combine(dst2, "src", "a.txt")));
            Assert.False(Directory.Exists(Path.Combine(root, "src")));
        }

        [Fact]
        public void DeleteDirRecuRemovesNestedFolders()
        {
            string root = MakeTree();
            FileExec.DeleteDirRecu(Path.Combine(root, "src"));
            Assert.False(Directory.Exists(Path.Combine(root, "src")));
        }

        [Fact]
        public void KillProcessEndsTheNamedProcess()
        {
            string dir = Directory.CreateTempSubdirectory("kp").FullName;
            // A name no other process has lets KillProcess reach only this one; the copied file
            // mode lets the copy be started.
            string exe = Path.Combine(dir, "nrmdrkilltest");
            File.Copy("/bin/sleep", exe);
            File.SetUnixFileMode(exe, File.GetUnixFileMode("/bin/sleep"));
            using var p = Process.Start(exe, "30");

            FileExec.KillProcess("nrmdrkilltest");

            // Checked at once, without WaitForExit, so KillProcess is expected to return only
            // after the process has ended.
            Assert.True(p.HasExited);
        }
    }
}
