/*
 * Defines the client-side WCF contract for talking to an agent: setting its locale, reading its
 * status, editing its ini configuration, managing services, changing trace level and running
 * searches and account or connection checks. Each operation appears twice, once as a blocking call
 * and once as a Begin/End pair marked AsyncPattern. WCF maps BeginX/EndX onto the same wire
 * operation as X, so the service implements each operation once and callers pick the calling
 * style. The contract is duplex through its callback contract, so a channel must be opened with an
 * ISearchCallback instance for the service to call back into.
 */
using System;
using System.ServiceModel;
using Configuration.Model;
using MonitorService.Model;

namespace Configuration.Management.Client
{
    /// <summary>
    /// Setting CallbackContract needs a duplex-capable binding, and the client supplies the
    /// ISearchCallback object when creating the channel; ConfigurationName is the name the endpoint
    /// configuration must use to refer to this contract.
    /// </summary>
    [ServiceContract(Namespace = "http://activitymonitor.schema",
            ConfigurationName = "IAgentService",
            CallbackContract = typeof(ISearchCallback))]
    public interface IAgentService
    {
        #region Setting the Locale

        [OperationContract]
        void SetLocale(string locale);

        /// <summary>
        /// End methods carry no OperationContract because WCF pairs them with their Begin method by
        /// name; the IAsyncResult returned by Begin must be passed to End, which returns the result
        /// or rethrows a fault.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginSetLocale(string locale, AsyncCallback callback, object asyncState);
        void EndSetLocale(IAsyncResult result);

        #endregion

        /// <summary>
        /// AgentStatus is returned directly, so callers poll with this call.
        /// </summary>
        [OperationContract]
        AgentStatus GetStatus();

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetStatus(AsyncCallback callback, object asyncState);
        AgentStatus EndGetStatus(IAsyncResult result);

        #region Configuration methods

        // Get all information about ini file
        [OperationContract]
        IniFileInfo GetIniFile();

        /// <summary>
        /// All configuration operations, the edits included, return an IniFileInfo rather than
        /// void.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetIniFile(AsyncCallback callback, object asyncState);
        IniFileInfo EndGetIniFile(IAsyncResult result);

        // Request to merge current ini file with the one supplied by the console.
        [OperationContract]
        IniFileInfo MergeFile(MemoryIniFile content);

        /// <summary>
        /// The async form takes the same MemoryIniFile payload as MergeFile, followed by the usual
        /// callback and state arguments.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginMergeFile(MemoryIniFile content, AsyncCallback callback, object asyncState);
        IniFileInfo EndMergeFile(IAsyncResult result);

        // Set new name for the section
        [OperationContract]
        IniFileInfo RenameSection(string oldSectionName, string newSectionName);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginRenameSection(string oldSectionName, string newSectionName, AsyncCallback callback, object asyncState);
        IniFileInfo EndRenameSection(IAsyncResult result);

        // Remove existing section
        [OperationContract]
        IniFileInfo RemoveSection(string sectionName);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginRemoveSection(string sectionName, AsyncCallback callback, object asyncState);
        IniFileInfo EndRemoveSection(IAsyncResult result);

        #endregion

        #region Services Management

        /// <summary>
        /// Takes an array of service names and returns an array of ServiceInfo for them.
        /// </summary>
        [OperationContract]
        ServiceInfo[] GetServicesInfo(string[] servicesNames);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetServicesInfo(string[] servicesNames, AsyncCallback callback, object asyncState);
        ServiceInfo[] EndGetServicesInfo(IAsyncResult result);

        /// <summary>
        /// The flag asks the agent to also switch the service's start mode to automatic, on top of
        /// starting it.
        /// </summary>
        [OperationContract]
        void StartService(string serviceName, bool changeStartModeToAuto);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginStartService(string serviceName, bool changeStartModeToAuto, AsyncCallback callback, object asyncState);
        void EndStartService(IAsyncResult result);

        /// <summary>
        /// The flag asks the agent to also switch the start mode to manual, on top of stopping the
        /// service.
        /// </summary>
        [OperationContract]
        void StopService(string serviceName, bool changeStartModeToManual);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginStopService(string serviceName, bool changeStartModeToManual, AsyncCallback callback, object asyncState);
        void EndStopService(IAsyncResult result);

        /// <summary>
        /// The account name and password travel as plain string parameters inside the message.
        /// </summary>
        [OperationContract]
        void SetServiceAccount(string serviceName, string accountName, string password);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginSetServiceAccount(string serviceName, string accountName, string password, AsyncCallback callback, object asyncState);
        void EndSetServiceAccount(IAsyncResult result);

        #endregion

        #region Diagnostics

        [OperationContract]
        void SetTraceLevel(ServiceTraceLevel level);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginSetTraceLevel(ServiceTraceLevel level, AsyncCallback callback, object asyncState);
        void EndSetTraceLevel(IAsyncResult result);
        #endregion

        #region Searching

        /// <summary>
        /// Starting a search returns a string, while cancelling takes a SearchCancelRequest object
        /// instead of that string.
        /// </summary>
        [OperationContract]
        string StartSearch(SearchRequest searchRequest);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginStartSearch(SearchRequest searchRequest, AsyncCallback callback, object asyncState);
        string EndStartSearch(IAsyncResult result);

        [OperationContract]
        void CancelSearch(SearchCancelRequest request);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginCancelSearch(SearchCancelRequest request, AsyncCallback callback, object asyncState);
        void EndCancelSearch(IAsyncResult result);

        [OperationContract]
        ResolveResult ResolveAccount(string account);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginResolveAccount(string account, AsyncCallback callback, object asyncState);
        ResolveResult EndResolveAccount(IAsyncResult result);

        /// <summary>
        /// Both identifiers are passed as strings, and the answer comes back as an IsInGroupResult
        /// object instead of a bool.
        /// </summary>
        [OperationContract]
        IsInGroupResult IsUserInGroup(string sid_account, string sid_group);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginIsUserInGroup(string sid_account, string sid_group, AsyncCallback callback, object asyncState);
        IsInGroupResult EndIsUserInGroup(IAsyncResult result);

        [OperationContract]
        IsInGroupResult IsUserLocalAdmin(string user, string password);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginIsUserLocalAdmin(string user, string password, AsyncCallback callback, object asyncState);
        IsInGroupResult EndIsUserLocalAdmin(IAsyncResult result);

        /// <summary>
        /// Takes a directory DN, a subtree-or-single-level scope flag, a filter string and a
        /// numeric UID.
        /// </summary>
        [OperationContract]
        TranslateUIDResult TranslateUID_to_SID(string DN, bool scope_subtree, string filter, uint UID);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginTranslateUID_to_SID(string DN, bool scope_subtree, string filter, uint UID, AsyncCallback callback, object asyncState);
        TranslateUIDResult EndTranslateUID_to_SID(IAsyncResult result);

        /// <summary>
        /// All URLs go in a single string parameter, together with the credentials used for the
        /// test.
        /// </summary>
        [OperationContract]
        TestSharePointResult TestSharePoint(string urls, string userName, string password);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginTestSharePoint(string urls, string userName, string password, AsyncCallback callback, object asyncState);
        TestSharePointResult EndTestSharePoint(IAsyncResult result);

        [OperationContract]
        TestNasuniResult TestNasuni(TestNasuniInput input);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginTestNasuni(TestNasuniInput input, AsyncCallback callback, object asyncState);
        TestNasuniResult EndTestNasuni(IAsyncResult result);

        #endregion
    }
}
