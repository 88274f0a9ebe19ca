/*
 * Declares the remote agent contract: reading and editing an ini file, controlling Windows
 * services, setting the trace level, checking accounts and groups, and testing SharePoint and
 * Nasuni connections. StartSearch returns a string, and progress on the search is pushed back
 * through ISearchCallback.
 */
using System.ServiceModel;
using MonitorService.Model;

namespace Configuration.Model
{
    /// <summary>
    /// CallbackContract makes the contract duplex, so a client must supply an ISearchCallback
    /// implementation and use a binding that supports callbacks.
    /// </summary>
    [ServiceContract(Namespace = "http://activitymonitor.schema", CallbackContract = typeof(ISearchCallback))]
    public interface IAgentService
    {
        [OperationContract]
        void SetLocale(string locale);

        [OperationContract]
        AgentStatus GetStatus();

        [OperationContract]
        IniFileInfo GetIniFile();

        /// <summary>
        /// MergeFile, RenameSection and RemoveSection each return an IniFileInfo, the same type
        /// that GetIniFile returns.
        /// </summary>
        [OperationContract]
        IniFileInfo MergeFile(MemoryIniFile content);

        [OperationContract]
        IniFileInfo RenameSection(string oldSectionName, string newSectionName);

        [OperationContract]
        IniFileInfo RemoveSection(string sectionName);

        [OperationContract]
        ServiceInfo[] GetServicesInfo(string[] servicesNames);

        [OperationContract]
        void StartService(string serviceName, bool changeStartModeToAuto);

        [OperationContract]
        void StopService(string serviceName, bool changeStartModeToManual);

        [OperationContract]
        void SetServiceAccount(string serviceName, string accountName, string password);

        [OperationContract]
        void SetTraceLevel(ServiceTraceLevel level);

        [OperationContract]
        string StartSearch(SearchRequest searchRequest);

        [OperationContract]
        void CancelSearch(SearchCancelRequest request);

        [OperationContract]
        ResolveResult ResolveAccount(string account);

        [OperationContract]
        IsInGroupResult IsUserInGroup(string sid_account, string sid_group);

        [OperationContract]
        IsInGroupResult IsUserLocalAdmin(string user, string password);

        [OperationContract]
        TranslateUIDResult TranslateUID_to_SID(string DN, bool scope_subtree, string filter, uint UID);

        [OperationContract]
        TestSharePointResult TestSharePoint(string urls, string userName, string password);

        [OperationContract]
        TestNasuniResult TestNasuni(TestNasuniInput input);
    }
}
