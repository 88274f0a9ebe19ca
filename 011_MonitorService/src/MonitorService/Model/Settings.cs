/*
 * Names every configuration key as a public static string whose value is the text looked up in a
 * host's ini section; many keys are followed by a matching _DEFAULT field that the
 * MonitoredHostExtensions getters use when the key is absent. ConfigSetting attributes give a key
 * a description and an example, and Hint flags, which can be combined with |, tag keys further.
 * The fields are static and not readonly, so assigning one at runtime changes the key or default
 * seen by every later lookup; READ_OPTIMIZE_DEFAULT alone is a const.
 */
using System;
using System.Linq;
using MonitorService.Model.Utils;

namespace MonitorService.Model
{
    public class Settings
    {
        
        #region Nasuni
       

        /// <summary>
        /// The four archive keys share Hint.Hidden and have no paired default fields.
        /// </summary>
        [ConfigSetting(Description="If archiving is enabled.",Example="0"),Hint(Hint.Hidden)]
        public static string ARCHIVE_ENABLED = "ARCHIVE_ENABLED";
        [ConfigSetting(Description = "UNC path to archive directory", Example = "\\\\10.0.2.6\\logs\\service\\archive"), Hint(Hint.Hidden)]
        public static string ARCHIVE_PATH = "ARCHIVE_PATH";
        [ConfigSetting(Description = "Username name for access to archive path", Example = ""), Hint(Hint.Hidden)]
        public static string ARCHIVE_USERNAME = "ARCHIVE_USERNAME";
        [ConfigSetting(Description = "Password for access to archive path", Example = ""), Hint(Hint.Hidden)]
        public static string ARCHIVE_PASSWORD = "ARCHIVE_PASSWORD";

        /// <summary>
        /// Size keys take byte counts as text; the example here is about 20 MB.
        /// </summary>
        [ConfigSetting(Description = "Maximum log files folder size in bytes",Example = "21484440")]
        public static string MAX_LOCAL_FILES_SIZE = "MAX_LOCAL_FILES_SIZE";

        [ConfigSetting(Description="The port that the FPolicy server should listen on",Example = "9000"), Hint(Hint.NoRestart)]
        public static string FPOLICY_SERVER_PORT = "FPOLICY_SERVER_PORT";
        [ConfigSetting(Description = "Enable or disable FPolicy connection authentication", Example = "False"), Hint(Hint.NoRestart)]
        public static string FPOLICY_SERVER_AUTH = "FPOLICY_SERVER_AUTH";
        [ConfigSetting(Description = "The file name of the server certificate to use to connect to the host appliances, including the full path to the file", Example = "~/fpolicy.cer"), Hint(Hint.NoRestart)]
        public static string FPOLICY_SERVER_CERTIFICATE = "FPOLICY_SERVER_CERTIFICATE";
        [ConfigSetting(Description = "The file name of the server key file to use to connect to the host appliance eg.Nasuni", Example = "~/fpolicy.key"), Hint(Hint.NoRestart)]
        public static string FPOLICY_SERVER_KEY = "FPOLICY_SERVER_KEY";
        /// <summary>
        /// The Hint here combines NoRestart with Encrypted; a value stored this way can be read
        /// with ParamsDictionary.GetEncryptedValue, which returns the raw text when it cannot be
        /// unprotected.
        /// </summary>
        [ConfigSetting(Description = "The key file password to use to connect to the host appliance eg.Nasuni", Example = "secret"), Hint(Hint.NoRestart | Hint.Encrypted)]
        public static string FPOLICY_SERVER_KEY_PASSWORD = "FPOLICY_SERVER_KEY_PASSWORD";
        [ConfigSetting(Description = "The file name of the Nasuni appliance client certificate to use to authenticate the client ( appliance ) and establish an encrypted connection to the TLS/SSL port 15000, including the full path to the file", Example = "~/nasunifilerclient2015.cer"), Hint(Hint.NoRestart)]
        public static string FPOLICY_CLIENT_CERTIFICATE = "FPOLICY_CLIENT_CERTIFICATE";
        [ConfigSetting(Description = "The file managed appliance IP addresses to limit appliance access to port 15000", Example = "10.0.2.12,10.0.2.13"), Hint(Hint.NoRestart)]
        public static string FPOLICY_IP_WHITELIST = "FPOLICY_IP_WHITELIST";
        /// <summary>
        /// The description says 0 disables the check; the example 10737418240 is 10 × 1024³ bytes,
        /// the 10 GB the description recommends, and the warning example below is higher, at about
        /// 13.75 × 1024³.
        /// </summary>
        [ConfigSetting(Description="Frees the log files folder to be at least above this size, 0 is disabled, other values are in bytes. 10GB recommanded.",Example = "10737418240")]
        public static string MIN_LOCAL_FREE_SPACE = "MIN_LOCAL_FREE_SPACE";
        [ConfigSetting(Description = "See set minumum free space. This will raise a warning event", Example = "14763950080")]
        public static string MIN_LOCAL_FREE_SPACE_WARNING = "MIN_LOCAL_FREE_SPACE_WARNING";
        [ConfigSetting(Description = "If CEE-VCAPs events available. Requires restart on change", Example = "True"), Hint(Hint.NoRestart)]
        public static string CEE_VCAPS_ENABLED = "CEE_VCAPS_ENABLED";
        /// <summary>
        /// Per its description, the interval is counted in whole seconds with 1 as the lowest
        /// value.
        /// </summary>
        [ConfigSetting(Description="Number of seconds between the monitored events be aggregated and sent to the service. 1 is minimum value",Example = "1"), Hint(Hint.NoRestart)]
        public static string CEE_VCAPS_FEED_INTERVAL = "CEE_VCAPS_FEED_INTERVAL";
        [ConfigSetting(Description = "maximum number of events in the buffer", Example = "1000"), Hint(Hint.NoRestart)]
        public static string CEE_VCAPS_MAX_EVENTS = "CEE_VCAPS_MAX_EVENTS";

