/*
 * Declares a logging callback that receives an ANSI, null-terminated string.
 */
using System.Runtime.InteropServices;
using Configuration.Management.NativeApi;

namespace Configuration.Management.NativeApi
{
    public delegate void Logger([MarshalAs(UnmanagedType.LPStr)]string value);
}
