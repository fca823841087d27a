using System;
using System.Runtime.InteropServices;

namespace GartarioWCFLibrary.HelperClass
{
    /// <summary>
    ///  High Performance Timer class wrapper around Win32 performance counter API.
    ///  It's much more accurate than System.DateTime and gives precision of upto
    ///  100's of nano seconds depending on your System's performance specification.
    ///
    ///  It measures time durations rather than providing actual wall-clock time.
    /// </summary>
    internal class HiPerfTimer
    {
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        private long startTime;
        private long stopTime;
        private long freq;
        private bool bNotSupported;

        /// <summary>
        /// Constructor to initialize and start the counter
        /// </summary>
        public HiPerfTimer()
        {
            startTime = 0;
            stopTime = 0;
            freq = 0;

            // Get Freq information
            if (!QueryPerformanceFrequency(out freq))
            {
                // High performance counter not supported
                bNotSupported = true;
                return;
            }
            Start();
        }

        /// <summary>
        /// Starts the clock
        /// </summary>
        /// <returns>time</returns>
        private long Start()
        {
            QueryPerformanceCounter(out startTime);
            return startTime;
        }

        /// <summary>
        /// Seconds elapsed since the start
        /// </summary>
        public double Duration
        {
            get
            {
                if (bNotSupported)
                {
                    return 0;
                }
                QueryPerformanceCounter(out stopTime);
                return (double)(stopTime - startTime) / (double)freq;
            }
        }

        /// <summary>
        /// Frequency of the performance counter
        /// </summary>
        public Int64 Frequency
        {
            get
            {
                if (bNotSupported)
                {
                    return 0;
                }
                QueryPerformanceFrequency(out freq);
                return freq;
            }
        }
    }
}
