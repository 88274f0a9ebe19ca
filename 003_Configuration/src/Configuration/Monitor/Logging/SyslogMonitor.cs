using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace Configuration.Monitor.Logging
{
    public delegate void OnMessage(String value);

    public class LoggingServer : IDisposable
    {
        private static string LoggingPipeName = Branding.Strings.LoggingServicePipeName;
        private Thread _thread;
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
                    // Each output of a monitor connects on its own, so every client gets its own
                    // pipe instance and reading thread, and the next client is awaited here.
                    var named_pipe = new NamedPipeServerStream(LoggingPipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
                    named_pipe.WaitForConnection();
                    new Thread(() => read(named_pipe)).Start();
                }
                catch
                {
                }
            }
        }

        private void read(NamedPipeServerStream named_pipe)
        {
            using (named_pipe)
            {
                try
                {
                    while (!_terminate)
                    {
                        // One callback per message: a header of four 4-character lengths (host,
                        // id, mask, body), then host, id and body, all in UTF-16.
                        var header = ReadChars(named_pipe, 16);
                        var message = header + ReadChars(named_pipe, int.Parse(header.Substring(0, 4)) + int.Parse(header.Substring(4, 4)) + int.Parse(header.Substring(12, 4)));
                        // The handler runs on the pipe thread and blocks further reads until
                        // it returns.
                        if (OnMessage != null) OnMessage(message);
                    }
                }
                catch
                {
                    // The client disconnected (or sent something else): its pipe is dropped.
                }
            }
        }

        private static string ReadChars(NamedPipeServerStream named_pipe, int length)
        {
            var buffer = new byte[length * 2];
            for (int read = 0, count; read < buffer.Length; read += count)
            {
                if ((count = named_pipe.Read(buffer, read, buffer.Length - read)) == 0)
                    throw new System.IO.EndOfStreamException();
            }
            return Encoding.Unicode.GetString(buffer);
        }

        public void Stop()
        {
            // The flag is only checked at the top of the loop.
            _terminate = true;

            // Wake a pending WaitForConnection with a short-lived client, so that the loop sees
            // the flag; each reading thread ends with its own client.
            try
            {
                using (var client = new NamedPipeClientStream(".", LoggingPipeName, PipeDirection.Out))
                {
                    client.Connect(0);
                }
            }
            catch
            {
            }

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
