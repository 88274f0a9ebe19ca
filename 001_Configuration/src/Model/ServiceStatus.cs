using System.Diagnostics.CodeAnalysis;
using MonitorService.Model;

namespace Configuration.Model
{
    public enum ServiceStatus
    {
        /// <summary>
        /// Zero is the default value, so an uninitialised status reads as NotInstalled.
        /// </summary>
        NotInstalled = 0,
        Running = 1,
        Stopped = 2,
        Paused = 3,
        Undefined = 4
    }

    public enum ServiceStartMode
    {
        /// <summary>
        /// Auto is zero, so it is the default start mode.
        /// </summary>
        Auto = 0,
        Manual = 1,
        Disabled = 2
    }
}
