/*
 * Checks whether a certificate's signature was made by a given CA certificate, using the Windows
 * CryptVerifyCertificateSignatureEx call on both certificates' native handles. Every failure ends
 * as false, including thrown Win32 errors and null arguments, so callers only ever see true or
 * false.
 */
using System;
using CERT_CONTEXT = System.IntPtr;
using HCRYPTPROV = System.UIntPtr;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using NLog;

namespace Configuration.Utils.Certificate
{
	public static class CertificateVerify
	{
		public const int AT_KEYEXCHANGE = 1;
		public const int AT_SIGNATURE = 2;

		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		public static Boolean VerifyCertificate(CertificateVerifyRequest request, X509Certificate2 CACert)
		{
			RuntimeHelpers.PrepareConstrainedRegions();

			try
			{
				uint dwCertEncodingType = (uint)NativeMethods.EncodingType.X509_ASN_ENCODING;
				uint dwSubjectType = (uint)NativeMethods.CertificateVerifyObjectType.CERT_VERIFY_CERT_TYPE;
				uint dwIssuerType = (uint)NativeMethods.CertificateVerifyObjectType.CERT_VERIFY_CERT_TYPE;

				// Both handles are passed as certificate contexts with X.509 ASN encoding, with no
				// crypto provider handle and no extra parameter.
				if (!NativeMethods.CryptVerifyCertificateSignatureEx(
					 IntPtr.Zero,
					 dwCertEncodingType,
					 dwSubjectType,
					 request.Certificate.Handle,
					 dwIssuerType,
					 CACert.Handle,
					 (uint)NativeMethods.CryptVerifyCertificateSignatureFlags.None,
					 IntPtr.Zero))
				{
					uint lastError = (uint)Marshal.GetLastWin32Error();
					// This one error code is treated as a non-matching signature and returns false
					// without logging. Any other code is thrown and then logged by the catch
					// below.
					if (lastError == 0xC000A000)
					{
						return false;
					}
					throw new System.ComponentModel.Win32Exception((int)lastError);
				}

				return true;
			}
			catch (Exception ex)
			{
				Log.Error("VerifyCertificate failed: {0}", ex.ToString());
			}

			return false;
		}
	}
}
