/*
 * Declares the native compound-event filter through P/Invoke. CreateCompoundFilter returns a
 * handle for a device type, and every other entry point takes that handle. Callers pass raw events
 * in with ProcessEvent and call ProcessTimeout. They read results while HasEvents is true, using
 * FetchEvent, then pass the handle to DestroyCompoundFilter.
 */
using System;
using System.Runtime.InteropServices;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// The native compound-event filter (used by CompoundFilter; only the Nasuni plug-in builds one).
    /// </summary>
    internal static class NativeMethods
    {
        private const string CompoundFilterDll = "CompoundFilter.dll";

        /// <summary>
        /// Sequential layout with Unicode strings marshals the fields in declared order as
        /// wide-character strings, so reordering or inserting fields would misalign them with the
        /// native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct RAW_EVENT
        {
            public long _timestamp;
            public string _operation;
            public string _object_type;
            public string _host;
            public string _sid;
            public string _filename;
            public string _new_filename;
            public string _protocol;
            public string _unc_path;
            public string _unc_rename_path;
            public string _account_name;
            public string _volume;
            public string _acl;
            public string _acl_type;
            public string _ip;
            public string _new_acl;
            public string _json_view;
            public string _process;
            public string _share_name;
        }

        [DllImport(CompoundFilterDll, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateCompoundFilter(string deviceType);

        [DllImport(CompoundFilterDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DestroyCompoundFilter(IntPtr filter);

        /// <summary>
        /// The structure is passed by value, so all fields are marshaled on each call.
        /// </summary>
        [DllImport(CompoundFilterDll, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ProcessEvent(IntPtr filter, RAW_EVENT rawEvent);

        [DllImport(CompoundFilterDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ProcessTimeout(IntPtr filter);

        /// <summary>
        /// The native result is a one-byte bool, so I1 is needed; the default four-byte BOOL
        /// marshaling would read bytes that are not part of the result.
        /// </summary>
        [DllImport(CompoundFilterDll, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HasEvents(IntPtr filter);

        [DllImport(CompoundFilterDll, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern RAW_EVENT FetchEvent(IntPtr filter);
    }
}
