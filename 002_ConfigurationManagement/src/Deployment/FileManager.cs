/*
 * Runs file operations on a remote host through network shares. Most public methods check their
 * arguments and call EstablishWNetConnection on the shared Connection. They then map an absolute
 * path local to the host to a writable UNC share and use ordinary file APIs on that share. The
 * mapping comes from WmiEnvironment's candidate shares: each one is probed for write access in
 * turn, and the first that passes is cached per path. TryGetFileVersion asks WMI's CIM_DataFile
 * class first and reads the file over a share only when WMI gives no version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Configuration.Management.Deployment.Wmi;
using NLog;
using Dalsanor.Common;

namespace Configuration.Management.Deployment
{
    public class FileManager
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Supplies both the WMI session and the network logon, which must be set up before any UNC
        /// path is touched.
        /// </summary>
        private readonly Connection _connection;
        private readonly WmiEnvironment _wmiEnvironment;
        /// <summary>
        /// Maps a host-local directory path to the UNC share chosen for it. Keys compare
        /// case-insensitively, so "C:\App" and "c:\app" share one entry. Entries are never removed,
        /// and a path whose lookup threw is not stored, so it is probed again on the next call.
        /// </summary>
        private readonly Dictionary<string, string> _writableUncCache = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase); 

        public FileManager(Connection connection)
        {
            _connection = connection;
            _wmiEnvironment = new WmiEnvironment(connection.WmiConnection);
        }

        /// <summary>
        /// Copies each file of a local FileSet into remoteDir on the host. If one copy throws, the
        /// files after it are not copied.
        /// </summary>
        public void UploadFiles(string remoteDir, FileSet files)
        {
            Arg.IsNotNullOrEmpty(remoteDir, "remoteDir");
            Arg.Satisfies(Path.IsPathRooted(remoteDir), "remoteDir", "Target directory path must be an absolute path."); 
            Arg.IsNotNull(files, "files");

            // The logon has to exist before GetWritableUnc probes a share for write access.
            _connection.EstablishWNetConnection();

            var destination = GetWritableUnc(remoteDir);

            Log.Debug("Preparing to upload '{0}' to '{1}'.", files, destination);

            foreach (var file in files.Files)
            {
                Log.Debug("Uploading '{0}' to '{1}'.", file, destination);
                MonitorService.Model.Utils.FileUtils.CopyFileToDirectory(file, destination);
                Log.Debug("Uploaded '{0}'.", file);
            }
        }

        /// <summary>
        /// Copies the files in remoteDir that match namesOrMasks into localDir on this machine. The
        /// set is built over the UNC path, so every copy reads through the share.
        /// </summary>
        public void DownloadFiles(string remoteDir, string[] namesOrMasks, string localDir)
        {
            Arg.IsNotNullOrEmpty(remoteDir, "remoteDir");
            Arg.Satisfies(Path.IsPathRooted(remoteDir), "remoteDir", "Remote directory path must be an absolute path."); 
            Arg.IsNotNull(namesOrMasks, "namesOrMasks"); 
            Arg.IsNotNullOrEmpty(localDir, "localDir");
            Arg.Satisfies(Path.IsPathRooted(localDir), "localDir", "Local directory path must be an absolute path."); 

            _connection.EstablishWNetConnection();

            // Passing true makes missing remote subdirectories yield no files instead of an
            // exception.
            var source = new FileSet(GetWritableUnc(remoteDir), namesOrMasks, true);

            Log.Debug("Preparing to download '{0}' to '{1}'.", source, localDir);

            foreach (var file in source.Files)
            {
                Log.Debug("Downloading '{0}' to '{1}'.", file, localDir);
                MonitorService.Model.Utils.FileUtils.CopyFileToDirectory(file, localDir);
                Log.Debug("Downloaded '{0}'.", file);
            }
        }

        /// <summary>
        /// Deletes the remote files matching the masks. If remoteDir does not exist over the share,
        /// nothing is done.
        /// </summary>
        public void DeleteFiles(string remoteDir, string[] deleteNamesOrMasks)
        {
            Arg.IsNotNullOrEmpty(remoteDir, "remoteDir");
            Arg.Satisfies(Path.IsPathRooted(remoteDir), "remoteDir", "Remote directory path must be an absolute path."); 
            Arg.IsNotNull(deleteNamesOrMasks, "deleteNamesOrMasks");

            _connection.EstablishWNetConnection();

            var deleteDirUnc = GetWritableUnc(remoteDir);
            if (Directory.Exists(deleteDirUnc))
            {
                var toDelete = new FileSet(deleteDirUnc, deleteNamesOrMasks, true);

                Log.Debug("Preparing to delete {0}.", toDelete);

                foreach (var file in toDelete.Files)
                {
                    Log.Debug("Deleting {0}.", file);
                    // File.Delete refuses read-only files, so their attributes are reset to Normal
                    // first.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Removes remoteDir only if it is empty, because the recursive flag is false. A directory
        /// that is already absent is left alone.
        /// </summary>
        public void DeleteDirectory(string remoteDir)
        {
            Arg.IsNotNullOrEmpty(remoteDir, "remoteDir");
            Arg.Satisfies(Path.IsPathRooted(remoteDir), "remoteDir", "Remote directory path must be an absolute path.");  

            _connection.EstablishWNetConnection();

            var deleteDirUnc = GetWritableUnc(remoteDir);
            if (Directory.Exists(deleteDirUnc))
            {
                Directory.Delete(deleteDirUnc, false);
            }
        }

        /// <summary>
        /// Logs any failure as a warning and returns normally. This includes argument-check
        /// failures from DeleteDirectory.
        /// </summary>
        public void TryDeleteDirectory(string remoteDir)
        {
            try
            {
                DeleteDirectory(remoteDir);
            }
            catch (Exception error)
            {
                Log.Warn("Failed to delete directory '{0}'. {1}.", remoteDir, error.Message); 
            }
        }

        /// <summary>
        /// Reads a remote file as text through the share that holds its directory. A null encoding
        /// falls back to UTF-8.
        /// </summary>
        public string ReadFile(string filePath, Encoding encoding)
        {
            Arg.IsNotNullOrEmpty(filePath, "filePath"); 
            Arg.Satisfies(Path.IsPathRooted(filePath), "filePath", "File path must be an absolute path.");  

            _connection.EstablishWNetConnection();

            // Only the directory part is mapped to a share; the file name is then appended to the
            // UNC path.
            var dir = GetWritableUnc(Path.GetDirectoryName(filePath));
            var fileName = Path.GetFileName(filePath);

            var path = Path.Combine(dir, fileName);

            return System.IO.File.ReadAllText(path, encoding ?? Encoding.UTF8);
        }

        /// <summary>
        /// Creates or overwrites the remote file with fileContent. File.WriteAllText without an
        /// encoding writes UTF-8 with no byte-order mark.
        /// </summary>
        public void WriteFile(string filePath, string fileContent)
        {
            Arg.IsNotNullOrEmpty(filePath, "filePath");
            Arg.Satisfies(Path.IsPathRooted(filePath), "filePath", "File path must be an absolute path.");
            Arg.IsNotNull(fileContent, "fileContent");

            _connection.EstablishWNetConnection();

            var dir = GetWritableUnc(Path.GetDirectoryName(filePath));
            var fileName = Path.GetFileName(filePath);

            var path = Path.Combine(dir, fileName);

            System.IO.File.WriteAllText(path, fileContent);
        }

        /// <summary>
        /// Returns the host file's version, normalised to dotted form with no spaces, or an empty
        /// string if neither WMI nor the share gives one. Null or empty input returns an empty
        /// string before any check or query.
        /// </summary>
        public string TryGetFileVersion(string filePath)
        {
            if (filePath.IsNullOrEmpty()) return string.Empty;

            // Cuts a command line down to its executable. For example, "\"C:\App\svc.exe\" -run"
            // becomes "\"C:\App\svc.exe\"", and the quotes are trimmed next. A match at position 0
            // is not cut.
            var index = filePath.LastIndexOf(".exe", StringComparison.InvariantCultureIgnoreCase);
            if (index > 0)
            {
                filePath = filePath.Substring(0, index + 4);
            }

            filePath = filePath.Trim('"');

            // This check sits outside any try block, so a relative path throws instead of
            // returning an empty string.
            Arg.Satisfies(Path.IsPathRooted(filePath), "filePath", "File path must be an absolute path.");  

            Log.Debug("Retrieving version of '{0}' through WMI.", filePath);

            var result = string.Empty;

            // The WQL literal needs each backslash doubled and each single quote escaped. Only an
            // exact single match is trusted.
            var wmiFileInst = _connection.WmiConnection.Class("CIM_DataFile").Instances("Name = '{0}'".FormatWith(filePath.Replace("\\", "\\\\").Replace("'", "\\'")));
            if (wmiFileInst.Count == 1)
            {
                result = wmiFileInst[0]["Version"] as string ?? string.Empty;
            }
            else
            {
                Log.Debug("File not found.");
            }

            // Falls back to reading version resources over the share. Failures here are only
            // logged, so the result stays empty.
            if (result.IsNullOrEmpty())
            {
                try
                {
                    _connection.EstablishWNetConnection();

                    var dir = GetWritableUnc(Path.GetDirectoryName(filePath));
                    var fileName = Path.GetFileName(filePath);

                    var path = Path.Combine(dir, fileName);

                    result = System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion ?? string.Empty;
                }
                catch (Exception error)
                {
                    Log.Debug("Failed to get version info. {0}.", error.Message);
                }
            }

            result = result.Replace(',', '.').Replace(" ", "");

            Log.Debug("File version: {0}.", result);

            return result;
        }

        /// <summary>
        /// Applies the SDDL string as the remote directory's access control through its share. Any
        /// failure, including bad SDDL, is logged as a warning and swallowed. Unlike the other
        /// methods, it does not require remoteDir to be rooted.
        /// </summary>
        public void SetSecurityDescriptor(string remoteDir, string sddl)
        {
            Arg.IsNotNullOrEmpty(remoteDir, "remoteDir");
            Arg.IsNotNull(sddl, "sddl"); 

            Log.Debug("Setting up the security descriptor of the '{0}' directory to '{1}' (SDDL).", remoteDir, sddl);

            try
            {
                _connection.EstablishWNetConnection();

                var dir = GetWritableUnc(remoteDir);

                var ds = new System.Security.AccessControl.DirectorySecurity();
                ds.SetSecurityDescriptorSddlForm(sddl);

                Directory.SetAccessControl(dir, ds);

            }
            catch (Exception error)
            {
                Log.Warn("Failed to secure the '{0}' path. {1}", remoteDir, error.Message); 
            }
        }

        /// <summary>
        /// Memoised front for GetWritableUncImpl. Only successful lookups reach the cache, because
        /// a thrown exception skips the store.
        /// </summary>
        private string GetWritableUnc(string fileSystemPath)
        {
            string writableUnc;
            if (_writableUncCache.TryGetValue(fileSystemPath, out writableUnc)) return writableUnc;

            writableUnc = GetWritableUncImpl(fileSystemPath);
            _writableUncCache[fileSystemPath] = writableUnc;

            return writableUnc;
        }

        /// <summary>
        /// Returns the first candidate share, in the order WmiEnvironment lists them, that
        /// FileUtils.EnsureCanWriteToDirectory accepts. It throws InvalidOperationException if
        /// there are no candidates or none is writable.
        /// </summary>
        private string GetWritableUncImpl(string fileSystemPath)
        {
            Arg.IsNotNullOrEmpty(fileSystemPath, "fileSystemPath");

            Log.Debug("Looking for an existing network share that could be used to access '{0}' path.", fileSystemPath);

            var candidates = _wmiEnvironment.FindUncPathsForLocalPath(fileSystemPath);

            if (candidates.Length == 0)
            {
                Log.Error("Failed to find an UNC path for '{0}'. Cannot proceed.", fileSystemPath);

                throw new InvalidOperationException(
                    "Cannot find an UNC path for a local path {0}.".FormatWith(fileSystemPath));
            }

            // All candidates are logged before probing, so a failure can be matched against the
            // full list.
            Log.Debug("{0} candidate UNC paths were discovered:", candidates.Length);
            foreach (var candicate in candidates)
            {
                Log.Debug("    {0}", candicate); 
            }

            foreach (var unc in candidates)
            {
                Log.Debug("Checking whether the {0} path is writeable.", unc);

                try
                {
                    // Any exception from the probe counts as not writable, and the loop moves on
                    // to the next share.
                    MonitorService.Model.Utils.FileUtils.EnsureCanWriteToDirectory(unc);

                    Log.Debug("The UNC directory '{0}' is writable.", unc);

                    return unc;
                }
                catch (Exception error)
                {
                    Log.Debug("Failed to write to the directory '{0}'. Error: {1}.", unc, error.Message); 
                }
            }

            Log.Debug("An appropriate network share was not found. Cannot proceed.");

            throw new InvalidOperationException(
                "Cannot find a writable UNC path for the local path {0}.".FormatWith(fileSystemPath));
        }
    }
}
