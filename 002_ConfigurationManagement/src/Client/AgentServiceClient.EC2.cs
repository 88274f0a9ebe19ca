/*
 * Wraps a duplex WCF net.tcp session to a remote agent service at one host and exposes each agent
 * operation in three forms: a blocking call, a Begin/End pair that forwards straight to the
 * channel, and an Async variant that reports through a completion delegate. The Async variants all
 * go through the private InvokeAsync helper. It captures the channel once, times the begin and end
 * phases with the class profiler, and hands the single result back through ClientBase's
 * event-based plumbing. The constructor builds the binding, the endpoint and the Windows
 * credentials before the channel exists. Close, Abort and Dispose add handling for runs under the
 * Mono runtime.
 */
using System;
using System.Threading;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using MonitorService.Model;
using MonitorService.Model.Utils;
using NLog;
using Dalsanor.Common;
using Dalsanor.Common.Performance;
using Configuration.Model;

namespace Configuration.Management.Client
{
    /// <summary>
    /// Derives from DuplexClientBase, so the channel is created by the base class on first use of
    /// Channel, and calls the agent makes back on the session are dispatched to the callback object
    /// held in the InstanceContext.
    /// </summary>
    internal class AgentServiceClient : DuplexClientBase<IAgentService>, IAgentService, IDisposable
    {
        /// <summary>
        /// Shared by every instance; only the Close, Abort and GetEndpoint paths write to it.
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared per-class profiler; InvokeAsync opens one measurement per asynchronous call under
        /// the operation's description string.
        /// </summary>
        private static readonly Profiler Profiler = ProfilerManager.GetCurrentClassProfiler();

        /// <summary>
        /// A duplex client cannot be built without a callback instance, so when the caller passes
        /// none a SearchCallback with do-nothing delegates stands in. The same timeoutSec feeds all
        /// four binding timeouts.
        /// </summary>
        public AgentServiceClient(string host, Credentials credentials, ushort timeoutSec, ISearchCallback searchCallback = null) :
            base(new InstanceContext(searchCallback ?? new SearchCallback(_ => { }, _ => { }, null)), GetBinding(timeoutSec), GetEndpoint(host))
        {
            // Runs after the base constructor because ClientCredentials only exists once the base
            // is built. It must also come before the first use of Channel, since WCF makes
            // credentials read-only once the channel is opened.
            SetCredentials(credentials);
        }

        #region Agent service

        #region Locale

        /// <summary>
        /// Like every blocking member in this class, it forwards to Channel, so a fault or timeout
        /// surfaces as an exception thrown from this call.
        /// </summary>
        public void SetLocale(string locale)
        {
            Channel.SetLocale(locale);
        }

        /// <summary>
        /// For an operation with no return value, End is wrapped in a lambda returning null to fit
        /// InvokeAsync's Func&lt;IAsyncResult, object&gt;. The completion gets only the error,
        /// which is null on success, and the caller's userState.
        /// </summary>
        public void SetLocaleAsync(string locale, Action<Exception, object> completion, object userState = null)
        {
            InvokeAsync("SetLocaleAsync", (channel, asyncCallback, state) => channel.BeginSetLocale(locale, asyncCallback, state), asyncResult => { EndSetLocale(asyncResult); return null; },
                eventArgs => completion(eventArgs.Error, userState));
        }

        /// <summary>
        /// The Begin/End pairs bypass InvokeAsync and the profiler. A caller must pass the
        /// IAsyncResult from Begin back to the matching End on this same client.
        /// </summary>
        public IAsyncResult BeginSetLocale(string locale, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginSetLocale(locale, callback, asyncState);
        }

        public void EndSetLocale(IAsyncResult result)
        {
            Channel.EndSetLocale(result);
        }

        #endregion

        #region Agent

        public AgentStatus GetStatus()
        {
            return Channel.GetStatus();
        }

        /// <summary>
        /// The end delegate's value comes back as Results[0]. Results is null when End threw, so
        /// the completion then receives the Error and a null status instead of an index failure.
        /// </summary>
        public void GetStatusAsync(Action<Exception, AgentStatus, object> completion, object userState = null)
        {
            InvokeAsync("GetStatusAsync", (channel, asyncCallback, state) => channel.BeginGetStatus(asyncCallback, state),
                EndGetStatus,
                eventArgs => completion(eventArgs.Error, eventArgs.Results != null ? eventArgs.Results[0] as AgentStatus : null, userState));
        }

