/*
 * Serves one inbound AMQP connection. Run wraps the socket in TLS as server and hands a
 * FrameReader to Serve, which checks the protocol header and sends Connection.Start. Serve then
 * loops over incoming frames, answering the connection and channel handshake methods. It gathers
 * publish, content header and body frames into one buffer and passes each finished message,
 * decoded as UTF-8, to Deliver. The loop keeps its state in locals for the life of the connection:
 * the confirm flag, the ack counter and the buffer of the message in progress.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Configuration.Amqp;
using NLog;

namespace NasuniMonitor
{
    /// <summary>
    /// The server side of one AMQP 0-9-1 connection from a filer, over TLS. The filer only publishes:
    /// each message (publish, content header, body frames) is handed to OnMessageReceived with the
    /// filer's address as tag, and acknowledged when the channel is in confirm mode.
    /// </summary>
    public class AmqpEventSource : IEventSource
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The largest frame FrameReader accepts (payload below 131065 bytes) plus the 8 bytes of
        /// frame header and end.
        /// </summary>
        public const uint FrameMax = 131072;

        /// <summary>
        /// Offered to the peer in Connection.Tune. This class only echoes the heartbeats it
        /// receives and does not time them.
        /// </summary>
        public const ushort HeartbeatSeconds = 60;

        private readonly TcpClient _client;
        private readonly X509Certificate2 _certificate;

        public event OnMessageReceivedDelegate OnMessageReceived;

        public AmqpEventSource(TcpClient client, X509Certificate2 serverCertificate)
        {
            _client = client;
            _certificate = serverCertificate;
        }

        /// <summary>
        /// Runs the connection until the peer closes it, an error occurs or the token is cancelled;
        /// the socket is closed at the end in every case.
        /// </summary>
        public void Run(CancellationToken token)
        {
            // Only the IP address is used, without the port, so every connection from the same
            // filer gets the same tag.
            var tag = ((IPEndPoint)_client.Client.RemoteEndPoint).Address.ToString();
            Log.Info("AMQP connection from {0}", tag);
            try
            {
                // Closing the client on cancellation makes a blocked read throw. That exception
                // reaches the general catch below, which logs it as a stop rather than a failure.
                using (token.Register(() => _client.Close()))
                using (var ssl = new SslStream(_client.GetStream(), false))
                {
                    // No client certificate is asked for and revocation is not checked. Any of the
                    // three TLS versions listed is accepted.
                    ssl.AuthenticateAsServer(_certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                    Serve(new FrameReader(ssl), ssl, tag, token);
                }
            }
            catch (EndOfStreamException)
            {
                Log.Info("AMQP connection from {0} closed by peer", tag);
            }
            catch (Exception e)
            {
                // Cancellation ends the read with an exception, so the token tells a requested
                // stop apart from a real error.
                if (token.IsCancellationRequested)
                    Log.Info("AMQP connection from {0} stopped", tag);
                else
                    Log.Error("AMQP connection from {0} failed. {1}", tag, e.Message);
            }
            finally
            {
                _client.Close();
            }
        }

        private void Serve(FrameReader reader, Stream stream, string tag, CancellationToken token)
        {
            // The protocol header is the first thing a client sends, before any frame.
            var header = reader.ReadProtocolHeader();
            if (!header.IsSupported)
            {
                // 0-9-1 section 4.2.2: answer an unsupported version with the supported header, then close.
                Log.Warn("Unsupported protocol {0} from {1}", header, tag);
                new ProtocolHeader().Serialize(stream);
                stream.Flush();
                return;
            }

            // The server speaks first after the header. The peer answers with StartOk, which the
            // loop below handles.
            reader.WriteFrame(new ConnectionStartMethod());

            var confirm = false;
            // A single counter for the whole connection, not one per channel. It rises only when a
            // confirm-mode ack is sent.
            ulong deliveryTag = 0;
            MemoryStream content = null;
            ulong contentSize = 0;

            while (!token.IsCancellationRequested)
            {
                var frame = reader.NextFrame();
                var channel = frame.Properties.Channel.Value;

                if (frame is ConnectionStartOkMethod)
                {
                    var tune = new ConnectionTuneMethod();
                    tune.FrameMax.Value = FrameMax;
                    tune.Heartbeat.Value = HeartbeatSeconds;
                    reader.WriteFrame(tune);
                }
                else if (frame is ConnectionTuneOkMethod)
                {
                    Log.Trace("Tune ok from {0}", tag);
                }
                else if (frame is ConnectionOpenMethod)
                {
                    reader.WriteFrame(new ConnectionOpenOkMethod());
                }
                else if (frame is ChannelOpenMethod)
                {
                    reader.WriteFrame(OnChannel(new ChannelOpenOkMethod(), channel));
                }
                else if (frame is ConfirmSelectMethod)
                {
                    confirm = true;
                    if (!((ConfirmSelectMethod)frame).NoWait.Value)
                        reader.WriteFrame(OnChannel(new ConfirmSelectOkMethod(), channel));
                }
                else if (frame is BasicPublishMethod)
                {
                    // Starting a new buffer drops any message left unfinished by an earlier
                    // publish.
                    content = new MemoryStream();
                    contentSize = 0;
                }
                else if (frame is ContentHeader)
                {
                    contentSize = ((ContentHeader)frame).Payload.BodySize.Value;
                }
                else if (frame is ContentBody)
                {
                    var data = ((ContentBody)frame).Payload.Data;
                    // Body frames that arrive without a publish before them, or after their
                    // message is complete, are ignored.
                    if (content != null)
                        content.Write(data, 0, data.Length);
                }
                else if (frame is Heartbeat)
                {
                    // Each heartbeat from the peer is answered with one heartbeat back.
                    reader.WriteFrame(new Heartbeat());
                }
                else if (frame is ChannelCloseMethod)
                {
                    reader.WriteFrame(OnChannel(new ChannelCloseOkMethod(), channel));
                }
                else if (frame is ConnectionCloseMethod)
                {
                    reader.WriteFrame(new ConnectionCloseOkMethod());
                    Log.Info("AMQP connection from {0} closed", tag);
                    return;
                }
                else
                {
                    Log.Warn("Unexpected frame {0} from {1}", frame, tag);
                }

                // A message is complete once its body frames add up to the size in the content header.
                if (content != null && (frame is ContentHeader || frame is ContentBody) && (ulong)content.Length >= contentSize)
                {
                    var body = Encoding.UTF8.GetString(content.ToArray());
                    // Clearing the buffer before delivery means later stray bodies can't be
                    // appended to this message.
                    content = null;
                    Deliver(tag, body);
                    if (confirm)
                    {
                        var ack = new BasicAckMethod();
                        // The pre-increment makes the first ack carry tag 1, then 2, and so on.
                        // Each ack is sent on the channel of the frame that completed the message.
                        ack.Tag.Value = ++deliveryTag;
                        reader.WriteFrame(OnChannel(ack, channel));
                    }
                }
            }
        }

        private void Deliver(string tag, string body)
        {
            try
            {
                // A local copy is read, so a handler removed at the same moment is not called
                // through a null field.
                var handler = OnMessageReceived;
                if (handler != null)
                    handler(tag, body);
            }
            catch (Exception e)
            {
                // A message that can't be handled is logged and dropped; the connection goes on.
                Log.Error("Failed to process message from {0}. {1}", tag, e.Message);
            }
        }

        /// <summary>
        /// Sets the channel in place and returns the same frame, so a call can wrap WriteFrame's
        /// argument.
        /// </summary>
        private static Frame OnChannel(Frame frame, ushort channel)
        {
            frame.Properties.Channel.Value = channel;
            return frame;
        }
    }
}
