/*
 * Loads, edits and writes the configuration of one Windows service through the service control
 * manager. The constructor opens the manager and the named service. If the service exists, it
 * copies the configuration, description, delayed-start flag, failure actions and process ID into
 * private fields. A missing service leaves the service handle invalid, so Exists is false.
 * Property setters change only those fields: Create registers a new service from them, Save writes
 * them to an existing one, and Delete removes the service.
 */
namespace IBM.Selnetec.Interop
{

using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

public class ServiceManager : IDisposable
{
    public ServiceManager(string _serviceName, bool readOnly = false)
    {
        serviceName = _serviceName;
        scmHandle = Win32.OpenSCManagerW(null, null, readOnly ? ServiceManagerRights.Connect : ServiceManagerRights.AllAccess);
        if (scmHandle.IsValid) {
            ServiceRights     access = readOnly ? ServiceRights.QueryConfig | ServiceRights.QueryStatus : ServiceRights.AllAccess;
            serviceHandle = Win32.OpenServiceW(scmHandle, serviceName, access);
            // If OpenServiceW fails with 1060, the instance is kept with an invalid service
            // handle, so the caller can fill in properties and call Create. Any other failure
            // throws.
            if (serviceHandle.IsValid) {
                ServiceConfiguration        config;
                ServiceDescription          desc;
                ServiceFailureAction        failure;
                ServiceDelayedStart         delayed;
                ServiceStatusProcess        status;
                // The query results are copied field by field, so getters, Save and Create all
                // work from this snapshot rather than from the live service.
                Win32.QueryServiceConfig(serviceHandle, out config);
                Win32.QueryServiceConfig2(serviceHandle, out desc);
                Win32.QueryServiceConfig2(serviceHandle, out delayed);
                Win32.QueryServiceConfig2(serviceHandle, out failure);
                Win32.QueryServiceStatus(serviceHandle, out status);
                serviceType     = config.ServiceKind;
                startType       = config.StartType;
                errorControl    = config.ErrorControl;
                binaryPath      = config.BinaryPath;
                loadOrderGroup  = config.LoadOrderGroup;
                tagId           = new ServiceTag(config.Tag);
                dependencies    = config.Dependencies;
                accountName     = config.AccountName;
                displayName     = config.DisplayName;
                description     = desc.Description;
                delayedStart    = delayed.DelayedStart;
                failureResetPeriod  = failure.ResetPeriod;
                failureRebootMessage    = failure.RebootMessage;
                failureCommand      = failure.Command;
                failureActions      = failure.Actions;
                processId           = status.ProcessId;
            }
            else if ( Marshal.GetLastWin32Error() != 1060 /*ERROR_SERVICE_DOES_NOT_EXIST*/ )
                throw new Win32Exception();
        }
        else
            throw new Win32Exception();
    }

    ~ServiceManager()
    {
        // The finalizer passes false, so it only sets the disposed flag and touches neither
        // handle.
        Dispose(false);
    }

    public bool Exists
    {
        get { return serviceHandle.IsValid; }
    }

    public string ServiceName {
        get { return serviceName; }
    }

    public ServiceKind ServiceKind
    {
        get { return serviceType; }
        set {
            // Service type can be set only before the service exists, because Save passes
            // ServiceKind.NoChange and never writes it.
            if (serviceHandle.IsInvalid)
                serviceType = value;
            else
                throw new ArgumentException("Cannot change service type on an existing service");
        }
    }

    public StartType StartType
    {
        get { return startType; }
        set { startType = value; }
    }

    public ErrorControl ErrorControl
    {
        get { return errorControl; }
        set { errorControl = value; }
    }

    public string BinaryPath
    {
        get { return binaryPath; }
        set { binaryPath = value; }
    }

    public string LoadOrderGroup
    {
        get { return loadOrderGroup; }
        set { loadOrderGroup = value; }
    }

