/*
 * Sends activity records to a local logging service over an outbound named pipe, as UTF-16 frames
 * made of a fixed header followed by host, id and body text. WriteActivityRecord serializes an
 * event and queues the frame. A background thread, started on the first queued write, drains the
 * queue, connects on demand and reconnects after pipe errors. Connect tries to start the logging
 * service through ServiceUtil when the pipe cannot be opened, then retries. RegisterHost must run
 * before the first record, and Dispose stops the thread and closes the pipe.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using MonitorService.Model.Utils;
using NLog;

namespace MonitorService.Model.Logging
{
    public class LoggingClient : ILoggingClient
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private static String LoggingPipeName = Branding.Strings.LoggingServicePipeName;

        public LoggingClient()
        {
            _messagesSent = 0;
            // The prefix tags this client's log lines and also names its sending thread.
            _logPrefix = "LogClient-" + GetHashCode() + ": ";
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Drops any existing pipe, then makes one attempt with a one-second timeout. On failure it
        /// tries to start the logging service; if that succeeds, it makes up to 30 more attempts,
        /// each after a 100 ms pause. If those all fail, or the service can't be started, it makes
        /// one last attempt whose exception reaches the caller.
        /// </summary>
        private void Connect()
        {
            Log.Debug("Connect to pipe {0}", LoggingPipeName);
            if (_namedPipe != null)
            {
                Log.Debug("Pipe {0} already connected. Disconnect first.", LoggingPipeName);
                Disconnect();
            }

            String PipeName = LoggingPipeName;

            try
            {
                // An out-only client on the local machine. The Impersonation level lets the pipe
                // server act with this process's identity.
                _namedPipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out, PipeOptions.None,
                    TokenImpersonationLevel.Impersonation);

                _namedPipe.Connect(1000); // 1 sec
            }
            catch (Exception err)
            {
                Log.ErrorException(String.Format("Failed to create and connect to pipe {0}. Try to start logging service.", LoggingPipeName), err);
                if (TryStartLoggingService())
                {
                    int TryCount = 30;
                    while (TryCount > 0)
                    {
                        TryCount--;
                        Thread.Sleep(100); //100ms
                        try
                        {
                            _namedPipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out, PipeOptions.None,
                                TokenImpersonationLevel.Impersonation);

                            _namedPipe.Connect(1000); // 1 sec
                            return;
                        }
                        catch (Exception pipe_err)
                        {
                            Log.WarnException(String.Format("Failed to create and connect to pipe {0}", PipeName), pipe_err);
                        }
                    }
                }
                else
                {
                    Log.Warn("Failed to start logging service");
                }

                _namedPipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out, PipeOptions.None,
                    TokenImpersonationLevel.Impersonation);

                _namedPipe.Connect(1000); // 1 sec
            }
        }

        /// <summary>
        /// The sending loop waits for queued frames, takes the whole queue under the lock and
        /// writes outside it, so producers are blocked only for the swap. Only _terminate ends the
        /// loop; interrupts and other exceptions are logged and the loop carries on.
        /// </summary>
        private void run()
        {
            // Tracks the connection locally. A write error sets it false so that the next frame
            // reconnects first.
            bool IsConnected = _namedPipe != null && _namedPipe.IsConnected;
            while (!_terminate)
            {
                try
                {
                    Queue<string> messages;
                    lock (_sync)
                    {
                        while (_messages.Count == 0
                            && _terminate == false)
                        {
                            // The 5 s timeout makes the loop recheck _terminate even when no Pulse
                            // arrives.
                            Monitor.Wait(_sync, 5000);
                        }
                        messages = _messages;
                        _messages = new Queue<string>();
                    }

                    while (messages.Count > 0)
                    {
                        try
                        {
                            if (!IsConnected)
                            {
                                Connect();
                                IsConnected = true;
                            }

                            // Peek comes before Dequeue so that a frame whose write fails stays at
                            // the head and is sent again after reconnecting.
                            WriteMessage(messages.Peek(), false);
                            messages.Dequeue();
                        }
                        catch (Exception err)
                        {
                            // A pipe or timeout error leads to a disconnect, a 500 ms pause and a
                            // retry of the same frame. Any other exception leaves this batch and
                            // goes to the outer catch.
                            if (err is IOException || err is TimeoutException)
                            {
                                Log.ErrorException(String.Format("Failed to write message to pipe {0}", LoggingPipeName), err);
                                if (_terminate)
                                {
                                    break;
                                }
                                Disconnect();
                                IsConnected = false;
                                Thread.Sleep(500); //500ms
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                }
                catch (ThreadInterruptedException)
                {
                    Log.Info("Logging client {0} interrupted", _logPrefix);
                }
                catch (Exception err)
                {
                    Log.ErrorException("Problems in logging thread", err);
                }
            }
        }

        private String _host;
        private String _id;

        private long _messagesSent;
        private String _logPrefix;

        /// <summary>
        /// WriteActivityRecord copies these values into each message. WriteMessage throws
        /// ArgumentException when the Id or Host is null or empty, so this must be called first.
        /// </summary>
        public void RegisterHost(String host, String id)
        {
            Log.Debug("Registering host {0}:{1}", host, id);
            _host = host;
            _id = id;
        }

        private void SerializeFileOperationRecord(StringBuilder os, IOutput output, IActivityEvent rec, char separator)
        {
            SerializeFileOperationRecordToTSV(os, output, rec, true, false, separator);
        }

        private void SerializeFileOperationRecordToTSV(StringBuilder os
                                                       , IOutput output
                                                       , IActivityEvent rec
                                                       , bool addCToFilePath
                                                       , bool reportUserName
                                                       , char separator)
        {
            os.Append(rec.FormatTsvLine(output));
        }

        /// <summary>
        /// Tags the message with the output's ActiveMask and queues it for the background thread,
        /// so the caller returns without touching the pipe.
        /// </summary>
        public void WriteActivityRecord(IOutput output, IActivityEvent record)
        {
            var message = new LoggingMessage
            {
                Id = _id,
                Host = _host,
                TargetFiles = output.ActiveMask
            };

            var msg_body = new StringBuilder();
            SerializeFileOperationRecord(msg_body, output, record, '\t');
            message.SetBody(msg_body.ToString());

            WriteMessage(message, true);
        }

        /// <summary>
        /// _terminate is set before the interrupt so the woken thread leaves its loop. The thread
        /// is joined before Disconnect so its writes have ended before the pipe is closed.
        /// </summary>
        private void Stop()
        {
            _terminate = true;
            if (_thread != null)
            {
                Log.Debug("Stopping logging thread {0}", _logPrefix);
                _thread.Interrupt();
                _thread.Join();
                Log.Debug("Logging thread {0} stopped", _logPrefix);
            }
            Disconnect();
        }

        /// <summary>
        /// Flushes and closes the pipe only if it is connected, but always disposes and clears it,
        /// so the next Connect builds a fresh stream.
        /// </summary>
        private void Disconnect()
        {
            if (_namedPipe == null)
            {
                Log.Debug("Pipe {0} was not used. Do nothing.", LoggingPipeName);
                return;
            }

            if (_namedPipe.IsConnected)
            {
                Log.Debug("Disconnect pipe {0}", LoggingPipeName);
                _namedPipe.Flush();
                _namedPipe.Close();
            }
            else
            {
                Log.Debug("Pipe {0} is not connected. Do nothing", LoggingPipeName);
            }

            _namedPipe.Dispose();
            _namedPipe = null;
        }

        /// <summary>
        /// Frame layout: four numbers, each right-aligned to at least four characters (host length,
        /// id length, TargetFiles as an int, body length), then the host, id and body. For host
        /// "srv01" and id "42" the header starts "   5   2".
        /// </summary>
        private void WriteMessage(LoggingMessage message, bool async)
        {
            if (string.IsNullOrEmpty(message.Id))
            {
                //can't happen but just in case
                throw new ArgumentException("Detected an attempt to send a message with no Id specified.");
            }

            if (string.IsNullOrEmpty(message.Host))
            {
                throw new ArgumentException("Detected an attempt to send a message with no host specified.");
            }

            var bodyLength = message.GetBodyLength();
            var msg_body = new StringBuilder();
            msg_body.AppendFormat("{0,4}{1,4}{2,4}{3,4}", _host.Length, _id.Length, (int)message.TargetFiles, bodyLength);
            msg_body.Append(message.Host);
            msg_body.Append(message.Id);
            msg_body.Append(message.GetBody());
            WriteMessage(msg_body.ToString(), async);
        }

        private void  IncrementMessagesSent()
        {
            // Increment returns the new count, so the debug line appears at the 10 000th frame,
            // the 20 000th, and so on.
            var prevSent = Interlocked.Increment(ref _messagesSent);
            if (prevSent % 10000 == 0)
            {
                Log.Debug("{0} sent {1} events to logging service", _logPrefix, prevSent);
            }
        }

        /// <summary>
        /// Async mode enqueues the frame under _sync, discarding it once 10 000 are waiting, and
        /// wakes the sender. Sync mode connects if needed and writes the string as UTF-16, two
        /// bytes per char, on the caller's thread.
        /// </summary>
        private void WriteMessage(String message, bool async)
        {
            if (async)
            {
                EnsureLogThreadStarted();
                lock (_sync)
                {
                    if (_messages.Count < _max_queue_size)
                    {
                        _messages.Enqueue(message);
                        Log.Debug("Message enqueued. Queue size {0}. Message {1}", _messages.Count, message);
                    }
                    else
                    {
                        Log.Error("Queue size limit {0} reached. Discard message. {1}", _max_queue_size, message);
                    }
                    // Pulse runs even when the frame is discarded, which still wakes the sender to
                    // drain the full queue.
                    Monitor.Pulse(_sync);
                }
            }
            else
            {
                if (_namedPipe == null || !_namedPipe.IsConnected)
                {
                    Connect();
                }

                var byteRecord = Encoding.Unicode.GetBytes(message);

                _namedPipe.Write(byteRecord, 0, byteRecord.Length);
                IncrementMessagesSent();
            }
        }

        /// <summary>
        /// Starts the sender on first use, and starts a new one if the previous thread has ended.
        /// The lock keeps two callers from both starting a thread.
        /// </summary>
        private void EnsureLogThreadStarted()
        {
            lock (_sync)
            {
                if (_thread == null || !_thread.IsAlive)
                {
                    if (_thread == null)
                    {
                        Log.Trace("Logging thread was not started");
                    }
                    else if (!_thread.IsAlive)
                    {
                        Log.Trace("Logging thread is not alive");
                    }
                    _thread = new Thread(() => run());
                    _thread.Name = _logPrefix;
                    _thread.Start();
                }
            }
        }

        private Thread _thread;
        private object _sync = new object();
        private Queue<String> _messages = new Queue<string>();
        private int _max_queue_size = 10000;
        private bool _terminate = false;
        private NamedPipeClientStream _namedPipe;

        /// <summary>
        /// Returns true when the service is installed and either not stopped, or seen running
        /// within 31 checks 300 ms apart (about 9 s). Returns false when it is not installed or
        /// never reaches running.
        /// </summary>
        private bool TryStartLoggingService()
        {
            String serviceName = Branding.Strings.LoggingServiceName;
            if (ServiceUtil.IsServiceInstalled(serviceName) )
            {
                if (ServiceUtil.IsServiceStopped(serviceName))
                {
                    ServiceUtil.StartAsync(serviceName);
                    int count = 30;
                    while (count >= 0)
                    {
                        if (ServiceUtil.IsServiceRunning(serviceName))
                        {
                            return true;
                        }
                        count--;
                        Thread.Sleep(300);
                    }
                }
                else
                {
                    Log.Debug("Service {0} is not stopped", serviceName);
                    return true;
                }
            }
            else
            {
                Log.Warn("Service '{0}' is not installed", serviceName);
            }
            return false;
        }

    }
}
