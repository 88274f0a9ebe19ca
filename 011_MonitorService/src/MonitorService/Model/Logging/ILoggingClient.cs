using System;

namespace MonitorService.Model.Logging
{
    /// <summary>
    /// Tells the logging service which of a host's outputs a message is for; it goes on the wire
    /// as a number (Bulk|Notify = 3).
    /// </summary>
    [Flags]
    public enum LogFileMask
    {
        None = 0,
        BulkLogFile = 1,
        NotifyLogFile = 2,
        SkipLogFile = 4,
        SkipSyslog = 8
    }

    public interface ILoggingClient : IDisposable
    {
        void RegisterHost(string host, string id);

        void WriteActivityRecord(IOutput output, IActivityEvent record);
    }
}
