/*
 * P/Invoke declarations for Windows logon and token functions, each paired with a wrapper that
 * turns a false result into a Win32Exception carrying the thread's last error code. SetLastError
 * on every import is what lets Marshal.GetLastWin32Error read that code. Each wrapper returns a
 * raw token handle that the caller owns and must release with CloseHandle, as ImpersonationFactory
 * does.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalsanor.Common.Security
{
    /// <summary>
    /// http://www.pinvoke.net/default.aspx/advapi32.LogonUser
    /// </summary>
    public static class Interop
    {
        /// <summary>
        /// Logs on user and returns a primary access token representing that user.
        /// http://www.pinvoke.net/default.aspx/advapi32.logonuser
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa378184%28v=vs.85%29.aspx
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "LogonUser", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool LogonUser(string userName, string domain, string password,
            LogonType logonType, LogonProvider logonProvider,
            out IntPtr token);

        /// <summary>
        /// http://pinvoke.net/default.aspx/kernel32.CloseHandle
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms724211%28v=vs.85%29.aspx
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Makes a new access token that duplicates one already in existence, but with a specified impersonation level.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "DuplicateToken", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DuplicateToken(IntPtr token, SecurityImpersonationLevel impersonationLevel, out IntPtr newToken);

        /// <summary>
        /// Creates a new access token that duplicates one already in existence.
        /// http://msdn.microsoft.com/en-us/library/aa446617.aspx
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "DuplicateTokenEx", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess,
            IntPtr tokenAttributes, SecurityImpersonationLevel impersonationLevel,
            TokenType tokenType, out IntPtr newToken);

        /// <summary>
        /// Opens the access token associated with a process.
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa379295%28v=vs.85%29.aspx
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "OpenProcessToken", SetLastError = true)]
        public static extern bool OpenProcessToken(IntPtr processHandle, AccessTokeAccessRights desiredAccess, out IntPtr token);

        /// <summary>
        /// Calls the extern of the same name, which differs only by its trailing out parameter. On
        /// success the caller owns the returned token and must close it.
        /// </summary>
        public static IntPtr LogonUser(string userName, string domain, string password, LogonType logonType, LogonProvider logonProvider)
        {
            IntPtr token;
            if (!LogonUser(userName, domain, password, logonType, logonProvider, out token))
            {
                // The error code is read straight after the failed call, before any other interop
                // call can replace it.
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }

            return token;
        }

        public static IntPtr DuplicateToken(IntPtr token, SecurityImpersonationLevel impersonationLevel)
        {
            IntPtr newToken;
            // The new token is a separate handle; the source token stays open and needs its own
            // CloseHandle.
            if (!DuplicateToken(token, impersonationLevel, out newToken))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }

            return newToken;
        }

        /// <summary>
        /// The only public route to the private DuplicateTokenEx extern. It additionally lets the
        /// caller pick the desired access and a primary or impersonation token type.
        /// </summary>
        public static IntPtr DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, SecurityImpersonationLevel impersonationLevel, TokenType tokenType)
        {
            IntPtr newToken;
            // A zero attributes pointer gives the new token default security and a handle that
            // child processes do not inherit.
            if (!DuplicateTokenEx(existingToken, desiredAccess, IntPtr.Zero, impersonationLevel, tokenType, out newToken))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }

            return newToken;
        }

        public static IntPtr OpenProcessToken(IntPtr processHandle, AccessTokeAccessRights desiredAccess)
        {
            IntPtr token;
            // The process handle is only read and stays with the caller; the returned token is a
            // new handle to close.
            if (!OpenProcessToken(processHandle, desiredAccess, out token))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }

            return token;
        }
    }
}
