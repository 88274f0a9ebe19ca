/*
 * Reads, edits, writes and deletes one shell program ID under SOFTWARE\Classes in either the
 * machine hive or the current-user hive, and wraps an open Fwpm engine session that adds, deletes
 * and secures providers, sublayers, callouts and filters. ShellProgramId loads the key's
 * description, icon, default verb and verb list into fields when it is constructed. Callers change
 * those fields through its properties, and only Create writes them back to the registry.
 * WfpmEngine turns any nonzero status from its Win32 calls into a Win32Exception, except for one
 * listed code per add or delete call, so that repeating an add or a delete does not throw.
 * ClusterPropertyName pairs a name with a syntax tag that is fixed to Name.
 */
using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Net.NetworkInformation;
using Microsoft.Win32;


namespace IBM.Selnetec.Interop
{
/// <summary>
/// Mirrors one program ID key. The registry handle opened in the constructor stays open until
/// Delete or Dispose, and Create reuses it, so that writes go to the same hive the values were read
/// from.
/// </summary>
public class ShellProgramId : IDisposable
{
    /// <summary>
    /// Relative path under the chosen hive root. The program ID is appended with no separator, so a
    /// program ID "X" gives SOFTWARE\Classes\X, and the trailing backslash here is required.
    /// </summary>
    private const string SoftwareClasses = @"SOFTWARE\Classes\";
    private const string DefaultIconKey = "DefaultIcon";
    private const string ShellKey = "Shell";
    private const string CommandKey = "Command";

    private string programId;
    /// <summary>
    /// Picks HKLM (true) or HKCU (false) once in the constructor. Create uses the same choice if it
    /// has to make the key.
    /// </summary>
    private bool allUsers;

    private string description;
    private string defaultIcon;
    private string defaultCommand;
    private ShellCommand[] shellCommands;

    /// <summary>
    /// Writable handle to the program ID key, or null when the key was missing at construction or
    /// has been removed by Delete. Exists, Create and Delete all branch on it.
    /// </summary>
    private RegistryKey programIdKey;
    private bool disposed = false;

