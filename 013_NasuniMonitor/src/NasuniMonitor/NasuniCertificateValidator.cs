/*
 * Adapts the CertificateValidator base to WebRequest senders. CheckSender accepts only a
 * WebRequest that carries a non-empty host-id header, and GetRemoteEndpoint reports the host name
 * of the request URI, or an empty string for any other sender.
 */
using Configuration.Utils.Certificates;
using MonitorService.Model;
using Dalsanor.Common;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace NasuniMonitor
{
    class NasuniCertificateValidator : CertificateValidator
    {
        internal NasuniCertificateValidator(X509Certificate2 customCertificate, bool enableHostVerification) :
            base(customCertificate, enableHostVerification)
        {
        }

        protected override bool CheckSender(object sender)
        {
            var request = sender as WebRequest;
            if (null == request)
            {
                Log.Trace("Validation is not supported for this sender");
                return false;
            }
            // Requests without the host-id header are rejected here, which is why TestEx adds that
            // header to its test requests.
            if (request.Headers[Settings.HEADER_HOST_ID].IsNullOrEmpty())
            {
                return false;
            }
            return true;
        }

        protected override string GetRemoteEndpoint(object sender)
        {
            var request = sender as WebRequest;
            if (null == request)
            {
                return "";
            }
            return request.RequestUri.Host;
        }
    }
}
