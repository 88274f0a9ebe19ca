/*
 * Holds the target host and credentials for one remote session and the channels built on them. The
 * WMI connection object is created in the constructor but opened only by Connect. The WNet
 * connection is opened lazily by EstablishWNetConnection and then reused, and Dispose releases
 * only the WNet connection.
 */
using System;
using System.DirectoryServices;

using Configuration.Management.Deployment.Wmi;

using MonitorService.Model;
using MonitorService.Model.Utils.WNet;
using NLog;

namespace Configuration.Management.Deployment
{
    public class Connection : IDisposable
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly string _targetHost;
        private readonly Credentials _credentials;
        private readonly WmiConnection _wmiConnection;

        private WNetConnection _wnetConnection;

        public Connection(string targetHost, Credentials credentials)
        {
            Dalsanor.Common.Arg.IsNotNullOrEmpty(targetHost, "targetHost");
            Dalsanor.Common.Arg.IsNotNull(credentials, "credentials");

            _targetHost = targetHost;
            _credentials = credentials;
            _wmiConnection = new WmiConnection(credentials, targetHost);
        }

        public string Host
        {
            get { return _targetHost; }
        }

        public WmiConnection WmiConnection
        {
            get { return _wmiConnection; }
        }

        public void Connect()
        {
            _wmiConnection.Connect();
        }

        public void EstablishWNetConnection()
        {
            // A second call does nothing while a connection is already held.
            if (_wnetConnection == null)
            {
                _wnetConnection = WNetConnection.Connect(
                    _targetHost,
                    _credentials);
            }
        }

        public DirectoryEntry GetDirectoryEntry(string path)
        {
            // For the current user no explicit credentials are passed; otherwise FullName and
            // Password are used with Secure authentication.
            if (_credentials.IsCurrentUser)
            {
                return new DirectoryEntry(path);
            }
            else
            {
                return new DirectoryEntry(
                    path, 
                    _credentials.FullName,
                    _credentials.Password,
                    AuthenticationTypes.Secure);
            }
        }

        public void Dispose()
        {
            if (_wnetConnection != null)
            {
                _wnetConnection.Dispose();
                // Clearing the field makes a repeated Dispose do nothing and lets a later
                // EstablishWNetConnection connect again.
                _wnetConnection = null;
            }
        }
    }
}
