using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

using IBM.Selnetec.Interop.Properties;

namespace IBM.Selnetec.Interop
{
    /// <summary>
    /// A Windows user account: lists the local and domain accounts (NetUserEnum) and creates a new
    /// one (NetUserAdd), putting it into the local group that matches its privilege
    /// (NetLocalGroupAddMembers).
    /// </summary>
    public class UserAccount
    {
        private string userName;
        private string domainName;
        private string password;
        private string homeDirectory;
        private string scriptPath;
        private string comment;
        private UserFlags flags = UserFlags.Script | UserFlags.NormalAccount;
        private UserPrivilege privilege = UserPrivilege.User;

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>Machine or domain the account belongs to; null or the machine name means local.</summary>
        public string DomainName
        {
            get { return domainName; }
            set { domainName = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public string HomeDirectory
        {
            get { return homeDirectory; }
            set { homeDirectory = value; }
        }

        public string ScripPath
        {
            get { return scriptPath; }
            set { scriptPath = value; }
        }

        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }

        public UserFlags Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public UserPrivilege Privilege
        {
            get { return privilege; }
            set { privilege = value; }
        }

        /// <summary>
        /// Creates the account on this machine, or on the domain controller when DomainName is a
        /// domain, and adds it to the Administrators, Users or Guests group by its privilege.
        /// </summary>
        public void Create()
        {
            string server = null;
            string dc;

            if (domainName != null && string.Compare(domainName, Environment.MachineName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                Win32.NetGetDCName(null, domainName, out dc);
                server = dc;
            }

            UserInfo1 info = new UserInfo1();
            info.Name = userName;
            info.Password = password;
            // NetUserAdd accepts only USER_PRIV_USER; the privilege comes from the group below.
            info.Privilege = UserPrivilege.User;
            info.HomeDirectory = homeDirectory;
            info.Comment = comment;
            info.Flags = flags;
            info.ScriptPath = scriptPath;

            uint index;
            int status = Win32.NetUserAdd(server, 1, info, out index);
            if (status != Win32.ERROR_SUCCESS)
                throw new Win32Exception(status);

            string group;
            switch (privilege)
            {
                case UserPrivilege.Administrator: group = Resources.AdministratorsGroup; break;
                case UserPrivilege.Guest: group = Resources.GuestsGroup; break;
                default: group = Resources.UsersGroup; break;
            }

            // Level 3: each member is given by its DOMAIN\name.
            IntPtr member = Marshal.StringToHGlobalUni((domainName ?? Environment.MachineName) + "\\" + userName);
            try
            {
                status = Win32.NetLocalGroupAddMembers(server, group, 3, new IntPtr[] { member }, 1);
            }
            finally
            {
                Marshal.FreeHGlobal(member);
            }
            if (status != Win32.ERROR_SUCCESS)
                throw new Win32Exception(status);
        }

        /// <summary>The accounts of this machine.</summary>
        public static UserAccount[] GetLocalAccounts()
        {
            return Enumerate(null, Environment.MachineName);
        }

        /// <summary>The accounts of the domain this machine is joined to; none when it is not joined.</summary>
        public static UserAccount[] GetDomainAccounts()
        {
            string dc;
            string domain = GetDomain(out dc);

            if (domain == null)
                return new UserAccount[0];
            return Enumerate(dc, domain);
        }

        /// <summary>The domain this machine is joined to, or null when it is in a workgroup.</summary>
        public static string GetDomain(out string domainController)
        {
            IntPtr buffer;
            JoinType joinType;
            domainController = null;

            int status = Win32.NetGetJoinInformation(null, out buffer, out joinType);
            if (status != Win32.ERROR_SUCCESS)
                throw new Win32Exception(status);

            string name = Marshal.PtrToStringUni(buffer);
            Win32.NetApiBufferFree(buffer);

            if (joinType != JoinType.Domain)
                return null;

            Win32.NetGetDCName(null, name, out domainController);
            return name;
        }

        private static UserAccount[] Enumerate(string server, string domain)
        {
            List<UserAccount> accounts = new List<UserAccount>();
            uint resume = 0;
            int status;

            do
            {
                IntPtr buffer;
                uint read, total;

                status = Win32.NetUserEnum(server, 1, UserFilter.NormalAccount, out buffer, Win32.MAX_PREFERRED_LENGTH, out read, out total, ref resume);
                if (status != Win32.ERROR_SUCCESS && status != Win32.ERROR_MORE_DATA)
                    throw new Win32Exception(status);

                try
                {
                    int size = Marshal.SizeOf(typeof(UserInfo1));
                    for (int i = 0; i < read; i++)
                    {
                        UserInfo1 info = new UserInfo1();
                        Marshal.PtrToStructure(buffer + i * size, info);

                        UserAccount account = new UserAccount();
                        account.userName = info.Name;
                        account.domainName = domain;
                        account.comment = info.Comment;
                        account.privilege = info.Privilege;
                        account.flags = info.Flags;
                        account.homeDirectory = info.HomeDirectory;
                        account.scriptPath = info.ScriptPath;
                        accounts.Add(account);
                    }
                }
                finally
                {
                    Win32.NetApiBufferFree(buffer);
                }
            }
            while (status == Win32.ERROR_MORE_DATA);

            return accounts.ToArray();
        }
    }
}
