/*
 * Settable UTC clock, so the current time can be read or overridden.
 */
using System;

namespace NasuniMonitor
{
    public interface ITime
    {
        DateTime UtcNow { get; set; }
    }
}
