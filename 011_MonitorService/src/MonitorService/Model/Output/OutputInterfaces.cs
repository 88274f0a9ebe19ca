/*
 * Declares the settings an output exposes, beyond IOutput, when it writes tab-separated files or
 * sends to a syslog server.
 */
using System.Text;

namespace MonitorService.Model.Output
{
    public interface ITsvFileOutput : IOutput
    {
        bool AddFileHeader { get; }
        uint DaysToRetain { get; }
        Encoding FileEncoding { get; }
        string FilePath { get; }
        bool ReportUserName { get; }
    }

    public interface ISyslogOutput : IOutput
    {
        string SyslogServer { get; }
        string SyslogTemplate { get; }
    }
}
