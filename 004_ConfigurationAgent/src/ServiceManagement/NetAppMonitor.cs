/*
 * Manages the NetApp monitoring Windows service through ServiceUtil and, when 7-mode NetApp
 * devices carry login details, runs it under that account. CheckConfig works from whether an
 * enabled NetApp device exists, the installed and running state, and disk space on the first such
 * device. From these it stops, installs, starts or uninstalls the service. For a new configuration
 * file it also applies the first distinct 7-mode credential through ChangeServiceCredentials. That
 * method grants logon privilege and folder Modify rights via GrantWriteAccess, sets the account,
 * and restarts a running service through RestartMonitoring. ServiceFullPath is filled lazily by
 * CheckConfig and used by InstallService.
 */
using System.Linq;
using System.Net;
using System.Reflection;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;
using System;
using System.Collections.Generic;
using Configuration.Monitor;
using ConfigurationAgent.Statistics;
using MonitorService.Model;
using MonitorService.Model.Utils;
using Configuration.Utils;
using Dalsanor.Common;

namespace ConfigurationAgent.ServiceManagement
{
    internal static class NetAppMonitor
    {
        private static readonly string ServiceName = Branding.Strings.NetAppServiceName;
        private static readonly string ServiceFileName = Branding.Strings.NetAppServiceFileName;
        private static readonly string ServiceDisplayName = Branding.Strings.NetAppServiceDisplayName;
        private static readonly string ServiceDescription = Branding.Strings.NetAppServiceDescription;

        private static string ServiceFullPath = string.Empty;

        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        public static void CheckConfig(ConfigFile configFile, bool newFile, List<Warning> warnings)
        {
            if (ServiceFullPath == string.Empty)
            {
                // Set on the first call only, from the folder of the executing assembly.
                // InstallService depends on it being set.
                ServiceFullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ServiceFileName);;
            }

            var hasCluster = configFile.StorageDevices.Any(c => c.IsEnabled && c.DeviceType == StorageDeviceType.NetApp);
            var isInstalled = IsInstalled();
            // Running is queried only for an installed service.
            bool isRunning = isInstalled && IsRunning();

            //if disabled
            if (!hasCluster && isRunning)
            {
                //Disable
                Log.Info("No NetApp items in the INI file. Disabling NetApp monitoring");
                // StopService logs failures instead of throwing, so the check goes on to the
                // uninstall step.
                StopService();
            }
            if (hasCluster)
            {
                // Low space ends the check early. A running service is stopped, and nothing is
                // installed, started or given credentials.
                if (IsLowDiskSpace(configFile))
                {
                    if (isRunning)
                    {
                        Log.Error("Low Disk Space. Disabling NetApp monitoring");
                        StopService();
                    }
                    return;
                }
                else
                {
                    if (!isInstalled)
                    {
                        // Install comes first so the account lookup and change below, and the
                        // start, have a service to act on.
                        InstallService();
                    }
                    var accounts7Mode = Get7ModeCredentials(configFile);
                    // More than one distinct pair means 7-mode devices differ in username or
                    // password. The service runs under a single account, so a warning is added and
                    // the first pair is still used below.
                    if (accounts7Mode.Count > 1)
                    {
                        warnings.Add(new Warning
                                         {
                                             Message = "Cannot use different credentials for 7-mode Data ONTAP devices. Make sure all 7-mode connections to use the same credentials."
                                         });
                    }

                    // Credentials are applied only when newFile is set. With no 7-mode credential,
                    // the service account is left as it is.
                    if (accounts7Mode.Count >= 1 && newFile)
                    {
                        ChangeServiceCredentials(accounts7Mode[0], configFile);
                    }
                    if (!isRunning)
                    {
                        // Started after any account change, so a service not yet running starts
                        // under the new account.
                        StartService();
                    }
                }
            }

            //delete the service files if uninstalled.
            if (!hasCluster && isInstalled && IsStopped())
            {
                // IsStopped is queried live. After the stop requested above, the service is
                // removed only once it reports stopped, otherwise on a later CheckConfig call.
                Log.Info("NetApp service is completely stopped -> uninstall it.");
                ServiceUtil.UnInstall(ServiceName);
            }
        }
        
        public static bool IsLowDiskSpace(ConfigFile configFile)
        {
            // Checks only the first enabled NetApp device. If there is none, space is not low.
            var device = configFile.StorageDevices.FirstOrDefault(c => c.IsEnabled && c.DeviceType == StorageDeviceType.NetApp);
            if (device == null)
                return false;

            return DiskSpaceValidator.IsLowDiskSpace(device);
        }

