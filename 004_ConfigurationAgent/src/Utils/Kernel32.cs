/*
 * P/Invoke declaration of the Unicode GetDiskFreeSpaceEx, which reports free and total bytes for a
 * directory's volume; the last error is kept for Marshal.GetLastWin32Error.
 */
using System.Runtime.InteropServices;

namespace MonitorService.Model.Utils
{
    public static class Kernel32
    {
        [DllImport("kernel32.dll", EntryPoint = "GetDiskFreeSpaceExW", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable,
            out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes);
    }
}
