using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

using BcCertificate = Org.BouncyCastle.X509.X509Certificate;


namespace Configuration.Utils
{
	/// <summary>
	/// Makes the self-signed CA and the server certificates it signs, and moves certificates to and
	/// from PEM and PFX. Certificates are built with BouncyCastle, since not every runtime can make
	/// them (Mono has no CertificateRequest).
	/// </summary>
	public static class CertificateUtils
	{
		private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

		private const int KeySize = 2048;
		private const string SignatureAlgorithm = "SHA256WITHRSA";
		private const string PemHeader = "-----BEGIN CERTIFICATE-----";
		private const string PemFooter = "-----END CERTIFICATE-----";


		/// <summary>
		/// Reads a certificate given as PEM or as bare Base64 of its DER bytes. An empty string gives
		/// an empty CertificateInfo. HasPrivateKey tells whether the text also carried a private key
		/// block; the key itself is not attached.
		/// </summary>
		public static CertificateInfo LoadCertificateFromString(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return new CertificateInfo();

			var base64 = value;
			var pem = Regex.Match(value, PemHeader + "(.*?)" + PemFooter, RegexOptions.Singleline);
			if (pem.Success)
				base64 = pem.Groups[1].Value;

			return new CertificateInfo
			{
				Certificate = new X509Certificate2(Convert.FromBase64String(Regex.Replace(base64, @"\s", ""))),
				HasPrivateKey = Regex.IsMatch(value, "-----BEGIN [A-Z ]*PRIVATE KEY-----")
			};
		}


