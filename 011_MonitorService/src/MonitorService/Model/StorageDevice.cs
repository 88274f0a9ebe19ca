/*
 * Converts between INI sections and typed device objects. StorageDeviceTypes parses a section name
 * into a type, an id suffix and an enabled flag. DeviceSectionName wraps one such parse so that a
 * name can be compared, given a new id, or switched between enabled and disabled. StorageDevice
 * copies all of a section's keys into a case-insensitive dictionary, exposes them as typed
 * properties, and with Save writes back only what changed. Enabling or disabling a device renames
 * its section instead of setting a key, and Save writes under the current name only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MonitorService.Model.Utils;
using Dalsanor.Common;

namespace MonitorService.Model
{
    /// <summary>
    /// Maps INI section names to device types: a device section is a type prefix plus an id
    /// suffix ("WINDOWS1234", "SHAREPOINT_MONITOR1"), "DISABLED_" in front marks a disabled device,
    /// and "AGENT" holds the agent settings.
    /// </summary>
    public static class StorageDeviceTypes
    {
        /// <summary>
        /// Matched in full, ignoring case, after trimming; it is checked before the DISABLED_
        /// prefix is stripped, so "DISABLED_AGENT" parses as Unknown.
        /// </summary>
        public const string AgentSectionName = "AGENT";
        public const string DisabledPrefix = "DISABLED_";

        /// <summary>
        /// Array order does not decide matching, because Parse tries longer prefixes first. So
        /// "VNXE1" is read as VNXe with id "1", not as VNX with id "E1".
        /// GetSectionPrefixForDeviceType takes the first entry listed for a type.
        /// </summary>
        private static readonly KeyValuePair<StorageDeviceType, string>[] Prefixes =
        {
            new KeyValuePair<StorageDeviceType, string>(StorageDeviceType.Windows, "WINDOWS"),
            new KeyValuePair<StorageDeviceType, string>(StorageDeviceType.NetApp, "NETAPP"),
            new KeyValuePair<StorageDeviceType, string>(StorageDeviceType.Celerra, "CELERRA"),
            new KeyValuePair<StorageDeviceType, string>(StorageDeviceType.Isilon, "ISILON"),
            new KeyValuePair<StorageDeviceType, string>(StorageDeviceType.Unity, "UNITY"),
            new KeyValuePair<StorageDeviceType, string>(StorageDeviceType.Hitachi, "HITACHI"),
            new KeyValuePair<StorageDeviceType, string>(StorageDeviceType.SharePoint, "SHAREPOINT_MONITOR"),
            new KeyValuePair<StorageDeviceType, string>(StorageDeviceType.Nasuni, "NASUNI"),
            new KeyValuePair<StorageDeviceType, string>(StorageDeviceType.VNXe, "VNXE"),
            new KeyValuePair<StorageDeviceType, string>(StorageDeviceType.VNX, "VNX"),
            new KeyValuePair<StorageDeviceType, string>(StorageDeviceType.HCP, "HCP"),
            new KeyValuePair<StorageDeviceType, string>(StorageDeviceType.DellCompellent, "DELL_COMPELLENT"),
            new KeyValuePair<StorageDeviceType, string>(StorageDeviceType.Proofpoint, "PROOFPOINT"),
            new KeyValuePair<StorageDeviceType, string>(StorageDeviceType.Cluster, "CLUSTER"),
            new KeyValuePair<StorageDeviceType, string>(StorageDeviceType.Generic, "GENERIC"),
        };

        public static StorageDeviceType GetDeviceTypeFromSectionName(string sectionName)
        {
            string prefix, id;
            bool enabled;
            // Only the type is returned; the prefix, id and enabled flag are discarded.
            return Parse(sectionName, out prefix, out id, out enabled);
        }

        public static string GetSectionPrefixForDeviceType(StorageDeviceType type)
        {
            // AgentSettings has no entry in Prefixes, so it is handled here. A type with no entry,
            // such as Unknown, gives the empty string.
            if (type == StorageDeviceType.AgentSettings)
                return AgentSectionName;
            return Prefixes.Where(p => p.Key == type).Select(p => p.Value).FirstOrDefault() ?? string.Empty;
        }

        public static string GetDescription(StorageDeviceType type)
        {
            return EnumValue.FindDescriptionFor(type);
        }

        /// <summary>
        /// Splits a section name into type, id and enabled flag. Prefixes are matched ignoring case,
        /// the longest first; an unknown name gives Unknown.
        /// </summary>
        internal static StorageDeviceType Parse(string sectionName, out string prefix, out string id, out bool enabled)
        {
            prefix = string.Empty;
            id = string.Empty;
            enabled = true;
            // Null or empty gives Unknown with enabled still true and an empty prefix and id.
            if (string.IsNullOrEmpty(sectionName))
                return StorageDeviceType.Unknown;

            // Leading and trailing spaces are ignored for parsing, although DeviceSectionName
            // keeps the untrimmed text as its SectionName.
            var name = sectionName.Trim();
            if (name.Equals(AgentSectionName, StringComparison.OrdinalIgnoreCase))
            {
                // The prefix keeps the case as written, e.g. "agent".
                prefix = name;
                return StorageDeviceType.AgentSettings;
            }
            if (name.StartsWith(DisabledPrefix, StringComparison.OrdinalIgnoreCase))
            {
                enabled = false;
                name = name.Substring(DisabledPrefix.Length);
            }
            // The sort is stable, so prefixes of equal length are tried in array order. Example:
            // "disabled_netApp2" gives enabled false, prefix "netApp", id "2" and type NetApp.
            foreach (var p in Prefixes.OrderByDescending(p => p.Value.Length))
            {
                if (name.StartsWith(p.Value, StringComparison.OrdinalIgnoreCase))
                {
                    prefix = name.Substring(0, p.Value.Length);
                    // The id is everything after the prefix and is not checked. It may be empty,
                    // as for "NETAPP", or any text, as for "WINDOWSX", which gives id "X".
                    id = name.Substring(p.Value.Length);
                    return p.Key;
                }
            }
            // An unknown name always reports enabled, even when it began with DISABLED_.
            enabled = true;
            return StorageDeviceType.Unknown;
        }
    }

    /// <summary>
    /// The name of a device section, e.g. "NETAPP2" or "DISABLED_NETAPP2"; compared by value
    /// ignoring case, and usable wherever the section name string is wanted.
    /// </summary>
    [Serializable]
    public sealed class DeviceSectionName : IEquatable<DeviceSectionName>
    {
        /// <summary>
        /// The type prefix as written in the name, without DISABLED_; MakeWithNewId and MakeEnabled
        /// rebuild names from it, so the original case is kept.
        /// </summary>
        private readonly string _prefix;

        public DeviceSectionName(string sectionName)
        {
            // A null name becomes empty, which parses as Unknown.
            SectionName = sectionName ?? string.Empty;
            string id;
            bool enabled;
            StorageDeviceType = StorageDeviceTypes.Parse(SectionName, out _prefix, out id, out enabled);
            Id = id;
            IsEnabled = enabled;
        }

        public string SectionName { get; private set; }
        public string Id { get; private set; }
        public bool IsEnabled { get; private set; }
        public StorageDeviceType StorageDeviceType { get; private set; }

        public DeviceSectionName MakeWithNewId(string id)
        {
            // Keeps the type and the disabled state. Example: "DISABLED_NETAPP2" with id "7" gives
            // "DISABLED_NETAPP7".
            return new DeviceSectionName((IsEnabled ? "" : StorageDeviceTypes.DisabledPrefix) + _prefix + id);
        }

        public DeviceSectionName MakeDisabled()
        {
            // An already disabled name returns the same instance. "NETAPP2" becomes
            // "DISABLED_NETAPP2", with any original spacing kept inside the new name.
            return IsEnabled ? new DeviceSectionName(StorageDeviceTypes.DisabledPrefix + SectionName) : this;
        }

        public DeviceSectionName MakeEnabled()
        {
            // Rebuilds the name from prefix and id, so "DISABLED_NETAPP2" becomes "NETAPP2". Names
            // of unknown type always report enabled and come back unchanged.
            return IsEnabled ? this : new DeviceSectionName(_prefix + Id);
        }

        public static implicit operator string(DeviceSectionName name)
        {
            // A null name converts to a null string instead of throwing.
            return name == null ? null : name.SectionName;
        }

        public bool Equals(DeviceSectionName other)
        {
            // Compares whole section names ignoring case, so "netapp2" equals "NETAPP2" but not
            // "DISABLED_NETAPP2".
            return !ReferenceEquals(other, null) &&
                   string.Equals(SectionName, other.SectionName, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceSectionName);
        }

        public override int GetHashCode()
        {
            // Uses the same case-insensitive comparer as Equals, so equal names hash alike in
            // dictionaries and sets.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(SectionName);
        }

        public static bool operator ==(DeviceSectionName a, DeviceSectionName b)
        {
            // ReferenceEquals is used so that the null checks do not call back into this operator.
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(DeviceSectionName a, DeviceSectionName b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return SectionName;
        }
    }

    /// <summary>
    /// The typed view of one device section. It keeps every key of the section, so Save writes
    /// back the keys it has no property for; the properties read and write the INI keys of
    /// Settings.
    /// </summary>
    [Serializable]
    public class StorageDevice
    {
        /// <summary>
        /// Holds every key of the section, ignoring case, including keys that no property reads, so
        /// Save keeps them. Set removes a key rather than storing an empty value, but
        /// LoadFromSection copies values exactly as read.
        /// </summary>
        private Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public StorageDevice()
        {
            // An empty name parses as Unknown and enabled.
            Name = new DeviceSectionName(string.Empty);
        }

        public static StorageDevice LoadFromSection(IIniFile iniFile, string sectionName)
        {
            // A section that is missing or empty gives a device with no keys.
            var device = new StorageDevice { Name = new DeviceSectionName(sectionName) };
            foreach (var pair in iniFile.GetSection(sectionName))
                device._values[pair.Key] = pair.Value;
            return device;
        }

        public static StorageDevice CreateNew(StorageDeviceType type)
        {
            // The name is the bare type prefix with no id suffix, e.g. "NETAPP", or "AGENT" for
            // the agent settings type. The new device gets a fresh GUID in its ID key.
            var device = new StorageDevice { Name = new DeviceSectionName(StorageDeviceTypes.GetSectionPrefixForDeviceType(type)) };
            device.SetId();
            return device;
        }

        /// <summary>
        /// Replaces the section with this device's keys (keys not held any more are removed).
        /// </summary>
        public void Save(IIniFile iniFile)
        {
            // Name converts implicitly to its section name string; the current content is read so
            // that only differences are written.
            var current = iniFile.GetSection(Name);
            // The key list is copied before any DeleteKey call changes the section.
            foreach (var key in current.Keys.ToList())
            {
                if (!_values.ContainsKey(key))
                    iniFile.DeleteKey(Name, key);
            }
            foreach (var pair in _values)
            {
                string value;
                // Writes only keys that are new or whose value differs by an exact string
                // comparison, so saving an unchanged device makes no SetValue calls.
                if (!current.TryGetValue(pair.Key, out value) || value != pair.Value)
                    iniFile.SetValue(Name, pair.Key, pair.Value);
            }
        }

        public void CopyFrom(StorageDevice other)
        {
            // The name object is shared, but the values dictionary is copied, so a later Set on
            // either device does not reach the other.
            Name = other.Name;
            _values = new Dictionary<string, string>(other._values, StringComparer.OrdinalIgnoreCase);
        }

        public void SetId()
        {
            // Each call replaces the ID key with a new random GUID.
            Id = Guid.NewGuid();
        }

        public DeviceSectionName Name { get; set; }

        public StorageDeviceType DeviceType
        {
            // Comes from the section name, not from any key.
            get { return Name.StorageDeviceType; }
        }

        public bool IsEnabled
        {
            get { return Name.IsEnabled; }
            // Renames the section: disabling "NETAPP2" makes Name "DISABLED_NETAPP2", and a later
            // Save writes under that name while the old section is left as it was.
            set { Name = value ? Name.MakeEnabled() : Name.MakeDisabled(); }
        }

        public string FullName
        {
            get { return "{0}_{1}".FormatWith(Host, Id); }
        }

        public Guid Id
        {
            get
            {
                Guid id;
                // A missing or unparsable ID reads as Guid.Empty.
                return Get(Settings.ID).TryParseGuid(out id) ? id : Guid.Empty;
            }
            // Guid.Empty removes the key, so an empty id and a missing id read back the same.
            set { Set(Settings.ID, value == Guid.Empty ? null : value.ToString()); }
        }

        public string Host { get { return Get(Settings.HOST); } set { Set(Settings.HOST, value); } }
        public string Comment { get { return Get("COMMENT"); } set { Set("COMMENT", value); } }
        public string BulkLogPath { get { return Get(Settings.LOG_FILE); } set { Set(Settings.LOG_FILE, value); } }
        public string NotifyLogPath { get { return Get(Settings.LOG_FILE_SI); } set { Set(Settings.LOG_FILE_SI, value); } }
        public string ArchiveLogFile { get { return Get("ARCHIVE_LOG_FILE"); } set { Set("ARCHIVE_LOG_FILE", value); } }
        public string SyslogUri { get { return Get(Settings.SYSLOGBULK); } set { Set(Settings.SYSLOGBULK, value); } }
        public string SyslogTemplate { get { return Get("SYSLOG_TEMPLATE"); } set { Set("SYSLOG_TEMPLATE", value); } }
        /// <summary>
        /// Kept on one INI line: line breaks of a multi-line template are stored as "\n".
        /// </summary>
        public string SyslogTemplateText { get { return Get(Settings.SYSLOG_TEMPLATE_TEXT); } set { Set(Settings.SYSLOG_TEMPLATE_TEXT, value.MergeMultiline()); } }
        /// <summary>
        /// A missing key reads as false.
        /// </summary>
        public bool StealthAudit { get { return GetBool("STEALTHAUDIT", false); } set { SetBool("STEALTHAUDIT", value); } }

        /// <summary>
        /// A missing, negative or non-numeric value falls back to the default; the setter writes
        /// the plain decimal number.
        /// </summary>
        public uint DaysToRetainLog { get { return GetUInt(Settings.DAYS_TO_RETAIN_LOG, Settings.DAYS_TO_RETAIN_LOG_DEFAULT); } set { Set(Settings.DAYS_TO_RETAIN_LOG, value.ToString()); } }
        public uint DaysToRetainLogSI { get { return GetUInt(Settings.DAYS_TO_RETAIN_LOG_SI, Settings.DAYS_TO_RETAIN_LOG_SI_DEFAULT); } set { Set(Settings.DAYS_TO_RETAIN_LOG_SI, value.ToString()); } }

        /// <summary>
        /// Each Record flag passes its own default from Settings to ParseBool, so a missing key
        /// does not always mean false.
        /// </summary>
        public bool RecordReads { get { return GetBool(Settings.RECORD_READS, Settings.RECORD_READS_DEFAULT); } set { SetBool(Settings.RECORD_READS, value); } }
        public bool RecordCreates { get { return GetBool(Settings.RECORD_CREATES, Settings.RECORD_CREATES_DEFAULT); } set { SetBool(Settings.RECORD_CREATES, value); } }
        public bool RecordDirCreates { get { return GetBool(Settings.RECORD_DIR_CREATES, Settings.RECORD_DIR_CREATES_DEFAULT); } set { SetBool(Settings.RECORD_DIR_CREATES, value); } }
        public bool RecordDeletes { get { return GetBool(Settings.RECORD_DELETES, Settings.RECORD_DELETES_DEFAULT); } set { SetBool(Settings.RECORD_DELETES, value); } }
        public bool RecordDirDeletes { get { return GetBool(Settings.RECORD_DIR_DELETES, Settings.RECORD_DIR_DELETES_DEFAULT); } set { SetBool(Settings.RECORD_DIR_DELETES, value); } }
        public bool RecordRenames { get { return GetBool(Settings.RECORD_RENAMES, Settings.RECORD_RENAMES_DEFAULT); } set { SetBool(Settings.RECORD_RENAMES, value); } }
        public bool RecordDirRenames { get { return GetBool(Settings.RECORD_DIR_RENAMES, Settings.RECORD_DIR_RENAMES_DEFAULT); } set { SetBool(Settings.RECORD_DIR_RENAMES, value); } }
        public bool RecordUpdates { get { return GetBool(Settings.RECORD_UPDATES, Settings.RECORD_UPDATES_DEFAULT); } set { SetBool(Settings.RECORD_UPDATES, value); } }
        public bool RecordPermissionChanges { get { return GetBool(Settings.RECORD_PERM_CHANGES, Settings.RECORD_PERM_CHANGES_DEFAULT); } set { SetBool(Settings.RECORD_PERM_CHANGES, value); } }
        public bool RecordDirPermissionChanges { get { return GetBool(Settings.RECORD_DIR_PERM_CHANGES, Settings.RECORD_DIR_PERM_CHANGES_DEFAULT); } set { SetBool(Settings.RECORD_DIR_PERM_CHANGES, value); } }
        public bool ReadOptimize { get { return GetBool(Settings.READ_OPTIMIZE, Settings.READ_OPTIMIZE_DEFAULT); } set { SetBool(Settings.READ_OPTIMIZE, value); } }
        public bool ReportUserName { get { return GetBool(Settings.REPORT_USRNAME, Settings.REPORT_USRNAME_DEFAULT); } set { SetBool(Settings.REPORT_USRNAME, value); } }
        public bool ReportUncPath { get { return GetBool(Settings.REPORT_UNC_PATH, Settings.REPORT_UNC_PATH_DEFAULT); } set { SetBool(Settings.REPORT_UNC_PATH, value); } }
        public bool UseMillisecondsTimestamp { get { return GetBool(Settings.USE_MILLISECONDS_TIMESTAMP, Settings.USE_MILLISECONDS_TIMESTAMP_DEFAULT); } set { SetBool(Settings.USE_MILLISECONDS_TIMESTAMP, value); } }
        public bool OfficeTempFileFiltering { get { return GetBool(Settings.OFFICE_TEMP_FILE_FILTERING, Settings.OFFICE_TEMP_FILE_FILTERING_DEFAULT); } set { SetBool(Settings.OFFICE_TEMP_FILE_FILTERING, value); } }
        public bool DiscardReorderedAcl { get { return GetBool("DISCARD_REORDERED_ACL", false); } set { SetBool("DISCARD_REORDERED_ACL", value); } }

        /// <summary>
        /// An array is stored as one value joined with ";". A null array removes the key, and so
        /// does an empty array, because joining it gives the empty string.
        /// </summary>
        public string[] ExcludeSIDs { get { return GetArray(Settings.EXCSIDS); } set { SetArray(Settings.EXCSIDS, value); } }
        public string[] ExcludePaths { get { return GetArray(Settings.EXCPATH); } set { SetArray(Settings.EXCPATH, value); } }
        public string[] IncludePaths { get { return GetArray(Settings.INCPATH); } set { SetArray(Settings.INCPATH, value); } }
        public string[] ExcludeProcesses { get { return GetArray("EXCPROCESSES"); } set { SetArray("EXCPROCESSES", value); } }
        public string[] IsilonAccessZones { get { return GetArray(Settings.ACCESS_ZONES); } set { SetArray(Settings.ACCESS_ZONES, value); } }

        public string LoginUserName { get { return Get(Settings.NASUNI_API_KEY_NAME); } set { Set(Settings.NASUNI_API_KEY_NAME, value); } }
        public string LoginPassword
        {
            // The stored value is normally protected; UnprotectOrPlain lets a value typed into the
            // file as plain text still be read.
            get { return IniFileExtensions.UnprotectOrPlain(Get(Settings.NASUNI_API_KEY_PASSWORD)); }
            // A null or empty password removes the key instead of protecting an empty string.
            set { Set(Settings.NASUNI_API_KEY_PASSWORD, string.IsNullOrEmpty(value) ? null : DataProtection.Protect(value)); }
        }

        public int AmqpPort
        {
            // A missing or non-numeric value gives AMQP_PORT_DEFAULT; there is no range check, so
            // zero or a negative number is returned as stored.
            get { int v; return int.TryParse(Get(Settings.AMQP_PORT), out v) ? v : Settings.AMQP_PORT_DEFAULT; }
            set { Set(Settings.AMQP_PORT, value.ToString()); }
        }
        public string AmqpUserName { get { return Get(Settings.AMQP_USERNAME); } set { Set(Settings.AMQP_USERNAME, value); } }
        public string AmqpUserPassword { get { return Get(Settings.AMQP_USERPASSOWRD); } set { Set(Settings.AMQP_USERPASSOWRD, value); } }
        /// <summary>
        /// NasuniApiProtocol and NetAppApiProtocol share one key, as do the two HTTPS
        /// hostname-verification flags and the two CA certificate properties, so setting one
        /// changes the other. NasuniApiKeyName and NasuniApiKeyValue write through the login
        /// properties.
        /// </summary>
        public NasuniApiProtocol NasuniApiProtocol { get { return GetEnum(Settings.NASUNI_API_PROTOCOL, NasuniApiProtocol.Https); } set { Set(Settings.NASUNI_API_PROTOCOL, value.ToString()); } }
        public NasuniApiProtocol NetAppApiProtocol { get { return GetEnum(Settings.NASUNI_API_PROTOCOL, NasuniApiProtocol.Https); } set { Set(Settings.NASUNI_API_PROTOCOL, value.ToString()); } }
        public bool NasuniApiHttpsHostnameVerification { get { return GetBool(Settings.API_HOSTNAME_VERIFICATION, Settings.API_HOSTNAME_VERIFICATION_DEFAULT); } set { SetBool(Settings.API_HOSTNAME_VERIFICATION, value); } }
        public bool NetAppApiHttpsHostnameVerification { get { return NasuniApiHttpsHostnameVerification; } set { NasuniApiHttpsHostnameVerification = value; } }
        public string NasuniApiCaCert { get { return Get(Settings.API_CACERTS); } set { Set(Settings.API_CACERTS, value); } }
        public string NetAppApiCaCerts { get { return Get(Settings.API_CACERTS); } set { Set(Settings.API_CACERTS, value); } }
        public string NasuniApiKeyName { get { return LoginUserName; } set { LoginUserName = value; } }
        public string NasuniApiKeyValue { get { return LoginPassword; } set { LoginPassword = value; } }
        /// <summary>
        /// The mode is read ignoring case; a missing or unrecognised value gives ClusterMode.
        /// </summary>
        public NetAppMode NetAppMode { get { return GetEnum("NETAPP_MODE", NetAppMode.ClusterMode); } set { Set("NETAPP_MODE", value.ToString()); } }
        public bool TranslateUid { get { return GetBool("TRANSLATE_UID", false); } set { SetBool("TRANSLATE_UID", value); } }
        public string TranslateUidBaseDn { get { return Get("TRANSLATE_UID_BASE_DN"); } set { Set("TRANSLATE_UID_BASE_DN", value); } }
        public string TranslateUidFilter { get { return Get("TRANSLATE_UID_FILTER"); } set { Set("TRANSLATE_UID_FILTER", value); } }

        public override string ToString()
        {
            return "[{0}] {1}".FormatWith(Name, Host);
        }

        #region Values

        private string Get(string key)
        {
            string value;
            // A stored null also reads as empty, so Get never returns null.
            return _values.TryGetValue(key, out value) ? value ?? string.Empty : string.Empty;
        }

        private void Set(string key, string value)
        {
            // Removing the key, rather than storing an empty value, makes a later Save delete it
            // from the file.
            if (string.IsNullOrEmpty(value))
                _values.Remove(key);
            else
                _values[key] = value;
        }

        private bool GetBool(string key, bool defaultValue)
        {
            return IniFileExtensions.ParseBool(Get(key), defaultValue);
        }

        private void SetBool(string key, bool value)
        {
            Set(key, IniFileExtensions.FormatBool(value));
        }

        private uint GetUInt(string key, uint defaultValue)
        {
            uint v;
            // TryParse rejects negative numbers and values above 4294967295, so those read as the
            // default.
            return uint.TryParse(Get(key), out v) ? v : defaultValue;
        }

        private string[] GetArray(string key)
        {
            return IniFileExtensions.SplitArray(Get(key));
        }

        private void SetArray(string key, string[] values)
        {
            Set(key, values == null ? null : string.Join(";", values));
        }

        private T GetEnum<T>(string key, T defaultValue) where T : struct
        {
            T value;
            // Parsing ignores case. A numeric string also parses, even one that matches no named
            // member. A missing key gives the default.
            return Enum.TryParse(Get(key), true, out value) ? value : defaultValue;
        }

        #endregion
    }
}
