using System;
using System.Runtime.InteropServices;

namespace IBM.Selnetec.Interop
{
    /// <summary>
    /// Checks an account a service is to run under: that it exists with one of the allowed
    /// privileges (UserTypes), and that the password logs it on.
    /// </summary>
    public class ServiceCredentialChecker
    {
        private const int LOGON32_LOGON_SERVICE = 5;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern bool LogonUserW([MarshalAs(UnmanagedType.LPWStr)] string userName, [MarshalAs(UnmanagedType.LPWStr)] string domain,
            [MarshalAs(UnmanagedType.LPWStr)] string password, int logonType, int logonProvider, out TokenHandle token);

        private UserPrivilege[] userTypes = new UserPrivilege[] { UserPrivilege.Administrator, UserPrivilege.User, UserPrivilege.Guest };

        public UserPrivilege[] UserTypes
        {
            set { userTypes = value; }
        }

        /// <summary>
        /// True when the account ("user", ".\user" or "DOMAIN\user") is a local or domain account
        /// with an allowed privilege; domain is set to where it was found.
        /// </summary>
        public bool isUserExists(string account, ref string domain)
        {
            string user = account;
            string wanted = null;
            int slash = account.IndexOf('\\');

            if (slash >= 0)
            {
                wanted = account.Substring(0, slash);
                user = account.Substring(slash + 1);
                if (wanted == ".")
                    wanted = Environment.MachineName;
            }

            if (wanted == null || string.Compare(wanted, Environment.MachineName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (Find(UserAccount.GetLocalAccounts(), user))
                {
                    domain = Environment.MachineName;
                    return true;
                }
            }

            if (wanted == null || string.Compare(wanted, Environment.MachineName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                UserAccount[] accounts = UserAccount.GetDomainAccounts();
                if (accounts.Length > 0 && (wanted == null || string.Compare(wanted, accounts[0].DomainName, StringComparison.OrdinalIgnoreCase) == 0)
                    && Find(accounts, user))
                {
                    domain = accounts[0].DomainName;
                    return true;
                }
            }
            return false;
        }

        /// <summary>True when the password logs the account on in the given domain.</summary>
        public bool validateCredential(string account, string password, string domain)
        {
            int slash = account.IndexOf('\\');
            string user = slash >= 0 ? account.Substring(slash + 1) : account;
            TokenHandle token;

            if (!LogonUserW(user, domain, password, LOGON32_LOGON_SERVICE, LOGON32_PROVIDER_DEFAULT, out token))
                return false;
            token.Dispose();
            return true;
        }

        private bool Find(UserAccount[] accounts, string user)
        {
            foreach (UserAccount account in accounts)
            {
                if (string.Compare(account.UserName, user, StringComparison.OrdinalIgnoreCase) != 0)
                    continue;
                foreach (UserPrivilege type in userTypes)
                    if (account.Privilege == type)
                        return true;
            }
            return false;
        }
    }
}
