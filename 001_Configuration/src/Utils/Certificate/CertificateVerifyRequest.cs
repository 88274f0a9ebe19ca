/*
 * Wraps the certificate whose signature CertificateVerify checks against a CA.
 */
using System.Security.Cryptography.X509Certificates;

namespace Configuration.Utils.Certificate
{
	public class CertificateVerifyRequest
	{
		public X509Certificate2 Certificate {get;set;}
	}
}
