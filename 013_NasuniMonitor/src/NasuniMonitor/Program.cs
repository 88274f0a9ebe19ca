/*
 * Runs the Nasuni monitoring loop and a one-off connection test. Monitor polls once a second and
 * rebuilds the hosts and the Monitor server whenever _valid_hosts is 0, which is both its starting
 * value and what a configuration change resets it to. TestEx instead sets process-wide TLS
 * validation through SetupSsl, queries the filer's system info and volumes, and restores the
 * previous validation callback afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MonitorService.Model;
using MonitorService.Model.Filters;
using Configuration.Utils;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace NasuniMonitor
{
    public class Program : IActivityMonitor
    {
        private static readonly NLog.Logger Log =
            NLog.LogManager.GetCurrentClassLogger();
        private IList<IMonitoredHost> _hosts = new List<IMonitoredHost>();

        /// <summary>
        /// 0 means the host list must be rebuilt and 1 means it is current; it is changed only
        /// through Interlocked because the configuration event may arrive on another thread.
        /// </summary>
        private int _valid_hosts = 0;
        private CancellationTokenSource _server_cancel_source = new CancellationTokenSource();
        private Monitor _server = null;

        /// <summary>
        /// Only flags the change; the rebuild itself happens on the next pass of the Monitor loop.
        /// </summary>
        private void Agent_ConfigurationChanged(object sender, EventArgs e)
        {
            Log.Debug("Configuration changed");
            Interlocked.Exchange(ref _valid_hosts, 0);
        }

        /// <summary>
        /// Cancels the current server token before disposing the hosts and the server. Each host
        /// must implement IDisposable, or the cast throws.
        /// </summary>
        private void Clean()
        {
            _server_cancel_source.Cancel();
            foreach (var h in _hosts)
            {
                ((IDisposable)h).Dispose();
            }
            if (_server != null)
            {
                _server.Dispose();
                _server = null;
            }
        }

        /// <summary>
        /// Replaces the filters of every output with that host's defaults plus the Nasuni
        /// permission optimization filter.
        /// </summary>
        private IList<IMonitoredHost> GetAndSetupHosts(IAgent agent)
        {
            var hosts = agent.QueryMonitoredHosts();
            foreach (var h in hosts)
            {
                foreach (var o in h.Outputs)
                {
                    o.Filters = DefaultFilters.Create(h, new List<IFilter>()
                                {
                                    new Filter.NasuniPermissionOptimizationFilter()
                                });
                }
            }
            return hosts;
        }

        public void Monitor(IAgent agent, Dalsanor.Common.Threading.CancellationToken cancelToken)
        {
            agent.ConfigurationChanged += Agent_ConfigurationChanged;
            while (true)
            {
                if (cancelToken.IsCancelled)
                {
                    Clean();
                    return;
                }
                // Atomically claims a pending rebuild by turning 0 into 1, so a change that
                // arrives during the rebuild sets it back to 0 and triggers another pass.
                if (Interlocked.CompareExchange(ref _valid_hosts, 1, 0) == 0)
                {
                    Log.Trace("Dispose old hosts");
                    Clean();
                    Log.Trace("Query new hosts");
                    _hosts = GetAndSetupHosts(agent);
                    // A fresh source is needed because Clean cancelled the previous one.
                    _server_cancel_source = new CancellationTokenSource();
                    Log.Trace("Start AMQP server");
                    _server = new Monitor(_hosts.ToList(), _server_cancel_source.Token);
                }
                // Waits up to one second, or less if cancellation signals the handle, before
                // checking again.
                cancelToken.WaitHandle.WaitOne(1000);
            }
        }

        /// <summary>
        /// Changes process-wide ServicePointManager settings, so they affect every HTTPS request in
        /// the process, not only this test.
        /// </summary>
        private static void SetupSsl(NasuniApiProtocol protocol, string customCertificateString, bool validateHost)
        {
            // The certificate is loaded before the protocol is checked, so it is loaded even when
            // validation is later skipped.
            System.Security.Cryptography.X509Certificates.X509Certificate2 customCertificate =
            Configuration.Utils.CertificateUtils.LoadCertificateFromString(customCertificateString).Certificate;

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback =
                 (sender, certificate, chain, sslPolicyErrors) =>
                 {
                     Log.Trace("ServerCertificateValidationCallback: {0}", sender);
                     var req = sender as HttpWebRequest;
                     if (null != req)
                     {
                         Log.Trace("Address {0}", req.Address);
                         Log.Trace("Connection {0}", req.Connection);
                         Log.Trace("Keys {0}", string.Join(", ", req.Headers.AllKeys));
                     }
                     // HttpsIgnoreCertificateErrors accepts any certificate without validation.
                     if (protocol == NasuniApiProtocol.HttpsIgnoreCertificateErrors)
                     {
                         Log.Trace("Https ignore errors selected. Skip validation");
                         return true;
                     }
                     // A new validator is created on each callback, using the certificate and
                     // host-validation flag captured from SetupSsl's arguments.
                     var validator = new NasuniCertificateValidator(customCertificate, validateHost);
                     return validator.ValidateCertificate(sender, certificate, chain, sslPolicyErrors);
                 };
        }
        public String Test(params String[] param)
        {
            throw new NotSupportedException();
        }

        public object TestEx(object parameters)
        {
            var result = new TestNasuniResult();
            // Saved so that the finally block can restore the callback that SetupSsl replaces; the
            // SecurityProtocol value set there stays in effect.
            RemoteCertificateValidationCallback prevSslCb = ServicePointManager.ServerCertificateValidationCallback;
            try
            {
                Log.Debug("Run test {0}", System.AppDomain.CurrentDomain.FriendlyName);
                // A null or wrongly typed parameter makes input null; the resulting exception is
                // caught below and reported as a failed result.
                var input = parameters as TestNasuniInput;
                // A missing protocol defaults to Https, and a missing ValidateHost defaults to
                // true.
                var protocol = input.HostApiProtocol.HasValue ? input.HostApiProtocol.Value : NasuniApiProtocol.Https;
                SetupSsl(protocol, input.ApiCaCert, input.ValidateHost ?? true);
                // The URL always uses https on port 8443, whatever protocol was chosen; the
                // protocol only changes how certificates are validated.
                var host = new IO.Swagger.Api.DefaultApi("https://" + input.Host + ":8443/api");
                // NasuniCertificateValidator.CheckSender requires a non-empty host-id header, and
                // this value lets test requests pass that check.
                host.Configuration.AddDefaultHeader(Settings.HEADER_HOST_ID, Guid.Empty.ToString());
                host.Configuration.Username = input.ApiKeyName;
                host.Configuration.Password = input.ApiKeyValue;

                var sysInfo = host.SysinfoGet();
                result.Successful = true;
                result.Hostname = sysInfo.Hostname;
                result.IpList = sysInfo.IpList;
                result.Os = sysInfo.Os;
                result.Platform = sysInfo.Platform;
                result.PlatformGuid = sysInfo.PlatformGuid;
                result.SerialNumber = sysInfo.SerialNumber;
                result.Version = sysInfo.Version;
                foreach (var v in host.VolumesGet())
                {
                    result.Volumes.Add(new TestNasuniResult.NasuniValumeInfo() { Guid = v.Guid, Name = v.Name });
                }
                result.Message = string.Format("Connected successfully to {0} ({1})\nVersion: {2}\nOs: {3}\nPlatform: {4}\nAddresses: {5}\nSerial number: {6}",
                    sysInfo.Hostname,
                    MonitorService.Model.Utils.EnumValue.FindDescriptionFor<NasuniApiProtocol>(protocol),
                    sysInfo.Version,
                    sysInfo.Os,
                    sysInfo.Platform,
                    string.Join(",", sysInfo.IpList.ToArray()),
                    sysInfo.SerialNumber);
            }
            catch (Exception ex)
            {
                // Errors are returned in the result rather than thrown to the caller.
                Log.Error("TestEx failed. {0}", ex.ToString());
                result.Successful = false;
                result.Message = ex.Message;
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = prevSslCb;
            }
            return result;
        }
    }
}
