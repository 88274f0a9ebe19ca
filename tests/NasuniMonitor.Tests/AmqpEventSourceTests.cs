/*
 * Runs an AmqpEventSource over TLS on a loopback socket and talks to it as an AMQP 0-9-1 client
 * would. The constructor starts a listener on a free port and a background task that accepts one
 * connection, hands it to the source with a self-signed certificate, and records each received
 * message as "tag message" in a shared list. Each test connects through Connect and exchanges
 * frames through FrameReader. It then waits for the server task to end before checking that list.
 * Dispose cancels the token given to Run and stops the listener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Amqp;
using Xunit;

namespace NasuniMonitor.Tests
{
    public class AmqpEventSourceTests : IDisposable
    {
        /// <summary>
        /// Static and lazy, so openssl runs at most once per test process, and every test instance
        /// shares the one certificate.
        /// </summary>
        static readonly Lazy<X509Certificate2> Certificate = new Lazy<X509Certificate2>(MakeCertificate);

        /// <summary>
        /// Port 0 lets the system pick a free port; Connect reads the chosen port back from
        /// LocalEndpoint.
        /// </summary>
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        /// <summary>
        /// Filled from the server task under a lock; the tests read it only after _server.Wait has
        /// returned.
        /// </summary>
        readonly List<string> _received = new List<string>();
        readonly Task _server;

        public AmqpEventSourceTests()
        {
            _listener.Start();
            _server = Task.Run(() =>
            {
                // AcceptTcpClient blocks until the test connects, and only one client is accepted.
                // xUnit builds a new instance for each test, so each test gets its own listener
                // and server.
                var source = new AmqpEventSource(_listener.AcceptTcpClient(), Certificate.Value);
                source.OnMessageReceived += (tag, message) => { lock (_received) _received.Add(tag + " " + message); };
                source.Run(_cancel.Token);
            });
        }

        [Fact]
        public void Handshake_Publish_Heartbeat_Close()
        {
            using (var client = Connect())
            {
                // The AMQP 0-9-1 protocol header; the server must answer it with Connection.Start.
                client.Write(Encoding.ASCII.GetBytes("AMQP\0\0\x09\x01"));
                var reader = new FrameReader(client);
                var start = Assert.IsType<ConnectionStartMethod>(reader.NextFrame());
                Assert.Equal(9, start.VersionMinor.Value);

                var startOk = new ConnectionStartOkMethod();
                startOk.Mechanism.Value = "PLAIN";
                startOk.Response.Value = "\0guest\0guest";
                startOk.Locale.Value = "en_US";
                reader.WriteFrame(startOk);
                var tune = Assert.IsType<ConnectionTuneMethod>(reader.NextFrame());
                // The client echoes the server's frame maximum in Tune-Ok, so the server's offer
                // must stay within 131072.
                Assert.True(tune.FrameMax.Value <= 131072);

                var tuneOk = new ConnectionTuneOkMethod();
                tuneOk.FrameMax.Value = tune.FrameMax.Value;
                reader.WriteFrame(tuneOk);
                var open = new ConnectionOpenMethod();
                open.Path.Value = "/";
                reader.WriteFrame(open);
                Assert.IsType<ConnectionOpenOkMethod>(reader.NextFrame());

                // From here on, every frame except heartbeats and connection-class methods goes on
                // channel 1 via OnChannel, and Open-Ok must name that channel.
                reader.WriteFrame(OnChannel(new ChannelOpenMethod()));
                Assert.Equal(1, Assert.IsType<ChannelOpenOkMethod>(reader.NextFrame()).Properties.Channel.Value);
                // Confirm.Select puts the channel into publisher-confirm mode, which is why each
                // publish below must be answered by a Basic.Ack.
                reader.WriteFrame(OnChannel(new ConfirmSelectMethod()));
                Assert.IsType<ConfirmSelectOkMethod>(reader.NextFrame());

                // Two messages; the second body comes in two frames.
                var messages = new[] { "{\"n\":1}", "{\"n\":2,\"text\":\"split body\"}" };
                for (var i = 0; i < messages.Length; i++)
                {
                    var publish = new BasicPublishMethod();
                    publish.ExchangeName.Value = "";
                    publish.RoutingKey.Value = "q1";
                    reader.WriteFrame(OnChannel(publish));
                    var data = Encoding.UTF8.GetBytes(messages[i]);
                    var header = new ContentHeader();
                    // Class 60 is AMQP's basic class. BodySize is the whole body, which the source
                    // must reassemble from however many body frames follow.
                    header.Payload.Class.Value = 60;
                    header.Payload.BodySize.Value = (ulong)data.Length;
                    reader.WriteFrame(OnChannel(header));
                    // The first message (7 bytes) goes in one frame. The second is 27 bytes, so
                    // half is 13 and the body goes as 13 + 14 bytes.
                    var half = i == 0 ? data.Length : data.Length / 2;
                    reader.WriteFrame(OnChannel(new ContentBody { Payload = { Data = Slice(data, 0, half) } }));
                    if (half < data.Length)
                        reader.WriteFrame(OnChannel(new ContentBody { Payload = { Data = Slice(data, half, data.Length - half) } }));

                    var ack = Assert.IsType<BasicAckMethod>(reader.NextFrame());
                    // Delivery tags count from 1 per channel, so the i-th publish is acked with i
                    // + 1.
                    Assert.Equal((ulong)(i + 1), ack.Tag.Value);
                }

                // The source must answer a heartbeat with a heartbeat.
                reader.WriteFrame(new Heartbeat());
                Assert.IsType<Heartbeat>(reader.NextFrame());

                var channelClose = new ChannelCloseMethod();
                channelClose.ReplyCode.Value = 200;
                channelClose.ReplyText.Value = "done";
                reader.WriteFrame(OnChannel(channelClose));
                Assert.IsType<ChannelCloseOkMethod>(reader.NextFrame());
                var close = new ConnectionCloseMethod();
                close.ReplyCode.Value = 200;
                close.ReplyText.Value = "done";
                reader.WriteFrame(close);
                Assert.IsType<ConnectionCloseOkMethod>(reader.NextFrame());
                // After Close-Ok, Run must return within 5 seconds; the wait also makes sure every
                // message callback has run before _received is checked.
                Assert.True(_server.Wait(5000));

                // Both bodies arrive whole and in publish order, including the one split over two
                // frames.
                Assert.Equal(new[] { "127.0.0.1 " + messages[0], "127.0.0.1 " + messages[1] }, _received);
            }
        }

        [Fact]
        public void WrongProtocolHeader_IsAnsweredWithTheSupportedOneAndClosed()
        {
            using (var client = Connect())
            {
                // A protocol header the source does not accept.
                client.Write(Encoding.ASCII.GetBytes("AMQP\0\x01\0\0"));
                var answer = new byte[8];
                var read = 0;
                // Read may return fewer bytes than asked, so the loop gathers all 8. A 0 would
                // mean the connection closed before the full answer.
                while (read < 8)
                {
                    var n = client.Read(answer, read, 8 - read);
                    Assert.NotEqual(0, n);
                    read += n;
                }
                Assert.Equal(Encoding.ASCII.GetBytes("AMQP\0\0\x09\x01"), answer);
                Assert.True(_server.Wait(5000));
                // Once the server task has ended, a read returns 0 because the source closed the
                // connection.
                Assert.Equal(0, client.Read(answer, 0, 8));
                Assert.Empty(_received);
            }
        }

        static byte[] Slice(byte[] data, int offset, int count)
        {
            var result = new byte[count];
            Array.Copy(data, offset, result, 0, count);
            return result;
        }

        /// <summary>
        /// Sets the channel on the frame itself and returns it, so it can wrap a frame inline.
        /// </summary>
        static Frame OnChannel(Frame frame)
        {
            frame.Properties.Channel.Value = 1;
            return frame;
        }

        SslStream Connect()
        {
            // The 10-second ReceiveTimeout makes a silent server fail the read instead of hanging
            // the test.
            var tcp = new TcpClient("127.0.0.1", ((IPEndPoint)_listener.LocalEndpoint).Port) { ReceiveTimeout = 10000 };
            // The callback accepts any server certificate because the certificate is self-signed.
            // leaveInnerStreamOpen is false, so disposing the SslStream also closes the TCP
            // stream.
            var ssl = new SslStream(tcp.GetStream(), false, (s, c, ch, e) => true);
            ssl.AuthenticateAsClient("127.0.0.1");
            return ssl;
        }

        /// <summary>
        /// A self-signed server certificate with its key, in the PKCS#12 form Mono reads.
        /// </summary>
        static X509Certificate2 MakeCertificate()
        {
            // Each call gets its own temporary folder; the openssl commands write key.pem,
            // cert.pem and cert.pfx into it by relative name.
            var dir = Path.Combine(Path.GetTempPath(), "amqp-cert-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Run("req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -keyout key.pem -out cert.pem", dir);
            Run("pkcs12 -export -legacy -in cert.pem -inkey key.pem -out cert.pfx -passout pass:", dir);
            // The PFX bytes are read into memory before the folder is deleted; the export used an
            // empty password, hence "".
            var certificate = new X509Certificate2(File.ReadAllBytes(Path.Combine(dir, "cert.pfx")), "", X509KeyStorageFlags.Exportable);
            Directory.Delete(dir, true);
            return certificate;
        }

        static void Run(string args, string dir)
        {
            using (var p = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }))
            {
                // Standard error is drained before WaitForExit, so a full pipe cannot stall
                // openssl. A non-zero exit code fails the test.
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        public void Dispose()
        {
            // Cancelling ends Run if the source is still running; stopping the listener frees the
            // port.
            _cancel.Cancel();
            _listener.Stop();
        }
    }
}
