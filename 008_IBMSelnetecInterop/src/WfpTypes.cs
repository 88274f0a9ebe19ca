/*
 * Managed mirrors of Windows Filtering Platform structures, together with custom marshalers for
 * sublayers and callouts. The sequential classes expose typed properties over private pointer
 * slots. Their setters keep each count field (blob size, SID counts, condition count) equal to the
 * length of the array set through the property. FwpmObjectMarshaler writes the fields that
 * FWPM_SUBLAYER0 and FWPM_CALLOUT0 share and records each of its allocations inside that header.
 * FwpmSubLayer0Marshaler and FwpmCallout0Marshaler append their own trailing fields, and the base
 * CleanUpNativeData reads the same offsets back to free them. Only the managed-to-native direction
 * is implemented.
 */
using System;
using System.Runtime.InteropServices;

namespace IBM.Selnetec.Interop
{
    // Managed forms of the Windows Filtering Platform structures (fwpmtypes.h / fwptypes.h).
    // FwpmFilter0Marshaler walks them with Marshal.SizeOf/OffsetOf, so each one keeps the native
    // field order and sizes. A pointer the marshalers fill by hand (blob data, SID, condition
    // array, union value) is held in an object slot marshaled as a pointer-sized IUnknown field,
    // which gives it the native pointer size and alignment.

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FwpmDisplayData0
    {
        /// <summary>
        /// Two string pointers, so the native struct is 16 bytes on 64-bit.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Description;

        public FwpmDisplayData0(string name, string description)
        {
            Name = name;
            Description = description;
        }
    }

    /// <summary>FWP_BYTE_BLOB: a size and a pointer to the data.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class FwpByteBlob
    {
        /// <summary>
        /// Kept equal to the array length by the Data setter.
        /// </summary>
        private uint size;
        [MarshalAs(UnmanagedType.IUnknown)]
        private object data;

        public FwpByteBlob() : this(new byte[0]) { }

        public FwpByteBlob(byte[] _data)
        {
            Data = _data;
        }

        public byte[] Data
        {
            get { return (byte[])data; }
            // Null is stored as an empty array, so the size becomes 0 and the getter does not
            // return null; five bytes give a size of 5.
            set { data = value ?? new byte[0]; size = (uint)((byte[])data).Length; }
        }
    }

    /// <summary>SID with room for the maximum of 15 sub-authorities.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Sid
    {
        public byte Revision;
        public byte SubAuthorityCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] IdentifierAuthority;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        public uint[] SubAuthority;

