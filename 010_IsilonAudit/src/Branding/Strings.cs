/*
 * Holds the product's fixed text as static readonly strings, grouped by component: display names,
 * Windows service names, executable and library file names, folder paths, registry locations and
 * headers for configuration files. Each value is set once when the class is first used and cannot
 * be reassigned afterwards. Nothing here reads the registry, touches the file system or expands
 * environment variables. The strings are only data that other code combines, expands and
 * registers.
 */
using Microsoft.Win32;
using System;
using System.Linq;

namespace Branding
{
    static class Strings
    {
        public static readonly string Mode = "IBM";

        public static readonly string CAName = "IBM Corporation";

        // Licensing
        public static readonly string AmqpLicense = "Licensed under IBM Software License Terms. See https://www.ibm.example/";
        public static readonly string AmqpProduct = "FAMVLB";

        // Selnetec
        public static readonly string Icon = "/Configuration;component/Resources/Selnetec.ico";
        /// <summary>
        /// Same text as CAName, but the two are separate fields, so changing one leaves the other
        /// as it is.
        /// </summary>
        public static readonly string CompanyNameFull = "IBM Corporation";
        public static readonly string CompanyNameShort = "IBM";
        public static readonly string Copyright = "© 2018 IBM Corporation. ALL RIGHTS RESERVED.";
        public static readonly string CompanyWebSiteUrl = "http://www.ibm.example";
        public static readonly string TechSupportUrl = "https://www.ibm.example/support/home/";

        // Console
        public static readonly string ConsoleProductName = "IBM Security Selnetec Activity Monitor";
        public static readonly string ConsoleProductDocumentation = "IBM Security Selnetec Activity Monitor User Guide";
        /// <summary>
        /// Same text as ConsoleProductName. Keep both in step if the shortcut should carry the
        /// product name.
        /// </summary>
        public static readonly string ConsoleShortcutName = "IBM Security Selnetec Activity Monitor";

        // Configuration
        public static readonly string ConfigurationConsoleShortName = "Activity Monitor Configuration";
        public static readonly string ConfigurationConsoleLongName = "IBM Security Selnetec Activity Monitor Configuration";
        /// <summary>
        /// Relative path with no drive or root, so it has to be joined to a base folder before use.
        /// It matches the part of DefaultIniFolder that follows the %ALLUSERSPROFILE% token.
        /// </summary>
        public static readonly string ConfigurationDataFolder = @"IBM\Selnetec\ActivityMonitor";
        /// <summary>
        /// This is a different file from IniFileName below, so the two names must not be swapped.
        /// </summary>
        public static readonly string ConfigurationConfigFile = "FileActivityMonitor.ini";
        public static readonly string LicenseFeatureName = "FileSystemActivity";
        public static readonly string LicenseFeatureDisplayName = "File System Activity";

        // CLI
        public static readonly string ConfigurationCLIShortName = "Activity Monitor CLI";
        public static readonly string ConfigurationCLILongName = "IBM Security Selnetec Activity Monitor Command-line Interface";

        // Configuration Agent
        public static readonly string ConfigurationAgentServiceFileName = "ConfigurationAgent.exe";
        /// <summary>
        /// Service names here and in the groups below contain no spaces, because Windows uses them
        /// as service keys. The display names and descriptions are free text that Windows shows in
        /// its service list.
        /// </summary>
        public static readonly string ConfigurationAgentServiceName = "IBMActivityMonitorAgentSvc";
        public static readonly string ConfigurationAgentServiceDisplayName = "IBM Security Selnetec Activity Monitor Agent Service";
        public static readonly string ConfigurationAgentServiceDescription = "Controls SharePoint and NAS monitoring services";

        // FPolicy
        public static readonly string NetAppServiceFileName = "FPolicyServerSvc.exe";
        public static readonly string NetAppServiceName = "IBMActivityMonitorFPolicySvc";
        public static readonly string NetAppServiceDisplayName = "IBM Security Selnetec NetApp Monitoring Service";
        public static readonly string NetAppServiceDescription = "Monitors and collects file system events from NetApp network appliances";
        public static readonly string NetAppDefaultPolicyName = "Selnetec";

