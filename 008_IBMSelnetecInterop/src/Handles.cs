using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace IBM.Selnetec.Interop
{
    /// <summary>
    /// Base of the owned Win32 handles: zero or -1 is invalid, IsValid is its opposite.
    /// </summary>
    public abstract class Win32Handle : SafeHandleZeroOrMinusOneIsInvalid
    {
        protected Win32Handle() : base(true) { }

        protected Win32Handle(IntPtr existing, bool ownsHandle) : base(ownsHandle)
        {
            SetHandle(existing);
        }

        public bool IsValid
        {
            get { return !IsInvalid; }
        }
    }

    /// <summary>Service control manager or service handle, closed by CloseServiceHandle.</summary>
    public class ServiceHandle : Win32Handle
    {
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr handle);

        public ServiceHandle() { }

        protected override bool ReleaseHandle()
        {
            return CloseServiceHandle(handle);
        }
    }

    /// <summary>LSA policy handle, closed by LsaClose.</summary>
    public class LsaHandle : Win32Handle
    {
        [DllImport("Advapi32.dll")]
        private static extern int LsaClose(IntPtr handle);

        public LsaHandle() { }

        protected override bool ReleaseHandle()
        {
            return LsaClose(handle) == 0;
        }
    }

    /// <summary>Cluster handle, closed by CloseCluster.</summary>
    public class ClusterHandle : Win32Handle
    {
        [DllImport("ClusApi.dll")]
        private static extern bool CloseCluster(IntPtr handle);

        public ClusterHandle() { }

        protected override bool ReleaseHandle()
        {
            return CloseCluster(handle);
        }
    }

    /// <summary>Cluster enumeration handle, closed by ClusterCloseEnum.</summary>
    public class ClusterEnumHandle : Win32Handle
    {
        [DllImport("ClusApi.dll")]
        private static extern uint ClusterCloseEnum(IntPtr handle);

        public ClusterEnumHandle() { }

        protected override bool ReleaseHandle()
        {
            return ClusterCloseEnum(handle) == 0;
        }
    }

    /// <summary>Cluster node handle, closed by CloseClusterNode. A new one is NULL (no node).</summary>
    public class ClusterNodeHandle : Win32Handle
    {
        [DllImport("ClusApi.dll")]
        private static extern bool CloseClusterNode(IntPtr handle);

        public ClusterNodeHandle() { }

        protected override bool ReleaseHandle()
        {
            return CloseClusterNode(handle);
        }
    }

    /// <summary>Cluster group handle, closed by CloseClusterGroup.</summary>
    public class ClusterGroupHandle : Win32Handle
    {
        [DllImport("ClusApi.dll")]
        private static extern bool CloseClusterGroup(IntPtr handle);

        public ClusterGroupHandle() { }

        protected override bool ReleaseHandle()
        {
            return CloseClusterGroup(handle);
        }
    }

    /// <summary>Cluster resource handle, closed by CloseClusterResource.</summary>
    public class ClusterResourceHandle : Win32Handle
    {
        [DllImport("ClusApi.dll")]
        private static extern bool CloseClusterResource(IntPtr handle);

        public ClusterResourceHandle() { }

        protected override bool ReleaseHandle()
        {
            return CloseClusterResource(handle);
        }
    }

    /// <summary>
    /// Registry key handle, closed by RegCloseKey. The predefined roots (HKEY_LOCAL_MACHINE ...) are
    /// wrapped without ownership and never closed.
    /// </summary>
    public class RegistryHandle : SafeHandle
    {
        [DllImport("Advapi32.dll")]
        private static extern int RegCloseKey(IntPtr handle);

        public RegistryHandle() : base(IntPtr.Zero, true) { }

        public RegistryHandle(IntPtr predefinedKey) : base(IntPtr.Zero, false)
        {
            SetHandle(predefinedKey);
        }

        public override bool IsInvalid
        {
            get { return handle == IntPtr.Zero; }
        }

        protected override bool ReleaseHandle()
        {
            return RegCloseKey(handle) == 0;
        }
    }

    /// <summary>Access token handle, closed by CloseHandle.</summary>
    public class TokenHandle : Win32Handle
    {
        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        public TokenHandle() { }

        protected override bool ReleaseHandle()
        {
            return CloseHandle(handle);
        }
    }

    /// <summary>Wraps a process handle owned elsewhere (Process.Handle); it is never closed here.</summary>
    public class ProcessHandle : Win32Handle
    {
        public ProcessHandle() { }

        public ProcessHandle(IntPtr processHandle) : base(processHandle, false) { }

        protected override bool ReleaseHandle()
        {
            return true;
        }
    }

    /// <summary>A window handle (e.g. 0xFFFF = HWND_BROADCAST); windows are not closed through it.</summary>
    public class WindowHandle : SafeHandle
    {
        public WindowHandle(uint hwnd) : base(IntPtr.Zero, false)
        {
            SetHandle((IntPtr)hwnd);
        }

        public override bool IsInvalid
        {
            get { return handle == IntPtr.Zero; }
        }

        protected override bool ReleaseHandle()
        {
            return true;
        }
    }

    /// <summary>Filter engine session handle, closed by FwpmEngineClose0.</summary>
    public class WfpmHandle : Win32Handle
    {
        [DllImport("Fwpuclnt.dll")]
        private static extern int FwpmEngineClose0(IntPtr handle);

        public WfpmHandle() { }

        protected override bool ReleaseHandle()
        {
            return FwpmEngineClose0(handle) == 0;
        }
    }
}
