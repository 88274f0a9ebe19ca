/*
 * Exercises the certificate helpers end to end. A CA is created and saved as PFX in a fresh
 * temporary folder, then reloaded and used to sign a server certificate for 127.0.0.1. Both
 * certificates are checked for private keys, subject, issuer and signature. The CA's PEM text is
 * loaded back, and a loopback TLS session proves that a client which accepts only certificates
 * signed by that CA accepts the server certificate.
 */
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Configuration.Utils;
using Configuration.Utils.Certificates;
using Xunit;

namespace Configuration.Tests
{
    public class CertificateTests
    {
        /// <summary>
        /// The monitor's AMQP server: a CA and a server certificate for the address are made, kept as
        /// password-less PFX files, read back, checked against the CA and served over TLS; the CA goes
        /// to the filer as PEM.
        /// </summary>
        [Fact]
        public void CertificatesAreMadeSavedVerifiedAndServed()
        {
            var folder = Path.Combine(Path.GetTempPath(), "cfgtests-" + Path.GetRandomFileName(), "Data");
            // Nothing here creates the random folder, so SaveToPFX has to create it for the reload
            // on the next line to work.
            CertificateUtils.SaveToPFX(Path.Combine(folder, "certca.pfx"), CertificateUtils.CreateCertificateAuthority());
            // The CA is read back from the PFX before signing, so the signing key is the one that
            // the file kept.
            var ca = new X509Certificate2(Path.Combine(folder, "certca.pfx"));
            CertificateUtils.SaveToPFX(Path.Combine(folder, "certserver.pfx"), CertificateUtils.CreateSignedServerCertificateWithPKI(ca, "127.0.0.1"));
            var server = new X509Certificate2(Path.Combine(folder, "certserver.pfx"));

            Assert.True(ca.HasPrivateKey && server.HasPrivateKey);
            Assert.Equal("CN=127.0.0.1", server.Subject);
            Assert.Equal(ca.Subject, server.Issuer);
            Assert.True(server.VerifySigned(ca));
            // A different CA must not verify the server certificate, and the check is not
            // symmetric: the CA is not signed by the server.
            Assert.False(server.VerifySigned(CertificateUtils.CreateCertificateAuthority()));
            Assert.False(ca.VerifySigned(server));

            var pem = CertificateUtils.ExportToPEM(ca);
            Assert.StartsWith("-----BEGIN CERTIFICATE-----\r\n", pem);
            // Replacing CRLF with LF checks that either line ending loads. An empty string gives a
            // result whose Certificate is null rather than an exception.
            Assert.Equal(ca.Thumbprint, CertificateUtils.LoadCertificateFromString(pem.Replace("\r\n", "\n")).Certificate.Thumbprint);
            Assert.Null(CertificateUtils.LoadCertificateFromString("").Certificate);

            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint for
            // the client.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var serve = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var tls = new SslStream(client.GetStream()))
                {
                    tls.AuthenticateAsServer(server);
                    // The single byte written after the handshake gives the client something to
                    // read, which proves that the session carries data.
                    tls.WriteByte(0xCE);
                }
            });
            serve.Start();
            using (var client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
            using (var tls = new SslStream(client.GetStream(), false, (s, c, ch, e) => new X509Certificate2(c).VerifySigned(ca)))
            {
                tls.AuthenticateAsClient("127.0.0.1");
                Assert.Equal(0xCE, tls.ReadByte());
            }
            serve.Join();
            listener.Stop();
            // Deletes the random parent of Data, which holds both PFX files.
            Directory.Delete(Path.GetDirectoryName(folder), true);
        }
    }
}
