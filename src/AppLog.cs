using System;

namespace NormeDor.Chip
{
    /// <summary>
    /// The program's log: one line a message, with time and level, on the console.
    /// </summary>
    public static class AppLog
    {
        public static void Error(string msg)
        {
            Write("ERROR", msg);
        }

        private static void Write(string level, string msg)
        {
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + msg);
        }
    }
}