        public IAsyncResult BeginGetStatus(AsyncCallback callback, object asyncState)
        {
            return Channel.BeginGetStatus(callback, asyncState);
        }

        public AgentStatus EndGetStatus(IAsyncResult result)
        {
            return Channel.EndGetStatus(result);
        }

        /// <summary>
        /// Returns the agent's configuration file as an IniFileInfo; nothing is cached on the
        /// client side.
        /// </summary>
        public IniFileInfo GetIniFile()
        {
            return Channel.GetIniFile();
        }

        public void GetIniFileAsync(Action<Exception, IniFileInfo, object> completion, object userState = null)
        {
            InvokeAsync("GetIniFileAsync", (channel, asyncCallback, state) => channel.BeginGetIniFile(asyncCallback, state),
                EndGetIniFile,
                eventArgs => completion(eventArgs.Error, eventArgs.Results != null ? eventArgs.Results[0] as IniFileInfo : null, userState));
        }

        public IAsyncResult BeginGetIniFile(AsyncCallback callback, object asyncState)
        {
            return Channel.BeginGetIniFile(callback, asyncState);
        }

        public IniFileInfo EndGetIniFile(IAsyncResult result)
        {
            return Channel.EndGetIniFile(result);
        }

        /// <summary>
        /// Sends an in-memory INI content to the agent and returns the IniFileInfo the agent
        /// produces after merging.
        /// </summary>
        public IniFileInfo MergeFile(MemoryIniFile content)
        {
            return Channel.MergeFile(content);
        }

        /// <summary>
        /// Follows the same result pattern as GetStatusAsync: on failure the IniFileInfo argument
        /// is null and Error is set.
        /// </summary>
        public void MergeFileAsync(MemoryIniFile content, Action<Exception, IniFileInfo, object> completion, object userState = null)
        {
            InvokeAsync("MergeFileAsync", (channel, asyncCallback, state) => channel.BeginMergeFile(content, asyncCallback, state),
                EndMergeFile,
                eventArgs => completion(eventArgs.Error, eventArgs.Results != null ? eventArgs.Results[0] as IniFileInfo : null, userState));
        }

        public IAsyncResult BeginMergeFile(MemoryIniFile content, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginMergeFile(content, callback, asyncState);
        }

        public IniFileInfo EndMergeFile(IAsyncResult result)
        {
            return Channel.EndMergeFile(result);
        }


        /// <summary>
        /// Both names are passed unchanged; any check for a missing or duplicate section happens on
        /// the agent, and its failure arrives here as an exception.
        /// </summary>
        public IniFileInfo RenameSection(string oldSectionName, string newSectionName)
        {
            return Channel.RenameSection(oldSectionName, newSectionName);
        }

        public void RenameSectionAsync(string oldSectionName, string newSectionName, Action<Exception, IniFileInfo, object> completion, object userState = null)
        {
            InvokeAsync("RenameSectionAsync", (channel, asyncCallback, state) => channel.BeginRenameSection(oldSectionName, newSectionName, asyncCallback, state),
                EndRenameSection,
                eventArgs => completion(eventArgs.Error, eventArgs.Results != null ? eventArgs.Results[0] as IniFileInfo : null, userState));
        }

        public IAsyncResult BeginRenameSection(string oldSectionName, string newSectionName, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginRenameSection(oldSectionName, newSectionName, callback, asyncState);
        }

        public IniFileInfo EndRenameSection(IAsyncResult result)
        {
            return Channel.EndRenameSection(result);
        }


        /// <summary>
        /// Returns the file as the agent reports it after the removal.
        /// </summary>
        public IniFileInfo RemoveSection(string sectionName)
        {
            return Channel.RemoveSection(sectionName);
        }

        public void RemoveSectionAsync(string sectionName, Action<Exception, IniFileInfo, object> completion, object userState = null)
        {
            InvokeAsync("RemoveSectionAsync", (channel, asyncCallback, state) => channel.BeginRemoveSection(sectionName, asyncCallback, state),
                EndRemoveSection,
                eventArgs => completion(eventArgs.Error, eventArgs.Results != null ? eventArgs.Results[0] as IniFileInfo : null, userState));
        }

