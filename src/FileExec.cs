/*
 * Copies, moves and deletes directory trees, and ends processes by name. CopyDirectory recurses
 * depth-first: it recreates the source folder under the target, copies its files with overwrite,
 * then descends into subfolders. CopyAndDelDirectory runs that copy and then a recursive delete,
 * so the source is removed only if the copy returned without throwing. DeleteDirRecu clears files,
 * then subfolders, then the folder itself, and logs failures instead of throwing. KillProcess
 * reports each kill or error to the console.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace NormeDor.Chip
{
    public class FileExec
    {
        public FileExec()
        {
        }

        /// <summary>
        /// 复制dir
        /// </summary>
        /// <param name="OldDirectory"></param>
        /// <param name="NewDirectory"></param>
        static void CopyDirectory(DirectoryInfo OldDirectory, DirectoryInfo NewDirectory)
        {
            //在目标目录下创建和源目录相同的文件夹
            string PathOfNewDirectory = Path.Combine(NewDirectory.FullName, OldDirectory.Name);
            // The copy lands inside NewDirectory under the source folder's own name, so copying a
            // folder named src into dst produces dst/src; an existing target folder is reused, not
            // cleared.
            if (!Directory.Exists(PathOfNewDirectory)) Directory.CreateDirectory(PathOfNewDirectory);
            //拷贝文件
            FileInfo[] files = OldDirectory.GetFiles();
            // Overwrite is true, so a same-named file already in the target is replaced, while
            // target files the source lacks are left in place.
            foreach (FileInfo file in files) File.Copy(file.FullName, Path.Combine(PathOfNewDirectory, file.Name), true);
            //拷贝子目录
            DirectoryInfo[] directorys = OldDirectory.GetDirectories();
            foreach (DirectoryInfo directoryInfo in directorys)
            {
                // Each subfolder goes into the newly created folder rather than NewDirectory,
                // which is what nests src/sub as dst/src/sub; recursion stops at folders with no
                // subdirectories.
                DirectoryInfo targetDirectory = new DirectoryInfo(PathOfNewDirectory);
                CopyDirectory(directoryInfo, targetDirectory);
            }
        }

        /// <summary>
        /// 使用字符串复制dir
        /// </summary>
        /// <param name="OldDirectoryStr"></param>
        /// <param name="NewDirectoryStr"></param>
        public static void CopyDirectory(string OldDirectoryStr,string NewDirectoryStr)
        {
            DirectoryInfo OldDirectory = new DirectoryInfo(OldDirectoryStr);
            DirectoryInfo NewDirectory = new DirectoryInfo(NewDirectoryStr);
            // Any exception from the recursive copy propagates to the caller, and files copied
            // before the failure stay in the target.
            CopyDirectory(OldDirectory, NewDirectory);
        }

        public static void DelDirectory(string OldDirectoryStr)
        {
            DirectoryInfo OldDirectory = new DirectoryInfo(OldDirectoryStr);
            // The recursive delete removes all files and subfolders, and a missing folder throws
            // instead of being ignored.
            OldDirectory.Delete(true);
        }

        /// <summary>
        /// 复制并删除
        /// </summary>
        /// <param name="OldDirectory"></param>
        /// <param name="NewDirectory"></param>
        public static void CopyAndDelDirectory(string OldDirectory, string NewDirectory)
        {
            // Because the copy runs first and any exception skips the next line, a failed copy
            // leaves the source folder intact.
            CopyDirectory(OldDirectory, NewDirectory);
            DelDirectory(OldDirectory);
        }

        /// <summary>
        /// 删除包括子文件的文件夹
        /// </summary>
        /// <param name="path"></param>
        public static void DeleteDirRecu(string path)
        {
            // Any failure, such as a missing path or a locked file, is written to AppLog and
            // swallowed, so the caller cannot tell whether the folder was removed; a failing
            // nested call logs its own error and the outer call still goes on to its final delete.
            try
            {
                //先删除文件，再递归删除子文件夹，最后删除本文件夹
                DirectoryInfo _path = new DirectoryInfo(path);
                DirectoryInfo[] _childdir = _path.GetDirectories();
                FileInfo[] _childfile = _path.GetFiles();
                if (_childfile.Length != 0)
                {
                    for (int i = 0; i < _childfile.Length; i++)
                    {
                        // Each child is addressed by joining its name to the given path with a
                        // forward slash, not through its FullName.
                        string _filePath = path + "/" + _childfile[i].Name.ToString();
                        File.Delete(_filePath);
                    }
                }
                if (_childdir.Length != 0)
                {
                    for (int i = 0; i < _childdir.Length; i++)
                    { 
                        string _filePath = path + "/" + _childdir[i].Name.ToString();
                        DeleteDirRecu(_filePath);
                    }
                }
                // The recursive flag here also removes anything left behind or added since the
                // listings taken above.
                Directory.Delete(path, true);
            }
            catch (Exception ex)
            {
                // 异常方法
                AppLog.Error(ex.ToString());
            }
        }

        /// <summary>
        /// 批量杀进程
        /// </summary>
        /// <param name="processName"></param>
        public static void KillProcess(string processName)
        {
            // Matching is a case-sensitive substring test, so the name abc also kills processes
            // named xabcx; a process that cannot be killed or has already exited is reported and
            // the loop moves on.
            foreach (Process p in Process.GetProcesses())
            {
                // 申明：对于Process.GetProcesses()获得的每一个进程p，都要与要杀掉的进程名称processName做比较   
                // 如果发现包含processName，说明已启动

                if (p.ProcessName.Contains(processName))
                {
                    try
                    {
                        p.Kill(); // 杀进程
                        // WaitForExit has no timeout, so each killed process must be gone before
                        // the next one is examined.
                        p.WaitForExit(); // 等待该进程退出

                        Console.WriteLine("已杀掉" + processName + "进程！！！");
                    }
                    catch (Win32Exception ex)
                    {
                        Console.WriteLine(ex.Message.ToString());
                    }
                    catch (InvalidOperationException ex)
                    {
                        Console.WriteLine(ex.Message.ToString());
                    }

                }

            }
        }
    }
}
