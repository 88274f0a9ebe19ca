/*
 * Managed copies of the service configuration structures, and two custom marshalers that move them
 * to and from native memory. Buffers filled by the system are read field by field by each class's
 * MarshalToObject; the string pointers are copied into managed strings, so the buffer only has to
 * stay alive during that call. FailureActionMarshaler and DoubleNullStringMarshaler allocate
 * native blocks in MarshalManagedToNative and free them in CleanUpNativeData. ServiceConfiguration
 * reads its dependency list through DoubleNullStringMarshaler.ReadList.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IBM.Selnetec.Interop
{
    /// <summary>Tag of a service in its load-order group (LPDWORD; null when no group is set).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class ServiceTag
    {
        /// <summary>
        /// Sequential layout with this single uint matches the DWORD that the LPDWORD points to;
        /// because it is a class, it is passed by reference.
        /// </summary>
        private uint id;

        public ServiceTag() { }

        public ServiceTag(uint _id)
        {
            id = _id;
        }

        public uint Id
        {
            get { return id; }
        }
    }

    /// <summary>QUERY_SERVICE_CONFIGW read from the buffer QueryServiceConfigW filled.</summary>
    public class ServiceConfiguration
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct QueryServiceConfigW
        {
            public uint ServiceType;
            public uint StartType;
            public uint ErrorControl;
            public IntPtr BinaryPathName;
            public IntPtr LoadOrderGroup;
            public uint TagId;
            public IntPtr Dependencies;
            public IntPtr ServiceStartName;
            public IntPtr DisplayName;
        }

        public ServiceKind ServiceKind;
        public StartType StartType;
        public ErrorControl ErrorControl;
        public string BinaryPath;
        public string LoadOrderGroup;
        public uint Tag;
        public string[] Dependencies;
        public string AccountName;
        public string DisplayName;

        public void MarshalToObject(IntPtr buffer)
        {
            // PtrToStructure copies only the fixed part; the IntPtr fields still point into the
            // caller's buffer until the strings below are copied out.
            QueryServiceConfigW config = (QueryServiceConfigW)Marshal.PtrToStructure(buffer, typeof(QueryServiceConfigW));
            // The casts keep the raw numbers even where an enum has no named member for them.
            ServiceKind = (ServiceKind)config.ServiceType;
            StartType = (StartType)config.StartType;
            ErrorControl = (ErrorControl)config.ErrorControl;
            BinaryPath = Marshal.PtrToStringUni(config.BinaryPathName);
            LoadOrderGroup = Marshal.PtrToStringUni(config.LoadOrderGroup);
            Tag = config.TagId;
            // The dependencies are a double-null-terminated list, so a NULL pointer and an empty
            // list both give an empty array.
            Dependencies = DoubleNullStringMarshaler.ReadList(config.Dependencies);
            AccountName = Marshal.PtrToStringUni(config.ServiceStartName);
            DisplayName = Marshal.PtrToStringUni(config.DisplayName);
        }
    }

    /// <summary>SERVICE_DESCRIPTIONW.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class ServiceDescription
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        private string description;

        public ServiceDescription() { }

        public ServiceDescription(string _description)
        {
            description = _description;
        }

        public string Description
        {
            get { return description; }
        }

        public void MarshalToObject(IntPtr buffer)
        {
            // The structure's only field is a string pointer, so the pointer is read first and
            // then the text it points to.
            description = Marshal.PtrToStringUni(Marshal.ReadIntPtr(buffer));
        }
    }

    /// <summary>SERVICE_DELAYED_AUTO_START_INFO.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class ServiceDelayedStart
    {
        /// <summary>
        /// UnmanagedType.Bool is the 4-byte Win32 BOOL, which is why MarshalToObject reads an Int32
        /// and treats any non-zero value as true.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        private bool delayedStart;

        public ServiceDelayedStart() { }

        public ServiceDelayedStart(bool _delayedStart)
        {
            delayedStart = _delayedStart;
        }

        public bool DelayedStart
        {
            get { return delayedStart; }
        }

        public void MarshalToObject(IntPtr buffer)
        {
            delayedStart = Marshal.ReadInt32(buffer) != 0;
        }
    }

    /// <summary>SC_ACTION: what to do on a failure, after a delay in milliseconds.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ServiceAction
    {
        public ServiceActionType Type;
        public uint Delay;

        public ServiceAction(ServiceActionType _type, uint _delay)
        {
            Type = _type;
            Delay = _delay;
        }
    }

    /// <summary>SERVICE_FAILURE_ACTIONSW, marshaled by FailureActionMarshaler.</summary>
    public class ServiceFailureAction
    {
        // dwResetPeriod, lpRebootMsg, lpCommand, cActions, lpsaActions with natural alignment
        internal static readonly int OffsetRebootMessage = IntPtr.Size;
        /// <summary>
        /// With natural alignment, on 64-bit the offsets are 8, 16, 24 and 32 and the size is 40,
        /// with padding after the two DWORDs; on 32-bit they are 4, 8, 12 and 16 and the size is
        /// 20.
        /// </summary>
        internal static readonly int OffsetCommand = 2 * IntPtr.Size;
        internal static readonly int OffsetCount = 3 * IntPtr.Size;
        internal static readonly int OffsetActions = 4 * IntPtr.Size;
        internal static readonly int NativeSize = 5 * IntPtr.Size;

        public uint ResetPeriod;
        public string RebootMessage;
        public string Command;
        public ServiceAction[] Actions;

        public ServiceFailureAction() { }

        public ServiceFailureAction(uint resetPeriod, string rebootMessage, string command, ServiceAction[] actions)
        {
            ResetPeriod = resetPeriod;
            RebootMessage = rebootMessage;
            Command = command;
            Actions = actions;
        }

        public void MarshalToObject(IntPtr buffer)
        {
            ResetPeriod = (uint)Marshal.ReadInt32(buffer);
            RebootMessage = Marshal.PtrToStringUni(Marshal.ReadIntPtr(buffer + OffsetRebootMessage));
            Command = Marshal.PtrToStringUni(Marshal.ReadIntPtr(buffer + OffsetCommand));
            // cActions is a DWORD, so only 4 bytes are read even where its slot is pointer-sized.
            int count = Marshal.ReadInt32(buffer + OffsetCount);
            IntPtr actions = Marshal.ReadIntPtr(buffer + OffsetActions);
            Actions = new ServiceAction[count];
            // Marshal.SizeOf gives the stride between SC_ACTION entries; a count of 0 leaves
            // Actions empty without reading the pointer.
            int size = Marshal.SizeOf(typeof(ServiceAction));
            for (int i = 0; i < count; i++)
                Actions[i] = (ServiceAction)Marshal.PtrToStructure(actions + i * size, typeof(ServiceAction));
        }
    }

    /// <summary>Writes a ServiceFailureAction as SERVICE_FAILURE_ACTIONSW for ChangeServiceConfig2W.</summary>
    public class FailureActionMarshaler : ICustomMarshaler
    {
        public static ICustomMarshaler GetInstance(string cookie)
        {
            return new FailureActionMarshaler();
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            ServiceFailureAction failure = managedObj as ServiceFailureAction;
            // Any object that is not a ServiceFailureAction is passed as NULL, and
            // CleanUpNativeData then has nothing to free.
            if (failure == null)
                return IntPtr.Zero;
            IntPtr native = Marshal.AllocHGlobal(ServiceFailureAction.NativeSize);
            ServiceAction[] actions = failure.Actions ?? new ServiceAction[0];
            int size = Marshal.SizeOf(typeof(ServiceAction));
            // Null or empty Actions give a zero count and a NULL array pointer instead of a
            // zero-length allocation.
            IntPtr actionBuffer = actions.Length == 0 ? IntPtr.Zero : Marshal.AllocHGlobal(actions.Length * size);
            for (int i = 0; i < actions.Length; i++)
                Marshal.StructureToPtr(actions[i], actionBuffer + i * size, false);
            // The first 8 bytes are cleared so the padding after dwResetPeriod on 64-bit is zero;
            // on 32-bit the reboot message slot that is also cleared is overwritten on the next
            // lines.
            Marshal.WriteInt64(native, 0);
            Marshal.WriteInt32(native, (int)failure.ResetPeriod);
            Marshal.WriteIntPtr(native + ServiceFailureAction.OffsetRebootMessage, failure.RebootMessage == null ? IntPtr.Zero : Marshal.StringToHGlobalUni(failure.RebootMessage));
            Marshal.WriteIntPtr(native + ServiceFailureAction.OffsetCommand, failure.Command == null ? IntPtr.Zero : Marshal.StringToHGlobalUni(failure.Command));
            // The whole pointer-sized slot is cleared first so the padding after the 4-byte count
            // is zero on 64-bit.
            Marshal.WriteIntPtr(native + ServiceFailureAction.OffsetCount, IntPtr.Zero);
            Marshal.WriteInt32(native + ServiceFailureAction.OffsetCount, actions.Length);
            // CleanUpNativeData reads these pointers back to free them, so every block allocated
            // here is reachable from the native structure.
            Marshal.WriteIntPtr(native + ServiceFailureAction.OffsetActions, actionBuffer);
            return native;
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
                return;
            // FreeHGlobal accepts IntPtr.Zero, so null strings and an empty action list need no
            // separate checks.
            Marshal.FreeHGlobal(Marshal.ReadIntPtr(pNativeData + ServiceFailureAction.OffsetRebootMessage));
            Marshal.FreeHGlobal(Marshal.ReadIntPtr(pNativeData + ServiceFailureAction.OffsetCommand));
            Marshal.FreeHGlobal(Marshal.ReadIntPtr(pNativeData + ServiceFailureAction.OffsetActions));
            Marshal.FreeHGlobal(pNativeData);
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            ServiceFailureAction failure = new ServiceFailureAction();
            // The same offsets are used for reading and writing, so native data written by
            // MarshalManagedToNative reads back to the same values.
            failure.MarshalToObject(pNativeData);
            return failure;
        }

        public void CleanUpManagedData(object managedObj) { }

        public int GetNativeDataSize()
        {
            // The structure holds only the fixed-size part; the strings and actions are separate
            // blocks reached through its pointers.
            return ServiceFailureAction.NativeSize;
        }
    }

    /// <summary>SERVICE_STATUS_PROCESS; only the process id is kept.</summary>
    public class ServiceStatusProcess
    {
        private uint processId;

        public uint ProcessId
        {
            get { return processId; }
        }

        /// <summary>
        /// For example, dwProcessId is the eighth DWORD, so it sits at 7 × 4 = 28 bytes from the
        /// start.
        /// </summary>
        public void MarshalToObject(IntPtr buffer)
        {
            // dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode,
            // dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint, dwProcessId, dwServiceFlags
            processId = (uint)Marshal.ReadInt32(buffer, 7 * 4);
        }
    }

    /// <summary>
    /// Marshals a string array as a double-null-terminated UTF-16 list ("a\0b\0\0"); a null array
    /// marshals as NULL.
    /// </summary>
    public class DoubleNullStringMarshaler : ICustomMarshaler
    {
        public static ICustomMarshaler GetInstance(string cookie)
        {
            return new DoubleNullStringMarshaler();
        }

        internal static string[] ReadList(IntPtr list)
        {
            List<string> items = new List<string>();
            if (list != IntPtr.Zero)
            {
                IntPtr cur = list;
                string item;
                // An empty string marks the second terminator, so the loop stops at the double
                // null.
                while ((item = Marshal.PtrToStringUni(cur)).Length > 0)
                {
                    items.Add(item);
                    // Moves past the characters and their terminator at 2 bytes per UTF-16
                    // character; for "a\0bc\0\0" it reads "a", moves 4 bytes, reads "bc", moves 6
                    // bytes and then finds the empty string.
                    cur += (item.Length + 1) * 2;
                }
            }
            return items.ToArray();
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            string[] items = managedObj as string[];
            if (items == null)
                return IntPtr.Zero;
            // StringToHGlobalUni adds one more terminating null, so {"a","b"} becomes "a\0b\0"
            // plus that null, and an empty array becomes two nulls, an empty list.
            string joined = items.Length == 0 ? "\0" : string.Join("\0", items) + "\0";
            return Marshal.StringToHGlobalUni(joined);
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return ReadList(pNativeData);
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData != IntPtr.Zero)
                Marshal.FreeHGlobal(pNativeData);
        }

        public void CleanUpManagedData(object managedObj) { }

        public int GetNativeDataSize()
        {
            // -1 is the ICustomMarshaler value for data that is not a fixed-size value type.
            return -1;
        }
    }
}
