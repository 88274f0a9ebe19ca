/*
 * Turns a monitored host's flat string parameters into typed options and builds the host itself
 * from one ini section. MonitoredHostExtensions reads each option from IMonitoredHost.Parameters
 * on every call and falls back to a default from Settings when the key is absent, so these methods
 * keep no state of their own. MonitoredHost.CreateFromIniFile copies the section into its
 * ParamsDictionary first and only then asks the same extensions which outputs to create, so those
 * two steps must stay in that order. Dispose releases the outputs the host owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MonitorService.Model.Output;
using System.Net;
using MonitorService.Model.SharePointTypes;
using System.Net.NetworkInformation;
using MonitorService.Model.Utils;

namespace MonitorService.Model
{
    public static class MonitoredHostExtensions
    {
        /// <summary>
        /// String.Split on the empty fallback returns one empty element, so an unset key gives a
        /// list holding a single empty string rather than an empty list; "a;b" gives "a" and "b",
        /// and a trailing ';' adds an empty entry. The four list getters below behave the same way.
        /// </summary>
        public static List<string> GetExcludePaths(this IMonitoredHost host)
        {
            return host.Parameters.GetValueOrDefault(Settings.EXCPATH, "").Split(';').ToList();
        }

        public static List<string> GetIncludePaths(this IMonitoredHost host)
        {
            return host.Parameters.GetValueOrDefault(Settings.INCPATH, "").Split(';').ToList();
        }

        public static List<string> GetExcludeSIDs(this IMonitoredHost host)
        {
            return host.Parameters.GetValueOrDefault(Settings.EXCSIDS, "").Split(';').ToList();
        }
        public static List<string> GetExcludeExtentions(this IMonitoredHost host)
        {
            return host.Parameters.GetValueOrDefault(Settings.EXCEXTS, "").Split(';').ToList();
        }
        public static List<string> GetAccessZones(this IMonitoredHost host)
        {
            return host.Parameters.GetValueOrDefault(Settings.ACCESS_ZONES, "").Split(';').ToList();
        }

        /// <summary>
        /// Unlike the path lists, this one is split on commas and each item is trimmed; each item
        /// then goes through EnumExtentions.TryParse35, and any item it rejects is dropped without
        /// error. For "A, B ,x" the candidates are "A", "B" and "x", and only the ones TryParse35
        /// accepts reach the result.
        /// </summary>
        public static List<SPAuditEventType> GetSharePointOperations(this IMonitoredHost host)
        {
            string[] s = host.Parameters.GetValueOrDefault(Settings.OPERATIONS, "").Split(',').Select(v => v.Trim()).ToArray();
            List<SPAuditEventType> ret = new List<SPAuditEventType>();
            foreach (var item in s)
            {
                SPAuditEventType t;

                if (EnumExtentions.TryParse35(item, out t))
                {
                    ret.Add(t);
                }
            }
            return ret;
        }

        /// <summary>
        /// Each RECORD_* getter pairs one key with its _DEFAULT field in Settings; those defaults
        /// are all initialised to true, so an event kind is recorded unless its key says otherwise.
        /// </summary>
        public static bool GetRecordReads(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.RECORD_READS, Settings.RECORD_READS_DEFAULT);
        }

        public static bool GetRecordCreates(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.RECORD_CREATES, Settings.RECORD_CREATES_DEFAULT);
        }
        public static bool GetRecordDirCreates(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.RECORD_DIR_CREATES, Settings.RECORD_DIR_CREATES_DEFAULT);
        }

        public static bool GetRecordDeletes(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.RECORD_DELETES, Settings.RECORD_DELETES_DEFAULT);
        }
        public static bool GetRecordDirDeletes(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.RECORD_DIR_DELETES, Settings.RECORD_DIR_DELETES_DEFAULT);
        }

        public static bool GetRecordRenames(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.RECORD_RENAMES, Settings.RECORD_RENAMES_DEFAULT);
        }
        public static bool GetRecordDirRenames(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.RECORD_DIR_RENAMES, Settings.RECORD_DIR_RENAMES_DEFAULT);
        }

        public static bool GetRecordUpdates(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.RECORD_UPDATES, Settings.RECORD_UPDATES_DEFAULT);
        }

        public static bool GetRecordPermChanges(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.RECORD_PERM_CHANGES, Settings.RECORD_PERM_CHANGES_DEFAULT);
        }
        public static bool GetRecordDirPermChanges(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.RECORD_DIR_PERM_CHANGES, Settings.RECORD_DIR_PERM_CHANGES_DEFAULT);
        }

        /// <summary>
        /// Chooses the RECORD_* flag that matches the operation and the object kind. Files map six
        /// operations, but folders have no Read or Update flag, so a folder Read falls through to
        /// break and returns false. The same happens for any operation not listed and for any type
        /// other than File or Folder.
        /// </summary>
        public static bool GetRecordEvent(this IMonitoredHost host, Operation op, ObjectType type)
        {
            switch (type)
            {
                case ObjectType.File:
                    switch (op)
                    {
                        case Operation.Add: return host.GetRecordCreates();
                        case Operation.Delete: return host.GetRecordDeletes();
                        case Operation.Read: return host.GetRecordReads();
                        case Operation.Rename: return host.GetRecordRenames();
                        case Operation.Update: return host.GetRecordUpdates();
                        case Operation.PermissionChange: return host.GetRecordPermChanges();
                    }
                    break;
                case ObjectType.Folder:
                    switch (op)
                    {
                        case Operation.Add: return host.GetRecordDirCreates();
                        case Operation.Delete: return host.GetRecordDirDeletes();
                        case Operation.Rename: return host.GetRecordDirRenames();
                        case Operation.PermissionChange: return host.GetRecordDirPermChanges();
                    }
                    break;
                default: break;
            }
            return false;
        }

        /// <summary>
        /// An absent key reads as false.
        /// </summary>
        public static bool GetReadOptimize(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.READ_OPTIMIZE, false);
        }

        public static bool GetAddCToPaths(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.ADD_C_TO_FILEPATH, Settings.ADD_C_TO_FILEPATH_DEFAULT);
        }
        public static bool GetAddFileHeadser(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.LOG_FILE_HEADER, Settings.LOG_FILE_HEADER_DEFAULT);
        }
        /// <summary>
        /// Retention counts are read as unsigned integers; both the SA and SI values fall back to
        /// the 10 days set in Settings.
        /// </summary>
        public static uint GetDaysToRetain(this IMonitoredHost host)
        {
            return host.Parameters.GetUIntValueOrDefault(Settings.DAYS_TO_RETAIN_LOG, Settings.DAYS_TO_RETAIN_LOG_DEFAULT);
        }

        public static uint GetDaysToRetainSI(this IMonitoredHost host)
        {
            return host.Parameters.GetUIntValueOrDefault(Settings.DAYS_TO_RETAIN_LOG_SI, Settings.DAYS_TO_RETAIN_LOG_SI_DEFAULT);
        }

        /// <summary>
        /// HasSA tests this value, so leaving LOG_FILE unset disables the SA file output.
        /// </summary>
        public static string GetFilePath(this IMonitoredHost host)
        {
            return host.Parameters.GetValueOrDefault(Settings.LOG_FILE, "");
        }
        /// <summary>
        /// HasSI tests this value in the same way for the SI output.
        /// </summary>
        public static string GetFilePathSI(this IMonitoredHost host)
        {
            return host.Parameters.GetValueOrDefault(Settings.LOG_FILE_SI, "");
        }

        public static bool GetReportUNCPaths(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.REPORT_UNC_PATH, Settings.REPORT_UNC_PATH_DEFAULT);
        }

        public static bool GetReportUserName(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.REPORT_USRNAME, Settings.REPORT_USRNAME_DEFAULT);
        }

        public static bool GetFilterOfficeActivity(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.OFFICE_TEMP_FILE_FILTERING, Settings.OFFICE_TEMP_FILE_FILTERING_DEFAULT);
        }


        public static string GetSyslogBulk(this IMonitoredHost host)
        {
            return host.Parameters.GetValueOrDefault(Settings.SYSLOGBULK, "");
        }

        public static string GetSyslogNotify(this IMonitoredHost host)
        {
            return host.Parameters.GetValueOrDefault(Settings.SYSLOGNOTIFY, "");
        }

        public static string GetSyslogTemplate(this IMonitoredHost host)
        {
            return host.Parameters.GetValueOrDefault(Settings.SYSLOG_TEMPLATE_TEXT, "");
        }

        /// <summary>
        /// The four Has* checks decide which outputs CreateFromIniFile builds. A destination counts
        /// as configured when its string is neither null nor empty, so a value of only spaces still
        /// counts.
        /// </summary>
        public static bool HasSA(this IMonitoredHost host)
        {
            return !string.IsNullOrEmpty(host.GetFilePath());
        }

        public static bool HasSI(this IMonitoredHost host)
        {
            return !string.IsNullOrEmpty(host.GetFilePathSI());
        }

        public static bool HasSyslogBulk(this IMonitoredHost host)
        {
            return !string.IsNullOrEmpty(host.GetSyslogBulk());
        }
        public static bool HasSyslogNotify(this IMonitoredHost host)
        {
            return !string.IsNullOrEmpty(host.GetSyslogNotify());
        }

        public static NasuniApiProtocol GetNasuniApiProtocol(this IMonitoredHost host)
        {
            // The fallback is the enum member's own name, "Https". Enum.Parse ignores case, so
            // "https" also works, but a name that matches no member throws ArgumentException to
            // the caller.
            string protocolstr = host.Parameters.GetValueOrDefault(Settings.NASUNI_API_PROTOCOL, NasuniApiProtocol.Https.ToString());
            return (NasuniApiProtocol)Enum.Parse(typeof(NasuniApiProtocol), protocolstr, true);
        }

        public static bool GetApiEnableHostVerfication(this IMonitoredHost host)
        {
            return host.Parameters.GetBoolValueOrDefault(Settings.API_HOSTNAME_VERIFICATION, Settings.API_HOSTNAME_VERIFICATION_DEFAULT);
        }

        public static string GetApiCertificateString(this IMonitoredHost host)
        {
            // The certificate is stored on one line with escaped breaks. Each two-character
            // sequence backslash-n becomes a real newline and each backslash-r sequence is
            // removed, so the text A\r\nB ends up as A and B on two lines.
            return host.Parameters.GetValueOrDefault(Settings.API_CACERTS, Settings.API_CACERTS_DEFAULT).Replace("\\n", "\n").Replace("\\r", "");
        }
    }


    /// <summary>
    /// Holds one host's identity, its raw parameters and the outputs its events are written to; the
    /// host owns those outputs and disposes of them in Dispose.
    /// </summary>
    public class MonitoredHost : IMonitoredHost, IDisposable
    {
        /// <summary>
        /// These identity strings start empty, but CreateFromIniFile sets HostName and Id to null
        /// when the section lacks HOST or ID.
        /// </summary>
        private string _hostName = "";
        private string _id="";
        private string _comment = "";

        private List<IOutput> _outputs = new List<IOutput>();
        /// <summary>
        /// Public as a field and also exposed through Parameters; CreateFromIniFile fills it
        /// directly with Put.
        /// </summary>
        public ParamsDictionary _parameters = new ParamsDictionary();
        private NetworkCredential _creds;
        private StorageDeviceType _hostType;
        private readonly DeviceSectionName _name;
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The section name alone decides Name and therefore IsEnabled; no parameters are loaded
        /// here.
        /// </summary>
        public MonitoredHost(string iniSection)
        {
            _name = new DeviceSectionName(iniSection);            
        }
        /// <summary>
        /// Builds a host from one ini section in three steps: identity first, then every key copied
        /// into the parameters, then outputs chosen from those parameters. HasSA, HasSI and both
        /// syslog checks read Parameters, so running them before the copy would make each of them
        /// false.
        /// </summary>
        public static MonitoredHost CreateFromIniFile(string iniSection, IIniFile file)
        {
            MonitoredHost ret = new MonitoredHost(iniSection);

            Dictionary<string, string> sec = file.GetSection(iniSection);

            // FirstOrDefault on a dictionary yields a default KeyValuePair when nothing matches,
            // so a section without HOST leaves HostName null, and the same holds for ID below. The
            // == comparison matches keys exactly, including case.
            ret.HostName = sec.FirstOrDefault(o => o.Key == Settings.HOST).Value;
            ret.HostType = StorageDeviceTypes.GetDeviceTypeFromSectionName(iniSection);
            ret.Id = sec.FirstOrDefault(o => o.Key == Settings.ID).Value;
            // Every entry, including HOST and ID, also goes into the parameters, so the extension
            // getters can read any key from the section.
            foreach (KeyValuePair<string, string> kp in sec)
            {
                ret._parameters.Put(kp.Key, kp.Value);
            }
            Log.Trace("{0} HasSA {1} HasSI {2} HasSyslogBulk {3} HasSyslogNotify {4}",
                ret.HostName, ret.HasSA(), ret.HasSI(), ret.HasSyslogBulk(), ret.HasSyslogNotify());
            // Outputs are appended in a fixed order: SA file, SI file, syslog bulk, then syslog
            // notify. Each is created only when its destination is set, so a section that sets
            // none yields a host with zero outputs.
            if (ret.HasSA())
            {
                    ret.Outputs.Add(MonitorService.Model.Output.TsvFileOutput.CreateSA(ret));

            }
            if (ret.HasSI())
            {
                ret.Outputs.Add(MonitorService.Model.Output.TsvFileOutput.CreateSI(ret));
            }

            if (ret.HasSyslogBulk())
            {
                ret.Outputs.Add(MonitorService.Model.Output.SyslogOutput.CreateBulk(ret));
            }
            if (ret.HasSyslogNotify())
            {
                ret.Outputs.Add(MonitorService.Model.Output.SyslogOutput.CreateNotify(ret));
            }

            Log.Trace("Total outputs {0}",ret.Outputs.Count);
            return ret;
        }

        public DeviceSectionName Name
        {
            get
            {
                return _name;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return Name.IsEnabled;
            }
        }

        /// <summary>
        /// Disposes the outputs in list order and then empties the list, so a second Dispose finds
        /// nothing left to release.
        /// </summary>
        public void Dispose()
        {
                foreach (var output in Outputs)
                {
                    output.Dispose();
                }
                Outputs.Clear();
        }

        #region IMonitoredHost interface
        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
            }
        }

        public System.Net.NetworkCredential Credential
        {
            get
            {
                return _creds;
            }
            set
            {
                _creds = value;
            }
        }

        public string HostName
        {
            get
            {
                return _hostName;
            }
            set
            {
                _hostName = value;
            }
        }

        public StorageDeviceType HostType
        {
            get
            {
                return _hostType;
            }
            set
            {
                _hostType = value;
            }
        }

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy; CreateFromIniFile and Dispose change the
        /// host's outputs through it.
        /// </summary>
        public IList<IOutput> Outputs
        {
            get
            {
                return _outputs;
            }
        }

        /// <summary>
        /// Exposes the same ParamsDictionary as _parameters, typed as the interface.
        /// </summary>
        public IParamsDictionary Parameters
        {
            get
            {
                return _parameters;
            }
        }

        #endregion
    }
}
