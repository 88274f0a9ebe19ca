using System;
using System.Collections.Generic;
using System.Linq;
using IO.Swagger.Model;
using Configuration.Utils;
using Configuration.Monitor;
using Dalsanor.Common;
using Newtonsoft.Json;
using System.Collections;
using IO.Swagger.Api;
using System.IO;
using System.Security.Cryptography;
using NLog;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using MonitorService.Model.Filters;
using MonitorService.Model;
using MonitorService.Model.Utils;
using System.Threading;

namespace NasuniMonitor
{
    /// <summary>
    /// Per-filer state: reads system info and volumes through the management API, pushes the AMQP
    /// destination and per-volume auditing config, and maps event paths to local or UNC form.
    /// </summary>
    public class Filer : IDisposable
    {
        static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The constructor runs the full initialization under the lock. Any exception is logged
        /// inside InitializeInternal and never thrown, so a failed filer is still constructed with
        /// Initialized false.
        /// </summary>
        public Filer(GlobalSettings settings, IDefaultApi api, IMonitoredHost host)
        {
            GlobalSettings = settings;
            Options = host;
            Api = api;
            Initialize();
        }

        internal bool CheckAddress(string tag)
        {
            // SysInfo is null until QuerySysInfo succeeds, so calling this on a filer whose
            // initialization failed throws.
            foreach (var i in SysInfo.IpList)
            {
                if (i == tag)
                    return true;
            }
            Log.Trace("Address {0} doesn't belong to filer {1}", tag, SysInfo.Hostname);
            return false;
        }

        private void InitApi(IDefaultApi api)
        {
            Api = api;
            Api.Configuration.Username = ApiKey;
            Api.Configuration.Password = ApiKeyPassword;
            // The host id header is added to every request this API client sends, so the filer can
            // be told apart when several share one service.
            Api.Configuration.AddDefaultHeader(Settings.HEADER_HOST_ID, Id);
            Log.Trace("Api key: {0}.{1}", Api.Configuration.Username, "*");
        }

        public static string MakeBaseApiUri(string hostname)
        {
            return "https://" + hostname + ":8443/api";
        }

        private void InitFiler()
        {
            // The order matters. Volumes must be known before the whitelist and blacklist are
            // built, and the AMQP destination named "ALBERO" is posted before the volume configs
            // that refer to it by that name.
            QuerySysInfo();
            QueryVolumes();
            SetupAmqpDestinationSettings();
            SetupVolumeAuditing();
        }

        public bool IncludeProtocol(string value)
        {
            return true;
        }

        HashSet<string> _incVolumes;
        public HashSet<string> IncVolumes
        {
            get
            {
                if (_incVolumes == null)
                {
                    // Empty entries are dropped, so a blank parameter leaves the set empty and
                    // counts as "no filter". The set is cached on first use, so parameter changes
                    // after that are not seen.
                    var values = Options.Parameters.GetArrayValue(Settings.INC_VOLUMES).Where(o => !o.IsNullOrEmpty()).ToArray();
                    _incVolumes = new HashSet<string>(values);
                }
                return _incVolumes;
            }
        }

        HashSet<string> _excVolumes;
        public HashSet<string> ExcVolumes
        {
            get
            {
                if (_excVolumes == null)
                {
                    var values = Options.Parameters.GetArrayValue(Settings.EXC_VOLUMES).Where(o => !o.IsNullOrEmpty()).ToArray();
                    _excVolumes = new HashSet<string>(values);
                }
                return _excVolumes;
            }
        }

        /// <summary>
        /// Precedence runs as follows. With no lists, every volume is taken. An included volume
        /// always wins, even when it is also excluded. When only an include list exists, any volume
        /// not on it is rejected. When an exclude list exists, any volume not on it is accepted,
        /// whether or not an include list is also set.
        /// </summary>
        public bool IncludeDataFromVolume(string vol)
        {
            if (IncVolumes.Count == 0 && ExcVolumes.Count == 0) return true;
            if (IncVolumes.Contains(vol)) return true;
            if (ExcVolumes.Contains(vol)) return false;
            if (ExcVolumes.Count == 0) return false;
            if (IncVolumes.Count > 0) return true;
            return true;
        }

