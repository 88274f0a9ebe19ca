using System;
using System.Linq;

namespace Branding
{
    /// <summary>
    /// Central table of product names, service names, file names, registry locations and default
    /// folders shared across the product. IniLocationRegistryKey and ProductCodeRegistryKey are the
    /// same key, so the configuration path, product code and version values sit together.
    /// FileMonitorInstallation opens that key under HKEY_LOCAL_MACHINE. Folder values containing
    /// %ALLUSERSPROFILE% are expanded with Environment.ExpandEnvironmentVariables. A result that is
    /// still not rooted is joined to the native Program Files path. IniFileName is both the default
    /// for --ini-file and the file that Initialize creates and registers. Values whose comments say
    /// they must not change are matched outside this file. The configuration templates end with a
    /// line break, which their comments say to keep.
    /// </summary>
    static class Strings
    {
        ///<summary>Mode</summary><remarks>Values can be either IBM or Dalsanor</remarks>
        public static readonly string Mode =                                @"IBM";
        ///<summary>Subject CA Name</summary>
        public static readonly string CAName =                              @"IBM Corporation";  // don't change this (it is used for version upgrade)
        ///<summary>AMQP license</summary>
        public static readonly string AmqpLicense =                         @"Licensed under IBM Software License Terms. See https://www.vendor.example/";
        ///<summary>AMQP product</summary>
        public static readonly string AmqpProduct =                         @"FAMVLB";
        ///<summary>Product icon in WPF Viper</summary>
        public static readonly string Icon =                                @"/Configuration;component/Resources/Selnetec.ico";

        ///<summary>Company name (full)</summary>
        public static readonly string CompanyNameFull =                     @"IBM Corporation";
        ///<summary>Company name (short)</summary>
        public static readonly string CompanyNameShort =                    @"IBM";
        ///<summary>Copyright text</summary>
        public static readonly string Copyright =                           @"© 2018 IBM Corporation. ALL RIGHTS RESERVED.";
        ///<summary>URL of the company site</summary>
        public static readonly string CompanyWebSiteUrl =                   @"http://www.vendor.example";
        ///<summary>URL of the product support page</summary>
        public static readonly string TechSupportUrl =                      @"https://www.vendor.example/support/home/";

        ///<summary>Console product title</summary>
        public static readonly string ConsoleProductName =                  @"IBM Security Selnetec Activity Monitor";
        ///<summary>Console name of the user manual</summary>
        public static readonly string ConsoleProductDocumentation =         @"IBM Security Selnetec Activity Monitor User Guide";
        ///<summary>Console shortcut name</summary>
        public static readonly string ConsoleShortcutName =                 @"IBM Security Selnetec Activity Monitor";

        ///<summary>Configuration tool short product name</summary>
        public static readonly string ConfigurationConsoleShortName =       @"Activity Monitor Configuration";
        ///<summary>Configuration tool long product name</summary>
        public static readonly string ConfigurationConsoleLongName =        @"IBM Security Selnetec Activity Monitor Configuration";
        ///<summary>Configuration data folder</summary>
        public static readonly string ConfigurationDataFolder =             @"IBM\Selnetec\ActivityMonitor";
        ///<summary>Name of the configuration data file</summary>
        public static readonly string ConfigurationConfigFile =             @"FileActivityMonitor.ini";

        ///<summary>Feature name in a license file</summary>
        public static readonly string LicenseFeatureName =                  @"FileSystemActivity";
        ///<summary>Feature display name in a license file</summary>
        public static readonly string LicenseFeatureDisplayName =           @"File System Activity";

        ///<summary>Command line interface short product name</summary>
        public static readonly string ConfigurationCLIShortName =           @"Activity Monitor CLI";
        ///<summary>Command line interface long product name</summary>
        public static readonly string ConfigurationCLILongName =            @"IBM Security Selnetec Activity Monitor Command-line Interface";

