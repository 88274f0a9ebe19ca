/*
 * Lets code reach network resources under another account for the lifetime of one instance: a
 * caller gets it from a Connect factory, does its work, then disposes it. The user-name path logs
 * the account on and keeps the token, and on Windows it also impersonates that token on the
 * calling thread. The host path opens an IPC$ session and keeps its remote name. Dispose undoes
 * whatever that Connect set up. A failed logon or connection throws Win32Exception with the native
 * error code, while a failed cancel is only logged.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using NLog;

namespace MonitorService.Model.Utils.WNet
{
    /// <summary>
    /// Access to network resources under other credentials, undone by Dispose. Connect(user,
    /// password[, logonType]) impersonates the account for network access only (a NEW_CREDENTIALS
    /// logon), Connect(host, credentials) opens a session to \\host\IPC$. Empty credentials do
    /// nothing. Off Windows there are no such sessions (shares are mounted paths), so Connect does
    /// nothing there either, except that other logon types still check the account (with the
    /// stand-in of stubs/win32) while the process keeps its own identity.
    /// </summary>
    public sealed class WNetConnection : IDisposable
    {
        /// <summary>
        /// These values go unchanged to LogonUser, so each member must keep its native number.
        /// </summary>
        public enum LogonType
        {
            LOGON32_LOGON_INTERACTIVE = 2,
            LOGON32_LOGON_NETWORK = 3,
            LOGON32_LOGON_BATCH = 4,
            LOGON32_LOGON_SERVICE = 5,
            LOGON32_LOGON_UNLOCK = 7,
            LOGON32_LOGON_NETWORK_CLEARTEXT = 8,
            LOGON32_LOGON_NEW_CREDENTIALS = 9
        }

        public enum LogonProvider
        {
            LOGON32_PROVIDER_DEFAULT = 0,
            LOGON32_PROVIDER_WINNT35 = 1,
            LOGON32_PROVIDER_WINNT40 = 2,
            LOGON32_PROVIDER_WINNT50 = 3
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Logon token from LogonUser. It stays IntPtr.Zero when Connect returned early, and then
        /// Dispose skips CloseHandle.
        /// </summary>
        private IntPtr _token = IntPtr.Zero;
        private WindowsImpersonationContext _impersonation;
        /// <summary>
        /// UNC name of the IPC$ session opened by the host overload; when it is non-null, Dispose
        /// must cancel that session.
        /// </summary>
        private string _remoteName;

        private WNetConnection()
        {
        }

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        public static WNetConnection Connect(string userName, string password)
        {
            return Connect(userName, password, LogonType.LOGON32_LOGON_NEW_CREDENTIALS);
        }

        public static WNetConnection Connect(string userName, string password, LogonType logonType)
        {
            var connection = new WNetConnection();
            // A null or empty user name gives an empty connection whose Dispose does nothing. Off
            // Windows only the NEW_CREDENTIALS type is skipped; other types still call LogonUser.
            if (string.IsNullOrEmpty(userName) || (!IsWindows && logonType == LogonType.LOGON32_LOGON_NEW_CREDENTIALS))
                return connection;

            var credentials = new Credentials(userName, password);
            // NEW_CREDENTIALS logons are paired with the WINNT50 provider, and every other type
            // uses the default provider.
            var provider = logonType == LogonType.LOGON32_LOGON_NEW_CREDENTIALS
                ? LogonProvider.LOGON32_PROVIDER_WINNT50
                : LogonProvider.LOGON32_PROVIDER_DEFAULT;
            // GetLastWin32Error relies on SetLastError = true on the LogonUser import. The token
            // is written straight into the new instance's field.
            if (!LogonUser(credentials.UserName, credentials.Domain, credentials.Password, logonType, provider, out connection._token))
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Logon of '" + userName + "' failed.");
            // Off Windows the token is kept without impersonation, and Dispose still closes it.
            if (IsWindows)
                connection._impersonation = WindowsIdentity.Impersonate(connection._token);
            return connection;
        }

        public static WNetConnection Connect(string host, Credentials credentials)
        {
            var connection = new WNetConnection();
            // Null credentials, the current user or a non-Windows host all return an empty
            // connection, so callers can dispose it unconditionally.
            if (credentials == null || credentials.IsCurrentUser || !IsWindows)
                return connection;

            var resource = new NETRESOURCE { dwType = RESOURCETYPE_ANY, lpRemoteName = @"\\" + host + @"\IPC$" };
            // WNetAddConnection2 returns its error code directly, so that result, not
            // GetLastWin32Error, goes into the exception.
            var result = WNetAddConnection2(ref resource, credentials.Password, credentials.FullName, 0);
            if (result != 0)
                throw new Win32Exception(result, "Cannot connect to " + resource.lpRemoteName + ".");
            // The name is recorded only after success, so a failed connect leaves nothing for
            // Dispose to cancel.
            connection._remoteName = resource.lpRemoteName;
            return connection;
        }

        public void Dispose()
        {
            // Impersonation is reverted before the token it came from is closed. Each field is
            // reset afterwards, so a second Dispose does nothing.
            if (_impersonation != null)
            {
                _impersonation.Undo();
                _impersonation.Dispose();
                _impersonation = null;
            }
            if (_token != IntPtr.Zero)
            {
                CloseHandle(_token);
                _token = IntPtr.Zero;
            }
            if (_remoteName != null)
            {
                // force = true closes the session even while files on it are open. A failure is
                // logged instead of thrown, so Dispose always reaches the end.
                var result = WNetCancelConnection2(_remoteName, 0, true);
                if (result != 0)
                    Log.Warn("Cannot close the connection to {0}: error {1}", _remoteName, result);
                _remoteName = null;
            }
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "LogonUserW")]
        public static extern bool LogonUser(string userName, string domain, string password, LogonType logonType,
            LogonProvider logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        private const int RESOURCETYPE_ANY = 0;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(ref NETRESOURCE netResource, string password, string userName, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);
    }
}
