/*
 * Deploys, removes and probes the agent on a remote Windows host over one Connection. Each remote
 * step follows the same path. It picks a temporary directory under the remote Program Files and
 * uploads a launcher executable, plus the MSI package for installs. It runs the launcher through
 * WMI with msiexec-style arguments, and ExecuteSetup then reads the launcher's INI-style result
 * log and the MSI log back and turns failures into exceptions. Cleanup in finally blocks removes
 * the uploaded files and tries to remove the directory whether or not the step failed, and each
 * public method has an Async twin that reports through a completion callback.
 */
using Dalsanor.Common;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;

using Configuration.Management.Deployment.Msi;
using Configuration.Management.Deployment.Wmi;

using MonitorService.Model.Utils;
using System.ComponentModel;
using System.Reflection;
using NLog;

namespace Configuration.Management.Deployment
{
    class AgentDeploy : DeployBase
    {
        /// <summary>
        /// The launcher is uploaded next to the package and writes its result under the fixed log
        /// name below, so both names are read and deleted by name rather than tracked per run.
        /// </summary>
        private const string MsiexecLauncherExeFileName = "MsiexecLauncher.exe";
        private const string MsiexecLauncherLogFileName = "MsiexecLauncher.log";

        /// <summary>
        /// Filled on the first read of CurrentAgentVersion and never refreshed, so a package
        /// replaced later in the distribution directory is not seen by this process.
        /// </summary>
        private static Version _currentAgentVersion;

        /// <summary>
        /// Binds the inherited ServiceControl to the configuration agent service name, which is the
        /// service StartAgentService starts.
        /// </summary>
        public AgentDeploy(Connection connection) : base(connection, Branding.Strings.ConfigurationAgentServiceName) { }


        public static Version CurrentAgentVersion
        {
            get
            {
                if (_currentAgentVersion == null)
                {
                    // Only the 64-bit package is read here, even though Install may pick the
                    // 32-bit one for the target.
                    string fileMonitorMsiPath = Path.Combine(ManagementConfig.DistrDirectoryPath, Branding.Strings.AgentDistrFileName64);

                    if (File.Exists(fileMonitorMsiPath))
                    {
                        AgentVersion agentVersion = GetDistribVersion(fileMonitorMsiPath);
                        _currentAgentVersion = agentVersion.Version;
                    }
                    else
                    {
                        // With no package in the distribution directory, the version of the
                        // assembly running this code is used instead.
                        _currentAgentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                    }
                }

                return _currentAgentVersion;
            }
        }
        
        /// <summary>
        /// Passes adminGroupSid to the launcher's checktoken command on the remote host. Success is
        /// judged only by ExecuteSetup's reading of the launcher log, so reaching the success log
        /// means the launcher reported no launcher error and a zero exit code.
        /// </summary>
        public void TestCredentials(SecurityIdentifier adminGroupSid)
        {
            Arg.IsNotNull(adminGroupSid, "adminGroupSid");

            Log.Info("Copying the test tool.");

            string uploadPath = GetTargetDistribDirectory();
            Log.Debug("Target distributive directory: {0}.", uploadPath);

            FileSet filesToUpload = FileSet.FromFile(Path.Combine(ManagementConfig.DistrDirectoryPath, MsiexecLauncherExeFileName));
            FileManager.UploadFiles(uploadPath, filesToUpload);

            // ExecuteSetup still needs a name to try to download, but no argument of the
            // checktoken command refers to it, so a failed download here is only logged.
            string msiLogFileName = GenerateMsiLogFileName("test");
            string logsDirectory = ManagementConfig.LogsDirectoryPath;

            try
            {
                Log.Info("Starting the test tool.");
                LaunchTest(uploadPath, adminGroupSid, msiLogFileName, logsDirectory);

                Log.Info("Test succeeded. User is a member of the group {0}.", adminGroupSid);
            }
            finally
            {
                Log.Info("Deleting the test tool and log files.");

                // Runs even when the test throws; the MSI log name is not in this list, unlike the
                // install and uninstall cleanups.
                FileManager.DeleteFiles(uploadPath, new[]
                {
                    MsiexecLauncherExeFileName,
                    MsiexecLauncherLogFileName,
                });

                // Try to delete test distr directory if empty
                FileManager.TryDeleteDirectory(uploadPath);
            }
        }

