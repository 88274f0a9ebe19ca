/*
 * Converts a managed FwpmFilter0 object into a hand-laid-out native block in unmanaged memory, and
 * later frees the allocations that conversion made. MarshalManagedToNative writes the fields one
 * after another through a moving cursor and hands nested data (filter conditions, typed values,
 * byte blobs, token information, SIDs) to helper methods that come in pairs, a Marshal method and
 * a matching Free method. CleanUpNativeData walks the same offsets in the same order, reading type
 * tags and counts back out of native memory to learn what was allocated. Each Marshal helper and
 * its Free partner must agree on field order and offsets, or the free side reads pointers from the
 * wrong places. Only the managed-to-native direction is implemented.
 */
namespace IBM.Selnetec.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A custom marshaler for the C# FwpmFilter0 class. Marshals it to native memory
    /// and frees that native memory again afterwards.
    /// </summary>
    public class FwpmFilter0Marshaler :  ICustomMarshaler
    {
        /// <summary>
        /// Required for ICustomMarshaler implementation
        /// </summary>
        /// <param name="cookie">a string value passed into the MarshalAs attribute</param>
        /// <returns>a new FwpmFilter0Marshaler</returns>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            // The cookie is ignored, and each call returns a new marshaler; the class has no
            // instance fields, so instances carry no state.
            return new FwpmFilter0Marshaler();
        }

        /// <summary>
        /// Wrapper that lets a single float be written with Marshal.StructureToPtr; its 4 bytes fit
        /// in a value's payload slot, so floats are stored inline rather than behind a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FloatBlob
        {
            public float float32;
        }

        /// <summary>
        /// Wrapper that lets a double be written with StructureToPtr; unlike floats, doubles go
        /// into their own HGlobal allocation and only the pointer is stored in the payload slot.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DoubleBlob
        {
            public double double64;
        }

        /// <summary>
        /// ICustomMarshal implementation
        /// </summary>
        /// <returns>The size of the native data</returns>
        public int GetNativeDataSize()
        {
            // Returning -1 means no fixed native size is reported to the runtime; the real block
            // size is chosen inside MarshalManagedToNative.
            return -1;
        }

        /// <summary>
        /// ICustomMarshal implementation. There is no managed data to clean up.
        /// </summary>
        /// <param name="managedData">The managed data to clean up</param>
        public void CleanUpManagedData(Object managedData)
        {
        }

        /// <summary>
        /// Releases a block produced by MarshalManagedToNative without consulting any managed
        /// object: the cursor steps over the fields with the same Pack offsets used when writing,
        /// and counts and type tags are read back from native memory to find what was allocated. A
        /// zero pointer, which MarshalManagedToNative returns for input that is not an FwpmFilter0,
        /// is ignored.
        /// </summary>
        public void CleanUpNativeData(IntPtr nativeData)
        {
            if (nativeData != IntPtr.Zero)
            {
                IntPtr scratchPtr;
                IntPtr conditionPtr;
                // Fields that own no allocation (keys, display data, flags) are only stepped over,
                // but each step still has to match the write side exactly.
                IntPtr cur = nativeData;

                // KeyInstance.FilterKey
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(Guid)), sizeof(long)));

                // KeyInstance.DisplayData
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(FwpmDisplayData0)), sizeof(long)));

                // KeyInstance.Flags
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(UInt32)), sizeof(long)));

                // Free KeyInstance.ProviderKey
                scratchPtr = Marshal.ReadIntPtr(cur);
                // ProviderKey was allocated only when the managed key was non-null; a zero pointer
                // here means there is nothing to free.
                if (scratchPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(scratchPtr);
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(IntPtr)), sizeof(long)));

                // Free KeyInstance.ProviderData
                FreeByteBlob(cur);
                // ProviderData sits inline in the filter block, so FreeByteBlob releases only its
                // data buffer; the blob header itself goes away with nativeData at the end.
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(FwpByteBlob)), sizeof(long)));

                // KeyInstance.LayerKey
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(Guid)), sizeof(long)));

                // KeyInstance.SubLayerKey
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(Guid)), sizeof(long)));

                // Free KeyInstance.Weight
                int offset = FreeFwpValue0(cur);
                // FreeFwpValue0 returns the value's size, 4 + pointer size (12 in a 64-bit
                // process), which Pack turns into 12 + 12 % 8 = 16, the same step the marshal side
                // took.
                cur = (IntPtr)((long)cur + Pack(offset, sizeof(long)));

                // KeyInstance.numFilterConditions
                var numFilterConditions = Marshal.ReadInt32(cur);
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(Int32)), sizeof(long)));

                // Free KeyInstance.filterConditions
                scratchPtr = conditionPtr = Marshal.ReadIntPtr(cur);
                if (scratchPtr != IntPtr.Zero)
                {
                    // Entries are visited at a stride of the managed size of FwpmFilterCondition0,
                    // the same stride used when the array was filled, and each entry's nested
                    // value is freed.
                    for (int i = 0; i < numFilterConditions; i++)
                    {
                        FreeFwpmFilterCondition0(conditionPtr);
                        conditionPtr = (IntPtr)((long)conditionPtr + Marshal.SizeOf(typeof(FwpmFilterCondition0)));
                    }
                    // The array block is released only after all its entries, because the loop
                    // reads through it.
                    Marshal.FreeHGlobal(scratchPtr);
                }
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(IntPtr)), sizeof(long)));

                // KeyInstance.Action
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(FwpmAction0)), sizeof(long)));

                // KeyInstance.Union
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(FwpmFilterUnion)), sizeof(long)));

                // KeyInstance.Context and KeyInstance.FilterId
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(IntPtr)), sizeof(long)));
                // Context was written as a zero pointer and FilterId as a plain 64-bit number, so
                // both are stepped over without freeing.
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(UInt64)), sizeof(long)));

                // Free KeyInstance.EffectiveWeight
                FreeFwpValue0(cur);

                // The outer block is freed last, because every read above points into it.
                Marshal.FreeHGlobal(nativeData);
            }
        }


        /// <summary>
        /// Builds the native filter in one HGlobal block sized by Marshal.SizeOf(FwpmFilter0) and
        /// writes each field at a cursor that moves by Pack(fieldSize, 8). Nested data (provider
        /// key, condition array, typed values) gets separate allocations whose pointers are stored
        /// in the block, and CleanUpNativeData releases them. Input that is null or not an
        /// FwpmFilter0 yields IntPtr.Zero.
        /// </summary>
        public IntPtr MarshalManagedToNative(Object managedData)
        {
            IntPtr returnValue;
            FwpmFilter0 filterKeyInstance = managedData as FwpmFilter0;

            if (filterKeyInstance != null)
            {
                returnValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FwpmFilter0)));
                IntPtr scratchPtr;
                IntPtr conditionPtr;
                IntPtr cur = returnValue;

                // KeyInstance.FilterKey
                Marshal.StructureToPtr(filterKeyInstance.FilterKey, cur, false);
                // A Guid is 16 bytes, so Pack(16, 8) = 16 + 0 = 16 and the next field starts right
                // after it.
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(Guid)), sizeof(long)));

                // KeyInstance.DisplayData
                Marshal.StructureToPtr(filterKeyInstance.DisplayData, cur, false);
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(FwpmDisplayData0)), sizeof(long)));

                // KeyInstance.Flags
                Marshal.WriteInt32(cur, (int)filterKeyInstance.Flags);
                // Flags is written as 32 bits, and the cursor moves by Pack(4, 8) = 4 + 4 = 8.
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(uint)), sizeof(long)));

                // KeyInstance.ProviderKey
                if (filterKeyInstance.ProviderKey != null)
                {
                    // The key gets its own allocation so the block holds only a pointer; a null
                    // key stores a zero pointer, which CleanUpNativeData skips.
                    scratchPtr = Marshal.AllocHGlobal(Marshal.SizeOf(filterKeyInstance.ProviderKey));
                    Marshal.StructureToPtr(filterKeyInstance.ProviderKey, scratchPtr, false);
                }
                else
                    scratchPtr = IntPtr.Zero;
                Marshal.WriteIntPtr(cur, scratchPtr);
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(IntPtr)), sizeof(long)));

                // KeyInstance.ProviderData
                MarshalByteBlob(cur, filterKeyInstance.ProviderData);
                // ProviderData is written in place: its count and data pointer live inside the
                // filter block, and only the byte buffer is a separate allocation.
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(FwpByteBlob)), sizeof(long)));

                // KeyInstance.LayerKey
                Marshal.StructureToPtr(filterKeyInstance.LayerKey, cur, false);
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(Guid)), sizeof(long)));

                // KeyInstance.SublayerKey
                Marshal.StructureToPtr(filterKeyInstance.SubLayerKey, cur, false);
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(Guid)), sizeof(long)));

                // KeyInstance.Weight
                int offset = MarshalFwpValue0(cur, filterKeyInstance.Weight);
                // MarshalFwpValue0 reports 4 + pointer size bytes whatever the data type, so how
                // far the cursor moves does not depend on the kind of weight.
                cur = (IntPtr)((long)cur + Pack(offset, sizeof(long)));

                // KeyInstance.numFilterConditions
                Marshal.WriteInt32(cur, filterKeyInstance.FilterConditions.Length);
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(uint)), sizeof(long)));

                // KeyInstance.filterConditions
                scratchPtr = conditionPtr = Marshal.AllocHGlobal(filterKeyInstance.FilterConditions.Length *
                                           Marshal.SizeOf(typeof(FwpmFilterCondition0)));
                // FilterConditions must not be null, because its Length gives both the stored
                // count and the array size. Entries are written at a stride of the managed size of
                // FwpmFilterCondition0, and CleanUpNativeData walks them with that stride and the
                // stored count.
                for (int i = 0; i < filterKeyInstance.FilterConditions.Length; i++)
                {
                    MarshalFwpmFilterCondition0(conditionPtr, filterKeyInstance.FilterConditions[i]);
                    conditionPtr = (IntPtr)((long)conditionPtr + Marshal.SizeOf(typeof(FwpmFilterCondition0)));
                }
                // The pointer is stored after the loop because conditionPtr has been advanced;
                // scratchPtr still holds the start of the array.
                Marshal.WriteIntPtr(cur, scratchPtr);
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(IntPtr)), sizeof(long)));

                // KeyInstance.action
                Marshal.StructureToPtr(filterKeyInstance.Action, cur, false);
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(FwpmAction0)), sizeof(long)));

                // KeyInstance.Union
                Marshal.StructureToPtr(filterKeyInstance.Union, cur, false);
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(FwpmFilterUnion)), sizeof(long)));

                // KeyInstance.Context
                Marshal.WriteIntPtr(cur, IntPtr.Zero);
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(IntPtr)), sizeof(long)));

                // FilterId is stored as 64 bits by reinterpreting it as long; the Context slot
                // before it is always written as a zero pointer.
                Marshal.WriteInt64(cur, (long)filterKeyInstance.FilterId);
                cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(UInt64)), sizeof(long)));

                // KeyInstance.EffectiveWeight
                MarshalFwpValue0(cur, filterKeyInstance.EffectiveWeight);
            }
            else
                returnValue = IntPtr.Zero;

            return returnValue;
        }

        public Object MarshalNativeToManaged(IntPtr nativeData)
        {
            // Converting native data back to managed is not supported; every call throws.
            throw new System.NotImplementedException("Marshalling native to managed has not been implemented");
        }

        /// <summary>
        /// Writes one condition entry: the field key (16 bytes) at offset 0, the match type at
        /// offset 16, and the condition value at Pack(16, 8) + Pack(4, 8) = 16 + 8 = 24.
        /// FreeFwpmFilterCondition0 must skip exactly the same 24 bytes.
        /// </summary>
        private void MarshalFwpmFilterCondition0(IntPtr nativePointer, FwpmFilterCondition0 filterCondition)
        {
            IntPtr cur = nativePointer;
            Marshal.StructureToPtr(filterCondition.FieldKey, cur, false);
            cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(Guid)), sizeof(long)));
            Marshal.WriteInt32(cur, (int)filterCondition.MatchType);
            cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(uint)), sizeof(long)));
            MarshalFwpConditionValue0(cur, filterCondition.ConditionValue);
        }

        /// <summary>
        /// Mirrors the offsets of MarshalFwpmFilterCondition0; only the condition value can own
        /// allocations, so the key and match type are just skipped.
        /// </summary>
        private void FreeFwpmFilterCondition0(IntPtr nativePointer)
        {
            IntPtr cur = (IntPtr)((long)nativePointer + Pack(Marshal.SizeOf(typeof(Guid)), sizeof(long)));
            cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(uint)), sizeof(long)));
            FreeFwpConditionValue0(cur);
        }

        /// <summary>
        /// Writes a type tag at offset 0 and the payload at offset Pack(4, 8) = 8. Values of at
        /// most 4 bytes (8-, 16- and 32-bit integers, float) are stored inline; larger or variable
        /// data gets its own HGlobal allocation and only its pointer is stored.
        /// FreeFwpConditionValue0 decides what to free from the same tag, so each case here needs a
        /// matching case there. The Empty type has no case here and falls to the default, which
        /// throws.
        /// </summary>
        private void MarshalFwpConditionValue0(IntPtr nativePointer, FwpConditionValue0 value)
        {
            FloatBlob floatBlob;
            DoubleBlob doubleBlob;
            IntPtr scratchPtr;
            IntPtr cur = nativePointer;

            // DataType
            Marshal.WriteInt32(nativePointer, (int)value.DataType);
            cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(uint)), sizeof(long)));

            switch (value.DataType)
            {
                case FwpDataType.UINT8: // byte
                    Marshal.WriteByte(cur, (byte)value.DataObject);
                    break;
                case FwpDataType.UINT16: // UInt16
                    // DataObject must hold a boxed UInt16 exactly, since unboxing needs the exact
                    // type; the value is then reinterpreted as Int16 for WriteInt16, so 65535 is
                    // written as -1, which has the same two bytes.
                    Marshal.WriteInt16(cur, (Int16)(UInt16)value.DataObject);
                    break;
                case FwpDataType.UINT32: // UInt32
                    Marshal.WriteInt32(cur, (int)(uint)value.DataObject);
                    break;
                case FwpDataType.UINT64: // UInt64
                    // 64-bit values are not stored inline; they get an 8-byte allocation that
                    // FreeFwpConditionValue0 releases later.
                    scratchPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UInt64)));
                    Marshal.WriteInt64(scratchPtr, (Int64)(UInt64)value.DataObject);
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    break;
                case FwpDataType.INT8: // sbyte
                    // Casting sbyte to byte keeps the bits, so -1 is written as the byte 0xFF.
                    Marshal.WriteByte(cur, (byte)(sbyte)value.DataObject);
                    break;
                case FwpDataType.INT16: // Int16
                    Marshal.WriteInt16(cur, (short)value.DataObject);
                    break;
                case FwpDataType.INT32: // Int32
                    Marshal.WriteInt32(cur, (int)value.DataObject);
                    break;
                case FwpDataType.INT64: // Int64
                    scratchPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int64)));
                    Marshal.WriteInt64(scratchPtr, (long)value.DataObject);
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    break;
                case FwpDataType.Float: // float
                    floatBlob.float32 = (float)value.DataObject;
                    // The float wrapper writes its 4 bytes directly into the payload slot.
                    Marshal.StructureToPtr(floatBlob, cur, false);
                    break;
                case FwpDataType.Double: // Double
                    doubleBlob.double64 = (double)value.DataObject;
                    scratchPtr = Marshal.AllocHGlobal(Marshal.SizeOf(doubleBlob));
                    Marshal.StructureToPtr(doubleBlob, scratchPtr, false);
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    break;
                case FwpDataType.ByteArray16: // byte[]
                    // Exactly 16 bytes are copied, so the array must hold at least 16 elements;
                    // any beyond that are ignored.
                    scratchPtr = Marshal.AllocHGlobal(16);
                    Marshal.Copy((byte[])value.DataObject, 0, scratchPtr, 16);
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    break;
                case FwpDataType.ByteBlob: // FwpByteBlob
                    // ByteBlob, SecurityDescriptor and TokenAccessInformation all become a pointer
                    // to a separately allocated blob header, which in turn points to its own data
                    // buffer.
                    MarshalPointerToByteBlob(cur, (FwpByteBlob)value.DataObject);
                    break;
                case FwpDataType.SID: // Sid
                    MarshalPointerToSid(cur, (Sid)value.DataObject);
                    break;
                case FwpDataType.SecurityDescriptor: // FwpByteBlob
                    MarshalPointerToByteBlob(cur, (FwpByteBlob)value.DataObject);
                    break;
                case FwpDataType.TokenInformation:
                    FwpTokenInformation tokenInformation = (FwpTokenInformation)value.DataObject;
                    // Token information is built in its own block: the Sids count at offset 0, its
                    // array pointer at Pack(4, 8) = 8, the RestrictedSids count at 8 +
                    // Pack(pointer size, 8) = 16, and that array's pointer 8 bytes after the
                    // count. FreeFwpTokenInformation reads the same offsets.
                    scratchPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FwpTokenInformation)));
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    var scratchPtr2 = scratchPtr;

                    Marshal.WriteInt32(scratchPtr2, tokenInformation.Sids.Length);
                    scratchPtr2 = (IntPtr)((long)scratchPtr2 + Pack(Marshal.SizeOf(typeof(Int32)), sizeof(long)));
                    MarshalPointerToSidAndAttributesArray(scratchPtr2, tokenInformation.Sids);
                    scratchPtr2 = (IntPtr)((long)scratchPtr2 + Pack(Marshal.SizeOf(typeof(IntPtr)), sizeof(long)));

                    Marshal.WriteInt32(scratchPtr2, tokenInformation.RestrictedSids.Length);
                    scratchPtr2 = (IntPtr)((long)scratchPtr2 + Pack(Marshal.SizeOf(typeof(Int32)), sizeof(long)));
                    MarshalPointerToSidAndAttributesArray(scratchPtr2, tokenInformation.RestrictedSids);
                    break;
                case FwpDataType.TokenAccessInformation: // FwpByteBlob
                    MarshalPointerToByteBlob(cur, (FwpByteBlob)value.DataObject);
                    break;
                case FwpDataType.UnicodeString: // String
                    // StringToHGlobalUni allocates a null-terminated UTF-16 copy with HGlobal,
                    // which is why the free path can release it with FreeHGlobal.
                    scratchPtr = Marshal.StringToHGlobalUni((String)value.DataObject);
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    break;
                case FwpDataType.ByteArray6: // byte[]
                    // Same as the 16-byte case, but with exactly 6 bytes copied.
                    scratchPtr = Marshal.AllocHGlobal(6);
                    Marshal.Copy((byte[])value.DataObject, 0, scratchPtr, 6);
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    break;
                case FwpDataType.V4AddrMask: // FwpV4AddrAndMask
                    // Address-and-mask structures are copied into their own allocation, sized by
                    // their managed layout.
                    scratchPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FwpV4AddrAndMask)));
                    Marshal.StructureToPtr((FwpV4AddrAndMask)value.DataObject, scratchPtr, false);
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    break;
                case FwpDataType.V6AddrMask: // FwpV6AddrAndMask
                    scratchPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FwpV6AddrAndMask)));
                    Marshal.StructureToPtr((FwpV6AddrAndMask)value.DataObject, scratchPtr, false);
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    break;
                case FwpDataType.Range: // Range0
                    // The range block holds two FwpValue0 back to back: the low value at offset 0
                    // and the high value at Pack(offset, 8) past it, e.g. 12 bytes padded to 16 in
                    // a 64-bit process. Both go through MarshalFwpValue0, which has no case for
                    // address masks or nested ranges.
                    scratchPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FwpRange0)));
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    var scratchPtr3 = scratchPtr;

                    // FwpRange0.ValueLow
                    int offset = MarshalFwpValue0(scratchPtr3, ((FwpRange0)value.DataObject).ValueLow);
                    scratchPtr3 = (IntPtr)((long)scratchPtr3 + Pack(offset, sizeof(long)));

                    // FwpRange0.ValueHigh
                    MarshalFwpValue0(scratchPtr3, ((FwpRange0)value.DataObject).ValueHigh);
                    break;
                default:
                    throw new NotSupportedException("Marshaling of this FwpConditionValue0 data type is not supported");
            }
        }

        /// <summary>
        /// Reads the tag written by MarshalFwpConditionValue0 and frees whatever that type
        /// allocated; inline kinds free nothing, and unknown tags throw.
        /// </summary>
        private void FreeFwpConditionValue0(IntPtr nativePointer)
        {
            FwpDataType dataType;
            IntPtr scratchPtr;
            var cur = nativePointer;

            // The tag is read back as 32 bits, matching the WriteInt32 that stored it.
            dataType = (FwpDataType)(uint)Marshal.ReadInt32(cur);
            // The payload slot is at Pack(4, 8) = 8, the offset the marshal side used.
            cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(uint)), sizeof(long)));

            switch (dataType)
            {
                case FwpDataType.Empty:
                    break;
                case FwpDataType.UINT8:
                    break;
                case FwpDataType.UINT16: // UInt16
                    break;
                case FwpDataType.UINT32: // UInt32
                    break;
                case FwpDataType.UINT64: // UInt64
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.INT8: // sbyte
                    break;
                case FwpDataType.INT16: // Int16
                    break;
                case FwpDataType.INT32: // Int32
                    break;
                case FwpDataType.INT64: // Int64
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.Float: // float
                    break;
                case FwpDataType.Double: // Double
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.ByteArray16: // byte[]
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.ByteBlob: // FwpByteBlob
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    // The data buffer is freed before the header, because the buffer's pointer is
                    // read out of that header.
                    FreeByteBlob(scratchPtr);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.SID: // Sid
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    // Only the Sid allocation itself is freed; MarshalPointerToSid made no other
                    // allocations.
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.SecurityDescriptor: // FwpByteBlob
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    FreeByteBlob(scratchPtr);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.TokenInformation:
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    // The two SID arrays inside the token block are freed before the block that
                    // holds their pointers.
                    FreeFwpTokenInformation(scratchPtr);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.TokenAccessInformation: // FwpByteBlob
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    FreeByteBlob(scratchPtr);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.UnicodeString: // String
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.ByteArray6: // byte[]
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.V4AddrMask: // FwpV4AddrAndMask
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.V6AddrMask: // FwpV6AddrAndMask
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.Range: // Range0
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    var scratchPtr3 = scratchPtr;
                    // FwpRange0.ValueLow
                    int offset = FreeFwpValue0(scratchPtr3);
                    // The step past the low value uses the size FreeFwpValue0 reports, which is
                    // where MarshalFwpConditionValue0 placed the high value.
                    scratchPtr3 = (IntPtr)((long)scratchPtr3 + Pack(offset, sizeof(long)));
                    FreeFwpValue0(scratchPtr3);
                    // The range block is released after both values, because the values sit inside
                    // it.
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                default:
                    throw new NotSupportedException("Marshaling of this FwpValue0 data type is not supported");
            }
        }

        /// <summary>
        /// Marshal the managed FwpValue0 class to a native FwpValue0, and allocate memory.
        /// </summary>
        /// <param name="nativePointer">a native pointer to the first field in the native structure</param>
        /// <param name="value">the managed FwpValue0 to be marshaled</param>
        /// <returns>the offset to the next valid field in the native structure</returns>
        private int MarshalFwpValue0(IntPtr nativePointer, FwpValue0 value)
        {
            // Follows the same inline-or-pointer rules as MarshalFwpConditionValue0, but Empty is
            // accepted (tag only), while address masks and ranges have no case and throw. The
            // returned size is 4 + pointer size for every type, e.g. 4 + 8 = 12 in a 64-bit
            // process, measured before padding; callers pass it through Pack to reach the next
            // field.
            FloatBlob floatBlob;
            DoubleBlob doubleBlob;
            IntPtr scratchPtr;
            IntPtr cur = nativePointer;

            // Set DataType
            Marshal.WriteInt32(cur, (int)value.DataType);
            // The size count starts from the unpadded 4-byte tag, while the write cursor moves by
            // the padded Pack(4, 8) = 8.
            int retValue = Marshal.SizeOf(typeof(Int32));
            cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(Int32)), sizeof(long)));

            switch (value.DataType)
            {
                case FwpDataType.Empty:
                    // Empty writes only the tag; the payload slot is left as it was.
                    break;
                case FwpDataType.UINT8: // byte
                    Marshal.WriteByte(cur, (byte)value.DataObject);
                    break;
                case FwpDataType.UINT16: // UInt16
                    Marshal.WriteInt16(cur, (Int16)(UInt16)value.DataObject);
                    break;
                case FwpDataType.UINT32: // UInt32
                    Marshal.WriteInt32(cur, (int)(uint)value.DataObject);
                    break;
                case FwpDataType.UINT64: // UInt64
                    scratchPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UInt64)));
                    Marshal.WriteInt64(scratchPtr, (Int64)(UInt64)value.DataObject);
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    break;
                case FwpDataType.INT8: // sbyte
                    Marshal.WriteByte(cur, (byte)(sbyte)value.DataObject);
                    break;
                case FwpDataType.INT16: // Int16
                    Marshal.WriteInt16(cur, (short)value.DataObject);
                    break;
                case FwpDataType.INT32: // Int32
                    Marshal.WriteInt32(cur, (int)value.DataObject);
                    break;
                case FwpDataType.INT64: // Int64
                    scratchPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int64)));
                    Marshal.WriteInt64(scratchPtr, (long)value.DataObject);
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    break;
                case FwpDataType.Float: // float
                    floatBlob.float32 = (float)value.DataObject;
                    Marshal.StructureToPtr(floatBlob, cur, false);
                    break;
                case FwpDataType.Double: // Double
                    doubleBlob.double64 = (double)value.DataObject;
                    scratchPtr = Marshal.AllocHGlobal(Marshal.SizeOf(doubleBlob));
                    Marshal.StructureToPtr(doubleBlob, scratchPtr, false);
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    break;
                case FwpDataType.ByteArray16: // byte[]
                    scratchPtr = Marshal.AllocHGlobal(16);
                    Marshal.Copy((byte[])value.DataObject, 0, scratchPtr, 16);
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    break;
                case FwpDataType.ByteBlob: // FwpByteBlob
                    MarshalPointerToByteBlob(cur, (FwpByteBlob)value.DataObject);
                    break;
                case FwpDataType.SID: // Sid
                    MarshalPointerToSid(cur, (Sid)value.DataObject);
                    break;
                case FwpDataType.SecurityDescriptor: // FwpByteBlob
                    MarshalPointerToByteBlob(cur, (FwpByteBlob)value.DataObject);
                    break;
                case FwpDataType.TokenInformation:
                    FwpTokenInformation tokenInformation = (FwpTokenInformation)value.DataObject;
                    scratchPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FwpTokenInformation)));
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    var scratchPtr2 = scratchPtr;

                    Marshal.WriteInt32(scratchPtr2, tokenInformation.Sids.Length);
                    scratchPtr2 = (IntPtr)((long)scratchPtr2 + Pack(Marshal.SizeOf(typeof(Int32)), sizeof(long)));
                    MarshalPointerToSidAndAttributesArray(scratchPtr2, tokenInformation.Sids);
                    scratchPtr2 = (IntPtr)((long)scratchPtr2 + Pack(Marshal.SizeOf(typeof(IntPtr)), sizeof(long)));

                    Marshal.WriteInt32(scratchPtr2, tokenInformation.RestrictedSids.Length);
                    scratchPtr2 = (IntPtr)((long)scratchPtr2 + Pack(Marshal.SizeOf(typeof(Int32)), sizeof(long)));
                    MarshalPointerToSidAndAttributesArray(scratchPtr2, tokenInformation.RestrictedSids);
                    break;
                case FwpDataType.TokenAccessInformation: // FwpByteBlob
                    MarshalPointerToByteBlob(cur, (FwpByteBlob)value.DataObject);
                    break;
                case FwpDataType.UnicodeString: // String
                    scratchPtr = Marshal.StringToHGlobalUni((String)value.DataObject);
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    break;
                case FwpDataType.ByteArray6: // byte[]
                    scratchPtr = Marshal.AllocHGlobal(6);
                    Marshal.Copy((byte[])value.DataObject, 0, scratchPtr, 6);
                    Marshal.WriteIntPtr(cur, scratchPtr);
                    break;
                default:
                    throw new NotSupportedException("Marshaling of this FwpValue0 data type is not supported");
            }

            // Every payload is counted as one pointer-sized slot, the widest thing this method
            // writes there, whether inline or as a pointer.
            retValue += Marshal.SizeOf(typeof(IntPtr));
            return retValue;
        }

        /// <summary>
        /// Free memory for a FwpValue native for items created in MarshalFwpValue0();
        /// </summary>
        /// <param name="nativePointer">the FwpValue0</param>
        /// <returns>the offset past the FwpValue0</returns>
        private int FreeFwpValue0(IntPtr nativePointer)
        {
            FwpDataType dataType;
            IntPtr scratchPtr;
            // Here the field positions come from Marshal.OffsetOf on the managed FwpValue0 layout
            // (fields dataType and dataObject) instead of from Pack.
            IntPtr cur = (IntPtr)((long)nativePointer + (long)Marshal.OffsetOf(typeof(FwpValue0), "dataType"));
            dataType = (FwpDataType)(uint)Marshal.ReadInt32(cur);
            // The returned size, 4 + pointer size, equals the size MarshalFwpValue0 returns, so
            // callers step over a freed value just as they stepped over the written one.
            int retValue = Marshal.SizeOf(typeof(uint));

            cur = (IntPtr)((long)nativePointer + (long)Marshal.OffsetOf(typeof(FwpValue0), "dataObject"));

            // Only kinds that MarshalFwpValue0 stored behind a pointer release memory; the others
            // have nothing to free.
            switch (dataType)
            {
                case FwpDataType.Empty:
                    break;
                case FwpDataType.UINT8:
                    break;
                case FwpDataType.UINT16: // UInt16
                    break;
                case FwpDataType.UINT32: // UInt32
                    break;
                case FwpDataType.UINT64: // UInt64
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.INT8: // sbyte
                    break;
                case FwpDataType.INT16: // Int16
                    break;
                case FwpDataType.INT32: // Int32
                    break;
                case FwpDataType.INT64: // Int64
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.Float: // float
                    break;
                case FwpDataType.Double: // Double
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.ByteArray16: // byte[]
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.ByteBlob: // FwpByteBlob
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    // The buffer is freed before the header, because the buffer's pointer is read
                    // from the header.
                    FreeByteBlob(scratchPtr);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.SID: // Sid
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.SecurityDescriptor: // FwpByteBlob
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    FreeByteBlob(scratchPtr);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.TokenInformation:
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    FreeFwpTokenInformation(scratchPtr);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.TokenAccessInformation: // FwpByteBlob
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    FreeByteBlob(scratchPtr);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.UnicodeString: // String
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                case FwpDataType.ByteArray6: // byte[]
                    scratchPtr = Marshal.ReadIntPtr(cur);
                    Marshal.FreeHGlobal(scratchPtr);
                    break;
                default:
                    throw new NotSupportedException("Marshaling of this FwpValue0 data type is not supported");
            }

            retValue += Marshal.SizeOf(typeof(IntPtr));
            return retValue;
        }

        /// <summary>
        /// Allocates a header sized by the managed FwpByteBlob layout, fills it through
        /// MarshalByteBlob, and stores the header's pointer in the slot. This makes two
        /// allocations, and the free paths release both.
        /// </summary>
        private void MarshalPointerToByteBlob(IntPtr nativePointer, FwpByteBlob value)
        {
            IntPtr scratchPtr = Marshal.AllocHGlobal(Marshal.SizeOf(value));
            MarshalByteBlob(scratchPtr, value);
            Marshal.WriteIntPtr(nativePointer, scratchPtr);
        }

        private void MarshalByteBlob(IntPtr nativePointer, FwpByteBlob value)
        {
            IntPtr cur;
            IntPtr scratchPtr;
            // value.Data must not be null; the new buffer receives a byte-by-byte copy of it.
            scratchPtr = cur = Marshal.AllocHGlobal(value.Data.Length * Marshal.SizeOf(typeof(byte)));
            IntPtr scratchPtr2;

            for (int i = 0; i < value.Data.Length; i++)
            {
                Marshal.WriteByte(cur, value.Data[i]);
                cur = (IntPtr)((long)cur + Marshal.SizeOf(typeof(byte)));
            }

            // The header is written after the copy, using the buffer start kept in scratchPtr
            // rather than the advanced cursor: the length goes at offset 0 and the pointer at
            // Pack(4, 8) = 8.
            scratchPtr2 = nativePointer;
            Marshal.WriteInt32(scratchPtr2, value.Data.Length);
            scratchPtr2 = (IntPtr)((long)scratchPtr2 + Pack(Marshal.SizeOf(typeof(uint)), sizeof(long)));
            Marshal.WriteIntPtr(scratchPtr2, scratchPtr);
        }

        private void FreeByteBlob(IntPtr nativePointer)
        {
            IntPtr scratchPtr;
            // Frees only the data buffer whose pointer sits at offset 8 of the header; the header
            // itself is freed by the caller or, for inline ProviderData, together with the filter
            // block.
            IntPtr cur = (IntPtr)((long)nativePointer + Pack(Marshal.SizeOf(typeof(uint)), sizeof(long)));
            scratchPtr = Marshal.ReadIntPtr(cur);
            Marshal.FreeHGlobal(scratchPtr);
        }

        /// <summary>
        /// Walks the token block laid out by the two value marshalers: for each of the two SID
        /// arrays it reads the count and pointer, frees each entry's SID and then the array. The
        /// token block itself is freed by the caller.
        /// </summary>
        private void FreeFwpTokenInformation(IntPtr nativePointer)
        {
            IntPtr scratchPtr;
            IntPtr cur = nativePointer;

            // Free FwpTokenInformation.sids;
            int num = Marshal.ReadInt32(cur);
            cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(Int32)), sizeof(long)));
            scratchPtr = Marshal.ReadIntPtr(cur);
            // The entries are freed before the array, because their SID pointers are read from it.
            FreeSidAndAttributesArray(scratchPtr, num);
            Marshal.FreeHGlobal(scratchPtr);
            cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(IntPtr)), sizeof(long)));

            // Free FwpTokenInformation.restrictedSids
            num = Marshal.ReadInt32(cur);
            cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(Int32)), sizeof(long)));
            scratchPtr = Marshal.ReadIntPtr(cur);
            FreeSidAndAttributesArray(scratchPtr, num);
            Marshal.FreeHGlobal(scratchPtr);
        }

        /// <summary>
        /// Allocates the array and stores its start in the slot first, since the loop then advances
        /// sidsArray. Each entry is filled at a stride of the managed SidAndAttributes size, the
        /// stride FreeSidAndAttributesArray also uses.
        /// </summary>
        private void MarshalPointerToSidAndAttributesArray(IntPtr nativePointer, SidAndAttributes[] value)
        {
            IntPtr sidsArray;
            sidsArray = Marshal.AllocHGlobal(value.Length * Marshal.SizeOf(typeof(SidAndAttributes)));
            Marshal.WriteIntPtr(nativePointer, sidsArray);
            for (int i = 0; i < value.Length; i++)
            {
                MarshalSidAndAttributes(sidsArray, value[i]);
                sidsArray = (IntPtr)((long)sidsArray + Marshal.SizeOf(typeof(SidAndAttributes)));
            }
        }

        /// <summary>
        /// Frees the SID owned by each of the length entries; the array block itself is left to the
        /// caller.
        /// </summary>
        private void FreeSidAndAttributesArray(IntPtr nativePointer, int length)
        {
            for (int i = 0; i < length; i++)
            {
                FreeSidAndAttributes(nativePointer);
                nativePointer = (IntPtr)((long)nativePointer + Marshal.SizeOf(typeof(SidAndAttributes)));
            }
        }

        private void MarshalSidAndAttributes(IntPtr nativePointer, SidAndAttributes value)
        {
            // Entry layout: the SID pointer at offset 0 and the attributes as 32 bits at
            // Pack(pointer size, 8), which is 8 + 0 = 8 in a 64-bit process and 4 + 4 = 8 in a
            // 32-bit one.
            IntPtr cur = nativePointer;
            MarshalPointerToSid(cur, value.Sid);
            cur = (IntPtr)((long)cur + Pack(Marshal.SizeOf(typeof(IntPtr)), sizeof(long)));
            Marshal.WriteInt32(cur, (int)value.Attributes);
        }

        private void FreeSidAndAttributes(IntPtr nativePointer)
        {
            IntPtr scratchPtr;
            // An entry owns only the SID allocation made by MarshalPointerToSid.
            scratchPtr = Marshal.ReadIntPtr(nativePointer);
            Marshal.FreeHGlobal(scratchPtr);
        }

        private void MarshalPointerToSid(IntPtr nativePointer, Sid value)
        {
            IntPtr scratchPtr;
            // The Sid is copied with StructureToPtr into an allocation of its managed marshaled
            // size, and only the pointer goes into the slot.
            scratchPtr = Marshal.AllocHGlobal(Marshal.SizeOf(value));
            Marshal.StructureToPtr(value, scratchPtr, false);
            Marshal.WriteIntPtr(nativePointer, scratchPtr);
        }

        /// <summary>
        /// Pack the data in the native structure
        /// </summary>
        /// <param name="size">The size that the variable is.</param>
        /// <param name="pack">the byte alignment to pack</param>
        /// <returns>the offset to the next alignment</returns>
        private long Pack(int size, int pack)
        {
            // Adds size % pack to size: with pack 8, a 4-byte field becomes 4 + 4 = 8, a 16-byte
            // Guid stays 16 + 0 = 16, and a 12-byte value becomes 12 + 4 = 16. Most field steps on
            // both the writing and the freeing side go through this, which keeps the two sides on
            // the same addresses.
            size += (size % pack);
            return size;
        }
    }
}