        public bool CheckOperation(Operation op, ObjectType type)
        {
            return Options.GetRecordEvent(op, type);
        }

        List<string> GetWhitelist()
        {
            // Each configured path gets a trailing "*" so the filer treats it as a prefix pattern.
            // For example, "C:\vol1\docs" on volume "vol1" becomes "/docs*".
            return GlobalSettings.GetIncPathes(HostName).Select(o => ConvertPath(o, Volumes) + "*").ToList();
        }

        static string ConvertPath(string value, Volume[] volumes)
        {
            // Paths arrive in the "C:" form, which has "C:" standing for the filer root. A bare
            // "C:" maps to "/". Otherwise the drive is stripped, separators become "/", and the
            // first matching "/<volume name>" prefix is removed.
            if (value == "C:") return "/";
            if (value.StartsWith("C:")) value = value.Substring("C:".Length);
            value = value.Replace("\\", "/");
            foreach (var v in volumes)
            {
                var match = "/" + v.Name;
                if (value == match || value.StartsWith(match + "/"))
                {
                    // Only the leading "/<volume name>" segment is removed. A volume name that
                    // repeats deeper in the path is kept there.
                    value = value.Substring(match.Length);
                    break;
                }
            }
            Log.Trace("Converted path {0}", value);
            return value;
        }

        List<string> GetBlacklist()
        {
            var excPathes = GlobalSettings.GetExcPathes(HostName);
            var excExtensions = GlobalSettings.GetExcExtensions(HostName);
            var paths = excPathes.Select(o => ConvertPath(o, Volumes) + "*");
            // Extensions become suffix patterns. For example, ".tmp" becomes "*.tmp".
            var extensions = excExtensions.Select(o => "*" + o);
            return paths.Concat(extensions).ToList();
        }

        void SetupVolumeAuditing()
        {
            foreach (var v in Volumes)
            {
                // One config is posted per volume, including volumes that are disabled. A volume
                // that should not be audited is therefore switched off explicitly instead of
                // keeping its old settings.
                bool status = GlobalSettings.ShouldEnableAudit(HostName, v.Guid);
                Log.Info("{0} auditing for volume {1} ({2}) on filer {3}", status ? "Enabled" : "Disable", v.Name, v.Guid, HostName);
                var rr = GlobalSettings.RecordReads(HostName);
                var wr = GlobalSettings.RecordUpdates(HostName);
                var rnr = GlobalSettings.RecordRenames(HostName);
                var pr = GlobalSettings.RecordPermChanges(HostName);
                var dr = GlobalSettings.RecordDeletes(HostName);
                var cr = GlobalSettings.RecordCreates(HostName);
                Log.Info("Read {0}, Write {1}, Rename {2}, Permissions {3}, Delete {4}, Add {5} are set for volume {6} ({7}) on filer {8}",
                    rr, wr, rnr, pr, dr, cr, v.Name, v.Guid, HostName);
                var blacklist = GetBlacklist();
                // The whitelist-enabled flag is set only when at least one include path exists. An
                // empty whitelist therefore means "no restriction" rather than "match nothing".
                var whitelist = GetWhitelist();
                var config = new AuditingConfig(v.Guid, status ? "True" : "False", "True", DaysToRetainLog, "amqp", "ALBERO", blacklist, whitelist,
                                                "False", new List<string>(), new List<AuditingConfig.ProtocolWhitelistEnum>(),
                                                whitelist.Count == 0 ? "False" : "True",
                                                cr ? "True" : "False", dr ? "True" : "False",
                                                rnr ? "True" : "False", "False", pr ? "True" : "False", "False",
                                                wr ? "True" : "False", rr ? "True" : "False");
                var r = Api.VolumesAuditingPost(config);
                Log.Trace("New volume auditing config {0}", r.ToJson());
            }
        }

        public IDefaultApi Api { get; set; }

        /// <summary>
        /// The retention value is truncated to an int, so any fractional part is dropped.
        /// </summary>
        public int DaysToRetainLog => (int)Options.GetDaysToRetain();

