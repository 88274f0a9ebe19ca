/*
 * Watches one directory, without subfolders, for files that match an extension filter and whose
 * name prefix belongs to a known log file, and reports changes to a handler supplied by the
 * caller. Each Created, Changed or Renamed event that passes these checks replaces any pending
 * DeferredAction. As a result, a burst of events less than two seconds apart yields one callback
 * carrying the last path and change type. GetFiles lists the matching files on demand, and
 * IdByFileName maps a file name back to a device id through the same prefix dictionary built in
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Dalsanor.Common;

namespace ConfigurationAgent.ServiceManagement
{
    internal class LogFolder : IDisposable
    {
        private bool _disposed;
        private readonly object _sync = new object();
        private readonly string _path;
        private readonly TimeSpan _debouncingInterval = TimeSpan.FromSeconds(2);

        /// <summary>
        /// key: log file name e.g. "open"
        /// value: id of the device the log file belongs to
        /// </summary>
        private readonly Dictionary<string, Guid> LogFilePrefixToId;

        private readonly string _extentionFilter;
        private readonly FileSystemWatcher _pathWatcher;
        private DeferredAction _deferredNotify;

        #region public section

        public LogFolder(string path, LogFileInfo[] LogFiles, FileSystemEventHandler onFolderChanged, string extentionFilter = "*.zip")
        {
            Arg.IsNotNullOrEmpty(path, "path");
            Arg.IsNotNull(LogFiles, "LogFiles");
            Arg.Satisfies(LogFiles.Length > 0, "LogFiles", "LogFiles cannot be empty.");
            Arg.IsNotNull(onFolderChanged, "onFolderChanged");

            // Keys are file names without extension, compared case-insensitively: "Open.log" gives
            // "Open". When several LogFileInfo entries share a name, the device id of the first
            // one wins.
            LogFilePrefixToId
                = LogFiles
                .GroupBy(item => Path.GetFileNameWithoutExtension(item.LogFile), StringComparer.InvariantCultureIgnoreCase)
                .ToDictionary(x => x.Key, x => x.First().Device.Id, StringComparer.InvariantCultureIgnoreCase);

            _path = path;
            // The handler's Invoke is wrapped into the private event, so the deferred callback can
            // raise it with this instance as the sender.
            _onFolderChanged = onFolderChanged.Invoke;

            _extentionFilter = extentionFilter;
            // The watcher raises events as soon as construction finishes, so OnChange can run on a
            // watcher thread before the caller first uses the object.
            _pathWatcher = new FileSystemWatcher(_path, _extentionFilter)
            {
                IncludeSubdirectories = false,
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName,
                InternalBufferSize = 8192,
            };
            _pathWatcher.Created += (object o, FileSystemEventArgs args) => OnChange(args.FullPath, args.ChangeType);
            _pathWatcher.Changed += (object o, FileSystemEventArgs args) => OnChange(args.FullPath, args.ChangeType);
            _pathWatcher.Renamed += (object o, RenamedEventArgs args) => OnChange(args.FullPath, args.ChangeType);
            _pathWatcher.EnableRaisingEvents = true;
        }

        public List<string> GetFiles()
        {
            List<string> result = new List<string>();
            if (Directory.Exists(_path))
            {
                // The filter's extension, such as ".zip" from "*.zip", must equal the file's
                // extension exactly, because a three-character extension pattern in
                // Directory.GetFiles also matches longer extensions such as ".zipx". An empty
                // filter yields an empty list.
                foreach (string fullName in Directory.GetFiles(_path, _extentionFilter, SearchOption.TopDirectoryOnly))
                    if (CheckFileNamePrefixes(fullName))
                        if (!String.IsNullOrEmpty(_extentionFilter))
                            if (Path.GetExtension(_extentionFilter).Equals(Path.GetExtension(fullName), StringComparison.OrdinalIgnoreCase))
                                result.Add(fullName);
            }
            return result;
        }

        #endregion public section

        private void OnChange(string fullPath, WatcherChangeTypes changeType)
        {
            // Events arriving after Dispose are dropped, as are events for files that no longer
            // exist, for example after a quick delete or rename.
            if (_disposed || !File.Exists(fullPath))
                return;

            if (!CheckFileNamePrefixes(fullPath))
                return;

            // Cancelling the pending action and scheduling a new one restarts the two-second wait
            // on each qualifying event, so only the last event of a burst reaches the handler.
            if (null != _deferredNotify)
                _deferredNotify.Cancel();

            _deferredNotify = new DeferredAction(() =>
            {
                _onFolderChanged(this, new FileSystemEventArgs(changeType, _path, fullPath));
            }, _debouncingInterval);
        }

        private bool CheckFileNamePrefixes(string fileName)
        {
            String logFilePrefix;
            DateTime timeStamp;
            // True only when the name splits into a prefix and a timestamp and that prefix is a
            // key of the case-insensitive dictionary.
            return ArchivingManager.SplitFileNameOnPrefixAndDate(fileName, out logFilePrefix, out timeStamp)
                && LogFilePrefixToId.ContainsKey(logFilePrefix);
        }

        private event EventHandler<FileSystemEventArgs> _onFolderChanged;

        #region IDisposable implementation

        public void Dispose()
        {
            // The flag is set first so that events arriving while the watcher shuts down are
            // ignored; a pending notification is cancelled last.
            _disposed = true;

            _pathWatcher.EnableRaisingEvents = false;
            _pathWatcher.Dispose();

            if (null != _deferredNotify)
                _deferredNotify.Cancel();
        }

        #endregion IDisposable implementation

        public override string ToString() { return _path; }

        public bool IdByFileName(string fileName, out Guid id)
        {
            String logFilePrefix;
            DateTime timeStamp;
            id = Guid.Empty;

            // id is Guid.Empty whenever this returns false, whether the name did not split or its
            // prefix is unknown.
            return ArchivingManager.SplitFileNameOnPrefixAndDate(fileName, out logFilePrefix, out timeStamp)
                && LogFilePrefixToId.TryGetValue(logFilePrefix, out id);
        }
    }
}
