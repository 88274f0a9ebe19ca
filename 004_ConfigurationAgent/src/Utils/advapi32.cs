/*
 * Converts between a Windows account name and its security identifier by calling the advapi32
 * lookup functions through P/Invoke. Each public method first calls with fixed-size buffers. When
 * Windows reports ERROR_INSUFFICIENT_BUFFER, it grows the buffers to the sizes the first call
 * wrote back into the ref counters and calls once more. Both methods return success as a bool and
 * pass back the account type the native call reports. The system name is always null, so lookups
 * run on the local computer.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace MonitorService.Model.Utils
{
    /// <summary>
    /// Account name and SID lookups through LookupAccountSid/LookupAccountName. On failure the
    /// last out value carries the error text instead of the domain.
    /// </summary>
    public static class advapi32
    {
        /// <summary>
        /// The members start at 1 and go up by one, matching the native enumeration, so their order
        /// must not change.
        /// </summary>
        public enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer,
            SidTypeLabel
        }

        /// <summary>
        /// Win32 error a lookup sets when a buffer is too small; it triggers the single retry.
        /// </summary>
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read this call's error; the Unicode entry
        /// point fills the StringBuilder buffers, whose sizes are counted in characters.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "LookupAccountSidW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupAccountSid(string systemName, byte[] sid, StringBuilder name, ref uint cchName,
            StringBuilder domainName, ref uint cchDomainName, out SID_NAME_USE use);

        [DllImport("advapi32.dll", EntryPoint = "LookupAccountNameW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupAccountName(string systemName, string accountName, byte[] sid, ref uint cbSid,
            StringBuilder domainName, ref uint cchDomainName, out SID_NAME_USE use);

        /// <summary>
        /// SID string to "DOMAIN\name".
        /// </summary>
        public static bool ResolveSid(string sid, out string account, out SID_NAME_USE use, out string domainOrError)
        {
            // Throws on a malformed SID string before any native call is made.
            var identifier = new SecurityIdentifier(sid);
            var binary = new byte[identifier.BinaryLength];
            identifier.GetBinaryForm(binary, 0);

            // The counters go in as buffer sizes and come back holding the needed sizes, which the
            // retry uses.
            uint cchName = 256, cchDomain = 256;
            var name = new StringBuilder((int)cchName);
            var domain = new StringBuilder((int)cchDomain);
            bool ok = LookupAccountSid(null, binary, name, ref cchName, domain, ref cchDomain, out use);
            if (!ok && Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
            {
                name.EnsureCapacity((int)cchName);
                domain.EnsureCapacity((int)cchDomain);
                ok = LookupAccountSid(null, binary, name, ref cchName, domain, ref cchDomain, out use);
            }

            // The error is read again here, so after a failed retry the message comes from the
            // second call.
            if (!ok)
            {
                account = null;
                domainOrError = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                return false;
            }

            domainOrError = domain.ToString();
            // An empty domain yields the bare name; otherwise, for example, domain BUILTIN and
            // name Administrators give BUILTIN\Administrators.
            account = domainOrError.Length == 0 ? name.ToString() : domainOrError + "\\" + name;
            return true;
        }

        /// <summary>
        /// Account name ("name" or "DOMAIN\name") to SID string.
        /// </summary>
        public static bool ResolveName(string account, out string sid, out SID_NAME_USE use, out string domainOrError)
        {
            // 68 bytes is the largest binary SID, so the SID buffer normally fits on the first
            // call.
            uint cbSid = 68, cchDomain = 256;
            var binary = new byte[cbSid];
            var domain = new StringBuilder((int)cchDomain);
            bool ok = LookupAccountName(null, account, binary, ref cbSid, domain, ref cchDomain, out use);
            if (!ok && Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
            {
                // The array is replaced with one of the size the failed call wrote into cbSid.
                binary = new byte[cbSid];
                domain.EnsureCapacity((int)cchDomain);
                ok = LookupAccountName(null, account, binary, ref cbSid, domain, ref cchDomain, out use);
            }

            if (!ok)
            {
                sid = null;
                domainOrError = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                return false;
            }

            // The buffer may be longer than the SID; SecurityIdentifier reads the SID's own length
            // from offset 0.
            sid = new SecurityIdentifier(binary, 0).ToString();
            domainOrError = domain.ToString();
            return true;
        }
    }
}
