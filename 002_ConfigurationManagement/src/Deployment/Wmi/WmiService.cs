/*
 * Manages one named Windows service on a remote host through the Win32_Service class of a
 * WmiConnection. Status reads and every control call first look the service up with a WQL query on
 * its escaped name. A missing service therefore yields NotInstalled for reads and an
 * InvalidOperationException for start, stop and delete. Control calls then invoke the WMI method
 * on the Win32_Service.Name path, while Create calls the static class method. A non-zero WMI
 * return code is thrown as an error, with one tolerated case when starting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Configuration.Model;
using MonitorService.Model;
using NLog;
using Dalsanor.Common;

namespace Configuration.Management.Deployment.Wmi
{
    /// <summary>
    /// One Windows service of the remote host, through Win32_Service.
    /// </summary>
    public class WmiService
    {
        private readonly Logger _log;
        private readonly WmiConnection _connection;
        private readonly string _name;

        public WmiService(Logger log, WmiConnection connection, string name)
        {
            Arg.IsNotNull(connection, "connection");
            Arg.IsNotNullOrEmpty(name, "name");
            _log = log ?? LogManager.GetCurrentClassLogger();
            _connection = connection;
            _name = name;
        }

        /// <summary>
        /// Name, status, account and image path; Status is NotInstalled when there is no such service.
        /// </summary>
        public ServiceInfo GetServiceInfo()
        {
            var service = Find();
            if (service == null)
                return new ServiceInfo { Name = _name, Status = ServiceStatus.NotInstalled };
            return new ServiceInfo
            {
                Name = _name,
                Status = ToStatus(service["State"] as string),
                Account = service["StartName"] as string,
                FilePath = service["PathName"] as string
            };
        }

        public ServiceStatus GetServiceStatus()
        {
            var service = Find();
            return service == null ? ServiceStatus.NotInstalled : ToStatus(service["State"] as string);
        }

        public void StartAsync()
        {
            Call("StartService", null);
        }

        public void StopAsync()
        {
            Call("StopService", null);
        }

        public void Delete()
        {
            Call("Delete", null);
        }

        /// <summary>
        /// Builds the argument set for Win32_Service.Create. StartMode Auto becomes "Automatic",
        /// and any other value passes its enum name as is.
        /// </summary>
        public void Create(string displayName, string exePath, ServiceStartMode startMode, Credentials credentials)
        {
            Arg.IsNotNull(credentials, "credentials");
            var args = new Dictionary<string, object>
            {
                {"Name", _name},
                {"DisplayName", displayName},
                {"PathName", exePath},
                {"ServiceType", (byte) 16}, // own process
                {"ErrorControl", (byte) 1}, // normal
                {"StartMode", startMode == ServiceStartMode.Auto ? "Automatic" : startMode.ToString()},
                {"DesktopInteract", false}
            };
            // Account and password are sent only for explicit credentials; for the current user
            // both are left out.
            if (!credentials.IsCurrentUser)
            {
                args["StartName"] = credentials.FullName;
                args["StartPassword"] = credentials.Password;
            }

            _log.Debug("Creating service {0} on {1}: {2}", _name, _connection.Host, exePath);
            var result = _connection.Class("Win32_Service").CallMethod<uint>("Create", args);
            if (result.ReturnValue != 0)
                throw new InvalidOperationException("Win32_Service.Create returned {0}.".FormatWith(result.ReturnValue));
        }

        private void Call(string method, Dictionary<string, object> args)
        {
            // The existence check comes first, so a missing service gives a message naming the
            // service and host.
            if (Find() == null)
                throw new InvalidOperationException("The service {0} is not installed on {1}.".FormatWith(_name, _connection.Host));

            _log.Debug("{0} {1} on {2}", method, _name, _connection.Host);
            // The object is built from its path with the connection scope, and its method is
            // invoked; args is null for all three callers here.
            var result = _connection.CallMethod<uint>("Win32_Service.Name='{0}'".FormatWith(Escape(_name)), method, args,
                (scope, path) => new ManagementObject(scope, path, new ObjectGetOptions()));
            // 10 = already running (start), 5 = cannot accept control (already stopped).
            if (result.ReturnValue != 0 && !(method == "StartService" && result.ReturnValue == 10))
                throw new InvalidOperationException("Win32_Service.{0} returned {1}.".FormatWith(method, result.ReturnValue));
        }

        /// <summary>
        /// Returns the first match of a query on Name, or null when no service has that name.
        /// </summary>
        private WmiInstance Find()
        {
            return _connection.Class("Win32_Service").Instances("Name = '{0}'".FormatWith(Escape(_name))).FirstOrDefault();
        }

        /// <summary>
        /// Any other State text, such as "Start Pending" or null, gives Undefined.
        /// </summary>
        private static ServiceStatus ToStatus(string state)
        {
            switch (state)
            {
                case "Running":
                    return ServiceStatus.Running;
                case "Stopped":
                    return ServiceStatus.Stopped;
                case "Paused":
                    return ServiceStatus.Paused;
                default:
                    return ServiceStatus.Undefined;
            }
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        /// are not doubled again. For example, O'Brien becomes O\'Brien for the quoted WQL and path
        /// strings.
        /// </summary>
        private static string Escape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
