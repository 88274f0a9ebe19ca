/*
 * Forwards filtered activity events, tagged as syslog output, to the logging service through a
 * LoggingClient. CreateBulk and CreateNotify each return null when the host lacks that syslog
 * target. Otherwise they copy the host's settings and default filters into a new instance.
 * CreateBulk creates and registers its client up front, while ReportEvent creates one on first use
 * for instances built without it. Dispose releases the filters and the client.
 */
using MonitorService.Model.Filters;
using MonitorService.Model.Logging;
using NLog;
using Dalsanor.Common;

namespace MonitorService.Model.Output
{
    public class SyslogOutput: ISyslogOutput
    {
        private string HostName { get; set; }

        public static SyslogOutput CreateBulk(IMonitoredHost host)
        {
            if (!host.HasSyslogBulk())
            {
                return null;
            }

            var output = new SyslogOutput
            {
                AddCToPaths = host.GetAddCToPaths(),
                Comment = host.Comment,
                Filters = DefaultFilters.Create(host),
                Id = host.Id,
                ManagedBy = "",
                ReportUncPaths = host.GetReportUNCPaths(),
                SubstitutiveHostName = host.HostName,
                SyslogServer = host.GetSyslogBulk(),
                SyslogTemplate = host.GetSyslogTemplate(),
                HostName = host.HostName,
                Parameters = new ParamsDictionary(host.Parameters),
                _client = new LoggingClient()

            };
            // Registering host and id now lets the first WriteActivityRecord pass the client's
            // host/id check.
            output._client.RegisterHost(host.HostName, host.Id);
            return output;
        }

        public LogFileMask ActiveMask
        {
            // Sent as TargetFiles in every frame: both log files with SkipLogFile set and
            // SkipSyslog clear.
            get { return LogFileMask.BulkLogFile | LogFileMask.NotifyLogFile | LogFileMask.SkipLogFile;}
        }

        public static SyslogOutput CreateNotify(IMonitoredHost host)
        {
            if (!host.HasSyslogNotify())
            {
                return null;
            }

            return new SyslogOutput
            {
                AddCToPaths = host.GetAddCToPaths(),
                Comment = host.Comment,
                Filters = DefaultFilters.Create(host),
                Id = host.Id,
                ManagedBy = "",
                ReportUncPaths = host.GetReportUNCPaths(),
                SubstitutiveHostName = host.HostName,
                SyslogServer = host.GetSyslogNotify(),
                SyslogTemplate = host.GetSyslogTemplate(),
                HostName = host.HostName,
                Parameters = new ParamsDictionary(host.Parameters),

            };
        }

        public bool AddCToPaths { get; set; }
        public string Comment { get; set; }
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
        public string Id { get; set; }
        public string ManagedBy { get; set; }
        public OutputType OutputType
        {
            get { return OutputType.Syslog; }
        }
        public IParamsDictionary Parameters { get; set; }
        public bool ReportUncPaths { get; set; }
        public string SubstitutiveHostName { get; set; }
        public string SyslogServer { get; set; }
        public string SyslogTemplate { get; set; }

        /// <summary>
        /// Events that the filters mark IgnoreEvent are dropped. Others are queued by the client,
        /// and its background thread sends them later.
        /// </summary>
        public void ReportEvent(IActivityEvent activityEvent)
        {
            if (Filters != null && Filters.Evaluate(activityEvent) == FilterResult.IgnoreEvent)
                return;

            // A client created here is registered with HostName and Id so that its frames pass the
            // host/id check.
            if (_client == null)
            {
                _client = new LoggingClient();
                _client.RegisterHost(HostName, Id);
            }

            _client.WriteActivityRecord(this, activityEvent);
        }

        public void Dispose()
        {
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
