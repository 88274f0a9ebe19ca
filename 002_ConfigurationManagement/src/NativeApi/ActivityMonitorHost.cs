/*
 * Lays out one host record for native code in sequential ANSI form, with setters that turn managed
 * values into its fields. The record also owns an unmanaged config block. SetConfig frees any
 * earlier block through ClearConfig, then copies the new config into HGlobal memory. Clear
 * releases that block and the strings it points to.
 */
namespace Configuration.Management.NativeApi {
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Unmanaged structure for a single host.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ActivityMonitorHost {

        /// <summary>
        /// Fixed 256-byte inline buffer; SetHostName writes UTF-8 bytes into it and leaves the
        /// remaining bytes zero.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] hostName;

        [MarshalAs(UnmanagedType.I4)]
        public ActivityMonitorPlatform platform;

        [MarshalAs(UnmanagedType.LPStr)]
        public string message;

        [MarshalAs(UnmanagedType.I4)]
        public ActivityMonitorStatus status;

        [MarshalAs(UnmanagedType.I8)]
        public long eventReceivedTime;

        public IntPtr config; // ActivityMonitorHostConfig*

        public static void SetHostName(ref ActivityMonitorHost host, string value) {
            // A name longer than 256 UTF-8 bytes makes Array.Copy throw.
            var bytes = Encoding.UTF8.GetBytes(value);
            host.hostName = new byte[256];
            Array.Copy(bytes, host.hostName, bytes.Length);
        }

        public static void SetPlatform(ref ActivityMonitorHost host, ActivityMonitorPlatform value) {
            host.platform = value;
        }

        public static void SetMessage(ref ActivityMonitorHost host, string value) {
            host.message = value;
        }

        public static void SetStatus(ref ActivityMonitorHost host, ActivityMonitorStatus value) {
            host.status = value;
        }

        private static long ToTimeT(long value) {
            // FILETIME counts 100-nanosecond ticks, so dividing by 10,000,000 gives seconds, and
            // subtracting 11644473600 moves the base from the FILETIME epoch to the Unix epoch;
            // for example 116444736000000000 ticks gives 0.
            return (value / 10000000) - 11644473600;
        }

        public static void SetEventRecevedTime(ref ActivityMonitorHost host, DateTime value) {
            try {
                host.eventReceivedTime = ToTimeT(value.ToFileTime());
            } catch {
                // ToFileTime throws for times before the FILETIME epoch, and such times are stored
                // as -1.
                host.eventReceivedTime = -1;
            }
        }

        public static void SetConfig(ref ActivityMonitorHost host, ActivityMonitorHostConfig value) {
            ClearConfig(ref host);
            var size = Marshal.SizeOf(typeof(ActivityMonitorHostConfig));
            var ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(value, ptr, false);
            host.config = ptr;
        }

        private static void ClearConfig(ref ActivityMonitorHost host) {
            if (host.config == IntPtr.Zero)
                return;
            var config = (ActivityMonitorHostConfig)Marshal.PtrToStructure(host.config, typeof(ActivityMonitorHostConfig));
            ActivityMonitorHostConfig.Clear(ref config);
            Marshal.FreeHGlobal(host.config);
            host.config = IntPtr.Zero;
        }

        public static void Clear(ref ActivityMonitorHost host) {
            ClearConfig(ref host);
        }
    }
}