        public void TestCredentialsAsync(SecurityIdentifier adminGroupSid, Action<Exception> completion)
        {
            CallAsync(() => TestCredentials(adminGroupSid), completion);
        }

        /// <summary>
        /// Runs the detection chain in AgentVersion and returns null when no agent is found.
        /// </summary>
        public AgentVersion FindInstalledVersion()
        {
            return AgentVersion.FindInstalledAgentVersion(base.Log, this.Connection);
        }

        public void FindInstalledVersionAsync(Action<Exception, AgentVersion> completion)
        {
            CallAsync(FindInstalledVersion, completion);
        }

        /// <summary>
        /// Chooses the package by the target's bitness read over WMI, reads its product code and
        /// version locally, and requires .NET 4 Full on the target before anything is uploaded, so
        /// a bad package or missing framework leaves the remote host untouched.
        /// </summary>
        public void Install()
        {
            WmiEnvironment env = new WmiEnvironment(Connection.WmiConnection);
            
            string fileDistribPath = null;
            if (env.Is64Bit())
            {
                fileDistribPath = Path.Combine(ManagementConfig.DistrDirectoryPath, Branding.Strings.AgentDistrFileName64);
            }
            else
            {
                fileDistribPath = Path.Combine(ManagementConfig.DistrDirectoryPath, Branding.Strings.AgentDistrFileName32);
            }
    
            // Fails here if the chosen package is absent or its product code and version can't be
            // read.
            AgentVersion agentVersion = GetDistribVersion(fileDistribPath);
            Log.Debug("MSI package '{0}', version {1}, product code {2}.", fileDistribPath, agentVersion.Version, agentVersion.ProductCode);

            if(!env.IsDotNet4FullInstalled())
            {
                throw new Exception(
                    ".NET 4.0 is not installed.");
            }
            
            Log.Info("Copying the installation package.");

            string uploadPath = GetTargetDistribDirectory();
            Log.Debug("Target distributive directory: {0}.", uploadPath);

            // Both files land in the same directory; later steps refer to them only by file name
            // inside uploadPath.
            var filesToUpload = FileSet.FromFiles(
                fileDistribPath,
                Path.Combine(ManagementConfig.DistrDirectoryPath, MsiexecLauncherExeFileName));

            FileManager.UploadFiles(uploadPath, filesToUpload);

            string msiLogFileName = GenerateMsiLogFileName("install");
            string logsDirectory = ManagementConfig.LogsDirectoryPath;

            try
            {
                Log.Info("Installing the agent.");
                // Only the package's file name is passed; LaunchInstall joins it with uploadPath
                // for the remote command line.
                LaunchInstall(
                    uploadPath,
                    Path.GetFileName(fileDistribPath),
                    msiLogFileName,
                    logsDirectory);

                Log.Info("The agent has been deployed.");
            }
            finally
            {
                Log.Info("Deleting the installation and log files.");

                // Also deletes the remote MSI log, which ExecuteSetup has already tried to copy
                // into the local logs directory.
                FileManager.DeleteFiles(uploadPath, new[]
                {
                    Path.GetFileName(fileDistribPath),
                    MsiexecLauncherExeFileName,
                    MsiexecLauncherLogFileName,
                    msiLogFileName,
                });

                // Try to delete test distr directory if empty
                FileManager.TryDeleteDirectory(uploadPath);
            }
        }

        public void InstallAsync(Action<Exception> completion)
        {
            CallAsync(Install, completion);
        }

        public void StartAgentService()
        {
            // Acts on the service named in the constructor through the shared ServiceControl.
            ServiceControl.StartServiceAsync();
        }

        public void StartAgentServiceAsync(Action<Exception> completion)
        {
            CallAsync(StartAgentService, completion);
        }

