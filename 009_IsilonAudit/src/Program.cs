/*
 * Command-line tool that either prints the cluster's shares or reads the cluster audit settings
 * and, with --enable, merges in zones, turns protocol auditing on, may rename the cluster and may
 * register the local CEE server. The settings are cloned before any edit and written back only
 * when the edited copy no longer equals the clone. Main works on a shared static options object
 * that RegisterCeeMonitor also reads, so parsing must happen first. Exit code 0 means success, 1
 * means a parse failure, a share-listing error or an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using CommandLine;
using CommandLine.Text;
using NLog;
using NLog.Targets;
using System.IO;
using Dalsanor.Common;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using NLog.Config;

namespace IsilonAudit
{
    /// <summary>
    /// Command-line options bound by the CommandLine parser attributes; cluster, user and password
    /// are required, and every switch defaults to off.
    /// </summary>
    class ProgramOptions 
    {
        [Option('c', "cluster",
            Required = true,
            HelpText = "Isilon cluster IP or name with a port in the SERVERNAME:PORT format.")]
        public string ClusterAddress { get; set; }

        [Option('u', "user",
            Required = true,
            HelpText = "User name to connect to the cluster.")]
        public string UserName { get; set; }

        [Option('p', "password",
            Required = true,
            HelpText = "User password.")]
        public string UserPassword { get; set; }

        [Option('e', "enable",
            DefaultValue = false,
            HelpText = "Enable protocol auditing.")]
        public bool EnableAuditing { get; set; }

        [Option('n', "cluster-name",
            HelpText = "Set Storage Cluster Name to the specified value.")]
        public string ClusterName { get; set; }

        /// <summary>
        /// When set, Main asks the cluster for every zone and ignores --zones.
        /// </summary>
        [Option("all-zones",
            DefaultValue = false,
            HelpText = "Enable auditing for all Zones in the cluster. If combined with 'preserve-zones', it does not change zones to audit if they are already configured.")]
        public bool AllZones { get; set; }

        [OptionArray('z', "zones",
            HelpText = "A space-separated list of zone names to enable auditing for.")]
        public string[] Zones { get; set; }

        /// <summary>
        /// Without this flag, requested zones are merged into the existing list rather than
        /// replacing it.
        /// </summary>
        [Option("clear-zones",
            DefaultValue = false,
            HelpText = "Remove any existing zones before adding new specified with '--zones' or '--all-zones'.")]
        public bool ClearExistingZones { get; set; }

        [Option('r', "register-cee",
            DefaultValue = false,
            HelpText = "Register the CEE installed on the local computer for event forwarding.")]
        public bool RegisterCee { get; set; }

        /// <summary>
        /// Overrides both the preferred URI and the URI list used to detect an existing
        /// registration, but is only consulted when the local CEE registry configuration is
        /// present.
        /// </summary>
        [Option("cee-server-uri",
            HelpText = "CEE server URI to register. If not specified, the URI is composed with FQDN of a local machine and HttpPort read from the registry.")]
        public string CeeServerUri { get; set; }

        [Option('v', "verbose",
            DefaultValue = false,
            HelpText = "Verbose logging.")]
        public bool Verbose { get; set; }

        [Option('s', "shares",
            DefaultValue = false,
            HelpText = "Getting Share list.")]
        public bool Shares { get; set; }

        /// <summary>
        /// Builds help text that includes parse errors; the parser uses it when arguments are
        /// invalid or help is requested.
        /// </summary>
        [HelpOption]
        public string GetUsage()
        {
            return HelpText.AutoBuild(this,
              (HelpText current) => HelpText.DefaultParsingErrorsHandler(this, current), false);
        }
    }

    class Program
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Set once in Main and read later by RegisterCeeMonitor.
        /// </summary>
        private static ProgramOptions _options;

        static int Main(string[] args)
        {
            try
            {
                _options = new ProgramOptions();

                if (!Parser.Default.ParseArguments(args, _options))
                {
                    return 1;
                }

                var api = new OneFsClient(_options.ClusterAddress, _options.UserName, _options.UserPassword);
                // This branch returns before verbose logging is set up, so -v has no effect on
                // share listing. A non-empty message is treated as failure and printed with an
                // "error:" prefix.
                if (_options.Shares)
                {
                    ShareStruct[] shareStructs;
                    string message;
                    api.GetShares(out shareStructs, out message);

                    if (!message.IsNullOrEmpty())
                    {
                        Console.WriteLine("error:" + message);
                        return 1;
                    }

                    StringBuilder sb = new StringBuilder();
                    foreach (ShareStruct share in shareStructs)
                    {
                        // One tab-separated line per share: 1 or 0 for the NFS flag, then share
                        // name and path, e.g. "1\tdata\t/ifs/data".
                        sb.AppendLine(string.Format("{0}\t{1}\t{2}", share.IsNfs ? "1" : "0", share.Share, share.Path));
                    }
                    // Output is written as UTF-16 so non-ASCII share names and paths survive.
                    Console.OutputEncoding = Encoding.Unicode;
                    Console.WriteLine(sb.ToString());
                    return 0;
                }

                if (_options.Verbose)
                {
                    MakeConsoleOutputVerbose();
                }

                Log.Info("Getting current auditing settings.");
                var newSettings = api.GetAuditSettings();
                // The clone must be taken before any edit because newSettings is changed in place;
                // the final Equals check relies on it.
                var oldSettings = newSettings.Clone();

                Log.Debug("Current settings:");
                Log.Debug("Protocol auditing enabled:     " + newSettings.protocol_auditing_enabled);
                Log.Debug("Configuration auditing enabled: " + newSettings.config_auditing_enabled);
                Log.Debug("Storage cluster name:          " + newSettings.hostname);
                Log.Debug("Audited zones:                 " + string.Join("; ", newSettings.audited_zones ?? new List<string>()));
                Log.Debug("CEE servers URIs:              " + string.Join("; ", newSettings.cee_server_uris ?? new List<string>()));

                // Without --enable the run only logs the current settings and exits with 0.
                if (_options.EnableAuditing)
                {
                    string[] zones;
                    if (_options.AllZones)
                    {
                        Log.Debug("Getting a list of access zones in the cluster.");

                        zones = api.GetZones().Select(z => z.name).ToArray();
                        foreach (var zone in zones)
                        {
                            Log.Debug("Zone: {0}", zone);
                        }
                    }
                    else
                    {
                        zones = _options.Zones ?? new string[0];
                    }
                    
                    if (_options.ClearExistingZones)
                    {
                        // Replaces the list exactly, so duplicate requested names are kept.
                        newSettings.audited_zones = zones.ToList();
                    }
                    else
                    {
                        if (newSettings.audited_zones == null) newSettings.audited_zones = new List<string>();
                        // The set ignores case, so duplicates among the requested zones collapse
                        // and ExceptWith drops names already audited under any casing. Example:
                        // existing ["System"], requested ["system", "Zone1", "zone1"] leaves only
                        // "Zone1" to add.
                        var zonesToAdd = new HashSet<string>(zones, StringComparer.InvariantCultureIgnoreCase);
                        zonesToAdd.ExceptWith(newSettings.audited_zones);
                        newSettings.audited_zones.AddRange(zonesToAdd);
                    }

                    Log.Debug("New list of access zones:");
                    foreach (var zone in newSettings.audited_zones)
                    {
                        Log.Debug(" Zone: {0}", zone);
                    }

                    newSettings.protocol_auditing_enabled = true;

                    // The name changes only when one is given and EqualsNoCase reports it differs
                    // from the current hostname.
                    if (!_options.ClusterName.IsNullOrEmpty() &&  !_options.ClusterName.EqualsNoCase(newSettings.hostname))
                    {
                        Log.Info("Changing cluster name from '{0}' to '{1}'.", newSettings.hostname, _options.ClusterName);
                        newSettings.hostname = _options.ClusterName;
                    }

                    if (_options.RegisterCee)
                    {
                        RegisterCeeMonitor(newSettings);   
                    }

                    // Skips the write when nothing changed, e.g. auditing already on, zones
                    // already present and the CEE already registered.
                    if (!oldSettings.Equals(newSettings))
                    {
                        Log.Debug("Enabling protocol auditing.");

                        // Passes the edited settings plus an empty string array.
                        api.SetAuditSettings(newSettings, new string[0]);
                        
                        Log.Info("Protocol auditing enabled.");
                    }
                    else
                    {
                        Log.Debug("Everything is correct, nothing to update.");
                    }
                }

                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.ToString());
            }

            return 1;
        }

        /// <summary>
        /// Adds the local CEE URI to the settings unless an equivalent one is already listed. It
        /// returns false when the local CEE configuration is missing or a match exists, and true
        /// after adding.
        /// </summary>
        private static bool RegisterCeeMonitor(AuditSettings settings)
        {
            var cee = new CeeServer();
            if (!cee.IsInstalled)
            {
                return false;
            }

            if (settings.cee_server_uris == null) settings.cee_server_uris = new List<string>();

            // Only well-formed absolute URIs are kept, so the comparer's UriBuilder never sees a
            // malformed stored entry. Matching ignores path, query and case.
            var existingCee = new HashSet<string>(
                settings.cee_server_uris.Where(uri => Uri.IsWellFormedUriString(uri, UriKind.Absolute)),
                new CeeUriComparer());

            var ceePreferredUri = cee.PreferredUri;
            var ceeUris = cee.URIs;
            if (!_options.CeeServerUri.IsNullOrEmpty())
            {
                ceePreferredUri = _options.CeeServerUri;
                ceeUris = new[] { _options.CeeServerUri };
            }

            existingCee.IntersectWith(ceeUris);
            if (existingCee.Count > 0)
            {
                Log.Info("The CEE server is already registered.");
                return false;
            }

            // Only the single preferred URI is added, not every candidate.
            settings.cee_server_uris.Add(ceePreferredUri);
                
            Log.Debug("New list of CEE Servers:");
            foreach (var uri in settings.cee_server_uris)
            {
                Log.Debug(" CEE URI: {0}", uri);
            }

            return true;
        }

        /// <summary>
        /// Turns on Debug and Trace for the first logging rule that writes to a console target;
        /// without such a rule nothing changes.
        /// </summary>
        private static void MakeConsoleOutputVerbose()
        {
            var rule = NLog.LogManager.Configuration.LoggingRules.FirstOrDefault(r => r.Targets.OfType<ConsoleTarget>().Any() || r.Targets.OfType<ColoredConsoleTarget>().Any());
            if (rule != null)
            {
                rule.EnableLoggingForLevel(LogLevel.Debug);
                rule.EnableLoggingForLevel(LogLevel.Trace);
                // Needed so loggers that already exist, such as the static Log fields, pick up the
                // changed rule.
                LogManager.ReconfigExistingLoggers();
            }
        }

        /// <summary>
        /// Treats two URIs as equal when they are equal without case after the path and query are
        /// cleared. GetHashCode lowercases the same trimmed form so equal strings hash alike.
        /// UriBuilder throws on a string it cannot parse, such as a malformed --cee-server-uri.
        /// </summary>
        private class CeeUriComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                return TrimPathAndQuery(x).EqualsNoCase(TrimPathAndQuery(y));
            }

            public int GetHashCode(string obj)
            {
                return TrimPathAndQuery(obj).ToLowerInvariant().GetHashCode();
            }

            private static string TrimPathAndQuery(string x)
            {
                return new UriBuilder(x)
                {
                    Path = "",
                    Query = ""
                }.ToString();
            }
        }
    }
}
