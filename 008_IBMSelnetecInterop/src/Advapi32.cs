/*
 * Declares numeric definitions for native Windows interop: enums for access rights, services,
 * registry, tokens, policy, accounts, clustering, the filtering platform, file moves and shutdown
 * reasons, plus a packed HotKey struct and two COM interfaces. Nothing here runs logic; each
 * member's value is what crosses the boundary, so values, underlying types and, for implicitly
 * numbered enums, member order must stay as written. Flag enums combine by bitwise OR, and several
 * hold zero or overlapping members, so membership tests need == or explicit masks rather than
 * HasFlag. The COM interfaces return raw HRESULTs and use HotKey, ShowCommand, Stm, Slgp and Slr
 * as parameter types.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace IBM.Selnetec.Interop
{
    /// <summary>
    /// Signed int-based mask. GenericRead needs unchecked because 0x80000000 exceeds int.MaxValue,
    /// and without it the constant does not compile. AllAccess ORs the six listed members:
    /// 0x80000000 | 0x40000000 | 0x20000000 | 0x10000000 | 0x01000000 | 0x000f0000 = 0xF10F0000,
    /// which is negative as an int.
    /// </summary>
    [Flags]
    internal enum AccessMask : int
    {
        StandardRightsRequired = 0x000f0000,
        GenericRead = unchecked((int)0x80000000),
        GenericWrite = 0x40000000,
        GenericExecute = 0x20000000,
        GenericAll = 0x10000000,
        AccessSystemAcl = 0x01000000,
        AllAccess = GenericRead | GenericWrite | GenericExecute | GenericAll | AccessSystemAcl | StandardRightsRequired
    }

    /// <summary>
    /// Values are single bits ORed together to choose object kinds. All sums the six low bits to
    /// 0x3F and leaves out SharedVolumeResource and InternalNetwork, so those two are ORed in
    /// separately when needed; InternalNetwork (0x80000000) fits only because the enum is uint.
    /// </summary>
    [Flags]
    internal enum ClusterEnum : uint
    {
        Node = 0x00000001,
        ResourceType = 0x00000002,
        Resource = 0x00000004,
        Group = 0x00000008,
        Network = 0x00000010,
        NetworkInterface = 0x00000020,
        SharedVolumeResource = 0x40000000,
        InternalNetwork = 0x80000000,
        All = Node | ResourceType | Resource | Group | Network | NetworkInterface
    }

    /// <summary>
    /// Unknown is -1, outside the 0 to 4 range of the other states; there is no Flags attribute, so
    /// values are compared whole.
    /// </summary>
    public enum ClusterGroupState
    {
        Unknown = -1,
        Online = 0,
        Offline = 1,
        Failed = 2,
        PartialOnline = 3,
        Pending = 4
    }

    public enum ClusterNodeState
    {
        Unknown = -1,
        Up = 0,
        Down = 1,
        Paused = 2,
        Joining = 3
    }

    /// <summary>
    /// Members carry explicit codes and are not flags, so compare with ==; a zero value converts to
    /// Endmark.
    /// </summary>
    internal enum ClusterPropertySyntaxType : uint
    {
        DiskGuid = 720899,
        DiskNumber = 458754,
        DiskSerialNumber = 655363,
        DiskSignature = 327682,
        DiskSize = 786438,
        Endmark = 0,
        ListValueBinary = 65537,
        ListValueDword = 65538,
        ListValueExpandSz = 65540,
        ListValueExpandedSz = 65544,
        ListValueSecurityDescriptor = 65545,
        ListValueFileTime = 65548,
        ListValueLong = 65543,
        ListValueMultiSz = 65541,
        ListValueSz = 65539,
        ListValueUlargeInteger = 65542,
        Name = 262147,
        PartitionInfo = 524289,
        PartitionInfoEx = 851969,
        Resclass = 131074,
        ScsiAddress = 393218
    }

    /// <summary>
    /// Codes are explicit and not listed in numeric order (GetResourceType 16777261 comes after
    /// GetId 16777273), so a new member needs its exact value; position means nothing.
    /// </summary>
    internal enum ClusterResourceCode : uint
    {
        Unknown = 16777216,
        GetCharacteristics = 16777221,
        GetFlags = 16777225,
        GetClassInfo = 16777229,
        GetRequiredDependencies = 16777233,
        GetName = 16777257,
        GetId = 16777273,
        GetResourceType = 16777261,
        EnumCommonProperties = 16777297,
        GetRoCommonProperties = 16777301,
        GetCommonProperties = 16777305,
        SetCommonProperties = 20971614,
        ValidateCommonProperties = 16777313,
        GetCommonPropertyFormats = 16777317,
        EnumPrivateProperties = 16777337,
        GetRoPrivateProperties = 16777341,
        GetPrivateProperties = 16777345,
        SetPrivateProperties = 20971654,
        ValidatePrivateProperties = 16777353,
        GetPrivatePropertyFormats = 16777357,
        AddRegistryCheckpoint = 20971682,
        DeleteRegistryCheckpoint = 20971686,
        GetRegistryCheckpoints = 16777385,
        AddCryptoCheckpoint = 20971694,
        DeleteCryptoCheckpoint = 20971698,
        GetCryptoCheckpoints = 16777397,
        GetLoadBalanceProcessList = 16777417,
        GetNetworkName = 16777577,
        NetnameGetVirtualServerToken = 16777581,
        NetnameSetPasswordInfo = 16777594,
        NetnameDeleteCo = 16777598,
        NetnameValidateVco = 16777601,
        NetnameResetVco = 16777605,
        NetnameRegisterDnsRecords = 16777586,
        GetDnsName = 16777589,
        StorageGetDiskInfo =  16777617,
        StorageIsPathValid = 16777625,
        QueryDelete = 16777657,
        UpgradeDll = 20971706,
        IpAddressRenewLease = 20971966,
        IpAddressReleaseLease = 20971970,
        AddRegistryCheckpoint64Bit = 20971710,
        AddRegistryCheckpoint32Bit = 20971714,
        QueryMaintenanceMode = 16777697,
        SetMaintenanceMode = 20972006,
        StorageSetDriverLetter = 20972010,
        StorageGetDiskInfoEx = 16777713,
        FileserverShareAdd = 20972101,
        FileserverShareDelete = 20972105,
        FileserverShareModify = 20972109,
        FileserverShareReport = 16777809,
        StorageGetMountpoints = 16777745,
        StorageClusterDisk = 29360658,
        Delete = 22020102,
        InstallNode = 22020106,
        EvictNode = 22020110,
        AddDependency = 22020114,
        RemoveDependency = 22020118,
        AddOwner = 22020122,
        RemoveOwner = 22020126,
        SetName = 22020134,
        ClusterNameChanged = 22020138,
        ClusterVersionChanged = 22020142,
        ForceQuorum = 22020166,
        Initialize = 22020170,
        StateChangeReason = 22020174,
        ProivderStateChange = 22020178,
        LeavingGroup = 22020182,
        JoiningGroup = 22020186,
        FsWitenessGetEpochInfo = 17825885,
        FsWitenessSetEpochInfo = 22020194,
        FsWitenessReleaseLock = 22020198,
        NetnameCredsUpdated = 29360522
    }

    /// <summary>
    /// DefaultMonitor is 0, so it is the value when no bit is set and HasFlag(DefaultMonitor) is
    /// true for every value.
    /// </summary>
    [Flags]
    internal enum ClusterResourceCreate : uint
    {
        DefaultMonitor = 0x00000000,
        SeparateMonitor = 0x00000001
    }

    /// <summary>
    /// Pending is 128 and the two pending variants are 129 and 130, so (state &amp; Pending) != 0
    /// is true for all three, but also for Unknown, whose -1 has every bit set.
    /// </summary>
    public enum ClusterResourceState
    {
        Unknown = -1,
        Initializing = 1,
        Online = 2,
        Offline = 3,
        Failed = 4,
        Pending = 128,
        OnlinePending = 129,
        OfflinePending = 130
    }

    /// <summary>
    /// No explicit values: NETBios is 0 and each later member is one higher, up to
    /// PhysicalDnsFullyQualified at 7, so reordering or inserting members changes their numbers.
    /// </summary>
    internal enum ComputerNameFormat
    {
        NETBios,
        DnsHostName,
        DnsName,
        DnsFullyQualified,
        PhysicalNETBios,
        PhysicalDnsHostName,
        PhysicalDnsName,
        PhysicalDnsFullyQualified
    }

    /// <summary>
    /// NoChange is 0xffffffff, the uint maximum; ServiceKind and StartType use the same value for
    /// their NoChange members.
    /// </summary>
    public enum ErrorControl : uint
    {
        Ignore = 0,
        Normal = 1,
        Severe = 2,
        Critical = 3,
        NoChange = 0xffffffff
    }

    /// <summary>
    /// Logoff is 0, so HasFlag(Logoff) is always true; detect it by checking that Shutdown, Reboot
    /// and PowerOff are all clear. Force and ForceIfHung are ORed onto another member, e.g.
    /// Shutdown | Force = 0x5.
    /// </summary>
    [Flags]
    internal enum Ewx : uint
    {
        Logoff = 0x00000000,
        Shutdown = 0x00000001,
        Reboot = 0x00000002,
        PowerOff = 0x00000008,
        Force = 0x00000004,
        ForceIfHung = 0x00000010
    }

    /// <summary>
    /// Single-bit attributes ORed together, e.g. Hidden | System | Directory = 0x16.
    /// </summary>
    [Flags]
    public enum FileAttribute : uint
    {
        ReadOnly = 0x00000001,
        Hidden = 0x00000002,
        System = 0x00000004,
        Directory = 0x00000010,
        Archive = 0x00000020,
        Device = 0x00000040,
        Normal = 0x00000080,
        Temporary = 0x00000100,
        SparseFile = 0x00000200,
        ReparsePoint = 0x00000400,
        Compressed = 0x00000800,
        Offline = 0x00001000,
        NotContentIndexed = 0x00002000,
        Encrypted = 0x00004000,
        Virtual = 0x00010000
    }

    /// <summary>
    /// Options are ORed, e.g. FromSystem | IgnoreInserts = 0x1200.
    /// </summary>
    [Flags]
    internal enum FormatFlags : uint
    {
        AllocateBuffer = 0x00000100,
        IgnoreInserts = 0x00000200,
        FromString = 0x00000400,
        FromHmodule = 0x00000800,
        FromSystem = 0x00001000,
        ArgumentArray = 0x00002000
    }

    /// <summary>
    /// Each action combines a category bit (Terminating 0x1000, NonTerminating 0x2000, Callout
    /// 0x4000) with a low number 1 to 8. Composites overlap: CalloutTerminating is 0x5003, which
    /// contains every bit of Block (0x1001) and Permit (0x1002), so HasFlag(Block) is true for it;
    /// compare actions with ==.
    /// </summary>
    [Flags]
    public enum FwpActionType : uint
    {
        Terminating = 0x00001000,
        NonTerminating = 0x00002000,
        Callout = 0x00004000,
        Block = Terminating | 0x1,
        Permit = Terminating | 0x2,
        CalloutTerminating = Terminating | Callout | 0x3,
        CalloutInspection = NonTerminating | Callout | 0x4,
        CalloutUnknown = Callout | 0x5,
        Continue = NonTerminating | 0x6,
        /// <summary>
        /// None and NoneNoMatch carry no category bit, so they match neither a Terminating nor a
        /// NonTerminating test.
        /// </summary>
        None = 0x7,
        NoneNoMatch = 0x8
    }

    /// <summary>
    /// Implicit numbering: Empty 0 through ByteArray6 18 in declared order, then V4AddrMask
    /// restarts at 0x100 so V6AddrMask is 257 and Range 258. Inserting a member before ByteArray6
    /// shifts every later value up to it.
    /// </summary>
    public enum FwpDataType : uint
    {
        Empty =0,
        UINT8 ,
        UINT16 ,
        UINT32 ,
        UINT64 ,
        INT8 ,
        INT16 ,
        INT32 ,
        INT64 ,
        Float,
        Double ,
        ByteArray16 ,
        ByteBlob ,
        SID ,
        SecurityDescriptor ,
        TokenInformation ,
        TokenAccessInformation ,
        UnicodeString ,
        ByteArray6 ,
        V4AddrMask = 0x100,
        V6AddrMask ,
        Range
    }

    /// <summary>
    /// Implicit values run from Equal 0 to NotEqual 10, so the order of members fixes each value.
    /// </summary>
    public enum FwpMatchType : uint
    {
        Equal = 0,
        Greater ,
        Less ,
        GreaterOrEqual ,
        LessOrEqual ,
        Range ,
        FlagsAllSet ,
        FlagsAnySet ,
        FlagsNoneSet ,
        EqualCaseInsensitive ,
        NotEqual
    }

    /// <summary>
    /// Callout flags occupy bits 16 to 18 and combine by OR; none of them is zero.
    /// </summary>
    [Flags]
    public enum FwpmCalloutFlag : uint
    {
        Persistent = 0x00010000,
        UsesProviderContext = 0x00020000,
        Registered = 0x00040000
    }

    /// <summary>
    /// None is 0, so HasFlag(None) is true for every value; test it with ==. Other members are
    /// single bits, e.g. Persistent | Disabled = 0x21.
    /// </summary>
    [Flags]
    public enum FwpmFilterFlag : uint
    {
        None = 0,
        Persistent = 0x00000001,
        BootTime = 0x00000002,
        HasProviderContext = 0x00000004,
        ClearActionRight = 0x00000008,
        PermitIfCalloutUnregistered = 0x00000010, 
        Disabled = 0x00000020
    }

    /// <summary>
    /// Persistent is the only bit; None is 0, which HasFlag reports as set on every value.
    /// </summary>
    [Flags]
    public enum FwpmProviderFlag : uint
    {
        None = 0,
        Persistent = 0x00000001
    }
    
    [Flags]
    public enum FwpmSubLayerFlag : uint
    {
        None = 0,
        Persistent = 0x00000001
    }

    /// <summary>
    /// ReadWrite is 0, so it is simply the value when ReadOnly is absent, not a bit of its own.
    /// </summary>
    [Flags]
    internal enum FwpmTransaction : uint
    {
        ReadWrite = 0,
        ReadOnly = 0x00000001
    }

    /// <summary>
    /// Stored as ushort; Unknown is 0xFFFF, the ushort maximum, and values between the named ones
    /// have no member.
    /// </summary>
    public enum HardwareArchitecture : ushort
    {
        Intel = 0,
        IA64 = 6,
        AMD64 = 9,
        Unknown = 0xFFFF
    }

    /// <summary>
    /// Sequential with Pack = 1, so the struct is exactly two bytes: keyCode at offset 0 and the
    /// byte-sized HotKeyFlag at offset 1, with no padding. Changing either field's type or order
    /// changes the layout exchanged through IShellLinkW.GetHotKey and SetHotKey.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HotKey
    {
        byte keyCode;
        HotKeyFlag flags;
    }

    /// <summary>
    /// Byte-based so it fits HotKey's one-byte field; modifiers combine by OR, e.g. CONTROL | ALT =
    /// 0x06.
    /// </summary>
    [Flags]
    internal enum HotKeyFlag : byte
    {
        SHIFT = 0x01,
        CONTROL = 0x02,
        ALT = 0x04,
        EXT = 0x08
    }

    /// <summary>
    /// COM interface bound by its IID; the runtime maps each method to a vtable slot by declaration
    /// order after the IUnknown slots, so members must not be reordered, inserted or removed.
    /// PreserveSig makes each method return the raw HRESULT instead of throwing, so callers must
    /// check the int, where a negative value means failure.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0000010b-0000-0000-C000-000000000046")]
    public interface IPersistFile
    {
        [PreserveSig]
        int GetClassID(out Guid classId);

        [PreserveSig]
        int IsDirty();

        /// <summary>
        /// Read, Direct and FailIfThere are all 0 in Stm, so they cannot be told apart once passed
        /// as mode.
        /// </summary>
        [PreserveSig]
        int Load([MarshalAs(UnmanagedType.LPWStr)] string fileName, Stm mode);

        /// <summary>
        /// remember is marshalled as a 4-byte Win32 BOOL because of UnmanagedType.Bool.
        /// </summary>
        [PreserveSig]
        int Save([MarshalAs(UnmanagedType.LPWStr)] string fileName, [MarshalAs(UnmanagedType.Bool)] bool remember);

        [PreserveSig]
        int SaveCompleted([MarshalAs(UnmanagedType.LPWStr)] string fileName); // file name may be passed as NULL

        /// <summary>
        /// For an out LPWStr string the marshaller copies the native buffer into a new string and
        /// frees the native memory with CoTaskMemFree.
        /// </summary>
        [PreserveSig]
        int GetCurFile([MarshalAs(UnmanagedType.LPWStr)] out string fileName);
    }

    /// <summary>
    /// IUnknown-based with PreserveSig, so the slot-order and HRESULT rules of IPersistFile apply
    /// here too. Getters fill a caller-supplied StringBuilder whose length in characters is passed
    /// in the following cch argument.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214F9-0000-0000-C000-000000000046")]
    public interface IShellLinkW
    {
        /// <summary>
        /// The StringBuilder must have at least cchMaxPath characters of capacity, e.g. new
        /// StringBuilder(260) with cchMaxPath 260. findData uses a custom marshaler looked up by
        /// the type-name string in the attribute, so renaming or moving that type fails at run
        /// time, not at compile time.
        /// </summary>
        [PreserveSig]
        int GetPath(
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder path,
            int cchMaxPath,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IBM.Selnetec.Interop.Win32FindDataMarshaler")] Win32FindData findData,
            Slgp flags);

        /// <summary>
        /// ItemIdListMarshaler is resolved by name at run time and converts the returned native
        /// pointer into a ShellItemIdList through its ICustomMarshaler methods.
        /// </summary>
        [PreserveSig]
        int GetIDList(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IBM.Selnetec.Interop.ItemIdListMarshaler")] out ShellItemIdList idList);

        [PreserveSig]
        int SetIDList([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IBM.Selnetec.Interop.ItemIdListMarshaler")] ShellItemIdList idList);

        /// <summary>
        /// Same buffer rule as GetPath: cchMaxDescription must not exceed the StringBuilder's
        /// capacity.
        /// </summary>
        [PreserveSig]
        int GetDescription([MarshalAs(UnmanagedType.LPWStr)] StringBuilder description, int cchMaxDescription);

        [PreserveSig]
        int SetDescription([MarshalAs(UnmanagedType.LPWStr)] string descripton);

        [PreserveSig]
        int GetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] StringBuilder workingPath, int cchMaxWorkingPath);

        [PreserveSig]
        int SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string path);

        [PreserveSig]
        int GetArguments([MarshalAs(UnmanagedType.LPWStr)] StringBuilder arguments, int cchMaxArguments);

        [PreserveSig]
        int SetArguments([MarshalAs(UnmanagedType.LPWStr)] string arguments);

        /// <summary>
        /// Both hot-key methods pass the two-byte packed HotKey, so its layout must stay as
        /// declared.
        /// </summary>
        [PreserveSig]
        int GetHotKey(out HotKey hotKey);

        [PreserveSig]
        int SetHotKey(HotKey hotKey);
        
        /// <summary>
        /// ShowCommand is int-based with Normal 1, Minimized 2 and Maximized 3; any other returned
        /// number arrives as an unnamed ShowCommand value.
        /// </summary>
        [PreserveSig]
        int GetShowCmd(out ShowCommand showCommand);

        [PreserveSig]
        int SetShowCmd(ShowCommand showCommand);

        [PreserveSig]
        int GetIconLocation([MarshalAs(UnmanagedType.LPWStr)] StringBuilder iconPath, 
            int cchMaxIconPath,
            out Int32 iconIndex);

        [PreserveSig]
        int SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string iconPath, int iconIndex);
        
        [PreserveSig]
        int SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string path, UInt32 reserved);

        /// <summary>
        /// flags takes Slr bits ORed together, e.g. NoUi | NoSearch = 0x11.
        /// </summary>
        [PreserveSig]
        int Resolve(IntPtr hwnd, Slr flags);
        
        /// <summary>
        /// SetPath takes a plain string, which the marshaller copies to a native wide string for
        /// the call.
        /// </summary>
        [PreserveSig]
        int SetPath([MarshalAs(UnmanagedType.LPWStr)] string path);
    }

    /// <summary>
    /// Explicit codes 0 to 3 compared whole; Unknown is 0, so a default JoinType reads as Unknown.
    /// </summary>
    internal enum JoinType: uint
    {
        Unknown = 0,
        Unjoined = 1,
        Workgroup = 2,
        Domain = 3
    }

    /// <summary>
    /// Move options combine by OR, e.g. ReplaceExisting | WriteThrough = 0x9; there is no zero
    /// member, so passing no options means casting 0.
    /// </summary>
    [Flags]
    public enum MoveFlag : uint
    {
        ReplaceExisting = 0x00000001,
        CopyAllowed = 0x00000002,
        DelayUntilReboot = 0x00000004,
        WriteThrough = 0x00000008,
        CreateHardLink = 0x00000010,
        FailIfNotTrackable = 0x00000020,
    }

    /// <summary>
    /// Mixes bits with named combinations: NotInstalled is 0, NotConfigured equals Installed (1),
    /// NotRunning is 0x3 and IsRunning 0x13. Because NotConfigured and Installed share a value,
    /// ToString on 1 may show either name, and HasFlag(NotInstalled) is true for every value;
    /// compare states with ==.
    /// </summary>
    [Flags]
    public enum NodeClusterState : uint
    {
        NotInstalled = 0,
        Installed = 0x00000001,
        Configured = 0x00000002,
        Running = 0x00000010,
        NotConfigured = Installed,
        NotRunning = Installed | Configured,
        IsRunning = Running | Installed | Configured
    }
    /// <summary>
    /// Rights are single bits ORed with StandardRightsRequired. AllAccess works out to 0xF0000 |
    /// 0xFFF = 0xF0FFF, covering ViewLocalInformation through LookupNames; Notification (0x1000)
    /// lies outside it and is ORed in separately when needed.
    /// </summary>
    [Flags]
    internal enum PolicyAccess : uint
    {
        StandardRightsRequired = 0x000F0000,
        ViewLocalInformation = 0x00000001,
        ViewAuditInformation = 0x00000002,
        GetPrivateInformation = 0x00000004,
        TrustAdmin = 0x00000008,
        CreateAccount = 0x00000010,
        CreateSecret = 0x00000020,
        CreatePrivilege = 0x00000040,
        SetDefaultQuotaLimits = 0x00000080,
        SetAuditRequirements = 0x00000100,
        AuditLogAdmin = 0x00000200,
        ServerAdmin = 0x00000400,
        LookupNames = 0x00000800,
        Notification = 0x00001000,

        AllAccess = StandardRightsRequired |
            ViewLocalInformation |
            ViewAuditInformation |
            GetPrivateInformation |
            TrustAdmin |
            CreateAccount |
            CreateSecret |
            CreatePrivilege |
            SetDefaultQuotaLimits |
            SetAuditRequirements |
            AuditLogAdmin |
            ServerAdmin |
            LookupNames
    }

    /// <summary>
    /// UsedForAccess is 0, so it names the absence of the other bits; EnabledByDefault | Enabled =
    /// 0x3.
    /// </summary>
    [Flags]
    internal enum PrivilegeAttribute : uint
    {
        UsedForAccess = 0x00000000,
        EnabledByDefault = 0x00000001,
        Enabled = 0x00000002,
        Removed = 0x00000004
    }

    /// <summary>
    /// Execute and Read both evaluate to 0x20019 (0x20000 | 0x8 | 0x10 | 0x1), and they may refer
    /// to members declared below them, which C# enums allow. All is 0xF001F; CreateLink and the two
    /// Wow64 view bits lie outside it and are ORed in when needed, e.g. Read | Wow6464Key =
    /// 0x20119.
    /// </summary>
    [Flags]
    public enum RegRights : uint
    {
        StandardRightsRequired  = 0x000f0000,

        CreateLink    = 0x00000020,
        CreateSubKey  = 0x00000004, //  Required to create a subkey of a registry key
        EnumerateSubKeys = 0x00000008,  //  Required to enumerate the subkeys of a registry key
        Execute       = 0x00020000 | EnumerateSubKeys | QueryValue | Notify, // Same as Read
        Notify       = 0x00000010,
        QueryValue   = 0x00000001, //  Required to query the value of a registry value
        Read         = 0x00020000 | EnumerateSubKeys | Notify | QueryValue, //  Combines the RegistryRights.EnumerateSubKeys, RegistryRights.Notify, and RegistryRights.QueryValues rights.
        SetValue     = 0x00000002, //  Required to create, delete, or set a registry value
        Wow6432Key   = 0x00000200, //  Indicates that an application on 64-bit Windows should operate on the 32-bit registry view. For more information, see Accessing an Alternate Registry View.
        Wow6464Key   = 0x00000100, //  Indicates that an application on 64-bit Windows should operate on the 64-bit registry view. For more information, see Accessing an Alternate Registry View.
        Write        = 0x00020006, //  Combines the RegistryRights.SetValue and RegistryRights.CreateSubKey rights.

        All = StandardRightsRequired | QueryValue | SetValue | CreateSubKey | EnumerateSubKeys | Notify
    }

    /// <summary>
    /// Bit filter over value kinds, unlike the sequential codes in RegistryType: BinaryDword is
    /// 0x18, BinaryQword 0x48, and Any (0xFFFF) covers every listed bit. Both combinations refer to
    /// members declared below them, which C# enums allow.
    /// </summary>
    [Flags]
    internal enum RegistryFlag : uint
    {
        Any = 0x0000FFFF,
        BinaryDword = Binary | Dword,
        BinaryQword = Binary | Qword,
        Binary = 0x00000008,
        Dword = 0x00000010,
        ExpandSz = 0x00000004,
        MultiSz = 0x00000020,
        None = 0x00000001,
        Qword = 0x00000040,
        Sz = 0x00000002
    }

    /// <summary>
    /// Sequential codes, not bits: Dword | Binary would give 7, which is MultiSz, so values must be
    /// compared, never ORed.
    /// </summary>
    internal enum RegistryType : uint //win32
    {
        // *********************************************************************
        // Value Types (winnt)
        // *********************************************************************
        None = 0,
        Sz = 1,                                  //  null-terminated string
        ExpandSz = 2,
        Binary = 3,                              // binary data
        Dword = 4,                               // 32-bit number
        DwordBigEndian = 5,           // 32-bit number in big-endian byte order
        Link = 6,                     // symbolic link
        MultiSz = 7,                  //  string array ("array" of null-terminated strings, terminated by empty string)
        ResourceList = 8,             // resource list in the resource map
        FullResourceDescriptor = 9,   // resource list in the hardware description
        ResourceRequirementsList = 10,// resource list in the hardware description
        Qword = 11,
    }

    /// <summary>
    /// Default is 4294967295, which is 0xFFFFFFFF, uint.MaxValue and the bit pattern of -1 as a
    /// signed int.
    /// </summary>
    internal enum RpcAuthentication : uint
    {
        Default = 4294967295,
        Winnt = 10
    }

    /// <summary>
    /// Bits combine by OR, e.g. Owner | Group | DACL = 0x7; Backup sits apart at 0x10000.
    /// </summary>
    [Flags]
    internal enum SecurityInformation : uint
    {
        Owner = 0x00000001,
        Group = 0x00000002,
        DACL = 0x00000004,
        SACL = 0x00000008,
        Label = 0x00000010,
        Attribute = 0x00000020,
        Scope = 0x00000040,
        ProcessTrustLabel = 0x00000080,
        AccessFilter = 0x00000100,
        Backup = 0x00010000
    }

    /// <summary>
    /// Explicit codes 0 to 3; None is 0, so a zeroed value reads as None.
    /// </summary>
    public enum ServiceActionType : uint
    {
        None = 0,
        Restart = 1,
        Reboot = 2,
        RunCommand = 3
    }

    /// <summary>
    /// Single-bit values combined by OR; PreShutdown jumps to 0x100, leaving 0x20 to 0x80 unnamed.
    /// </summary>
    [Flags]
    public enum ServiceControls : uint
    {
        Stop = 0x00000001,
        PauseContinue = 0x00000002,
        Shutdown = 0x00000004,
        ParameterChange = 0x00000008,
        NetBindChange = 0x00000010,
        PreShutdown = 0x00000100
    }

    /// <summary>
    /// Values can be ORed, e.g. Win32OwnProcess | Win32ShareProcess = 0x30, but without a Flags
    /// attribute ToString prints such a value as the number 48.
    /// </summary>
    public enum ServiceKind : uint
    {
        KernelDriver = 0x00000001,
        FileSystemDriver = 0x00000002,
        Win32OwnProcess = 0x00000010,
        Win32ShareProcess = 0x00000020,
        NoChange = 0xffffffff
    }

    /// <summary>
    /// Levels run 1 to 3 with no zero member, so default(ServiceLevel) names none of them.
    /// </summary>
    internal enum ServiceLevel : uint
    {
        Description = 1,
        FailureActions = 2,
        DelayedAutoStart = 3
    }

    /// <summary>
    /// AllAccess = 0xF0000 | 0x3F = 0xF003F, the six single-bit rights plus StandardRightsRequired.
    /// </summary>
    [Flags]
    internal enum ServiceManagerRights : uint
    {
        StandardRightsRequired = 0x000f0000,
        Connect = 0x0001,
        CreateService = 0x0002,
        EnumerateService = 0x0004,
        Lock = 0x0008,
        QueryLockStatus = 0x0010,
        ModifyBootConfig = 0x0020,
        AllAccess = StandardRightsRequired | Connect | CreateService | EnumerateService | Lock | QueryLockStatus | ModifyBootConfig,
    }

    /// <summary>
    /// AllAccess = 0xF0000 | 0x1FF = 0xF01FF: nine single-bit rights from QueryConfig (0x1) to
    /// UserDefinedControl (0x100) plus StandardRightsRequired.
    /// </summary>
    [Flags]
    internal enum ServiceRights : uint
    {
        StandardRightsRequired = 0x000f0000,

        QueryConfig = 0x0001,

        ChangeConfig = 0x0002,

        QueryStatus = 0x0004,

        EnumerateDependents = 0x0008,

        Start = 0x0010,

        Stop = 0x0020,

        PauseContinue = 0x0040,

        Interrogate = 0x0080,

        UserDefinedControl = 0x0100,

        AllAccess = QueryConfig | ChangeConfig | QueryStatus | EnumerateDependents | Start | Stop | PauseContinue | Interrogate | UserDefinedControl | StandardRightsRequired,
    }

    /// <summary>
    /// States are codes 1 to 7, not bits, and 0 names no member.
    /// </summary>
    public enum ServiceState : uint
    {
        Stopped = 0x00000001,
        StartPending = 0x00000002,
        StopPending = 0x00000003,
        Running = 0x00000004,
        ContinuePending = 0x00000005,
        PausePending = 0x00000006,
        Paused = 0x00000007
    }

    /// <summary>
    /// The low values are a type code, not bits: Dword (3) equals PathA | PrinterA and PathW is 5,
    /// so read them as a whole. Flush and FlushNowait are ORed on top, and FlushNowait (0x3000)
    /// contains Flush (0x1000).
    /// </summary>
    [Flags]
    internal enum ShellFlags : uint
    {
        IdList = 0,
        PathA = 0x000000001,
        PrinterA = 0x000000002,
        Dword = 0x000000003,
        PathW = 0x000000005,
        PrinterW = 0x000000006,
        Flush = 0x00001000,
        FlushNowait = 0x00003000,
        NotifyRecursive = 0x00010000
    }

    /// <summary>
    /// Values start at 1, so default(ShowCommand) is 0 and names no member.
    /// </summary>
    public enum ShowCommand
    {
        Normal = 1,
        Minimized = 2,
        Maximized = 3
    }

    /// <summary>
    /// Only two codes are named: Hide 0 and Show 5.
    /// </summary>
    internal enum ShowWindow
    {
        Hide = 0,
        Show = 5
    }

    /// <summary>
    /// A reason is built by ORing one major value, one minor value and optional flag bits, e.g.
    /// MajorSoftware | MinorUpgrade | FlagPlanned = 0x80030003. Majors sit in 0x00010000 to
    /// 0x00070000 and minors in the low byte. MajorOther and MinorOther are both 0, so HasFlag
    /// cannot detect them; test e.g. (reason &amp; 0x00070000) == 0 for MajorOther.
    /// </summary>
    [Flags]
    public enum ShutdownReason : uint
    {
        MajorOther = 0x00000000,
        MajorHardware = 0x00010000,
        MajorOperationSystem = 0x00020000,
        MajorSoftware = 0x00030000,
        MajorApplication = 0x00040000,
        MajorSystem = 0x00050000,
        MajorPower = 0x00060000,
        MajorLegacyApi = 0x00070000,

        MinorInstallation = 0x00000002,
        MinorBlueScreen = 0x0000000F,
        MinorCordUnplugged = 0x0000000b,
        MinorDisk = 0x00000007,
        MinorEnvironment = 0x0000000c,
        MinorHardwareDriver = 0x0000000d,
        MinorHotfix = 0x00000011,
        MinorHotfixUninstall = 0x00000017,
        MinorHung = 0x00000005,
        MinorMaintenace = 0x00000001,
        MinorMmc = 0x00000019,
        MinorNetworkConnectivity = 0x00000014,
        MinorNetworkCard = 0x00000009,
        MinorOther = 0x00000000,
        MinorOtherDriver = 0x0000000e,
        MinorPowerSupply = 0x0000000a,
        MinorProcessor = 0x00000008,
        MinorReconfig = 0x00000004,
        MinorSecurity = 0x00000013,
        MinorSecurityFix = 0x00000012,
        MinorSecurityFixUninstall = 0x00000018,
        MinorServicePack = 0x00000010,
        MinorServicePackUninstall = 0x00000016,
        MinorTerminalServices = 0x00000020,
        MinorUnstable = 0x00000006,
        MinorUpgrade = 0x00000003,
        MinorWmi = 0x00000015,

        FlagUserDefined = 0x40000000,
        FlagPlanned = 0x80000000
    }

    /// <summary>
    /// User is 1 and the rest follow implicitly, Group 2 and Domain 3 up to Label 10, so the
    /// declared order fixes each value.
    /// </summary>
    internal enum SidNameUse : uint
    {
        User = 1,
        Group,
        Domain,
        Alias,
        WellKnownGroup,
        DeletedAccount,
        Invalid,
        Unknown,
        Computer,
        Label,
    }

    /// <summary>
    /// Path options ORed together, e.g. UncPriority | RawPath = 0x6.
    /// </summary>
    [Flags]
    public enum Slgp : uint
    {
        ShortPath = 0x00000001,
        UncPriority = 0x00000002,
        RawPath = 0x00000004,
        RelativePriority = 0x00000008
    }

    /// <summary>
    /// NoUiWithMsgPump is 0x101 and includes NoUi (0x1), so HasFlag(NoUi) is true for it; compare
    /// with == when the two must be told apart.
    /// </summary>
    [Flags]
    public enum Slr : uint
    {
        NoUi = 0x00000001,
        AnyMatch = 0x00000002,
        Update = 0x00000004,
        NoUpdate = 0x00000008,
        NoSearch = 0x00000010,
        NoTrack = 0x00000020,
        NoLinkInfo = 0x00000040,
        InvokeMsi = 0x00000080,
        NoUiWithMsgPump = 0x00000101,
        OfferDeleteWithoutFile = 0x00000200,
        KnownFolder = 0x00000400,
        MachineInLocalTarget = 0x00000800,
        UpdateMachineAndSid = 0x00001000
    }

    /// <summary>
    /// Codes 0 to 4 compared whole; BootStart is 0, so a default StartType reads as BootStart.
    /// </summary>
    public enum StartType : uint
    {
        BootStart = 0x00000000,
        SystemStart = 0x00000001,
        AutoStart = 0x00000002,
        DemandStart = 0x00000003,
        Disabled = 0x00000004,
        NoChange = 0xffffffff
    }

    /// <summary>
    /// Read, FailIfThere and Direct are all 0, and ShareDenyRead (0x30) equals ShareExclusive |
    /// ShareDenyWrite, so HasFlag(ShareDenyWrite) is also true for ShareDenyRead. Members are ORed,
    /// e.g. ReadWrite | ShareExclusive | Create = 0x1012.
    /// </summary>
    [Flags]
    public enum Stm : uint
    {
        Read = 0x00000000,
        Write = 0x00000001,
        ReadWrite = 0x00000002,
        ShareDenyNone = 0x00000040,
        ShareDenyRead = 0x00000030,
        ShareDenyWrite = 0x00000020,
        ShareExclusive = 0x00000010,
        Priority = 0x00040000,
        Create = 0x00001000,
        Convert = 0x00020000,
        FailIfThere = 0x00000000,
        Direct = 0x00000000,
        Transacted = 0x00010000,
        NoScratch = 0x00100000,
        NoSnapShot = 0x00200000, /* used only in transacted */
        Simple = 0x08000000,
        DirectSwmr = 0x00400000,
        DeleteOnRelease = 0x04000000
    }

    /// <summary>
    /// StandardRightsRead, Write and Execute share 0x20000. AllAccess is 0xF0000 | 0x1FF = 0xF01FF,
    /// Read is 0x20008 and Write is 0x200E0 (0x20000 | 0x20 | 0x40 | 0x80).
    /// </summary>
    [Flags]
    internal enum TokenAccessRights : uint
    {
        StandardRightsRequired = 0x000f0000,
        StandardRightsRead = 0x00020000,
        StandardRightsWrite = 0x00020000,
        StandardRightsExecute = 0x00020000,
        AssignPrimary = 0x00000001,
        Duplicate = 0x00000002,
        Impersonate = 0x00000004,
        Query = 0x00000008,
        QuerySource = 0x00000010,
        AdjustPrivileges = 0x00000020,
        AdjustGroups = 0x00000040,
        AdjustDefault = 0x00000080,
        AdjustSessionId = 0x00000100,
        AllAccess = StandardRightsRequired | AssignPrimary | Duplicate | Impersonate | Query | QuerySource |
            AdjustPrivileges | AdjustGroups | AdjustDefault | AdjustSessionId,
        Read = StandardRightsRead | Query,
        Write = StandardRightsWrite | AdjustPrivileges | AdjustGroups | AdjustDefault,
        Execute = StandardRightsExecute
    }

    /// <summary>
    /// Each bit here is the UserFlags bit of the same name divided by 256, e.g. NormalAccount is
    /// 0x2 here against 0x200 there, so a value must be shifted by 8 bits before use as the other
    /// enum.
    /// </summary>
    [Flags]
    internal enum UserFilter : uint
    {
        TemporaryDuplicateAccount = 0x00000001,
        NormalAccount = 0x00000002,
        InterDomainTrustAccount = 0x00000008,
        WorkstationTrustAccount = 0x00000010,
        ServerTrustAccount = 0x00000020
    }

    /// <summary>
    /// Account bits combine by OR, e.g. NormalAccount | DontExpirePassword = 0x10200; bits such as
    /// 0x4 and 0x400 have no member.
    /// </summary>
    [Flags]
    public enum UserFlags : uint
    {
        Script = 0x00000001,
        AccountDisabled = 0x00000002,
        HomeDirectoryRequired = 0x00000008,
        LockedOut = 0x00000010,
        NoPasswordRequired = 0x00000020,
        CantChangePassword = 0x00000040,
        EncryptedPassword = 0x00000080,
        TemporaryDuplicateAccount = 0x00000100,
        NormalAccount = 0x00000200,
        InterDomainTrustAccount = 0x00000800,
        WorkstationTrustAccount = 0x00001000,
        ServerTrustAccount = 0x00002000,
        DontExpirePassword = 0x00010000,
        SmartCardRequired = 0x00040000,
        TrustedForDelegation = 0x00080000,
        NotDelegated = 0x00100000,
        UseDesKeyOnly = 0x00200000,
        DontRequirePreauthentication = 0x00400000,
        PasswordExpired = 0x00800000,
        TrustedToAuthenticateForDelegation = 0x01000000
    }

    /// <summary>
    /// Ordered codes 0 to 2; Guest is 0, so a default value reads as Guest.
    /// </summary>
    public enum UserPrivilege : uint
    {
        Guest = 0,
        User = 1,
        Administrator = 2
    }
}
