/*
 * Wraps a SharePoint site object. The object is either passed in or created by reflection from a
 * site Guid. Every property read goes through reflection. AllWebs, RootWeb and WebApplication
 * build new wrappers on each access. Dispose and the OpenWeb overloads forward to the matching
 * methods on the wrapped object.
 */
using System;
using System.Linq;
using System.Reflection;

namespace SharePointMonitor
{
    public class SP_Site : IDisposable
    {
        private readonly object _site;
        public SP_Site(object site)
        {
            _site = site;
        }
        /// <summary>
        /// Looks up the SPSite constructor that takes a single Guid and invokes it, so this wrapper
        /// holds a newly created site object.
        /// </summary>
        public SP_Site(Guid id)
        {
            var constructor = SP_Utils.SharePointAssembly.GetType("Microsoft.SharePoint.SPSite").GetConstructor(new Type[] { typeof(Guid) });
            var site = constructor.Invoke(new object[] { id });
            this._site = site;
        }
        public object SPSite { get { return _site; } }
        public string Url { get { return (string)SP_Utils.GetPropValue(_site, "Url"); } }
        public Guid ID { get { return (Guid)_site.GetType().GetProperty("ID").GetValue(_site, null); } }
        /// <summary>
        /// Wraps every web of the site each time it is read. Each SP_Web constructor also reads
        /// that web's Site property.
        /// </summary>
        public SP_WebCollection AllWebs { get { return new SP_WebCollection(SP_Utils.GetEnumerableValue(_site.GetType().GetProperty("AllWebs").GetValue(_site, null))); } }
        public SP_Web RootWeb { get { return new SP_Web(SP_Utils.GetPropValue(_site, "RootWeb")); } }
        public string HostName { get { return (string)SP_Utils.GetPropValue(_site, "HostName"); } }
        public SP_WebApplication WebApplication { get { return new SP_WebApplication(SP_Utils.GetPropValue(_site, "WebApplication")); } }
        /// <summary>
        /// Forwards to the wrapped site's Dispose. Web wrappers handed out by OpenWeb or RootWeb
        /// are disposed separately.
        /// </summary>
        public void Dispose()
        {
            _site.GetType().GetMethod("Dispose").Invoke(_site, null);
        }
        public SP_Web OpenWeb()
        {
            //there are two signatures for this, prefer the parameterless one, which means using the default web.
            return new SP_Web(_site.GetType().GetMethods().Where(m => m.Name == "OpenWeb").Select(m => new { Method = m, Params = m.GetParameters(), Args = m.GetGenericArguments() }).Where(x => x.Params.Length == 0 && x.Args.Length == 0).Select(x => x.Method).First().Invoke(_site, null));
        }
        /// <summary>
        /// Picks the OpenWeb overload that takes exactly one string and passes the name through
        /// unchanged.
        /// </summary>
        public SP_Web OpenWeb(string name)
        {
            return new SP_Web(_site.GetType().GetMethod("OpenWeb", new Type[] { typeof(string) }).Invoke(_site, new object[] { name }));
        }
    }
}