        // Celerra
        public static readonly string CelerraServiceFileName = "CelerraServerSvc.exe";
        public static readonly string CelerraServiceName = "IBMActivityMonitorEmcSvc";
        public static readonly string CelerraServiceDisplayName = "IBM Security Selnetec EMC Monitoring Service";
        public static readonly string CelerraServiceDescription = "Monitors and collects file system events from EMC network appliances";
        public static readonly string CelerraServiceCeeRegisterEndpoint = "StealthAUDIT";
        /// <summary>
        /// Kept as the string "1.2" and never parsed, so it is passed on as text exactly as
        /// written.
        /// </summary>
        public static readonly string CelerraServiceCeeRegisterVersion = "1.2";
        public static readonly string CelerraServiceCeeRegisterDescription = "IBM Selnetec";
        public static readonly string CelerraServiceOneFsClientName = "Selnetec";

        // Hitachi
        public static readonly string HitachiServiceFileName = "HitachiService.exe";
        public static readonly string HitachiServiceName = "IBMActivityMonitorHitachiSvc";
        public static readonly string HitachiServiceDisplayName = "IBM Security Selnetec Hitachi NAS Monitoring Service";
        public static readonly string HitachiServiceDescription = "Monitors and collects file system events from Hitachi network appliances";
          
        // Logging
        public static readonly string LoggingServiceFileName = "FSACLoggingSvc.exe";
        public static readonly string LoggingServiceDisplayName = "IBM Security Selnetec Logging Service";
        public static readonly string LoggingServiceDescription = "Forwards activity events to files and syslog";
        public static readonly string LoggingServiceName = "IBMActivityMonitorLoggingSvc";
        public static readonly string LoggingServicePipeName = "IBMActivityMonitorLogging";

        // Windows Driver
        public static readonly string WindowsDriverServiceFileName = "SBTService.exe";
        public static readonly string WindowsDriverServiceName = "SBTService";
        public static readonly string WindowsDriverServiceDisplayName = "IBM Security Selnetec Windows File Monitoring Service";
        public static readonly string WindowsDriverServiceDescription = "File Activity Monitoring for Windows";

        // Nasuni
        public static readonly string NasuniServiceName = "IBMActivityMonitorNasuniSvc";
        /// <summary>
        /// This is the same executable name as SharePoint2016ServiceFileName. Anything that looks a
        /// service up by file name alone finds the same file for both.
        /// </summary>
        public static readonly string NasuniServiceFileName = "MonitorService45.exe";
        public static readonly string NasuniServiceDisplayName = "IBM Security Selnetec Nasuni Monitoring Service";
        public static readonly string NasuniServiceDescription = "Monitors and collects file system events from Nasuni appliances";
        public static readonly string NasuniMonitorFileName = "NasuniMonitor.dll";

        // SharePoint
        public static readonly string SharePointServiceName = "IBMActivityMonitorSharePointSvc";

        // SharePoint 2010
        public static readonly string SharePoint2010ServiceFileName = "MonitorService35.exe";
        /// <summary>
        /// Each SharePoint version has its own executable and monitor library, but all of them use
        /// the single SharePointServiceName above.
        /// </summary>
        public static readonly string SharePoint2010ServiceDisplayName = "IBM Security Selnetec SharePoint 2010 Monitoring Service";
        public static readonly string SharePoint2010ServiceDescription = "Monitors and collects activity events from SharePoint 2010";
        /// <summary>
        /// The numeric suffixes 35, 40 and 45 in the library names match those in the service file
        /// names of the same version.
        /// </summary>
        public static readonly string SharePoint2010MonitorFileName = "SharePointMonitor35.dll";

        // SharePoint 2013
        public static readonly string SharePoint2013ServiceFileName = "MonitorService40.exe";
        public static readonly string SharePoint2013ServiceDisplayName = "IBM Security Selnetec SharePoint 2013 Monitoring Service";
        public static readonly string SharePoint2013ServiceDescription = "Monitors and collects activity events from SharePoint 2013";
        public static readonly string SharePoint2013MonitorFileName = "SharePointMonitor40.dll";

        // SharePoint 2016
        public static readonly string SharePoint2016ServiceFileName = "MonitorService45.exe";
        public static readonly string SharePoint2016ServiceDisplayName = "IBM Security Selnetec SharePoint 2016 Monitoring Service";
        public static readonly string SharePoint2016ServiceDescription = "Monitors and collects activity events from SharePoint 2016";
        public static readonly string SharePoint2016MonitorFileName = "SharePointMonitor45.dll";

