using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace Configuration.Monitor.Logging
{
    public delegate void OnMessage(String value);

    public class LoggingServer : IDisposable
    {
        private static string LoggingPipeName = String.Concat("\\\\.\\pipe\\", Branding.Strings.LoggingServicePipeName);
        private Thread _thread;
        private NamedPipeServerStream _named_pipe;
        private bool _terminate = false;

        public event OnMessage OnMessage;

        public LoggingServer()
        {
            // The thread starts inside the constructor, so messages read before a handler is
            // attached to OnMessage are dropped.
            _thread = new Thread(() => run());
            _thread.Start();
        }

        private void run()
        {
            while (!_terminate)
            {
                try
                {
                    try
                    {
                        // If our pipe is closed or not connected, we're going to stll loop here until it is.
                        if (_named_pipe == null || !_named_pipe.IsConnected)
                        {
                            // One inbound client at a time. After a disconnect or an error, a new
                            // server instance is created on the next loop.
                            _named_pipe = new NamedPipeServerStream(LoggingPipeName, PipeDirection.In);
                            _named_pipe.WaitForConnection();
                        }

                        const int bufferSize = 8192;

                        // We have a valid and connected pipe, let's try to read from it.
                        var buffer = new byte[bufferSize];
                        // A single read of up to 8192 bytes. Longer messages arrive across several
                        // callbacks, and a UTF-8 character split between reads decodes
                        // incorrectly.
                        var count = _named_pipe.Read(buffer, 0, bufferSize);
                        if (count > 0)
                        {
                            // Callback with the values we just read.
                            var messages = System.Text.Encoding.UTF8.GetString(buffer, 0, count);
                            // The handler runs on the pipe thread and blocks further reads until
                            // it returns.
                            if(OnMessage != null) OnMessage(messages);
                        }
                    }
                    catch
                    {
                        // Any error drops the pipe so that the loop recreates it.
                        if (_named_pipe != null)
                        {
                            _named_pipe.Close();
                            _named_pipe = null;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        public void Stop()
        {
            // The flag is only checked at the top of the loop.
            _terminate = true;

            if (_thread != null)
            {
                _thread.Interrupt();
                _thread.Join();
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }

}
