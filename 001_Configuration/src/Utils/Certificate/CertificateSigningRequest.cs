/*
 * Holds the inputs for a certificate signing request: certificate, validity length, signature
 * algorithm name, key specification and extensions.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Configuration.Utils.Certificate
{
	public class CertificateSigningRequest
	{
		public X509Certificate2 Certificate { get; set; }
		public TimeSpan ExpirationLength { get; set; }
		public String SignatureAlgorithm { get; set; }

		public int KeySpecification { get; set; }

		public X509ExtensionCollection Extensions { get; set; }
	}
}
