namespace Branding
{
    /// <summary>
    /// Fields are static readonly rather than const, so other assemblies read the value at run time
    /// instead of embedding a copy when they are compiled.
    /// </summary>
    internal static class Strings
    {
        // This structure gets propagated to the Branding.wxi file by the build process.
        // Don't change its formatting.

        // Targetted configuration
        public static readonly string Mode = "IBM";

        // CA Certificate
        public static readonly string CAName = "IBM Corporation";

        // AMQP license string
        public static readonly string AmqpLicense = "Licensed under IBM Software License Terms. See https://www.ibm.example/";

        // AMQP product name
        public static readonly string AmqpProduct = "FAMVLB";
        
        // COMPANY BRANDING values
        
        // The path to the icon file that should be used by the console
        public static readonly string Icon = "/Configuration;component/Resources/Selnetec.ico";

        // The Company full name to be used in installer related stuff.
        public static readonly string CompanyNameFull = "IBM Corporation";

        // The short Company name to be used in installer related stuff.
        public static readonly string CompanyNameShort = "IBM";

        // Used as both the legal copyright information and the manufacturer of the product in the Programs and Features applet.
        public static readonly string Copyright = "© 2018 IBM Corporation. ALL RIGHTS RESERVED.";

        // The company web site URL.
        public static readonly string CompanyWebSiteUrl = "http://www.ibm.example";

        // The technical support URL.
        public static readonly string TechSupportUrl = "https://www.ibm.example/support/home/";

        // PRODUCT/CONSOLE BRANDING values

        // The product's full name (Internally, this is referred to as the Console full name).
        // Used as the product title on the console's splash screen and installer welcome dialog (and associated about box).
        public static readonly string ConsoleProductName = "IBM Security Selnetec Activity Monitor";

        // The product documentation name.
        public static readonly string ConsoleProductDocumentation = "IBM Security Selnetec Activity Monitor User Guide";

        // The console shortcut name in the start menu.
        public static readonly string ConsoleShortcutName = "IBM Security Selnetec Activity Monitor";

        // Configuration console
        public static readonly string ConfigurationConsoleShortName = "Activity Monitor Configuration";
        /// <summary>
        /// ConfigurationDataFolder is relative and matches the tail of DefaultIniFolder and
        /// IniLocationRegistryKey. Change all three together.
        /// </summary>
        public static readonly string ConfigurationConsoleLongName = "IBM Security Selnetec Activity Monitor Configuration";
        public static readonly string ConfigurationDataFolder = @"IBM\Selnetec\ActivityMonitor";
        public static readonly string ConfigurationConfigFile = "FileActivityMonitor.ini";
        public static readonly string LicenseFeatureName = "FileSystemActivity";
        public static readonly string LicenseFeatureDisplayName = "File System Activity";

        // Configuration console command-line version
        public static readonly string ConfigurationCLIShortName = "Activity Monitor CLI";
        public static readonly string ConfigurationCLILongName = "IBM Security Selnetec Activity Monitor Command-line Interface";

        // Configuration service entities and naming
        public static readonly string ConfigurationAgentServiceFileName = "ConfigurationAgent.exe";
        /// <summary>
        /// Service names identify the installed services. If a name changes, an already installed
        /// service is no longer found under the new name.
        /// </summary>
        public static readonly string ConfigurationAgentServiceName = "IBMActivityMonitorAgentSvc";
        public static readonly string ConfigurationAgentServiceDisplayName = "IBM Security Selnetec Activity Monitor Agent Service";
        public static readonly string ConfigurationAgentServiceDescription = "Controls SharePoint and NAS monitoring services";

        // NetApp service entities and naming
        public static readonly string NetAppServiceFileName = "FPolicyServerSvc.exe";
        public static readonly string NetAppServiceName = "IBMActivityMonitorFPolicySvc";
        public static readonly string NetAppServiceDisplayName = "IBM Security Selnetec NetApp Monitoring Service";
        public static readonly string NetAppServiceDescription = "Monitors and collects file system events from NetApp network appliances";
        public static readonly string NetAppDefaultPolicyName = "Selnetec";

        // EMC service entities and naming
        public static readonly string CelerraServiceFileName = "CelerraServerSvc.exe";
        public static readonly string CelerraServiceName = "IBMActivityMonitorEmcSvc";
        public static readonly string CelerraServiceDisplayName = "IBM Security Selnetec EMC Monitoring Service";
        public static readonly string CelerraServiceDescription = "Monitors and collects file system events from EMC network appliances";
        /// <summary>
        /// The same string is also used as AgentInstallFolder2.
        /// </summary>
        public static readonly string CelerraServiceCeeRegisterEndpoint = "RaltaVia";
        public static readonly string CelerraServiceCeeRegisterVersion = "1.2";    // This is the base version, as it 
                                                                                    // should go into the registry, without 
                                                                                    // Company prefix
        public static readonly string CelerraServiceCeeRegisterDescription = "IBM Selnetec";
        public static readonly string CelerraServiceOneFsClientName = "Selnetec";

