using System;
using System.Diagnostics;

namespace Dalsanor.Common.Performance
{
    public static class Ticks
    {
        /// <summary>
        /// Converts Stopwatch ticks (Stopwatch.GetTimestamp units) to a TimeSpan.
        /// </summary>
        public static TimeSpan ConvertTicksToTimeSpan(long stopwatchTicks)
        {
            return TimeSpan.FromTicks((long)(stopwatchTicks * ((double)TimeSpan.TicksPerSecond / Stopwatch.Frequency)));
        }
    }
}
