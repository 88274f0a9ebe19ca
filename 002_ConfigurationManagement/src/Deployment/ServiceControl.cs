/*
 * Controls one Windows service on a remote host through WmiService, which is built from the
 * connection's WMI session and the service name. Start and stop send an asynchronous request.
 * WaitForServiceStatus then polls the status every half second until the wanted state appears or
 * the timeout passes, and throws TimeoutException on expiry. RestartService combines these steps
 * with 30-second limits. Create and delete failures are rewrapped as InvalidOperationException,
 * while start, stop and status failures are logged and rethrown unchanged.
 */
using System;
using System.IO;
using System.Threading;
using Configuration.Management.Deployment.Wmi;
using Configuration.Model;
using MonitorService.Model;
using NLog;
using Dalsanor.Common;

namespace Configuration.Management.Deployment
{
	public class ServiceControl
    {
        /// <summary>
        /// Fixed limits used by RestartService. StartService and StopService take their own timeout
        /// from the caller.
        /// </summary>
        public static readonly TimeSpan StartServiceTimeout = TimeSpan.FromSeconds(30);
        public static readonly TimeSpan StopServiceTimeout = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan ServiceStatusPollingInterval = TimeSpan.FromMilliseconds(500);

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly Connection _connection;
        private readonly WmiService _wmiService;

		public ServiceControl(Connection connection, string serviceName)
		{
            Arg.IsNotNull(connection, "connection"); 
            Arg.IsNotNullOrEmpty(serviceName, "serviceName"); 

		    _connection = connection;
            _wmiService = new WmiService(Log, _connection.WmiConnection, serviceName);
		}

        public ServiceInfo GetServiceInfo()
        {
            return _wmiService.GetServiceInfo();
        }

        /// <summary>
        /// Installs the service under the given executable, start mode and account. Any failure
        /// becomes an InvalidOperationException carrying only the original message, not the inner
        /// exception.
        /// </summary>
        public void CreateService(string executableFilePath, string displayName, ServiceStartMode startMode, Credentials credentials)
        {
            Arg.IsNotNullOrEmpty(executableFilePath, "executableFilePath"); 
            Arg.IsNotNullOrEmpty(displayName, "displayName"); 
            Arg.IsNotNull(credentials, "credentials");

            Log.Debug("Creating the service. Executable file: {0}", executableFilePath);

            try
            {
                _wmiService.Create(displayName, executableFilePath, startMode, credentials);
            }
            catch (Exception error)
            {
                Log.Debug("Failed to create the service. {0}.", error.Message); 
                throw new InvalidOperationException(
                    "Failed to create the service. {0}.".FormatWith(error.Message));
            }
        }

        public void DeleteService()
        {
            Log.Debug("Deleting the service.");

            try
            {
                _wmiService.Delete();
            }
            catch (Exception error)
            {
                Log.Debug("Failed to delete the service. {0}.", error.Message);
                throw new InvalidOperationException(
                    "Failed to delete the service. {0}.".FormatWith(error.Message));
            }
        }

        /// <summary>
        /// Sends the start request and returns without waiting for the service to run.
        /// </summary>
        public void StartServiceAsync()
        {
            Log.Debug("Starting the service.");

            try
            {
                _wmiService.StartAsync();
            }
            catch (Exception error)
            {
                Log.Debug("Failed to send a start signal to the service. {0}", error.Message);
                throw;
            }
        }

        /// <summary>
        /// Blocks until the service reports Running, or throws TimeoutException once the timeout
        /// has passed.
        /// </summary>
        public void StartService(TimeSpan timeout)
        {
            StartServiceAsync();

            if (!WaitForServiceStatus(ServiceStatus.Running, timeout))
            {
                throw new TimeoutException("The service did not respond to the start request in a timely fashion.");
            }
        }

        public void StopService(TimeSpan timeout)
        {
            Log.Debug("Stopping the service.");

            // An already stopped service returns at once, without sending a request or waiting.
            if (GetServiceStatus() == ServiceStatus.Stopped)
            {
                Log.Debug("Already stopped.");
                return;
            }

            try
            {
                _wmiService.StopAsync();
            }
            catch (Exception error)
            {
                Log.Debug("Failed to send a stop signal to the service. {0}", error.Message);
                throw;
            }

            if (!WaitForServiceStatus(ServiceStatus.Stopped, timeout))
            {
                throw new TimeoutException("The service did not respond to the stop request in a timely fashion.");
            }
        }

        /// <summary>
        /// Stops a running service, then starts it. A stopped service is started only if
        /// startIfStopped is true. A service that is not installed raises InvalidOperationException
        /// before anything is sent.
        /// </summary>
        public void RestartService(bool startIfStopped)
        {
            var status = GetServiceStatus();

            if (status == ServiceStatus.NotInstalled)
            {
                throw new InvalidOperationException(
                    "Cannot restart the service The service is not installed on the target host."); 
            }
            if (status == ServiceStatus.Stopped && !startIfStopped)
            {
                return;
            }
            if (status != ServiceStatus.Stopped)
            {
                StopService(StopServiceTimeout);
            }

            StartService(StartServiceTimeout);
        }

        /// <summary>
        /// Derives the install folder from the service's executable path, after trimming the
        /// surrounding quotes. For example, "\"C:\Svc\run.exe\"" gives "C:\Svc". It returns false
        /// when WMI reports no path.
        /// </summary>
        public bool TryGetServiceInstallDirectory(out string installDir)
        {
            installDir = null;

            var filePath = _wmiService.GetServiceInfo().FilePath;
            if (!string.IsNullOrEmpty(filePath))
            {
                filePath = filePath.Trim('"');

                installDir = Path.GetDirectoryName(filePath);
                Log.Debug("Service installation directory: '{0}'.", installDir);
                return true;
            }

            Log.Debug("Service installation directory was not found.");
            return false;
        }

        private ServiceStatus GetServiceStatus()
        {
            try
            {
                return _wmiService.GetServiceStatus();
            }
            catch (Exception error)
            {
                Log.Debug("Failed to retrieve service status. {0}", error.Message);
                throw;
            }
        }

        /// <summary>
        /// Reads the status at least once, then polls every 500 ms while it differs and the elapsed
        /// time is under the timeout, so a 30-second limit gives about 60 polls. The result is
        /// judged by the last status read, so a match on the final poll still succeeds. Elapsed
        /// time is measured with DateTime.Now.
        /// </summary>
        private bool WaitForServiceStatus(Model.ServiceStatus desiredStatus, TimeSpan timeout)
        {
            Log.Debug("Waiting for the service status '{0}'. Timeout: {1}.", desiredStatus, timeout);

            var applyStart = DateTime.Now;

            var status = GetServiceStatus();

            while (status != desiredStatus && DateTime.Now - applyStart < timeout)
            {
                Thread.Sleep(ServiceStatusPollingInterval);

                status = GetServiceStatus();
            }

		    return status == desiredStatus;
		}
	}
}
