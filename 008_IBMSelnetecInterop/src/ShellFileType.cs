/*
 * Reads and writes a file extension's registration under SOFTWARE\Classes in either the
 * local-machine or the current-user hive. The constructor opens the extension key for writing if
 * it exists and caches its default value plus the value names under OpenWithProgIds. Property
 * setters change only these cached values. Create writes them back, creating keys as needed, and
 * Delete removes the key. The open key is held until Delete or Dispose, and Exists reports whether
 * it is held.
 */
namespace IBM.Selnetec.Interop
{

using System;

public class ShellFileType : IDisposable
{
    private const string SoftwareClasses  = @"SOFTWARE\Classes\";
    private const string OpenWithProgIdsKey = @"OpenWithProgIds";
    private const string ShellNew = @"ShellNew";

    public ShellFileType(string _extension, bool _allUsers)
    {
        extension = _extension;
        allUsers = _allUsers;
        // allUsers chooses LocalMachine or CurrentUser. A missing key opens as null and leaves
        // Exists false.
        if (allUsers)
            fileTypeKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SoftwareClasses + extension, true);
        else
            fileTypeKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SoftwareClasses + extension, true);
        if (fileTypeKey != null) {
            defaultProgId = fileTypeKey.GetValue(null) as string;
            Microsoft.Win32.RegistryKey openWithProgIdsKey = fileTypeKey.OpenSubKey(OpenWithProgIdsKey);        // If exists, open; otherwise retval is null
            if (openWithProgIdsKey != null) {
                using (openWithProgIdsKey) {
                    // Only the value names are kept, because Create writes each program ID as a
                    // value name.
                    openWithProgIds = openWithProgIdsKey.GetValueNames();
                }
            }
        }
    }

    ~ShellFileType()
    {
        Dispose(false);
    }

    public bool Exists
    {
        get { return fileTypeKey != null; }
    }

    public string DefaultProgramId 
    {
        get { return defaultProgId; }
        set { defaultProgId = value; }
    }

    public string[] OpenWithProgramIds
    {
        get { return openWithProgIds; }
        set { openWithProgIds = value; }
    }

    public void Create()
    {
        if (disposed)
            throw new ObjectDisposedException("ShellFileType");
        // Create requires DefaultProgramId because it becomes both the key's default value and the
        // parent of the ShellNew subkey.
        if (defaultProgId == null)
            throw new NullReferenceException("Default program ID cannot be null");
        if (fileTypeKey == null) {
            if (allUsers)
                fileTypeKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(SoftwareClasses + extension);
            else
                fileTypeKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(SoftwareClasses + extension);
        }
        if (fileTypeKey != null) {
            fileTypeKey.SetValue(null, defaultProgId, Microsoft.Win32.RegistryValueKind.String);
            // For extension ".abc" and program ID "App.Doc", this creates
            // SOFTWARE\Classes\.abc\App.Doc\ShellNew. The key is closed at once because only its
            // existence is needed.
            Microsoft.Win32.RegistryKey newKey = fileTypeKey.CreateSubKey(defaultProgId + @"\" + ShellNew);                                 // Windows Explorer won't create the file unless this subkey exists
            if (newKey != null)
                newKey.Close();
            else
                throw new NullReferenceException(@"Failure to create sub-key SOFTWARE\Classes\" + extension + @"\" + defaultProgId + @"\ShellNew");
            // With a null or empty list, the existing OpenWithProgIds values stay unchanged.
            // Otherwise every old value is deleted first, so the key ends up holding only the
            // listed names, each with an empty string.
            if (openWithProgIds != null && openWithProgIds.Length > 0) {
                Microsoft.Win32.RegistryKey progIdKey = fileTypeKey.CreateSubKey(OpenWithProgIdsKey);
                if (progIdKey != null) {
                    using (progIdKey) {
                        string[] valNames = progIdKey.GetValueNames();
                        for (int n = 0; n < valNames.Length; n++)
                            progIdKey.DeleteValue(valNames[n]);
                        for (int n = 0; n < openWithProgIds.Length; n++)
                            progIdKey.SetValue(openWithProgIds[n], "", Microsoft.Win32.RegistryValueKind.String);
                    }
                }
                else
                    throw new NullReferenceException(@"Failure to create sub-key SOFTWARE\Classes\" + extension + @"\OpenWithProgIds");
            }
        }
        else
            throw new NullReferenceException(@"Failed to create sub-key SOFTWARE\Classes\" + extension);
    }

    public void Delete()
    {
        if (disposed)
            throw new ObjectDisposedException("ShellFileType");
        // On a type that does not exist, this does nothing. Afterwards fileTypeKey is null, so
        // Exists is false and a later Create makes the key again.
        if (fileTypeKey != null) {
            fileTypeKey.DeleteSubKeyTree("");
            fileTypeKey.Close();
            fileTypeKey = null;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool managed)
    {
        if (!disposed) {
            // Only the managed path closes the key; the finalizer passes false and just sets the
            // flag. After Dispose, Exists reports false even though the key may still be in the
            // registry.
            if (managed) {
                if (fileTypeKey != null) {
                    fileTypeKey.Close();
                    fileTypeKey = null;
                }
            }
            disposed = true;
        }
    }

    private string                  extension;
    private bool                    allUsers;
    private string                  defaultProgId;
    private string[]                openWithProgIds;
    private Microsoft.Win32.RegistryKey fileTypeKey;
    private bool disposed = false;
}

}
