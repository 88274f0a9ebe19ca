/*
 * Turns the configured bulk and notify log paths into local drive roots, queries each root's free
 * space, and returns an Error or Warning entry when space falls to the configured minimums.
 * CheckDisksFreeSpace keeps per-drive flags in a shared case-insensitive dictionary.
 * IsLowDiskSpace only reads those flags, so it reports false for every drive until
 * CheckDisksFreeSpace has run and marked one. The flags add hysteresis: once raised, an alert
 * keeps being returned until free space climbs to 1.5 times its threshold, so a drive hovering
 * near a limit does not flip state on each check.
 */
namespace ConfigurationAgent.Statistics
{
    using MonitorService.Model;
    using MonitorService.Model.Utils;
    using NLog;
    using Dalsanor.Common;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Warning = MonitorService.Model.Warning;
    using WarningType = MonitorService.Model.WarningType;

    /// <summary>
    /// This class has only static methods related to disk space monitoring.
    /// </summary>
    internal static class DiskSpaceValidator
    {
        #region Private members

        /// <summary>
        /// Keyed by drive root such as "D:\" and compared without case, so "d:\" and "D:\" share
        /// one entry; written only by CheckDisksFreeSpace and read by IsLowDiskSpaceOnTheDisk.
        /// </summary>
        private static readonly ConcurrentDictionary<string, LowFreeSpaceEventLogEntry> dictLowFreeSpaceOnDisk =
            new ConcurrentDictionary<string, LowFreeSpaceEventLogEntry>(StringComparer.OrdinalIgnoreCase);

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Per-drive alert state; because this is a struct, a copy taken from the dictionary must
        /// be stored back for its changes to persist.
        /// </summary>
        private struct LowFreeSpaceEventLogEntry
        {
            public bool ErrorHasBeenShown { get; set; }
            public bool WarningHasBeenShown { get; set; }
        }

        /// <summary>
        /// Pairs a drive root with the device whose log path lives on it, so a failed query can
        /// name every device sharing that drive.
        /// </summary>
        private struct DiskDevicePair<TDisk, TDevice>
        {
            public DiskDevicePair(TDisk disk, TDevice device)
            {
                Disk = disk;
                Device = device;
            }

            public TDisk Disk { get; }
            public TDevice Device { get; }
        }

        #endregion Private members

