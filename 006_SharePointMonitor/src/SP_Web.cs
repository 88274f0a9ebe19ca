/*
 * Wraps a SharePoint web object reached by reflection. The constructor wraps the web's Site once.
 * Collection properties such as AllUsers, SiteGroups, SiteUsers and RoleDefinitions build new
 * wrappers, each taking a fresh snapshot, on every access. GetListItem and GetList call the live
 * methods by string and return null when the call yields null. The nested SP_Audit reads audit
 * entries by passing a query's SPAuditQuery to the live GetEntries and copying the results into
 * SP_AuditEntry wrappers.
 */
using System;
using System.Linq;

namespace SharePointMonitor
{
    public class SP_Web : IDisposable
    {
        private readonly object _web;
        private readonly SP_Site _site;
        public SP_Web(object web)
        {
            _web = web;
            // The Site property is read right away, so constructing a web costs one reflection
            // call, and Site later returns this same wrapper.
            _site = new SP_Site(SP_Utils.GetPropValue(_web, "Site"));
        }
        public object SPWeb { get { return _web; } }
        public void Dispose()
        {
            // Disposes only the wrapped web; the SP_Site held in _site is not disposed here.
            _web.GetType().GetMethod("Dispose").Invoke(_web, null);
        }
        public SP_Site Site { get { return _site; } }
        public string Title { get { return (string)SP_Utils.GetPropValue(_web, "Title"); } }
        public string Name { get { return (string)SP_Utils.GetPropValue(_web, "Name"); } }
        public Guid ID { get { return (Guid)SP_Utils.GetPropValue(_web, "ID"); } }
        public SP_Audit Audit { get { return new SP_Audit(SP_Utils.GetPropValue(_web, "Audit")); } }
        public SP_UserCollection AllUsers { get { return new SP_UserCollection(SP_Utils.GetPropValue(_web, "AllUsers")); } }

        /// <summary>
        /// Calls the live GetListItem(string) with docLocation unchanged; a null result comes back
        /// as null instead of a wrapper.
        /// </summary>
        public SP_ListItem GetListItem(string docLocation)
        {
            var result = _web.GetType().GetMethod("GetListItem", new Type[] { typeof(string) }).Invoke(_web, new object[] { docLocation });
            if (result == null) return null;
            return new SP_ListItem(result);
        }
        public SP_List GetList(string docLocation)
        {
            var result = _web.GetType().GetMethod("GetList", new Type[] { typeof(string) }).Invoke(_web, new object[] { docLocation });
            if (result == null) return null;
            return new SP_List(result);
        }

        public SP_GroupCollection SiteGroups { get { return new SP_GroupCollection(SP_Utils.GetPropValue(_web, "SiteGroups")); } }
        public SP_UserCollection SiteUsers { get { return new SP_UserCollection(SP_Utils.GetPropValue(_web, "SiteUsers")); } }
        public SP_RoleDefinitionCollection RoleDefinitions { get { return new SP_RoleDefinitionCollection(SP_Utils.GetPropValue(_web, "RoleDefinitions")); } }

        public class SP_Audit
        {
            private readonly object _audit;
            public SP_Audit(object SPAudit)
            {
                _audit = SPAudit;
            }
            /// <summary>
            /// Selects the GetEntries overload that has exactly one non-generic parameter of the
            /// SPAuditQuery type, then invokes it with query.SPAuditQuery. A null result or a Count
            /// of 0 gives an empty array. Otherwise, items are read through the Item indexer in
            /// order; for example, a Count of 3 reads Item[0], Item[1] and Item[2].
            /// </summary>
            public SP_AuditEntry[] GetEntries(SP_AuditQuery query)
            {
                var SPAuditQuery_type = SP_Utils.SharePointAssembly.GetType("Microsoft.SharePoint.SPAuditQuery");
                var auditEntries = _audit.GetType().GetMethods().Where(m => m.Name == "GetEntries").Select(m => new { Method = m, Params = m.GetParameters(), Args = m.GetGenericArguments() }).Where(x => x.Params.Length == 1 && x.Args.Length == 0 && x.Params[0].ParameterType == SPAuditQuery_type).Select(x => x.Method).First().Invoke(_audit, new object[] { query.SPAuditQuery });
                if (auditEntries == null) return new SP_AuditEntry[0];
                int count = (int)SP_Utils.GetPropValue(auditEntries, "Count");
                if (count == 0) return new SP_AuditEntry[0];
                // Sized to Count so the loop below fills the list without reallocating.
                var entries = new System.Collections.Generic.List<SP_AuditEntry>(count);
                for (int i = 0; i < count; i++)
                {
                    var v = auditEntries.GetType().GetProperty("Item").GetValue(auditEntries, new object[] { i });
                    entries.Add(new SP_AuditEntry(v));
                }
                return entries.ToArray();
            }
        }
    }
}
