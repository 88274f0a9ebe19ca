/*
 * Finds log files for storage devices. Traverse lists dated bulk and notify logs that sit beside
 * each device's configured log path. TraverseArchive lists zipped copies in each device's archive
 * folder, over a network connection opened with the agent's archive credentials. Both return
 * LogFileInfo values that pair a file with its device, and TimePeriodFromUtc and TimePeriodToUtc
 * turn the date in the file name into a one-day UTC range. Traverse is lazy and reads directories
 * only while it is enumerated, while TraverseArchive reads every folder before it returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MonitorService.Model;
using MonitorService.Model.Utils.WNet;
using NLog;
using Dalsanor.Common;

namespace ConfigurationAgent.Model
{
    /// <summary>
    /// Pairs one log file with its device; being a struct, each copy carries its own cached period
    /// start.
    /// </summary>
    internal struct LogFileInfo
    {
        /// <summary>
        /// Takes the eight date digits before ".tsv" or ".tsv.zip", with or without a "_HHmmss" time
        /// after them, for example "bulk20240105.tsv.zip" and "bulk20240105_093000.tsv" give "20240105".
        /// </summary>
        private static readonly Regex LogDateRegex = new Regex(@".+([0-9]{8})(_[0-9]{6})?\.tsv(\.zip)?$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline);

        public StorageDevice Device;

        public FileInfo FileInfo;

        /// <summary>
        /// True when the full path is a UNC path, that is, it begins with two backslashes.
        /// </summary>
        public bool IsArchivedFile => FileInfo.FullName.StartsWith(@"\\");

        public bool IsZipFile;
        /// <summary>
        /// Cached start of the period; DateTime.MinValue means it has not been computed yet.
        /// </summary>
        private DateTime _fromUtc;

        public DateTime TimePeriodFromUtc
        {
            get
            {
                // Computed on first read only, because the getter writes the field; a read through
                // a copy, such as a readonly field, does not keep the result and parses again each
                // time.
                if (_fromUtc == DateTime.MinValue)
                {
                    Match match = LogDateRegex.Match(FileInfo.Name);
                    // The eight digits are read as local midnight and then converted to UTC, so
                    // the start moves by the local offset; a name that does not match falls back
                    // to the file's creation time, which is already UTC.
                    if (match.Success)
                        _fromUtc = DateTime.ParseExact(match.Groups[1].Value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal).ToUniversalTime();
                    else
                        _fromUtc = FileInfo.CreationTimeUtc;
                }
                return _fromUtc;
            }
        }

        public DateTime TimePeriodToUtc
        {
            // Each file covers one day from its start, so the end is exactly 24 hours later, also
            // in UTC.
            get { return TimePeriodFromUtc.AddDays(1); }
        }

        public override string ToString()
        {
            return "{0}: {1}".FormatWith(Device.Host, FileInfo);
        }
    }

    internal static class LogFilesTraverser
    {
        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Being an iterator, the null check and all directory reads run only when the result is
        /// first enumerated, and a new enumeration reads the directories again.
        /// </summary>
        public static IEnumerable<LogFileInfo> Traverse(IEnumerable<StorageDevice> devices)
        {
            Arg.IsNotNull(devices, "devices");

            List<StorageDevice> agentDevices = devices.ToList();

            // Makes one (path, device) pair per non-empty bulk and notify path, skipping paths
            // such as a drive root whose directory is null; Union drops pairs equal in both path
            // and device, and grouping by directory with case ignored reads a shared folder only
            // once.
            var groups = agentDevices
                .Where(d => !d.BulkLogPath.IsNullOrEmpty() && Path.GetDirectoryName(d.BulkLogPath) != null)
                .Select(d => new
                {
                    LogFilePath = d.BulkLogPath,
                    Device = d
                })
                .Union(agentDevices
                    .Where(d => !d.NotifyLogPath.IsNullOrEmpty() && Path.GetDirectoryName(d.NotifyLogPath) != null)
                    .Select(d => new
                    {
                        LogFilePath = d.NotifyLogPath,
                        Device = d
                    }))
                .GroupBy(pair => Path.GetDirectoryName(pair.LogFilePath), pair => pair, StringComparer.InvariantCultureIgnoreCase);

            foreach (var grouping in groups)
            {
                string directoryPath = grouping.Key;
                // A configured folder that does not exist yields nothing and raises no error.
                if (!Directory.Exists(directoryPath))
                    continue;

                // Splits each configured path into name and extension, e.g. a path ending in
                // bulk.tsv gives Name bulk, Extension .tsv and ZipExtension .tsv.zip.
                var patterns = grouping.Select(pair => new
                {
                    Name = Path.GetFileNameWithoutExtension(pair.LogFilePath),
                    Extension = Path.GetExtension(pair.LogFilePath),
                    ZipExtension = Path.GetExtension(pair.LogFilePath) + ".zip",
                    pair.Device
                }).ToList();


                var dirInfo = new DirectoryInfo(directoryPath);

                // Newest files by last write time come first, so a caller that stops enumerating
                // early still sees the latest logs.
                foreach (FileInfo fileInfo in dirInfo.GetFiles().OrderByDescending(fileInfo => fileInfo.LastWriteTime))
                {
                    // A file that matches several patterns, for example when two devices use the
                    // same log name, is yielded once for each of them.
                    foreach (var pattern in patterns)
                    {
                        if (!fileInfo.Name.StartsWith(pattern.Name, StringComparison.InvariantCultureIgnoreCase))
                            continue;
                        if (!fileInfo.Name.EndsWith(pattern.Extension, StringComparison.InvariantCultureIgnoreCase) &&
                            !fileInfo.Name.EndsWith(pattern.ZipExtension, StringComparison.InvariantCultureIgnoreCase))
                            continue;
                        // Rejects names with the right prefix and extension but other text between
                        // them, such as another log whose name starts with this one.
                        if (!CheckDateTimePath(fileInfo.Name, pattern.Name))
                            continue;
                        // IsZipFile is taken from the zip suffix; the period start is left to be
                        // computed on first read.
                        yield return new LogFileInfo
                        {
                            Device = pattern.Device,
                            FileInfo = fileInfo,
                            IsZipFile = fileInfo.Name.EndsWith(pattern.ZipExtension, StringComparison.InvariantCultureIgnoreCase)
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Accepts a name when the text between the log name and the extensions has the length of a
        /// date (8) or date and time (15 with '_' at index 8); only lengths and the underscore are
        /// checked, not digits. E.g. with pattern bulk, a file named bulk, 8 digits, '_', 6 digits,
        /// .tsv.zip leaves 15 characters, so it passes.
        /// </summary>
        private static bool CheckDateTimePath(string fileName, string pattern)
        {
            // The name without its last extension must be at least as long as pattern, which
            // Traverse ensures by its prefix check, or Substring throws.
            string dateTime = Path.GetFileNameWithoutExtension(fileName).Substring(pattern.Length);
            // Strips every remaining extension, so names ending in .tsv and .tsv.zip both reduce
            // to the bare date text.
            while (Path.HasExtension(dateTime))
            {
                dateTime = Path.GetFileNameWithoutExtension(dateTime);
            }

            return (dateTime.Length == 8 || dateTime.Length == 15 && dateTime[8] == '_');
        }

        /// <summary>
        /// Finds the zipped log files in the archive folders of the devices.
        /// </summary>
        public static IEnumerable<LogFileInfo> TraverseArchive(AgentSettings agentSettings, IEnumerable<StorageDevice> devices)
        {
            Arg.IsNotNull(agentSettings, "AgentSettings");
            Arg.IsNotNull(devices, "devices");
            // Filled eagerly, unlike Traverse, so the network connection below is opened and
            // closed before the caller sees any result, and the argument checks run at once.
            var archive = new List<LogFileInfo>();
            string result = string.Empty;
            string user = agentSettings.ArchiveUserName;
            string password = agentSettings.ArchivePassword;

            // A single connection made with the archive user name and password serves all devices
            // and is disposed when the loop ends.
            using (WNetConnection.Connect(user, password))
            {
                foreach (StorageDevice device in devices)
                {
                    try
                    {
                        // A device without a bulk log has no archive file; skipping it keeps the
                        // archives of the devices after it.
                        if (device.ArchiveLogFile.IsNullOrEmpty())
                            continue;
                        // Only the directory of ArchiveLogFile is used; its file name plays no
                        // part in matching.
                        string applicationPath = Path.GetDirectoryName(device.ArchiveLogFile);
                        if (Directory.Exists(applicationPath))
                        {
                            string applicationLogFileName;
                            // Archives are found by the live log name as a prefix in the top
                            // folder only, e.g. a bulk log bulk.tsv finds bulk*.zip; a null path
                            // gives a null name and is skipped.
                            applicationLogFileName = Path.GetFileNameWithoutExtension(device.BulkLogPath);
                            if (!applicationLogFileName.IsNullOrEmpty())
                            {
                                var applicationLogFiles = new DirectoryInfo(applicationPath).GetFiles($"{applicationLogFileName}*.zip", SearchOption.TopDirectoryOnly);
                                Log.Debug("TraverseArchive: The Directory: {0}, prefix: {1}, found: {2} files", applicationPath, applicationLogFileName + "*.zip", applicationLogFiles.Length);

                                archive.AddRange(applicationLogFiles.Select(f => new LogFileInfo
                                {
                                    FileInfo = f,
                                    Device = device,
                                    IsZipFile = true
                                }));

                            }

                            applicationLogFileName = Path.GetFileNameWithoutExtension(device.NotifyLogPath);
                            // The same search runs for the notify log name, so a file that matches
                            // both prefixes is added once for each.
                            if (!applicationLogFileName.IsNullOrEmpty())
                            {
                                var applicationLogFiles = new DirectoryInfo(applicationPath).GetFiles(applicationLogFileName + "*.zip", SearchOption.TopDirectoryOnly);
                                Log.Debug("TraverseArchive: The Directory: {0}, prefix: {1}, found: {2} files", applicationPath, applicationLogFileName + "*.zip", applicationLogFiles.Length);
                                archive.AddRange(applicationLogFiles.Select(f => new LogFileInfo
                                {
                                    FileInfo = f,
                                    Device = device,
                                    IsZipFile = true
                                }));
                            }
                        }
                        else Log.Trace("TraverseArchive: The Directory not Exists {0}", applicationPath);
                    }
                    catch (Exception ex)
                    {
                        // An error on one device is logged, and the loop goes on, so files already
                        // collected and later devices are still returned.
                        result = ex.Message;
                        Log.Error("TraverseArchive: {0}", result);
                    }
                }
            }
            return archive;
        }
    }
}
