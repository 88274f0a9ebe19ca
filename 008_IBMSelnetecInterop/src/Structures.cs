/*
 * Managed counterparts of Win32, LSA, NetAPI, cluster and shell structures, plus ICustomMarshaler
 * classes for native forms that a plain layout cannot express. The sequential classes and structs
 * mirror native field order so the interop marshaler can copy them directly. TokenPrivileges and
 * ClusterPropertyList instead write their bytes by hand: the caller reads MarshalSize, allocates a
 * buffer of that size, then calls MarshalFromObject to fill it. The custom marshalers allocate
 * native memory in MarshalManagedToNative and release it in CleanUpNativeData.
 * Win32FindDataMarshaler and FormatMessageMarshaler keep per-instance state between those two
 * calls, so both calls must be made on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace IBM.Selnetec.Interop
{
    /// <summary>LSA_UNICODE_STRING: byte lengths and a UTF-16 buffer; null gives an empty string.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LsaUnicodeString
    {
        /// <summary>
        /// Byte count of the text without its terminator; for "abc" this is 3 * 2 = 6.
        /// </summary>
        public ushort Length;
        /// <summary>
        /// Byte capacity including the two-byte terminator; for "abc" this is (3 + 1) * 2 = 8.
        /// </summary>
        public ushort MaximumLength;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Buffer;

        /// <summary>
        /// Both counts are cast to ushort, so byte lengths are exact only for strings of up to
        /// 32766 characters ((32766 + 1) * 2 = 65534).
        /// </summary>
        public LsaUnicodeString(string value)
        {
            Buffer = value;
            Length = (ushort)(value == null ? 0 : value.Length * 2);
            MaximumLength = (ushort)(value == null ? 0 : (value.Length + 1) * 2);
        }
    }

    /// <summary>LSA_OBJECT_ATTRIBUTES, all zero as LsaOpenPolicy expects.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class LsaObjectAttributes
    {
        /// <summary>
        /// Structure size in bytes. On 64-bit: 4 for Length, 4 padding, two 8-byte pointers, 4 for
        /// Attributes, 4 padding and two more pointers, giving 48. On 32-bit, six 4-byte fields
        /// give 24.
        /// </summary>
        public uint Length = (uint)(IntPtr.Size == 8 ? 48 : 24);
        public IntPtr RootDirectory;
        public IntPtr ObjectName;
        public uint Attributes;
        public IntPtr SecurityDescriptor;
        public IntPtr SecurityQualityOfService;
    }

    /// <summary>LUID, filled in place by LookupPrivilegeValueW.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class Luid
    {
        public uint LowPart;
        public int HighPart;
    }

    /// <summary>LUID_AND_ATTRIBUTES.</summary>
    public struct LuidAndAttributes
    {
        /// <summary>
        /// TokenPrivileges.MarshalFromObject reads LowPart and HighPart through this reference, so
        /// it must be non-null for every entry written there.
        /// </summary>
        public Luid Luid;
        public uint Attributes;

        public LuidAndAttributes(Luid _luid, uint _attributes)
        {
            Luid = _luid;
            Attributes = _attributes;
        }
    }

    /// <summary>TOKEN_PRIVILEGES: a count followed by LUID_AND_ATTRIBUTES entries of 12 bytes.</summary>
    public class TokenPrivileges
    {
        /// <summary>
        /// The entries are written in array order, and the array length becomes the native
        /// privilege count.
        /// </summary>
        private LuidAndAttributes[] privileges;

        public TokenPrivileges(LuidAndAttributes[] _privileges)
        {
            privileges = _privileges;
        }

        /// <summary>
        /// Bytes the caller must allocate before MarshalFromObject: a 4-byte count plus 12 per
        /// entry, so two privileges need 4 + 24 = 28.
        /// </summary>
        public uint MarshalSize
        {
            get { return (uint)(4 + 12 * privileges.Length); }
        }

        /// <summary>
        /// Writes into a caller-owned buffer of at least MarshalSize bytes; nothing is allocated or
        /// freed here.
        /// </summary>
        public void MarshalFromObject(IntPtr buffer)
        {
            Marshal.WriteInt32(buffer, privileges.Length);
            for (int i = 0; i < privileges.Length; i++)
            {
                // Entries follow the count with no padding because each one holds only 4-byte
                // fields. Entry 1 starts at 4 + 12 = 16, with its HighPart at 20 and its
                // Attributes at 24.
                int offset = 4 + 12 * i;
                // The cast to int only reinterprets the bits, so LowPart or Attributes values
                // above int.MaxValue are written unchanged.
                Marshal.WriteInt32(buffer, offset, (int)privileges[i].Luid.LowPart);
                Marshal.WriteInt32(buffer, offset + 4, privileges[i].Luid.HighPart);
                Marshal.WriteInt32(buffer, offset + 8, (int)privileges[i].Attributes);
            }
        }
    }

    /// <summary>SYSTEM_INFO, filled in place by GetNativeSystemInfo.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class SystemInformation
    {
        /// <summary>
        /// Field order and sizes follow SYSTEM_INFO, because GetNativeSystemInfo fills the block by
        /// position.
        /// </summary>
        public HardwareArchitecture HardwareArchitecture;
        public ushort Reserved;
        public uint PageSize;
        public IntPtr MinimumApplicationAddress;
        public IntPtr MaximumApplicationAddress;
        public IntPtr ActiveProcessorMask;
        public uint NumberOfProcessors;
        public uint ProcessorType;
        public uint AllocationGranularity;
        public ushort ProcessorLevel;
        public ushort ProcessorRevision;
    }

    /// <summary>USER_INFO_1, given to NetUserAdd (level 1) and returned by NetUserEnum (level 1).</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class UserInfo1
    {
        /// <summary>
        /// Field order and marshaled size must match USER_INFO_1, because UserAccount.Enumerate
        /// steps through the NetUserEnum buffer in strides of Marshal.SizeOf(UserInfo1).
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)] public string Name;
        [MarshalAs(UnmanagedType.LPWStr)] public string Password;
        public uint PasswordAge;
        public UserPrivilege Privilege;
        [MarshalAs(UnmanagedType.LPWStr)] public string HomeDirectory;
        [MarshalAs(UnmanagedType.LPWStr)] public string Comment;
        public UserFlags Flags;
        [MarshalAs(UnmanagedType.LPWStr)] public string ScriptPath;
    }

    /// <summary>USER_INFO_2 (NetUserGetInfo level 2).</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class UserInfo2
    {
        [MarshalAs(UnmanagedType.LPWStr)] public string Name;
        [MarshalAs(UnmanagedType.LPWStr)] public string Password;
        public uint PasswordAge;
        public UserPrivilege Privilege;
        [MarshalAs(UnmanagedType.LPWStr)] public string HomeDirectory;
        [MarshalAs(UnmanagedType.LPWStr)] public string Comment;
        public UserFlags Flags;
        [MarshalAs(UnmanagedType.LPWStr)] public string ScriptPath;
        public uint AuthFlags;
        [MarshalAs(UnmanagedType.LPWStr)] public string FullName;
        [MarshalAs(UnmanagedType.LPWStr)] public string UserComment;
        [MarshalAs(UnmanagedType.LPWStr)] public string Parameters;
        [MarshalAs(UnmanagedType.LPWStr)] public string Workstations;
        public uint LastLogon;
        public uint LastLogoff;
        public uint AccountExpires;
        public uint MaxStorage;
        public uint UnitsPerWeek;
        public IntPtr LogonHours;
        public uint BadPasswordCount;
        public uint NumberOfLogons;
        [MarshalAs(UnmanagedType.LPWStr)] public string LogonServer;
        public uint CountryCode;
        public uint CodePage;
    }

    /// <summary>CLUSTERVERSIONINFO.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class ClusterVersion
    {
        public uint VersionInfoSize = 280;
        public ushort MajorVersion;
        public ushort MinorVersion;
        public ushort BuildNumber;
        /// <summary>
        /// Inline arrays of 64 UTF-16 characters that hold the text and its terminator, not
        /// pointers.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string VendorId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string CsdVersion;
        public uint ClusterHighestVersion;
        public uint ClusterLowestVersion;
        public uint Flags;
        public uint Reserved;
    }

    /// <summary>One named property of a cluster property list with its values.</summary>
    internal class ClusterProperty
    {
        private ClusterPropertyName name;
        private ClusterPropertySyntaxType syntax;
        /// <summary>
        /// Each value becomes a separate value entry with this syntax; ClusterPropertyList accepts
        /// only string, uint and int values.
        /// </summary>
        private object[] values;

        public ClusterProperty(string _name, ClusterPropertySyntaxType _syntax, object[] _values)
        {
            // The name is wrapped as ClusterPropertyName; ClusterPropertyList.Build writes its
            // Syntax and Name as the property's name entry.
            name = new ClusterPropertyName(_name);
            syntax = _syntax;
            values = _values;
        }

        public ClusterPropertyName Name
        {
            get { return name; }
        }

        public ClusterPropertySyntaxType Syntax
        {
            get { return syntax; }
        }

        public object[] Values
        {
            get { return values; }
        }
    }

    /// <summary>
    /// CLUSPROP property list: a property count, then per property a name entry (syntax, byte
    /// length, padded UTF-16 name), its value entries (syntax, byte length, padded data) and an
    /// end mark. Strings and DWORDs are the value kinds written.
    /// </summary>
    internal class ClusterPropertyList
    {
        private ClusterProperty[] properties;

        public ClusterPropertyList(ClusterProperty[] _properties)
        {
            properties = _properties;
        }

        /// <summary>
        /// A string becomes UTF-16 plus a two-byte terminator, so "ab" gives 6 bytes. A uint or int
        /// becomes 4 bytes in machine byte order. Any other type throws NotSupportedException.
        /// </summary>
        private static byte[] ValueBytes(object value)
        {
            if (value is string)
                return Encoding.Unicode.GetBytes((string)value + "\0");
            if (value is uint)
                return BitConverter.GetBytes((uint)value);
            if (value is int)
                return BitConverter.GetBytes((int)value);
            throw new NotSupportedException("Cluster property value of type " + value.GetType().Name + " is not supported");
        }

        /// <summary>
        /// Writes the syntax, the data length, then the data. The length records the unpadded byte
        /// count, and zero padding follows it. For example, "Ab\0" gives a length of 6, six data
        /// bytes and 2 pad bytes, 16 bytes in all.
        /// </summary>
        private static void AddEntry(List<byte> buffer, uint syntax, byte[] data)
        {
            buffer.AddRange(BitConverter.GetBytes(syntax));
            buffer.AddRange(BitConverter.GetBytes((uint)data.Length));
            buffer.AddRange(data);
            // entries are DWORD aligned
            while (buffer.Count % 4 != 0)
                buffer.Add(0);
        }

        /// <summary>
        /// Rebuilds the whole list on every call. One property "Foo" with one uint value gives:
        /// count 4, name entry 4 + 4 + 8, value entry 4 + 4 + 4, end mark 4, which is 36 bytes.
        /// </summary>
        private byte[] Build()
        {
            List<byte> buffer = new List<byte>();
            buffer.AddRange(BitConverter.GetBytes((uint)properties.Length));
            foreach (ClusterProperty property in properties)
            {
                AddEntry(buffer, (uint)property.Name.Syntax, Encoding.Unicode.GetBytes(property.Name.Name + "\0"));
                foreach (object value in property.Values)
                    AddEntry(buffer, (uint)property.Syntax, ValueBytes(value));
                // The end mark is a bare DWORD with no length field and closes one property's
                // value entries.
                buffer.AddRange(BitConverter.GetBytes((uint)ClusterPropertySyntaxType.Endmark));
            }
            return buffer.ToArray();
        }

        /// <summary>
        /// Computed by building the full buffer, so the property array must not change between
        /// reading this and calling MarshalFromObject; otherwise the copy can exceed the
        /// allocation.
        /// </summary>
        public uint MarshalSize
        {
            get { return (uint)Build().Length; }
        }

        /// <summary>
        /// Copies into a caller-owned buffer of at least MarshalSize bytes.
        /// </summary>
        public void MarshalFromObject(IntPtr buffer)
        {
            byte[] data = Build();
            Marshal.Copy(data, 0, buffer, data.Length);
        }
    }

    /// <summary>One shell verb of a ProgID: its key name, menu text and command line.</summary>
    public class ShellCommand
    {
        private string commandName;
        private string menuItem;
        private string command;

        public ShellCommand(string _commandName, string _menuItem, string _command)
        {
            commandName = _commandName;
            menuItem = _menuItem;
            command = _command;
        }

        public string CommandName
        {
            get { return commandName; }
        }

        public string MenuItem
        {
            get { return menuItem; }
            set { menuItem = value; }
        }

        public string Command
        {
            get { return command; }
            set { command = value; }
        }
    }

    /// <summary>An ITEMIDLIST as its raw bytes (without the terminating zero-length item).</summary>
    public class ShellItemIdList
    {
        /// <summary>
        /// Concatenated items, each starting with its own two-byte size; the two-byte zero
        /// terminator is not stored here.
        /// </summary>
        private byte[] data;

        public ShellItemIdList(byte[] _data)
        {
            // Null becomes an empty list, which marshals as just a terminator.
            data = _data ?? new byte[0];
        }

        public byte[] Data
        {
            get { return data; }
        }
    }

    /// <summary>Marshals a ShellItemIdList as a PIDL (null as NULL) and reads one back.</summary>
    public class ItemIdListMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// Returns a new marshaler on each call; this class keeps no state, so any instance serves.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            return new ItemIdListMarshaler();
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            ShellItemIdList list = managedObj as ShellItemIdList;
            if (list == null)
                return IntPtr.Zero;
            // The two extra bytes hold the zero terminator; a 10-byte list needs a 12-byte block,
            // with the terminator at offset 10.
            IntPtr native = Marshal.AllocHGlobal(list.Data.Length + 2);
            Marshal.Copy(list.Data, 0, native, list.Data.Length);
            Marshal.WriteInt16(native, list.Data.Length, 0);
            return native;
        }

        /// <summary>
        /// Adds up the item sizes until a zero size is read. Items of 20 and 14 bytes read sizes at
        /// offsets 0, 20 and 34, giving a 34-byte copy without the terminator. The native block is
        /// not freed here.
        /// </summary>
        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
                return null;
            int length = 0;
            ushort cb;
            while ((cb = (ushort)Marshal.ReadInt16(pNativeData, length)) != 0)
                length += cb;
            byte[] data = new byte[length];
            Marshal.Copy(pNativeData, data, 0, length);
            return new ShellItemIdList(data);
        }

        /// <summary>
        /// Releases with FreeHGlobal, matching the AllocHGlobal in MarshalManagedToNative.
        /// </summary>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData != IntPtr.Zero)
                Marshal.FreeHGlobal(pNativeData);
        }

        public void CleanUpManagedData(object managedObj) { }

        /// <summary>
        /// -1 marks the native size as variable rather than a fixed value-type size.
        /// </summary>
        public int GetNativeDataSize()
        {
            return -1;
        }
    }

    /// <summary>WIN32_FIND_DATAW.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class Win32FindData
    {
        public FileAttribute FileAttributes;
        public long CreationTime;
        public long LastAccessTime;
        public long LastWriteTime;
        /// <summary>
        /// The full file size is FileSizeHigh * 2^32 + FileSizeLow.
        /// </summary>
        public uint FileSizeHigh;
        public uint FileSizeLow;
        public uint Reserved0;
        public uint Reserved1;
        /// <summary>
        /// Inline buffers of 260 and 14 UTF-16 characters, terminators included.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string FileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)] public string AlternateFileName;
    }

    /// <summary>Lends IShellLinkW.GetPath a WIN32_FIND_DATAW buffer and copies the result back.</summary>
    public class Win32FindDataMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// Holds the caller's object from the last MarshalManagedToNative, so that cleanup can copy
        /// the native result back into that same instance.
        /// </summary>
        private Win32FindData managed;

        public static ICustomMarshaler GetInstance(string cookie)
        {
            return new Win32FindDataMarshaler();
        }

        /// <summary>
        /// Copies the caller's object into a fresh block so the native side starts from its current
        /// contents.
        /// </summary>
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            managed = managedObj as Win32FindData;
            if (managed == null)
                return IntPtr.Zero;
            IntPtr native = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Win32FindData)));
            Marshal.StructureToPtr(managed, native, false);
            return native;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
                return null;
            // Fills the caller's own instance when one was marshaled in; otherwise it fills a new
            // one.
            Win32FindData data = managed ?? new Win32FindData();
            Marshal.PtrToStructure(pNativeData, data);
            return data;
        }

        /// <summary>
        /// Copies the native block back into the remembered caller object and then frees the block.
        /// The result therefore reaches that object even when MarshalNativeToManaged is not called.
        /// </summary>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
                return;
            if (managed != null)
                Marshal.PtrToStructure(pNativeData, managed);
            Marshal.FreeHGlobal(pNativeData);
        }

        public void CleanUpManagedData(object managedObj) { }

        public int GetNativeDataSize()
        {
            return Marshal.SizeOf(typeof(Win32FindData));
        }
    }

    /// <summary>
    /// Marshals FormatMessageW's insert strings as an array of UTF-16 string pointers (for
    /// FORMAT_MESSAGE_ARGUMENT_ARRAY); null marshals as NULL.
    /// </summary>
    public class FormatMessageMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// Number of string pointers written by the last MarshalManagedToNative; CleanUpNativeData
        /// uses it to free each string, so the two calls must pair on one instance.
        /// </summary>
        private int count;

        public static ICustomMarshaler GetInstance(string cookie)
        {
            return new FormatMessageMarshaler();
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            string[] arguments = managedObj as string[];
            if (arguments == null)
                return IntPtr.Zero;
            count = arguments.Length;
            // At least one pointer slot is allocated, so an empty array still yields a non-NULL
            // block; three arguments on 64-bit need 3 * 8 = 24 bytes.
            IntPtr native = Marshal.AllocHGlobal(Math.Max(1, count) * IntPtr.Size);
            for (int i = 0; i < count; i++)
                Marshal.WriteIntPtr(native, i * IntPtr.Size, Marshal.StringToHGlobalUni(arguments[i]));
            return native;
        }

        /// <summary>
        /// Only the managed-to-native direction is supported.
        /// </summary>
        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            throw new NotImplementedException("Marshalling native to managed has not been implemented");
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
                return;
            // Frees every string first and then the array that holds their pointers; freeing the
            // array first would mean reading pointers from freed memory.
            for (int i = 0; i < count; i++)
                Marshal.FreeHGlobal(Marshal.ReadIntPtr(pNativeData, i * IntPtr.Size));
            Marshal.FreeHGlobal(pNativeData);
        }

        public void CleanUpManagedData(object managedObj) { }

        public int GetNativeDataSize()
        {
            return -1;
        }
    }
}
