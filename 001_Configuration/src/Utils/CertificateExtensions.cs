using System;
using System.Security.Cryptography.X509Certificates;

using Org.BouncyCastle.Security;


namespace Configuration.Utils
{
	public static class CertificateExtensions
	{
		private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// True when the certificate's signature checks out against the CA's public key (a managed
		/// check, so it works where crypt32 is not available); any failure gives false.
		/// </summary>
		public static bool VerifySigned(this X509Certificate2 certificate, X509Certificate2 ca)
		{
			try
			{
				var issuer = DotNetUtilities.FromX509Certificate(ca);
				var subject = DotNetUtilities.FromX509Certificate(certificate);

				if (!subject.IssuerDN.Equivalent(issuer.SubjectDN))
					return false;

				subject.Verify(issuer.GetPublicKey());
				return true;
			}
			catch (Exception ex)
			{
				Log.Debug("Certificate {0} is not signed by {1}. {2}", certificate?.Subject, ca?.Subject, ex.Message);
			}

			return false;
		}
	}
}
