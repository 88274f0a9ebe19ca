/*
 * Reads the local CEE HTTP port from the registry and builds candidate URIs by putting each local
 * host name and address into a configurable template. When the key or its port value is missing,
 * IsInstalled stays false and URIs and PreferredUri stay null, so callers check IsInstalled first.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Dalsanor.Common;
using Microsoft.Win32;
using NLog;

namespace IsilonAudit
{
    internal class CeeServer
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public CeeServer()
        {
            IsInstalled = false;
            using (var key = Registry.LocalMachine.OpenSubKey(Config.Get("CeeConfigRegKeyPath", "Software\\EMC\\CEE\\Configuration")))
            {
                if (key == null)
                {
                    Log.Warn("CEE is not installed.");
                    return;
                }

                // A missing value falls back to -1, which the next check treats as not configured.
                var httpPort = (int)key.GetValue(Config.Get("CeeConfigHttpPortParamName", "HttpPort"), -1);
                if (httpPort == -1)
                {
                    Log.Warn("CEE is not configured. Failed to get HttpPort.");
                    return;
                }

                IsInstalled = true;

                var cnbp = Dns.GetHostEntry("localhost").HostName;
                var cnhn = Dns.GetHostName();
                var iphn = Dns.GetHostAddresses(Dns.GetHostName());

                URIs = Enumerable.Concat(new[] {cnbp, cnhn},
                    iphn.Select(ip =>
                        ip.AddressFamily == AddressFamily.InterNetworkV6
                            ? "[{0}]".FormatWith(ip)
                            : ip.ToString()))
                    .Select(address =>
                        Config.Get("CeeUriTemplate", "http://{0}:{1}/cee").FormatWith(address, httpPort))
                    .ToArray();

                // The first entry, built from resolving localhost, is the one registered by
                // default.
                PreferredUri = URIs[0];

                Log.Debug("Local CEE Server URIs:");
                foreach (var uri in URIs)
                {
                    Log.Debug("  {0}", uri);
                }
            }
        }

        public bool IsInstalled { get; private set; }

        public string[] URIs { get; private set; }

        public string PreferredUri { get; private set; }
    }
}