        public IAsyncResult BeginRemoveSection(string sectionName, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginRemoveSection(sectionName, callback, asyncState);
        }

        public IniFileInfo EndRemoveSection(IAsyncResult result)
        {
            return Channel.EndRemoveSection(result);
        }

        #endregion

        #region Service

        /// <summary>
        /// The array of names goes to the agent as given; the shape of the returned array is
        /// decided by the agent.
        /// </summary>
        public ServiceInfo[] GetServicesInfo(string[] servicesNames)
        {
            return Channel.GetServicesInfo(servicesNames);
        }

        /// <summary>
        /// The result is cast with 'as', so a payload that is not a ServiceInfo[] reaches the
        /// completion as null with no error.
        /// </summary>
        public void GetServicesInfoAsync(string[] servicesNames, Action<Exception, ServiceInfo[], object> completion, object userState = null)
        {
            InvokeAsync("GetServicesInfoAsync", (channel, asyncCallback, state) => channel.BeginGetServicesInfo(servicesNames, asyncCallback, state), EndGetServicesInfo,
                        eventArgs => completion(eventArgs.Error, eventArgs.Results != null ? eventArgs.Results[0] as ServiceInfo[] : null, userState));
        }

        public IAsyncResult BeginGetServicesInfo(string[] servicesNames, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginGetServicesInfo(servicesNames, callback, asyncState);
        }

        public ServiceInfo[] EndGetServicesInfo(IAsyncResult result)
        {
            return Channel.EndGetServicesInfo(result);
        }

        /// <summary>
        /// The flag is sent to the agent along with the name; this client does no local service
        /// control.
        /// </summary>
        public void StartService(string serviceName, bool changeStartModeToAuto)
        {
            Channel.StartService(serviceName, changeStartModeToAuto);
        }

        public void StartServiceAsync(string serviceName, bool changeStartModeToAuto, Action<Exception, object> completion, object userState = null)
        {
            InvokeAsync("StartServiceAsync", (channel, asyncCallback, state) => channel.BeginStartService(serviceName, changeStartModeToAuto, asyncCallback, state), asyncResult => { EndStartService(asyncResult); return null; },
                        e => completion(e.Error, userState));
        }

        public IAsyncResult BeginStartService(string serviceName, bool changeStartModeToAuto, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginStartService(serviceName, changeStartModeToAuto, callback, asyncState);
        }

        public void EndStartService(IAsyncResult result)
        {
            Channel.EndStartService(result);
        }

        /// <summary>
        /// Counterpart of StartService; the boolean is forwarded as is.
        /// </summary>
        public void StopService(string serviceName, bool changeStartModeToManual)
        {
            Channel.StopService(serviceName, changeStartModeToManual);
        }

        public void StopServiceAsync(string serviceName, bool changeStartModeToManual, Action<Exception, object> completion, object userState = null)
        {
            InvokeAsync("StopServiceAsync", (channel, asyncCallback, state) => channel.BeginStopService(serviceName, changeStartModeToManual, asyncCallback, state), asyncResult => { EndStopService(asyncResult); return null; },
                eventArgs => completion(eventArgs.Error, userState));
        }

        public IAsyncResult BeginStopService(string serviceName, bool changeStartModeToManual, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginStopService(serviceName, changeStartModeToManual, callback, asyncState);
        }

        public void EndStopService(IAsyncResult result)
        {
            Channel.EndStopService(result);
        }

        /// <summary>
        /// Account name and password travel inside the message, which the binding's transport
        /// security signs and encrypts.
        /// </summary>
        public void SetServiceAccount(string serviceName, string accountName, string password)
        {
            Channel.SetServiceAccount(serviceName, accountName, password);
        }

        public void SetServiceAccountAsync(string serviceName, string accountName, string password, Action<Exception, object> completion, object userState = null)
        {
            InvokeAsync("SetServiceAccountAsync", (channel, asyncCallback, state) => channel.BeginSetServiceAccount(serviceName, accountName, password, asyncCallback, state), asyncResult => { EndSetServiceAccount(asyncResult); return null; },
                eventArgs => completion(eventArgs.Error, userState));
        }

