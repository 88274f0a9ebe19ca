using IBM.Selnetec.Interop;

namespace IBM.Selnetec.Installer
{
    /// <summary>Class for deleting folders. Takes no action on any subfolders found, nor the files in the folder.</summary>
    /// <seealso cref="IBM.Selnetec.Installer.FileOperation"/>
    public class FolderDelete : FileOperation
    {
        /// <summary>Constructs a FolderDelete with a given folder path.  
        /// Takes no action on any subfolders found, nor the files in the folder.</summary>
        /// <param name="_folderPath">Folder to delete</param>
        public FolderDelete(string _folderPath)
            : base(_folderPath)
        {
        }

        /// <summary>Marks the folder with delete-on-reboot semantics.</summary>
        public override void Defer()
        {
            // Same call as the file delete: a null destination schedules removal at restart, and
            // this operation does nothing to the folder's files or subfolders.
            MoveFile.Move(TargetFile, null, MoveFlag.DelayUntilReboot);
        }
    }
}
