using System;
using System.Net;
using System.Net.Security;
using System.Reflection;
using Configuration.Utils;
using Configuration.Utils.Certificates;
using MonitorService.Model;
using Xunit;

namespace NasuniMonitor.Tests
{
    public class CertificateValidatorTests
    {
        /// <summary>
        /// The REST client's NasuniCertificateValidator: for the plug-in's requests (host id header) a custom CA must
        /// anchor the chain, and with host verification the certificate must name the host; others: the default verdict.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.1", true, true, SslPolicyErrors.RemoteCertificateChainErrors, true)]
        [InlineData("127.0.0.1", true, false, SslPolicyErrors.None, false)]       // signed by another CA
        [InlineData("10.0.0.1", true, true, SslPolicyErrors.None, false)]         // issued for another address
        [InlineData("10.0.0.1", false, true, SslPolicyErrors.RemoteCertificateNameMismatch, true)]
        [InlineData(null, true, true, SslPolicyErrors.RemoteCertificateChainErrors, false)] // no host id: not checked here
        public void ValidatorChecksChainToCustomCaAndHost(string host, bool verifyHost, bool sameCa, SslPolicyErrors errors, bool expected)
        {
            var ca = CertificateUtils.CreateCertificateAuthority();
            var server = CertificateUtils.CreateSignedServerCertificateWithPKI(ca, "127.0.0.1");
            var custom = sameCa ? ca : CertificateUtils.CreateCertificateAuthority();
            var request = WebRequest.Create("https://" + (host ?? "127.0.0.1") + ":8443/api/sysinfo");
            if (host != null)
                request.Headers[Settings.HEADER_HOST_ID] = Guid.Empty.ToString();
            var validator = (CertificateValidator)Activator.CreateInstance(typeof(Test).Assembly.GetType("NasuniMonitor.NasuniCertificateValidator"),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { custom, verifyHost }, null);

            Assert.Equal(expected, validator.ValidateCertificate(request, server, null, errors));
        }
    }
}