        public IAsyncResult BeginSetServiceAccount(string serviceName, string accountName, string password, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginSetServiceAccount(serviceName, accountName, password, callback, asyncState);
        }

        public void EndSetServiceAccount(IAsyncResult result)
        {
            Channel.EndSetServiceAccount(result);
        }

        /// <summary>
        /// Forwards the level to the agent; it does not change the local Logger.
        /// </summary>
        public void SetTraceLevel(ServiceTraceLevel level)
        {
            Channel.SetTraceLevel(level);
        }

        public void SetTraceLevelAsync(ServiceTraceLevel level, Action<Exception, object> completion, object userState = null)
        {
            InvokeAsync("SetTraceLevelAsync", (channel, asyncCallback, state) => channel.BeginSetTraceLevel(level, asyncCallback, state), asyncResult => { EndSetTraceLevel(asyncResult); return null; },
                eventArgs => completion(eventArgs.Error, userState));
        }

        public IAsyncResult BeginSetTraceLevel(ServiceTraceLevel level, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginSetTraceLevel(level, callback, asyncState);
        }

        public void EndSetTraceLevel(IAsyncResult result)
        {
            Channel.EndSetTraceLevel(result);
        }

        #endregion

        #region Search operations

        /// <summary>
        /// Returns the agent's string reply to the search request.
        /// </summary>
        public string StartSearch(SearchRequest searchRequest)
        {
            return Channel.StartSearch(searchRequest);
        }

        /// <summary>
        /// Typed like the other Async calls: a string result, null whenever the call failed.
        /// </summary>
        public void StartSearchAsync(SearchRequest searchRequest, Action<Exception, string, object> completion, object userState = null)
        {
            InvokeAsync("StartSearchAsync", (channel, asyncCallback, state) => channel.BeginStartSearch(searchRequest, asyncCallback, state), EndStartSearch,
                        e => completion(e.Error, e.Results != null ? e.Results[0] as string : null, userState));
        }

        public IAsyncResult BeginStartSearch(SearchRequest searchRequest, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginStartSearch(searchRequest, callback, asyncState);
        }

        public string EndStartSearch(IAsyncResult result)
        {
            return Channel.EndStartSearch(result);
        }

        /// <summary>
        /// Forwards the cancel request; its outcome is known only from an exception or its absence.
        /// </summary>
        public void CancelSearch(SearchCancelRequest request)
        {
            Channel.CancelSearch(request);
        }

        public void CancelSearchAsync(SearchCancelRequest request, Action<Exception, object> completion, object userState = null)
        {
            InvokeAsync("CancelSearchAsync", (channel, asyncCallback, state) => channel.BeginCancelSearch(request, asyncCallback, state),
                        asyncResult => { EndCancelSearch(asyncResult); return null; }, e => completion(e.Error, userState));
        }

        public IAsyncResult BeginCancelSearch(SearchCancelRequest request, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginCancelSearch(request, callback, asyncState);
        }

        public void EndCancelSearch(IAsyncResult result)
        {
            Channel.EndCancelSearch(result);
        }

        #endregion

        #endregion

        #region Helpers

        /// <summary>
        /// A null credentials object or one flagged IsCurrentUser leaves the Windows client
        /// credential unset, so the process identity is presented. Otherwise an explicit user,
        /// password and domain replace it.
        /// </summary>
        private void SetCredentials(Credentials credentials)
        {
            if (credentials != null && !credentials.IsCurrentUser)
                ClientCredentials.Windows.ClientCredential = new NetworkCredential(credentials.UserName, credentials.Password, credentials.Domain);
        }

