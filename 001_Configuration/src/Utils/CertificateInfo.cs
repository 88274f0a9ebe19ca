/*
 * Carries an X.509 certificate and a flag saying whether it holds a private key.
 */
namespace Configuration.Utils
{
    using System.Security.Cryptography.X509Certificates;

    public struct CertificateInfo
    {
        public X509Certificate2 Certificate;

        public bool HasPrivateKey;
    }
}