        ///<summary>Configuration agent service executable name</summary>
        public static readonly string ConfigurationAgentServiceFileName =           @"ConfigurationAgent.exe";
        ///<summary>Configuration agent service name</summary>
        public static readonly string ConfigurationAgentServiceName =               @"IBMActivityMonitorAgentSvc";
        ///<summary>Configuration agent service display name</summary>
        public static readonly string ConfigurationAgentServiceDisplayName =        @"IBM Security Selnetec Activity Monitor Agent Service";
        ///<summary>Configuration agent service description</summary>
        public static readonly string ConfigurationAgentServiceDescription =        @"Controls SharePoint and NAS monitoring services";

        ///<summary>NetApp monitoring service executable name</summary>
        public static readonly string NetAppServiceFileName =                       @"FPolicyServerSvc.exe";
        ///<summary>NetApp monitoring service name</summary>
        public static readonly string NetAppServiceName =                           @"IBMActivityMonitorFPolicySvc";
        ///<summary>NetApp monitoring service display name</summary>
        public static readonly string NetAppServiceDisplayName =                    @"IBM Security Selnetec NetApp Monitoring Service";
        ///<summary>NetApp monitoring service description</summary>
        public static readonly string NetAppServiceDescription =                    @"Monitors and collects file system events from NetApp network appliances";
        ///<summary>Default FPolicy name</summary>
        public static readonly string NetAppDefaultPolicyName =                     @"Selnetec";

        ///<summary>EMC monitoring service executable name</summary>
        public static readonly string CelerraServiceFileName =                      @"CelerraServerSvc.exe";
        ///<summary>EMC monitoring service name</summary>
        public static readonly string CelerraServiceName =                          @"IBMActivityMonitorEmcSvc";
        ///<summary>EMC monitoring service display name</summary>
        public static readonly string CelerraServiceDisplayName =                   @"IBM Security Selnetec EMC Monitoring Service";
        ///<summary>EMC monitoring service description</summary>
        public static readonly string CelerraServiceDescription =                   @"Monitors and collects file system events from EMC network appliances";

        ///<summary>CEE service endpoint</summary>
        public static readonly string CelerraServiceCeeRegisterEndpoint =           @"StealthAUDIT";
        ///<summary>CEE service version</summary>
        public static readonly string CelerraServiceCeeRegisterVersion =            @"1.2";
        ///<summary>CEE service description</summary>
        public static readonly string CelerraServiceCeeRegisterDescription =        @"IBM Selnetec";
        ///<summary>CEE service OneFs name</summary>
        public static readonly string CelerraServiceOneFsClientName =               @"Selnetec";

        ///<summary>Hitachi monitoring service executable name</summary>
        public static readonly string HitachiServiceFileName =                      @"HitachiService.exe";
        ///<summary>Hitachi monitoring service name</summary>
        public static readonly string HitachiServiceName =                          @"IBMActivityMonitorHitachiSvc";
        ///<summary>Hitachi monitoring service display name</summary>
        public static readonly string HitachiServiceDisplayName =                   @"IBM Security Selnetec Hitachi NAS Monitoring Service";
        ///<summary>Hitachi monitoring service description</summary>
        public static readonly string HitachiServiceDescription =                   @"Monitors and collects file system events from Hitachi network appliances";

        ///<summary>Logging service executable name</summary>
        public static readonly string LoggingServiceFileName =                      @"FSACLoggingSvc.exe";
        ///<summary>Logging service display name</summary>
        public static readonly string LoggingServiceDisplayName =                   @"IBM Security Selnetec Logging Service";
        ///<summary>Logging service description</summary>
        public static readonly string LoggingServiceDescription =                   @"Forwards activity events to files and syslog";
        ///<summary>Logging service service name</summary>
        public static readonly string LoggingServiceName =                          @"IBMActivityMonitorLoggingSvc";
        ///<summary>Logging pipe name</summary>
        public static readonly string LoggingServicePipeName =                      @"IBMActivityMonitorLogging";