        public static bool IsCeeVersionSupported(Version v)
        {
            return (v.CompareTo(new Version(8, 4, 2, 0)) < 0)
                 || (v.CompareTo(new Version(8, 5, 1, 0)) > 0);
        }

        #endregion

        #region MonitoredHost

        /// <summary>
        /// CreateFromIniFile reads HOST and ID into HostName and Id by exact key match and also
        /// copies them into the host's parameters, like every other key.
        /// </summary>
        [ConfigSetting(Description="Name or IP address (Hostname)",Example = "10.0.20.113")]
        public static string HOST = "HOST";
        [ConfigSetting(Description="Identifier for the host, must be unique within the service",Example = "1")]
        public static string ID = "ID";
       
        /// <summary>
        /// RECORD_READS_DEFAULT is true although the example shows False, so reads are recorded
        /// when the key is absent.
        /// </summary>
        [ConfigSetting(Description = "Monitor the Reads operation, will aggregate a bulk of events", Example = "False"), Hint(Hint.NoRestart)]
        public static string RECORD_READS = "RECORD_READS";

        public static bool RECORD_READS_DEFAULT = true;

        /// <summary>
        /// INCPATH, EXCPATH, EXCSIDS, EXCEXTS and ACCESS_ZONES are all split on ';' by their
        /// getters, while OPERATIONS is split on ','.
        /// </summary>
        [ConfigSetting( Description="Monitoring inclusion paths separated by ; not including share name. Leave blank for all paths on share.",Example = ""), Hint(Hint.NoRestart)]
        public static string INCPATH = "INCPATH";

        [ConfigSetting(Description="Paths to exclude from monitoring separated by ; Not including share name",Example = "/excluded"), Hint(Hint.NoRestart)]
        public static string EXCPATH = "EXCPATH";

        [ConfigSetting(Description="Exclude events by the users or groups SID separated by ;",Example = "S-1-5-21-1270584432-154105469-2740413992-500"), Hint(Hint.NoRestart)]
        public static string EXCSIDS = "EXCSIDS";

        [ConfigSetting(Description="Extensions to exclude separated by ; No dot needed.",Example = "mp3;tmp;obj"), Hint(Hint.NoRestart)]
        public static string EXCEXTS = "EXCEXTS";

