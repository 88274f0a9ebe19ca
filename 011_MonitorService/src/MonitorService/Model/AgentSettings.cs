/*
 * Holds the agent's settings from the AGENT section of an INI file, with defaults set in the
 * constructor. LoadFrom reads every key through an UnreferencedParametersDetector wrapped around
 * the file, applies fallbacks and range checks, and stores what the detector reports in
 * UnknownParameters. Save writes each property back under the same key name and then writes those
 * extra entries. LoadFrom and Save must stay symmetric: each key needs the same name, the same
 * plain or password accessor, and the same multiline split or merge on both sides. Clone gives a
 * copy with its own UnknownParameters dictionary.
 */
using System.Collections.Generic;
using MonitorService.Model.Utils;
using NLog;
using Dalsanor.Common;

namespace MonitorService.Model
{
    public class AgentSettings
    {
        public const int DefaultFPolicyServerPort = 9999;
        public const bool DefaultCeeVCapsEnabled = false;
        /// <summary>
        /// Also the lower bound LoadFrom accepts for CeeVCapsFeedInterval, so changing it moves
        /// both the fallback and the minimum.
        /// </summary>
        public const int DefaultCeeVCapsFeedInterval = 60;
        public const int DefaultCeeVCapsMaxEvents = 100;
        public static readonly string SectionName = "AGENT";
        public static readonly string DefaultShareName = Branding.Strings.DefaultArchiveShareName;
        public static readonly string DefaultSharePath = Branding.Strings.DefaultArchiveFolder;
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Never null after construction, because the UnknownParameters setter turns null into an
        /// empty dictionary; Save and Clone enumerate it without checking.
        /// </summary>
        private Dictionary<string, string> _unknownParameters;

        public AgentSettings()
        {
            ArchiveIsEnabled = false;
            ArchivePath = "";
            ArchiveUserName = "";
            ArchivePassword = "";
            // These sizes match the second arguments given to FileSize.Parse in LoadFrom (5GB,
            // 64MB, 500MB); change them together so a new instance and a loaded one agree.
            MaxLocalFilesSize = new FileSize(5, FileSizeUnit.GB);
            FPolicyServerPort = DefaultFPolicyServerPort;
            FPolicyServerAuth = FPolicyServerAuth.NoAuth;
            FPolicyServerCertificate = "";
            FPolicyServerKey = "";
            FPolicyServerKeyPassword = "";
            FPolicyClientCertificate = "";
            FPolicyIpWhitelist = new string[0];
            MinLocalFreeSpace = new FileSize(64, FileSizeUnit.MB);
            MinLocalFreeSpaceWarning = new FileSize(500, FileSizeUnit.MB);
            CeeVCapsEnabled = false;
            CeeVCapsFeedInterval = DefaultCeeVCapsFeedInterval;
            CeeVCapsMaxEvents = DefaultCeeVCapsMaxEvents;
            UnknownParameters = new Dictionary<string, string>();
        }

        public bool ArchiveIsEnabled { get; set; }
        public string ArchivePath { get; set; }
        public string ArchiveUserName { get; set; }
        public string ArchivePassword { get; set; }
        public FileSize MaxLocalFilesSize { get; set; }
        public int FPolicyServerPort { get; set; }
        public FPolicyServerAuth FPolicyServerAuth { get; set; }
        public string FPolicyServerCertificate { get; set; }
        public string FPolicyServerKey { get; set; }
        public string FPolicyServerKeyPassword { get; set; }
        public string FPolicyClientCertificate { get; set; }
        public string[] FPolicyIpWhitelist { get; set; }
        public FileSize MinLocalFreeSpace { get; set; }
        public FileSize MinLocalFreeSpaceWarning { get; set; }

        public bool CeeVCapsEnabled { get; set; }
        public int CeeVCapsFeedInterval { get; set; }
        public int CeeVCapsMaxEvents { get; set; }

        public Dictionary<string, string> UnknownParameters
        {
            get { return _unknownParameters; }
            // Null becomes an empty dictionary, so LoadFrom can assign the detector's result
            // directly.
            set { _unknownParameters = value ?? new Dictionary<string, string>(); }
        }