        /// <summary>
        /// Adapts a Begin/End pair to ClientBase.InvokeAsync. ClientBase creates an AsyncOperation,
        /// so the completion is posted through the synchronization context current at call time,
        /// for example a UI thread. The end delegate's single value is packed into the one-element
        /// Results array that the public Async methods unpack.
        /// </summary>
        private void InvokeAsync(string operationDescription, Func<IAgentService, AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, object> end, Action<InvokeAsyncCompletedEventArgs> completion)
        {
            // One measurement spans the whole call. It is disposed only inside the end delegate,
            // so its time covers channel fetch, begin and end together.
            var measurement = Profiler.Measure(operationDescription);

            IAgentService channel;
            // Timed on its own because reading Channel may create the channel on first use.
            using (measurement.MarkBlockAs("channel"))
            {
                // The channel is captured once, so the begin delegate later runs on the same
                // channel instance that was timed here.
                channel = Channel;
            }

            // inValues is always null because every argument is already captured by the caller's
            // begin lambda.
            InvokeAsync(delegate(object[] inValues, AsyncCallback asyncCallback, object state)
            {
                using (measurement.MarkBlockAs("begin"))
                {
                    return begin(channel, asyncCallback, state);
                }
            }, null, delegate(IAsyncResult asyncResult)
            {
                // Disposing the measurement here closes it once End has returned or thrown; the
                // using also runs when End throws, before ClientBase turns the exception into the
                // event args' Error.
                using (measurement)
                {
                    using (measurement.MarkBlockAs("end"))
                    {
                        // Wrapped in a one-element array so that Results[0] is the operation's
                        // value, or null for the void operations.
                        return new object[] { end(asyncResult) };
                    }
                }
            }, state => completion((InvokeAsyncCompletedEventArgs)state), null);
        }

