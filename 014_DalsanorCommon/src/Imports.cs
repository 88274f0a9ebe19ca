/*
 * Platform-invoke declarations for the Advapi32 registry and security-descriptor functions that
 * RegistryUtilities_Win32 uses to set permissions on a key on another machine. It also holds Win32
 * status constants and helpers that map the native BOOL integer to and from bool.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalsanor.Common
{
    class Imports
    {
        #region DllConsts 

        private const string Advapi32 = "Advapi32.dll";

        public const int FALSE = 0;
        public const int TRUE = 1;
        public const int SUCCESS = (0);

        public const int ERROR_SUCCESS = 0;
        public const int ERROR_ACCESS_DENIED = 5;
        public const int ERROR_BAD_LENGTH = 24;
        public const int ERROR_INSUFFICIENT_BUFFER = 122;
        public const int ERROR_NO_TOKEN = 1008;
        public const int ERROR_NOT_ALL_ASSIGNED = 1300;
        public const int ERROR_NONE_MAPPED = 1332;

        #endregion

        #region Advapi32 declaration

        /// <summary>
        /// CharSet.Auto binds the Unicode entry point on Windows NT systems, and SetLastError lets
        /// Marshal.GetLastWin32Error read the error after a call. The registry functions declared
        /// here return an error code that is zero on success.
        /// </summary>
        [DllImport(Advapi32, EntryPoint = "RegConnectRegistry", SetLastError = true, 
           CharSet = CharSet.Auto)]
        public static extern int RegConnectRegistry(string lpMachineName, 
           IntPtr hKey, out IntPtr phkResult);

        /// <summary>
        /// Unlike the registry calls, this function returns a BOOL, so zero means failure and any
        /// nonzero value means success.
        /// </summary>
        [DllImport(Advapi32, EntryPoint = "ConvertStringSecurityDescriptorToSecurityDescriptor",
          SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int ConvertStringSecurityDescriptorToSecurityDescriptor(
          string StringSecurityDescriptor, uint StringSDRevision, out IntPtr SecurityDescriptor,
          out uint SecurityDescriptorSize);

        [DllImport(Advapi32, EntryPoint = "RegOpenKey",
          SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int RegOpenKey(IntPtr hKey, string lpSubKey, out IntPtr phkResult);

        [DllImport(Advapi32, EntryPoint = "RegCloseKey",
          SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int RegCloseKey(IntPtr hKey);

        [DllImport(Advapi32, EntryPoint = "RegSetKeySecurity",
          SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int RegSetKeySecurity(IntPtr hKey, SECURITY_INFORMATION SecurityInformation,
          IntPtr pSecurityDescriptor);

        /// <summary>
        /// Treats any nonzero value as true, following the C BOOL convention; e.g. 2 yields true.
        /// </summary>
        public static bool ToBool(int bValue)
        {
            return (bValue != FALSE);
        }

        public static int FromBool(bool bValue)
        {
            return ((bValue == false) ? FALSE : TRUE);
        }

        #endregion

    }
}