        // Hitachi service entities and naming
        public static readonly string HitachiServiceFileName = "HitachiService.exe";
        public static readonly string HitachiServiceName = "IBMActivityMonitorHitachiSvc";
        public static readonly string HitachiServiceDisplayName = "IBM Security Selnetec Hitachi NAS Monitoring Service";
        public static readonly string HitachiServiceDescription = "Monitors and collects file system events from Hitachi network appliances";

        // Logging service entities and naming
        public static readonly string LoggingServiceFileName = "FSACLoggingSvc.exe";
        public static readonly string LoggingServiceDisplayName = "IBM Security Selnetec Logging Service";
        public static readonly string LoggingServiceDescription = "Forwards activity events to files and syslog";
        public static readonly string LoggingServiceName = "IBMActivityMonitorLoggingSvc";
        /// <summary>
        /// Keep this as a bare name. LoggingServer adds the \\.\pipe\ prefix, and every client must
        /// open the same name.
        /// </summary>
        public static readonly string LoggingServicePipeName = "IBMActivityMonitorLogging";

        // Windows Driver service entities and naming
        public static readonly string WindowsDriverServiceFileName = "SBTService.exe";
        public static readonly string WindowsDriverServiceName = "SBTService";             // Sandbox v3's service name must be 
                                                                                            // unchanged for now due to legacy C++ code
                                                                                            // which uses this name for registry access
        public static readonly string WindowsDriverServiceDisplayName = "IBM Security Selnetec Windows File Monitoring Service";
        public static readonly string WindowsDriverServiceDescription = "File Activity Monitoring for Windows";

        // Nasuni service entities and naming
        public static readonly string NasuniServiceName = "IBMActivityMonitorNasuniSvc";
        /// <summary>
        /// This is the same executable file name as SharePoint2016ServiceFileName. The two services
        /// differ only by the monitor DLL they load.
        /// </summary>
        public static readonly string NasuniServiceFileName = "MonitorService45.exe";
        public static readonly string NasuniServiceDisplayName = "IBM Security Selnetec Nasuni Monitoring Service";
        public static readonly string NasuniServiceDescription = "Monitors and collects file system events from Nasuni appliances";
        public static readonly string NasuniMonitorFileName = "NasuniMonitor.dll";

        // SharePoint service entities and naming

        // Service name is the same for all
        public static readonly string SharePointServiceName = "IBMActivityMonitorSharePointSvc";

        // Service details for 2010
        public static readonly string SharePoint2010ServiceFileName = "MonitorService35.exe";
        public static readonly string SharePoint2010ServiceDisplayName = "IBM Security Selnetec SharePoint 2010 Monitoring Service";
        public static readonly string SharePoint2010ServiceDescription = "Monitors and collects activity events from SharePoint 2010";
        public static readonly string SharePoint2010MonitorFileName = "SharePointMonitor35.dll";

        // Service details for 2013
        public static readonly string SharePoint2013ServiceFileName = "MonitorService40.exe";
        public static readonly string SharePoint2013ServiceDisplayName = "IBM Security Selnetec SharePoint 2013 Monitoring Service";
        public static readonly string SharePoint2013ServiceDescription = "Monitors and collects activity events from SharePoint 2013";
        public static readonly string SharePoint2013MonitorFileName = "SharePointMonitor40.dll";

        // Service details for 2016
        public static readonly string SharePoint2016ServiceFileName = "MonitorService45.exe";
        public static readonly string SharePoint2016ServiceDisplayName = "IBM Security Selnetec SharePoint 2016 Monitoring Service";
        public static readonly string SharePoint2016ServiceDescription = "Monitors and collects activity events from SharePoint 2016";
        public static readonly string SharePoint2016MonitorFileName = "SharePointMonitor45.dll";

        // A default folder to be used for various config files
        public static readonly string DefaultIniFolder = @"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor";

        // A default folder to be used for storing cached activity files
        public static readonly string DefaultLogsFolder = @"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor\Logs\";

        // The name of the registry key under HKLM that is used to store
        // the installation path for the configuration service and console
        public static readonly string IniLocationRegistryKey = @"Software\IBM\Selnetec\ActivityMonitor";

        // The value of the registry entry that defines the path
        public static readonly string IniLocationRegistryValue = "ConfigPath";

        // The default file name for the initialization file
        public static readonly string IniFileName = "MonitoredHosts.ini";

        // The header to the default ini file
        public static readonly string IniFileNameTemplate =
            "; IBM Security Selnetec Activity Monitor configuration file\r\n" +
            "; Use the Activity Monitor Configuration tool to edit this file.\r\n";