        /// <summary>
        /// Under Mono a duplex net.tcp client never sees the end-of-session reply (its callback
        /// listener consumes it), so Close would wait out the whole CloseTimeout, and a Close that
        /// times out aborts the listener thread, which may be the caller (a search callback closes
        /// its client). There the session end is sent and waited for on a thread of its own.
        /// </summary>
        public new void Close()
        {
            // A non-null type lookup for Mono.Runtime is the only runtime check used here; on any
            // other runtime the ordinary blocking close runs.
            if (Type.GetType("Mono.Runtime") == null)
            {
                base.Close();
                return;
            }
            // Under Mono the close runs on a background thread, so it cannot keep the process
            // alive. The caller returns at once, before the session has ended.
            new Thread(() =>
            {
                try
                {
                    base.Close();
                }
                catch (Exception e)
                {
                    // Failures here are expected under Mono and are only logged at debug level;
                    // nothing reaches the caller.
                    Log.Debug("Closing the connection to the agent ended: {0}", e.Message);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Re-implementing IDisposable sends 'using' blocks to the Mono-aware Close above. Because
        /// Close is declared with 'new', code that holds the object as ClientBase or
        /// ICommunicationObject still reaches the base Close directly.
        /// </summary>
        void IDisposable.Dispose()
        {
            Close();
        }

        /// <summary>
        /// Mono's Abort creates the channel when none was made yet, which connects again and throws
        /// when the agent cannot be reached; there is nothing to abort then.
        /// </summary>
        public new void Abort()
        {
            // The filter catches only under Mono; on other runtimes any exception from base.Abort
            // propagates to the caller unchanged.
            try
            {
                base.Abort();
            }
            catch (Exception e) when (Type.GetType("Mono.Runtime") != null)
            {
                Log.Debug("No connection to abort: {0}", e.Message);
            }
        }

        /// <summary>
        /// Transport security with Windows credentials and EncryptAndSign protection. With
        /// timeoutSec = 30, ReceiveTimeout, OpenTimeout, CloseTimeout and SendTimeout are each
        /// 00:00:30; the largest ushort, 65535, gives 18:12:15.
        /// </summary>
        private static Binding GetBinding(ushort timeoutSec)
        {
            // In the binding's default buffered transfer mode, WCF requires MaxBufferSize to equal
            // MaxReceivedMessageSize, so the two configuration values must be kept equal.
            return new NetTcpBinding(SecurityMode.Transport)
            {
                Security =
                {
                    Transport = { ClientCredentialType = TcpClientCredentialType.Windows, ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign },
                    Message = { ClientCredentialType = MessageCredentialType.Windows }
                },
                MaxBufferSize = ManagementConfig.AgentMaxBufferSize,
                MaxReceivedMessageSize = ManagementConfig.AgentMaxMessageSize,
                ReceiveTimeout = new TimeSpan(0, 0, timeoutSec),
                OpenTimeout = new TimeSpan(0, 0, timeoutSec),
                CloseTimeout = new TimeSpan(0, 0, timeoutSec),
                SendTimeout = new TimeSpan(0, 0, timeoutSec)
            };
        }

        /// <summary>
        /// Protocol and port come from ManagementConfig; only the host varies per client.
        /// </summary>
        private static EndpointAddress GetEndpoint(string host)
        {
            // The argument check runs first, so an empty host never reaches the URI formatting.
            Arg.IsNotNullOrEmpty(host, "host");

            // For host "srv01" the string becomes "<AgentProtocol>://srv01:<AgentPort>/agent",
            // with the path fixed as /agent.
            var address = "{0}://{1}:{2}/agent".FormatWith(ManagementConfig.AgentProtocol, host, ManagementConfig.AgentPort);
            // EndpointAddress parses the string as a URI, so a malformed host or protocol throws
            // here.
            try
            {
                return new EndpointAddress(address);
            }
            catch (Exception ex)
            {
                Log.ErrorException("GetEndpoint", ex);
            }
            // A parse failure is logged and null is returned instead of rethrowing, so the
            // constructor passes a null address on to the base class.
            return null;
        }

        #endregion

        #region Account Resolve operations

        /// <summary>
        /// Sends the account string to the agent for resolution and returns its ResolveResult.
        /// </summary>
        public ResolveResult ResolveAccount(string account)
        {
            return Channel.ResolveAccount(account);
        }

        /// <summary>
        /// As with the other typed Async calls, a failed call yields a null ResolveResult and a set
        /// Error.
        /// </summary>
        public void ResolveAccountAsync(string account, Action<Exception, ResolveResult, object> completion, object userState = null)
        {
            InvokeAsync("ResolveAccountAsync", (channel, asyncCallback, state) => channel.BeginResolveAccount(account, asyncCallback, state), EndResolveAccount,
                eventArgs => completion(eventArgs.Error, eventArgs.Results != null ? eventArgs.Results[0] as ResolveResult : null, userState));
        }

        public IAsyncResult BeginResolveAccount(string account, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginResolveAccount(account, callback, asyncState);
        }

        public ResolveResult EndResolveAccount(IAsyncResult result)
        {
            return Channel.EndResolveAccount(result);
        }

        #endregion

        #region IsUserInGroup operations

        /// <summary>
        /// Both identifiers are passed through unchanged; membership is evaluated by the agent.
        /// </summary>
        public IsInGroupResult IsUserInGroup(string sid_account, string sid_group)
        {
            return Channel.IsUserInGroup(sid_account, sid_group);
        }

        /// <summary>
        /// The result cast uses 'as', so a null IsInGroupResult alongside a null Error means the
        /// payload was of another type.
        /// </summary>
        public void IsUserInGroupAsync(string sid_account, string sid_group, Action<Exception, IsInGroupResult, object> completion, object userState = null)
        {
            InvokeAsync("IsUserInGroupAsync", (channel, asyncCallback, state) => channel.BeginIsUserInGroup(sid_account, sid_group, asyncCallback, state), EndIsUserInGroup,
                eventArgs => completion(eventArgs.Error, eventArgs.Results != null ? eventArgs.Results[0] as IsInGroupResult : null, userState));
        }

        public IAsyncResult BeginIsUserInGroup(string sid_account, string sid_group, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginIsUserInGroup(sid_account, sid_group, callback, asyncState);
        }

        public IsInGroupResult EndIsUserInGroup(IAsyncResult result)
        {
            return Channel.EndIsUserInGroup(result);
        }

        #endregion

        #region IsUserLocalAdmin operations

        /// <summary>
        /// Uses the same IsInGroupResult type as IsUserInGroup; the password travels in the
        /// encrypted message.
        /// </summary>
        public IsInGroupResult IsUserLocalAdmin(string user, string password)
        {
            return Channel.IsUserLocalAdmin(user, password);
        }

        public void IsUserLocalAdminAsync(string user, string password, Action<Exception, IsInGroupResult, object> completion, object userState = null)
        {
            InvokeAsync("IsUserLocalAdminAsync", (channel, asyncCallback, state) => channel.BeginIsUserLocalAdmin(user, password, asyncCallback, state), EndIsUserLocalAdmin,
                eventArgs => completion(eventArgs.Error, eventArgs.Results != null ? eventArgs.Results[0] as IsInGroupResult : null, userState));
        }

        public IAsyncResult BeginIsUserLocalAdmin(string user, string password, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginIsUserLocalAdmin(user, password, callback, asyncState);
        }

        public IsInGroupResult EndIsUserLocalAdmin(IAsyncResult result)
        {
            return Channel.EndIsUserLocalAdmin(result);
        }

        #endregion

        #region TranslateUID_to_SID operations

        /// <summary>
        /// The four lookup arguments are forwarded in order, with no validation on the client side.
        /// </summary>
        public TranslateUIDResult TranslateUID_to_SID(string DN, bool scope_subtree, string filter, uint UID)
        {
            return Channel.TranslateUID_to_SID(DN, scope_subtree, filter, UID);
        }

        /// <summary>
        /// The profiler measurement is keyed by the same description string passed to InvokeAsync.
        /// </summary>
        public void TranslateUID_to_SID_Async(string DN, bool scope_subtree, string filter, uint UID, Action<Exception, TranslateUIDResult, object> completion, object userState = null)
        {
            InvokeAsync("TranslateUID_to_SID_Async", (channel, asyncCallback, state) => channel.BeginTranslateUID_to_SID(DN, scope_subtree, filter, UID, asyncCallback, state), EndTranslateUID_to_SID,
                eventArgs => completion(eventArgs.Error, eventArgs.Results != null ? eventArgs.Results[0] as TranslateUIDResult : null, userState));
        }

        public IAsyncResult BeginTranslateUID_to_SID(string DN, bool scope_subtree, string filter, uint UID, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginTranslateUID_to_SID(DN, scope_subtree, filter, UID, callback, asyncState);
        }

        public TranslateUIDResult EndTranslateUID_to_SID(IAsyncResult result)
        {
            return Channel.EndTranslateUID_to_SID(result);
        }

        #endregion

        #region TestSharePoint operations

        /// <summary>
        /// A single urls string is sent, and any splitting of it is done by the agent.
        /// </summary>
        public TestSharePointResult TestSharePoint(string urls, string userName, string password)
        {
            return Channel.TestSharePoint(urls, userName, password);
        }

        /// <summary>
        /// Follows the typed Async pattern, with a null result whenever Error is set.
        /// </summary>
        public void TestSharePoint_Async(string urls, string userName, string password, Action<Exception, TestSharePointResult, object> completion, object userState = null)
        {
            InvokeAsync("TestSharePoint_Async", (channel, asyncCallback, state) => channel.BeginTestSharePoint(urls, userName, password, asyncCallback, state), EndTestSharePoint,
                eventArgs => completion(eventArgs.Error, eventArgs.Results != null ? eventArgs.Results[0] as TestSharePointResult : null, userState));
        }

        public IAsyncResult BeginTestSharePoint(string urls, string userName, string password, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginTestSharePoint(urls, userName, password, callback, asyncState);
        }

        public TestSharePointResult EndTestSharePoint(IAsyncResult result)
        {
            return Channel.EndTestSharePoint(result);
        }

        #endregion

        #region Test Nasuni operations

        /// <summary>
        /// The input object is forwarded whole to the agent.
        /// </summary>
        public TestNasuniResult TestNasuni(TestNasuniInput input)
        {
            return Channel.TestNasuni(input);
        }

        /// <summary>
        /// Like every other Async method here, it returns at once; the outcome arrives only through
        /// the completion delegate.
        /// </summary>
        public void TestNasuni_Async(TestNasuniInput input, Action<Exception, TestNasuniResult, object> completion, object userState = null)
        {
            InvokeAsync("TestNasuni_Async", (channel, asyncCallback, state) => channel.BeginTestNasuni(input, asyncCallback, state), EndTestNasuni,
                eventArgs => completion(eventArgs.Error, eventArgs.Results != null ? eventArgs.Results[0] as TestNasuniResult : null, userState));
        }

        public IAsyncResult BeginTestNasuni(TestNasuniInput input, AsyncCallback callback, object asyncState)
        {
            return Channel.BeginTestNasuni(input, callback, asyncState);
        }

        public TestNasuniResult EndTestNasuni(IAsyncResult result)
        {
            return Channel.EndTestNasuni(result);
        }

        #endregion
    }
}
