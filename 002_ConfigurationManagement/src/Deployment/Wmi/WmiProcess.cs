using System;
using System.Collections.Generic;
using System.Threading;
using NLog;
using Dalsanor.Common;

namespace Configuration.Management.Deployment.Wmi
{
    /// <summary>
    /// Starts a process on the remote host (Win32_Process.Create) and waits for it to exit.
    /// </summary>
    public class WmiProcess
    {
        private static readonly TimeSpan PollingInterval = TimeSpan.FromMilliseconds(500);

        private readonly Logger _log;
        private readonly WmiConnection _connection;

        public WmiProcess(Logger log, WmiConnection connection)
        {
            Arg.IsNotNull(connection, "connection");
            _log = log ?? LogManager.GetCurrentClassLogger();
            _connection = connection;
        }

        /// <summary>
        /// Runs "exe commandLine" (exe may be empty when commandLine holds the program) and returns
        /// the process id.
        /// </summary>
        public uint Start(string exe, string commandLine, string workingDir)
        {
            var line = exe.IsNullOrEmpty() ? commandLine : "\"{0}\" {1}".FormatWith(exe, commandLine);
            var args = new Dictionary<string, object> { { "CommandLine", line } };
            if (!workingDir.IsNullOrEmpty())
                args["CurrentDirectory"] = workingDir;

            _log.Debug("Starting on {0}: {1}", _connection.Host, line);
            var result = _connection.Class("Win32_Process").CallMethod<uint>("Create", args);
            if (result.ReturnValue != 0)
                throw new InvalidOperationException("Failed to start '{0}' on {1}. Win32_Process.Create returned {2}.".FormatWith(line, _connection.Host, result.ReturnValue));
            var pid = Convert.ToUInt32(result["ProcessId"]);
            _log.Debug("Started process {0} on {1}", pid, _connection.Host);
            return pid;
        }

        /// <summary>
        /// Polls until no process with the id remains; throws TimeoutException after timeout.
        /// </summary>
        public void WaitProcessToExit(uint pid, TimeSpan timeout)
        {
            var start = DateTime.UtcNow;
            while (_connection.Class("Win32_Process").Instances("ProcessId = {0}".FormatWith(pid)).Count > 0)
            {
                if (DateTime.UtcNow - start > timeout)
                    throw new TimeoutException("The process {0} on {1} did not exit within {2}.".FormatWith(pid, _connection.Host, timeout));
                Thread.Sleep(PollingInterval);
            }
            _log.Debug("Process {0} on {1} exited", pid, _connection.Host);
        }
    }
}
