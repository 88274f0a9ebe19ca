/*
 * Runs a program on the remote host through WMI and blocks until it exits or the timeout runs out;
 * the shorter overload passes no working directory.
 */
using NLog;
using System;

using Configuration.Management.Deployment.Wmi;

namespace Configuration.Management.Deployment
{
    class AppRunner
    {
        private readonly Logger _log;
        private readonly Connection _connection;

        public AppRunner(Logger log, Connection connection)
        {
            _log = log;
            _connection = connection;
        }

        public void RunAndWait(string exePath, string args, TimeSpan timeout)
        {
            RunAndWait(exePath, args, null, timeout);
        }

        public void RunAndWait(string exePath, string args, string workingDir, TimeSpan timeout)
        {
            WmiProcess process = new WmiProcess(_log, _connection.WmiConnection);

            // The returned process id is what WaitProcessToExit watches.
            uint processId = process.Start(exePath, args, workingDir);

            process.WaitProcessToExit(processId, timeout);
        }
    }
}
