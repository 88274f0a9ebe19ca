using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509.Extension;


namespace Configuration.Utils.Certificates
{
	/// <summary>
	/// Server certificate check for outgoing TLS requests. A sender the subclass does not accept gets
	/// the default verdict (no policy errors). Otherwise a custom CA, when given, must anchor the
	/// chain in place of the system store, and with host verification on, the certificate must name
	/// the endpoint the subclass reports.
	/// </summary>
	public abstract class CertificateValidator
	{
		protected static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

		private readonly X509Certificate2 _customCertificate;
		private readonly bool _enableHostVerification;

		protected CertificateValidator(X509Certificate2 customCertificate, bool enableHostVerification)
		{
			_customCertificate = customCertificate;
			_enableHostVerification = enableHostVerification;
		}

		protected abstract bool CheckSender(object sender);

		protected abstract string GetRemoteEndpoint(object sender);

		public bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if (!CheckSender(sender))
			{
				Log.Trace("Sender is not validated here. Use default validation");
				return sslPolicyErrors == SslPolicyErrors.None;
			}

			if (certificate == null)
			{
				Log.Warn("No server certificate");
				return false;
			}

			var server = new X509Certificate2(certificate);

			if (_customCertificate != null)
			{
				if (!IsIssuedBy(server, chain, _customCertificate))
				{
					Log.Warn("Server certificate {0} does not chain to the custom certificate {1}", server.Subject, _customCertificate.Subject);
					return false;
				}
				sslPolicyErrors &= ~SslPolicyErrors.RemoteCertificateChainErrors;
			}

			// The name is checked here against the subclass's endpoint, or not at all.
			sslPolicyErrors &= ~SslPolicyErrors.RemoteCertificateNameMismatch;
			if (_enableHostVerification)
			{
				var endpoint = GetRemoteEndpoint(sender);
				if (!MatchesHost(server, endpoint))
				{
					Log.Warn("Server certificate {0} is not issued for {1}", server.Subject, endpoint);
					return false;
				}
			}

			if (sslPolicyErrors != SslPolicyErrors.None)
				Log.Warn("Server certificate {0} failed validation: {1}", server.Subject, sslPolicyErrors);

			return sslPolicyErrors == SslPolicyErrors.None;
		}

		/// <summary>
		/// The server certificate, or a certificate of the chain built for it, is the custom one or is
		/// signed by it.
		/// </summary>
		private static bool IsIssuedBy(X509Certificate2 server, X509Chain chain, X509Certificate2 custom)
		{
			var links = new[] { server }.Concat(chain == null
				? Enumerable.Empty<X509Certificate2>()
				: chain.ChainElements.Cast<X509ChainElement>().Select(element => element.Certificate));

			return links.Any(link => link.Thumbprint == custom.Thumbprint || link.VerifySigned(custom));
		}

		private static bool MatchesHost(X509Certificate2 server, string host)
		{
			if (string.IsNullOrEmpty(host))
				return false;

			var names = new System.Collections.Generic.List<string>();
			var extension = DotNetUtilities.FromX509Certificate(server).GetExtensionValue(X509Extensions.SubjectAlternativeName);
			if (extension != null)
			{
				foreach (var name in GeneralNames.GetInstance(X509ExtensionUtilities.FromExtensionValue(extension)).GetNames())
				{
					names.Add(name.TagNo == GeneralName.IPAddress
						? new IPAddress(Asn1OctetString.GetInstance(name.Name).GetOctets()).ToString()
						: name.Name.ToString());
				}
			}

			if (names.Count == 0)
				names.Add(server.GetNameInfo(X509NameType.SimpleName, false));

			return names.Any(name => NameMatches(name, host));
		}

		private static bool NameMatches(string name, string host)
		{
			IPAddress nameAddress, hostAddress;
			if (IPAddress.TryParse(name, out nameAddress) && IPAddress.TryParse(host, out hostAddress))
				return nameAddress.Equals(hostAddress);

			if (name.StartsWith("*.", StringComparison.Ordinal))
			{
				var dot = host.IndexOf('.');
				return dot > 0 && string.Equals(name.Substring(1), host.Substring(dot), StringComparison.OrdinalIgnoreCase);
			}

			return string.Equals(name, host, StringComparison.OrdinalIgnoreCase);
		}
	}
}
