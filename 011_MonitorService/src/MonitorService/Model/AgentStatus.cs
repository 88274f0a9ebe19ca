/*
 * Defines serializable data classes: AgentStatus reports an agent's version, host, installed
 * components, OS, trace level, counters and warnings, and ResolveResult carries a success flag, a
 * message and a group flag.
 */
using System;
using System.Linq;

namespace MonitorService.Model
{
    [Serializable]
    public class OSVersion
    {
        public Version Version { get; set; }

        public PlatformID Platform { get; set; }

        public string ServicePack { get; set; }

        public OSVersion()
        {
        }

        public override string ToString()
        {
            // Joins Version and ServicePack with a space: for example, 6.1.7601 and "Service Pack
            // 1" give "6.1.7601 Service Pack 1", and a null ServicePack leaves a trailing space.
            return string.Format("{0} {1}", Version, ServicePack);
        }
    }

    [Serializable]
    public class AgentStatus
    {
        public Version AgentVersion { get; set; }

        public Guid ProductCode { get; set; }

        public string IniFileHash { get; set; }

        public string HostName { get; set; }

        public bool WindowsDriverInstalled { get; set; }

        public bool EmcCeeInstalled { get; set; } = false;

        public Version EmcCeeVersion { get; set; } = new Version(0, 0, 0, 0);

        public OSVersion OSVersion { get; set; }

        public DateTime UtcNow { get; set; }

        public ServiceTraceLevel TraceLevel { get; set; }

        public Counters[] Counters { get; set; }

        public Warning[] Warnings { get; set; }

        public string Domain { get; set; }

        public string MachineSid { get; set; }

        public Counters GetCountersForHostName(string value)
        {
            // Returns the first entry whose DeviceName equals value, or the default when none
            // matches; Enumerable.Where throws ArgumentNullException if Counters is null.
            return Enumerable.FirstOrDefault(Enumerable.Where(this.Counters, o => o.DeviceName == value));
        }
    }

    [Serializable]
    public class ResolveResult
    {
        public bool Successful;
        public string Message;
        public bool IsGroup;
    }
}