		/// <summary>
		/// A self-signed CA named after Branding.Strings.CAName, with an exportable private key.
		/// </summary>
		public static X509Certificate2 CreateCertificateAuthority()
		{
			var random = new SecureRandom();
			var keys = GenerateKeys(random);
			var name = new X509Name("CN=" + Branding.Strings.CAName);

			var generator = NewGenerator(random, name, name, keys.Public, 20);
			generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
			generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign | KeyUsage.DigitalSignature));
			generator.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(keys.Public));

			var certificate = generator.Generate(new Asn1SignatureFactory(SignatureAlgorithm, keys.Private, random));
			Log.Debug("Created certificate authority {0}", certificate.SubjectDN);

			return ToX509Certificate2(certificate, keys.Private, random);
		}


		/// <summary>
		/// A server certificate for the given address (subject CN and alternative name), signed by
		/// the CA, with its own exportable private key.
		/// </summary>
		public static X509Certificate2 CreateSignedServerCertificateWithPKI(X509Certificate2 ca, string ipAddress)
		{
			if (ca == null || !ca.HasPrivateKey)
				throw new ArgumentException("The certificate authority has no private key", "ca");

			var random = new SecureRandom();
			var keys = GenerateKeys(random);
			var issuer = DotNetUtilities.FromX509Certificate(ca);

			IPAddress address;
			var alternativeName = IPAddress.TryParse(ipAddress, out address)
				? new GeneralName(GeneralName.IPAddress, ipAddress)
				: new GeneralName(GeneralName.DnsName, ipAddress);

			var generator = NewGenerator(random, issuer.SubjectDN, new X509Name("CN=" + ipAddress), keys.Public, 10);
			generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
			generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
			generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.IdKPServerAuth));
			generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(alternativeName));
			generator.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(keys.Public));
			generator.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifierStructure(issuer));

			// Signed through the CA's own key object, which also works for a key that may not be exported.
			var certificate = generator.Generate(new RsaSignatureFactory(ca.GetRSAPrivateKey()));
			Log.Debug("Created server certificate {0} signed by {1}", certificate.SubjectDN, certificate.IssuerDN);

			return ToX509Certificate2(certificate, keys.Private, random);
		}


		/// <summary>
		/// Writes the certificate with its private key as a PKCS#12 file without a password, so that
		/// new X509Certificate2(path) reads it back. The folder is created when missing.
		/// </summary>
		public static void SaveToPFX(string path, X509Certificate2 certificate)
		{
			var folder = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(folder))
				Directory.CreateDirectory(folder);

			File.WriteAllBytes(path, ToPkcs12(DotNetUtilities.FromX509Certificate(certificate),
				certificate.HasPrivateKey ? DotNetUtilities.GetKeyPair(certificate.PrivateKey).Private : null,
				new char[0], new SecureRandom()));
		}


		/// <summary>
		/// The certificate (no key) as PEM: 64 Base64 characters a line, CRLF line ends.
		/// </summary>
		public static string ExportToPEM(X509Certificate2 certificate)
		{
			var base64 = Convert.ToBase64String(certificate.Export(X509ContentType.Cert));

			var builder = new StringBuilder();
			builder.Append(PemHeader).Append("\r\n");
			for (var i = 0; i < base64.Length; i += 64)
			{
				builder.Append(base64, i, Math.Min(64, base64.Length - i)).Append("\r\n");
			}
			builder.Append(PemFooter).Append("\r\n");

			return builder.ToString();
		}


		//-----------------------------------------------------------------------------
		//
		// Implementation
		//
		//-----------------------------------------------------------------------------

		private static AsymmetricCipherKeyPair GenerateKeys(SecureRandom random)
		{
			var generator = new RsaKeyPairGenerator();
			generator.Init(new KeyGenerationParameters(random, KeySize));

			return generator.GenerateKeyPair();
		}


		private static X509V3CertificateGenerator NewGenerator(SecureRandom random, X509Name issuer, X509Name subject, AsymmetricKeyParameter publicKey, int years)
		{
			var generator = new X509V3CertificateGenerator();
			generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
			generator.SetIssuerDN(issuer);
			generator.SetSubjectDN(subject);
			generator.SetNotBefore(DateTime.UtcNow.Date.AddDays(-1));
			generator.SetNotAfter(DateTime.UtcNow.Date.AddYears(years));
			generator.SetPublicKey(publicKey);

			return generator;
		}


		private static byte[] ToPkcs12(BcCertificate certificate, AsymmetricKeyParameter privateKey, char[] password, SecureRandom random)
		{
			var store = new Pkcs12StoreBuilder().Build();
			var entry = new X509CertificateEntry(certificate);
			var alias = certificate.SubjectDN.ToString();
			if (privateKey != null)
				store.SetKeyEntry(alias, new AsymmetricKeyEntry(privateKey), new[] { entry });
			else
				store.SetCertificateEntry(alias, entry);

			using (var stream = new MemoryStream())
			{
				store.Save(stream, password, random);
				return stream.ToArray();
			}
		}


		/// <summary>
		/// SHA-256 RSA signatures made by a .NET key.
		/// </summary>
		private class RsaSignatureFactory : ISignatureFactory
		{
			private readonly RSA _key;

			public RsaSignatureFactory(RSA key)
			{
				_key = key;
			}

			public object AlgorithmDetails
			{
				get { return new AlgorithmIdentifier(PkcsObjectIdentifiers.Sha256WithRsaEncryption, DerNull.Instance); }
			}

			public IStreamCalculator CreateCalculator()
			{
				return new Calculator(_key);
			}

			private class Calculator : IStreamCalculator
			{
				private readonly RSA _key;
				private readonly MemoryStream _stream = new MemoryStream();

				public Calculator(RSA key)
				{
					_key = key;
				}

				public Stream Stream
				{
					get { return _stream; }
				}

				public object GetResult()
				{
					return new SimpleBlockResult(_key.SignData(_stream.ToArray(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
				}
			}
		}


		private static X509Certificate2 ToX509Certificate2(BcCertificate certificate, AsymmetricKeyParameter privateKey, SecureRandom random)
		{
			var password = Guid.NewGuid().ToString("N");

			return new X509Certificate2(ToPkcs12(certificate, privateKey, password.ToCharArray(), random), password,
				X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
		}
	}
}
