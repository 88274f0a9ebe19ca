/*
 * Opens a local security policy handle in the constructor, uses it to grant named rights to an
 * account SID, and closes it in Dispose. Strings travel to advapi32 as LSA_UNICODE_STRING
 * structures built from managed strings. Each non-zero NTSTATUS result is turned into a
 * Win32Exception. The handle is opened with account-creation and name-lookup access only.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace MonitorService.Model.Utils
{
    /// <summary>
    /// A local security policy handle (LsaOpenPolicy) to grant account rights such as
    /// "SeServiceLogonRight". A null system name means this computer.
    /// </summary>
    public sealed class LsaWrapper : IDisposable
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LSA_UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            public string Buffer;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public uint Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        private const uint POLICY_CREATE_ACCOUNT = 0x00000010;
        private const uint POLICY_LOOKUP_NAMES = 0x00000800;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern uint LsaOpenPolicy(LSA_UNICODE_STRING[] systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes,
            uint desiredAccess, out IntPtr policyHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern uint LsaAddAccountRights(IntPtr policyHandle, byte[] accountSid, LSA_UNICODE_STRING[] userRights,
            uint countOfRights);

        [DllImport("advapi32.dll")]
        private static extern uint LsaClose(IntPtr policyHandle);

        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint status);

        private IntPtr _policy;

        public LsaWrapper(string systemName)
        {
            // All fields stay zero except Length, which holds the structure size.
            var attributes = new LSA_OBJECT_ATTRIBUTES { Length = Marshal.SizeOf(typeof(LSA_OBJECT_ATTRIBUTES)) };
            // A null array asks for the policy of this computer; otherwise one string names the
            // remote system.
            var system = systemName == null ? null : new[] { ToLsaString(systemName) };
            Check(LsaOpenPolicy(system, ref attributes, POLICY_CREATE_ACCOUNT | POLICY_LOOKUP_NAMES, out _policy));
        }

        public void AddPrivileges(SecurityIdentifier account, string right)
        {
            // The SID is copied into its binary form, sized by BinaryLength, because the API takes
            // a raw SID.
            var sid = new byte[account.BinaryLength];
            account.GetBinaryForm(sid, 0);
            Check(LsaAddAccountRights(_policy, sid, new[] { ToLsaString(right) }, 1));
        }

        public void Dispose()
        {
            // Closing once and zeroing the handle makes any further Dispose call a no-op.
            if (_policy != IntPtr.Zero)
            {
                LsaClose(_policy);
                _policy = IntPtr.Zero;
            }
        }

        private static LSA_UNICODE_STRING ToLsaString(string value)
        {
            // Lengths are in bytes: Length leaves out the terminator and MaximumLength counts it,
            // so "ab" gives 4 and 6.
            return new LSA_UNICODE_STRING
            {
                Buffer = value,
                Length = (ushort)(value.Length * System.Text.UnicodeEncoding.CharSize),
                MaximumLength = (ushort)((value.Length + 1) * System.Text.UnicodeEncoding.CharSize)
            };
        }

        private static void Check(uint status)
        {
            // Zero is success; any other status is mapped to its Win32 error code for the
            // exception.
            if (status != 0)
                throw new Win32Exception(LsaNtStatusToWinError(status));
        }
    }
}
