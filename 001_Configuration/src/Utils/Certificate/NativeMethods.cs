using System;
using System.Runtime.InteropServices;

namespace Configuration.Utils.Certificate
{
	/// <summary>
	/// crypt32 declarations used by CertificateVerify (Windows only).
	/// </summary>
	internal static class NativeMethods
	{
		public enum EncodingType : uint
		{
			X509_ASN_ENCODING = 0x00000001
		}

		/// <summary>
		/// CRYPT_VERIFY_CERT_SIGN_SUBJECT_CERT / _ISSUER_CERT: the subject or issuer is a PCCERT_CONTEXT.
		/// </summary>
		public enum CertificateVerifyObjectType : uint
		{
			CERT_VERIFY_CERT_TYPE = 2
		}

		[Flags]
		public enum CryptVerifyCertificateSignatureFlags : uint
		{
			None = 0
		}

		[DllImport("crypt32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool CryptVerifyCertificateSignatureEx(IntPtr hCryptProv, uint dwCertEncodingType, uint dwSubjectType,
			IntPtr pvSubject, uint dwIssuerType, IntPtr pvIssuer, uint dwFlags, IntPtr pvReserved);
	}
}
