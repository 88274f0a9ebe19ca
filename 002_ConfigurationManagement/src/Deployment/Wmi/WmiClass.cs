/*
 * Handles one WMI class on a WmiConnection. It can address single instances by key path, run
 * queries for all or filtered instances, and call the class's static methods. Argument objects are
 * turned into name-value dictionaries, and MethodResult pairs a method's typed return value with
 * its output parameters.
 */
using System.Collections.Generic;
using System.Management;
using Configuration.Utils;
using Dalsanor.Common;

namespace Configuration.Management.Deployment.Wmi
{
    public class WmiClass
    {
        private readonly WmiConnection _connection;
        private readonly string _className;

        public WmiClass(WmiConnection connection, string className)
        {
            Arg.IsNotNull(connection, "connection"); 
            Arg.IsNotNullOrEmpty(className, "className");

            _connection = connection;
            _className = className;
        }

        /// <summary>
        /// Builds an object path such as "Win32_Service.Name='x'" from the class name and a key
        /// condition; the instance is not queried here.
        /// </summary>
        public WmiInstance Instance(string condition)
        {
            Arg.IsNotNullOrEmpty(condition, "condition");

            return new WmiInstance(_connection, "{0}.{1}".FormatWith(_className, condition));
        }

        public List<WmiInstance> Instances(string condition)
        {
            return _connection.ExecQuery(_className, condition);
        }

        /// <summary>
        /// Passes a null condition to ExecQuery, which is the unfiltered form of the query.
        /// </summary>
        public List<WmiInstance> Instances()
        {
            return _connection.ExecQuery(_className, null);
        }

        /// <summary>
        /// Accepts an anonymous object such as new { Name = "x" } and turns its properties into
        /// method arguments. A null args stays null.
        /// </summary>
        public MethodResult<T> CallMethod<T>(string methodName, object args) where T: struct
        {
            return CallMethod<T>(methodName, args != null ? (Dictionary<string, object>)ReflectionUtils.ConvertObjectToDictionary(args) : null); 
        }

        public MethodResult<T> CallMethod<T>(string methodName, Dictionary<string, object> args) where T : struct
        {
            // The factory lets the connection bind a ManagementClass for calling static class
            // methods.
            return _connection.CallMethod<T>(_className, methodName, args, (scope, path) => new ManagementClass(scope, path, new ObjectGetOptions()));
        }
    }

    /// <summary>
    /// Output of a WMI method call. OutParameters is never null, and the indexer throws
    /// KeyNotFoundException for a name that isn't present.
    /// </summary>
    public class MethodResult<T>
    {
        public readonly T ReturnValue;
        public readonly Dictionary<string, object> OutParameters; 

        public MethodResult(T returnValue, Dictionary<string, object> outParameters)
        {
            ReturnValue = returnValue;
            OutParameters = outParameters ?? new Dictionary<string, object>();
        }

        public object this[string name]
        {
            get { return OutParameters[name]; }
        }
    }
}