        public void LoadFrom(IIniFile iniFile)
        {
            Arg.IsNotNull(iniFile, "iniFile");

            // Every read below goes through w rather than iniFile, and w.UnreferencedParameters is
            // read only after the last of them.
            UnreferencedParametersDetector w = new UnreferencedParametersDetector(iniFile, SectionName);

            this.ArchiveIsEnabled = w.GetBoolValueOrDefault(SectionName, "ARCHIVE_ENABLED", false);
            this.ArchivePath = w.GetValue(SectionName, "ARCHIVE_PATH");
            this.ArchiveUserName = w.GetValue(SectionName, "ARCHIVE_USERNAME");
            this.ArchivePassword = w.GetPassword(SectionName, "ARCHIVE_PASSWORD");
            this.MaxLocalFilesSize = FileSize.Parse(w.GetValue(SectionName, "MAX_LOCAL_FILES_SIZE"), "5GB");
            // int.Parse throws FormatException for non-integer text, and nothing here catches it;
            // properties assigned above keep their new values.
            this.FPolicyServerPort = int.Parse(w.GetValueOrDefault(SectionName, "FPOLICY_SERVER_PORT", DefaultFPolicyServerPort.ToString()));
            this.FPolicyServerAuth = w.GetEnumValueOrDefault<FPolicyServerAuth>(SectionName, "FPOLICY_SERVER_AUTH", FPolicyServerAuth.NoAuth);
            // Reverses the MergeMultiline that Save applies to this key; the same pairing holds
            // for FPOLICY_SERVER_KEY and FPOLICY_CLIENT_CERTIFICATE.
            this.FPolicyServerCertificate = w.GetValue(SectionName, "FPOLICY_SERVER_CERTIFICATE").SplitMergedMultiline();
            // Read with GetPassword to match SetPasswordOrRemoveIfEmpty in Save, as are
            // ARCHIVE_PASSWORD and FPOLICY_SERVER_KEY_PASSWORD.
            this.FPolicyServerKey = w.GetPassword(SectionName, "FPOLICY_SERVER_KEY").SplitMergedMultiline();
            this.FPolicyServerKeyPassword = w.GetPassword(SectionName, "FPOLICY_SERVER_KEY_PASSWORD");
            this.FPolicyClientCertificate = w.GetValue(SectionName, "FPOLICY_CLIENT_CERTIFICATE").SplitMergedMultiline();
            this.FPolicyIpWhitelist = w.GetArrayValue(SectionName, "FPOLICY_IP_WHITELIST");
            this.MinLocalFreeSpace = FileSize.Parse(w.GetValue(SectionName, "MIN_LOCAL_FREE_SPACE"), "64MB");
            this.MinLocalFreeSpaceWarning = FileSize.Parse(w.GetValue(SectionName, "MIN_LOCAL_FREE_SPACE_WARNING"), "500MB");
            this.CeeVCapsEnabled = w.GetBoolValueOrDefault(SectionName, "CEE_VCAPS_ENABLED", false);
            this.CeeVCapsFeedInterval = int.Parse(w.GetValueOrDefault(SectionName, "CEE_VCAPS_FEED_INTERVAL", DefaultCeeVCapsFeedInterval.ToString()));
            // Out-of-range values are reset to the default, not clamped: 30 and 900 both become
            // 60, while 120 is kept; the accepted range is 60 to 600 inclusive.
            if (CeeVCapsFeedInterval < DefaultCeeVCapsFeedInterval
                || CeeVCapsFeedInterval > 600)
            {
                CeeVCapsFeedInterval = DefaultCeeVCapsFeedInterval;
            }
            this.CeeVCapsMaxEvents = int.Parse(w.GetValueOrDefault(SectionName, "CEE_VCAPS_MAX_EVENTS", DefaultCeeVCapsMaxEvents.ToString()));
            // Same reset rule with the range 10 to 10000: 5 becomes 100, not 10, and 20000 also
            // becomes 100.
            if (CeeVCapsMaxEvents < 10
                || CeeVCapsMaxEvents > 10000)
            {
                CeeVCapsMaxEvents = DefaultCeeVCapsMaxEvents;
            }
            // Assigned after every Get call on w, through the setter, so a null result becomes an
            // empty dictionary.
            this.UnknownParameters = w.UnreferencedParameters;
        }

