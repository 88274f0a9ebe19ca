/*
 * Holds fixed branding text and feature switches for the monitor's services, installers and
 * configuration tools. Strings keeps each name, path, registry location and header text as a
 * static readonly field, so callers read the value at run time instead of compiling it into their
 * own code as a constant would be. Switches derives on/off feature flags from the single
 * Strings.Mode value. With the mode set as it is here, IsIbmMode is true and every flag except
 * HasWindowsMonitoring is false. Strings is internal, so code outside this assembly sees only the
 * flags.
 */
namespace Branding
{
    /// <summary>
    /// Each flag is recomputed from Strings.Mode on every read, and none of them caches a value.
    /// </summary>
    public static class Switches
    {
        /// <summary>
        /// Uses ordinal, case-sensitive string equality. A mode value that differs only in letter
        /// case makes this false, which turns every dependent flag on.
        /// </summary>
        public static bool IsIbmMode { get { return Strings.Mode == "IBM"; } }

        /// <summary>
        /// Like the other negated flags, this one follows IsIbmMode. Changing Mode alone therefore
        /// switches agents, search, log files, license, the further device monitoring and multiple
        /// outputs on or off together.
        /// </summary>
        public static bool HasAgents { get { return !IsIbmMode; } }

        public static bool HasSearch { get { return !IsIbmMode; } }

        public static bool HasLogFiles { get { return !IsIbmMode; } }

        public static bool HasLicense { get { return !IsIbmMode; } }

        /// <summary>
        /// This is the one flag not tied to the mode, so Windows monitoring stays enabled in every
        /// mode.
        /// </summary>
        public static bool HasWindowsMonitoring { get { return true; } }

        public static bool HasHuaweiMonitoring { get { return !IsIbmMode; } }

        public static bool SupportsMultipleOutputs { get { return !IsIbmMode; } }
    }