        public void Uninstall()
        {
            // A null result means none of the detection probes matched, and the method returns
            // before stopping services or uploading anything.
            AgentVersion agentVersion = AgentVersion.FindInstalledAgentVersion(this.Log, this.Connection);

            if (agentVersion == null)
            {
                Log.Info("The agent is not installed. Nothing to do.");
                return;
            }

            // Services are stopped before the launcher is uploaded and msiexec runs.
            this.StopAgentServices();

            string uploadPath = GetTargetDistribDirectory();
            Log.Debug("Target distributive directory: {0}.", uploadPath);

            FileSet filesToUpload = FileSet.FromFile(Path.Combine(ManagementConfig.DistrDirectoryPath, MsiexecLauncherExeFileName));
            FileManager.UploadFiles(uploadPath, filesToUpload);

            string msiLogFileName = GenerateMsiLogFileName("uninstall");
            string logsDirectory = ManagementConfig.LogsDirectoryPath;

            try
            {
                Log.Info("Uninstalling the agent.");
                // The product code comes from detection, so it may be one of the legacy codes that
                // FindVersion11 knows.
                LaunchUninstall(
                    uploadPath,
                    agentVersion.ProductCode,
                    msiLogFileName,
                    logsDirectory);

                Log.Info("The agent has been uninstalled.");
            }
            finally
            {
                Log.Info("Deleting the log files.");

                FileManager.DeleteFiles(uploadPath, new[]
                {
                    MsiexecLauncherExeFileName,
                    MsiexecLauncherLogFileName,
                    msiLogFileName,
                });

                // Try to delete test distr directory if empty
                FileManager.TryDeleteDirectory(uploadPath);
            }
        }

        public void UninstallAsync(Action<Exception> completion)
        {
            CallAsync(Uninstall, completion);
        }

        private void StopAgentServices()
        {
            // The configuration agent and four related services; each is checked separately.
            string[] managerServices = 
            {
                Branding.Strings.ConfigurationAgentServiceName,
                Branding.Strings.NetAppServiceName, 
                Branding.Strings.CelerraServiceName, 
                Branding.Strings.WindowsDriverServiceName, 
                Branding.Strings.LoggingServiceName,
            };

            foreach (var serviceName in managerServices)
            {
                Log.Debug("Checking service {0}.", serviceName);

                ServiceControl svcControl = new ServiceControl(Connection, serviceName);
                Configuration.Model.ServiceInfo svcInfo = svcControl.GetServiceInfo();

                // Any status other than Running, including a service that is not installed, is
                // skipped.
                if (svcInfo.Status != Configuration.Model.ServiceStatus.Running)
                    continue;

                Log.Debug("Stopping the dependent service {0}.", serviceName);
                // Each stop is given StopServiceTimeout, 60 seconds.
                svcControl.StopService(StopServiceTimeout);
            }
        }

        private string GenerateMsiLogFileName(string operation)
        {
            // Host "srv1" and operation "install" give "srv1-install-<date>T<hh>-<mm>-<ss>.log";
            // the sortable "s" format has its colons replaced because Windows file names cannot
            // contain them.
            return "{0}-{1}-{2}.log".FormatWith(Connection.Host, operation, DateTime.Now.ToString("s").Replace(':', '-'));
        }

        /// <summary>
        /// Gets the target directory for distributive copying on the remote host.
        /// </summary>
        /// <returns></returns>
        private string GetTargetDistribDirectory()
        {
            WmiEnvironment env = new WmiEnvironment(Connection.WmiConnection);
            string progFilesDir = env.TryGetProgramFilesPath();

            // Do not leave empty
            if (progFilesDir.IsNullOrEmpty())
            {
                Log.Debug("Failed to get a path to the Program Files directory. Fallback to C:\\Program Files.");
                // The fixed path is used when WMI returns nothing for Program Files.
                progFilesDir = @"C:\Program Files";
            }

            // The same path serves upload, execution, log download and cleanup within one
            // operation.
            return Path.Combine(progFilesDir, Branding.Strings.AgentTempDeployDir);
        }

        /// <summary>
        /// Static so the static CurrentAgentVersion can use it; it reads the MSI on the local
        /// machine, not on the target.
        /// </summary>
        private static AgentVersion GetDistribVersion(string msiFilePath)
        {
            Arg.IsNotNullOrEmpty(msiFilePath, "msiFilePath");
            Arg.Satisfies(File.Exists(msiFilePath), "msiFilePath", "File '{0}' does not exist.".FormatWith(msiFilePath));

            try
            {
                return new AgentVersion(
                    MsiUtils.GetProductCode(msiFilePath),
                    MsiUtils.GetProductVersion(msiFilePath));
            }
            catch (Exception e)
            {
                // Any failure from MsiUtils is wrapped with the package path and the original
                // message, and the original is kept as the inner exception.
                throw new InvalidOperationException(
                    "The installation package '{0}' is invalid. Cannot retrieve the product code and version. {1}".FormatWith(msiFilePath, e.Message),
                    e);
            }
        }

