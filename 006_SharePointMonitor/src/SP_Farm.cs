/*
 * Wraps a SharePoint farm object reached only through reflection. Local gets the farm from the
 * static SPFarm.Local property and refuses a null result. WebApplication goes from the farm's
 * Services collection to its SPWebService, then to that service's WebApplications. Each resulting
 * web application is wrapped in a new SP_WebApplication.
 */
using System;
using System.Linq;
using System.Reflection;

namespace SharePointMonitor
{
    public class SP_Farm
    {
        private readonly object _farm;

        public SP_Farm(object farm)
        {
            _farm = farm;
        }

        public static SP_Farm Local
        {
            get
            {
                var SPFarmInstance = SP_Utils.SharePointAssembly.GetType("Microsoft.SharePoint.Administration.SPFarm").GetProperty("Local").GetValue(null, null);
                // A null farm is turned into an exception here, so callers never receive a wrapper
                // around null.
                if (SPFarmInstance == null)
                {
                    throw new Exception("Can't connect to the SharePoint Farm. Please check that the user has admin privileges.");
                }
                return new SP_Farm(SPFarmInstance);
            }
        }

        /// <summary>
        /// Builds a new array of new wrappers on every access; nothing is kept between calls.
        /// </summary>
        public SP_WebApplication[] WebApplication
        {
            get
            {
                var SPFarmInstance_local_value = _farm;
                var SPFarmInstance_services = SPFarmInstance_local_value.GetType().GetProperty("Services").GetValue(SPFarmInstance_local_value, null);
                //[1] Perform the required type substitution on the generic Method using supplied real type arguments: 
                MethodInfo getValueMethod_generic = SPFarmInstance_services.GetType().GetMethods().Where(m => m.Name == "GetValue").Select(m => new
                {
                    Method = m,
                    Params = m.GetParameters(),
                    Args = m.GetGenericArguments()
                }).Where(x => x.Params.Length == 1
                        && x.Args.Length == 1
                        && x.Params[0].ParameterType == Type.GetType("System.String"))
                        .Select(x => x.Method)
                        .First();
                // The generic GetValue picked above has one string parameter and one type
                // argument. First throws if the services type has no such overload.
                var SPWebService_type = SP_Utils.SharePointAssembly.GetType("Microsoft.SharePoint.Administration.SPWebService");
                // Closes GetValue over SPWebService and invokes it on the services collection with
                // an empty string as its single argument.
                object webService = getValueMethod_generic.MakeGenericMethod(SPWebService_type).Invoke(SPFarmInstance_services, new object[] { "" });
                return SP_Utils.GetEnumerableValue(webService.GetType().GetProperty("WebApplications").GetValue(webService, null)).Select(i => new SP_WebApplication(i)).ToArray();
            }
        }
    }
}
