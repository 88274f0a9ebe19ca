/*
 * Declares platform-invoke entry points into Windows system libraries and the constants their
 * results are compared against. The areas covered are window messaging, shell change notification,
 * system and service control, LSA account rights, failover clustering, token privileges, Windows
 * Filtering Platform, network user management and the registry. Most imports are called directly.
 * A few private imports are wrapped by managed methods that size unmanaged buffers, copy results
 * into managed objects and turn failures into Win32Exception. The wrappers report failure either
 * from the thread's last error, for imports declared with SetLastError, or from the status code
 * the function returns.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace IBM.Selnetec.Interop
{
    /// <summary>
    /// Static holder for the imports and wrappers. Each member is a static declaration or a
    /// standalone wrapper, so no instance state is shared between calls.
    /// </summary>
    internal class Win32
    {
        /// <summary>
        /// Standard values for broadcasting a setting-change message to all top-level windows
        /// through SendMessageA or SendMessageW.
        /// </summary>
        public const uint HWND_BROADCAST = 0xFFFF;
        public const uint WM_SETTINGCHANGE = 0x001A;

        /// <summary>
        /// Event identifiers for the eventId argument of SHChangeNotify. Each single event occupies
        /// its own bit, so events can be combined with bitwise OR.
        /// </summary>
        public const int SHCNE_RENAMEITEM = 0x00000001;
        public const int SHCNE_CREATE = 0x00000002;
        public const int SHCNE_DELETE = 0x00000004;
        public const int SHCNE_MKDIR = 0x00000008;
        public const int SHCNE_RMDIR = 0x00000010;
        public const int SHCNE_MEDIAINSERTED = 0x00000020;
        public const int SHCNE_MEDIAREMOVED = 0x00000040;
        public const int SHCNE_DRIVEREMOVED = 0x00000080;
        public const int SHCNE_DRIVEADD = 0x00000100;
        public const int SHCNE_NETSHARE = 0x00000200;
        public const int SHCNE_NETUNSHARE = 0x00000400;
        public const int SHCNE_ATTRIBUTES = 0x00000800;
        public const int SHCNE_UPDATEDIR = 0x00001000;
        public const int SHCNE_UPDATEITEM = 0x00002000;
        public const int SHCNE_SERVERDISCONNECT = 0x00004000;
        public const int SHCNE_UPDATEIMAGE = 0x00008000;
        public const int SHCNE_DRIVEADDGUI = 0x00010000;
        public const int SHCNE_RENAMEFOLDER = 0x00020000;
        public const int SHCNE_FREESPACE = 0x00040000;
        public const int SHCNE_ASSOCCHANGED = 0x08000000;
        /// <summary>
        /// SHCNE_DISKEVENTS, SHCNE_GLOBALEVENTS and SHCNE_ALLEVENTS are ready-made combinations of
        /// the single-bit events above, not separate events.
        /// </summary>
        public const int SHCNE_DISKEVENTS = 0x0002381F;
        public const int SHCNE_GLOBALEVENTS = 0x0C0581E0;
        public const int SHCNE_ALLEVENTS = 0x7fffffff;
        /// <summary>
        /// 0x80000000 exceeds int.MaxValue, so the value is cast inside unchecked to keep the bit
        /// pattern as a negative int instead of failing to compile.
        /// </summary>
        public const int SHCNE_INTERRUPT = unchecked ((int)0x80000000);

        /// <summary>
        /// 0xFFFFFFFF is uint.MaxValue, which is why the constant is typed uint rather than int.
        /// </summary>
        public const uint MAX_PREFERRED_LENGTH = 0xFFFFFFFF;

        /// <summary>
        /// Win32 error codes compared against last-error values and returned statuses. The query
        /// wrappers below rely on ERROR_INSUFFICIENT_BUFFER to tell a size probe apart from a real
        /// failure.
        /// </summary>
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_INSUFFICIENT_BUFFER = 122;
        public const int ERROR_MORE_DATA = 234;
        public const int ERROR_IO_PENDING = 997;
        public const int ERROR_OBJECT_ALREADY_EXISTS = 5010;
        public const int ERROR_SERVICE_DOES_NOT_EXIST = 1060;
        public const int ERROR_SERVICE_EXISTS = 1073;
        public const int ERROR_NO_TOKEN = 1008;
        public const int ERROR_NOT_FOUND = 1168;
        public const int ERROR_FILE_NOT_FOUND = 2;
        public const int ERROR_DEPENDENCY_NOT_FOUND = 5002;

        /// <summary>
        /// Network management status codes, returned directly by the NetApi32 functions rather than
        /// through the last error.
        /// </summary>
        public const int NERR_DCNotFound = 2453;
        public const int NERR_UserNotFound = 2221;

        /// <summary>
        /// HRESULT-style codes with the high bit set, returned as int by the Fwpm imports. Each
        /// needs an unchecked cast because its value is above int.MaxValue.
        /// </summary>
        public const int FWP_E_ALREADY_EXISTS = unchecked ((int)0x80320009);
        public const int FWP_E_CALLOUT_NOT_FOUND = unchecked ((int)0x80320001);
        public const int FWP_E_FILTER_NOT_FOUND = unchecked ((int)0x80320003);
        public const int FWP_E_SUBLAYER_NOT_FOUND = unchecked ((int)0x80320007);
        public const int FWP_E_PROVIDER_NOT_FOUND = unchecked ((int)0x80320005);

        /// <summary>
        /// Zero success code for functions that return an HRESULT-style int.
        /// </summary>
        public const int S_OK = 0x0;

        public const int INFOTIPSIZE = 0x400; // 1024

        /// <summary>
        /// Name of the active service control manager database, in the form OpenSCManagerW accepts
        /// for its databaseName argument.
        /// </summary>
        private const string SERVICES_ACTIVE_DATABASE = "ServicesActive";

        /// <summary>
        /// LPStr converts the managed string to an ANSI copy for this A variant. The W variant
        /// below passes UTF-16 instead.
        /// </summary>
        [DllImport("User32.dll", SetLastError = true)]
        internal static extern IntPtr SendMessageA(WindowHandle hWnd, uint msg, ushort wParam, [MarshalAs(UnmanagedType.LPStr)] string lParam);

        [DllImport("User32.dll", SetLastError = true)]
        internal static extern IntPtr SendMessageW(WindowHandle hWnd, uint msg, ushort wParam, [MarshalAs(UnmanagedType.LPWStr)] string lParam);

        /// <summary>
        /// Declared without SetLastError, so failures cannot be read back afterwards. Both item
        /// lists go through the custom marshaler named in MarshalType, which the runtime resolves
        /// by that full type name at call time, so renaming or moving that type breaks this call
        /// only when it runs.
        /// </summary>
        [DllImport("Shell32.dll")]
        internal static extern void SHChangeNotify(int eventId, ShellFlags flags, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IBM.Selnetec.Interop.ItemIdListMarshaler")] ShellItemIdList item1, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IBM.Selnetec.Interop.ItemIdListMarshaler")] ShellItemIdList item2);

        /// <summary>
        /// size is in/out. It carries the StringBuilder capacity in characters in and the count the
        /// API reports out, so the caller must set it to the builder's capacity before the call.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        internal static extern bool GetComputerNameExW(ComputerNameFormat cnf, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref uint size);

        [DllImport("Kernel32.dll")]
        internal static extern void GetNativeSystemInfo(SystemInformation info);

        /// <summary>
        /// UnmanagedType.Bool marshals the out flag as a 4-byte Win32 BOOL rather than a 1-byte
        /// value.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        internal static extern bool IsWow64Process(ProcessHandle handle, [MarshalAs(UnmanagedType.Bool)] out bool isWow64);

        /// <summary>
        /// Two overloads differ only in the source argument, a string or a module handle. The
        /// caller picks the one that matches what the flags declare the source to be. The arguments
        /// array is packed by FormatMessageMarshaler, so its element order must match the inserts
        /// in the message.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        internal static extern uint FormatMessageW(FormatFlags flags, [MarshalAs(UnmanagedType.LPWStr)] string source, int messageId, uint languageId, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, uint nChars, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IBM.Selnetec.Interop.FormatMessageMarshaler")] string[] arguments);
        [DllImport("Kernel32.dll", SetLastError = true)]
        internal static extern uint FormatMessageW(FormatFlags flags, ModuleHandle source, int messageId, uint languageId, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, uint nChars, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IBM.Selnetec.Interop.FormatMessageMarshaler")] string[] arguments);

        /// <summary>
        /// Private and returning its status directly. The NetUserGetInfo wrapper below is the entry
        /// point that handles the buffer and the error.
        /// </summary>
        [DllImport("NetApi32.dll")]
        private static extern uint NetUserGetInfo([MarshalAs(UnmanagedType.LPWStr)] string pdcName, [MarshalAs(UnmanagedType.LPWStr)] string userName, uint level, out IntPtr bufferPointer);

        [DllImport("Kernel32.dll", SetLastError = true)]
        internal static extern bool MoveFileExW([MarshalAs(UnmanagedType.LPWStr)] string existingFileName, [MarshalAs(UnmanagedType.LPWStr)] string newFileName, MoveFlag flags);

        /// <summary>
        /// Service control imports set the last error. A failed call can therefore be reported with
        /// the parameterless Win32Exception constructor immediately after it, before any other call
        /// overwrites the error.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        internal static extern ServiceHandle OpenSCManagerW([MarshalAs(UnmanagedType.LPWStr)] string machineName, [MarshalAs(UnmanagedType.LPWStr)] string databaseName, ServiceManagerRights desiredAccess);
        /// <summary>
        /// dependencies go through DoubleNullStringMarshaler with the cookie "AsArray". The runtime
        /// hands that cookie to the marshaler's GetInstance, so the cookie text and the marshaler
        /// must agree.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        internal static extern ServiceHandle CreateServiceW(ServiceHandle scmHandle, [MarshalAs(UnmanagedType.LPWStr)] string serviceName, [MarshalAs(UnmanagedType.LPWStr)] string displayName, ServiceRights desiredAccess, ServiceKind serviceType, StartType startType, ErrorControl errorControl, [MarshalAs(UnmanagedType.LPWStr)] string binaryPath, [MarshalAs(UnmanagedType.LPWStr)] string loadOrderGroup, ServiceTag tagId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IBM.Selnetec.Interop.DoubleNullStringMarshaler", MarshalCookie = "AsArray")] string[] dependencies, [MarshalAs(UnmanagedType.LPWStr)] string accountName, [MarshalAs(UnmanagedType.LPWStr)] string password);
        [DllImport("Advapi32.dll", SetLastError = true)]
        internal static extern ServiceHandle OpenServiceW(ServiceHandle scmHandle, [MarshalAs(UnmanagedType.LPWStr)] string serviceName, ServiceRights desiredAccess);
        [DllImport("Advapi32.dll", SetLastError = true)]
        internal static extern bool DeleteService(ServiceHandle handle);
        /// <summary>
        /// The three private query imports take a raw buffer and report bytesNeeded. They are
        /// reached only through the QueryServiceStatus and QueryServiceConfig wrappers, which
        /// perform the size probe.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern bool QueryServiceStatusEx(ServiceHandle handle, uint infoLevel, IntPtr buffer, uint bytesAllocated, out uint bytesNeeded);
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern bool QueryServiceConfigW(ServiceHandle handle, IntPtr buffer, uint bytesAllocated, out uint bytesNeeded);
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern bool QueryServiceConfig2W(ServiceHandle handle, ServiceLevel level, IntPtr buffer, uint bytesAllocated, out uint bytesNeeded);
        [DllImport("Advapi32.dll", SetLastError = true)]
        internal static extern bool ChangeServiceConfigW(ServiceHandle handle, ServiceKind serviceType, StartType startType, ErrorControl errorControl, [MarshalAs(UnmanagedType.LPWStr)] string binaryPath, [MarshalAs(UnmanagedType.LPWStr)] string loadOrderGroup, ServiceTag tagId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IBM.Selnetec.Interop.DoubleNullStringMarshaler", MarshalCookie = "AsArray")] string[] dependencies, [MarshalAs(UnmanagedType.LPWStr)] string accountName, [MarshalAs(UnmanagedType.LPWStr)] string password, [MarshalAs(UnmanagedType.LPWStr)] string displayName);
        [DllImport("Advapi32.dll", SetLastError = true)]
        internal static extern bool ChangeServiceConfig2W(ServiceHandle handle, ServiceLevel infoLevel, ServiceDescription config);
        [DllImport("Advapi32.dll", SetLastError = true)]
        internal static extern bool ChangeServiceConfig2W(ServiceHandle handle, ServiceLevel infoLevel, ServiceDelayedStart config);
        /// <summary>
        /// Three overloads of ChangeServiceConfig2W pick the payload type by the settings level.
        /// This one sends failure actions through FailureActionMarshaler, so infoLevel must name
        /// the failure-actions level to match the layout the marshaler writes.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        internal static extern bool ChangeServiceConfig2W(ServiceHandle handle, ServiceLevel infoLevel, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IBM.Selnetec.Interop.FailureActionMarshaler")] ServiceFailureAction config);

        /// <summary>
        /// The Lsa functions return an NTSTATUS, not a Win32 error. LsaNtStatusToWinError converts
        /// the status before it can be used to build a Win32Exception.
        /// </summary>
        [DllImport("Advapi32.dll")]
        internal static extern int LsaOpenPolicy(ref LsaUnicodeString systemName, LsaObjectAttributes objectAttributes, PolicyAccess desiredAccess, out LsaHandle handle);
        [DllImport("Advapi32.dll")]
        internal static extern int LsaNtStatusToWinError(int status);
        /// <summary>
        /// countOfRights must equal the number of elements in userRights, because the API reads
        /// that many entries from the marshaled array.
        /// </summary>
        [DllImport("Advapi32.dll")]
        internal static extern int LsaAddAccountRights(LsaHandle handle, IntPtr sid, [MarshalAs(UnmanagedType.LPArray)] LsaUnicodeString[] userRights, uint countOfRights);
        [DllImport("Advapi32.dll")]
        internal static extern int LsaRemoveAccountRights(LsaHandle handle, IntPtr sid, bool allRights, LsaUnicodeString[] userRights, uint countOfRights);
        /// <summary>
        /// cbSid and cchDomainLength are in/out sizes, bytes for the SID and characters for the
        /// domain name. The API writes the sizes it needs into them when the buffers given are too
        /// small.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        internal static extern bool LookupAccountNameW([MarshalAs(UnmanagedType.LPWStr)] string systemName, [MarshalAs(UnmanagedType.LPWStr)] string accountName, IntPtr sid, ref uint cbSid, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder domainName, ref uint cchDomainLength, out SidNameUse sidUse);

        /// <summary>
        /// Cluster imports that return handles set the last error. Those that return a uint give
        /// their status directly, to be compared with ERROR_SUCCESS.
        /// </summary>
        [DllImport("ClusApi.dll", SetLastError = true)]
        internal static extern ClusterHandle OpenCluster([MarshalAs(UnmanagedType.LPWStr)] string clusterName);
        [DllImport("ClusApi.dll", SetLastError = true)]
        internal static extern ClusterEnumHandle ClusterOpenEnum(ClusterHandle handle, ClusterEnum type);
        [DllImport("ClusApi.dll")]
        internal static extern uint ClusterGetEnumCount(ClusterEnumHandle handle);
        /// <summary>
        /// cchName is in/out. It holds the StringBuilder capacity in characters in and the name
        /// length out, so it must be reset before each index when enumerating.
        /// </summary>
        [DllImport("ClusApi.dll")]
        internal static extern uint ClusterEnum(ClusterEnumHandle handle, uint index, out ClusterEnum type, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref uint cchName);
        [DllImport("ClusApi.dll")]
        internal static extern uint GetClusterInformation(ClusterHandle handle, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref uint cchName, ClusterVersion version);
        [DllImport("ClusApi.dll", SetLastError = true)]
        internal static extern ClusterNodeHandle OpenClusterNode(ClusterHandle handle, [MarshalAs(UnmanagedType.LPWStr)] string name);
        [DllImport("ClusApi.dll")]
        internal static extern uint GetClusterNodeId(ClusterNodeHandle handle, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder nodeId, ref uint cchNodeId);
        [DllImport("ClusApi.dll")]
        internal static extern ClusterNodeState GetClusterNodeState(ClusterNodeHandle handle);
        [DllImport("ClusApi.dll")]
        internal static extern uint GetNodeClusterState([MarshalAs(UnmanagedType.LPWStr)] string name, out NodeClusterState state);
        [DllImport("ClusApi.dll", SetLastError = true)]
        internal static extern ClusterGroupHandle CreateClusterGroup(ClusterHandle handle, [MarshalAs(UnmanagedType.LPWStr)] string name);
        [DllImport("ClusApi.dll", SetLastError = true)]
        internal static extern ClusterGroupHandle OpenClusterGroup(ClusterHandle handle, [MarshalAs(UnmanagedType.LPWStr)] string name);
        [DllImport("ClusApi.dll")]
        internal static extern uint DeleteClusterGroup(ClusterGroupHandle handle);
        [DllImport("ClusApi.dll")]
        internal static extern ClusterGroupState GetClusterGroupState(ClusterGroupHandle handle, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref uint cchName);
        [DllImport("ClusApi.dll")]
        internal static extern uint OfflineClusterGroup(ClusterGroupHandle handle);
        [DllImport("ClusApi.dll")]
        internal static extern uint OnlineClusterGroup(ClusterGroupHandle handle, ClusterNodeHandle node);
        [DllImport("ClusApi.dll")]
        internal static extern uint MoveClusterGroup(ClusterGroupHandle handle, ClusterNodeHandle node);
        [DllImport("ClusApi.dll", SetLastError = true)]
        internal static extern ClusterResourceHandle CreateClusterResource(ClusterGroupHandle handle, [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string type, ClusterResourceCreate flags);
        [DllImport("ClusApi.dll", SetLastError = true)]
        internal static extern ClusterResourceHandle OpenClusterResource(ClusterHandle handle, [MarshalAs(UnmanagedType.LPWStr)] string name);
        [DllImport("ClusApi.dll")]
        internal static extern uint DeleteClusterResource(ClusterResourceHandle handle);
        [DllImport("ClusApi.dll")]
        internal static extern ClusterResourceState GetClusterResourceState(ClusterResourceHandle handle, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder nodeName, ref uint cchNodeName, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder groupName, ref uint cchGroupName);
        [DllImport("ClusApi.dll", SetLastError = true)]
        internal static extern bool GetClusterResourceNetworkName(ClusterResourceHandle handle, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref uint cchName);
        /// <summary>
        /// Private raw control call. The three ClusterResourceControl wrappers below build its
        /// input or output buffers and convert a non-zero status into a Win32Exception.
        /// </summary>
        [DllImport("ClusApi.dll")]
        private static extern uint ClusterResourceControl(ClusterResourceHandle resource, ClusterNodeHandle node, ClusterResourceCode code, IntPtr inBuffer, uint inBufferSize, IntPtr outBuffer, uint outBufferSize, out uint bytesReturned);
        [DllImport("ClusApi.dll")]
        internal static extern uint OnlineClusterResource(ClusterResourceHandle handle);
        [DllImport("ClusApi.dll")]
        internal static extern uint OfflineClusterResource(ClusterResourceHandle handle);

        [DllImport("Advapi32.dll", SetLastError = true)]
        internal static extern bool LookupPrivilegeValueW([MarshalAs(UnmanagedType.LPWStr)] string machineName, [MarshalAs(UnmanagedType.LPWStr)] string privilegeName, Luid luid);
        [DllImport("Advapi32.dll", SetLastError = true)]
        internal static extern bool OpenProcessToken(ProcessHandle processHandle, TokenAccessRights access, out TokenHandle tokenHandle);
        /// <summary>
        /// Private import with raw pointers for both states. The AdjustTokenPrivileges wrapper at
        /// the end builds newState from a TokenPrivileges object.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(TokenHandle tokenHandle, [MarshalAs(UnmanagedType.Bool)] bool disableAll, IntPtr newState, uint newSize, IntPtr oldState, out uint oldSize);

        [DllImport("User32.dll", SetLastError = true)]
        public static extern bool ExitWindowsEx(Ewx flags, ShutdownReason reason);

        /// <summary>
        /// Fwpm imports return their status as an int rather than setting the last error. Callers
        /// compare it with ERROR_SUCCESS or the FWP_E constants, for example FWP_E_ALREADY_EXISTS
        /// when an object is added twice.
        /// </summary>
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmEngineOpen0([MarshalAs(UnmanagedType.LPWStr)] string serverName, RpcAuthentication authnService, IntPtr authnIdentity, IntPtr session, out WfpmHandle handle);
        /// <summary>
        /// Begin, commit and abort bracket the Fwpm add and delete calls so that a group of changes
        /// on the same engine handle takes effect together or not at all.
        /// </summary>
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmTransactionBegin0(WfpmHandle handle, FwpmTransaction flags);
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmTransactionCommit0(WfpmHandle handle);
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmTransactionAbort0(WfpmHandle handle);
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmProviderAdd0(WfpmHandle handle, FwpmProvider0 provider, IntPtr securityDescriptor);
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmSubLayerAdd0(WfpmHandle handle, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IBM.Selnetec.Interop.FwpmSubLayer0Marshaler")] FwpmSubLayer0 subLayer, IntPtr securityDescriptor);
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmCalloutAdd0(WfpmHandle handle, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IBM.Selnetec.Interop.FwpmCallout0Marshaler")] FwpmCallout0 callout, IntPtr securityDescriptor, out uint id);
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmFilterAdd0(WfpmHandle handle, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "IBM.Selnetec.Interop.FwpmFilter0Marshaler")] FwpmFilter0 filter, IntPtr securityDescriptor, out ulong id);
        /// <summary>
        /// The key is passed by ref because the API takes a pointer to the GUID. The local being
        /// passed is only read, not changed.
        /// </summary>
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmFilterDeleteByKey0(WfpmHandle handle, ref Guid guid);
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmCalloutDeleteByKey0(WfpmHandle handle, ref Guid guid);
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmSubLayerDeleteByKey0(WfpmHandle handle, ref Guid guid);
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmProviderDeleteByKey0(WfpmHandle handle, ref Guid guid);
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmCalloutSetSecurityInfoByKey0(WfpmHandle handle, ref Guid guid, SecurityInformation info, IntPtr sidOwner, IntPtr sidGroup, IntPtr dacl, IntPtr sacl);
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmProviderSetSecurityInfoByKey0(WfpmHandle handle, ref Guid guid, SecurityInformation info, IntPtr sidOwner, IntPtr sidGroup, IntPtr dacl, IntPtr sacl);
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmSubLayerSetSecurityInfoByKey0(WfpmHandle handle, ref Guid guid, SecurityInformation info, IntPtr sidOwner, IntPtr sidGroup, IntPtr dacl, IntPtr sacl);
        [DllImport("Fwpuclnt.dll")]
        internal static extern int FwpmFilterSetSecurityInfoByKey0(WfpmHandle handle, ref Guid guid, SecurityInformation info, IntPtr sidOwner, IntPtr sidGroup, IntPtr dacl, IntPtr sacl);

        /// <summary>
        /// resumeHandle carries the enumeration position across calls. It starts at zero, and a
        /// return of ERROR_MORE_DATA means more entries remain. Each returned buffer must be
        /// released with NetApiBufferFree.
        /// </summary>
        [DllImport("NetApi32.dll")]
        internal static extern int NetUserEnum([MarshalAs(UnmanagedType.LPWStr)] string serverName, uint level, UserFilter filter, out IntPtr buffer, uint maxLength, out uint entriesRead, out uint totalEntries, ref uint resumeHandle);
        [DllImport("NetApi32.dll")]
        internal static extern int NetApiBufferFree(IntPtr buffer);
        [DllImport("NetApi32.dll")]
        internal static extern int NetGetDCName([MarshalAs(UnmanagedType.LPWStr)] string serverName, [MarshalAs(UnmanagedType.LPWStr)] string domainName, out IntPtr buffer);
        [DllImport("NetApi32.dll")]
        internal static extern int NetGetJoinInformation([MarshalAs(UnmanagedType.LPWStr)] string serverName, out IntPtr buffer, out JoinType joinType);
        [DllImport("NetApi32.dll")]
        internal static extern int NetUserAdd([MarshalAs(UnmanagedType.LPWStr)] string serverName, uint level, UserInfo1 user, out uint index);
        [DllImport("NetApi32.dll")]
        internal static extern int NetUserDel([MarshalAs(UnmanagedType.LPWStr)] string serverName, [MarshalAs(UnmanagedType.LPWStr)] string userName);
        [DllImport("NetApi32.dll")]
        internal static extern int NetLocalGroupAddMembers([MarshalAs(UnmanagedType.LPWStr)] string serverName, [MarshalAs(UnmanagedType.LPWStr)] string groupName, uint level, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] sidArray, uint count);

        /// <summary>
        /// Registry imports return their error code directly instead of setting the last error.
        /// </summary>
        [DllImport("Advapi32.dll")]
        internal static extern int RegOpenKeyExW(RegistryHandle hKey, [MarshalAs(UnmanagedType.LPWStr)] string subKey, uint ulOptions, RegRights accessMask, out RegistryHandle hResultKey);
        [DllImport("Advapi32.dll")]
        internal static extern int RegDeleteKeyW(RegistryHandle hKey, [MarshalAs(UnmanagedType.LPWStr)] string subKey);
        /// <summary>
        /// The uint overload reads 4-byte values. sizeInBytes should be 4 on entry.
        /// </summary>
        [DllImport("Advapi32.dll")]
        internal static extern int RegGetValueW(RegistryHandle hKey, [MarshalAs(UnmanagedType.LPWStr)] string subKey, [MarshalAs(UnmanagedType.LPWStr)] string value, RegistryFlag flags, out RegistryType type, out uint data, ref uint sizeInBytes);
        /// <summary>
        /// sizeInBytes counts bytes, not characters. A StringBuilder with capacity 260 needs 520
        /// passed in, and the API writes the byte size it used or needs.
        /// </summary>
        [DllImport("Advapi32.dll")]
        internal static extern int RegGetValueW(RegistryHandle hKey, [MarshalAs(UnmanagedType.LPWStr)] string subKey, [MarshalAs(UnmanagedType.LPWStr)] string value, RegistryFlag flags, out RegistryType type, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder data, ref uint sizeInBytes);

        /// <summary>
        /// Wraps the raw NetGetDCName. A non-zero status throws at once, before any buffer has to
        /// be freed. On success the name is copied into a managed string, and only then is the
        /// API-allocated buffer released with NetApiBufferFree, the allocator NetApi32 requires
        /// rather than FreeHGlobal.
        /// </summary>
        internal static void NetGetDCName(string serverName, string domainName, out string pdcName)
        {
            int status;
            IntPtr buffer;

            status = NetGetDCName(serverName, domainName, out buffer);

            if (status != ERROR_SUCCESS)
                throw new Win32Exception(status);

            pdcName = Marshal.PtrToStringUni(buffer);
            NetApiBufferFree(buffer);
        }

        /// <summary>
        /// Requests level 2, which is the layout UserInfo2 must match.
        /// Marshal.PtrToStructure(IntPtr, object) fills an existing object, so UserInfo2 has to be
        /// a class with a defined layout. The status is converted to int for Win32Exception.
        /// </summary>
        internal static void NetUserGetInfo(string pdcName, string userName, out UserInfo2 userInformation)
        {
            uint status;
            IntPtr buffer;

            status = NetUserGetInfo(pdcName, userName, 2, out buffer);

            if (status != ERROR_SUCCESS)
                throw new Win32Exception((int)status);

            userInformation = new UserInfo2();

            // The structure is copied out before NetApiBufferFree runs, so the order of these two
            // lines matters.
            Marshal.PtrToStructure(buffer, userInformation);
            NetApiBufferFree(buffer);
        }

        /// <summary>
        /// Two-call pattern. The first call passes no buffer and a size of zero only to learn
        /// bytesNeeded. The second fills a buffer of exactly that size. Info level 0 asks for the
        /// process-status form that ServiceStatusProcess reads.
        /// </summary>
        internal static void QueryServiceStatus(ServiceHandle handle, out ServiceStatusProcess status)
        {
            status = null;
            uint bytesNeeded;

            QueryServiceStatusEx(handle, 0, IntPtr.Zero, 0, out bytesNeeded);

            // Only ERROR_INSUFFICIENT_BUFFER means the probe worked. Any other last error,
            // including a bad handle, goes to the else branch and throws with that error.
            if (Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
            {
                // bytesNeeded is cast to int for AllocHGlobal. A probe reporting 36 bytes
                // allocates 36 bytes, and the second call passes the same 36 as bytesAllocated.
                IntPtr buffer = Marshal.AllocHGlobal((int)bytesNeeded);

                try
                {
                    bool ret = QueryServiceStatusEx(handle, 0, buffer, bytesNeeded, out bytesNeeded);

                    if (ret)
                    {
                        status = new ServiceStatusProcess();
                        // MarshalToObject runs while the buffer is still allocated. The finally
                        // below frees the buffer as soon as this returns, so the object's data has
                        // to be read here.
                        status.MarshalToObject(buffer);
                    }
                    else
                        throw new Win32Exception();
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            else
                throw new Win32Exception();
        }

        /// <summary>
        /// Same probe, allocate and fill sequence as QueryServiceStatus, for the main service
        /// configuration. config stays null unless the second call succeeds, and every failure path
        /// throws.
        /// </summary>
        internal static void QueryServiceConfig(ServiceHandle handle, out ServiceConfiguration config)
        {
            config = null;
            uint bytesNeeded;

            QueryServiceConfigW(handle, IntPtr.Zero, 0, out bytesNeeded);

            if (Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
            {
                IntPtr buffer = Marshal.AllocHGlobal((int)bytesNeeded);

                try
                {
                    bool ret = QueryServiceConfigW(handle, buffer, bytesNeeded, out bytesNeeded);

                    if (ret)
                    {
                        config = new ServiceConfiguration();
                        config.MarshalToObject(buffer);
                    }
                    else
                        throw new Win32Exception();
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            else
                throw new Win32Exception();
        }

        /// <summary>
        /// Description level of the probe pattern. The same ServiceLevel value has to be passed to
        /// both calls, or bytesNeeded from the first call would size the buffer for the wrong
        /// layout.
        /// </summary>
        internal static void QueryServiceConfig2(ServiceHandle handle, out ServiceDescription config)
        {
            config = null;
            uint bytesNeeded;

            QueryServiceConfig2W(handle, ServiceLevel.Description, IntPtr.Zero, 0, out bytesNeeded);

            if (Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
            {
                IntPtr buffer = Marshal.AllocHGlobal((int)bytesNeeded);

                try
                {
                    bool ret = QueryServiceConfig2W(handle, ServiceLevel.Description, buffer, bytesNeeded, out bytesNeeded);

                    if (ret)
                    {
                        config = new ServiceDescription();
                        config.MarshalToObject(buffer);
                    }
                    else
                        throw new Win32Exception();
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            else
                throw new Win32Exception();
        }

        /// <summary>
        /// Failure-actions level of the same pattern, filling a ServiceFailureAction. Reading back
        /// through MarshalToObject here is separate from the FailureActionMarshaler used when
        /// writing.
        /// </summary>
        internal static void QueryServiceConfig2(ServiceHandle handle, out ServiceFailureAction config)
        {
            config = null;
            uint bytesNeeded;

            QueryServiceConfig2W(handle, ServiceLevel.FailureActions, IntPtr.Zero, 0, out bytesNeeded);

            if (Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
            {
                IntPtr buffer = Marshal.AllocHGlobal((int)bytesNeeded);

                try
                {
                    bool ret = QueryServiceConfig2W(handle, ServiceLevel.FailureActions, buffer, bytesNeeded, out bytesNeeded);

                    if (ret)
                    {
                        config = new ServiceFailureAction();
                        config.MarshalToObject(buffer);
                    }
                    else
                        throw new Win32Exception();
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            else
                throw new Win32Exception();
        }

        internal static void QueryServiceConfig2(ServiceHandle handle, out ServiceDelayedStart config)
        {
            // Windows Vista / Windows Server 2008 and above only
            config = null;

            // On a major version below 6 no query is made and the method returns a new,
            // unpopulated ServiceDelayedStart instead of null, so callers always get an object
            // back.
            if (Environment.OSVersion.Version.Major < 6)
            {
                config = new ServiceDelayedStart();
                return;
            }

            uint bytesNeeded;

            // Below this point the code is the same probe pattern at the DelayedAutoStart level.
            QueryServiceConfig2W(handle, ServiceLevel.DelayedAutoStart, IntPtr.Zero, 0, out bytesNeeded);

            if (Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
            {
                IntPtr buffer = Marshal.AllocHGlobal((int)bytesNeeded);

                try
                {
                    bool ret = QueryServiceConfig2W(handle, ServiceLevel.DelayedAutoStart, buffer, bytesNeeded, out bytesNeeded);

                    if (ret)
                    {
                        config = new ServiceDelayedStart();
                        config.MarshalToObject(buffer);
                    }
                    else
                        throw new Win32Exception();
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            else
                throw new Win32Exception();
        }

        /// <summary>
        /// Sends a property list as input with no output buffer. MarshalSize decides the
        /// allocation, and MarshalFromObject must write no more than that many bytes into it.
        /// </summary>
        internal static void ClusterResourceControl(ClusterResourceHandle resource, ClusterNodeHandle node, ClusterResourceCode code, ClusterPropertyList propertyList)
        { 
            IntPtr inBuffer;
            // The same inBufferSize is used for the allocation and for the size argument, so the
            // two cannot disagree.
            uint inBufferSize = propertyList.MarshalSize;
            uint bytesReturned;

            inBuffer = Marshal.AllocHGlobal((int)inBufferSize);

            try
            {
                propertyList.MarshalFromObject(inBuffer);
                // The status comes back directly, because the raw import does not set the last
                // error. It is converted to int for Win32Exception.
                uint status = ClusterResourceControl(resource, node, code, inBuffer, inBufferSize, IntPtr.Zero, 0, out bytesReturned);

                if (status != ERROR_SUCCESS)
                    throw new Win32Exception((int)status);
            }
            finally
            {
                Marshal.FreeHGlobal(inBuffer);
            }
        }

        /// <summary>
        /// Sends one string as a null-terminated UTF-16 input buffer. value must not be null,
        /// because its Length is read before anything else.
        /// </summary>
        internal static void ClusterResourceControl(ClusterResourceHandle resource, ClusterNodeHandle node, ClusterResourceCode code, string value)
        { 
            IntPtr zero;
            IntPtr inBuffer;
            // Two bytes per UTF-16 character plus two for the terminator. For example, "abc" gives
            // (3 + 1) * 2 = 8 bytes.
            uint inBufferSize = (uint)((value.Length + 1) * 2);
            uint bytesReturned;

            inBuffer = Marshal.AllocHGlobal((int)inBufferSize);

            try
            {
                Marshal.Copy(value.ToCharArray(), 0, inBuffer, value.Length);
            // The terminator's offset is Length * 2 bytes from the start. For "abc" that is offset
            // 6, the last 2 of the 8 bytes.
            zero = inBuffer + (value.Length * 2);

            // new char[1] holds a single '\0', so this writes the two-byte terminator the control
            // code reads to find where the string ends.
            Marshal.Copy(new char[1], 0, zero, 1);
            uint status = ClusterResourceControl(resource, node, code, inBuffer, inBufferSize, IntPtr.Zero, 0, out bytesReturned);

            if (status != ERROR_SUCCESS)
                throw new Win32Exception((int)status);
            }
            finally
            {
                Marshal.FreeHGlobal(inBuffer);
            }
        }

        /// <summary>
        /// Reads a string result in two calls. The first passes no output buffer and takes
        /// bytesReturned as the size to allocate. It goes on only if that first status is
        /// ERROR_SUCCESS, and otherwise throws with that status.
        /// </summary>
        internal static void ClusterResourceControl(ClusterResourceHandle resource, ClusterNodeHandle node, ClusterResourceCode code, out string value)
        { 
            char[] data;
            IntPtr buffer;
            int length;
            uint bytesReturned;

            uint status = ClusterResourceControl(resource, node, code, IntPtr.Zero, 0, IntPtr.Zero, 0, out bytesReturned);

            if (status == ERROR_SUCCESS)
            {
                buffer = Marshal.AllocHGlobal((int)bytesReturned);

                try
                {
                    // The second call fills the allocated buffer and overwrites bytesReturned with
                    // the byte count actually written.
                    status = ClusterResourceControl(resource, node, code, IntPtr.Zero, 0, buffer, bytesReturned, out bytesReturned);

                    if (status == ERROR_SUCCESS)
                    {
                        // Bytes are halved to get UTF-16 characters. For example, 10 bytes
                        // returned gives 5 chars, and all 5 are copied into the string as they
                        // are.
                        length = (int)bytesReturned / 2;
                        data = new char[length];

                        Marshal.Copy(buffer, data, 0, data.Length);
                        value = new string(data, 0, data.Length);
                    }
                    else
                        throw new Win32Exception((int)status);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            else
                throw new Win32Exception((int)status);
        }

        /// <summary>
        /// Serializes the TokenPrivileges into unmanaged memory sized by its MarshalSize, applies
        /// it to the token, and frees the memory in finally whether the call succeeds or throws.
        /// </summary>
        internal static void AdjustTokenPrivileges(TokenHandle tokenHandle, bool disableAll, TokenPrivileges privileges)
        {
            IntPtr newState;
            uint newSize = privileges.MarshalSize;

            newState = Marshal.AllocHGlobal((int)newSize);

            try
            {
                privileges.MarshalFromObject(newState);
                uint unused;

                // The previous state is not requested, so a null pointer is passed and the
                // returned size is ignored. A true result can still mean some privileges were not
                // assigned; that is a failure too.
                bool ret = AdjustTokenPrivileges(tokenHandle, disableAll, newState, newSize, IntPtr.Zero, out unused);

                // GetLastWin32Error is only meaningful here because the raw import sets
                // SetLastError. It is read right after the call, so no other interop call can
                // replace it first.
                if (!ret || Marshal.GetLastWin32Error() == 1300) // ERROR_NOT_ALL_ASSIGNED
                    throw new Win32Exception();
            }
            finally
            {
                Marshal.FreeHGlobal(newState);
            }
        }
    }
}
