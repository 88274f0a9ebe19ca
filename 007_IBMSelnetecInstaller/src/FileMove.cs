using System.IO;

using IBM.Selnetec.Interop;

namespace IBM.Selnetec.Installer
{
    /// <summary>File move operation.</summary>
    /// <seealso cref="IBM.Selnetec.Installer.FileOperation"/>
    public class FileMove : FileOperation
    {
        /// <summary>
        /// Unlike TargetFile, which the base class holds, the source path lives only in the move
        /// operation.
        /// </summary>
        private string sourceFile;
        private bool replaceExisting;

        /// <summary>Constructs a file move operation from the given source file and folder to the given target.  By default, the
        /// copy will overwrite existing files.</summary>
        /// <param name="_rootSource">Source folder</param>
        /// <param name="_sourceFile">Source file, relative to the source folder</param>
        /// <param name="_rootTarget">Target folder</param>
        /// <param name="_targetFile">Target file, relative to the target folder</param>
        public FileMove(string _rootSource, string _sourceFile, string _rootTarget, string _targetFile)
            : this(_rootSource, _sourceFile, _rootTarget, _targetFile, true)
        {
        }

        /// <summary>Constructs a file move operation from the given source file and folder to the given target.  By default, the
        /// copy will overwrite existing files.</summary>
        /// <param name="_rootSource">Source folder</param>
        /// <param name="_sourceFile">Source file, relative to the source folder</param>
        /// <param name="_rootTarget">Target folder</param>
        /// <param name="_targetFile">Target file, relative to the target folder</param>
        /// <param name="_replaceExisting">If true, replace the existing file.</param>
        public FileMove(string _rootSource, string _sourceFile, string _rootTarget, string _targetFile, bool _replaceExisting)
            : base(Path.Combine(_rootTarget, _targetFile))
        {
            // Both paths are combined with their roots here, so Defer receives full paths, e.g.
            // "C:\a" with "b.dll" gives "C:\a\b.dll".
            sourceFile = Path.Combine(_rootSource, _sourceFile);
            replaceExisting = _replaceExisting;
        }

        /// <summary>Source full path.</summary>
        public string SourceFile
        {
            get { return sourceFile; }
        }

        public bool ReplaceExisting
        {
            get { return replaceExisting; }
        }

        /// <summary>Uses MoveFile to move the file later in time.  If ReplaceExisting is true, uses MoveFlag.ReplaceExisting | MoveFlag.DelayUntilReboot</summary>
        public override void Defer()
        {
            // Without ReplaceExisting, the move scheduled for restart will not overwrite a file
            // already at TargetFile; with it, an existing target is replaced when the move runs.
            MoveFile.Move(SourceFile, TargetFile, ReplaceExisting ? MoveFlag.ReplaceExisting | MoveFlag.DelayUntilReboot : MoveFlag.DelayUntilReboot);
        }
    }
}
