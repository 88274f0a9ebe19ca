/*
 * Base for deployers bound to one remote Connection and one named Windows service. The constructor
 * builds the per-host logger, the service control and the file manager that subclasses share. The
 * remaining helpers work on directories. One applies an SDDL template to a remote directory with
 * resolved account SIDs, and the others find where the service is installed, either strictly or
 * with a fallback built from a default path.
 */
using System;
using System.IO;

using Configuration.Management.Deployment.Wmi;

using Configuration.Model;

using MonitorService.Model;
using NLog;
using Dalsanor.Common;

namespace Configuration.Management.Deployment
{
    class DeployBase
    {
        /// <summary>
        /// Both are 60 seconds and public so deployers can pass them to service start and stop
        /// calls.
        /// </summary>
        public static readonly TimeSpan StartServiceTimeout = TimeSpan.FromSeconds(60);
        public static readonly TimeSpan StopServiceTimeout = TimeSpan.FromSeconds(60);

        protected readonly Connection Connection;
        protected readonly TimeSpan ExecutionTimeout;
        protected readonly ServiceControl ServiceControl;
        protected readonly FileManager FileManager;
        protected readonly Logger Log;

        /// <summary>
        /// Uses a 20-minute execution timeout for remote setup runs.
        /// </summary>
        public DeployBase(Connection connection, string serviceName)
            : this(connection, serviceName, TimeSpan.FromMinutes(20))
        {
        }

        protected DeployBase(Connection connection, string serviceName, TimeSpan executionTimeout)
        {
            Arg.IsNotNull(connection, "connection");
            Arg.IsNotNullOrEmpty(serviceName, "serviceName");

            // The logger is named after the host, so log lines from different targets can be told
            // apart.
            Log = LogManager.GetLogger(connection.Host);
            Connection = connection;
            ExecutionTimeout = executionTimeout;
            ServiceControl = new ServiceControl(Connection, serviceName);
            FileManager = new FileManager(Connection);
        }

        /// <summary>
        /// Fills the {AdminsSid} and {ServiceAccountSid} placeholders of templateSddl and applies
        /// the result to installPath on the remote host. Empty account names fall back to the SDDL
        /// aliases for Local System and Built-in Administrators.
        /// </summary>
        protected void SecureDirectory(string installPath, string templateSddl, string serviceAccountName, string adminsGroupName)
        {
            Arg.IsNotNullOrEmpty(installPath, "installPath");
            Arg.IsNotNullOrEmpty(templateSddl, "templateSddl");

            // Resolve SIDs

            Log.Info("Resolving SIDs of the service account and administrator account or group.");
            var sidResolver = new AccountLookup();

            string serviceAccountSid;
            if (string.IsNullOrEmpty(serviceAccountName))
            {
                serviceAccountSid = "SY"; // Local System's SID in SDDL syntax
                Log.Debug("Service account is not specified. Rights will be given to Local System.");
            }
            else
            {
                serviceAccountSid = sidResolver.ResolveSid(Connection, serviceAccountName).ToString();
            }

            string administratorsSid;
            if (string.IsNullOrEmpty(adminsGroupName))
            {
                administratorsSid = "BA"; // Built-in Administrators group's SID in SDDL syntax
                Log.Debug("Administrator account/group is not specified. Rights will be given to Built-in Administrators group.");
            }
            else
            {
                administratorsSid = sidResolver.ResolveSid(Connection, adminsGroupName).ToString();
            }

            // Prepare security descriptor

            Log.Debug("Securing the installation directory.");
            // The template 'D:(A;;FA;;;{AdminsSid})(A;;FA;;;{ServiceAccountSid})' with both names
            // empty becomes 'D:(A;;FA;;;BA)(A;;FA;;;SY)'; a placeholder absent from the template
            // is simply not filled.
            string sddl = templateSddl
                .Replace("{AdminsSid}", administratorsSid)
                .Replace("{ServiceAccountSid}", serviceAccountSid);

            FileManager.SetSecurityDescriptor(installPath, sddl);
        }

        protected string GetActualServiceInstallDirectory()
        {
            string serviceDirectory;
            // Strict variant: the existing service registration must name a directory, otherwise
            // the caller gets an exception asking for redeployment.
            if (!ServiceControl.TryGetServiceInstallDirectory(out serviceDirectory))
            {
                throw new InvalidOperationException("Cannot find the installation path of the service. Redeploy the agent.");
            }

            return serviceDirectory;
        }

        protected string GetActualOrDefaultServiceInstallDirectory(string defaultInstallationPath)
        {
            Arg.IsNotNullOrEmpty(defaultInstallationPath, "defaultInstallationPath");

            string serviceDirectory;
            // An existing service directory always wins over the default path.
            if (ServiceControl.TryGetServiceInstallDirectory(out serviceDirectory))
            {
                return serviceDirectory;
            }

            WmiEnvironment env = new WmiEnvironment(Connection.WmiConnection);
            // Variables are expanded on the remote host, so they reflect the target's environment.
            string resultDirectory = env.TryExpandEnvironmentVariables(defaultInstallationPath);

            if (resultDirectory.IsNullOrEmpty())
            {
                Log.Error("Failed to expand installation path '{0}'.", defaultInstallationPath);
                throw new InvalidOperationException("Failed to determine an installation path for the agent.");
            }

            // A rooted result is returned as is; for example, '%ProgramFiles%\Agent' expands to a
            // full path.
            if (Path.IsPathRooted(resultDirectory))
            {
                Log.Debug("Agent installation path: '{0}'.", resultDirectory);
                return resultDirectory;
            }

            string progFilesDir;
            // A relative result goes under Program Files (x86) on 64-bit hosts and Program Files
            // otherwise, so 'Agent' on a 64-bit host whose lookup fails gives 'C:\Program Files
            // (x86)\Agent'.
            if(env.Is64Bit())
            {
                progFilesDir = env.TryGetProgramFilesX86Path();
                if(progFilesDir.IsNullOrEmpty())
                {
                    Log.Debug("Failed to get a path to the Program Files (x86) directory. Fallback to C:\\Program Files (x86).");
                    progFilesDir = @"C:\Program Files (x86)";
                }
            }
            else
            {
                progFilesDir = env.TryGetProgramFilesPath();
                if (progFilesDir.IsNullOrEmpty())
                {
                    Log.Debug("Failed to get a path to the Program Files directory. Fallback to C:\\Program Files.");
                    progFilesDir = @"C:\Program Files";
                }
            }
            
            resultDirectory = Path.Combine(progFilesDir, resultDirectory);

            Log.Debug("Agent installation path (added Program Files): '{0}'.", resultDirectory);
            return resultDirectory;
        }
    }
}
