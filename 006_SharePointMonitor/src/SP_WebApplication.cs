/*
 * Wraps a SharePoint web application object. Its DisplayName and its Sites are read by reflection,
 * and Sites wraps each site in a new SP_Site array on every access.
 */
using System.Linq;

namespace SharePointMonitor
{
    public class SP_WebApplication
    {
        private readonly object _webApplication;
        public SP_WebApplication(object webApplication)
        {
            _webApplication = webApplication;
        }
        public string DisplayName { get { return (string)_webApplication.GetType().GetProperty("DisplayName").GetValue(_webApplication, null); } }
        /// <summary>
        /// Each read enumerates the live Sites collection again and wraps every item, so repeated
        /// reads return distinct SP_Site objects.
        /// </summary>
        public SP_Site[] Sites {
            get { return SP_Utils.GetEnumerableValue(_webApplication.GetType().GetProperty("Sites").GetValue(_webApplication, null)).Select(i => new SP_Site(i)).ToArray(); }
        }
    }
}
