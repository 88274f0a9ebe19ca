using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Configuration.Utils
{
    public static class ReflectionUtils
    {
        /// <summary>
        /// The public instance properties of obj by name, e.g. new { Name = "x" } gives { "Name": "x" }.
        /// </summary>
        public static IDictionary<string, object> ConvertObjectToDictionary(object obj)
        {
            return obj.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name, p => p.GetValue(obj, null));
        }
    }
}
