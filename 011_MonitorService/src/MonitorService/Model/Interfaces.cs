using System;
using System.Collections.Generic;
using System.Net;

namespace MonitorService.Model
{
    /// <summary>
    /// A monitoring plug-in: the host loads the one class of the plug-in DLL that implements this
    /// interface and runs Monitor on its own thread until the token is cancelled.
    /// </summary>
    public interface IActivityMonitor
    {
        void Monitor(IAgent agent, Dalsanor.Common.Threading.CancellationToken token);

        string Test(params string[] parameters);
    }

    /// <summary>
    /// What a plug-in sees of the host: the monitored hosts of the INI file and its changes.
    /// </summary>
    public interface IAgent
    {
        IList<IMonitoredHost> QueryMonitoredHosts();

        event EventHandler<EventArgs> ConfigurationChanged;

        string DataDirectoryPath { get; }
    }

    /// <summary>
    /// One device section of the INI file with the outputs its events go to.
    /// </summary>
    public interface IMonitoredHost
    {
        DeviceSectionName Name { get; }
        bool IsEnabled { get; }
        string HostName { get; }
        string Id { get; }
        StorageDeviceType HostType { get; }
        string Comment { get; }
        NetworkCredential Credential { get; }
        IParamsDictionary Parameters { get; }
        IList<IOutput> Outputs { get; }
    }

    public interface IParamsDictionary : IEnumerable<KeyValuePair<string, string>>
    {
        string GetValueOrDefault(string keyName, string defaultValue);

        string GetEncryptedValue(string keyName);
    }

    public interface IActivityEvent
    {
        DateTime TimeUtc { get; set; }
        string HostName { get; set; }
        string UserId { get; set; }
        Operation Operation { get; set; }
        ObjectType ObjectType { get; set; }
        string Path { get; set; }
        string RenamePath { get; set; }
        string UncPath { get; set; }
        string UncRenamePath { get; set; }
        string ClientIp { get; set; }
        Protocol Protocol { get; set; }
        IDictionary<string, string> Parameters { get; }

        string FormatTsvLine(IOutput output);
    }

    /// <summary>
    /// A destination of activity events (a TSV log file or a syslog server, both written by the
    /// logging service); events pass the output's filters first.
    /// </summary>
    public interface IOutput : IDisposable
    {
        string Id { get; }
        string Comment { get; }
        string ManagedBy { get; }
        OutputType OutputType { get; }
        string SubstitutiveHostName { get; }
        bool AddCToPaths { get; }
        bool ReportUncPaths { get; }
        IParamsDictionary Parameters { get; }
        MonitorService.Model.Filters.IFilters Filters { get; set; }
        MonitorService.Model.Logging.LogFileMask ActiveMask { get; }

        void ReportEvent(IActivityEvent activityEvent);
    }

    public static class OutputExtensions
    {
        public static bool GetUseMilliseconds(this IOutput output)
        {
            return output.Parameters != null &&
                   output.Parameters.GetBoolValueOrDefault(Settings.USE_MILLISECONDS_TIMESTAMP, Settings.USE_MILLISECONDS_TIMESTAMP_DEFAULT);
        }
    }

    /// <summary>
    /// Sections and key/value pairs of an INI file.
    /// </summary>
    public interface IIniFile
    {
        IEnumerable<string> GetSectionNames();

        Dictionary<string, string> GetSection(string sectionName);

        string GetValue(string sectionName, string keyName);

        void SetValue(string sectionName, string keyName, string value);

        void DeleteKey(string sectionName, string keyName);

        void DeleteSection(string sectionName);
    }
}
