using System;
using System.Runtime.InteropServices;
using System.Security;

namespace IxneBex.GraphicsDX
{
    /// <summary>
    /// utlity class to manage time
    /// </summary>
    public class TimerUtility
    {
        /// <summary>
        /// imported function
        /// </summary>
        [DllImport("Kernel32.dll")]
        [SuppressUnmanagedCodeSecurity]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        /// <summary>
        /// imported function
        /// </summary>
        [DllImport("Kernel32.dll")]
        [SuppressUnmanagedCodeSecurity]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        /// <summary>
        /// timing managing
        /// </summary>
        private long lastTick;

        /// <summary>
        /// timing managing
        /// </summary>
        private long actualTick;

        /// <summary>
        /// frequency of the timer
        /// </summary>
        private long freq;

        /// <summary>
        /// float frequency
        /// </summary>
        private float freqF;

        /// <summary>
        /// constructor
        /// Start to checking if the hardware support it ( need a pc oh!!!!)
        /// </summary>
        public TimerUtility()
        {
            // Both ticks start at 0 before the first counter read.
            lastTick = 0;
            actualTick = 0;
            
            // The frequency is fixed while the system runs, so it is read once and reused.
            if (!QueryPerformanceFrequency(out freq))
            {
                throw (new Exception("timer non supported"));
            }

            // Seeds actualTick so the first interval is measured from construction.
            QueryPerformanceCounter(out actualTick);
            freqF = freq;
        }

        /// <summary>
        /// return a time intervall for the last use of the timer
        /// </summary>
        public float GetTimeIntervall()
        {
            lastTick = actualTick;
            QueryPerformanceCounter(out actualTick);
            // Ticks over ticks per second gives seconds, e.g. 166667 ticks at 10000000 per second
            // is about 0.0167.
            return ((actualTick - lastTick)/freqF);
        }

        /// <summary>
        /// Return when the timer start
        /// </summary>
        public float GetTime()
        {
            // Also overwrites actualTick, so the next GetTimeIntervall measures from this call.
            QueryPerformanceCounter(out actualTick);
            return (actualTick / freqF);
        }
    }
}
