using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using MonitorService.Model;
using Dalsanor.Common;

namespace Configuration.Management.Deployment.Wmi
{
    /// <summary>
    /// A WMI scope on \\host\root\cimv2, authenticated with the given credentials unless they are
    /// the current user's. System.Management is Windows-only (Mono throws NotImplementedException).
    /// </summary>
    public class WmiConnection
    {
        private readonly Credentials _credentials;
        private readonly string _host;
        private ManagementScope _scope;

        public WmiConnection(Credentials credentials, string host)
        {
            Arg.IsNotNull(credentials, "credentials");
            Arg.IsNotNullOrEmpty(host, "host");
            _credentials = credentials;
            _host = host;
        }

        public string Host => _host;

        internal ManagementScope Scope
        {
            get
            {
                if (_scope == null)
                    Connect();
                return _scope;
            }
        }

        public void Connect()
        {
            if (_scope != null && _scope.IsConnected)
                return;

            var options = new ConnectionOptions
            {
                Impersonation = ImpersonationLevel.Impersonate,
                Authentication = AuthenticationLevel.PacketPrivacy,
                EnablePrivileges = true
            };
            // WMI refuses user credentials for local connections, so they are passed only when set
            // and the host is remote.
            if (!_credentials.IsCurrentUser && !IsLocalHost(_host))
            {
                options.Username = _credentials.FullName;
                options.Password = _credentials.Password;
            }

            var scope = new ManagementScope(@"\\{0}\root\cimv2".FormatWith(_host), options);
            scope.Connect();
            _scope = scope;
        }

        public WmiClass Class(string cls)
        {
            return new WmiClass(this, cls);
        }

        /// <summary>
        /// Runs "select * from cls [where whereCondition]"; a null condition selects every instance.
        /// </summary>
        public List<WmiInstance> ExecQuery(string cls, string whereCondition)
        {
            Arg.IsNotNullOrEmpty(cls, "cls");
            var wql = whereCondition.IsNullOrEmpty()
                ? "select * from {0}".FormatWith(cls)
                : "select * from {0} where {1}".FormatWith(cls, whereCondition);
            using (var searcher = new ManagementObjectSearcher(Scope, new ObjectQuery(wql)))
            using (var results = searcher.Get())
            {
                return results.Cast<ManagementObject>().Select(o => new WmiInstance(this, o)).ToList();
            }
        }

        /// <summary>
        /// Calls a method on the object the factory gives for the class path (a ManagementClass for
        /// static methods, a ManagementObject for instance ones). ReturnValue comes back as T, the
        /// other out parameters by name.
        /// </summary>
        public MethodResult<T> CallMethod<T>(string cls, string method, Dictionary<string, object> args,
            Func<ManagementScope, ManagementPath, ManagementObject> factory) where T : struct
        {
            Arg.IsNotNullOrEmpty(cls, "cls");
            Arg.IsNotNullOrEmpty(method, "method");
            Arg.IsNotNull(factory, "factory");

            using (var obj = factory(Scope, new ManagementPath(cls)))
            {
                ManagementBaseObject inParams = null;
                if (args != null && args.Count > 0)
                {
                    inParams = obj.GetMethodParameters(method);
                    foreach (var arg in args)
                        inParams[arg.Key] = arg.Value;
                }

                using (var outParams = obj.InvokeMethod(method, inParams, null))
                {
                    var outValues = new Dictionary<string, object>();
                    T returnValue = default(T);
                    if (outParams != null)
                    {
                        foreach (var p in outParams.Properties)
                        {
                            if (p.Name == "ReturnValue")
                                returnValue = (T) Convert.ChangeType(p.Value, typeof(T));
                            else
                                outValues[p.Name] = p.Value;
                        }
                    }
                    return new MethodResult<T>(returnValue, outValues);
                }
            }
        }

        private static bool IsLocalHost(string host)
        {
            return host == "." || host.EqualsNoCase("localhost") || host.EqualsNoCase(Environment.MachineName);
        }
    }
}