        [ConfigSetting(Description="Zones ( applicable for EMC Celerra / Isilon) to monitor, leave blank for all. Seperated by ;",Example = ""), Hint(Hint.NoRestart)]
        public static string ACCESS_ZONES = "ACCESS_ZONES";

        /// <summary>
        /// GetReadOptimize passes a literal false as its fallback, which equals this const.
        /// </summary>
        [ConfigSetting(Description = "application level optimization for Read operations", Example = "True"), Hint(Hint.NoRestart)]
        public static string READ_OPTIMIZE = "READ_OPTIMIZE";
        public const bool READ_OPTIMIZE_DEFAULT = false;

        /// <summary>
        /// When the key is absent this falls back to true, so the C segment is added unless the key
        /// turns it off.
        /// </summary>
        [ConfigSetting(Description="Add the C: of paths from reported file paths, \\\\host\\share\\f  => \\\\host\\share\\C\\f",Example = "True"), Hint(Hint.NoRestart)]
        public static string ADD_C_TO_FILEPATH = "ADD_C_TO_FILEPATH";
        public static bool ADD_C_TO_FILEPATH_DEFAULT = true;

        /// <summary>
        /// Read by GetAddFileHeadser; an absent key means no header.
        /// </summary>
        [ConfigSetting(Description = "Add file header to log file", Example = "False"), Hint(Hint.NoRestart)]
        public static string LOG_FILE_HEADER = "LOG_FILE_HEADER";
        public static bool LOG_FILE_HEADER_DEFAULT = false;

        /// <summary>
        /// Retention is parsed as an unsigned integer, so negative day counts cannot be expressed;
        /// the SA and SI retention defaults are both 10.
        /// </summary>
        [ConfigSetting(Description="Days of logs to retain, used with Archive=True",Example = "C:\\Logs\\log1.csv"), Hint(Hint.NoRestart)]
        public static string DAYS_TO_RETAIN_LOG = "DAYS_TO_RETAIN_LOG";
        public static uint DAYS_TO_RETAIN_LOG_DEFAULT = 10;

        /// <summary>
        /// The SI keys mirror the SA ones but carry no ConfigSetting attribute.
        /// </summary>
        public static string DAYS_TO_RETAIN_LOG_SI = "DAYS_TO_RETAIN_LOG_SI";
        public static uint DAYS_TO_RETAIN_LOG_SI_DEFAULT = 10;

        /// <summary>
        /// A non-empty LOG_FILE is what HasSA checks, so this key alone turns on the SA file
        /// output; LOG_FILE_SI does the same for the SI output through HasSI.
        /// </summary>
        [ConfigSetting(Description="File path for SA log file for this host",Example = "C:\\Logs\\log1.csv"), Hint(Hint.NoRestart)]
        public static string LOG_FILE = "LOG_FILE";
        public static string LOG_FILE_SI = "LOG_FILE_SI";

        [ConfigSetting(Description = "Replace drive letter with UNC path. E.g C:\\Data\\file.txt => \\\\server\\Data\\file.txt", Example = "False"), Hint(Hint.NoRestart)]
        public static string REPORT_UNC_PATH = "REPORT_UNC_PATH";
        public static bool REPORT_UNC_PATH_DEFAULT = false;

        /// <summary>
        /// The fallback is false, so SIDs are reported unless this key is set.
        /// </summary>
        [ConfigSetting(Description = "Replace reported user SID with username. Requires PermissionsCacheTimeoutMin to be > 0", Example = "False"), Hint(Hint.NoRestart)]
        public static string REPORT_USRNAME = "REPORT_USRNAME";
        public static bool REPORT_USRNAME_DEFAULT = false;

