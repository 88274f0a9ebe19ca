/*
 * Share record for unmanaged code: fields in declaration order, a 4-byte Win32 BOOL, then two BSTR
 * strings.
 */
using System.Runtime.InteropServices;

namespace IsilonAudit
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ShareStruct
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsNfs;
        [MarshalAs(UnmanagedType.BStr)]
        public string Share;
        [MarshalAs(UnmanagedType.BStr)]
        public string Path;
    }
}
