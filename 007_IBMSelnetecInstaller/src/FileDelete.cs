using System.IO;

using IBM.Selnetec.Interop;

namespace IBM.Selnetec.Installer
{
    /// <summary>
    /// Abstract base class for all file-based operations.
    /// </summary>
    public abstract class FileOperation
    {
        /// <summary>Full path of the target file or folder.</summary>
        private string targetFile;
        /// <summary>
        /// Every operation starts as Pending; callers move it through other states by setting
        /// State, and nothing here checks the order of changes.
        /// </summary>
        private FileOperationState state = FileOperationState.Pending;

        /// <summary>Defers the operation until a later time.</summary>
        public abstract void Defer();

        /// <summary>
        /// Constructs a FileOperation for the given target file or folder.
        /// </summary>
        /// <param name="_targetFile">Target file or folder</param>
        public FileOperation(string _targetFile)
        {
            // Stored as given with no check, so a null or relative path passes through to Defer
            // unchanged.
            targetFile = _targetFile;
        }

        /// <summary>Full path of the target file or folder.</summary>
        public string TargetFile
        {
            get { return targetFile; }
        }

        /// <summary>
        /// Settable from outside so the caller driving the operations can record progress on each
        /// one.
        /// </summary>
        public FileOperationState State
        {
            get { return state; }
            set { state = value; }
        }
    }

    /// <summary>
    /// File deletion class.
    /// </summary>
    /// <seealso cref="IBM.Selnetec.Installer.FileOperation"/>
    public class FileDelete : FileOperation
    {
        /// <summary>
        /// Constructs a FileDelete object using the given root folder and the target file or folder.
        /// </summary>
        /// <param name="_rootPath">Root folder</param>
        /// <param name="_targetFile">Target file or folder, relative to the root folder.</param>
        public FileDelete(string _rootPath, string _targetFile)
            : base(Path.Combine(_rootPath, _targetFile))
        {
        }

        /// <summary>Calls MoveFile.Move with delay-until-reboot semantics to delete the target file.</summary>
        public override void Defer()
        {
            // A null destination with DelayUntilReboot schedules removal of TargetFile at the next
            // restart instead of a move.
            MoveFile.Move(TargetFile, null, MoveFlag.DelayUntilReboot);
        }
    }
}