        /// <summary>
        /// A non-empty SYSLOGBULK makes CreateFromIniFile add the bulk syslog output, and
        /// SYSLOGNOTIFY below does the same for the notify output.
        /// </summary>
        [ConfigSetting(Description="Syslog destination of SA log information. Example text: Hostname= $(HOST) EventTime=$(DATETIME) DestinationFilename=$(FILE) Action=$(OPERATION) UserName=$(USERNAME) UserGroupSID=$(USERSID) Extention=$(EXT) ProcessName=$(PROCESS) DestinationGroup=$(PROTOCOL) SourceTransACL=$(PERMISSION) SourceType=$(TYPE).",Example = "10.0.2.140"), Hint(Hint.NoRestart)]
        public static string SYSLOGBULK = "SYSLOGBULK";
        [ConfigSetting(Description="Syslog protocol ( TCP, UDP, CEF) for Syslog destination",Example = "TCP"), Hint(Hint.NoRestart)]
        public static string SYSLOG_PROTOCOL = "SYSLOG_PROTOCOL";       
        [ConfigSetting( Description="Syslog template for bulk upload",Example = ""), Hint(Hint.NoRestart | Hint.Hidden)]
        public static string SYSLOG_MESSAGE_SEPARATOR = "SYSLOG_MESSAGE_SEPARATOR";

        [ConfigSetting( Description="Syslog destination of SI log information.",Example = "10.0.2.140"), Hint(Hint.NoRestart)]
        public static string SYSLOGNOTIFY = "SYSLOGNOTIFY";
        /// <summary>
        /// Read by GetSyslogTemplate with an empty fallback.
        /// </summary>
        [ConfigSetting(Description="Syslog template for notify upload",Example = ""), Hint(Hint.NoRestart | Hint.Hidden)]
        public static string SYSLOG_TEMPLATE_TEXT = "SYSLOG_TEMPLATE_TEXT";
        
        [ConfigSetting(Description = "Use microseconds timestamps (.172), windows timestamp do not appliable. Only used for local device", Example = "False"), Hint(Hint.NoRestart)]
        public static string USE_MILLISECONDS_TIMESTAMP = "USE_MILLISECONDS_TIMESTAMP";
        public static bool USE_MILLISECONDS_TIMESTAMP_DEFAULT = false;

        /// <summary>
        /// Volume inclusion and exclusion keys, each paired with an empty-string default and no
        /// ConfigSetting attribute.
        /// </summary>
        public static string INC_VOLUMES = "INC_VOLUMES";
        public static string INC_VOLUMES_DEFAULT="";
        public static string EXC_VOLUMES = "EXC_VOLUMES";
        public static string EXC_VOLUMES_DEFAULT = "";
        
        /// <summary>
        /// AMQP connection keys, each followed by its fallback where one exists: port 5671, vhost
        /// "/", routing "q1" and an empty exchange, with username and password defaults alongside.
        /// </summary>
        public static string AMQP_PORT = "AMQP_PORT";
        public static int AMQP_PORT_DEFAULT = 5671;
        public static string AMQP_USERNAME = "AMQP_USERNAME";
        public static string AMQP_USERNAME_DEFAULT = "guest";
        public static string AMQP_USERPASSOWRD = "AMQP_USERPASSOWRD";
        public static string AMQP_USERPASSOWRD_DEFAULT = "guest";

        public static string AMQP_SERVER_KEY_CERT_FILE = "AMQP_SERVER_KEY_CERT_FILE";

        public static string AMQP_SERVER_KEY_CERT_FILE_BLOB = "AMQP_SERVER_KEY_CERT_FILE_BLOB";
        public static string AMQP_SERVER_KEY_CERT_FILE_BLOB_DEFAULT = "";
        
        public static string AMQP_SERVER_KEY_CERT_FILE_PASSWORD = "AMQP_SERVER_KEY_CERT_FILE_PASSWORD";
        public static string AMQP_SERVER_KEY_CERT_FILE_PASSWORD_DEFAULT = "";

        /// <summary>
        /// The field names differ from the key text: NASUNI_API_KEY_NAME looks up LOGIN_USERNAME
        /// and NASUNI_API_KEY_PASSWORD looks up LOGIN_PASSWORD, so the ini section must use those
        /// names.
        /// </summary>
        public static string NASUNI_API_KEY_NAME = "LOGIN_USERNAME";
        public static string NASUNI_API_KEY_PASSWORD = "LOGIN_PASSWORD";

