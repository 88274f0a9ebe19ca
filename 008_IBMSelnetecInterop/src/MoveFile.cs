using System.ComponentModel;

namespace IBM.Selnetec.Interop
{
    /// <summary>
    /// Moves, renames or deletes a file or an empty folder through MoveFileExW; with
    /// MoveFlag.DelayUntilReboot the action is recorded by the system and carried out at the next
    /// restart.
    /// </summary>
    public static class MoveFile
    {
        /// <summary>Moves existingName to newName; a null newName deletes existingName.</summary>
        /// <exception cref="Win32Exception">the system refused the move</exception>
        public static void Move(string existingName, string newName, MoveFlag flags)
        {
            if (!Win32.MoveFileExW(existingName, newName, flags))
                throw new Win32Exception();
        }
    }
}
