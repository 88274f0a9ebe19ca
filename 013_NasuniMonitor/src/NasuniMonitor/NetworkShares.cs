/*
 * Lists a server's shares by calling NetShareEnum at level 2 until it stops reporting more data.
 * Each call fills a native buffer allocated by the API; every entry is copied into a managed
 * SHARE_INFO_2 and the buffer is freed before the next call. The whole list is built before
 * anything is returned, so a failure on a later call throws and discards the entries already read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NasuniMonitor
{
    /// <summary>
    /// Lists the shares of a server through netapi32 NetShareEnum (level 2).
    /// </summary>
    public class NetworkShares
    {
        /// <summary>
        /// Minus one asks the API to size the buffer itself, so usually one call returns every
        /// share.
        /// </summary>
        const int MAX_PREFERRED_LENGTH = -1;
        const int NERR_Success = 0;
        const int ERROR_MORE_DATA = 234;

        /// <summary>
        /// Sequential Unicode layout must match the native entry field for field, because
        /// PtrToStructure reads each entry by this layout; the string fields are read out while the
        /// buffer is still alive.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHARE_INFO_2
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi2_netname;
            public uint shi2_type;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi2_remark;
            public uint shi2_permissions;
            public uint shi2_max_uses;
            public uint shi2_current_uses;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi2_path;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi2_passwd;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        static extern int NetShareEnum(string serverName, int level, out IntPtr bufPtr, int prefMaxLen,
            out int entriesRead, out int totalEntries, ref int resumeHandle);

        [DllImport("netapi32.dll")]
        static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// Throws Win32Exception when the enumeration fails.
        /// </summary>
        public IEnumerable<SHARE_INFO_2> EnumNetShares2(string server)
        {
            var result = new List<SHARE_INFO_2>();
            // Starts at zero for the first call; the API advances it so a call after
            // ERROR_MORE_DATA continues where the previous one stopped.
            int resume = 0;
            int status;
            do
            {
                IntPtr buffer;
                int read, total;
                status = NetShareEnum(server, 2, out buffer, MAX_PREFERRED_LENGTH, out read, out total, ref resume);
                // Only these two statuses come with entries; any other status throws before the
                // buffer is read.
                if (status != NERR_Success && status != ERROR_MORE_DATA)
                    throw new System.ComponentModel.Win32Exception(status);
                try
                {
                    // The entries lie back to back, so this size is the stride: entry 2 starts at
                    // buffer + 2 * size.
                    var size = Marshal.SizeOf(typeof(SHARE_INFO_2));
                    for (int i = 0; i < read; i++)
                    {
                        result.Add((SHARE_INFO_2)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(SHARE_INFO_2)));
                    }
                }
                finally
                {
                    // Runs even when marshalling an entry throws; the zero check covers calls that
                    // returned no buffer.
                    if (buffer != IntPtr.Zero)
                        NetApiBufferFree(buffer);
                }
            } while (status == ERROR_MORE_DATA);
            return result;
        }
    }
}