        private void LaunchTest(string remotePath, SecurityIdentifier adminGroupSid, string logFileName, string localLogsDirectory)
        {
            try
            {
                // Gives a command such as "<dir>\MsiexecLauncher.exe" checktoken "<sid>", with the
                // SID in its string form.
                string commandLine = "\"{0}\" checktoken \"{1}\"".FormatWith(
                    Path.Combine(remotePath, MsiexecLauncherExeFileName),
                    adminGroupSid.ToString());

                ExecuteSetup(commandLine, remotePath, logFileName, localLogsDirectory);
                
                Log.Info("The credentials were tested.");
            }
            catch (Exception ex)
            {
                // Callers see the wrapped text in front of the launcher's message.
                throw new Exception("Failed to test the credentials. {0}".FormatWith(ex.Message), ex);
            }
        }

        private void LaunchInstall(string remotePath, string msiFileName, string logFileName, string localLogsDirectory)
        {
            try
            {
                // The launcher gets msiexec arguments: /i installs the package, /qn runs without
                // UI, /norestart suppresses a reboot, and /l*v writes a verbose log into the
                // upload directory, where ExecuteSetup downloads it by name.
                string commandLine = "\"{0}\" /i \"{1}\" /qn /norestart /l*v \"{2}\"".FormatWith(
                    Path.Combine(remotePath, MsiexecLauncherExeFileName),
                    Path.Combine(remotePath, msiFileName),
                    Path.Combine(remotePath, logFileName));

                ExecuteSetup(commandLine, remotePath, logFileName, localLogsDirectory);
                
                Log.Info("The Agent was installed.");
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to install. {0}".FormatWith(ex.Message), ex);
            }
        }

        private void LaunchUninstall(string remotePath, Guid productCode, string logFileName, string localLogsDirectory)
        {
            try
            {
                // Removal is by product code; the "B" format gives the braced form msiexec
                // expects, e.g. {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}.
                string commandLine = "\"{0}\" /x \"{1}\" /qn /norestart /l*v \"{2}\"".FormatWith(
                    Path.Combine(remotePath, MsiexecLauncherExeFileName),
                    productCode.ToString("B"),
                    Path.Combine(remotePath, logFileName));

                ExecuteSetup(commandLine, remotePath, logFileName, localLogsDirectory);

                Log.Info("The Agent was uninstalled.");
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to uninstall. {0}".FormatWith(ex.Message), ex);
            }
        }

