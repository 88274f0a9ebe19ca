using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace NasuniMonitor.Tests
{
    /// <summary>
    /// Starts stubs/NasuniFiler/filer.py on 127.0.0.1 (the plug-in calls the filer API on port 8443)
    /// with the test data, and stops it on Dispose.
    /// </summary>
    sealed class FilerStandIn : IDisposable
    {
        readonly Process _process;

        public string StateFile { get; }

        public FilerStandIn(string user = null, string password = null, int port = 8443)
        {
            StateFile = Path.Combine(Path.GetTempPath(), "filer-state-" + Guid.NewGuid().ToString("N") + ".json");
            var args = string.Format("\"{0}\" --data \"{1}\" --port {2} --state \"{3}\"",
                Path.Combine(RepoRoot, "stubs", "NasuniFiler", "filer.py"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "filer-data.json"), port, StateFile);
            if (user != null)
                args += string.Format(" --user {0} --password {1}", user, password);
            _process = Process.Start(new ProcessStartInfo("python3", args) { UseShellExecute = false, RedirectStandardOutput = true });
            _process.OutputDataReceived += (s, e) =>
            {
                lock (_output)
                {
                    _output.Add(e.Data ?? "");
                    System.Threading.Monitor.PulseAll(_output);
                }
            };
            _process.BeginOutputReadLine();
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The filer stand-in did not start");
        }

        readonly System.Collections.Generic.List<string> _output = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Waits up to a minute for a line of the stand-in's log.
        /// </summary>
        public bool WaitForLine(string line)
        {
            var end = DateTime.UtcNow.AddSeconds(60);
            lock (_output)
            {
                while (!_output.Contains(line))
                {
                    if (DateTime.UtcNow > end)
                        return false;
                    System.Threading.Monitor.Wait(_output, 500);
                }
                return true;
            }
        }

        public string State => File.Exists(StateFile) ? File.ReadAllText(StateFile) : "";

        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs", "NasuniFiler")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
            _process.WaitForExit();
            File.Delete(StateFile);
        }
    }
}
