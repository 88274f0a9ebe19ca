using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace IBM.Selnetec.Interop
{
	/// <summary>
	/// Represents a user account.
	/// </summary>
	public class Account : IDisposable
	{
		/// <summary>
		/// Each constant is an LSA logon right name that AddRight, AddRights, RemoveRight and
		/// RemoveRights pass to the policy as given.
		/// </summary>
		public const string SeInteractiveLogonName = "SeInteractiveLogonRight";
		public const string SeNetworkLogonName = "SeNetworkLogonRight";
		public const string SeBatchLogonName = "SeBatchLogonRight";
		public const string SeServiceLogonName = "SeServiceLogonRight";
		public const string SeRemoteInteractiveLogonName = "SeRemoteInteractiveLogonRight";
		public const string SeDenyInteractiveLogonName = "SeDenyInteractiveLogonRight";
		public const string SeDenyNetworkLogonName = "SeDenyNetworkLogonRight";
		public const string SeDenyBatchLogonName = "SeDenyBatchLogonRight";
		public const string SeDenyServiceLogonName = "SeDenyServiceLogonRight";
		public const string SeDenyRemoteInteractiveLogonName = "SeDenyRemoteInteractiveLogonRight";

		private StringBuilder domainName;
		private LsaHandle handle;
		private IntPtr sid;
		private string accountName;
		private bool disposed = false;

		/// <summary>
		/// Opens the existing account.
		/// </summary>
		/// <param name="_accountName">Account name.</param>
		/// <exception cref="Win32Exception"/>
		public Account(string _accountName)
		{
			accountName = _accountName;

			// Obtain the SID of the user/group.
			LsaUnicodeString systemName;
			SidNameUse sidUse = 0;

			uint cbSid = 0;
			uint cchReferencedDomainName = 0;
			// This first call passes no buffers and zero sizes, so it only reports the SID byte
			// count and domain name length that are needed. 122 is the expected result of this
			// probe; any other failure is raised.
			bool success = Win32.LookupAccountNameW(null, accountName, IntPtr.Zero, ref cbSid, null, ref cchReferencedDomainName, out sidUse);
			if (!success && Marshal.GetLastWin32Error() != 122) // ERROR_INSUFFICIENT_BUFFER
				throw new Win32Exception();

			// The SID block is unmanaged memory owned by this object. Dispose(bool) frees it, and
			// so do the failure paths below before the constructor throws.
			sid = Marshal.AllocHGlobal((int)cbSid);
			domainName = new StringBuilder((int)cchReferencedDomainName);

			success = Win32.LookupAccountNameW(null, accountName, sid, ref cbSid, domainName, ref cchReferencedDomainName, out sidUse);
			if (!success)
			{
				Marshal.FreeHGlobal(sid);
				// The pointer is reset after freeing because the finalizer still runs for an
				// object whose constructor threw. Without the reset it would free the same block a
				// second time.
				sid = IntPtr.Zero;
				throw new Win32Exception();
			}

			// Open local security authority policy.
			systemName = new LsaUnicodeString(null);
			LsaObjectAttributes objectAttributes = new LsaObjectAttributes();
			int ntsResult = Win32.LsaOpenPolicy(ref systemName, objectAttributes, PolicyAccess.AllAccess, out handle);
			// LSA calls return NTSTATUS values, where negative means failure. Those values are
			// converted to Win32 codes so callers always see Win32Exception.
			if (ntsResult < 0)
			{
				Marshal.FreeHGlobal(sid);
				sid = IntPtr.Zero;
				throw new Win32Exception(Win32.LsaNtStatusToWinError(ntsResult));
			}
		}

        /// <summary>
        /// The finalizer frees the SID block if Dispose is never called.
        /// </summary>
        ~Account()
		{
			Dispose(false);
		}

		/// <summary>
		/// Add right.
		/// </summary>
		/// <param name="_rightName">Name of right.</param>
		/// <exception cref="Win32Exception"/>
		/// <exception cref="ObjectDisposedException"/>
		public void AddRight(string _rightName)
		{
			AddRights(new string[] {_rightName});
		}

		/// <summary>
		/// Add rights.
		/// </summary>
		/// <param name="_rightNames">Right names.</param>
		/// <exception cref="Win32Exception"/>
		/// <exception cref="ObjectDisposedException"/>
		public void AddRights(String[] _rightNames)
		{
			if (disposed)
				throw new ObjectDisposedException("Account");

			LsaUnicodeString[] rightNames = new LsaUnicodeString[_rightNames.Length];
			for (int i = 0; i < rightNames.Length; i++)
				rightNames[i] = new LsaUnicodeString(_rightNames[i]);

			// All names go to the policy in a single call, and the count must equal the array
			// length.
			int ntsResult = Win32.LsaAddAccountRights(handle, sid, rightNames, (uint)rightNames.Length);
			if (ntsResult < 0)
				throw new Win32Exception(Win32.LsaNtStatusToWinError(ntsResult));
		}

		/// <summary>
		/// Remove right.
		/// </summary>
		/// <param name="_rightName">Right name.</param>
		/// <exception cref="Win32Exception"/>
		/// <exception cref="ObjectDisposedException"/>
		public void RemoveRight(string _rightName)
		{
			RemoveRights(new String[] {_rightName});
		}

		/// <summary>
		/// Remove rights.
		/// </summary>
		/// <param name="_rightNames">Right names.</param>
		/// <exception cref="Win32Exception"/>
		/// <exception cref="ObjectDisposedException"/>
		public void RemoveRights(string[] _rightNames)
		{
			if (disposed)
				throw new ObjectDisposedException("Account");

			LsaUnicodeString[] rightNames = new LsaUnicodeString[_rightNames.Length];
			for (int i = 0; i < rightNames.Length; i++)
				rightNames[i] = new LsaUnicodeString(_rightNames[i]);

			// false keeps the account's other rights; only the listed names are removed.
			int ntsResult = Win32.LsaRemoveAccountRights(handle, sid, false, rightNames, (uint)rightNames.Length);
			if (ntsResult < 0)
				throw new Win32Exception(Win32.LsaNtStatusToWinError(ntsResult));
		}

		/// <summary>
		/// Terminates the connection to the account.
		/// </summary>
		public void Close()
		{
			Dispose();
		}

		/// <summary>
		/// Terminates the connection to the account.
		/// Implements IDisposable.Dispose.
		/// </summary>
		/// <remarks>
		/// Calling Dispose allows the resources used by this <c>Account</c> object to be
		/// recaptured. Otherwise, they will remain allocated until garbage collection
		/// occurs.
		/// </remarks>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// managed is false on the finalizer path, which skips the LsaHandle because it has its own
		/// finalization. The SID block is unmanaged, so it is freed on both paths.
		/// </summary>
		private void Dispose(bool managed)
		{
			if (!disposed)
			{
				if (managed)
				{
					handle.Dispose();
				}

				Marshal.FreeHGlobal(sid);
				disposed = true;
			}
		}
	}
}