    /// <summary>
    /// Most services get a group of four fields: executable file name, service name, display name
    /// and description. The service name and the display name are kept as separate fields, so one
    /// can change without the other.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// This is the only value Switches reads. It must match the literal in IsIbmMode exactly
        /// for the reduced feature set to apply.
        /// </summary>
        public static readonly string Mode = "IBM";
        public static readonly string CAName = "IBM Corporation";
        public static readonly string AmqpLicense = "Licensed under IBM Software License Terms. See https://www.ibm.example/";
        public static readonly string AmqpProduct = "FAMVLB";
        /// <summary>
        /// Written in WPF's component resource path form, it names a resource inside an assembly
        /// called Configuration rather than a file on disk.
        /// </summary>
        public static readonly string Icon = "/Configuration;component/Resources/Selnetec.ico";
        public static readonly string CompanyNameFull = "IBM Corporation";
        public static readonly string CompanyNameShort = "IBM";
        public static readonly string Copyright = "© 2018 IBM Corporation. ALL RIGHTS RESERVED.";
        public static readonly string CompanyWebSiteUrl = "http://www.ibm.example";
        public static readonly string TechSupportUrl = "https://www.ibm.example/support/home/";
        public static readonly string ConsoleProductName = "IBM Security Selnetec Activity Monitor";
        public static readonly string ConsoleProductDocumentation = "IBM Security Selnetec Activity Monitor User Guide";
        public static readonly string ConsoleShortcutName = "IBM Security Selnetec Activity Monitor";
        public static readonly string ConfigurationConsoleShortName = "Activity Monitor Configuration";
        public static readonly string ConfigurationConsoleLongName = "IBM Security Selnetec Activity Monitor Configuration";
        /// <summary>
        /// This relative path has no root and matches the tail of DefaultIniFolder. It only becomes
        /// a location once it is joined to a base folder.
        /// </summary>
        public static readonly string ConfigurationDataFolder = "IBM\\Selnetec\\ActivityMonitor";
        /// <summary>
        /// It differs from IniFileName below, so the two fields name separate files.
        /// </summary>
        public static readonly string ConfigurationConfigFile = "FileActivityMonitor.ini";
        public static readonly string LicenseFeatureName = "FileSystemActivity";
        public static readonly string LicenseFeatureDisplayName = "File System Activity";
        public static readonly string ConfigurationCLIShortName = "Activity Monitor CLI";
        public static readonly string ConfigurationCLILongName = "IBM Security Selnetec Activity Monitor Command-line Interface";
        public static readonly string ConfigurationAgentServiceFileName = "ConfigurationAgent.exe";
        public static readonly string ConfigurationAgentServiceName = "IBMActivityMonitorAgentSvc";
        public static readonly string ConfigurationAgentServiceDisplayName = "IBM Security Selnetec Activity Monitor Agent Service";
        public static readonly string ConfigurationAgentServiceDescription = "Controls SharePoint and NAS monitoring services";
        public static readonly string NetAppServiceFileName = "FPolicyServerSvc.exe";
        public static readonly string NetAppServiceName = "IBMActivityMonitorFPolicySvc";
        public static readonly string NetAppServiceDisplayName = "IBM Security Selnetec NetApp Monitoring Service";
        public static readonly string NetAppServiceDescription = "Monitors and collects file system events from NetApp network appliances";
        public static readonly string NetAppDefaultPolicyName = "Selnetec";
        public static readonly string CelerraServiceFileName = "CelerraServerSvc.exe";
        public static readonly string CelerraServiceName = "IBMActivityMonitorEmcSvc";
        public static readonly string CelerraServiceDisplayName = "IBM Security Selnetec EMC Monitoring Service";
        public static readonly string CelerraServiceDescription = "Monitors and collects file system events from EMC network appliances";
        public static readonly string CelerraServiceCeeRegisterEndpoint = "RaltaVia";
        public static readonly string CelerraServiceCeeRegisterVersion = "1.2";
        public static readonly string CelerraServiceCeeRegisterDescription = "IBM Selnetec";
        public static readonly string CelerraServiceOneFsClientName = "Selnetec";
        public static readonly string HitachiServiceFileName = "HitachiService.exe";
        public static readonly string HitachiServiceName = "IBMActivityMonitorHitachiSvc";
        public static readonly string HitachiServiceDisplayName = "IBM Security Selnetec Hitachi NAS Monitoring Service";
        public static readonly string HitachiServiceDescription = "Monitors and collects file system events from Hitachi network appliances";
        public static readonly string LoggingServiceFileName = "FSACLoggingSvc.exe";
        public static readonly string LoggingServiceDisplayName = "IBM Security Selnetec Logging Service";
        public static readonly string LoggingServiceDescription = "Forwards activity events to files and syslog";
        public static readonly string LoggingServiceName = "IBMActivityMonitorLoggingSvc";
        public static readonly string LoggingServicePipeName = "IBMActivityMonitorLogging";
        /// <summary>
        /// Unlike the other services, the driver service's name is the same as its executable's
        /// base name.
        /// </summary>
        public static readonly string WindowsDriverServiceFileName = "SBTService.exe";
        public static readonly string WindowsDriverServiceName = "SBTService";
        public static readonly string WindowsDriverServiceDisplayName = "IBM Security Selnetec Windows File Monitoring Service";
        public static readonly string WindowsDriverServiceDescription = "File Activity Monitoring for Windows";
        public static readonly string NasuniServiceName = "IBMActivityMonitorNasuniSvc";
        /// <summary>
        /// It has the same executable name as SharePoint2016ServiceFileName. The two services are
        /// told apart by their service names and their monitor DLL names.
        /// </summary>
        public static readonly string NasuniServiceFileName = "MonitorService45.exe";
        public static readonly string NasuniServiceDisplayName = "IBM Security Selnetec Nasuni Monitoring Service";
        public static readonly string NasuniServiceDescription = "Monitors and collects file system events from Nasuni appliances";
        public static readonly string NasuniMonitorFileName = "NasuniMonitor.dll";
        /// <summary>
        /// The three versioned services below share this one service name. They differ only in
        /// executable, display text and monitor DLL.
        /// </summary>
        public static readonly string SharePointServiceName = "IBMActivityMonitorSharePointSvc";
        public static readonly string SharePoint2010ServiceFileName = "MonitorService35.exe";
        public static readonly string SharePoint2010ServiceDisplayName = "IBM Security Selnetec SharePoint 2010 Monitoring Service";
        public static readonly string SharePoint2010ServiceDescription = "Monitors and collects activity events from SharePoint 2010";
        public static readonly string SharePoint2010MonitorFileName = "SharePointMonitor35.dll";
        public static readonly string SharePoint2013ServiceFileName = "MonitorService40.exe";
        public static readonly string SharePoint2013ServiceDisplayName = "IBM Security Selnetec SharePoint 2013 Monitoring Service";
        public static readonly string SharePoint2013ServiceDescription = "Monitors and collects activity events from SharePoint 2013";
        public static readonly string SharePoint2013MonitorFileName = "SharePointMonitor40.dll";
        public static readonly string SharePoint2016ServiceFileName = "MonitorService45.exe";
        public static readonly string SharePoint2016ServiceDisplayName = "IBM Security Selnetec SharePoint 2016 Monitoring Service";
        public static readonly string SharePoint2016ServiceDescription = "Monitors and collects activity events from SharePoint 2016";
        public static readonly string SharePoint2016MonitorFileName = "SharePointMonitor45.dll";
        /// <summary>
        /// Contains an unexpanded %ALLUSERSPROFILE% reference, which has to be expanded before the
        /// text is used as a file system path. Unlike DefaultLogsFolder, it has no trailing
        /// backslash.
        /// </summary>
        public static readonly string DefaultIniFolder = "%ALLUSERSPROFILE%\\IBM\\Selnetec\\ActivityMonitor";
        /// <summary>
        /// It ends with a backslash, so a file name can be appended directly. AgentLogsFolder holds
        /// the same text.
        /// </summary>
        public static readonly string DefaultLogsFolder = "%ALLUSERSPROFILE%\\IBM\\Selnetec\\ActivityMonitor\\Logs\\";
        /// <summary>
        /// This is a subkey path without a hive, so whoever opens it picks the hive.
        /// ProductCodeRegistryKey holds the same path, which puts the config path, product code and
        /// version values under one key.
        /// </summary>
        public static readonly string IniLocationRegistryKey = "Software\\IBM\\Selnetec\\ActivityMonitor";
        public static readonly string IniLocationRegistryValue = "ConfigPath";
        public static readonly string IniFileName = "MonitoredHosts.ini";
        /// <summary>
        /// Each line starts with a semicolon, the INI comment marker, and ends with CRLF. The
        /// header can then be written at the top of a new file and is skipped when the file is
        /// parsed.
        /// </summary>
        public static readonly string IniFileNameTemplate = "; IBM Security Selnetec Activity Monitor configuration file\r\n; Use the Activity Monitor Configuration tool to edit this file.\r\n";
        public static readonly string ProductCodeRegistryKey = "Software\\IBM\\Selnetec\\ActivityMonitor";
        public static readonly string ProductCodeRegistryValue = "ProductCode";
        public static readonly string VersionRegistryValue = "Version";
        public static readonly string SyslogProductName = "Selnetec";
        /// <summary>
        /// Kept as plain text in GUID form, and nothing here parses it.
        /// </summary>
        public static readonly string ConsoleUpgradeCode = "9544987B-794D-40AE-B75B-7288A349EA83";
        public static readonly string ConsoleInstallFolder1 = "DalsaNor";
        public static readonly string ConsoleInstallFolder2 = "File Monitoring";
        public static readonly string AgentProductName32 = "DalsaNor Activity Monitor Agent 32-bit";
        public static readonly string AgentProductName64 = "DalsaNor Activity Monitor Agent 64-bit";
        public static readonly string AgentFirewallRuleName = "DalsaNor Activity Monitor Agent Service";
        public static readonly string AgentFirewallRuleDescription = "Allows remote access to the DalsaNor Activity Monitor Agent";
        public static readonly string AgentUpgradeCode = "aa509872-55e9-4703-b0cb-2d4d4923e4b3";
        public static readonly string AgentInstallFolder1 = "DalsaNor";
        public static readonly string AgentInstallFolder2 = "RaltaVia";
        public static readonly string AgentInstallFolder3 = "FSAC";
        /// <summary>
        /// Unlike the other folders, this relative path has no root and no environment variable.
        /// </summary>
        public static readonly string AgentTempDeployDir = "IBM\\Distr";
        /// <summary>
        /// Relative to a distribution folder. The architecture subfolder is its only difference
        /// from AgentDistrFileName64.
        /// </summary>
        public static readonly string AgentDistrFileName32 = "x86\\SBFileMonAgent.msi";
        public static readonly string AgentDistrFileName64 = "x64\\SBFileMonAgent.msi";
        public static readonly string AgentLogsFolder = "%ALLUSERSPROFILE%\\IBM\\Selnetec\\ActivityMonitor\\Logs\\";
        /// <summary>
        /// Stored as text, so a caller that needs a number has to parse it.
        /// </summary>
        public static readonly string AgentPort = "16025";
        /// <summary>
        /// Uses the same comment-line format as IniFileNameTemplate. It adds a line saying that
        /// passwords are DPAPI-protected and can only be decrypted on the same computer.
        /// </summary>
        public static readonly string AgentsIniFileNameTemplate = "; IBM Security Selnetec Activity Monitor agents configuration file\r\n; Passwords in this file are encrypted with the Data Protection API (DPAPI). They can be decrypted on this computer only.\r\n; Use the Activity Monitor Configuration tool to edit this file.\r\n";
        /// <summary>
        /// Has a trailing backslash like the logs folder, whereas DefaultArchiveFolder has none.
        /// </summary>
        public static readonly string DefaultSearchResultsFolder = "%ALLUSERSPROFILE%\\IBM\\Selnetec\\ActivityMonitor\\Search\\";
        public static readonly string DefaultArchiveFolder = "%ALLUSERSPROFILE%\\IBM\\Selnetec\\ActivityMonitor\\Archive";
        public static readonly string DefaultArchiveShareName = "SBACTIVITYLOGS";
    }
}