        public static string NASUNI_USE_SELF_SIGNED_AMQP_CERTIFICATE = "NASUNI_USE_SELF_SIGNED_AMQP_CERTIFICATE";
        public static bool NASUNI_USE_SELF_SIGNED_AMQP_CERTIFICATE_DEFAULT = true;
        public static string AMQP_EXCHANGE = "AMQP_EXCHANGE";
        public static string AMQP_EXCHANGE_DEFAULT = "";
        public static string AMQP_ROUTING = "AMQP_ROUTING";
        public static string AMQP_ROUTING_DEFAULT = @"q1";
        public static string AMQP_VHOST = "AMQP_VHOST";
        public static string AMQP_VHOST_DEFAULT = @"/";

        /// <summary>
        /// The key looked up is API_PROTOCOL; GetNasuniApiProtocol falls back to Https when it is
        /// absent.
        /// </summary>
        public static string NASUNI_API_PROTOCOL="API_PROTOCOL";

        /// <summary>
        /// Hostname verification stays on unless this key is set to false.
        /// </summary>
        public static string API_HOSTNAME_VERIFICATION = "API_HOSTNAME_VERIFICATION";
        public static bool API_HOSTNAME_VERIFICATION_DEFAULT = true;

        /// <summary>
        /// Stored on one line with escaped line breaks, which GetApiCertificateString expands;
        /// empty by default.
        /// </summary>
        public static string API_CACERTS = "API_CACERTS";
        public static string API_CACERTS_DEFAULT = "";

        /// <summary>
        /// Every RECORD_* default below starts as true. GetRecordEvent chooses among these flags,
        /// and only the file side has an update flag, while reads rely on the file-level
        /// RECORD_READS alone.
        /// </summary>
        public static string RECORD_CREATES = "RECORD_CREATES";
        public static bool RECORD_CREATES_DEFAULT=true;
        public static string RECORD_DIR_CREATES = "RECORD_DIR_CREATES";
        public static bool RECORD_DIR_CREATES_DEFAULT =true;
        public static string RECORD_DELETES = "RECORD_DELETES";
        public static bool RECORD_DELETES_DEFAULT =true;
        public static string RECORD_DIR_DELETES = "RECORD_DIR_DELETES";
        public static bool RECORD_DIR_DELETES_DEFAULT =true;
        public static string RECORD_RENAMES = "RECORD_RENAMES";
        public static bool RECORD_RENAMES_DEFAULT =true;
        public static string RECORD_DIR_RENAMES = "RECORD_DIR_RENAMES";
        public static bool RECORD_DIR_RENAMES_DEFAULT =true;
        public static string RECORD_UPDATES = "RECORD_UPDATES";
        public static bool RECORD_UPDATES_DEFAULT =true;
        public static string RECORD_PERM_CHANGES = "RECORD_PERM_CHANGES";
        public static bool RECORD_PERM_CHANGES_DEFAULT =true;
        public static string RECORD_DIR_PERM_CHANGES = "RECORD_DIR_PERM_CHANGES";
        public static bool RECORD_DIR_PERM_CHANGES_DEFAULT = true;

        /// <summary>
        /// An absent key leaves filtering on.
        /// </summary>
        [ConfigSetting(Description = "Temorary file filtering for Microsoft Office", Example = "True"), Hint(Hint.NoRestart)]
        public static string OFFICE_TEMP_FILE_FILTERING = "OFFICE_TEMP_FILE_FILTERING";
        public static bool OFFICE_TEMP_FILE_FILTERING_DEFAULT = true;

        /// <summary>
        /// Constant parameter.
        /// </summary>
        public static string HEADER_HOST_ID = "HOST_ID";
        /// <summary>
        /// Constant parameter.
        /// </summary>
        public static string PARAM_SHARE_NAME = "SHARE_NAME";

        public static string MONITOR_ALLOWED = "MONITOR_ALLOWED";
        public static bool MONITOR_ALLOWED_DEFAULT = true;
        public static string MONITOR_DENIED = "MONITOR_DENIED";
        public static bool MONITOR_FAILED_DEFAULT = true;
        /// <summary>
        /// A comma-separated list that GetSharePointOperations trims and parses item by item,
        /// dropping any item it cannot parse; it has no paired default field.
        /// </summary>
        public static string OPERATIONS = "OPERATIONS";
        #endregion
    }
}