    /// <summary>
    /// Opens the key writable (second argument true) so that Create and Delete can work through the
    /// same handle later. When the key is absent, every loaded field stays null and Exists reports
    /// false.
    /// </summary>
    public ShellProgramId(string _programId, bool _allUsers)
    {
        programId = _programId;
        allUsers = _allUsers;

        if (allUsers)
            programIdKey = Registry.LocalMachine.OpenSubKey(SoftwareClasses + programId, true);
        else
            programIdKey = Registry.CurrentUser.OpenSubKey(SoftwareClasses + programId, true);

        if (programIdKey != null)
        {
            // A null value name reads the key's default value. The "as string" cast leaves null
            // both for a missing value and for a value that is not a string.
            description = programIdKey.GetValue(null) as string;

            using (RegistryKey k = programIdKey.OpenSubKey(DefaultIconKey))
            {
                if (k != null)
                    defaultIcon = k.GetValue(null) as string;
            }


            using (RegistryKey shell_key = programIdKey.OpenSubKey(ShellKey))
            {
                if (shell_key != null)
                {
                    defaultCommand = shell_key.GetValue(null) as string;

                    // Each subkey of Shell is one verb. Its default value is the menu text, and
                    // its Command subkey's default value is the command line.
                    string[] commands = shell_key.GetSubKeyNames();
                    // The array is sized to the subkey count before any subkey is opened. If a
                    // verb subkey cannot be opened, its slot stays null.
                    shellCommands = new ShellCommand[commands.Length];
                    for (int i = 0; i < commands.Length; i++)
                    {
                        string menu_item = null;
                        string command = null;
                        using (RegistryKey key = shell_key.OpenSubKey(commands[i]))
                        {
                            if (key != null)
                            {
                                menu_item = key.GetValue(null) as string;

                                using (RegistryKey k = key.OpenSubKey(CommandKey))
                                {
                                    if (k != null)
                                        command = k.GetValue(null) as string;
                                }

                                // The verb name always comes from the subkey name. The menu text
                                // and the command may each be null when their values are missing
                                // or are not strings.
                                shellCommands[i] = new ShellCommand(commands[i], menu_item, command);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// On the finalizer path, Dispose(false) only sets the disposed flag. It does not touch
    /// programIdKey.
    /// </summary>
    ~ShellProgramId()
    {
        Dispose(false);
    }

    /// <summary>
    /// True only while a key handle is held. It turns false after Delete and true again after a
    /// successful Create.
    /// </summary>
    public bool Exists
    {
        get
        {
            return programIdKey != null;
        }
    }

    /// <summary>
    /// Setting this property, or any of the other setters, changes only the in-memory field.
    /// Nothing reaches the registry until Create runs.
    /// </summary>
    public string Description
    {
        set
        {
            description = value;
        }

        get
        {
            return description;
        }
    }

    public string DefaultIcon
    {
        set
        {
            defaultIcon = value;
        }

        get
        {
            return defaultIcon;
        }
    }

    public string DefaultCommand
    {
        set
        {
            defaultCommand = value;
        }

        get
        {
            return defaultCommand;
        }
    }

    public ShellCommand[] ShellCommands
    {
        set
        {
            shellCommands = value;
        }

        get
        {
            return shellCommands;
        }
    }

    /// <summary>
    /// Writes the in-memory state as the complete definition of the program ID. It overwrites the
    /// default values and rebuilds the verb list from scratch.
    /// </summary>
    public void Create()
    {
        if (disposed)
            throw new ObjectDisposedException("ShellProgramId");
        // The checks run in this order and throw before any registry write, so a failed check
        // leaves the registry as it was.
        if (description == null)
            throw new NullReferenceException("Program ID description cannot be null");
        if (defaultIcon == null)
            throw new NullReferenceException("Program ID default icon path cannot be null");
        if (defaultCommand == null)
            throw new NullReferenceException("Program ID default command cannot be null");
        if (shellCommands == null || shellCommands.Length == 0)
            throw new NullReferenceException("Program ID shell command list cannot be null or empty");

        // The key may have been absent at construction or removed by Delete. CreateSubKey opens
        // the key if it already exists, so this step works in either case.
        if (programIdKey == null)
        {
            if (allUsers)
                programIdKey = Registry.LocalMachine.CreateSubKey(SoftwareClasses + programId);
            else
                programIdKey = Registry.CurrentUser.CreateSubKey(SoftwareClasses + programId);
        }

        if (programIdKey != null)
        {
            // The description is stored as the key's default value, written as REG_SZ.
            programIdKey.SetValue(null, description, RegistryValueKind.String);

            using (RegistryKey key = programIdKey.CreateSubKey(DefaultIconKey))
            {
                if (key != null)
                    key.SetValue(null, defaultIcon, RegistryValueKind.String);
                else
                    throw new NullReferenceException("Failed to create sub-key " + SoftwareClasses + programId + @"\" + DefaultIconKey);
            }

            // CreateSubKey returns the Shell key even when it already exists, so the clean-up
            // below can see verbs that were written earlier.
            using (RegistryKey shell_key = programIdKey.CreateSubKey(ShellKey))
            {
                if (shell_key != null)
                {
                    // first remove all existing verbs, etc
                    string[] subKeyNames = shell_key.GetSubKeyNames();
                    // Every existing verb is removed first, so the stored verbs end up matching
                    // shellCommands exactly. For example, if the registry holds "open" and "edit"
                    // and shellCommands lists only "open", then "edit" is gone afterwards.
                    for (int index = 0; index < subKeyNames.Length; ++index)
                        shell_key.DeleteSubKeyTree(subKeyNames[index]);

                    // Shell's default value names the verb used by default. It is written as given
                    // and is not checked against the verb names.
                    shell_key.SetValue(null, defaultCommand, RegistryValueKind.String);

                    // For each entry this creates shell\<CommandName> with the menu text as its
                    // default value, then shell\<CommandName>\Command with the command line.
                    for (int i = 0; i < shellCommands.Length; i++)
                    {
                        using (RegistryKey key = shell_key.CreateSubKey(shellCommands[i].CommandName))
                        {
                            if (key != null)
                            {
                                key.SetValue(null, shellCommands[i].MenuItem, RegistryValueKind.String);

                                using (RegistryKey command_key = key.CreateSubKey(CommandKey))
                                {
                                    if (command_key != null)
                                        command_key.SetValue(null, shellCommands[i].Command, RegistryValueKind.String);
                                    else
                                        throw new NullReferenceException("Failed to create sub-key " + SoftwareClasses + programId + @"\" + ShellKey + @"\" + shellCommands[i].CommandName + @"\" + CommandKey);
                                }
                            }
                            else
                                throw new NullReferenceException("Failed to create sub-key " + SoftwareClasses + programId + @"\" + ShellKey + @"\" + shellCommands[i].CommandName);
                        }
                    }
                }
                else
                    throw new NullReferenceException("Failed to create sub-key " + SoftwareClasses + programId + @"\" + ShellKey);
            }
        }
        else
            throw new NullReferenceException("Failed to create sub-key " + SoftwareClasses + programId);
    }

    /// <summary>
    /// Removes the whole key tree through the held handle and then drops the handle. Calling it
    /// when the key is absent does nothing.
    /// </summary>
    public void Delete()
    {
        if (disposed)
            throw new ObjectDisposedException("ShellProgramId");

        if (programIdKey != null)
        {
            programIdKey.DeleteSubKeyTree("");
            programIdKey.Close();
            // Clearing the field makes Exists report false, and a later Create will build the key
            // again through CreateSubKey.
            programIdKey = null;
        }
    }

    /// <summary>
    /// GC.SuppressFinalize is needed because the finalizer would otherwise run Dispose(false) again
    /// for no purpose.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The disposed flag makes repeated calls harmless. Only the managed path closes the registry
    /// handle.
    /// </summary>
    private void Dispose(bool managed)
    {
        if (!disposed)
        {
            if (managed)
            {
                // Dispose/clean-up managed objects
                if (programIdKey != null)
                {
                    programIdKey.Close();
                    programIdKey = null;
                }

            }

            disposed = true;
        }
    }
}


/// <summary>
/// Owns one engine handle, opened in the constructor and released on Dispose. Every operation
/// passes that handle to the matching Win32 call, and objects are identified by their GUID keys.
/// </summary>
public class WfpmEngine : IDisposable
{
    private WfpmHandle handle;
    private bool disposed = false;

    public WfpmEngine()
    {
        // Opens the engine session with Winnt RPC authentication, leaving the server name null and
        // the two pointer arguments zero. A nonzero status is thrown at once, so a constructed
        // instance always holds an opened handle.
        int result = Win32.FwpmEngineOpen0(null, RpcAuthentication.Winnt,
            IntPtr.Zero, IntPtr.Zero, out handle);

        if (result != 0)
            throw new Win32Exception(result);
    }

    ~WfpmEngine()
    {
        Dispose(false);
    }

    /// <summary>
    /// Starts a read-write transaction on the handle. It stays open until CommitTransaction or
    /// AbortTransaction is called on the same handle.
    /// </summary>
    public void BeginTransaction()
    {
        int result = Win32.FwpmTransactionBegin0(handle, FwpmTransaction.ReadWrite);
        if (result != 0)
            throw new Win32Exception(result);
    }

    public void CommitTransaction()
    {
        int result = Win32.FwpmTransactionCommit0(handle);
        if (result != 0)
            throw new Win32Exception(result);
    }

    /// <summary>
    /// The status returned here is ignored, so this method never throws. That lets it be called
    /// from error-handling paths.
    /// </summary>
    public void AbortTransaction()
    {
        Win32.FwpmTransactionAbort0(handle);
    }

    public void AddProvider(global::IBM.Selnetec.Interop.FwpmProvider0 provider)
    {
        int result = Win32.FwpmProviderAdd0(handle, provider, IntPtr.Zero);
        // Besides 0, this one code also counts as success. The same code is accepted by
        // AddSubLayer, AddCallout and AddFilter.
        if (result != 0 && result != unchecked((int)0x80320009))
            throw new Win32Exception(result);
    }

    public void DeleteProvider(ref Guid guid)
    {
        int result = Win32.FwpmProviderDeleteByKey0(handle, ref guid);
        // Each delete method accepts its own distinct nonzero code as well as 0, so deleting by a
        // GUID that is not present does not throw.
        if (result != 0 && result != unchecked((int)0x80320005))
            throw new Win32Exception(result);
    }

    public void AddSubLayer(global::IBM.Selnetec.Interop.FwpmSubLayer0 subLayer)
    {
        int result = Win32.FwpmSubLayerAdd0(handle, subLayer, IntPtr.Zero);
        if (result != 0 && result != unchecked((int)0x80320009))
            throw new Win32Exception(result);
    }

    public void DeleteSubLayer(ref Guid guid)
    {
        int result = Win32.FwpmSubLayerDeleteByKey0(handle, ref guid);
        if (result != 0 && result != unchecked((int)0x80320007))
            throw new Win32Exception(result);
    }

    public void AddCallout(global::IBM.Selnetec.Interop.FwpmCallout0 callout)
    {
        int result;
        uint calloutId;
        // The runtime id returned by the call is discarded. Callers use the GUID key instead, as
        // DeleteCallout and SetCalloutSecurity do.
        result = Win32.FwpmCalloutAdd0(handle, callout, IntPtr.Zero, out calloutId);

        if (result != 0 && result != unchecked((int)0x80320009))
            throw new Win32Exception(result);
    }

    public void DeleteCallout(ref Guid guid)
    {
        int result = Win32.FwpmCalloutDeleteByKey0(handle, ref guid);
        if (result != 0 && result != unchecked((int)0x80320001))
            throw new Win32Exception(result);
    }

    public void AddFilter(global::IBM.Selnetec.Interop.FwpmFilter0 filter)
    {
        int result;
        ulong filterId;
        // The filter id output is likewise discarded, and the filter is later reached by its GUID.
        result = Win32.FwpmFilterAdd0(handle, filter, IntPtr.Zero, out filterId);

        if (result != 0 && result != unchecked((int)0x80320009))
            throw new Win32Exception(result);
    }

    public void DeleteFilter(ref Guid guid)
    {
        int result = Win32.FwpmFilterDeleteByKey0(handle, ref guid);
        if (result != 0 && result != unchecked((int)0x80320003))
            throw new Win32Exception(result);
    }

    /// <summary>
    /// Replaces only the callout's DACL with allow entries for LocalSystem, the Administrators
    /// group and LocalService. All three entries use the same access mask.
    /// </summary>
    public void SetCalloutSecurity(Guid guid)
    {
        // The constructor arguments are: not a container, not directory-object-aware, and an
        // initial capacity of 4 entries. The ACL starts with no entries, so anything not added
        // below gets no access.
        DiscretionaryAcl acl = new DiscretionaryAcl(false, false, 4);  // create empty DACL
        SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        acl.AddAccess(AccessControlType.Allow, sid, -250675200, InheritanceFlags.None, PropagationFlags.None);

        sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
        acl.AddAccess(AccessControlType.Allow, sid, -250675200, InheritanceFlags.None, PropagationFlags.None);

        sid = new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null);
        acl.AddAccess(AccessControlType.Allow, sid, -250675200, InheritanceFlags.None, PropagationFlags.None);

        IntPtr unsafePtr;
        // The managed ACL is converted to its binary form and copied into unmanaged memory,
        // because the native call takes a raw DACL pointer.
        byte[] binaryForm = new byte[acl.BinaryLength];
        acl.GetBinaryForm(binaryForm, 0);
        // The allocation happens before the try block, and the finally block frees it whether the
        // native call fails or throws.
        unsafePtr = Marshal.AllocHGlobal(acl.BinaryLength);
        try
        {
            Marshal.Copy(binaryForm, 0, unsafePtr, acl.BinaryLength);
            // Only the DACL flag is passed, so the owner, group and SACL arguments are left as
            // zero pointers.
            int result = Win32.FwpmCalloutSetSecurityInfoByKey0(handle, ref guid,
                global::IBM.Selnetec.Interop.SecurityInformation.DACL, IntPtr.Zero, IntPtr.Zero, unsafePtr, IntPtr.Zero);
            if (result != 0)
                throw new Win32Exception(result);
        }
        finally
        {
            Marshal.FreeHGlobal(unsafePtr);
        }
    }

    /// <summary>
    /// Same DACL build and copy as in SetCalloutSecurity, but applied to the provider with the
    /// given key.
    /// </summary>
    public void SetProviderSecurity(Guid guid)
    {
        DiscretionaryAcl acl = new DiscretionaryAcl(false, false, 4);  // create empty DACL
        SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        acl.AddAccess(AccessControlType.Allow, sid, -250675200, InheritanceFlags.None, PropagationFlags.None);

        sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
        acl.AddAccess(AccessControlType.Allow, sid, -250675200, InheritanceFlags.None, PropagationFlags.None);

        sid = new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null);
        acl.AddAccess(AccessControlType.Allow, sid, -250675200, InheritanceFlags.None, PropagationFlags.None);

        IntPtr unsafePtr;
        byte[] binaryForm = new byte[acl.BinaryLength];
        acl.GetBinaryForm(binaryForm, 0);
        unsafePtr = Marshal.AllocHGlobal(acl.BinaryLength);
        try
        {
            Marshal.Copy(binaryForm, 0, unsafePtr, acl.BinaryLength);
            int result = Win32.FwpmProviderSetSecurityInfoByKey0(handle, ref guid,
                global::IBM.Selnetec.Interop.SecurityInformation.DACL, IntPtr.Zero, IntPtr.Zero, unsafePtr, IntPtr.Zero);
            if (result != 0)
                throw new Win32Exception(result);
        }
        finally
        {
            Marshal.FreeHGlobal(unsafePtr);
        }
    }

    /// <summary>
    /// Same three-entry DACL, applied to the sublayer with the given key.
    /// </summary>
    public void SetSubLayerSecurity(Guid guid)
    {
        DiscretionaryAcl acl = new DiscretionaryAcl(false, false, 4);  // create empty DACL
        SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        acl.AddAccess(AccessControlType.Allow, sid, -250675200, InheritanceFlags.None, PropagationFlags.None);

        sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
        acl.AddAccess(AccessControlType.Allow, sid, -250675200, InheritanceFlags.None, PropagationFlags.None);

        sid = new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null);
        acl.AddAccess(AccessControlType.Allow, sid, -250675200, InheritanceFlags.None, PropagationFlags.None);

        IntPtr unsafePtr;
        byte[] binaryForm = new byte[acl.BinaryLength];
        acl.GetBinaryForm(binaryForm, 0);
        unsafePtr = Marshal.AllocHGlobal(acl.BinaryLength);
        try
        {
            Marshal.Copy(binaryForm, 0, unsafePtr, acl.BinaryLength);
            int result = Win32.FwpmSubLayerSetSecurityInfoByKey0(handle, ref guid,
                global::IBM.Selnetec.Interop.SecurityInformation.DACL, IntPtr.Zero, IntPtr.Zero, unsafePtr, IntPtr.Zero);
            if (result != 0)
                throw new Win32Exception(result);
        }
        finally
        {
            Marshal.FreeHGlobal(unsafePtr);
        }
    }

    /// <summary>
    /// Same three-entry DACL, applied to the filter with the given key.
    /// </summary>
    public void SetFilterSecurity(Guid guid)
    {
        DiscretionaryAcl acl = new DiscretionaryAcl(false, false, 4);  // create empty DACL

        SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        acl.AddAccess(AccessControlType.Allow, sid, -250675200, InheritanceFlags.None, PropagationFlags.None);

        sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
        acl.AddAccess(AccessControlType.Allow, sid, -250675200, InheritanceFlags.None, PropagationFlags.None);

        sid = new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null);
        acl.AddAccess(AccessControlType.Allow, sid, -250675200, InheritanceFlags.None, PropagationFlags.None);

        IntPtr unsafePtr;
        byte[] binaryForm = new byte[acl.BinaryLength];
        acl.GetBinaryForm(binaryForm, 0);
        unsafePtr = Marshal.AllocHGlobal(acl.BinaryLength);
        try
        {
            Marshal.Copy(binaryForm, 0, unsafePtr, acl.BinaryLength);
            int result = Win32.FwpmFilterSetSecurityInfoByKey0(handle, ref guid,
                global::IBM.Selnetec.Interop.SecurityInformation.DACL, IntPtr.Zero, IntPtr.Zero, unsafePtr, IntPtr.Zero);
            if (result != 0)
                throw new Win32Exception(result);
        }
        finally
        {
            Marshal.FreeHGlobal(unsafePtr);
        }
    }

    /// <summary>
    /// Another name for Dispose, so after this call the handle is released exactly as Dispose
    /// releases it.
    /// </summary>
    public void Close()
    {
        Dispose();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The handle is released only on the managed path and only when it reports itself valid. The
    /// finalizer path just sets the flag.
    /// </summary>
    private void Dispose(bool managed)
    {
        if (!disposed)
        {
            if (managed)
            {
                // Dispose/clean-up managed objects
                if (handle.IsValid)
                    handle.Dispose();
            }

            disposed = true;
        }
    }
}


/// <summary>
/// Immutable pair of a property name and its syntax tag. The syntax is always Name for instances
/// made through this constructor.
/// </summary>
internal class ClusterPropertyName
{
    private ClusterPropertySyntaxType syntax;
    private string name;

    public ClusterPropertyName(string _name)
    {
        syntax = ClusterPropertySyntaxType.Name;
        name = _name;
    }

    public ClusterPropertySyntaxType Syntax
    {
        get
        {
            return syntax;
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
    }
}
}