        ///<summary>Windows driver service executable file name</summary>
        public static readonly string WindowsDriverServiceFileName =                @"SBTService.exe";
        ///<summary>Windows driver service name. Warning: this is a required value.</summary>
        public static readonly string WindowsDriverServiceName =                    @"SBTService";  // WARNING: cannot change this
        ///<summary>Windows driver service display name</summary>
        public static readonly string WindowsDriverServiceDisplayName =             @"IBM Security Selnetec Windows File Monitoring Service";
        ///<summary>Windows driver service description</summary>
        public static readonly string WindowsDriverServiceDescription =             @"File Activity Monitoring for Windows";

        ///<summary>Nasuni service name</summary>
        public static readonly string NasuniServiceName =                           @"IBMActivityMonitorNasuniSvc";
        ///<summary>Nasuni service file name</summary>
        public static readonly string NasuniServiceFileName =                       @"MonitorService45.exe";
        ///<summary>Nasuni service display name</summary>
        public static readonly string NasuniServiceDisplayName =                    @"IBM Security Selnetec Nasuni Monitoring Service";
        ///<summary>Nasuni service description</summary>
        public static readonly string NasuniServiceDescription =                    @"Monitors and collects file system events from Nasuni appliances";
        ///<summary>Nasuni monitor assembly file name</summary>
        public static readonly string NasuniMonitorFileName =                       @"NasuniMonitor.dll";

        ///<summary>SharePoint service name</summary>
        public static readonly string SharePointServiceName =                       @"IBMActivityMonitorSharePointSvc";

        ///<summary>SharePoint 2010 monitoring service executable name</summary>
        public static readonly string SharePoint2010ServiceFileName =               @"MonitorService35.exe";
        ///<summary>SharePoint 2010 monitoring service display name</summary>
        public static readonly string SharePoint2010ServiceDisplayName =            @"IBM Security Selnetec SharePoint 2010 Monitoring Service";
        ///<summary>SharePoint 2010 monitoring service description</summary>
        public static readonly string SharePoint2010ServiceDescription =            @"Monitors and collects activity events from SharePoint 2010";
        ///<summary>SharePoint2010 monitor assembly file name</summary>
        public static readonly string SharePoint2010MonitorFileName =               @"SharePointMonitor35.dll";

        ///<summary>SharePoint 2013 monitoring service executable name</summary>
        public static readonly string SharePoint2013ServiceFileName =               @"MonitorService40.exe";
        ///<summary>SharePoint 2013 monitoring service display name</summary>
        public static readonly string SharePoint2013ServiceDisplayName =            @"IBM Security Selnetec SharePoint 2013 Monitoring Service";
        ///<summary>SharePoint 2013 monitoring service description</summary>
        public static readonly string SharePoint2013ServiceDescription =            @"Monitors and collects activity events from SharePoint 2013";
        ///<summary>SharePoint 2013 monitor assembly file name</summary>
        public static readonly string SharePoint2013MonitorFileName =               @"SharePointMonitor40.dll";

        ///<summary>SharePoint 2016 monitoring service executable name</summary>
        public static readonly string SharePoint2016ServiceFileName =               @"MonitorService45.exe";
        ///<summary>SharePoint 2016 monitoring service display name</summary>
        public static readonly string SharePoint2016ServiceDisplayName =            @"IBM Security Selnetec SharePoint 2016 Monitoring Service";
        ///<summary>SharePoint 2016 monitoring service description</summary>
        public static readonly string SharePoint2016ServiceDescription =            @"Monitors and collects activity events from SharePoint 2016";
        ///<summary>SharePoint2016 monitor assembly file name</summary>
        public static readonly string SharePoint2016MonitorFileName =               @"SharePointMonitor45.dll";

        ///<summary>Default configuration path</summary>
        public static readonly string DefaultIniFolder = @"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor";
        ///<summary>Default logs location</summary>
        public static readonly string DefaultLogsFolder = @"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor\Logs\";
        ///<summary>Registry key to read configuration file location</summary>
        public static readonly string IniLocationRegistryKey = @"Software\IBM\Selnetec\ActivityMonitor";
        ///<summary>Registry value to read configuration file location</summary>
        public static readonly string IniLocationRegistryValue = "ConfigPath";
        ///<summary>Configuration file name</summary>
        public static readonly string IniFileName =         @"MonitoredHosts.ini";
        ///<summary>Default configuration file</summary>
        public static readonly string IniFileNameTemplate =
@"; IBM Security Selnetec Activity Monitor configuration file
; Use the Activity Monitor Configuration tool to edit this file.
";  // Keep an empty line

