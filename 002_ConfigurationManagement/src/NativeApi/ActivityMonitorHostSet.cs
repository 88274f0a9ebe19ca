/*
 * Builds a native array of pointers to separately allocated host records, fills it slot by slot
 * and releases it in one pass. Allocate must run before SetActivityMonitorHost. Clear frees each
 * filled host's config, its marshaled fields and its block before freeing the array.
 */
namespace Configuration.Management.NativeApi {
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct ActivityMonitorHostSet {

        /// <summary>
        /// Address of count pointer slots; a zero slot means no host was stored there.
        /// </summary>
        public IntPtr hosts; // ActivityMonitorHost** hosts;

        public uint count;

        /// <summary>
        /// Zeroing every slot lets Clear skip the indexes that SetActivityMonitorHost never filled.
        /// </summary>
        public static void Allocate(ref ActivityMonitorHostSet set, uint count) {
            set.count = count;
            set.hosts = Marshal.AllocHGlobal(IntPtr.Size * (int)count);
            // set initial pointers to null
            for (uint i = 0; i < count; ++i)
                Marshal.WriteIntPtr(new IntPtr(set.hosts.ToInt64() + (i * IntPtr.Size)), IntPtr.Zero);
        }

        public static void Clear(ref ActivityMonitorHostSet set) {
            if (set.hosts == IntPtr.Zero) // if not set
                return;
            for (uint i = 0; i < set.count; ++i) {
                var itemPtr = Marshal.ReadIntPtr(new IntPtr(set.hosts.ToInt64() + (i * IntPtr.Size)));
                if (itemPtr == IntPtr.Zero)
                    continue;
                // Each filled slot is read as a host and its config freed before the host block itself.
                var host = (ActivityMonitorHost)Marshal.PtrToStructure(itemPtr, typeof(ActivityMonitorHost));
                ActivityMonitorHost.Clear(ref host);
                // DestroyStructure frees the unmanaged memory the marshaler made for the host's
                // fields, such as the LPStr message, which FreeHGlobal on the block alone does not
                // free.
                Marshal.DestroyStructure(itemPtr, typeof(ActivityMonitorHost));
                Marshal.FreeHGlobal(itemPtr);
            }
            Marshal.FreeHGlobal(set.hosts);
            set.hosts = IntPtr.Zero;
            set.count = 0;
        }

        public static void SetActivityMonitorHost(ref ActivityMonitorHostSet set, int index, ActivityMonitorHost value) {
            if (index < 0 || index >= set.count)
                throw new IndexOutOfRangeException();
            var size = Marshal.SizeOf(typeof(NativeApi.ActivityMonitorHost));
            var ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(value, ptr, false);        
            // The stored block keeps value's config pointer, so clearing the set later frees that
            // config too.
            Marshal.WriteIntPtr(new IntPtr(set.hosts.ToInt64() + (IntPtr.Size * index)), ptr);
        }
    }
}
