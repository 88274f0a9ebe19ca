/*
 * Wraps a single WMI object on the connection's scope, known either by its relative path or from
 * an object a query already returned. A path-only instance fetches the object from the remote host
 * on first use and keeps it, and every property read goes through that cached object.
 */
using System.Management;
using Dalsanor.Common;

namespace Configuration.Management.Deployment.Wmi
{
    /// <summary>
    /// One WMI object, by path (e.g. Win32_Service.Name='x') or as returned by a query.
    /// </summary>
    public class WmiInstance
    {
        private readonly WmiConnection _connection;
        private readonly string _objectPath;
        private ManagementObject _object;

        public WmiInstance(WmiConnection connection, string objectPath)
        {
            Arg.IsNotNull(connection, "connection");
            Arg.IsNotNullOrEmpty(objectPath, "objectPath");
            _connection = connection;
            _objectPath = objectPath;
        }

        internal WmiInstance(WmiConnection connection, ManagementObject obj)
        {
            _connection = connection;
            _object = obj;
            // The object is already loaded here, so its path is taken from the object rather than
            // given by the caller.
            _objectPath = obj.Path.RelativePath;
        }

        public string Path => _objectPath;

        internal ManagementObject Object
        {
            get
            {
                if (_object == null)
                {
                    var obj = new ManagementObject(_connection.Scope, new ManagementPath(_objectPath), new ObjectGetOptions());
                    obj.Get();
                    _object = obj;
                }
                return _object;
            }
        }

        public object this[string property] => Object[property];
    }
}