        ///<summary>Registry key with the product code</summary>
        public static readonly string ProductCodeRegistryKey = @"Software\IBM\Selnetec\ActivityMonitor";
        ///<summary>Registry key value with the product code</summary>
        public static readonly string ProductCodeRegistryValue = "ProductCode";
        ///<summary>Registry value containing product version</summary>
        public static readonly string VersionRegistryValue = "Version";
        ///<summary>Syslog product name</summary>
        public static readonly string SyslogProductName = @"Selnetec";

        ///<summary>GUID of the console installer to upgrade the product</summary>
        public static readonly string ConsoleUpgradeCode = @"9544987B-794D-40AE-B75B-7288A349EA83";
        ///<summary>Installation folder</summary>
        public static readonly string ConsoleInstallFolder1 = @"DalsaNor";
        ///<summary>Installation folder</summary>
        public static readonly string ConsoleInstallFolder2 = @"File Monitoring";

        ///<summary>Agent MSI 32-bit product name</summary>
        public static readonly string AgentProductName32 = @"DalsaNor Activity Monitor Agent 32-bit";
        ///<summary>Agent MSI 64-bit product name</summary>
        public static readonly string AgentProductName64 = @"DalsaNor Activity Monitor Agent 64-bit";
        ///<summary>Name of the firewall rule</summary>
        public static readonly string AgentFirewallRuleName = @"DalsaNor Activity Monitor Agent Service";
        ///<summary>Description of the firewall rule</summary>
        public static readonly string AgentFirewallRuleDescription = @"Allows remote access to the DalsaNor Activity Monitor Agent";
        ///<summary>GUID of the agent installer to upgrade the product</summary>
        public static readonly string AgentUpgradeCode = @"aa509872-55e9-4703-b0cb-2d4d4923e4b3";
        ///<summary>Installation folder</summary>
        public static readonly string AgentInstallFolder1 = @"DalsaNor";
        ///<summary>Installation folder</summary>
        public static readonly string AgentInstallFolder2 = @"StealthAUDIT";
        ///<summary>Installation folder</summary>
        public static readonly string AgentInstallFolder3 = @"FSAC";
        ///<summary>Folder under %PROGRAMDATA% where distributable is temporarily stored prior to installation</summary>
        public static readonly string AgentTempDeployDir = @"IBM\Distr";
        ///<summary>Distributable relative path</summary>
        public static readonly string AgentDistrFileName32 = @"x86\SBFileMonAgent.msi";
        ///<summary>Distributable relative path</summary>
        public static readonly string AgentDistrFileName64 = @"x64\SBFileMonAgent.msi";

        ///<summary>Default logs location on REMOTE agent</summary>
        public static readonly string AgentLogsFolder = @"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor\Logs\";
        ///<summary>Default agent port</summary>
        public static readonly string AgentPort = "16025";
        ///<summary>Default agents configuration file</summary>
        public static readonly string AgentsIniFileNameTemplate =
@"; IBM Security Selnetec Activity Monitor agents configuration file
; Passwords in this file are encrypted with the Data Protection API (DPAPI). They can be decrypted on this computer only.
; Use the Activity Monitor Configuration tool to edit this file.
";  // Keep an empty line

        ///<summary>Default search results folder</summary>
        public static readonly string DefaultSearchResultsFolder = @"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor\Search\";
        ///<summary>Default archive folder</summary>
        public static readonly string DefaultArchiveFolder = @"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor\Archive";
        ///<summary>Default archive share name</summary>
        public static readonly string DefaultArchiveShareName = @"SBACTIVITYLOGS";
    }
}
