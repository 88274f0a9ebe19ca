using System;
using System.ComponentModel;

namespace MonitorService.Model
{
    /// <summary>
    /// File operation of an activity event; the description is the text of TSV column 3.
    /// </summary>
    public enum Operation
    {
        [Description("Unknown")] Unknown = 0,
        [Description("Add")] Add,
        [Description("Delete")] Delete,
        [Description("Read")] Read,
        [Description("Rename")] Rename,
        [Description("Update")] Update,
        [Description("Permissions")] PermissionChange,
        [Description("Attributes")] FileAttributeChange
    }

    /// <summary>
    /// Operations as a set, for searching; same names and TSV texts as Operation.
    /// </summary>
    [Flags]
    public enum FileOperation
    {
        None = 0,
        [Description("Add")] Add = 1,
        [Description("Delete")] Delete = 2,
        [Description("Read")] Read = 4,
        [Description("Rename")] Rename = 8,
        [Description("Update")] Update = 16,
        [Description("Permissions")] PermissionChange = 32,
        [Description("Attributes")] FileAttributeChange = 64,
        All = Add | Delete | Read | Rename | Update | PermissionChange | FileAttributeChange
    }

    public enum ObjectType
    {
        Unknown = 0,
        File,
        Folder
    }

    public enum Protocol
    {
        UNKNOWN = 0,
        CIFS,
        NFS
    }

    /// <summary>
    /// Where the I/O of an event came from.
    /// </summary>
    [Flags]
    public enum IOType
    {
        None = 0,
        [Description("Local")] LocalIO = 1,
        [Description("Remote peer")] RemotePeerIO = 2,
        [Description("Remote intra-action")] RemoteIntraActionIO = 4
    }

    /// <summary>
    /// Trace level kept in the registry as a DWORD 0..5.
    /// </summary>
    public enum ServiceTraceLevel
    {
        Trace = 0,
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Fatal = 5
    }

    /// <summary>
    /// INI API_PROTOCOL of a Nasuni host (parsed ignoring case); the agent's connection test also
    /// uses it for the share protocol to try, Unknown meaning "not given".
    /// </summary>
    public enum NasuniApiProtocol
    {
        [Description("HTTPS")] Https = 0,
        [Description("HTTPS, certificate errors ignored")] HttpsIgnoreCertificateErrors,
        [Description("HTTP")] http,
        [Description("HTTP and HTTPS")] both,
        [Description("Unknown")] Unknown,
        [Description("NFS")] NFS,
        [Description("CIFS")] CIFS
    }

    public enum NetAppMode
    {
        ClusterMode = 0,
        Mode7
    }

    public enum FPolicyServerAuth
    {
        NoAuth = 0,
        ServerAuth,
        MutualAuth
    }

    public enum SyslogTemplateFilter
    {
        FileOper,
        SharePoint
    }

    public enum SyslogTemplateEnum
    {
        AlienVault,
        CEFT,
        Arcsight,
        LEEF,
        LogRythm,
        McAfee,
        QRadar,
        Splunk,
        Defend,
        SharePointDefault,
        Custom
    }

    public enum OutputType
    {
        TsvFile,
        Syslog
    }

    /// <summary>
    /// Device type of an INI section, named by the section's prefix (see StorageDeviceTypes).
    /// </summary>
    public enum StorageDeviceType
    {
        [Description("Unknown")] Unknown = 0,
        [Description("Agent settings")] AgentSettings,
        [Description("Windows File Server")] Windows,
        [Description("NetApp")] NetApp,
        [Description("EMC Celerra/VNX")] Celerra,
        [Description("EMC Isilon")] Isilon,
        [Description("EMC Unity")] Unity,
        [Description("Hitachi")] Hitachi,
        [Description("SharePoint")] SharePoint,
        [Description("Nasuni")] Nasuni,
        [Description("EMC VNX")] VNX,
        [Description("EMC VNXe")] VNXe,
        [Description("Hitachi Content Platform")] HCP,
        [Description("Dell Compellent")] DellCompellent,
        [Description("Proofpoint")] Proofpoint,
        [Description("Cluster")] Cluster,
        [Description("Generic")] Generic
    }

    public enum WarningType
    {
        Warning = 0,
        Error
    }
}