        /// <summary>
        /// Copies the binary form field by field: revision at byte 0, count at byte 1, authority at
        /// bytes 2 to 7, then each sub-authority as 4 bytes from offset 8. With 2 sub-authorities
        /// it reads offsets 8 and 12, and the other 13 slots stay zero.
        /// </summary>
        public Sid(System.Security.Principal.SecurityIdentifier sid)
        {
            byte[] binary = new byte[sid.BinaryLength];
            sid.GetBinaryForm(binary, 0);
            Revision = binary[0];
            SubAuthorityCount = binary[1];
            IdentifierAuthority = new byte[6];
            Array.Copy(binary, 2, IdentifierAuthority, 0, 6);
            SubAuthority = new uint[15];
            for (int i = 0; i < SubAuthorityCount; i++)
                SubAuthority[i] = BitConverter.ToUInt32(binary, 8 + 4 * i);
        }
    }

    /// <summary>SID_AND_ATTRIBUTES: a SID pointer and its attributes.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class SidAndAttributes
    {
        [MarshalAs(UnmanagedType.IUnknown)]
        private object sid;
        private uint attributes;

        public SidAndAttributes() { }

        public SidAndAttributes(Sid _sid, uint _attributes)
        {
            Sid = _sid;
            attributes = _attributes;
        }

        public Sid Sid
        {
            get { return (Sid)sid; }
            set { sid = value; }
        }

        public uint Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }
    }

    /// <summary>FWP_TOKEN_INFORMATION: the SIDs and restricted SIDs of a token.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class FwpTokenInformation
    {
        private uint sidCount;
        [MarshalAs(UnmanagedType.IUnknown)]
        private object sids;
        private uint restrictedSidCount;
        [MarshalAs(UnmanagedType.IUnknown)]
        private object restrictedSids;

        /// <summary>
        /// The getter returns an empty array when nothing is stored; the setter updates sidCount,
        /// so null and an empty array both give 0.
        /// </summary>
        public SidAndAttributes[] Sids
        {
            get { return (SidAndAttributes[])sids ?? new SidAndAttributes[0]; }
            set { sids = value; sidCount = value == null ? 0 : (uint)value.Length; }
        }

        public SidAndAttributes[] RestrictedSids
        {
            get { return (SidAndAttributes[])restrictedSids ?? new SidAndAttributes[0]; }
            set { restrictedSids = value; restrictedSidCount = value == null ? 0 : (uint)value.Length; }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FwpV4AddrAndMask
    {
        public uint Address;
        public uint Mask;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FwpV6AddrAndMask
    {
        /// <summary>
        /// The IPv6 address as 16 bytes, followed by the prefix length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Address;
        public byte PrefixLength;
    }

    /// <summary>
    /// FWP_VALUE0: a type tag and the value (inline for small types, a pointer otherwise). The
    /// marshaler reads the field offsets of dataType and dataObject by name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class FwpValue0
    {
        /// <summary>
        /// Selects how dataObject is interpreted.
        /// </summary>
        private FwpDataType dataType;
        [MarshalAs(UnmanagedType.IUnknown)]
        private object dataObject;

        public FwpValue0() : this(FwpDataType.Empty, null) { }

        public FwpValue0(FwpDataType _dataType, object _dataObject)
        {
            dataType = _dataType;
            dataObject = _dataObject;
        }

        public FwpDataType DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }

        public object DataObject
        {
            get { return dataObject; }
            set { dataObject = value; }
        }
    }

    /// <summary>FWP_RANGE0: two values back to back.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class FwpRange0
    {
        /// <summary>
        /// Both bounds start as empty values, so neither is null.
        /// </summary>
        private FwpValue0 valueLow = new FwpValue0();
        private FwpValue0 valueHigh = new FwpValue0();

        public FwpValue0 ValueLow
        {
            get { return valueLow; }
            set { valueLow = value; }
        }

        public FwpValue0 ValueHigh
        {
            get { return valueHigh; }
            set { valueHigh = value; }
        }
    }

    /// <summary>FWP_CONDITION_VALUE0: same shape as FWP_VALUE0 with the condition-only types.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class FwpConditionValue0
    {
        private FwpDataType dataType;
        [MarshalAs(UnmanagedType.IUnknown)]
        private object dataObject;

        /// <summary>
        /// Leaves dataType at its zero value and dataObject null.
        /// </summary>
        public FwpConditionValue0() { }

        public FwpConditionValue0(FwpDataType _dataType, object _dataObject)
        {
            dataType = _dataType;
            dataObject = _dataObject;
        }

        public FwpDataType DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }

        public object DataObject
        {
            get { return dataObject; }
            set { dataObject = value; }
        }
    }

    /// <summary>FWPM_FILTER_CONDITION0 (40 bytes on x64).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class FwpmFilterCondition0
    {
        /// <summary>
        /// 40 bytes on x64: key 16, match type 4 plus 4 padding, then the condition value as a
        /// 4-byte type, 4 padding and an 8-byte pointer.
        /// </summary>
        public Guid FieldKey;
        public FwpMatchType MatchType;
        /// <summary>
        /// Created up front, so a new condition does not carry a null value.
        /// </summary>
        public FwpConditionValue0 ConditionValue = new FwpConditionValue0();
    }

    /// <summary>FWPM_ACTION0: the action type and a filter type or callout key.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FwpmAction0
    {
        public FwpActionType Type;
        public Guid FilterOrCalloutKey;
    }

    /// <summary>The union after the action in FWPM_FILTER0: a raw context or a provider context key.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FwpmFilterUnion
    {
        /// <summary>
        /// Both members start at offset 0, so setting one overwrites the other. The union is 16
        /// bytes, the size of the GUID, and 8-byte aligned because of RawContext.
        /// </summary>
        [FieldOffset(0)]
        public ulong RawContext;
        [FieldOffset(0)]
        public Guid ProviderContextKey;
    }

    /// <summary>FWPM_FILTER0 (200 bytes on x64), marshaled by FwpmFilter0Marshaler.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class FwpmFilter0
    {
        /// <summary>
        /// Offsets on x64: key 0, display 16, flags 32, provider key 40, provider data 48, layer
        /// 64, sublayer 80, weight 96, condition count 112, conditions 120, action 128, union 152
        /// after padding, reserved 168, filter id 176, effective weight 184, ending at 200.
        /// </summary>
        public Guid FilterKey;
        public FwpmDisplayData0 DisplayData;
        public FwpmFilterFlag Flags;
        [MarshalAs(UnmanagedType.IUnknown)]
        private object providerKey;
        public FwpByteBlob ProviderData = new FwpByteBlob();
        public Guid LayerKey;
        public Guid SubLayerKey;
        public FwpValue0 Weight = new FwpValue0();
        private uint numFilterConditions;
        [MarshalAs(UnmanagedType.IUnknown)]
        private object filterConditions = new FwpmFilterCondition0[0];
        public FwpmAction0 Action;
        public FwpmFilterUnion Union;
        [MarshalAs(UnmanagedType.IUnknown)]
        private object reserved;
        public ulong FilterId;
        public FwpValue0 EffectiveWeight = new FwpValue0();

        /// <summary>
        /// Stored as a boxed Guid in the pointer slot; null means no provider key.
        /// </summary>
        public Guid? ProviderKey
        {
            get { return (Guid?)providerKey; }
            set { providerKey = value; }
        }

        public FwpmFilterCondition0[] FilterConditions
        {
            get { return (FwpmFilterCondition0[])filterConditions; }
            // Null is stored as an empty array, and numFilterConditions is recomputed from the
            // stored array, so the count stays equal to its length.
            set { filterConditions = value ?? new FwpmFilterCondition0[0]; numFilterConditions = (uint)FilterConditions.Length; }
        }
    }

    /// <summary>FWPM_PROVIDER0, passed to FwpmProviderAdd0 as a formatted class.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class FwpmProvider0
    {
        public Guid ProviderKey;
        public FwpmDisplayData0 DisplayData;
        public FwpmProviderFlag Flags;
        private uint providerDataSize;
        private IntPtr providerData;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ServiceName;
    }

    /// <summary>FWPM_SUBLAYER0, marshaled by FwpmSubLayer0Marshaler.</summary>
    public class FwpmSubLayer0
    {
        public Guid SubLayerKey;
        public FwpmDisplayData0 DisplayData;
        public FwpmSubLayerFlag Flags;
        public Guid? ProviderKey;
        /// <summary>
        /// Empty by default; null is treated as empty when marshaled.
        /// </summary>
        public byte[] ProviderData = new byte[0];
        /// <summary>
        /// Written as a two-byte value directly after the shared header.
        /// </summary>
        public ushort Weight;
    }

    /// <summary>FWPM_CALLOUT0, marshaled by FwpmCallout0Marshaler.</summary>
    public class FwpmCallout0
    {
        public Guid CalloutKey;
        public FwpmDisplayData0 DisplayData;
        public FwpmCalloutFlag Flags;
        public Guid? ProviderKey;
        public byte[] ProviderData = new byte[0];
        public Guid ApplicableLayer;
        /// <summary>
        /// Written 16 bytes after the applicable layer GUID.
        /// </summary>
        public uint CalloutId;
    }

    /// <summary>
    /// Lays out the fields shared by FWPM_SUBLAYER0 and FWPM_CALLOUT0 (key, display data, flags,
    /// provider key pointer, provider data blob) in native memory, 8-byte aligned, and frees them.
    /// </summary>
    public abstract class FwpmObjectMarshaler : ICustomMarshaler
    {
        // key 16, display data 2 pointers, flags 4 (+4), provider key pointer, blob 4 (+4) + pointer
        protected static readonly int HeaderSize = 16 + 2 * IntPtr.Size + 8 + IntPtr.Size + 8 + IntPtr.Size;

        /// <summary>
        /// Writes the shared fields at 64-bit offsets: key 0, name 16, description 24, flags 32,
        /// provider key pointer 40, data length 48, data pointer 56. It returns native + 64, where
        /// the subclass writes its own fields. Every string, key and data block allocated here is
        /// recorded in the header so that FreeHeader can find it.
        /// </summary>
        protected static IntPtr WriteHeader(IntPtr native, Guid key, FwpmDisplayData0 display, uint flags, Guid? providerKey, byte[] providerData)
        {
            IntPtr cur = native;
            Marshal.StructureToPtr(key, cur, false);
            cur += 16;
            // A null string is written as a NULL pointer rather than allocated.
            Marshal.WriteIntPtr(cur, display.Name == null ? IntPtr.Zero : Marshal.StringToHGlobalUni(display.Name));
            cur += IntPtr.Size;
            Marshal.WriteIntPtr(cur, display.Description == null ? IntPtr.Zero : Marshal.StringToHGlobalUni(display.Description));
            cur += IntPtr.Size;
            Marshal.WriteInt32(cur, (int)flags);
            cur += 8;
            IntPtr keyPtr = IntPtr.Zero;
            if (providerKey.HasValue)
            {
                // The key is copied into its own 16-byte block because the native field is a GUID
                // pointer; without a key the field stays NULL.
                keyPtr = Marshal.AllocHGlobal(16);
                Marshal.StructureToPtr(providerKey.Value, keyPtr, false);
            }
            Marshal.WriteIntPtr(cur, keyPtr);
            cur += IntPtr.Size;
            byte[] data = providerData ?? new byte[0];
            Marshal.WriteInt32(cur, data.Length);
            cur += 8;
            // At least one byte is allocated so the data pointer is non-NULL even when the
            // provider data is empty, in which case a length of 0 is written.
            IntPtr dataPtr = Marshal.AllocHGlobal(Math.Max(1, data.Length));
            Marshal.Copy(data, 0, dataPtr, data.Length);
            Marshal.WriteIntPtr(cur, dataPtr);
            cur += IntPtr.Size;
            return cur;
        }

        /// <summary>
        /// Reads the pointers back from the offsets WriteHeader used (16, 24, 40 and 56 on 64-bit)
        /// and frees each one. It must run before the outer block itself is freed.
        /// </summary>
        protected static void FreeHeader(IntPtr native)
        {
            IntPtr cur = native + 16;
            Marshal.FreeHGlobal(Marshal.ReadIntPtr(cur));
            Marshal.FreeHGlobal(Marshal.ReadIntPtr(cur + IntPtr.Size));
            cur += 2 * IntPtr.Size + 8;
            Marshal.FreeHGlobal(Marshal.ReadIntPtr(cur));
            cur += IntPtr.Size + 8;
            Marshal.FreeHGlobal(Marshal.ReadIntPtr(cur));
        }

        public abstract IntPtr MarshalManagedToNative(object managedObj);

        /// <summary>
        /// Frees the header's allocations first, then the outer block.
        /// </summary>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData != IntPtr.Zero)
            {
                FreeHeader(pNativeData);
                Marshal.FreeHGlobal(pNativeData);
            }
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            throw new NotImplementedException("Marshalling native to managed has not been implemented");
        }

        public void CleanUpManagedData(object managedObj) { }

        public int GetNativeDataSize()
        {
            return -1;
        }
    }

    public class FwpmSubLayer0Marshaler : FwpmObjectMarshaler
    {
        /// <summary>
        /// Returns a new instance on each call; the marshaler holds no state.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            return new FwpmSubLayer0Marshaler();
        }

        public override IntPtr MarshalManagedToNative(object managedObj)
        {
            FwpmSubLayer0 subLayer = managedObj as FwpmSubLayer0;
            if (subLayer == null)
                return IntPtr.Zero;
            // 8 bytes beyond the header: the two-byte weight at offset 64, padded so the 64-bit
            // block is 72 bytes, a multiple of 8.
            IntPtr native = Marshal.AllocHGlobal(HeaderSize + 8);
            IntPtr cur = WriteHeader(native, subLayer.SubLayerKey, subLayer.DisplayData, (uint)subLayer.Flags, subLayer.ProviderKey, subLayer.ProviderData);
            Marshal.WriteInt16(cur, (short)subLayer.Weight);
            return native;
        }
    }

    public class FwpmCallout0Marshaler : FwpmObjectMarshaler
    {
        public static ICustomMarshaler GetInstance(string cookie)
        {
            return new FwpmCallout0Marshaler();
        }

        public override IntPtr MarshalManagedToNative(object managedObj)
        {
            FwpmCallout0 callout = managedObj as FwpmCallout0;
            if (callout == null)
                return IntPtr.Zero;
            // 24 bytes beyond the header: the 16-byte applicable layer GUID at offset 64, the
            // 4-byte callout id at 80, and 4 bytes of padding up to 88 on 64-bit.
            IntPtr native = Marshal.AllocHGlobal(HeaderSize + 24);
            IntPtr cur = WriteHeader(native, callout.CalloutKey, callout.DisplayData, (uint)callout.Flags, callout.ProviderKey, callout.ProviderData);
            Marshal.StructureToPtr(callout.ApplicableLayer, cur, false);
            Marshal.WriteInt32(cur + 16, (int)callout.CalloutId);
            return native;
        }
    }
}