        // Monitored Hosts Configuration File
        public static readonly string DefaultIniFolder = @"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor";
        public static readonly string DefaultLogsFolder = @"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor\Logs\";
        /// <summary>
        /// A subkey path with no hive, so the caller picks the hive. ProductCodeRegistryKey holds
        /// the same path, which puts ConfigPath, ProductCode and Version under one key.
        /// </summary>
        public static readonly string IniLocationRegistryKey = @"Software\IBM\Selnetec\ActivityMonitor";
        public static readonly string IniLocationRegistryValue = @"ConfigPath";
        public static readonly string IniFileName = "MonitoredHosts.ini";
        /// <summary>
        /// Written as the start of a new file. Each line begins with ';' so it reads as a comment,
        /// and each ends with CRLF.
        /// </summary>
        public static readonly string IniFileNameTemplate = "; IBM Security Selnetec Activity Monitor configuration file\r\n" +
            "; Use the Activity Monitor Configuration tool to edit this file.\r\n";

        // ProductCode
        public static readonly string ProductCodeRegistryKey = @"Software\IBM\Selnetec\ActivityMonitor";
        /// <summary>
        /// These two value names are read under ProductCodeRegistryKey, the same key as
        /// IniLocationRegistryValue.
        /// </summary>
        public static readonly string ProductCodeRegistryValue = "ProductCode";
        public static readonly string VersionRegistryValue = "Version";

        // Syslog
        public static readonly string SyslogProductName = "Selnetec";

        // Console Deployment
        public static readonly string ConsoleUpgradeCode = "9544987B-794D-40AE-B75B-7288A349EA83";
        /// <summary>
        /// Two folder names kept as separate segments to be joined in order under a base folder.
        /// Neither contains a separator.
        /// </summary>
        public static readonly string ConsoleInstallFolder1 = "Fabrikam";
        public static readonly string ConsoleInstallFolder2 = "File Monitoring";

        // Agent Deployment
        public static readonly string AgentProductName32 = "Fabrikam Activity Monitor Agent 32-bit";
        public static readonly string AgentProductName64 = "Fabrikam Activity Monitor Agent 64-bit";
        public static readonly string AgentFirewallRuleName = "Fabrikam Activity Monitor Agent Service";
        public static readonly string AgentFirewallRuleDescription = "Allows remote access to the Fabrikam Activity Monitor Agent";
        /// <summary>
        /// Stored without braces and in lower case, while ConsoleUpgradeCode is upper case. Code
        /// that compares either one as text has to allow for the difference in case.
        /// </summary>
        public static readonly string AgentUpgradeCode = "aa509872-55e9-4703-b0cb-2d4d4923e4b3";
        /// <summary>
        /// Three folder segments to be joined in this order. As with the console folders, none of
        /// them carries a separator.
        /// </summary>
        public static readonly string AgentInstallFolder1 = "Fabrikam";
        public static readonly string AgentInstallFolder2 = "StealthAUDIT";
        public static readonly string AgentInstallFolder3 = "FSAC";
        public static readonly string AgentTempDeployDir = @"IBM\Distr";
        /// <summary>
        /// Both installer files share the same name and differ only by their x86 or x64 subfolder.
        /// These paths are relative.
        /// </summary>
        public static readonly string AgentDistrFileName32 = @"x86\SBFileMonAgent.msi";
        public static readonly string AgentDistrFileName64 = @"x64\SBFileMonAgent.msi";
        /// <summary>
        /// Same text as DefaultLogsFolder, including the trailing backslash, but kept as a separate
        /// field.
        /// </summary>
        public static readonly string AgentLogsFolder = @"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor\Logs\";
        /// <summary>
        /// Held as a string, so code that needs a number must parse it.
        /// </summary>
        public static readonly string AgentPort = "16025";
        /// <summary>
        /// Three comment lines, each ending with CRLF, written as the header of the agents file.
        /// The sentence about password encryption is only text in that header.
        /// </summary>
        public static readonly string AgentsIniFileNameTemplate = "; IBM Security Selnetec Activity Monitor agents configuration file\r\n" +
            "; Passwords in this file are encrypted with the Data Protection API (DPAPI). They can be decrypted on this computer only.\r\n" +
            "; Use the Activity Monitor Configuration tool to edit this file.\r\n";

        // Windows Search API Support
        public static readonly string DefaultSearchResultsFolder = @"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor\Search\"; 
        /// <summary>
        /// No trailing backslash here, unlike DefaultSearchResultsFolder just above.
        /// </summary>
        public static readonly string DefaultArchiveFolder = @"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor\Archive";
        /// <summary>
        /// Holds only a share name, with no server or path part.
        /// </summary>
        public static readonly string DefaultArchiveShareName = "SBACTIVITYLOGS";
    }
}