        // The name of the registry key under HKLM that is used to store
        // the product code of the installed MSI
        public static readonly string ProductCodeRegistryKey = @"Software\IBM\Selnetec\ActivityMonitor";
        /// <summary>
        /// This key is the same as IniLocationRegistryKey. ProductCode, Version and ConfigPath
        /// share one key, so the value names must stay distinct.
        /// </summary>
        public static readonly string ProductCodeRegistryValue = "ProductCode";
        public static readonly string VersionRegistryValue = "Version";

        // The name to be used in the "Product/Enterprise name" field when sending
        // Syslog events. This will also appear in the "Product/Enterprise name" 
        // field in the Enterprise Management Console events
        // NOTE - the product name isn't branded with the company name, only with
        // the product name which will persist for as long as the product is 
        // available. Changing the value may be a breaking change in the future
        // based upon how people are using this field.
        public static readonly string SyslogProductName = "Selnetec";

        // The upgrade code of the console MSI package
        public static readonly string ConsoleUpgradeCode = "9544987B-794D-40AE-B75B-7288A349EA83";

        // The installation path of the console MSI package should be as
        // follows: %ProgramFiles(x86)%\InstallFolder1\InstallFolder2
        // e.g. %ProgramFiles(x86)%\DalsaNor\File Monitoring
        public static readonly string ConsoleInstallFolder1 = @"DalsaNor";
        /// <summary>
        /// Joined with ConsoleInstallFolder1 this gives %ProgramFiles(x86)%\DalsaNor\File
        /// Monitoring.
        /// </summary>
        public static readonly string ConsoleInstallFolder2 = @"File Monitoring";

        // The names of the agent's products as they appear in Add/Remove Programs
        public static readonly string AgentProductName32 = "DalsaNor Activity Monitor Agent 32-bit";
        /// <summary>
        /// The 32-bit and 64-bit names must differ so that both entries can be told apart in
        /// Add/Remove Programs.
        /// </summary>
        public static readonly string AgentProductName64 = "DalsaNor Activity Monitor Agent 64-bit";

        // The Firewall rule that allows accesses to the service
        public static readonly string AgentFirewallRuleName = @"DalsaNor Activity Monitor Agent Service";
        public static readonly string AgentFirewallRuleDescription = @"Allows remote access to the DalsaNor Activity Monitor Agent";

        // The agent's Upgrade Code, used to check if already installed
        public static readonly string AgentUpgradeCode = @"aa509872-55e9-4703-b0cb-2d4d4923e4b3";

        // The installation path should be as follows: 
        // %ProgramFiles(x86)%\InstallFolder1\InstallFolder2\InstallFolder3
        public static readonly string AgentInstallFolder1 = @"DalsaNor";
        /// <summary>
        /// Together these give %ProgramFiles(x86)%\DalsaNor\RaltaVia\FSAC.
        /// </summary>
        public static readonly string AgentInstallFolder2 = @"RaltaVia";
        public static readonly string AgentInstallFolder3 = @"FSAC";

        // Deploy to the following folder under the %WinDir% folder
        public static readonly string AgentTempDeployDir = @"IBM\Distr";

        // The names of the source MSI distribution file for x86 and x64.
        // They will be deployed to the above folder
        public static readonly string AgentDistrFileName32 = @"x86\SBFileMonAgent.msi";
        /// <summary>
        /// These paths are relative to AgentTempDeployDir, e.g.
        /// %WinDir%\IBM\Distr\x64\SBFileMonAgent.msi. Both files share one name, so only the
        /// architecture subfolder keeps them apart.
        /// </summary>
        public static readonly string AgentDistrFileName64 = @"x64\SBFileMonAgent.msi";

        // The default location of the log files on the agent
        public static readonly string AgentLogsFolder = @"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor\Logs\";

        // The default port to be used by the configuration console to connect to the agent (Default is 16025)
        public static readonly string AgentPort = @"16025";

        // The header to the agents ini file
        public static readonly string AgentsIniFileNameTemplate =
            "; IBM Security Selnetec Activity Monitor agents configuration file\r\n" +
            "; Passwords in this file are encrypted with the Data Protection API (DPAPI). They can be decrypted on this computer only.\r\n" +
            "; Use the Activity Monitor Configuration tool to edit this file.\r\n";

         // A default folder to be used for accessing the search results
        public static readonly string DefaultSearchResultsFolder = @"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor\Search\";

        // Default folder and share name for the archive
        public static readonly string DefaultArchiveFolder = @"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor\Archive";
        /// <summary>
        /// This is the share name exposed for DefaultArchiveFolder.
        /// </summary>
        public static readonly string DefaultArchiveShareName = "SBACTIVITYLOGS";
    }
}
