/*
 * Runs one TCP listener per AMQP port for the Nasuni hosts. Each listener lives in a thread-pool
 * loop that builds filer objects for the group's enabled hosts, serves connections, and retries
 * five seconds after the server returns or fails, until the token is cancelled. Each accepted
 * client gets its own work item, which runs a FilersMonitor over the group's filers. The
 * constructor installs a process-wide certificate validation callback that Dispose puts back, and
 * Dispose blocks on the shared _stopped event that the workers set.
 */
using IO.Swagger.Api;
using MonitorService.Model;
using MonitorService.Model.Filters;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace NasuniMonitor
{
    public class Monitor : IDisposable
    {
        [CLSCompliant(false)]
        public Monitor(List<IMonitoredHost> hosts, CancellationToken token)
        {
            // The settings must exist before SetupCertificateValidation, because the choice of
            // callback reads them.
            _settings = new GlobalSettings(hosts); 
            SetupCertificateValidation();

            var groups = GroupHosts(hosts);

            foreach(var group in groups)
            {
                // Each group runs in its own work item, and filers are rebuilt on every pass, so a
                // host whose Filer failed to construct is tried again on the next pass.
                ThreadPool.QueueUserWorkItem(delegate (object o)
                {
                    while (!token.IsCancellationRequested)
                    {
                        try
                        {
                            var hostObject = CreateFilers(group);

                            try
                            {
                                // The list is empty when every host in the group is disabled or
                                // failed to construct; the worker then ends for good instead of
                                // retrying.
                                if (hostObject.Count == 0)
                                {
                                    Log.Info("No filers to monitor. Done.");
                                    break;
                                }

                                // Run server
                                RunServer(host: hostObject.First(), hosts: hostObject, token: token);
                            }
                            finally
                            {
                                // Filers are disposed whether RunServer returns or throws, so each
                                // pass starts with fresh ones.
                                foreach (var h in hostObject)
                                {
                                    h.Dispose();
                                }

                                // The event is manual-reset, so once any group's worker gets here,
                                // every later wait in Dispose returns at once.
                                _stopped.Set();
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error("Failed to run server for {0}. {1}", string.Join(", ", group.Select(g => g.HostName)), e.ToString());
                        }

                        // The wait returns early when the token is cancelled, and the while check
                        // then ends the loop.
                        token.WaitHandle.WaitOne(5000);
                    }
                });
            }
        }

        [CLSCompliant(false)]
        private List<Filer> CreateFilers(List<IMonitoredHost> group)
        {
            // Disabled hosts, and hosts whose Filer constructor throws, become null and are
            // filtered out, so one bad host does not stop the rest of its group.
            return group.Select(obj =>
            {
                try
                {
                    if (obj.IsEnabled)
                    {
                        return new Filer(_settings, new DefaultApi(Filer.MakeBaseApiUri(obj.HostName)), obj);
                    }
                    return null;
                }
                catch (Exception e)
                {
                    Log.Error("Failed to initialize filer for {0} ({1}). Filer will not be monitored. Error: {2}", 
                        obj.HostName, obj.Id, e.Message);
                    return null;
                }
            }).Where(obj => obj != null).ToList();
        }

        private void SetupCertificateValidation()
        {
            // ServicePointManager settings are process-wide and apply to every HttpWebRequest in
            // the process, not only the filers' requests.
            ServicePointManager.SecurityProtocol 
                    = SecurityProtocolType.Tls
                    | SecurityProtocolType.Tls11 
                    | SecurityProtocolType.Tls12;

            // The previous callback is saved so Dispose can reinstate it.
            _oldCallback = ServicePointManager.ServerCertificateValidationCallback;

            if (_settings.EnableCertificateValidation)
            {
                ServicePointManager.ServerCertificateValidationCallback = CustomValidation;
            }
            else
            {
                ServicePointManager.ServerCertificateValidationCallback = IgnoreErrors;
            }
        }

        private bool IgnoreErrors(
            Object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // Only the filers' requests, which carry the host id header, skip the validation.
            var request = sender as HttpWebRequest;
            // Because && binds tighter than ||, a certificate with policy errors passes only when
            // the sender is an HttpWebRequest carrying the host id header.
            return sslPolicyErrors == SslPolicyErrors.None || request != null && request.Headers[Settings.HEADER_HOST_ID] != null;
        }

        private bool CustomValidation(
            Object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            Log.Trace("ServerCertificateValidationCallback: {0}", sender);
            var request = sender as HttpWebRequest;

            if (request == null)
            {
                Log.Trace("Validation is not supported for this sender. Use default validation");
                return sslPolicyErrors == SslPolicyErrors.None;
            }

            Log.Trace("Address {0}", request.Address);

            var hostId = request.Headers[Settings.HEADER_HOST_ID];

            if (hostId != null)
            {
                Log.Trace("Check api protocol for host {0}", hostId);
                // Hosts whose API protocol is http or both accept any certificate; other protocols
                // are checked by NasuniCertificateValidator against that host's configured
                // certificate and host-validation flag.
                var protocol = _settings.GetApiProtocol(hostId);
                if (protocol == NasuniApiProtocol.http || protocol == NasuniApiProtocol.both)
                {
                    Log.Trace("Protocol is {0}. Accept certificate unconditionally", protocol);
                    return true;
                }
                Log.Trace("Protocol is {0}. Run certificate validation routine", protocol);
                return new NasuniCertificateValidator(_settings.GetApiCertificate(hostId), _settings.GetEnableHostValidation(hostId)).ValidateCertificate(sender, certificate, chain, sslPolicyErrors);
            }
            else
            {
                Log.Trace("Web header doesn't have information about host id.");
                // An HttpWebRequest without the host id header is rejected even when
                // sslPolicyErrors is None.
                return false;
            }
        }

        private List<List<IMonitoredHost>> GroupHosts(IList<IMonitoredHost> hosts)
        {
            var resp = new List<List<IMonitoredHost>>();

            // Non-Nasuni hosts are dropped, and the grouping key is the AMQP_PORT string. For
            // example, hosts with no port parameter, "5671" and "5672" form two groups: the first
            // two together and the third alone.
            foreach (var group in hosts.Where(o => o.HostType == StorageDeviceType.Nasuni)
                .GroupBy(o => o.Parameters.GetValueOrDefault("AMQP_PORT", "5671")))
            {
                resp.Add(group.ToList());
            }

            return resp;
        }

        [CLSCompliant(false)]
        public static void RunServer(Filer host, List<Filer> hosts, CancellationToken token)
        {
            Log.Trace("RunServer for {0} hosts", hosts.Count);

            // The listener takes the first filer's AmqpPort for the whole group and listens on all
            // interfaces.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Any, host.AmqpPort);

            // Stopping the listener on cancellation unblocks AcceptTcpClient, which then throws
            // the Interrupted SocketException handled below.
            token.Register(delegate
            {
                listener.Stop(); // Stop listening
            });

            listener.Start();

            while (true)
            {
                try
                {                    
                    if (token.IsCancellationRequested)
                    {
                        Log.Info("Stop listening to {0}", host.AmqpPort);
                        listener.Stop(); // Stop listening
                        break;
                    }
                    Log.Trace("Waiting for a client to connect...");

                    //blocks until a client has connected to the server
                    var client = listener.AcceptTcpClient(); // Block the call, if needed.
                                                             //create a thread to handle communication 
                                                             //with connected client
                    Log.Trace("Client connected. Start processing thread");
                    ThreadPool.QueueUserWorkItem(delegate (object o)
                    {
                        try
                        {
                            // Every client on this port shares the same filers list and the first
                            // filer's AMQP server certificate, and the monitor is disposed when
                            // Run returns or throws.
                            using (var monitor = new FilersMonitor(hosts, new AmqpEventSource(client, hosts.First().AmqpServerCertificate)))
                            {
                                monitor.Run(token);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error("ProcessClient failed: {0}", e.ToString());
                        }
                    });

                }
                catch (System.Net.Sockets.SocketException er)
                {
                    // Interrupted is how a cancelled, blocked accept ends the loop; other socket
                    // errors are logged and accepting continues.
                    if (er.SocketErrorCode == System.Net.Sockets.SocketError.Interrupted)
                    {
                        Log.Info("Listener has been interrupted");
                        break;
                    }
                    else
                    {
                        Log.Error("Socket error: {0}", er.ToString());
                    }
                }
                catch (Exception er)
                {
                    Log.Error("Error: {0}", er.ToString());
                }
            }

        }

        public void Dispose()
        {
            // Wait while filers is stopped. Wait 5 sec for each iterations
            var cnt = 10;
            // cnt counts down from 10 to -1, allowing up to eleven five-second waits, about 55
            // seconds, before giving up.
            while (cnt >= 0 && !_stopped.WaitOne(5000))
            {
                --cnt;
                Log.Info("Wait while filers auditing is stopped");
            }

            // cnt below zero means _stopped was never set within the allowed waits.
            if(cnt < 0)
            {
                Log.Info("Warn failed to disable auditing on some volumes");
            }
            else
            {
                Log.Info("All filers have been stopped. Destroy server.");
            }

            // The saved callback is restored even when the wait timed out.
            ServicePointManager.ServerCertificateValidationCallback = _oldCallback;

        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private RemoteCertificateValidationCallback _oldCallback;

        private GlobalSettings _settings;

        /// <summary>
        /// This event is set in each group worker's finally block and waited on by Dispose.
        /// </summary>
        private ManualResetEvent _stopped = new ManualResetEvent(false);
    }
}
