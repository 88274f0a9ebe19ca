/*
 * Serializable record of one device's log file count, total size and last UTC update, kept
 * separately for current and archive logs.
 */
namespace MonitorService.Model
{
    using System;
    using System.Security.Cryptography;

    [Serializable]
    public class Counters
    {
        public string DeviceName;
        public long FilesCount;
        public long FilesSize;
        public DateTime LastUpdateUtc;
        public long ArchiveFilesCount;
        public long ArchiveFilesSize;
        public DateTime ArchiveLastUpdateUtc;
    }
}