    public uint Tag
    {
        // Zero means no tag. tagId is null when no existing service was loaded, and when Create
        // ran without a load order group.
        get { return tagId == null ? 0 : tagId.Id; }
    }

    public string[] Dependencies
    {
        get { return dependencies; }
        set { dependencies = value; }
    }

    public string AccountName
    {
        get { return accountName; }
        set {
            accountName = value;
            // Names are normalized to machine\account form. "svc" and ".\svc" both become the
            // local machine name plus "\svc". "DOMAIN\svc", or any name with more than two parts,
            // is kept as given. "\svc" counts as one part because empty entries are dropped.
            if (accountName != null) {
                string[] split = accountName.Split(new char[] {'\\'}, StringSplitOptions.RemoveEmptyEntries);
                if (split.Length == 1)
                    accountName = Environment.MachineName + "\\" + split[0];
                else if (split.Length == 2 && split[0] == ".")
                    accountName = Environment.MachineName + "\\" + split[1];
            }
        }
    }

    public string Password
    {
        // Write-only and held in memory. It is passed to CreateServiceW and to
        // ChangeServiceConfigW on every Save. In Create, it also enables the logon-right grant
        // when an account is set.
        set { password = value; }
    }

    public string DisplayName
    {
        get { return displayName; }
        set { displayName = value; }
    }

    public string Description
    {
        get { return description; }
        set { description = value; }
    }

    public bool DelayedStart
    {
        get { return delayedStart; }
        set { delayedStart = value; }
    }

    public uint FailureResetPeriod
    {
        get { return failureResetPeriod; }
        set { failureResetPeriod = value; }
    }

    public string FailureRebootMessage
    {
        get { return failureRebootMessage; }
        set { failureRebootMessage = value; }
    }

    public string FailureCommand
    {
        get { return failureCommand; }
        set { failureCommand = value; }
    }

    public ServiceAction[] FailureActions
    {
        get { return failureActions; }
        set { failureActions = value; }
    }

    public uint ProcessId
    {
        get { return processId; }
    }

    public void Create()
    {
        if (disposed)
            throw new ObjectDisposedException("ServiceManager");
        // A valid handle means the constructor found the service or an earlier Create made it, so
        // Create refuses with 1073.
        if (serviceHandle.IsValid)
            throw new Win32Exception(/*ERROR_SERVICE_EXISTS*/1073);
        // The account gets SeServiceLogonRight only when both an account name and a password are
        // set. The Account object is disposed right after the grant.
        if (accountName != null && password != null) {
            Account serviceAccount = new Account(accountName);
            using (serviceAccount) {
                serviceAccount.AddRight("SeServiceLogonRight");
            }
        }
        // A ServiceTag is passed only when a load order group is set. Otherwise null goes in and
        // Tag reports 0.
        tagId = loadOrderGroup == null ? null : new ServiceTag();
        serviceHandle = Win32.CreateServiceW(scmHandle, serviceName, displayName, ServiceRights.AllAccess, serviceType, startType,
            errorControl, binaryPath, loadOrderGroup, tagId, dependencies, accountName, password);
        if (serviceHandle.IsInvalid)
            throw new Win32Exception();
        // From here on the service already exists. If a later step throws, the handle stays valid,
        // so a second Create fails with 1073 and Save is the way to write the remaining settings.
        ServiceDescription    desc = new ServiceDescription(description);
        bool                ret = Win32.ChangeServiceConfig2W(serviceHandle, ServiceLevel.Description, desc);
        if (!ret)
            throw new Win32Exception();
        // Delayed auto-start is written only when the OS major version is 6 or higher. On older
        // versions the DelayedStart value is not applied.
        if (Environment.OSVersion.Version.Major >= 6) {
            ServiceDelayedStart    delayed = new ServiceDelayedStart(delayedStart);
            ret = Win32.ChangeServiceConfig2W(serviceHandle, ServiceLevel.DelayedAutoStart, delayed);
            if (!ret)
                throw new Win32Exception();
        }
        ServiceFailureAction    failure = new ServiceFailureAction(failureResetPeriod, failureRebootMessage, failureCommand, failureActions);
        ret = Win32.ChangeServiceConfig2W(serviceHandle, ServiceLevel.FailureActions, failure);
        if (!ret)
            throw new Win32Exception();
    }