        public void Save(IIniFile iniFile)
        {
            Arg.IsNotNull(iniFile, "iniFile");

            Log.Debug("Saving section [{0}].", SectionName);

            // Sizes are written with FileSize.ToString, which must produce text that
            // FileSize.Parse accepts, or a save followed by a load changes the value.
            iniFile.SetValue(SectionName, "ARCHIVE_ENABLED", this.ArchiveIsEnabled);
            iniFile.SetValueOrRemoveIfEmpty(SectionName, "ARCHIVE_PATH", this.ArchivePath);
            iniFile.SetValueOrRemoveIfEmpty(SectionName, "ARCHIVE_USERNAME", this.ArchiveUserName);
            iniFile.SetPasswordOrRemoveIfEmpty(SectionName, "ARCHIVE_PASSWORD", this.ArchivePassword);
            iniFile.SetValue(SectionName, "MAX_LOCAL_FILES_SIZE", this.MaxLocalFilesSize.ToString());
            iniFile.SetValue(SectionName, "FPOLICY_SERVER_PORT", this.FPolicyServerPort.ToString());
            iniFile.SetEnumValue(SectionName, "FPOLICY_SERVER_AUTH", this.FPolicyServerAuth);
            iniFile.SetValueOrRemoveIfEmpty(SectionName, "FPOLICY_SERVER_CERTIFICATE", this.FPolicyServerCertificate.MergeMultiline());
            iniFile.SetPasswordOrRemoveIfEmpty(SectionName, "FPOLICY_SERVER_KEY", this.FPolicyServerKey.MergeMultiline());
            iniFile.SetPasswordOrRemoveIfEmpty(SectionName, "FPOLICY_SERVER_KEY_PASSWORD", this.FPolicyServerKeyPassword);
            iniFile.SetValueOrRemoveIfEmpty(SectionName, "FPOLICY_CLIENT_CERTIFICATE", this.FPolicyClientCertificate.MergeMultiline());
            iniFile.SetValueOrRemoveIfEmpty(SectionName, "FPOLICY_IP_WHITELIST", this.FPolicyIpWhitelist);
            iniFile.SetValue(SectionName, "MIN_LOCAL_FREE_SPACE", this.MinLocalFreeSpace.ToString());
            iniFile.SetValue(SectionName, "MIN_LOCAL_FREE_SPACE_WARNING", this.MinLocalFreeSpaceWarning.ToString());
            iniFile.SetValue(SectionName, "CEE_VCAPS_ENABLED", this.CeeVCapsEnabled);
            iniFile.SetValue(SectionName, "CEE_VCAPS_FEED_INTERVAL", this.CeeVCapsFeedInterval.ToString());
            iniFile.SetValue(SectionName, "CEE_VCAPS_MAX_EVENTS", this.CeeVCapsMaxEvents.ToString());

            // The entries LoadFrom collected are written last, as plain values, so they stay in
            // the section across a load and a save.
            foreach (var pair in this.UnknownParameters)
            {
                iniFile.SetValue(SectionName, pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Builds the copy through the constructor and then overwrites each property, so a new
        /// property must be added here or the copy keeps the constructor default. UnknownParameters
        /// gets a new dictionary with the same comparer, so entry changes in one copy don't reach
        /// the other, but FPolicyIpWhitelist is the same array instance in both.
        /// </summary>
        public AgentSettings Clone()
        {
            return new AgentSettings
            {
                ArchiveIsEnabled = this.ArchiveIsEnabled,
                ArchivePath = this.ArchivePath,
                ArchiveUserName = this.ArchiveUserName,
                ArchivePassword = this.ArchivePassword,
                MaxLocalFilesSize = this.MaxLocalFilesSize,
                FPolicyServerPort = this.FPolicyServerPort,
                FPolicyServerAuth = this.FPolicyServerAuth,
                FPolicyServerCertificate = this.FPolicyServerCertificate,
                FPolicyServerKey = this.FPolicyServerKey,
                FPolicyServerKeyPassword = this.FPolicyServerKeyPassword,
                FPolicyClientCertificate = this.FPolicyClientCertificate,
                FPolicyIpWhitelist = this.FPolicyIpWhitelist,
                MinLocalFreeSpace = this.MinLocalFreeSpace,
                MinLocalFreeSpaceWarning = this.MinLocalFreeSpaceWarning,
                CeeVCapsEnabled = this.CeeVCapsEnabled,
                CeeVCapsFeedInterval = this.CeeVCapsFeedInterval,
                CeeVCapsMaxEvents = this.CeeVCapsMaxEvents,
                UnknownParameters = new Dictionary<string, string>(this.UnknownParameters, this.UnknownParameters.Comparer),
            };
        }
    }
}
