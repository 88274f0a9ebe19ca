/*
 * Wraps an agent host of type SharePoint and forwards the IMonitoredHost members to it. It adds
 * three values read once from the host's parameters: the login credential, the polling interval
 * and the start time. SharePointServer sets PollingHost to this host's entry in Polling and uses
 * StartTime as the lowest allowed start of the host's range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using MonitorService.Model;
using NLog;
using static SharePointMonitor.Polling;

namespace SharePointMonitor
{
    public class SPMonitoredHost : IMonitoredHost, IDisposable
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger(); 

        private readonly IMonitoredHost _host;
        
        private readonly NetworkCredential _credential;
        private readonly uint _pollingIntervalSecp;
        private readonly DateTime _startTime;

        public SPMonitoredHost(IMonitoredHost host)
        {
            // Any other host type is rejected, so every instance reads SharePoint parameters.
            if (host.HostType != StorageDeviceType.SharePoint) { throw new Exception("Invalid host type"); }
            _host = host;
            _credential = new NetworkCredential(_host.Parameters.GetValueOrDefault("LOGIN_USERNAME",string.Empty), _host.Parameters.GetEncryptedValue("LOGIN_PASSWORD"));
            // Defaults to 15 seconds when EVT_POLLING_INTERVAL_SEC is not set. SharePointServer
            // polls at the smallest interval among all its hosts.
            _pollingIntervalSecp = _host.Parameters.GetUIntValueOrDefault("EVT_POLLING_INTERVAL_SEC", 15);
            _startTime = GetStartTime();
        }

        public uint PollingIntervalSec { get { return _pollingIntervalSecp; } }

        public DateTime StartTime { get { return _startTime; } }

        private DateTime GetStartTime()
        {
            var strStartTime = _host.Parameters.GetValueOrDefault("START_TIME", string.Empty);
            // Without a usable START_TIME, the start is midnight UTC of the current day.
            var startTime = DateTime.UtcNow.Date;
            if (strStartTime != string.Empty)
            {
                // The formats are tried in order: date only, then date and time with seven
                // fractional digits, then general parsing in the current culture. The first
                // success wins, and a value none of them accepts falls back to the default.
                if (DateTime.TryParseExact(strStartTime, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result)
                    ||
                    DateTime.TryParseExact(strStartTime, "yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
                    ||
                    DateTime.TryParse(strStartTime, out result))
                {
                    startTime = result;
                }
            }
            return startTime;
        }

        public NetworkCredential Credential { get { return _credential; }}

        public DeviceSectionName Name { get { return _host.Name; } }

        public bool IsEnabled { get { return _host.IsEnabled; } }

        public string Id { get { return _host.Id; } }

        public StorageDeviceType HostType { get { return _host.HostType; } }

        public string HostName { get { return _host.HostName; } }

        public IList<IOutput> Outputs { get { return _host.Outputs; } }

        public string Comment { get { return _host.Comment; } }

        public IParamsDictionary Parameters { get { return _host.Parameters; } }

        public string Param { get; private set; }

        public void Dispose()
        {
            ((IDisposable)_host).Dispose();
        }

        public PollingHost PollingHost { get; set; }
    }
}
