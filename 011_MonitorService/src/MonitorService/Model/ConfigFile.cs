/*
 * Wraps a monitor INI file on disk. The constructor makes sure the file exists and is readable,
 * repairs known problems in its sections and keys, and then watches it for changes. Reads parse a
 * fresh IniFile under a shared read lock and cache the parsed devices and agent settings. Writes
 * (Merge, RenameSection, DeleteSection) take the write lock, change the file and call
 * NotifyFileChanged. NotifyFileChanged compares a content hash with the last one seen, and only
 * when they differ does it clear both caches and raise FileChanged. Observer callbacks re-run the
 * archive-path and ID repairs before notifying, so edits made outside the service are checked too.
 */
namespace MonitorService.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Branding;
    using NLog;
    using Dalsanor.Common;
    using Utils;

    /// <summary>
    /// Each instance owns a FileObserver, so Dispose must be called to stop watching the file.
    /// </summary>
    public class ConfigFile : IDisposable
    {
        /// <summary>
        /// Starts with an empty handler so NotifyFileChanged can raise it without a null check.
        /// Except during construction, it is raised while the write lock is held.
        /// </summary>
        public event EventHandler<EventArgs> FileChanged = (s, e) => { };
        public string IniFilePath { get; private set; }
        /// <summary>
        /// Hash of the file contents as of the last NotifyFileChanged; null until the constructor's
        /// first notification.
        /// </summary>
        public string FileHash { get; private set; }
        public ReadOnlyCollection<StorageDevice> StorageDevices
        {
            get
            {
                // The null check is outside the lock. NotifyFileChanged sets the field back to
                // null after any content change, so the next read parses the file again.
                if (_storageDevices == null)
                {
                    using (_lock.GetReadLock())
                    {
                        IniFile iniFile = new IniFile(IniFilePath);
                        _storageDevices = new ReadOnlyCollection<StorageDevice>(IniFileParser.GetDevices(iniFile));
                        // Relative bulk and notify log paths are resolved against the INI file's
                        // folder only in these cached objects; the file itself keeps the relative
                        // values.
                        FixRelativePathsToAbsolute(IniFilePath, _storageDevices);
                    }
                }
                return _storageDevices;
            }
        }
        public AgentSettings AgentSettings
        {
            get
            {
                // Cached the same way as StorageDevices and cleared by NotifyFileChanged.
                if (_agentSettings == null)
                {
                    using (_lock.GetReadLock())
                    {
                        var iniFile = new IniFile(IniFilePath);
                        _agentSettings = IniFileParser.GetAgentSettings(iniFile);
                    }
                }
                return _agentSettings;
            }
        }

        /// <summary>
        /// Builds an in-memory copy by passing each section through the model. The agent settings
        /// and device sections are parsed and saved again, so their keys come out in the form the
        /// model writes. Sections of unknown type are copied key by key unchanged.
        /// </summary>
        public MemoryIniFile ToMemoryFile()
        {
            using (_lock.GetReadLock())
            {
                var iniFile = new IniFile(IniFilePath);
                var memoryIniFile = new MemoryIniFile();
                foreach (var sectionName in iniFile.GetSectionNames())
                {
                    var deviceType = StorageDeviceTypes.GetDeviceTypeFromSectionName(sectionName);
                    if (deviceType == StorageDeviceType.AgentSettings)
                    {
                        var settings = IniFileParser.GetAgentSettings(iniFile);
                        settings.Save(memoryIniFile);
                        continue;
                    }
                    if (deviceType == StorageDeviceType.Unknown)
                    {
                        foreach (var pair in iniFile.GetSection(sectionName))
                        {
                            memoryIniFile.SetValue(sectionName, pair.Key, pair.Value);
                        }
                        continue;
                    }
                    var device = StorageDevice.LoadFromSection(iniFile, sectionName);
                    device.Save(memoryIniFile);
                }
                return memoryIniFile;
            }
        }

        /// <summary>
        /// Writes each section of the given file into the INI file, classifying sections the same
        /// way as ToMemoryFile. Sections found only in the target file are kept. NotifyFileChanged
        /// runs inside the same write lock, so caches are cleared before another writer can start.
        /// </summary>
        public void Merge(IIniFile iniFileToMerge)
        {
            Arg.IsNotNull(iniFileToMerge, nameof(iniFileToMerge));
            using (_lock.GetWriteLock())
            {
                var iniFile = new IniFile(IniFilePath);
                foreach (var sectionName in iniFileToMerge.GetSectionNames())
                {
                    var deviceType = StorageDeviceTypes.GetDeviceTypeFromSectionName(sectionName);
                    if (deviceType == StorageDeviceType.AgentSettings)
                    {
                        var settings = IniFileParser.GetAgentSettings(iniFileToMerge);
                        settings.Save(iniFile);
                        continue;
                    }
                    if (deviceType == StorageDeviceType.Unknown)
                    {
                        foreach (var pair in iniFileToMerge.GetSection(sectionName))
                        {
                            // Unknown sections are merged key by key, so keys already in the file
                            // that the source lacks stay as they are.
                            iniFile.SetValue(sectionName, pair.Key, pair.Value);
                        }
                        continue;
                    }
                    var device = StorageDevice.LoadFromSection(iniFileToMerge, sectionName);
                    device.Save(iniFile);
                }
                NotifyFileChanged();
            }
        }

        /// <summary>
        /// Changes the file directly and then notifies, so the caches are dropped at once rather
        /// than after the debounced observer fires. When the observer later reports the same write,
        /// the unchanged hash keeps FileChanged from firing twice.
        /// </summary>
        public void RenameSection(string oldSectionName, string newSectionName)
        {
            Arg.IsNotNullOrEmpty(oldSectionName, nameof(oldSectionName));
            Arg.IsNotNullOrEmpty(newSectionName, nameof(newSectionName));
            using (_lock.GetWriteLock())
            {
                var iniFile = new IniFile(IniFilePath);
                iniFile.RenameSection(oldSectionName, newSectionName);
                NotifyFileChanged();
            }
        }

        /// <summary>
        /// Same pattern as RenameSection: change the file, then notify inside the write lock.
        /// </summary>
        public void DeleteSection(string sectionName)
        {
            Arg.IsNotNullOrEmpty(sectionName, nameof(sectionName));
            using (_lock.GetWriteLock())
            {
                var iniFile = new IniFile(IniFilePath);
                iniFile.DeleteSection(sectionName);
                NotifyFileChanged();
            }
        }

        /// <summary>
        /// Creates the directory if needed and writes the template under the standard INI file
        /// name. An existing file is never overwritten.
        /// </summary>
        public static void CreateDefaultIniFileIn(string directoryPath)
        {
            Arg.IsNotNullOrEmpty(directoryPath, nameof(directoryPath));
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            var filePath = Path.Combine(directoryPath, Strings.IniFileName);
            if (!File.Exists(filePath))
            {
                File.WriteAllText(filePath, Strings.IniFileNameTemplate, IniFile.DefaultEncoding);
            }
        }

        public void Dispose()
        {
            _iniFileObserver.Dispose();
        }

        /// <summary>
        /// FileChanged is raised while this lock is held for writing. Handlers that read
        /// StorageDevices, AgentSettings or ToMemoryFile on the same thread therefore re-enter the
        /// lock, and the recursion policy allows that nesting.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        private ReadOnlyCollection<StorageDevice> _storageDevices = null;
        private AgentSettings _agentSettings;

        private readonly FileObserver _iniFileObserver;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Order matters. The file must exist and be readable before ValidateIniFile repairs it.
        /// The observer is created only after the repairs, so their own writes are not reported as
        /// outside changes.
        /// </summary>
        public ConfigFile(string iniFilePath)
        {
            Arg.IsNotNullOrEmpty(iniFilePath, nameof(iniFilePath));

            IniFilePath = iniFilePath;

            EnsureIniFileExists();

            // Throws here if the file cannot be opened for reading, before any repair or watcher
            // is set up.
            this.EnsureCanReadFile(IniFilePath);

            var iniFile = new IniFile(IniFilePath);
            ValidateIniFile(iniFile);

            // Changes are debounced by the IniDebouncingIntervalSec setting, which is 2 seconds
            // when not set.
            _iniFileObserver = new FileObserver(
                iniFilePath,
                TimeSpan.FromSeconds(Config.Get("IniDebouncingIntervalSec", 2)),
                false);
            _iniFileObserver.FileChanged += OnFileChanged;
            // Deletion is handled like a change, so OnFileChanged can recreate the file from the
            // template.
            _iniFileObserver.FileDeleted += OnFileChanged;
            _iniFileObserver.Enabled = true;

            // Records the starting hash and clears the caches; no outside handler can be attached
            // yet.
            NotifyFileChanged();
        }

        /// <summary>
        /// Holds the write lock so readers do not parse the file while these repairs rewrite it.
        /// Each check gets its own fresh IniFile over the same path.
        /// </summary>
        private void OnFileChanged(object sender, FileChangedEventArgs e)
        {
            using (_lock.GetWriteLock())
            {
                EnsureIniFileExists();
                VerifyArchiveLogFileKeys(new IniFile(IniFilePath));
                VerifyIdKeys(new IniFile(IniFilePath));
                NotifyFileChanged();
            }
        }

        /// <summary>
        /// Does nothing when the path has no directory part. CreateDefaultIniFileIn writes
        /// Strings.IniFileName, so the missing file is recreated only when IniFilePath uses that
        /// file name.
        /// </summary>
        private void EnsureIniFileExists()
        {
            var iniDirectory = Path.GetDirectoryName(IniFilePath);
            if (iniDirectory.IsNullOrEmpty() || File.Exists(IniFilePath))
            {
                return;
            }
            // Seed with the template, if we can.
            CreateDefaultIniFileIn(iniDirectory);
        }

        private void NotifyFileChanged()
        {
            // Compares content hashes instead of trusting each event, so a call after a write that
            // left the content unchanged does nothing.
            var hash = FileUtils.ComputeFileHash(IniFilePath);
            if (hash != FileHash)
            {
                Log.Info("INI file has been changed. Reloading configuration.");
                // Every key is dumped only when trace logging is on, because doing so parses the
                // whole file again.
                if (Log.IsTraceEnabled)
                {
                    var iniFile = new IniFile(IniFilePath);
                    foreach (var sectionName in iniFile.GetSectionNames())
                    {
                        Log.Trace("Section '{0}':", sectionName);
                        foreach (var pair in iniFile.GetSection(sectionName))
                        {
                            Log.Trace("  {0}={1}", pair.Key, pair.Value);
                        }
                    }
                }
                FileHash = hash;
                // Both caches are cleared before the event, so handlers that read StorageDevices
                // or AgentSettings get the new contents.
                _storageDevices = null;
                _agentSettings = null;
                FileChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// All repairs work on the same IniFile object. Encoding comes first, and the section
        /// renames run before the key checks, which parse devices from the section names.
        /// </summary>
        private void ValidateIniFile(IniFile iniFile)
        {
            iniFile.ConvertToUnicode();

            FixInvalidWindowsSections(iniFile);
            FixInvalidNasSectionNames(iniFile);
            DisableDuplicateNasSections(iniFile);

            VerifyArchiveLogFileKeys(iniFile);

            FixSyslogTemplateOldVersion(iniFile);
            FixSharePointSyslogTemplate(iniFile);

            VerifyIdKeys(iniFile);

            VerifyHostKeys(iniFile);

            SetStealthAuditParameter(iniFile);
        }

        private static void VerifyIdKeys(IniFile iniFile)
        {
            // A device parsed with an empty GUID gets a new one from SetId and is written back.
            // The write target is opened once, only when the first such device is found.
            var devices = new ReadOnlyCollection<StorageDevice>(IniFileParser.GetDevices(iniFile));
            IniFile iniFileWithFix = null;
            foreach (var device in devices)
            {
                if (device.Id == Guid.Empty)
                {
                    device.SetId();
                    if (iniFileWithFix == null)
                    {
                        iniFileWithFix = new IniFile(iniFile.FilePath);
                    }
                    device.Save(iniFileWithFix);
                }
            }
        }

        private static void VerifyHostKeys(IniFile iniFile)
        {
            var devices = new ReadOnlyCollection<StorageDevice>(IniFileParser.GetDevices(iniFile));
            IniFile iniFileWithFix = null;
            foreach (var device in devices)
            {
                // Only hosts with leading or trailing spaces are rewritten; for example, ' nas01 '
                // is saved as 'nas01'.
                if (device.Host.StartsWith(" ") || device.Host.EndsWith(" "))
                {
                    device.Host = device.Host.Trim();
                    if (iniFileWithFix == null)
                    {
                        iniFileWithFix = new IniFile(iniFile.FilePath);
                    }
                    device.Save(iniFileWithFix);
                }
            }
        }

        /// <summary>
        /// Only SharePoint devices are checked. A failure on one device is logged, and the loop
        /// continues with the next.
        /// </summary>
        private static void FixSharePointSyslogTemplate(IniFile iniFile)
        {
            var storageDevices = new ReadOnlyCollection<StorageDevice>(IniFileParser.GetDevices(iniFile)
                .Where(d => d.DeviceType == StorageDeviceType.SharePoint).ToList());
            IniFile iniFileWithFix = new IniFile(iniFile.FilePath);
            foreach (var device in storageDevices)
            {
                try
                {
                    var templateText = device.SyslogTemplateText;
                    // If the template's string hash code is one of these fixed values, the whole
                    // template is replaced by the default SharePoint template. Otherwise only
                    // individual placeholders are renamed below.
                    if (new uint[] {116800987, 2562533262, 259390681, 1595014185, 259390681, 351432301}.Contains(
                        (uint) templateText.GetHashCode()))
                    {
                        device.SyslogTemplateText = SyslogTemplates.GetDefaultTemplateSharePoint;
                        device.Save(iniFileWithFix);
                        continue;
                    }
                    // Tokens are detected in an upper-cased copy and then replaced
                    // case-insensitively, so '%operation%' becomes '%EVENT_TYPE%'. The rest of the
                    // template keeps its case.
                    var tmplUc = templateText.ToUpper();
                    if (tmplUc.Contains("%USER_SID_UID%") || tmplUc.Contains("%OPERATION%") || tmplUc.Contains("%OBJECT_TYPE%"))
                    {
                        device.SyslogTemplateText = templateText.Replace("%USER_SID_UID%", "%USER_SID%", StringComparison.OrdinalIgnoreCase)
                            .Replace("%OPERATION%", "%EVENT_TYPE%", StringComparison.OrdinalIgnoreCase)
                            .Replace("%OBJECT_TYPE%", "%ITEM_TYPE%", StringComparison.OrdinalIgnoreCase);
                        device.Save(iniFileWithFix);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("FixSharePointSyslogTemplate: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Moves each device from a SyslogTemplate name to inline SyslogTemplateText. Devices
        /// without a name are skipped. When text is already present, only the name is cleared.
        /// </summary>
        private static void FixSyslogTemplateOldVersion(IniFile iniFile)
        {
            var storageDevices = new ReadOnlyCollection<StorageDevice>(IniFileParser.GetDevices(iniFile));
            var iniFileWithFix = new IniFile(iniFile.FilePath);
            foreach (var device in storageDevices)
            {
                try
                {
                    var templateName = device.SyslogTemplate;
                    if (templateName.IsNullOrEmpty())
                        continue;
                    if (!device.SyslogTemplateText.IsNullOrEmpty())
                    {
                        device.SyslogTemplate = null;
                        device.Save(iniFileWithFix);
                        continue;
                    }
                    // A bare file name such as 'default.txt' has an empty directory part. It is
                    // first looked up, case-insensitively, among the built-in templates for the
                    // device's kind: SharePoint or file operations.
                    if (Path.GetDirectoryName(templateName) == string.Empty)
                    {
                        var templ = SyslogTemplates.Templates(device.DeviceType == StorageDeviceType.SharePoint ?
                                SyslogTemplateFilter.SharePoint : SyslogTemplateFilter.FileOper)
                            .FirstOrDefault(t => t.FileName != string.Empty && t.FileName.EqualsNoCase(templateName));
                        if (templ != null)
                        {
                            device.SyslogTemplate = null;
                            device.SyslogTemplateText = templ.Template;
                            device.Save(iniFileWithFix);
                            continue;
                        }
                    }

                    // Otherwise the name is treated as a file path, and its text is stripped of
                    // comments, tab codes and merged lines. The name is cleared even when the file
                    // does not exist, which leaves the device with no template text.
                    if (File.Exists(templateName))
                    {
                        var text = File.ReadAllText(templateName);
                        text = text.RemoveComments();
                        text = text.DecodeTabulations();
                        var lines = text.SplitMergedMultiline();
                        device.SyslogTemplateText = lines;
                    }
                    device.SyslogTemplate = null;
                    device.Save(iniFileWithFix);
                }
                catch (Exception e)
                {
                    Log.Error("FixSyslogTemplateOldVersion: {0}", e.Message);
                }
            }
        }

        // There is a bug where if you rename a section like "[WINDOWS1234]" to "[QNAP]" it will create a 
        // "[QNAP]" with id=1234 which conflicts with whatever already has id=1234. This function looks and 
        // fixes devices with conflicting ids for type WINDOWS.
        //
        // This will destructively change the ini file, so be aware!
        public static void FixInvalidWindowsSections(IniFile iniFile)
        {
            // ToArray fixes the section list before renaming; the lazy query would read the
            // changed names if it were enumerated again.
            var winSections = GetSectionsOfType(iniFile, type => type == StorageDeviceType.Windows).ToArray();

            // IDs are compared without regard to case. A single clash renumbers every Windows
            // section from 0, so three sections get ids 0, 1 and 2.
            bool needsFix =
                winSections
                    .GroupBy(section => section.Id.ToLowerInvariant())
                    .Where(idGroup => idGroup.Count() > 1)
                    .Any();

            if (!needsFix) return;

            Log.Warn("Sections of type {0} have duplicate IDs. Renumbering them all.", StorageDeviceType.Windows);

            int n = 0;
            foreach (var section in winSections)
            {
                var newSection = section.MakeWithNewId(n.ToString());
                Log.Debug("  Renaming [{0}] to [{1}].", section.SectionName, newSection.SectionName);
                iniFile.RenameSection(section.SectionName, newSection.SectionName);
                ++n;
            }
        }

        // This will destructively change the ini file, so be aware!
        public static void FixInvalidNasSectionNames(IniFile iniFile)
        {
            // GroupBy reads all section names up front, so renaming inside the loop does not
            // change the groups. Unity is not included here, unlike in
            // DisableDuplicateNasSections.
            foreach (var grouping in
                GetSectionsOfType(iniFile, type =>
                        type == StorageDeviceType.NetApp ||
                        type == StorageDeviceType.Celerra ||
                        type == StorageDeviceType.Isilon ||
                        type == StorageDeviceType.Hitachi)
                    .GroupBy(section => section.StorageDeviceType))
            {
                var deviceType = grouping.Key;
                bool needsFix =
                    grouping
                        .GroupBy(section => section.Id.ToLowerInvariant())
                        .Where(idGroup => idGroup.Count() > 1)
                        .Any();

                if (!needsFix) continue;

                Log.Warn("Sections of type {0} have duplicate IDs. Renumbering them all.", StorageDeviceTypes.GetSectionPrefixForDeviceType(deviceType));

                foreach (var section in grouping)
                {
                    // The first pass gives every section of this type an empty id.
                    var newSection = section.MakeWithNewId("");
                    Log.Trace("  Renaming [{0}] to [{1}].", section.SectionName, newSection.SectionName);
                    iniFile.RenameSection(section.SectionName, newSection.SectionName);
                }

                // Now go through all the renamed sections of that type and relabel them sequentially (1, 2, 3...).
                int n = 0;
                // GetSectionsOfType runs again so this pass sees the names left by the first pass.
                // Numbering starts at 1 here: three NetApp sections become ids 1, 2 and 3, in the
                // order GetSectionNames returns them.
                foreach (var section in GetSectionsOfType(iniFile, type => type == deviceType))
                {
                    ++n;
                    var newSection = section.MakeWithNewId(n.ToString());
                    Log.Debug("  Renaming [{0}] to [{1}].", section.SectionName, newSection.SectionName);
                    iniFile.RenameSection(section.SectionName, newSection.SectionName);
                }
            }
        }

        /// <summary>
        /// Paths with an empty root, such as 'logs\bulk.log', are joined to the INI file's folder,
        /// so a file at 'C:\Svc\monitor.ini' gives 'C:\Svc\logs\bulk.log'. Rooted paths, including
        /// '\logs', are left alone. Only the given objects change.
        /// </summary>
        private static void FixRelativePathsToAbsolute(string iniFilePath, ReadOnlyCollection<StorageDevice> storageDevices)
        {
            foreach (var device in storageDevices)
            {
                if (!device.BulkLogPath.IsNullOrEmpty() && Path.GetPathRoot(device.BulkLogPath) == string.Empty)
                {
                    string absolutePath = Path.Combine(Path.GetDirectoryName(iniFilePath), device.BulkLogPath);
                    device.BulkLogPath = absolutePath;
                    Log.Info("BulkLogPath has been changed to absolute. Device: {0}, Absolute path: {1}", device.Name, absolutePath);
                }
                if (!device.NotifyLogPath.IsNullOrEmpty() && Path.GetPathRoot(device.NotifyLogPath) == string.Empty)
                {
                    string absolutePath = Path.Combine(Path.GetDirectoryName(iniFilePath), device.NotifyLogPath);
                    device.NotifyLogPath = absolutePath;
                    Log.Info("NotifyLogPath has been changed to absolute. Device: {0}, Absolute path: {1}", device.Name, absolutePath);
                }
            }
        }

        // Some INI files have duplicate NetApp, Celerra, Isilon, Unity and Hitachi sections which could cause
        // the agent to monitor the same device multiple times. This function finds
        // every further enabled section with an already seen device id, and renames it
        // to a disabled section name.
        public static void DisableDuplicateNasSections(IniFile iniFile)
        {
            foreach (var grouping in
                    GetSectionsOfType(iniFile, type =>
                        type == StorageDeviceType.NetApp ||
                        type == StorageDeviceType.Celerra ||
                        type == StorageDeviceType.Isilon ||
                        type == StorageDeviceType.Unity ||
                        type == StorageDeviceType.Hitachi)
                    .GroupBy(section => section.StorageDeviceType))
            {
                // Duplicates are tracked per device type, so the same GUID under two different
                // types stays enabled in both.
                var previouslySeenEnabledDeviceIds = new HashSet<Guid>();

                foreach (var section in grouping.Where(s => s.IsEnabled))
                {
                    // The GUID comes from the section's ID key, not from its name.
                    string idText = iniFile.GetValue(section.SectionName, "ID");
                    if (idText.IsNullOrEmpty())
                    {
                        // Sections whose ID is missing or is not a GUID are only logged and stay
                        // enabled.
                        Log.Warn("ID is empty in [{0}]", section.SectionName);
                        continue;
                    }

                    Guid id;
                    if (!idText.TryParseGuid(out id))
                    {
                        Log.Warn("ID is invalud in [{0}]", section.SectionName);
                        continue;
                    }

                    if (previouslySeenEnabledDeviceIds.Contains(id))
                    {
                        var newSection = section.MakeDisabled();
                        Log.Warn("Found the second enabled [{0}] section for the same id {1}. Disabling and renaming to [{2}].", section.SectionName, id, newSection.SectionName);
                        iniFile.RenameSection(section.SectionName, newSection.SectionName);
                    }
                    else
                    {
                        previouslySeenEnabledDeviceIds.Add(id);
                    }
                }
            }
        }

        /// <summary>
        /// Fills in STEALTHAUDIT only where the key is missing or empty. It is set to true when the
        /// device has a bulk log path and false otherwise. The key is looked up in the section
        /// named after device.Name.
        /// </summary>
        private void SetStealthAuditParameter(IniFile iniFile)
        {
            var storageDevices = IniFileParser.GetDevices(iniFile);
            IniFile iniFileWithFix = null;
            foreach (var device in storageDevices)
            {
                if (iniFile.GetValueOrDefault(device.Name, "STEALTHAUDIT", "").IsNullOrEmpty())
                {
                    device.StealthAudit = !device.BulkLogPath.IsNullOrEmpty();
                    if (iniFileWithFix == null)
                    {
                        iniFileWithFix = new IniFile(iniFile.FilePath);
                    }
                    device.Save(iniFileWithFix);
                }
            }
        }

        /// <summary>
        /// Does nothing when archiving is off. Otherwise each device's ArchiveLogFile becomes
        /// ArchivePath\machine name\Host_Id\bulk log file name. For example, 'D:\Arch' on machine
        /// SRV1 with host nas01 and 'C:\logs\a.log' gives 'D:\Arch\SRV1\nas01_&lt;Id&gt;\a.log'.
        /// </summary>
        private static void VerifyArchiveLogFileKeys(IniFile iniFile)
        {
            var settings = IniFileParser.GetAgentSettings(iniFile);
            if (!settings.ArchiveIsEnabled)
            {
                return;
            }

            var archivePath = (settings.ArchivePath ?? string.Empty);
            archivePath = archivePath == string.Empty
                ? archivePath
                : Path.Combine(archivePath, Environment.MachineName);

            var storageDevices = new ReadOnlyCollection<StorageDevice>(IniFileParser.GetDevices(iniFile));
            IniFile iniFileWithFix = null;
            foreach (var device in storageDevices)
            {
                var dl = device.BulkLogPath;
                var fn = dl != string.Empty ? Path.GetFileName(dl) : string.Empty;
                var fp = Path.Combine(archivePath, $"{device.Host}_{device.Id}");
                fp = Path.Combine(fp, fn);
                // The expected value is empty when either the archive path or the device's bulk
                // log path is empty.
                var archiveLogFile = archivePath != string.Empty && dl != string.Empty ? fp : string.Empty;

                // A missing stored value counts as empty, and case is ignored, so a device is
                // rewritten only when the expected path actually differs.
                if (!(device.ArchiveLogFile ?? string.Empty).Equals(archiveLogFile, StringComparison.OrdinalIgnoreCase))
                {
                    device.ArchiveLogFile = archiveLogFile;
                    if (iniFileWithFix == null)
                    {
                        iniFileWithFix = new IniFile(iniFile.FilePath);
                    }
                    device.Save(iniFileWithFix);
                }
            }
        }

        /// <summary>
        /// Lazy: section names are read from the file each time the result is enumerated. Each name
        /// is classified by StorageDeviceTypes from its section name.
        /// </summary>
        private static IEnumerable<DeviceSectionName> GetSectionsOfType(IIniFile iniFile,
            Func<StorageDeviceType, bool> filter)
        {
            return iniFile.GetSectionNames()
                .Select(name => new {name, type = StorageDeviceTypes.GetDeviceTypeFromSectionName(name)})
                .Where(d => filter(d.type))
                .Select(d => new DeviceSectionName(d.name));
        }

        /// <summary>
        /// Reading one line makes an unreadable file fail here, and the exception comes out of the
        /// constructor.
        /// </summary>
        private void EnsureCanReadFile(string iniFilePath)
        {
            using (var fileStream = File.OpenText(iniFilePath))
            {
                fileStream.ReadLine();
            }
        }
    }
}
