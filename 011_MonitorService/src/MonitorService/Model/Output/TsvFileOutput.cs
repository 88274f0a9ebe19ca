/*
 * Forwards filtered activity events, tagged for the TSV log files, to the logging service through
 * a LoggingClient. CreateSA and CreateSI each return null when the host lacks that target.
 * Otherwise they copy the host's settings into a new instance, taking retention days and file path
 * from the matching getters. CreateSA creates and registers its client immediately, while an
 * instance from CreateSI gets one in ReportEvent on its first reported event. Dispose releases the
 * filters and the client.
 */
using System.Text;
using MonitorService.Model.Filters;
using MonitorService.Model.Logging;
using NLog;
using Dalsanor.Common;

namespace MonitorService.Model.Output
{
    public class TsvFileOutput : ITsvFileOutput
    {
        private string HostName { get; set; }

        public static ITsvFileOutput CreateSA(IMonitoredHost host)
        {
            if (!host.HasSA())
                return null;

            var output = new TsvFileOutput
            {
                AddCToPaths = host.GetAddCToPaths(),
                AddFileHeader = host.GetAddFileHeadser(),
                Comment = host.Comment,
                DaysToRetain = host.GetDaysToRetain(),
                FileEncoding = Encoding.UTF8,
                FilePath = host.GetFilePath(),
                Filters = DefaultFilters.Create(host),
                Id = host.Id,
                ManagedBy = "",
                ReportUncPaths = host.GetReportUNCPaths(),
                ReportUserName = host.GetReportUserName(),
                SubstitutiveHostName = host.HostName,
                HostName = host.HostName,
                Parameters = new ParamsDictionary(host.Parameters),
                _client = new LoggingClient()
            };
            // Registering host and id now lets the first WriteActivityRecord pass the client's
            // host/id check.
            output._client.RegisterHost(host.HostName, host.Id);
            return output;
        }

        public static ITsvFileOutput CreateSI(IMonitoredHost host)
        {
            if (!host.HasSI())
                return null;

            return new TsvFileOutput
            {
                AddCToPaths = host.GetAddCToPaths(),
                AddFileHeader = host.GetAddFileHeadser(),
                Comment = host.Comment,
                DaysToRetain = host.GetDaysToRetainSI(),
                FileEncoding = Encoding.UTF8,
                FilePath = host.GetFilePathSI(),
                Filters = DefaultFilters.Create(host),
                Id = host.Id,
                ManagedBy = "",
                ReportUncPaths = host.GetReportUNCPaths(),
                ReportUserName = host.GetReportUserName(),
                SubstitutiveHostName = host.HostName,
                HostName = host.HostName,
                Parameters = new ParamsDictionary(host.Parameters)
            };
        }

        public bool AddCToPaths { get; set; }
        public bool AddFileHeader { get; set; }
        public string Comment { get; set; }
        public uint DaysToRetain { get; set; }
        public Encoding FileEncoding { get; set; }
        public string FilePath { get; set; }
        private IFilters _filters;
        public IFilters Filters
        {
            get { return _filters; }
            set
            {
                // Assigning a new filter set disposes the previous one, so this output owns
                // whatever filters it holds.
                if (_filters != null)
                    _filters.Dispose();
                _filters = value;
            }
        }

        public LogFileMask ActiveMask
        {
            get
            {
                // Sent as TargetFiles in every frame: both log files with SkipSyslog set, unlike
                // the syslog output's SkipLogFile.
                return LogFileMask.BulkLogFile | LogFileMask.NotifyLogFile | LogFileMask.SkipSyslog;
            }
        }

        public string Id { get; set; }
        public string ManagedBy { get; set; }
        public OutputType OutputType
        {
            get { return OutputType.TsvFile; }
        }
        public IParamsDictionary Parameters { get; set; }
        public bool ReportUncPaths { get; set; }
        public bool ReportUserName { get; set; }
        public string SubstitutiveHostName { get; set; }
   
        /// <summary>
        /// Events that the filters mark IgnoreEvent are dropped. Others are queued by the client
        /// and sent later by its background thread.
        /// </summary>
        public void ReportEvent(IActivityEvent activityEvent)
        {
            if (Filters != null && Filters.Evaluate(activityEvent) == FilterResult.IgnoreEvent)
                return;

            // Instances from CreateSI reach here without a client. One is created on the first
            // reported event and registered so its frames carry host and id.
            if (_client == null)
            {
                _client = new LoggingClient();
                _client.RegisterHost(HostName, Id);
            }

            _client.WriteActivityRecord(this, activityEvent);
        }

        public void Dispose()
        {
            // Filters are disposed before the client, and both fields are cleared so a later
            // Dispose call finds nothing left to release.
            if (Filters != null)
            {
                Filters.Dispose();
                Filters = null;
            }

            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }

        private ILoggingClient _client;
    }
}
