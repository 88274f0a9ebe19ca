/*
 * Runs the filer script under python3 as a child process for the plug-in tests. The constructor
 * waits until the port is free, then starts the script with the test data, a fresh state file and
 * a fixed login. It collects the script's standard output line by line into a shared list.
 * WaitForLine blocks on that list until a given line shows up, which is how callers learn that the
 * server is listening or that a request arrived. State reads what the script last wrote to its
 * state file, and Dispose ends the process and removes that file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace NasuniMonitor.Tests
{
    /// <summary>
    /// Starts stubs/NasuniFiler/filer.py on 127.0.0.1 (the plug-in calls the filer API on port 8443) with the test data
    /// and the login of stubs/NasuniFiler/example.ini, once the port is free, and stops it on Dispose.
    /// </summary>
    sealed class FilerStandIn : IDisposable
    {
        readonly Process _process;

        public string StateFile { get; }

        public FilerStandIn(int port = 8443)
        {
            // A filer process left over from an earlier test would keep the port, and the new one
            // would fail to listen.
            WaitUntilPortIsFree(port);
            StateFile = Path.Combine(Path.GetTempPath(), "filer-state-" + Guid.NewGuid().ToString("N") + ".json");
            var args = string.Format("\"{0}\" --data \"{1}\" --port {2} --state \"{3}\" --user key --password secret",
                Path.Combine(RepoRoot, "stubs", "NasuniFiler", "filer.py"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "filer-data.json"), port, StateFile);
            _process = Process.Start(new ProcessStartInfo("python3", args) { UseShellExecute = false, RedirectStandardOutput = true });
            // The handler runs on another thread. It adds under the lock and pulses so that a
            // waiting WaitForLine rechecks; the null sent at end of output is kept as "".
            _process.OutputDataReceived += (s, e) =>
            {
                lock (_output)
                {
                    _output.Add(e.Data ?? "");
                    System.Threading.Monitor.PulseAll(_output);
                }
            };
            _process.BeginOutputReadLine();
            // Printed once it listens (it ends if the port is taken).
            if (!WaitForLine("Filer stand-in on https://127.0.0.1:" + port + "/api"))
                throw new InvalidOperationException("The filer stand-in did not start");
        }

        public static void WaitUntilPortIsFree(int port)
        {
            try
            {
                // Each successful connect means the port is still taken. After up to 1200 tries,
                // 100 ms apart (about two minutes), the method gives up; the first refused connect
                // throws SocketException, which means the port is free.
                for (var i = 0; i < 1200; i++)
                    using (new TcpClient("127.0.0.1", port))
                        Thread.Sleep(100);
            }
            catch (SocketException)
            {
                return;
            }
            throw new InvalidOperationException("Port " + port + " stays taken");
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
                // Contains matches whole lines exactly. The 500 ms wait timeout lets the deadline
                // be checked even when no more output comes.
                while (!_output.Contains(line))
                {
                    if (DateTime.UtcNow > end)
                        return false;
                    System.Threading.Monitor.Wait(_output, 500);
                }
                return true;
            }
        }

        /// <summary>
        /// Empty until the script has written its state file.
        /// </summary>
        public string State => File.Exists(StateFile) ? File.ReadAllText(StateFile) : "";

        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Walks up from the test binaries' folder to the first ancestor that holds the
                // script's stubs folder.
                while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs", "NasuniFiler")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        public void Dispose()
        {
            // Kill only a running process; WaitForExit makes sure it is gone before its state file
            // is deleted.
            if (!_process.HasExited)
                _process.Kill();
            _process.WaitForExit();
            File.Delete(StateFile);
        }
    }
}
