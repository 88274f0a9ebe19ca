/*
 * Watches one file and raises FileChanged or FileDeleted after a quiet period. Every watcher event
 * goes through OnChange, which cancels any pending DeferredAction and schedules Notify with the
 * debouncing interval. Notify checks whether the file exists and, when CheckHash is on, compares
 * its hash with the last one seen to drop writes that left the content unchanged.
 * FileWasUpdatedByMe records the hash of the caller's own write, so that write is later dropped
 * the same way. _sync serializes these paths and Dispose, and events flow only after Enabled is
 * set to true.
 */
using System;
using System.IO;
using NLog;
using Dalsanor.Common;

namespace MonitorService.Model.Utils
{
  public class FileChangedEventArgs : EventArgs
  {
    public readonly string FilePath;

    public FileChangedEventArgs(string filePath)
    {
      FilePath = filePath;
    }
  }

  public class FileObserver : IDisposable
  {
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    private bool _disposed;

    private readonly string _filePath;
    private readonly TimeSpan _debouncingInterval;
    private bool _checkHash;
    private FileSystemWatcher _fileWatcher;
    private DeferredAction _deferredNotify;
    private readonly object _sync = new object();
    private string _lastSeenHash = "";

    public FileObserver(string filePath, TimeSpan debouncingInterval, bool checkHash = false)
    {
      Arg.IsNotNullOrEmpty(filePath, "filePath");
      _filePath = filePath;
      _debouncingInterval = debouncingInterval;
      _checkHash = checkHash;

      // A baseline hash is taken whenever the file exists, even with hash checking off, so the
      // first comparison after CheckHash is turned on has something to match.
      if (File.Exists(filePath)) _lastSeenHash = FileUtils.ComputeFileHash(filePath);

      // The directory is watched with a filter on the file name, so creating, renaming, writing or
      // deleting that one file reaches OnChange. NotifyFilter limits Changed events to name and
      // last-write changes.
      _fileWatcher = new FileSystemWatcher
      {
        Path = Path.GetDirectoryName(filePath),
        Filter = Path.GetFileName(filePath),
        IncludeSubdirectories = false,
        NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite,
        InternalBufferSize = 8 * 1024
      };
      _fileWatcher.Created += (o, args) => OnChange(args.ChangeType);
      _fileWatcher.Changed += (o, args) => OnChange(args.ChangeType);
      _fileWatcher.Renamed += (o, args) => OnChange(args.ChangeType);
      _fileWatcher.Deleted += (o, args) => OnChange(args.ChangeType);
    }

    public bool Enabled
    {
      get
      {
        EnsureNotDisposed();
        return _fileWatcher.EnableRaisingEvents;
      }
      // Both enabling and disabling cancel a pending notification, so a burst seen before the
      // switch is never reported.
      set
      {
        EnsureNotDisposed();
        lock (_sync)
        {
          _fileWatcher.EnableRaisingEvents = value;
          if (_deferredNotify != null)
            _deferredNotify.Cancel();
        }
      }
    }

    public bool CheckHash
    {
      get
      {
        EnsureNotDisposed();
        return _checkHash;
      }
      set
      {
        EnsureNotDisposed();
        _checkHash = value;
      }
    }

    /// <summary>
    /// Notifies the File Observer that the observed file was updated by the current application, which must 
    /// be ignored.Updates the hash of the observed file.
    /// </summary>
    public void FileWasUpdatedByMe()
    {
      EnsureNotDisposed();
      // Without hash checking, no comparison could drop the caller's own write, so the call is
      // rejected.
      if (!_checkHash)
        throw new InvalidOperationException(
          "FileWasUpdatedByMe is supported only when hash checking is enabled.");

      lock (_sync)
      {
        string hash = "";
        try
        {
          if (File.Exists(_filePath))
            hash = FileUtils.ComputeFileHash(_filePath);
        }
        catch (Exception ex)
        {
          Log.Debug("Failed to compute hash of a file '{0}'. {1}.", _filePath, ex.Message);
        }

        // The next Notify compares against this hash, so a watcher event caused by the caller's
        // write finds equal content and only logs the file as touched.
        _lastSeenHash = hash;
      }
    }

    private void OnChange(WatcherChangeTypes changeType)
    {
      lock (_sync)
      {
        // Defer new update notification, and cancel the prior request
        // if we had it (file observer supports debouncing).
        if (_deferredNotify != null)
          _deferredNotify.Cancel();
        // Only the newest request stays uncancelled, and it carries the latest change type; for
        // example, Changed then Deleted within the interval reports Deleted.
        _deferredNotify = new DeferredAction(() => Notify(changeType), _debouncingInterval);
      }
    }

    private void Notify(WatcherChangeTypes changeType)
    {
      lock (_sync)
      {
        // A notification scheduled before Dispose can still run; it returns here without raising
        // events.
        if (_disposed) return;

        bool fileExists = File.Exists(_filePath);

        string hash = "";
        try
        {
          // A failure to hash, for example because the file is locked, is logged and leaves no
          // hash to compare.
          if (_checkHash & fileExists)
            hash = FileUtils.ComputeFileHash(_filePath);
        }
        catch (Exception ex)
        {
          Log.Debug("Failed to compute hash of a file '{0}'. {1}.", _filePath, ex.Message);
        }

        switch (changeType)
        {
          case WatcherChangeTypes.Deleted:
            Log.Debug("The file '{0}' was deleted.", _filePath);
            FileDeleted(this, new FileChangedEventArgs(_filePath));
            break;
          case WatcherChangeTypes.Created:
          case WatcherChangeTypes.Changed:
          case WatcherChangeTypes.Renamed:
          case WatcherChangeTypes.All:
          {
            // Created, Changed or Renamed with the file no longer present is reported as a
            // deletion.
            if (fileExists)
            {
              // With hashing off, every change is reported. With it on, only a hash that differs
              // from the last one seen is reported, compared ignoring case.
              if (!_checkHash || !_lastSeenHash.EqualsNoCase(hash))
              {
                Log.Debug("The file '{0}' was changed. New hash: {1}.", _filePath, hash);
                FileChanged(this, new FileChangedEventArgs(_filePath));
              }
              else
                Log.Debug("The file '{0}' was touched, but its content has not changed. Hash: {1}.", _filePath, hash);
            }
            else
              FileDeleted(this, new FileChangedEventArgs(_filePath));
            break;
          }
        }

        // Updated after every notification, including deletions, so a file that reappears with its
        // old content still counts as changed.
        _lastSeenHash = hash;
      }
    }

    public void Dispose()
    {
      // A second Dispose throws ObjectDisposedException, as does any public member used
      // afterwards.
      EnsureNotDisposed();
      lock (_sync)
      {
        _disposed = true;
        _fileWatcher.EnableRaisingEvents = false;
        _fileWatcher.Dispose();
        _fileWatcher = null;
        if (_deferredNotify != null)
          _deferredNotify.Cancel();
      }
    }

    private void EnsureNotDisposed()
    {
      if (_disposed)
        throw new ObjectDisposedException("An attempt was detected to use the disposed instance of the class {0}.".FormatWith(GetType().Name));
    }

    /// <summary>
    /// Both events start with an empty handler, so Notify can raise them without a null check.
    /// </summary>
    public event EventHandler<FileChangedEventArgs> FileChanged = (o, e) => { };

    public event EventHandler<FileChangedEventArgs> FileDeleted = (o, e) => { };
  }
}