    public void Delete()
    {
        if (disposed)
            throw new ObjectDisposedException("ServiceManager");
        if (serviceHandle.IsInvalid)
            throw new Win32Exception(/*ERROR_SERVICE_DOES_NOT_EXIST*/1060);
        bool ret = Win32.DeleteService(serviceHandle);
        if ( !ret )
            throw new Win32Exception();
        // The closed handle is replaced by a new ServiceHandle object, so Exists, Save and Create
        // test that replacement rather than the closed handle.
        serviceHandle.Close();
        serviceHandle = new ServiceHandle();
    }

    public void Save()
    {
        if (disposed)
            throw new ObjectDisposedException("ServiceManager");
        if (serviceHandle.IsInvalid)
            throw new Win32Exception(/*ERROR_SERVICE_DOES_NOT_EXIST*/1060);
        ServiceDescription   desc = new ServiceDescription(description);
        // ServiceKind.NoChange keeps the service type, and the tag argument is null. Every other
        // setting, including display name, dependencies and account, is taken from the current
        // fields.
        bool                ret = Win32.ChangeServiceConfigW(serviceHandle, ServiceKind.NoChange, startType, 
            errorControl, binaryPath, loadOrderGroup, null, dependencies, accountName, password, displayName);
        if (!ret)
            throw new Win32Exception();
        ret = Win32.ChangeServiceConfig2W(serviceHandle, ServiceLevel.Description, desc);
        if (!ret)
            throw new Win32Exception();
        if (Environment.OSVersion.Version.Major >= 6) {
            ServiceDelayedStart    delayed = new ServiceDelayedStart(delayedStart);
            ret = Win32.ChangeServiceConfig2W(serviceHandle, ServiceLevel.DelayedAutoStart, delayed);
            if (!ret)
                throw new Win32Exception();
        }
        // Failure settings are rebuilt from the four failure fields on every Save, as in Create.
        ServiceFailureAction    failure = new ServiceFailureAction(failureResetPeriod, failureRebootMessage, failureCommand, failureActions);
        ret = Win32.ChangeServiceConfig2W(serviceHandle, ServiceLevel.FailureActions, failure);
        if (!ret)
            throw new Win32Exception();
    }

    public void Close()
    {
        Dispose();
    }

    public void  Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool managed)
    {
        // The service handle is released before the manager handle it was opened through.
        if (!disposed) {
            if (managed) {
                serviceHandle.Dispose();
                scmHandle.Dispose();
            }
            disposed = true;
        }
    }

    /// <summary>
    /// Cached settings: filled by the constructor, changed by the setters (and tagId by Create),
    /// and written to the service only by Create and Save.
    /// </summary>
    private string            serviceName;
    private ServiceKind       serviceType;
    private StartType          startType;
    private ErrorControl     errorControl;
    private string            binaryPath;
    private string            loadOrderGroup;
    private ServiceTag        tagId;
    private string[]          dependencies;
    private string            accountName;
    private string            password;
    private string            displayName;
    private string            description;
    private bool              delayedStart;
    private UInt32            failureResetPeriod;
    private string            failureRebootMessage;
    private string            failureCommand;
    private ServiceAction[]   failureActions;
    private UInt32            processId;

    /// <summary>
    /// scmHandle is opened in the constructor and used by Create. serviceHandle is set by the
    /// constructor, replaced by Create or Delete, and tested by Exists.
    /// </summary>
    private ServiceHandle     scmHandle;
    private ServiceHandle     serviceHandle;
    private bool              disposed = false;
}

}
