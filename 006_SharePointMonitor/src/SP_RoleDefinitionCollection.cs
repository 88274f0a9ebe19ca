/*
 * Wraps a SharePoint role definition collection, copying its items into a list of
 * SP_RoleDefinition when it is built. The indexer and enumerators work on that snapshot only. The
 * live collection is kept so GetById can still ask it directly.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace SharePointMonitor
{
    public class SP_RoleDefinitionCollection : IEnumerable<SP_RoleDefinition>
    {
        private readonly List<SP_RoleDefinition> _roles;
        private readonly object _SPRoleDefinitionCollection;
        public SP_RoleDefinitionCollection(object SPRoleDefinitionCollection)
        {
            _SPRoleDefinitionCollection = SPRoleDefinitionCollection;
            var values = SP_Utils.GetEnumerableValue(SPRoleDefinitionCollection);
            _roles = new List<SP_RoleDefinition>(values.Select(i => new SP_RoleDefinition(i)));
        }
        public SP_RoleDefinition this[int i] { get { return _roles[i]; } }
        public IEnumerator<SP_RoleDefinition> GetEnumerator()
        {
            return _roles.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _roles.GetEnumerator();
        }

        /// <summary>
        /// Goes through the snapshot in order and returns the first role whose Id matches. If none
        /// matches, it falls back to the live collection. For example, if the snapshot holds Ids 1
        /// and 2 and roleId is 5, both Ids are read and then the live GetById(5) is invoked. A null
        /// reply is returned as null instead of being wrapped.
        /// </summary>
        public SP_RoleDefinition GetById(int roleId)
        {
            foreach (var i in _roles)
            {
                if (i.Id == roleId)
                {
                    return i;
                }
            }
            // The live method is "GetById", with the same casing as the "Id" property used in the
            // loop above.
            var SPRole = _SPRoleDefinitionCollection.GetType().GetMethod("GetById", new System.Type[] { typeof(int) }).Invoke(_SPRoleDefinitionCollection, new object[] { roleId });
            if (SPRole == null) return null;
            return new SP_RoleDefinition(SPRole);
        }
    }
}