        private void QuerySysInfo()
        {
            // The credentials are set again here because InitApi is not the only way into this
            // method's state. The values are the same ones InitApi sets.
            Api.Configuration.Username = ApiKey;
            Api.Configuration.Password = ApiKeyPassword;
            SysInfo = Api.SysinfoGet();
            Log.Debug(SysInfo);
        }

        private void QueryVolumes()
        {
            Volumes = Api.VolumesGet().ToArray();
            foreach (var v in Volumes)
            {
                Log.Debug(v);
            }
        }

        private void SetupAmqpDestinationSettings()
        {
            Log.Trace("Address {0}, Port {1}, Cert {2}, User {3}, Pwd {4}, Vhost {5}, Exchange {6}, Routing {7}",
                ComputerUtils.LocalIp4Address, AmqpPort, CaCertificatePem, AmqpUserName, "*", AmqpVHost, AmqpExchange, AmqpRouting);
            // The filer must reach this service at the local IPv4 address. The PEM CA certificate
            // is sent so the filer can verify the server certificate built from that CA.
            var config = new AMQPAuditDestination("ALBERO", ComputerUtils.LocalIp4Address, AmqpPort, CaCertificatePem, AmqpUserName,
                                                                                    AmqpUserPassword, AmqpVHost, AmqpExchange, AmqpRouting);
            Api.AuditDestinationsAmqpPost(config);
        }

        private void Init(IDefaultApi api)
        {
            InitApi(api);
            InitFiler();
        }

        public bool UseSelfSignedServerCertificate => Options.Parameters.GetBoolValueOrDefault(Settings.NASUNI_USE_SELF_SIGNED_AMQP_CERTIFICATE, Settings.NASUNI_USE_SELF_SIGNED_AMQP_CERTIFICATE_DEFAULT);

        public byte[] AmqpServerCertificateBlob => Convert.FromBase64String(Options.Parameters.GetValueOrDefault(Settings.AMQP_SERVER_KEY_CERT_FILE_BLOB, Settings.AMQP_SERVER_KEY_CERT_FILE_BLOB_DEFAULT));

        public string AmqpServerCertificatePassword => Options.Parameters.GetValueOrDefault(Settings.AMQP_SERVER_KEY_CERT_FILE_PASSWORD, Settings.AMQP_SERVER_KEY_CERT_FILE_PASSWORD_DEFAULT);

        X509Certificate2 _serverCertificate;

        public X509Certificate2 AmqpServerCertificate
        {
            get
            {
                if (_serverCertificate != null)
                    return _serverCertificate;
                // The server certificate on disk is reused only if it was signed by the current
                // CA. If the CA file was regenerated, the old certificate is replaced and
                // overwritten on disk.
                if (UseSelfSignedServerCertificate)
                {
                    var certPath = Path.Combine(ManagementConfig.IniFilePathWithoutFileName, @"Data\certserver.pfx");
                    if (File.Exists(certPath))
                    {
                        _serverCertificate = new X509Certificate2(certPath);
                        if (_serverCertificate.VerifySigned(CaCertificate) == false)
                        {
                            Log.Warn("Server certificate validation failed over CA. Generate new server certificate.");
                            _serverCertificate = null;
                        }
                        else
                            return _serverCertificate;
                    }
                    // The certificate is issued for the local IPv4 address. This has to match the
                    // address advertised in the AMQP destination, or the filer's TLS check fails.
                    _serverCertificate = CertificateUtils.CreateSignedServerCertificateWithPKI(CaCertificate, ComputerUtils.LocalIp4Address);
                    CertificateUtils.SaveToPFX(certPath, _serverCertificate);
                    return _serverCertificate;
                }
                else
                {
                    throw new NotImplementedException("Only self signed certificate is supported");
                }
            }
        }

        /// <summary>
        /// CRLF line endings are normalized to LF before the PEM is sent to the filer.
        /// </summary>
        public string CaCertificatePem => CertificateUtils.ExportToPEM(CaCertificate).Replace("\r\n", "\n");

        X509Certificate2 _caCertificate;

