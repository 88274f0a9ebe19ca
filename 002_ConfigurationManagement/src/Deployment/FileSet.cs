/*
 * Holds an immutable-size list of absolute file paths. It is built either from explicit paths,
 * which are checked for being non-empty and rooted, or by expanding name masks against a directory
 * when the set is constructed. The files are listed once in the constructor, so later changes on
 * disk are not reflected. The shared Empty instance and Union give callers ways to combine sets
 * without touching the file system.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalsanor.Common;

namespace Configuration.Management.Deployment
{
    public class FileSet
    {
        /// <summary>
        /// Shared instance with no files; because the array can't be reached for writing, sharing
        /// it is harmless.
        /// </summary>
        public static readonly FileSet Empty = new FileSet();

        private readonly string[] _files;

        public IEnumerable<string> Files
        {
            get { return _files; }
        }

        public static FileSet FromFile(string filePath)
        {
            return FromFiles(new[] { filePath });
        }

        public static FileSet FromFiles(params string[] filePaths)
        {
            return new FileSet(filePaths);
        }

        public static FileSet FromDirectory(string directoryPath)
        {
            // Non-recursive listing of the top level of directoryPath. A missing directory throws,
            // because ignoreNonExistentDirs is false.
            return new FileSet(directoryPath, new[] { "*.*" }, false);
        }

        public static FileSet FromDirectory(string directoryPath, params string[] fileNamesOrMasks)
        {
            return new FileSet(directoryPath, fileNamesOrMasks, false);
        }

        /// <summary>
        /// Merges two sets, keeping each path's first occurrence. The result goes back through the
        /// path-checking constructor.
        /// </summary>
        public FileSet Union(FileSet other)
        {
            Arg.IsNotNull(other, "other");

            return new FileSet(Files.Union(other.Files).Distinct().ToArray());
        }

        /// <summary>
        /// Each entry may carry a relative subfolder. For example, "bin\*.dll" lists "*.dll" under
        /// directoryPath\bin, while "*.dll" has an empty directory part and lists directoryPath
        /// itself. Paths matched by overlapping masks appear once per mask.
        /// </summary>
        public FileSet(string directoryPath, string[] fileNamesOrMasks, bool ignoreNonExistentDirs)
        {
            Arg.IsNotNullOrEmpty(directoryPath, "directoryPath");
            Arg.Satisfies(Path.IsPathRooted(directoryPath), "directoryPath", "Directory path must be absolute.");
            Arg.IsNotNull(fileNamesOrMasks, "fileNamesOrMasks");
            Arg.Satisfies(fileNamesOrMasks.Length > 0, "fileNamesOrMasks", "No file names or masks specified.");

            var pairs = fileNamesOrMasks.Select(nameOrMask => new
                {
                    Directory = Path.Combine(directoryPath, Path.GetDirectoryName(nameOrMask)),
                    NameOrMask = Path.GetFileName(nameOrMask)
                });

            if (ignoreNonExistentDirs)
            {
                // Drops pairs whose directory is missing. Without this, Directory.GetFiles would
                // throw DirectoryNotFoundException.
                pairs = pairs.Where(pair => Directory.Exists(pair.Directory));
            }

            // ToArray runs the lazy query once, so the files are listed only during construction.
            _files = pairs.SelectMany(pair => Directory.GetFiles(pair.Directory, pair.NameOrMask),
                (_, filePath) => filePath)
                .ToArray();
        }

        public FileSet(string[] filePaths)
        {
            Arg.IsNotNull(filePaths, "filePaths");
            Arg.Satisfies(!filePaths.Any(string.IsNullOrEmpty), "filePaths", "File paths must be non-empty.");
            Arg.Satisfies(filePaths.All(Path.IsPathRooted), "filePaths", "File paths must be absolute.");

            // The caller's array is kept, not copied, so later changes to it show through Files.
            _files = filePaths;
        }

        private FileSet()
        {
            _files = new string[0];
        }

        public override string ToString()
        {
            // Formats, for example, "(2 files: C:\a.txt, C:\b.txt)".
            return _files.Length > 0 ? "({0} files: {1})".FormatWith(_files.Length, string.Join(", ", _files)) : "(No files)";
        }
    }
}