        public static bool IsInstalled()
        {
            return ServiceUtil.IsServiceInstalled(ServiceName);
        }
        public static bool IsRunning()
        {
            return ServiceUtil.IsServiceRunning(ServiceName);
        }
        public static bool IsStopped()
        {
            return ServiceUtil.IsServiceStopped(ServiceName);
        }

        public static void InstallService()
        {
            try
            {
                Log.Debug("Installing NetApp monitoring");
                ServiceUtil.Install(ServiceName, ServiceDisplayName, ServiceDescription, ServiceFullPath);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to Install NetApp monitoring.", ex);
                throw new Exception("Failed to Install NetApp monitoring. {0}".FormatWith(ex.Message), ex);
            }
        }

        public static void StartService()
        {
            try
            {
                Log.Info("Enabling NetApp monitoring");
                ServiceUtil.TryChangeStartType(ServiceName, true);
                // Unlike the Nasuni service, no --assembly argument is passed here.
                ServiceUtil.StartAsync(ServiceName);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to Start NetApp monitoring.", ex);
                throw new Exception("Failed to Start NetApp monitoring. {0}".FormatWith(ex.Message), ex);
            }
        }
        public static void StopService()
        {
            try
            {
                Log.Debug("Stoping NetApp NAS monitoring");
                // The stop is followed by resetting the start type with false. Errors are logged,
                // not rethrown.
                ServiceUtil.StopAsync(ServiceName);
                ServiceUtil.TryChangeStartType(ServiceName, false);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to Stop and UnInstall NetApp monitoring.", ex);
            }
        }
        