        /// <summary>
        /// Is disk space low, the check is performed ONLY by Agent.
        /// </summary>
        public static bool IsLowDiskSpace(StorageDevice device)
        {
            Arg.IsNotNull(device, nameof(device));

            var diskBulkLog = string.Empty;
            var diskNotifyLog = string.Empty;

            // Only rooted local paths count. An empty path, a path beginning with a backslash (UNC
            // or root-relative), or a relative path whose root is empty leaves the drive blank and
            // unchecked; for example "D:\logs\bulk" yields "D:\".
            if (!device.BulkLogPath.IsNullOrEmpty()
                && !device.BulkLogPath.StartsWith(@"\")
                && !Path.GetPathRoot(device.BulkLogPath).IsNullOrEmpty())
            {
                diskBulkLog = Path.GetPathRoot(device.BulkLogPath);
            }

            if (!device.NotifyLogPath.IsNullOrEmpty()
                && !device.NotifyLogPath.StartsWith(@"\")
                && !Path.GetPathRoot(device.NotifyLogPath).IsNullOrEmpty())
            {
                diskNotifyLog = Path.GetPathRoot(device.NotifyLogPath);
            }

            // A drive counts as low only while its error flag is set; the warning level alone
            // never makes this return true.
            if (!diskBulkLog.IsNullOrEmpty() && IsLowDiskSpaceOnTheDisk(diskBulkLog))
            {
                return true;
            }

            // Skips the notify drive when it is the same drive as the bulk one (compared without
            // case), since that flag has already been read.
            if (!diskNotifyLog.IsNullOrEmpty()
                && !diskNotifyLog.EqualsNoCase(diskBulkLog)
                && IsLowDiskSpaceOnTheDisk(diskNotifyLog))
            {
                return true;
            }

            return false;
        }

        #region Private methods

        private static bool IsLowDiskSpaceOnTheDisk(string disk)
        {
            Arg.IsNotNullOrEmpty(disk, nameof(disk));

            // A drive with no entry, meaning CheckDisksFreeSpace has not yet recorded it, reads as
            // not low.
            return dictLowFreeSpaceOnDisk.TryGetValue(disk, out LowFreeSpaceEventLogEntry logEntry)
                && logEntry.ErrorHasBeenShown;
        }

        /// <summary>
        /// Check free space for all synchronization local disks exist in config file
        /// </summary>
        public static Warning[] CheckDisksFreeSpace(ConfigFile configFile)
        {
            Log.Trace("CheckDisksFreeSpace: Start");
            try
            {
                // Both thresholds are taken in bytes so they compare directly with the byte counts
                // returned by GetDiskFreeSpaceEx.
                var MIN_LOCAL_FREE_SPACE = configFile.AgentSettings.MinLocalFreeSpace.ToBytes(); // in bytes
                var MIN_LOCAL_FREE_SPACE_WARNING = configFile.AgentSettings.MinLocalFreeSpaceWarning.ToBytes(); // in bytes

                Log.Trace("CheckDisksFreeSpace: MIN_LOCAL_FREE_SPACE={0}, MIN_LOCAL_FREE_SPACE_WARNING={1}", MIN_LOCAL_FREE_SPACE, MIN_LOCAL_FREE_SPACE_WARNING);

                // merge all local disks from bulk log folder
                var listBulkLogDisk = configFile.StorageDevices
                                        .Where(device => !device.BulkLogPath.IsNullOrEmpty()
                                                      && !device.BulkLogPath.StartsWith(@"\")
                                                      && !Path.GetPathRoot(device.BulkLogPath).IsNullOrEmpty())
                                        .Select(device => new DiskDevicePair<string, StorageDevice>(Path.GetPathRoot(device.BulkLogPath), device));

                // merge all local disks from notify log folder
                var listNotifyLogDisk = configFile.StorageDevices
                                        .Where(device => !device.NotifyLogPath.IsNullOrEmpty()
                                                      && !device.NotifyLogPath.StartsWith(@"\")
                                                      && !Path.GetPathRoot(device.NotifyLogPath).IsNullOrEmpty())
                                        .Select(device => new DiskDevicePair<string, StorageDevice>(Path.GetPathRoot(device.NotifyLogPath), device));

                // merge all disks from both bulk and notify local logs path and group by disk name
                var storageDeviceGroupedByDisk = listBulkLogDisk.Union(listNotifyLogDisk)
                                                    .GroupBy(pair => pair.Disk, pair => pair, StringComparer.OrdinalIgnoreCase)
                                                    .ToList();
                // The queries above collect one pair per device and log path, merge them, and
                // group them by root without case, so two devices logging to D:\ lead to a single
                // free-space query for D:\.
                Log.Trace("CheckDisksFreeSpace: going to ckeck free space for {0} disks", storageDeviceGroupedByDisk.Count);

                var warnings = new List<Warning>();
                foreach (var device in storageDeviceGroupedByDisk)
                {
                    var disk = device.Key;
                    Log.Trace("CheckDisksFreeSpace: going to ckeck free space for: {0}", disk);
                    // FreeBytesAvailable is the space usable by the calling account. On failure
                    // the drive is logged with its devices and skipped, and its flags stay
                    // unchanged.
                    if (!Kernel32.GetDiskFreeSpaceEx(disk, out ulong FreeBytesAvailable, out ulong TotalNumberOfBytes, out ulong TotalNumberOfFreeBytes))
                    {
                        var errorCode = Marshal.GetLastWin32Error();
                        var devices = string.Join(",", device.Select(x => x.Device.Name));
                        Log.Error("GetDiskFreeSpaceEx failed for drive {0}, error code: {1}, devices: {2}", disk, errorCode, devices);
                        continue;
                    }
                    Log.Trace("CheckDisksFreeSpace: disk {0} free space: {1}", disk, FreeBytesAvailable);

                    if (!dictLowFreeSpaceOnDisk.ContainsKey(disk))
                    {
                        // A drive seen for the first time starts with both flags cleared; the
                        // entry is then read out as a copy.
                        dictLowFreeSpaceOnDisk.TryAdd(disk, new LowFreeSpaceEventLogEntry { ErrorHasBeenShown = false, WarningHasBeenShown = false });
                    }

                    var logEntry = dictLowFreeSpaceOnDisk[disk];

                    //Drive freed up, no more disk space issue
                    if (logEntry.ErrorHasBeenShown && FreeBytesAvailable >= (1.5 * MIN_LOCAL_FREE_SPACE))
                    {
                        // Clearing needs 1.5 times the minimum. With a 1 GB minimum, a drive that
                        // fell to 0.8 GB still reports Error at 1.2 GB and is cleared only at 1.5
                        // GB or more.
                        logEntry.ErrorHasBeenShown = false;
                        var message = "Available disk space on Local Disk {0} is {1}. Monitoring has been resumed.".FormatWith(disk, new FileSize(FreeBytesAvailable).ToPrettyString());
                        Log.Info(message);
                    }

                    if (logEntry.WarningHasBeenShown && FreeBytesAvailable >= (1.5 * MIN_LOCAL_FREE_SPACE_WARNING))
                    {
                        // The warning level uses the same hysteresis and is checked independently
                        // of the error flag.
                        logEntry.WarningHasBeenShown = false;
                        Log.Info("Available disk space on Local Disk {0} is {1}. Low free disk space warning has been removed.", disk, new FileSize(FreeBytesAvailable).ToPrettyString());
                    }

                    //Drive full, no disk space
                    if (logEntry.ErrorHasBeenShown || (MIN_LOCAL_FREE_SPACE >= FreeBytesAvailable))
                    {
                        // Reached while the error flag is still set or free space is at or below
                        // the minimum, equality included. The Error is added on every check while
                        // this holds, not only the first time.
                        var fileSizeText = new FileSize(MIN_LOCAL_FREE_SPACE).ToPrettyString();
                        var messageText = "Less than {0} space left on disk {1}. Monitoring has been stopped until sufficient space is freed.".FormatWith(fileSizeText, disk);

                        warnings.Add(new Warning
                        {
                            Type = WarningType.Error,
                            Message = messageText
                        });

                        if (!logEntry.ErrorHasBeenShown)
                        {
                            logEntry.ErrorHasBeenShown = true;
                        }
                    }
                    else if (logEntry.WarningHasBeenShown || (MIN_LOCAL_FREE_SPACE_WARNING >= FreeBytesAvailable))
                    {
                        // Checked only when no Error applies, so a drive gets at most one entry
                        // per call. Continuing the example with a 5 GB warning level, a drive
                        // cleared at 1.6 GB lands here and gets a Warning.
                        var fileSizeText = new FileSize(MIN_LOCAL_FREE_SPACE_WARNING).ToPrettyString();
                        var minFreeSpaceText = new FileSize(MIN_LOCAL_FREE_SPACE).ToPrettyString();
                        var messageText = "Less than {0} space left on disk {1}. Monitoring will stop if less than {2} is left.".FormatWith(fileSizeText, disk, minFreeSpaceText);

                        warnings.Add(new Warning
                        {
                            Type = WarningType.Warning,
                            Message = messageText
                        });

                        if (!logEntry.WarningHasBeenShown)
                        {
                            logEntry.WarningHasBeenShown = true;
                        }
                    }
                    // Writes the modified copy back; without this, flag changes would be lost.
                    dictLowFreeSpaceOnDisk[disk] = logEntry;
                }

                return warnings.ToArray();
            }
            catch (Exception e)
            {
                // Any failure, such as a null configuration part or a throwing query, is logged
                // and rethrown to the caller, and the finally block still logs the end.
                Log.Error("CheckDisksFreeSpace: Exception {0}", e.Message);
                throw;
            }
            finally
            {
                Log.Trace("CheckDisksFreeSpace: End");
            }
        }
        #endregion Private methods
    }
}
