using System;
using System.IO;
using System.Security.Principal;
using Branding;
using Dalsanor.Common;
using Microsoft.Win32;

namespace MonitorService.Model.Utils
{
    /// <summary>
    /// Locations and limits shared by the agent, the services and the console. Each value can be
    /// set by the appSettings key of the same name; the folders default to the branding folders
    /// under %ALLUSERSPROFILE% (the common application data folder where that variable is unset).
    /// </summary>
    public static class ManagementConfig
    {
        public static int AgentPort
        {
            get { return Config.Get("AgentPort", int.Parse(Strings.AgentPort)); }
        }

        public static string AgentProtocol
        {
            get { return Config.Get("AgentProtocol", "net.tcp"); }
        }

        public static int AgentMaxBufferSize
        {
            get { return Config.Get("AgentMaxBufferSize", 64 * 1024 * 1024); }
        }

        public static long AgentMaxMessageSize
        {
            get { return Config.Get("AgentMaxMessageSize", 64L * 1024 * 1024); }
        }

        public static SecurityIdentifier AdminGroupSid
        {
            get { return new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null); }
        }

        /// <summary>
        /// The folder of the INI file with a trailing separator: the registry ConfigPath's folder
        /// when set, else the default INI folder.
        /// </summary>
        public static string IniFilePathWithoutFileName
        {
            get
            {
                var folder = Config.Get("IniFilePathWithoutFileName", string.Empty);
                if (folder.IsNullOrEmpty())
                {
                    string iniPath = null;
                    using (var key = Registry.LocalMachine.OpenSubKey(Strings.IniLocationRegistryKey))
                    {
                        if (key != null)
                            iniPath = key.GetValue(Strings.IniLocationRegistryValue) as string;
                    }
                    folder = !iniPath.IsNullOrEmpty() ? Path.GetDirectoryName(iniPath) : ExpandPath(Strings.DefaultIniFolder);
                }
                return WithSeparator(folder);
            }
        }

        public static string LogsDirectoryPathServices
        {
            get { return Config.Get("LogsDirectoryPathServices", ExpandPath(Strings.DefaultLogsFolder)); }
        }

        public static string LogsDirectoryPath
        {
            get { return Config.Get("LogsDirectoryPath", ExpandPath(Strings.AgentLogsFolder)); }
        }

        public static string AgentsIniFilePath
        {
            get
            {
                return Config.Get("AgentsIniFilePath",
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        Native(Strings.ConfigurationDataFolder), "Agents.ini"));
            }
        }

        /// <summary>
        /// The folder beside the console that holds the agent packages and the MSI launcher.
        /// </summary>
        public static string DistrDirectoryPath
        {
            get { return Config.Get("DistrDirectoryPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Distr")); }
        }

        /// <summary>
        /// Expands %VARIABLES% of a branding path; an unset %ALLUSERSPROFILE% stands for the common
        /// application data folder, and backslashes become the platform's separator.
        /// </summary>
        public static string ExpandPath(string path)
        {
            var expanded = Environment.ExpandEnvironmentVariables(path);
            if (expanded.Contains("%ALLUSERSPROFILE%"))
                expanded = expanded.Replace("%ALLUSERSPROFILE%", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            return Native(expanded);
        }

        private static string Native(string path)
        {
            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string WithSeparator(string folder)
        {
            return folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
        }
    }
}
