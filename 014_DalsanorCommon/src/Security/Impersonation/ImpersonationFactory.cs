/*
 * Starts Windows impersonation of a user by logging on, duplicating the token at impersonation
 * level, and impersonating a WindowsIdentity built from it. The caller owns the returned context
 * and must undo and dispose it, as ImpersonationGuard does.
 */
using Dalsanor.Common.Security;
using System;
using System.Net;
using System.Security.Principal;

namespace Dalsanor.Common.Security.Impersonation
{
    public class ImpersonationFactory
    {
        public static WindowsImpersonationContext ImpersonateUser(string userName, string domain, string password,
            LogonType logonType, LogonProvider logonProvider)
        {
            var tokenHandle = IntPtr.Zero;
            var dupHandle = IntPtr.Zero;

            try
            {
                tokenHandle = Interop.LogonUser(userName, domain, password, logonType, logonProvider);
                dupHandle = Interop.DuplicateToken(tokenHandle, SecurityImpersonationLevel.Impersonation);
                var windowsIdentity = new WindowsIdentity(dupHandle);
                return windowsIdentity.Impersonate();
            }
            finally
            {
                // Both raw handles are closed whether or not impersonation started; a handle left
                // zero because its call threw is skipped. The returned context relies on
                // WindowsIdentity holding its own copy of the token.
                if (tokenHandle != IntPtr.Zero)
                {
                    Interop.CloseHandle(tokenHandle);
                }
                if (dupHandle != IntPtr.Zero)
                {
                    Interop.CloseHandle(dupHandle);
                }
            }
        }

        public static WindowsImpersonationContext ImpersonateForNetworkConnections(string userName, string domain, string password)
        {
            // A NewCredentials logon applies the given credentials to outbound network access
            // while the local identity stays unchanged.
            return ImpersonateUser(userName, domain, password, LogonType.NewCredentials, LogonProvider.WinNT50);
        }

        public static WindowsImpersonationContext ImpersonateForNetworkConnections(NetworkCredential credential)
        {
            Arg.IsNotNull(credential, "credential");
            return ImpersonateForNetworkConnections(credential.UserName, credential.Domain, credential.Password);
        }
    }
}
