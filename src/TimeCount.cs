using System.Diagnostics;

namespace NormeDor.Chip
{
    /// <summary>
    /// Times one piece of work: Reset starts the clock, GetTime reads it.
    /// </summary>
    public class TimeCount
    {
        private readonly Stopwatch watch = new Stopwatch();

        /// <summary>
        /// Starts the clock again from zero.
        /// </summary>
        public void Reset()
        {
            watch.Restart();
        }

        /// <summary>
        /// Milliseconds since the last Reset.
        /// </summary>
        public double GetTime()
        {
            return watch.Elapsed.TotalMilliseconds;
        }
    }
}
