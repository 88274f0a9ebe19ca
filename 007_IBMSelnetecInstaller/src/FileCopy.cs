using System;
using System.IO;

using IBM.Selnetec.Interop;

namespace IBM.Selnetec.Installer
{
    /// <summary>File copy.</summary>
    /// <seealso cref="IBM.Selnetec.Installer.FileOperation"/>
    public class FileCopy : FileOperation
    {
        /// <summary>Source file name.</summary>
        private string sourceFile;
        /// <summary>
        /// Defaults to true through the four-argument constructor; only the five-argument one can
        /// turn replacement off.
        /// </summary>
        private bool replaceExisting;

        /// <summary>Constructs a copy.</summary>
        /// <param name="_rootSource">Source folder</param>
        /// <param name="_sourceFile">Source file, relative to the source folder</param>
        /// <param name="_rootTarget">Target folder</param>
        /// <param name="_targetFile">Target file, relative to the target folder</param>
        public FileCopy(string _rootSource, string _sourceFile, string _rootTarget, string _targetFile)
            : this(_rootSource, _sourceFile, _rootTarget, _targetFile, true)
        {

        }

        /// <summary>Constructs a copy.</summary>
        /// <param name="_rootSource">Source folder</param>
        /// <param name="_sourceFile">Source file, relative to the source folder</param>
        /// <param name="_rootTarget">Target folder</param>
        /// <param name="_targetFile">Target file, relative to the target folder</param>
        /// <param name="_replaceExisting">If true, replace the existing file.</param>
        public FileCopy(string _rootSource, string _sourceFile, string _rootTarget, string _targetFile, bool _replaceExisting)
            : base(Path.Combine(_rootTarget, _targetFile))
        {
            // Path.Combine returns the second part alone when it is rooted, so an absolute
            // _sourceFile ignores _rootSource.
            sourceFile = Path.Combine(_rootSource, _sourceFile);
            replaceExisting = _replaceExisting;
        }

        /// <summary>Source file.</summary>
        public string SourceFile
        {
            get { return sourceFile; }
        }

        /// <summary>
        /// Read-only after construction; whatever performs the copy must honour this flag itself,
        /// as FileCopy never copies anything.
        /// </summary>
        public bool ReplaceExisting
        {
            get { return replaceExisting; }
        }

        /// <summary>
        /// Copies cannot be scheduled for restart, so calling Defer on a FileCopy always throws;
        /// callers must not defer copy operations.
        /// </summary>
        public override void Defer()
        {
            throw new NotImplementedException("Copy file operation cannot be deferred until a later time");
        }

    }
}
