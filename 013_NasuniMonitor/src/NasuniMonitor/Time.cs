using System;

namespace NasuniMonitor
{
    /// <summary>
    /// The clock the filters read. Current is the system clock unless a test sets another ITime.
    /// </summary>
    public static class Time
    {
        class SystemTime : ITime
        {
            DateTime? _fixed;

            // Setting a value stops the clock at that value.
            public DateTime UtcNow
            {
                get { return _fixed ?? DateTime.UtcNow; }
                set { _fixed = value; }
            }
        }

        public static ITime Current { get; set; } = new SystemTime();

        public static DateTime UtcNow => Current.UtcNow;
    }
}