        private static void RestartMonitoring()
        {
            try
            {
                ServiceUtil.TryChangeStartType(ServiceName, true);
                if (IsRunning())
                {
                    // The timeout is read from the FPolicyServiceRestartTimeoutSec setting, with
                    // 30 seconds as the fallback passed to Config.Get.
                    ServiceUtil.Restart(ServiceName, TimeSpan.FromSeconds(Config.Get("FPolicyServiceRestartTimeoutSec", 30)));
                }
                else
                {
                    ServiceUtil.StartAsync(ServiceName);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to restart NetApp monitoring.", ex);
                throw new Exception("Failed to restart NetApp monitoring. {0}".FormatWith(ex.Message), ex);
            }
        }

        private static List<NetworkCredential> Get7ModeCredentials(ConfigFile configFile)
        {
            // Only enabled 7-mode NetApp devices with a username count. Pairs are compared by
            // value after lowercasing, so "Admin"/"p1" and "admin"/"p1" give one credential, while
            // differing passwords give two.
            return configFile.StorageDevices
                .Where(c => c.IsEnabled && c.DeviceType == StorageDeviceType.NetApp && c.NetAppMode == NetAppMode.Mode7 && !c.LoginUserName.IsNullOrEmpty())
                .Select(c => new {LoginUserName = c.LoginUserName.ToLowerInvariant(), LoginPassword = c.LoginPassword})
                .Distinct()
                .Select(c => new NetworkCredential(c.LoginUserName, c.LoginPassword))
                .ToList();
        }

        /// <summary>
        /// Only sets the password when the current service account already matches, ignoring case.
        /// A null current account is compared as "". Otherwise the account is resolved to a SID, which
        /// throws if it cannot be resolved. It is given the logon right and folder access, the
        /// account is set, and the service restarts only if it is running.
        /// </summary>
        public static void ChangeServiceCredentials(NetworkCredential newCredential, ConfigFile configFile)
        {
            // Throws at once for a null credential, before any service or security change is made.
            Arg.IsNotNull(newCredential, "newCredential");

            var curAccount = ServiceUtil.GetAccount(ServiceName) ?? "";
            // Only the username is compared. A match skips the SID lookup, the privilege and
            // folder grants, and the restart.
            if (!curAccount.EqualsNoCase(newCredential.UserName))
            {
                Log.Debug("Resolving account '{0}'", newCredential.UserName);
                // The SID lookup happens before anything is changed. The resulting SID is the
                // identity used for the privilege grant and the folder rules.
                var accountSid = (SecurityIdentifier)new NTAccount(newCredential.UserName).Translate(typeof(SecurityIdentifier));
                Log.Debug("Account '{0}' resolved to {1}", newCredential.UserName, accountSid);

                // Names that ServiceUtil.IsServiceAccountName recognises skip the LSA grant. All
                // other accounts get SeServiceLogonRight.
                if (!ServiceUtil.IsServiceAccountName(newCredential.UserName))
                {
                    using (var wrapper = new LsaWrapper(null))
                    {
                        Log.Debug("Granting account '{0}' 'Logon as a service' privilege", newCredential.UserName);
                        wrapper.AddPrivileges(accountSid, "SeServiceLogonRight"); // Logon as a service
                    }
                }

                // Folder rights are granted before the account is switched, so write access is in
                // place when the service next starts under it.
                GrantWriteAccess(accountSid, configFile);

                ServiceUtil.SetAccount(ServiceName, newCredential.UserName, newCredential.Password);
                if (IsRunning())
                {
                    // A running service keeps its old logon until restarted, so this restart is
                    // what applies the new account. A stopped service picks it up on its next
                    // start.
                    RestartMonitoring();
                }
            }
            else
            {
                ServiceUtil.SetAccount(ServiceName, newCredential.UserName, newCredential.Password);
            }
        }

        /// <summary>
        /// Gives the SID Modify rights on each distinct top-level folder that holds NetApp bulk or
        /// notify logs, the INI file or the executing assembly. Failures are logged per folder and
        /// the loop goes on.
        /// </summary>
        private static void GrantWriteAccess(SecurityIdentifier accountSid, ConfigFile configFile)
        {
            Log.Debug("Ensure account has write access to trace and log folders.");

            // Log paths come from every NetApp device, enabled or not. Each path is reduced to its
            // directory, and empty or missing directories are dropped before a case-insensitive
            // Distinct.
            var directories = configFile.StorageDevices
                .Where(config => config.DeviceType == StorageDeviceType.NetApp)
                .SelectMany(config => new[] {config.BulkLogPath, config.NotifyLogPath})
                .Concat(new[] {configFile.IniFilePath, Assembly.GetExecutingAssembly().Location})
                .Where(path => !path.IsNullOrEmpty())
                .Select(Path.GetDirectoryName)
                .Where(dir => !dir.IsNullOrEmpty() && Directory.Exists(dir))
                .Distinct(StringComparer.InvariantCultureIgnoreCase)
                .ToList();

            //Remove child directories (parent dir permissions will be inherited)
            var inheritedDirectories = directories
                .SelectMany(f1 => directories, (f1, f2) => new {f1, f2})
                .Where(c => c.f1.Length > c.f2.Length && c.f1.StartsWith(c.f2, StringComparison.InvariantCultureIgnoreCase)
                            && (c.f2.EndsWith(Path.DirectorySeparatorChar.ToString()) || c.f1[c.f2.Length] == Path.DirectorySeparatorChar))
                .Select(c => c.f1);

            // A directory is skipped when another listed one is its ancestor. With C:\Logs and
            // C:\Logs\Bulk only C:\Logs is kept. C:\LogsOld stays, because the character after the
            // prefix is not a separator. A parent ending in a separator, such as C:\, removes
            // every listed folder under it.
            foreach (var directory in directories.Except(inheritedDirectories))
            {
                Log.Debug("Checking security of directory '{0}'", directory);
                try
                {
                    var dir = new DirectoryInfo(directory);
                    // Reads the access rules, inherited ones included, which the loop below sums
                    // for this SID.
                    var acl = dir.GetAccessControl(AccessControlSections.Access);

                    //Check if already have rights:
                    var rights = FileSystemRights.Read;
                    // Rights start from Read, so read access counts as present. Only Allow rules
                    // naming this exact SID add to it. Deny rules and group memberships are not
                    // counted.
                    foreach (var rule in acl.GetAccessRules(true, true, typeof(SecurityIdentifier)).Cast<FileSystemAccessRule>())
                    {
                        if (accountSid.Equals((SecurityIdentifier) rule.IdentityReference) && rule.AccessControlType == AccessControlType.Allow)
                        {
                            rights |= rule.FileSystemRights;
                        }
                    }
                    // Every bit of Modify must be present. For example, an Allow rule for Write
                    // alone still lacks ExecuteFile and Delete, so a new rule is added.
                    if ((rights & FileSystemRights.Modify) == FileSystemRights.Modify) // RX + W => Modify
                    {
                        Log.Debug("User already has all required rights.");
                    }
                    else
                    {
                        Log.Debug("Granting write access to '{0}' on '{1}'", accountSid, directory);

                        // The rule inherits to files and subfolders, which is why child folders
                        // were left out above. PropagationFlags.None also applies it to the folder
                        // itself.
                        acl.AddAccessRule(new FileSystemAccessRule(accountSid, FileSystemRights.Modify, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                        dir.SetAccessControl(acl);
                    }
                }
                catch (Exception ex)
                {
                    // Logged without rethrowing, so one failing folder stops neither the remaining
                    // folders nor the credential change.
                    Log.Error("Failed to grant access to '{0}' on '{1}'. {2}", accountSid, directory, ex.Message);
                }
            }
        }
    }
}