        /// <summary>
        /// Runs the launcher, then turns its result log into success or an exception; the order of
        /// steps lets both logs reach the local logs directory even when the operation fails.
        /// </summary>
        private void ExecuteSetup(string commandLine, string distribPath, string logFileName, string localLogsDirectory)
        {
            var runner = new AppRunner(Log, Connection);
            // The executable path is empty and the whole quoted command line goes in args. The
            // working directory is the upload directory, where the launcher's own log is read from
            // next, and ExecutionTimeout defaults to 20 minutes.
            runner.RunAndWait("", commandLine, distribPath, ExecutionTimeout);

            // Created first so the download and the launcher log copy below have a destination.
            Directory.CreateDirectory(localLogsDirectory);

            string logText = null;

            try
            {
                // The launcher log is read as UTF-16; a read error is only logged so the MSI log
                // download below still runs.
                logText = FileManager.ReadFile(Path.Combine(distribPath, MsiexecLauncherLogFileName), Encoding.Unicode);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to read {0} file. {1}", MsiexecLauncherLogFileName, ex.Message);
            }

            try
            {
                FileManager.DownloadFiles(distribPath, new[] { logFileName }, localLogsDirectory);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to download {0} file. {1}.", logFileName, ex.Message);
            }

            // Null covers a failed read and empty covers an empty file; either way there is no
            // result to parse, and the error is raised only after the download attempt.
            if (logText.IsNullOrEmpty())
            {
                throw new Exception("Failed to read the installation log file {0}.".FormatWith(MsiexecLauncherLogFileName));
            }

            Log.Debug("Launcher log: {0}", logText);

            // The launcher log is saved next to the downloaded MSI log so IniFile can parse it
            // from disk; "srv1-install-<stamp>.log" becomes "srv1-install-<stamp>.launcher.log".
            string logFilePath = Path.Combine(localLogsDirectory, Path.ChangeExtension(logFileName, ".launcher.log"));
            File.WriteAllText(logFilePath, logText);

            var launcherLog = new IniFile(logFilePath);

            // The RESULT section may carry ErrorMessage, LauncherError and MsiExitCode; a missing
            // key reads as an empty string.
            string message = launcherLog.GetValueOrDefault("RESULT", "ErrorMessage", "");

            int launcherError;
            // Any integer LauncherError means the launcher itself failed. Win32Exception supplies
            // the system text for that code, which is left out when it equals ErrorMessage, so
            // ErrorMessage "X" with code 5 gives "Failed to launch MSI. X <system text> Error
            // code: 5."
            if (Int32.TryParse(launcherLog.GetValueOrDefault("RESULT", "LauncherError", ""), out launcherError))
            {
                var exception = new Win32Exception(launcherError);

                var errorSb = new StringBuilder("Failed to launch MSI. ");

                if (!message.IsNullOrEmpty())
                {
                    errorSb.Append(message);
                }
                if (message != exception.Message)
                {
                    errorSb.Append(" ");
                    errorSb.Append(exception.Message);
                }

                errorSb.AppendFormat(" Error code: {0}.", launcherError);

                throw new Exception(errorSb.ToString(), exception);
            }

            int msiExitCode;
            // Without a LauncherError, a missing or non-numeric MsiExitCode is also a failure.
            if (!Int32.TryParse(launcherLog.GetValueOrDefault("RESULT", "MsiExitCode", ""), out msiExitCode))
            {
                throw new Exception("Failed to get MSI exit code. {0}".FormatWith(message));
            }

            // Any non-zero msiexec exit code fails the operation.
            if (msiExitCode != 0)
            {
                // Log error message logic
                Func<string, string> fixMsg = str =>
                {
                    // Trims the text and adds a trailing period when one is missing, so " Disk
                    // full " becomes "Disk full."; null becomes empty and empty stays empty.
                    str = (str ?? "").Trim();
                    if (str.Length > 0 && str[str.Length - 1] != '.') str += ".";
                    return str;
                };

                var exception = new Win32Exception(msiExitCode);

                // Parts are joined in this order: code, launcher message, system text for the
                // code, first error found in the MSI log, then a pointer to the log.
                var messages = new List<string>();
                messages.Add("Error code: {0}.".FormatWith(msiExitCode));
                if (!message.IsNullOrEmpty())
                {
                    messages.Add(fixMsg(message));
                }
                messages.Add(fixMsg(exception.Message));

                string logFile = Path.Combine(localLogsDirectory, logFileName);
                // Only a log that was actually downloaded is scanned, and the pointer to it is
                // added only then.
                if (File.Exists(logFile))
                {
                    var msiError = MsiLogAnalyzer.FindErrors(logFile).FirstOrDefault();
                    if (!msiError.IsNullOrEmpty())
                    {
                        messages.Add(fixMsg(msiError));
                    }

                    messages.Add("Check '{0}' for details.".FormatWith(logFileName));
                }

                // Distinct drops repeated parts, such as a launcher message identical to the
                // system text once both end in a period.
                throw new Exception(string.Join(" ", messages.Distinct().ToArray()), exception);
            }
        }

        private void CallAsync(Action func, Action<Exception> completion)
        {
            // Adapts a void action to the generic form by returning null and ignoring the result.
            CallAsync(() => { func(); return (object) null; }, (exception, _) => completion(exception));
        }

        /// <summary>
        /// Starts func with the delegate's BeginInvoke. The callback runs once func finishes, on a
        /// thread other than the caller's, and hands completion either the result with a null
        /// exception or default(T) with the exception.
        /// </summary>
        private void CallAsync<T>(Func<T> func, Action<Exception, T> completion)
        {
            // Checked up front because results and failures reach the caller only through
            // completion.
            Arg.IsNotNull(completion, "completion");

            func.BeginInvoke(ar =>
            {
                T result = default(T);
                Exception asyncException = null;

                try
                {
                    // EndInvoke rethrows any exception func threw, which lands in the catch below.
                    result = func.EndInvoke(ar);
                }
                catch (Exception e)
                {
                    // Supposed to be logged by the caller
                    asyncException = e;
                    Log.DebugException("Async operation failed: {0}".FormatWith(e.Message), e);
                }

                completion(asyncException, result);
            }, null);
        }
    }
}