        public X509Certificate2 CaCertificate
        {
            get
            {
                if (UseSelfSignedServerCertificate)
                {
                    if (_caCertificate != null)
                        return _caCertificate;
                    var certPath = Path.Combine(ManagementConfig.IniFilePathWithoutFileName, @"Data\certca.pfx");
                    if (File.Exists(certPath))
                    {
                        // The CA is created once and kept in the Data folder. Deleting the file
                        // forces a new CA, and that in turn invalidates the existing server
                        // certificate.
                        return _caCertificate = new X509Certificate2(certPath);
                    }
                    else
                    {
                        _caCertificate = CertificateUtils.CreateCertificateAuthority();
                        CertificateUtils.SaveToPFX(certPath, _caCertificate);
                        return _caCertificate;
                    }
                }
                else
                {
                    throw new NotImplementedException("Only self signed certificate is supported");
                }
            }
        }

        public string AmqpUserName => Options.Parameters.GetValueOrDefault(Settings.AMQP_USERNAME, Settings.AMQP_USERNAME_DEFAULT);

        public string AmqpUserPassword
        {
            get
            {
                var password = Options.Parameters.GetEncryptedValue(Settings.AMQP_USERPASSOWRD);
                // An empty or missing stored password falls back to the default.
                if (string.IsNullOrEmpty(password))
                    return Settings.AMQP_USERPASSOWRD_DEFAULT;
                return password;
            }
        }

        public string Id => Options.Id;
        public string AmqpExchange => Options.Parameters.GetValueOrDefault(Settings.AMQP_EXCHANGE, Settings.AMQP_EXCHANGE_DEFAULT);

        public string AmqpRouting => Options.Parameters.GetValueOrDefault(Settings.AMQP_ROUTING, Settings.AMQP_ROUTING_DEFAULT);

        public string AmqpVHost => Options.Parameters.GetValueOrDefault(Settings.AMQP_VHOST, Settings.AMQP_VHOST_DEFAULT);

        public int AmqpPort => Options.Parameters.GetIntValueOrDefault(Settings.AMQP_PORT, Settings.AMQP_PORT_DEFAULT);

        public string HostName => Options.HostName;

        public string ApiKey => Options.Parameters.GetValueOrDefault(Settings.NASUNI_API_KEY_NAME, "");

        public string ApiKeyPassword => Options.Parameters.GetEncryptedValue(Settings.NASUNI_API_KEY_PASSWORD);

        public SysInfo SysInfo { get; private set; }

        public Volume[] Volumes { get; set; }

        public bool ReportUncPath => Options.GetReportUNCPaths();

        public bool ReportUserName => Options.GetReportUserName();

        public bool FilterOfficeActivity => Options.GetFilterOfficeActivity();

        public bool AddCToPath => Options.GetAddCToPaths();

        Dictionary<string, Volume> _volumesIds;

        public void AddVolume(Volume v)
        {
            if (_volumesIds == null)
                _volumesIds = new Dictionary<string, Volume>();
            // A later volume with the same Guid replaces the earlier one.
            _volumesIds[v.Guid] = v;
        }

        public bool HasVolume(string value)
        {
            if (_volumesIds == null)
            {
                // The list is filled lazily from the API on the first lookup if AddVolume has not
                // been called first. After that, volumes added on the filer are not seen.
                _volumesIds = Api.VolumesGet().ToDictionary(o => o.Guid);
            }
            return _volumesIds.ContainsKey(value);
        }

