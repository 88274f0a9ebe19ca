/*
 * Holds the default settings for a new storage device and fills them in. FillCommonDefaults sets
 * retention, reporting and read options. It also sets a bulk log path under the default logs
 * folder, choosing a file name that no existing device of the agent already uses.
 * FillDefaultWindowsOptions adds exclusion and inclusion lists and is meant for Windows devices
 * only.
 */
using System;
using System.IO;
using System.Linq;
using MonitorService.Model;
using Dalsanor.Common;

namespace Configuration.Management
{
    public static class DefaultValues
    {
        #region Const fields

        public const int DaysToRetainLogs = 10;
        public const int DaysToRetainLogsSI = 3;
        public const bool ReportUserNames = false;
        public const bool ReadOptimize = false;

        public const bool RecordReads = true;
        public const bool RecordUpdates = true;
        public const bool RecordCreates = true;
        public const bool RecordDirCreates = true;
        public const bool RecordDeletes = true;
        public const bool RecordDirDeletes = true;
        public const bool RecordPermissionChanges = true;
        public const bool RecordDirPermissionChanges = true;
        public const bool RecordRenames = true;
        public const bool RecordDirRenames = true;

        public const bool VssCreation = true;
        public const bool VssActivity = true;

        #endregion

        #region Static fields

        public static readonly string C_Prefix = "C:";
        public static readonly string[] IncludePaths = {C_Prefix};

        #endregion

        #region Methods

        public static void FillCommonDefaults(Agent agent, StorageDevice device)
        {
            string defaultLogPath = GetDefaultLogsPath();
            // The directory keeps its unexpanded environment variable; only the file name is made
            // unique against the agent's devices.
            device.BulkLogPath = Path.Combine(defaultLogPath, ComposeBulkLogFileName(agent, defaultLogPath, device.Host));
            device.DaysToRetainLog = DaysToRetainLogs;
            device.DaysToRetainLogSI = DaysToRetainLogsSI;
            device.ReportUserName = ReportUserNames;
            device.ReadOptimize = ReadOptimize;
            device.RecordReads = RecordReads;
        }

        /// <summary>
        /// Returns the path with %ProgramFiles% still unexpanded, followed by the branding folder
        /// name.
        /// </summary>
        public static string GetDefaultLogsPath() 
            => @"%ProgramFiles%\" + Branding.Strings.DefaultLogsFolder;

        public static string ComposeBulkLogFileName(Agent agent, string directory, string hostName) 
            => ComposeUniqueLogFileName(agent, directory, hostName, "{0}_Log{1}_.tsv");

        public static string ComposeNotifyLogFileName(Agent agent, string directory, string hostName) 
            => ComposeUniqueLogFileName(agent, directory, hostName, "{0}_NotifyLog{1}_.tsv");

        /// <summary>
        /// Tries the mask with an empty suffix, then 1, 2 and so on, until the full path matches no
        /// device's BulkLogPath. For host SRV1 and the bulk mask, SRV1_Log_.tsv is tried first; if
        /// a device already logs there, SRV1_Log1_.tsv follows. Only the file name is returned, and
        /// the caller joins it to the directory.
        /// </summary>
        private static string ComposeUniqueLogFileName(Agent agent, string directory, string hostName, string mask)
        {
            // Expanded, like the stored device paths in the comparison below, so paths stored with or
            // without environment variables both match.
            directory = Environment.ExpandEnvironmentVariables(directory);
            int dupIndex = 0;
            string fileName;
            string fullPath;
            do
            {
                fileName   = mask.FormatWith(hostName, dupIndex == 0 ? "" : dupIndex.ToString());
                fullPath   = Path.Combine(directory, fileName);
                dupIndex++;
            } while (agent.Devices.Any(d => Environment.ExpandEnvironmentVariables(d.BulkLogPath ?? "").EqualsNoCase(fullPath)));
            
            return fileName;
        }

        public static void FillDefaultWindowsOptions(StorageDevice device)
        {
            const string ExcludeSIDs       = "S-1-5-17;S-1-5-18;S-1-5-19;S-1-5-20";
            const string ExcludedProcesses = "SBTService.exe;FSAC;FPolicyServerSvc.exe;CelerraServerSvc.exe;FSACLoggingSvc.exe;" +
                                             "HitachiService.exe;SIWindowsAgent.exe;SIGPOAgent.exe;SIWorkstationAgent.exe;StealthAUDIT;" +
                                             "LogProcessorSrv.exe;SearchIndexer.exe;WindowsSearch.exe";
            const string ExcludedPaths     = @"%SystemRoot%;%ProgramFiles%;%ALLUSERSPROFILE%;%SystemDrive%\Documents and Settings;%SystemDrive%\Users";

            Arg.Satisfies(device.DeviceType == StorageDeviceType.Windows, "device", "The method supports Windows devices only.");

            // The three lists are kept as semicolon-separated constants and split into one array
            // entry per item.
            device.ExcludeSIDs       = ExcludeSIDs      .Split(';');
            device.ExcludeProcesses  = ExcludedProcesses.Split(';');
            device.ExcludePaths      = ExcludedPaths    .Split(';');
            // The include list is replaced by a single placeholder token, which is stored
            // unexpanded like the excluded paths.
            device.IncludePaths      = new[] {"%LOCAL_DRIVES%" };
        }

        #endregion
    }
}
