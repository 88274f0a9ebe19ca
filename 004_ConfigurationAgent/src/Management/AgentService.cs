/*
 * Serves the agent's remote management calls: reading and editing the live INI configuration,
 * reporting agent status, controlling Windows services, resolving accounts and group membership in
 * Active Directory, and running connection tests for monitors. Many public calls go through
 * CheckAccessAndExecute, which logs the caller's endpoint and user, switches the thread UI culture
 * to the locale stored by SetLocale, demands membership in the configured admin group, times each
 * step with the profiler, and logs and rethrows failures. The INI edits change
 * App.Current.ConfigFile and answer with a fresh GetIniFile snapshot. The test and lookup methods
 * instead catch errors and return them inside result objects. NetApi32 supplies the joined domain
 * name through a Netapi32 P/Invoke call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Principal;
using System.Threading;
using Ionic.Zip;
using NLog;
using Dalsanor.Common;
using Dalsanor.Common.Performance;
using Configuration.Model;
using MonitorService.Model;
using System.ServiceModel;
using Configuration.Utils;
using ConfigurationAgent.ServiceManagement;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using MonitorService.Model.Utils;
using MonitorService.Model.Utils.WNet;
using System.Text;
using System.Linq;
using System.ServiceProcess;
using System.Net;
using System.Security.Policy;

namespace ConfigurationAgent.Management
{
    /// <summary>
    /// The only per-instance state is the locale; the machine SID cache is static, so it is shared
    /// by every instance in the process.
    /// </summary>
    public class AgentService : IAgentService
    {
        /// <summary>
        /// Cache for MachineSid: null means not resolved yet or the last attempt threw, and an
        /// empty string means the lookup returned false.
        /// </summary>
        private static string _machineSid;
        /// <summary>
        /// Culture name applied to the thread's UI culture for each wrapped call; null or empty
        /// leaves the culture as it is.
        /// </summary>
        private string _locale;

        /// <summary>
        /// Nothing is validated here. The value takes effect on the next wrapped call, where an
        /// unknown culture name makes the CultureInfo constructor throw inside that call.
        /// </summary>
        public void SetLocale(string locale)
        {
            _locale = locale;
        }

        /// <summary>
        /// Builds the snapshot from App.Current.ConfigFile: path, hash and in-memory content. Each
        /// INI edit below returns this same shape after changing the file, so the returned Hash
        /// reflects the state after the edit.
        /// </summary>
        public IniFileInfo GetIniFile()
        {
            return CheckAccessAndExecute("Get INI file", "Get INI file", LogLevel.Info,
                () => new IniFileInfo { Path = App.Current.ConfigFile.IniFilePath, Hash = App.Current.ConfigFile.FileHash, Content = App.Current.ConfigFile.ToMemoryFile() });
        }

        public AgentStatus GetStatus()
        {
            // Logs at Trace level, while the edit and service operations log at Info.
            return CheckAccessAndExecute("Get agent status", "Get agent status", LogLevel.Trace, () =>
            {
                AgentStatus result = new AgentStatus();

                result.AgentVersion = FileMonitorInstallation.Version;
                result.ProductCode = FileMonitorInstallation.ProductCode;
                result.HostName = Environment.MachineName;
                result.IniFileHash = App.Current.ConfigFile.FileHash;
                result.OSVersion = new OSVersion {Platform = Environment.OSVersion.Platform, Version = Environment.OSVersion.Version, ServicePack = Environment.OSVersion.ServicePack};
                result.UtcNow = DateTime.UtcNow;
                result.TraceLevel = TraceUtils.GetTraceLevelFromRegistry();
                result.EmcCeeInstalled = EmcMonitor.IsCeeInstalled();
                result.EmcCeeVersion = EmcMonitor.CeeVersion();
                result.WindowsDriverInstalled = WindowsDriver.IsInstalled();
                result.Counters = App.Current.GetFilesStatistics();
                // The three warning sources are concatenated in this order into one array.
                result.Warnings = CombineWarnings(App.Current.ServiceChecker.Warnings, App.Current.ArchivingManager.Warnings, App.Current.LogStatistics.Warnings);
                result.Domain = GetDomain();
                // Resolved on first use and then served from the static cache; see MachineSid.
                result.MachineSid = MachineSid;

                return result;
            });
        }

        /// <summary>
        /// The first collection seeds the list and later ones are appended in argument order, with
        /// duplicates kept. For example, collections holding 2, 0 and 3 warnings give an array of
        /// 5.
        /// </summary>
        private static Warning[] CombineWarnings(params System.Collections.ObjectModel.ReadOnlyCollection<Warning>[] list)
        {
            List<Warning> result = null;
            foreach (var warnings in list)
            {
                if(result == null)
                {
                    result = new List<Warning>(warnings);
                }
                else
                {
                    result.AddRange(warnings);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns the joined domain name, or an empty string for any join status other than
        /// domain; see NetApi32.GetDomainName.
        /// </summary>
        private static string GetDomain()
        {
            return NetApi32.GetDomainName();
        }

        /// <summary>
        /// Finds a domain controller for the named domain and returns its IP address. Any
        /// exception, such as when no controller can be reached, is turned into an empty string.
        /// </summary>
        private static string GetDomainIp(string _domain)
        {
            try
            {
                return DomainController.FindOne(new DirectoryContext(DirectoryContextType.Domain, _domain)).IPAddress;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Merges a partial INI file into the live configuration and returns the resulting
        /// snapshot.
        /// </summary>
        public IniFileInfo MergeFile(MemoryIniFile iniFile)
        {
            return CheckAccessAndExecute("Merge INI file", "Merge INI file", LogLevel.Info, () =>
            {
                // Checked inside the operation, after the access check. A null file is therefore
                // logged as a failed operation and then rethrown.
                Arg.IsNotNull(iniFile, "iniFile");

                // LOCAL_DRIVES is set for this process only, as the local fixed drives joined with
                // semicolons. It is set right before the expansion step so that step sees the
                // current drive list.
                Environment.SetEnvironmentVariable("LOCAL_DRIVES", String.Join(";", HostUtils.GetLocalFixedDrives()), EnvironmentVariableTarget.Process);
                // Expansion is applied to the incoming file before it is merged, so the merge
                // receives the expanded values.
                MonitorService.Model.Utils.IniFileUtils.ExpandEnviromentVariables(iniFile, new[] {Settings.SYSLOG_TEMPLATE_TEXT});

                App.Current.ConfigFile.Merge(iniFile);

                Log.Debug("INI file merged. New hash: {0}.", App.Current.ConfigFile.FileHash);

                // Runs from inside the outer wrapper, so this nested call logs, checks access and
                // profiles a second time under its own operation name.
                return GetIniFile();
            });
        }

        public IniFileInfo RenameSection(string oldSectionName, string newSectionName)
        {
            // The logged description carries both names; for example, renaming A to B logs "Rename
            // section [A] to [B]".
            return CheckAccessAndExecute("Rename section", "Rename section [{0}] to [{1}]".FormatWith(oldSectionName, newSectionName),
                LogLevel.Info, () =>
                {
                    App.Current.ConfigFile.RenameSection(oldSectionName, newSectionName);

                    Log.Debug("Section renamed. New hash: {0}.", App.Current.ConfigFile.FileHash);

                    return GetIniFile();
                });
        }

        /// <summary>
        /// Deletes one section from the live configuration and returns the new snapshot.
        /// </summary>
        public IniFileInfo RemoveSection(string sectionName)
        {
            return CheckAccessAndExecute("Remove section", "Remove section [{0}]".FormatWith(sectionName),
                LogLevel.Info,
                () =>
                {
                    App.Current.ConfigFile.DeleteSection(sectionName);

                    Log.Debug("Section deleted. New hash: {0}.", App.Current.ConfigFile.FileHash);

                    return GetIniFile();
                });
        }

        /// <summary>
        /// Reports each requested service in request order. A service that is not installed comes
        /// back with status NotInstalled and no version or account.
        /// </summary>
        public ServiceInfo[] GetServicesInfo(string[] servicesNames)
        {
            // Validated before the wrapper because the log description joins the names. A null
            // array therefore throws before any logging or access check.
            Arg.IsNotNull(servicesNames, "servicesNames");

            return CheckAccessAndExecute("Get services information", "Get services information: " + String.Join(",", servicesNames),
                LogLevel.Info, () =>
                {
                    List<ServiceInfo> result = new List<ServiceInfo>();
                    foreach (var serviceName in servicesNames)
                    {
                        ServiceInfo info = new ServiceInfo {Name = serviceName, Status = ServiceStatus.NotInstalled};
                        // Status, version and account are read only for installed services.
                        if (ServiceUtil.IsServiceInstalled(serviceName))
                        {
                            // Running, Stopped and Paused map directly; every pending state
                            // becomes Undefined.
                            info.Status = ConvertServiceControllerStatusToServiceStatus(ServiceUtil.GetServiceStatus(serviceName));
                            info.Version = ServiceUtil.GetVersion(serviceName);
                            info.Account = ServiceUtil.GetAccount(serviceName);
                        }

                        result.Add(info);
                    }

                    return result.ToArray();
                });
        }

        /// <summary>
        /// Starts an installed service. When asked, it first sets the start type to Automatic.
        /// </summary>
        public void StartService(string serviceName, bool changeStartModeToAuto)
        {
            CheckAccessAndExecute("Start service", "Start service {0}".FormatWith(serviceName),
                LogLevel.Info, () =>
                {
                    // Validated inside the wrapper, so an empty name is logged and rethrown like
                    // other operation failures.
                    Arg.IsNotNullOrEmpty(serviceName, "serviceName");

                    if (!ServiceUtil.IsServiceInstalled(serviceName))
                    {
                        throw new Exception("Service '{0}' is not installed.".FormatWith(serviceName));
                    }

                    // A failed start-type change is only logged; the start request is still
                    // issued.
                    if (changeStartModeToAuto && !ServiceUtil.TryChangeStartType(serviceName, true))
                    {
                        Log.Error("Failed to change service '{0}' start mode to Automatic.", serviceName);
                    }

                    // Nothing returned by this call is inspected, and the operation ends right
                    // after it.
                    ServiceUtil.StartAsync(serviceName);
                });
        }

        /// <summary>
        /// Mirrors StartService: when asked, it sets the start type to Manual, then issues the
        /// stop.
        /// </summary>
        public void StopService(string serviceName, bool changeStartModeToManual)
        {
            CheckAccessAndExecute("Stop service", "Stop service {0}".FormatWith(serviceName),
                LogLevel.Info, () =>
                {
                    Arg.IsNotNullOrEmpty(serviceName, "serviceName");

                    if (!ServiceUtil.IsServiceInstalled(serviceName))
                    {
                        throw new Exception("Service '{0}' is not installed.".FormatWith(serviceName));
                    }

                    // A failed start-type change is only logged; the stop request is still issued.
                    if (changeStartModeToManual && !ServiceUtil.TryChangeStartType(serviceName, false))
                    {
                        Log.Error("Failed to change service '{0}' start mode to Manual.", serviceName);
                    }

                    ServiceUtil.StopAsync(serviceName);
                });
        }

        /// <summary>
        /// Changes the account a service runs as. The password is passed on, but the logged
        /// description contains only the service and account names.
        /// </summary>
        public void SetServiceAccount(string serviceName, string accountName, string password)
        {
            CheckAccessAndExecute("Set service account", "Set service {0} account to '{1}'".FormatWith(serviceName, accountName),
                LogLevel.Info, () =>
                {
                    Arg.IsNotNullOrEmpty(serviceName, "serviceName");
                    Arg.IsNotNullOrEmpty(accountName, "accountName");

                    if (!ServiceUtil.IsServiceInstalled(serviceName))
                    {
                        throw new Exception("Service '{0}' is not installed.".FormatWith(serviceName));
                    }

                    ServiceUtil.SetAccount(serviceName, accountName, password);
                });
        }

        public void SetTraceLevel(ServiceTraceLevel level)
        {
            // Hands the new level to TraceUtils, inside the same logging and access wrapper.
            CheckAccessAndExecute("Change trace level", "Changing trace level to {0}.".FormatWith(level),
                LogLevel.Info, () => TraceUtils.SetTraceLevel(level));
        }

        /// <summary>
        /// Starts a search that reports back over the caller's callback channel, and returns the
        /// string the search manager produces for it.
        /// </summary>
        public string StartSearch(SearchRequest searchRequest)
        {
            return CheckAccessAndExecute("Start search", "Start search {0}.".FormatWith(searchRequest),
                LogLevel.Info, () =>
                                   {
                                       // OperationContext.Current is read on the request thread
                                       // inside the wrapper. Outside a service operation it is
                                       // null, and this line then fails.
                                       var callback = OperationContext.Current.GetCallbackChannel<ISearchCallback>();
                                       return App.Current.SearchManager.StartSearch(searchRequest, callback);
                                   });
        }

        public void CancelSearch(SearchCancelRequest request)
        {
            // request.SearchId is read while building the log text, before the wrapper runs. A
            // null request therefore throws before logging or the access check.
            CheckAccessAndExecute("Cancel search", "Cancel search {0}.".FormatWith(request.SearchId),
                LogLevel.Info, () =>
                               {
                                   App.Current.SearchManager.CancelSearch(request);
                               });
        }

        private static bool IsSidValid(string sid)
        {
            if (sid.IsNullOrEmpty() || !sid.StartsWith("S-"))
                return false;

            try
            {
                new SecurityIdentifier(sid);
                return true;
            }
            catch (Exception)
            {
                Log.Trace("Invalid SID: '{0}'", sid);
                return false;
            }
        }

        /// <summary>
        /// Takes either a SID string or an account name and resolves it in the other direction. On
        /// success, Message holds the account-name output of the lookup. On a false lookup, it
        /// holds whatever the lookup wrote to domain. IsGroup is true for any successful lookup
        /// whose type is not SidTypeUser.
        /// </summary>
        public ResolveResult ResolveAccount(string Account)
        {
            ResolveResult result = new ResolveResult();

            try
            {
                string domain;
                string accountName;
                advapi32.SID_NAME_USE sid_type;

                // IsSidValid picks the direction: a parsable SID is resolved to a name, and
                // anything else is resolved as a name.
                result.Successful = IsSidValid(Account)
                    ? advapi32.ResolveSid(Account, out accountName, out sid_type, out domain)
                    : advapi32.ResolveName(Account, out accountName, out sid_type, out domain);

                result.Message = result.Successful ? accountName : domain;
                result.IsGroup = result.Successful && sid_type != advapi32.SID_NAME_USE.SidTypeUser;
            }
            catch (Exception ex)
            {
                // Exceptions do not escape; they become an unsuccessful result that carries the
                // exception message.
                result.Successful = false;
                result.Message = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Asks Active Directory whether the account SID belongs to the group SID. Successful means
        /// a match was found. When the query runs but matches nothing, Error is empty; when it
        /// fails, Error holds the exception text.
        /// </summary>
        public IsInGroupResult IsUserInGroup(string sid_account, string sid_group)
        {
            try
            {
                // The search base is the account's own object, bound by SID, and the scope is
                // Base, so the filter is tested against that one object only. The memberof clause
                // uses the AD matching rule given by that OID, which also matches membership
                // through nested groups.
                DirectorySearcher dssearch = new DirectorySearcher(new DirectoryEntry("LDAP://<SID=" + sid_account + ">"))
                {
                    Filter = String.Format("(memberof:1.2.840.113556.1.4.1941:=<SID={0}>)", sid_group),
                    SearchScope = SearchScope.Base
                };
                // Only cn is loaded, because the caller needs just whether a result exists.
                dssearch.PropertiesToLoad.Add("cn");
                var ssreasult = dssearch.FindOne();
                return new IsInGroupResult()
                {
                    Successful = ssreasult != null,
                    Error = string.Empty
                };
            }
            catch (Exception ex)
            {
                return new IsInGroupResult()
                {
                    Successful = false,
                    Error = ex.Message
                };
            }
        }

        /// <summary>
        /// Logs the user on with the given password and checks the token for the built-in
        /// Administrators role. A failed logon gives Successful false with an empty Error, the same
        /// as a valid user who is not an administrator. Exceptions put their message in Error.
        /// </summary>
        public IsInGroupResult IsUserLocalAdmin(string user, string password)
        {
            CheckAccess();

            try
            {
                bool result = false;
                var credentials = new Credentials(user, password);
                IntPtr tokenHandle = IntPtr.Zero;

                // Batch logon through the WINNT50 provider, using the domain and user name parts
                // that Credentials exposes.
                if (WNetConnection.LogonUser(credentials.UserName, credentials.Domain, credentials.Password, WNetConnection.LogonType.LOGON32_LOGON_BATCH, WNetConnection.LogonProvider.LOGON32_PROVIDER_WINNT50, out tokenHandle))
                {
                    result = new WindowsPrincipal(new WindowsIdentity(tokenHandle)).IsInRole(WindowsBuiltInRole.Administrator);
                    // The token handle is closed once the role has been read.
                    WNetConnection.CloseHandle(tokenHandle);
                    tokenHandle = IntPtr.Zero;
                }
                return new IsInGroupResult()
                {
                    Successful = result,
                    Error = string.Empty
                };
            }
            catch (Exception ex)
            {
                return new IsInGroupResult()
                {
                    Successful = false,
                    Error = ex.Message
                };
            }
        }

        /// <summary>
        /// Searches under DN for objects matching the filter and returns the objectSid of the
        /// single match as an SID string. Every "%UID%" in the filter is replaced by the decimal
        /// UID; for example, "(uidNumber=%UID%)" with UID 1001 becomes "(uidNumber=1001)".
        /// </summary>
        public TranslateUIDResult TranslateUID_to_SID(string DN, bool scope_subtree, string filter, uint UID)
        {
            Log.Trace("TranslateUID_to_SID: DN={0}, scope_subtree={1}, filter={2}, UID={3}", DN, scope_subtree, filter, UID);

            try
            {
                DirectoryEntry ds_entry = new DirectoryEntry("LDAP://" + DN);
                DirectorySearcher dssearch = new DirectorySearcher(ds_entry)
                {
                    Filter = filter.Replace("%UID%", UID.ToString()),
                    SearchScope = scope_subtree ? SearchScope.Subtree : SearchScope.OneLevel,
                    PropertiesToLoad = { "objectSid" }
                };
                SearchResultCollection ssreasult = dssearch.FindAll();
                // Exactly one match gives its SID. No match, or one match without an objectSid
                // value, gives an empty SID and an empty Error. More than one match gives an empty
                // SID and an error message.
                if (ssreasult.Count == 1)
                {
                    SearchResult ssreasultItem = ssreasult[0];
                    if (ssreasultItem != null && ssreasultItem.Properties["objectSid"] != null && ssreasultItem.Properties["objectSid"].Count > 0)
                    {
                        // objectSid arrives in binary form. It is read from offset 0 of the byte
                        // array, and ToString gives the "S-1-..." text form.
                        string sid = new SecurityIdentifier((byte[])(ssreasultItem.Properties["objectSid"][0]), 0).ToString();
                        return new TranslateUIDResult() { SID = sid, Error = String.Empty };
                    }
                }
                else if (ssreasult.Count > 1)
                {
                    return new TranslateUIDResult()
                    {
                        SID = String.Empty,
                        Error = "Found more than one entry in AD with the UID."
                    };
                }
                return new TranslateUIDResult() { SID = String.Empty, Error = String.Empty };
            }
            catch (Exception ex)
            {
                return new TranslateUIDResult()
                {
                    SID = String.Empty,
                    Error = ex.Message
                };
            }
        }

        /// <summary>
        /// Adapts an action to the generic overload by returning a placeholder true, so both
        /// overloads share one code path.
        /// </summary>
        private void CheckAccessAndExecute(string operationName, string operationDescription, LogLevel logLevel, Action operation)
        {
            CheckAccessAndExecute(operationName, operationDescription, logLevel, () =>
            {
                operation();
                return true;
            });
        }

        /// <summary>
        /// Runs one remote operation inside a profiler measurement. Request info is logged first,
        /// so even a denied call leaves a log line. The culture switch happens before the access
        /// check and the operation, so both run under it. The finally block restores the culture
        /// and logs the elapsed time whether the operation returned or threw.
        /// </summary>
        private T CheckAccessAndExecute<T>(string operationName, string operationDescription, LogLevel logLevel, Func<T> operation)
        {
            using (IMeasurement measure = Profiler.Measure(operationName))
            {
                // Holds the culture to restore. It stays null when no switch was made, which tells
                // the finally block to leave the culture alone.
                CultureInfo old = null;
                string info;

                using (measure.MarkBlockAs("Get request info"))
                {
                    info = GetRequestInfo() + " " + operationDescription + ": ";
                }
                Log.Log(logLevel, "{0}", info);
                try
                {
                    // Switches only when a locale is set and differs by name from the current UI
                    // culture. For example, locale "de-DE" on a thread running "en-US" switches,
                    // while "en-US" on "en-US" does not.
                    if (!_locale.IsNullOrEmpty() && Thread.CurrentThread.CurrentUICulture.Name != _locale)
                    {
                        using (measure.MarkBlockAs("Set locale"))
                        {
                            old = Thread.CurrentThread.CurrentUICulture; 
                            // If the name is unknown, this throws; the catch logs the exception
                            // and rethrows it like any operation failure.
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo(_locale);
                        }
                    }

                    using (measure.MarkBlockAs("Check access"))
                    {
                        CheckAccess();
                    }

                    using (measure.MarkBlockAs("Operation"))
                    {
                        return operation();
                    }
                }
                catch (Exception ex)
                {
                    // Logs the failure with the request prefix. "throw;" then passes the original
                    // exception and stack trace on to the caller.
                    Log.ErrorException("{0} {1}".FormatWith(info, ex.Message), ex);
                    throw;
                }
                finally
                {
                    // Restores the caller's culture only when this call changed it.
                    if (old != null)
                    {
                        Thread.CurrentThread.CurrentUICulture = old;
                    }
                    // The elapsed time covers the whole measurement, including failed calls.
                    Log.Trace("{0} time: {1}", info, measure.MeasuredTime);
                }
            }
        }

        /// <summary>
        /// Demands that the current thread principal belongs to the configured AdminGroup role;
        /// PrincipalPermission.Demand throws a SecurityException otherwise. When AdminGroup is
        /// empty or equals BUILTIN\Administrators in any letter case, the role name comes from
        /// translating the built-in Administrators well-known SID. The check then uses the name
        /// this system gives that group, which need not be the English text.
        /// </summary>
        private static void CheckAccess()
        {
            PrincipalPermission permission = null;

            string adminGroup = Config.Get("AdminGroup", "BUILTIN\\Administrators");
            if (adminGroup.IsNullOrEmpty() || adminGroup.EqualsNoCase(@"BUILTIN\Administrators"))
            {
                string administratorsRoleName = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).Translate(typeof(NTAccount)).Value;
                // A null user name in PrincipalPermission lets any user in the role pass.
                permission = new PrincipalPermission(null, administratorsRoleName);
            }
            else
            {
                permission = new PrincipalPermission(null, adminGroup);
            }

            permission.Demand();
        }

        private static string GetRequestInfo()
        {
            string endpointPath;
            var operationContext = OperationContext.Current;
            if (operationContext != null)
            {
                var endpointProperty = operationContext.IncomingMessageProperties[System.ServiceModel.Channels.RemoteEndpointMessageProperty.Name] as System.ServiceModel.Channels.RemoteEndpointMessageProperty;
                if (endpointProperty != null)
                {
                    endpointPath = endpointProperty.Address;
                }
                else
                {
                    endpointPath = "Unknown endpoint";
                }
            }
            else
            {
                endpointPath = "Unknown context";
            }

            string user;
            var securityContext = ServiceSecurityContext.Current;
            if (securityContext != null)
            {
                var identity = securityContext.WindowsIdentity;
                // An anonymous caller is logged as "Anonymous" rather than by its empty-looking
                // identity name.
                if (!identity.IsAnonymous)
                {
                    user = identity.Name;
                }
                else
                {
                    user = "Anonymous";
                }
            }
            else
            {
                user = "No security context";
            }

            return "{0}, {1}".FormatWith(endpointPath, user);
        }

        /// <summary>
        /// Checks the SharePoint monitor setup and the given credentials. It runs the monitor
        /// executable in test mode as that user and reads the XML the executable prints. Inside the
        /// try, every failure becomes a result with Successful false and a Message. Only the access
        /// check above can throw to the caller.
        /// </summary>
        public TestSharePointResult TestSharePoint(string urls, string userName, string password)
        {
            CheckAccess();

            Log.Trace("TestSharePoint: URLs={0}, UserName={1}", urls, userName);

            TestSharePointResult rv = new TestSharePointResult() { Successful = false, Version = "", Message = "" };

            try
            {
                Configuration.Model.SharePointVersion verSharePoint = SharePointVersions.GetVersion();
                string sharePointFileVersion;
                // The version text is the description followed by the detected file version in
                // parentheses. It is filled in before the Unknown check, so it is returned even
                // when detection fails.
                rv.Version = SharePointVersions.GetDescription(verSharePoint) + " (" + SharePointVersions.GetVersion(out sharePointFileVersion) + ")";
                if (verSharePoint == Configuration.Model.SharePointVersion.Unknown)
                {
                    rv.Successful = false;
                    rv.Message = "Can't detect SharePoint version.";
                    return rv;
                }

                // File names are chosen per detected version. Any other version maps to an empty
                // name, and Path.Combine then yields the directory itself, so File.Exists is false
                // and the not-found message is returned.
                string sharePointExeFileName = 
                    verSharePoint == Configuration.Model.SharePointVersion.SharePoint2016 ? Branding.Strings.SharePoint2016ServiceFileName :
                    (verSharePoint == Configuration.Model.SharePointVersion.SharePoint2013 ? Branding.Strings.SharePoint2013ServiceFileName :
                        (verSharePoint == Configuration.Model.SharePointVersion.SharePoint2010 ? Branding.Strings.SharePoint2010ServiceFileName : string.Empty));
                string sharePointDllFileName =
                    verSharePoint == Configuration.Model.SharePointVersion.SharePoint2016 ? Branding.Strings.SharePoint2016MonitorFileName :
                    (verSharePoint == Configuration.Model.SharePointVersion.SharePoint2013 ? Branding.Strings.SharePoint2013MonitorFileName :
                        (verSharePoint == Configuration.Model.SharePointVersion.SharePoint2010 ? Branding.Strings.SharePoint2010MonitorFileName : string.Empty));

                // Both files are looked up next to the entry assembly, not in the current
                // directory.
                string configurationAgentFilePath = Assembly.GetEntryAssembly().Location;
                string executableDirectory = Path.GetDirectoryName(configurationAgentFilePath);
                string sharePointMonitorFilePath = Path.Combine(executableDirectory, sharePointExeFileName);
                string sharePointMonitorDllFilePath = Path.Combine(executableDirectory, sharePointDllFileName);
                if (!File.Exists(sharePointMonitorFilePath))
                {
                    rv.Message = "SharePoint Monitor executable not found: " + sharePointExeFileName;
                    Log.Trace(rv.Message);
                    return rv;
                }
                if (!File.Exists(sharePointMonitorDllFilePath))
                {
                    rv.Message = "SharePoint Monitor assembly not found: " + sharePointDllFileName;
                    Log.Trace(rv.Message);
                    return rv;
                }

                Credentials credentials = new MonitorService.Model.Credentials(userName, password);

                // The account is translated to a SID to confirm that it resolves. Any failure is
                // rethrown with a readable message, and the outer catch turns it into the result
                // Message.
                try
                {
                    NTAccount logonAccount = new NTAccount(credentials.Domain, credentials.UserName);
                    SecurityIdentifier sid = (SecurityIdentifier)logonAccount.Translate(typeof(SecurityIdentifier));
                }
                catch (Exception ex)
                {
                    string errMessage = "Unable to resolve the user. Please check user name is valid.\n" + ex.Message;
                    Log.Trace(errMessage);
                    throw new Exception(errMessage);
                }

                // Each of the user name, password and URLs values is passed to ServiceUtil.Quote
                // together with its option name, so each option travels with its value. The
                // process is launched under the same domain account.
                string output = ProcessUtil.LaunchCommand(sharePointMonitorFilePath +
                    string.Format(@" /c --test=1 --assembly={0} {1} {2} {3}", sharePointDllFileName,
                    ServiceUtil.Quote("--UserName=" + credentials.FullName), ServiceUtil.Quote("--Password=" + credentials.Password), ServiceUtil.Quote("--URLs=" + urls)), credentials.Domain, credentials.UserName, credentials.Password); 

                // The program output can hold other text around the XML; only the span
                // GetXmlfromOutput extracts is parsed.
                string xml = GetXmlfromOutput(output);
                if (string.IsNullOrEmpty(xml))
                {
                    rv.Message = "Invalid output format.";
                    return rv;
                }
                Log.Trace(xml);

                // Only Successful and Message are taken from the monitor's answer; Version keeps
                // the locally detected value.
                TestSharePointResult sharePointTestResult = TestSharePointResult.DeserializeFromString(xml);
                rv.Successful = sharePointTestResult.Successful;
                rv.Message = sharePointTestResult.Message;
            }
            catch(Exception ex)
            {
                rv.Message = ex.Message;
                Log.Trace(rv.Message);
            }
            return rv;
        }

        /// <summary>
        /// Loads the named assembly from this assembly's directory into a fresh AppDomain, creates
        /// testClass there, and calls testMethod with one argument. The domain is unloaded in
        /// finally, even when the call throws. The returned object is used after the unload, so it
        /// has to be marshaled by value rather than by reference.
        /// </summary>
        private object RunTest(string assemblyName, string testClass, string testMethod, object parameters)
        {
            string sharePointScomTestFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyName);

            Log.Debug("Execute test {0}.{1}.{2} from '{3}'. Parameters '{4}'", assemblyName, testClass, testMethod, sharePointScomTestFilePath, parameters);

            AppDomainSetup setup = new AppDomainSetup();
            AppDomain testsDomain =
                AppDomain.CreateDomain(
                    (Path.GetFileNameWithoutExtension(assemblyName) + "-" + Guid.NewGuid().ToString()), null, setup);
            try
            {
                object testObject = testsDomain.CreateInstanceFromAndUnwrap(sharePointScomTestFilePath, testClass);
                Type testType = testObject.GetType();
                MethodInfo testMethodInfo = testType.GetMethod(testMethod);
                // Invoke passes exactly one argument, so the named public method must take a
                // single parameter.
                return testMethodInfo.Invoke(testObject, new object[] { parameters });
            }
            finally
            {
                AppDomain.Unload(testsDomain);
            }
        }

        /// <summary>
        /// Tries each candidate protocol in turn and returns the first successful result, tagged
        /// with that protocol. If none succeeds, Message has one line per failed protocol. For
        /// example, with no protocol given, NFS is tried first; if NFS fails with "timeout" and
        /// CIFS succeeds, the CIFS result is returned and the NFS message is dropped.
        /// </summary>
        public TestNasuniResult TestNasuni(TestNasuniInput input)
        {
            CheckAccess();

            Log.Trace("TestNasuni: URLs={0}, UserName={1}, Protocol={2}", input.Host, input.ApiKeyName, input.HostApiProtocol);

            // A protocol that is set and not Unknown is tried alone. No protocol, or Unknown,
            // falls back to NFS and then CIFS.
            NasuniApiProtocol[] protocols =
                input.HostApiProtocol.HasValue && input.HostApiProtocol.Value != NasuniApiProtocol.Unknown
                    ? new[] {input.HostApiProtocol.Value}
                    : new[] {NasuniApiProtocol.NFS, NasuniApiProtocol.CIFS};

            TestNasuniResult rvTestNasuniResult = new TestNasuniResult() { Successful = false, Message = "" };
            StringBuilder sb = new StringBuilder();
            foreach (var prot in protocols)
            {
                try
                {
                    string testServiceFileName = Branding.Strings.NasuniServiceFileName;
                    string testMonitorFileName = Branding.Strings.NasuniMonitorFileName;
                    // The caller's input object is changed in place on each attempt, so afterwards
                    // input.HostApiProtocol holds the last protocol tried.
                    input.HostApiProtocol = prot;

                    // "as" yields null for any other return type. The failure that follows on the
                    // next line is caught below and recorded like a protocol that did not work.
                    TestNasuniResult protTestNasuniResult = RunTest(testMonitorFileName, "NasuniMonitor.Test", "Run", input) as TestNasuniResult;
                    if (!protTestNasuniResult.Successful)
                    {
                        Log.Trace("Protocol {0} is not working. {1}", prot, protTestNasuniResult.Message);
                        sb.AppendFormat("Protocol {0} is not working. {1}\n", prot, protTestNasuniResult.Message);
                        continue;
                    }

                    protTestNasuniResult.Protocol = prot;
                    return protTestNasuniResult;
                }
                catch (Exception ex)
                {
                    // An exception is recorded in the same message format as a failed test, but it
                    // is not written to the trace log.
                    sb.AppendFormat("Protocol {0} is not working. {1}\n", prot, ex.Message);
                }
            }

            rvTestNasuniResult.Successful = false;
            rvTestNasuniResult.Message = sb.ToString();
            return rvTestNasuniResult;
        }

        /// <summary>
        /// Drops blank lines, trims every line, and keeps the lines from the first one starting
        /// with "&lt;" through the last one ending with "&gt;", joined with newlines. If no such
        /// span exists, the result is empty. For example, the lines "Starting", "&lt;r&gt;",
        /// "&lt;a/&gt;", "&lt;/r&gt;", "Done" give the three middle lines.
        /// </summary>
        private static string GetXmlfromOutput(string output)
        {
            string[] lines = output.Split(new string[] {"\r", "\n"}, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Trim()).Where(i => !String.IsNullOrEmpty(i)).ToArray();

            int startXml = -1;
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].StartsWith("<"))
                {
                    startXml = i;
                    break;
                }
            }

            int stopXml = -1;
            // The backward search stops at startXml, so stopXml is never before startXml. The loop
            // does not run when no start was found.
            for (int i = lines.Length - 1; startXml > -1 && i >= startXml; i--)
            {
                if (lines[i].EndsWith(">"))
                {
                    stopXml = i;
                    break;
                }
            }

            StringBuilder sbResult = new StringBuilder();
            // Runs only when both ends were found, so a start with no closing line yields an empty
            // string.
            for (int i = startXml; startXml >= 0 && stopXml >= 0 && i <= stopXml; i++)
            {
                sbResult.AppendLine(lines[i]);
            }

            return sbResult.ToString();
        }

        /// <summary>
        /// Only Running, Stopped and Paused map directly; the pending states and any other value
        /// become Undefined.
        /// </summary>
        private static ServiceStatus ConvertServiceControllerStatusToServiceStatus(ServiceControllerStatus status)
        {
            switch (status)
            {
                case ServiceControllerStatus.Running:
                    return ServiceStatus.Running;

                case ServiceControllerStatus.Stopped:
                    return ServiceStatus.Stopped;

                case ServiceControllerStatus.Paused:
                    return ServiceStatus.Paused;

                default:
                    return ServiceStatus.Undefined;
            }
        }

        /// <summary>
        /// Looks up the computer account, the machine name followed by "$", on first use and caches
        /// the string ResolveName returns for it. A false lookup caches an empty string. An
        /// exception leaves the cache null, so this read returns null and the next read tries
        /// again.
        /// </summary>
        private static string MachineSid
        {
            get
            {
                if (_machineSid == null)
                {
                    try
                    {
                        string sid;
                        string domain;
                        advapi32.SID_NAME_USE sid_type;
                        if (advapi32.ResolveName(Environment.MachineName + "$", out sid, out sid_type, out domain))
                        {
                            _machineSid = sid;
                        }
                        else
                        {
                            _machineSid = string.Empty;
                        }
                    }
                    catch
                    {
                    }
                }

                return _machineSid;
            }
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private static readonly Profiler Profiler = ProfilerManager.GetCurrentClassProfiler();
    }

    /// <summary>
    /// Wraps the Netapi32 join-information call to report the domain this machine has joined.
    /// </summary>
    public static class NetApi32
    {
        /// <summary>
        /// Returns a join status and a buffer holding the domain or workgroup name. The API
        /// allocates the buffer, and it must be released with NetApiBufferFree.
        /// </summary>
        [DllImport("Netapi32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern int NetGetJoinInformation(
            string server,
            out IntPtr domain,
            out NetJoinStatus status);

        [DllImport("Netapi32.dll")]
        static extern int NetApiBufferFree(IntPtr Buffer);
        const int ErrorSuccess = 0;

        /// <summary>
        /// The marshaled status is read as these values in declaration order, 0 to 3.
        /// </summary>
        enum NetJoinStatus
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined,
            NetSetupWorkgroupName,
            NetSetupDomainName
        }

        /// <summary>
        /// Queries the local machine (null server) and copies the name into a managed string. The
        /// native buffer is freed in finally whatever the outcome. domainName stays null when the
        /// call returns an error code.
        /// </summary>
        static NetJoinStatus GetJoinedDomain(out string domainName)
        {
            IntPtr pDomain = IntPtr.Zero;
            NetJoinStatus status = NetJoinStatus.NetSetupUnknownStatus;
            domainName = null;
            try
            {
                if (NetGetJoinInformation(null, out pDomain, out status) == ErrorSuccess)
                {
                    // The import is declared Unicode, so the buffer holds UTF-16 text, which
                    // PtrToStringAuto reads as such on Windows.
                    domainName = Marshal.PtrToStringAuto(pDomain);
                }
            }
            finally
            {
                if (pDomain != IntPtr.Zero)
                    NetApiBufferFree(pDomain);
            }

            return status;
        }

        /// <summary>
        /// Returns the name only for the domain-joined status. Workgroup, unjoined and unknown all
        /// give an empty string.
        /// </summary>
        public static string GetDomainName()
        {
            string rv = string.Empty;
            string strDomain;
            NetJoinStatus status = GetJoinedDomain(out strDomain);
            
            if (status == NetJoinStatus.NetSetupDomainName)
            {
                rv = strDomain;
            }
            else if (status == NetJoinStatus.NetSetupWorkgroupName)
            {
                return string.Empty;
            }

            return rv;
        }
    }
}