        public string MakeCPath(string path)
        {
            // A path already in the "C:\" form is returned unchanged. Otherwise, for example,
            // "/vol/a/b.txt" becomes "C:\vol\a\b.txt".
            if (path.StartsWith(@"C:\"))
                return path;
            path = path.TrimStart('\\', '/');
            path = path.Replace(@"/", @"\");
            return "C:\\" + path;
        }

        public string MakeUnixPath(string path)
        {
            var srcPath = path;
            if (path.IsNullOrEmpty()) return path;
            if (path.StartsWith(@"/")) return path;

            // For example, "C:\data\x" becomes "/data/x". A path that already starts with "/" is
            // returned as is.
            if (path.StartsWith(@"C:\"))
                path = path.Substring(@"C:\".Length);
            path = path.Replace(@"\", @"/");
            path = @"/" + path;
            Log.Debug("Convert '{0}' to '{1}'", srcPath, path);
            return path;
        }

        public string MakePath(string volume, string protocol, string path, bool addC)
        {
            if (path.IsNullOrEmpty()) return "";
            // With addC off, the raw event path is returned unchanged for every protocol.
            if (addC == false) return path;
            if (protocol == "AUDIT_PROTO_NFS")
            {
                // NFS events are mapped under the filer's "/mnt/<volume>/now" tree before the C:
                // conversion.
                return MakeCPath("/mnt/" + volume + "/now" + Event.FixNowBug(path));
            }
            if (protocol == "AUDIT_PROTO_CIFS")
            {
                foreach (var v in Volumes)
                {
                    if (v.Guid == volume)
                    {
                        return MakeCPath("/" + GetSharePath(v.Name) + Event.FixNowBug(path));
                    }
                }
            }
            // Unknown protocols, and CIFS events whose volume Guid is not in Volumes, keep their
            // raw path.
            return path;
        }

        public string MakeUncPath(string volume, string protocol, string path, out string share)
        {
            share = "";
            if (path.IsNullOrEmpty()) return "";

            if (!AccessPoints.ContainsKey(volume))
                return "";
            // Access points are ordered by mount point length. For NFS, the first one whose mount
            // point prefixes the path is used.
            foreach (var item in AccessPoints[volume])
            {
                var p = Event.ConvertProtocol(item.Value.Protocol);
                if (p == Event.ConvertProtocol(protocol))
                {
                    if (p == MonitorService.Model.Protocol.NFS)
                    {
                        if (!path.StartsWith(item.Value.MountPoint))
                            continue;
                        var sub = path.Substring(item.Value.MountPoint.Length);
                        if (!sub.StartsWith("/"))
                            sub = "/" + sub;
                        sub = item.Value.Name + sub;
                        share = item.Value.Name;
                        // For example, mount "/mnt/v" with share "s" turns path "/mnt/v/a/b" on
                        // host h into "\\h\s\a\b".
                        return (@"\\" + HostName + @"\" + sub).Replace("/", @"\");
                    }
                    if (p == MonitorService.Model.Protocol.CIFS)
                    {
                        share = item.Value.Name;
                        return (@"\\" + HostName + @"\" + share + path).Replace("/", @"\");
                    }
                }
            }
            return "";
        }

        Dictionary<string, SortedList<int, AccessPoint>> _accessPoints;
        Dictionary<string, SortedList<int, AccessPoint>> AccessPoints
        {
            get
            {
                if (_accessPoints == null)
                {
                    _accessPoints = new Dictionary<string, SortedList<int, AccessPoint>>();
                    foreach (var item in Api.VolumesAccessPointsGet())
                    {
                        Log.Debug("Found share: {0}", item.ToString());
                        if (!_accessPoints.ContainsKey(item.Volume))
                            _accessPoints[item.Volume] = new SortedList<int, AccessPoint>(new DuplicateKeyComparer<int>());
                        // The key is the mount point length, and DuplicateKeyComparer lets several
                        // access points share the same length.
                        _accessPoints[item.Volume].Add(item.MountPoint.Length, item);
                    }
                }
                return _accessPoints;
            }
        }

        Dictionary<string, NetworkShares.SHARE_INFO_2> _shareInfo;

        Dictionary<string, NetworkShares.SHARE_INFO_2> ShareInfo
        {
            get
            {
                if (_shareInfo == null)
                {
                    var shares = new NetworkShares();
                    // ToDictionary throws on duplicate share names. GetSharePath catches that and
                    // falls back to the name.
                    _shareInfo = shares.EnumNetShares2(HostName).ToDictionary(o => o.shi2_netname);
                }
                return _shareInfo;
            }
        }

        internal string GetSharePath(string name)
        {
            try
            {
                NetworkShares.SHARE_INFO_2 p;
                if (ShareInfo.TryGetValue(name, out p))
                {
                    // The share's local path is turned into Unix form so it can be joined with the
                    // event path in MakePath.
                    return MakeUnixPath(p.shi2_path);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to get share info for {0}. {1}", name, e.Message);
                return name;
            }
            return name;
        } 

        internal void DisableAuditing()
        {
            Log.Info("Disable auditing");
            if (Volumes == null) return;
            foreach (var v in Volumes)
            {
                try
                {
                    Log.Info("Disable auditing for volume {0} ({1}) on filer {2}", v.Name, v.Guid, HostName);
                    // Single empty-string lists are sent rather than empty lists when disabling
                    // auditing.
                    var blacklist = new List<string>() { "" };
                    var whitelist = new List<string>() { "" };
                    var config = new AuditingConfig(v.Guid, "False", "True", 1, "amqp", "ALBERO", blacklist, whitelist,
                                                    "False", new List<string>(), new List<AuditingConfig.ProtocolWhitelistEnum>()
                                                    , "False", "False", "False", "False", "False", "False", "False", "False", "False");
                    var r = Api.VolumesAuditingPost(config);
                    Log.Trace("New volume auditing config {0}", r.ToJson());
                }
                catch (Exception e)
                {
                    Log.Error("Failed to disable auditing for volume {0} ({1}) on filer {2}. {3}", v.Name, v.Guid, HostName, e.Message);
                }
            }
        }

        public GlobalSettings GlobalSettings { get; set; }

        public AuditingConfig[] AuditConfigs { get; private set; }

        public IList<IOutput> Outputs => Options.Outputs;

        public CompoundFilter<Event> CompoundFilter { get; private set; }

        IMonitoredHost Options { get; set; }

        readonly object _sync = new object();

        void InitializeInternal()
        {
            try
            {
                Log.Trace("Init filer {0} with {1} outputs", Options.HostName, Options.Outputs.Count);
                // Init runs before the share enumeration. A failure anywhere leaves _initialized
                // false, and the error is swallowed here.
                Init(Api);
                if (Options.GetFilterOfficeActivity() && CompoundFilter == null)
                {
                    Log.Info("Initialize office file filtering for {0}", Options.HostName);
                    CompoundFilter = new CompoundFilter<Event>(StorageDeviceType.Nasuni);
                }
                Log.Info("Enumerate shares on {0}", HostName);
                var st = new NetworkShares();
                foreach (var i in st.EnumNetShares2(HostName))
                {
                    Log.Info("Found share {0} {1} {2} {3} {4} {5} {6} {7}", i.shi2_type, i.shi2_netname, i.shi2_remark, i.shi2_permissions, i.shi2_path, "*", i.shi2_max_uses, i.shi2_current_uses);
                }
                // This is set only after every step succeeds. InitializeAsync can retry later,
                // because nothing else resets the cached state.
                _initialized = true;
                Log.Info("Filer {0} initialized", Options.HostName);
            }
            catch (Exception e)
            {
                Log.Error("Failed to initialize filer {0}", e.Message);
            }
        }

        public void Initialize()
        {
            lock (_sync)
            {
                InitializeInternal();
            }
        }

        public void InitializeAsync()
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                // If another initialization already holds the lock, this request is dropped
                // instead of queued, so concurrent retries collapse into one run.
                if (System.Threading.Monitor.TryEnter(_sync))
                {
                    try
                    {
                        InitializeInternal();
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(_sync);
                    }
                }
            });
        }

        bool _initialized;

        public bool Initialized
        {
            get
            {
                lock (_sync)
                {
                    return _initialized;
                }
            }
            private set
            {
                lock (_sync)
                {
                    // The setter ignores its value and only ever sets the flag to true.
                    _initialized = true;
                }
            }
        }

        public void Dispose()
        {
            Log.Debug("Dispose filer");
            // Auditing is turned off on the filer before the filter is released, so events stop
            // being sent for a filer that is no longer monitored.
            DisableAuditing();
            if (CompoundFilter != null)
            {
                CompoundFilter.Dispose();
                CompoundFilter = null;
            }
        }
    }
}
