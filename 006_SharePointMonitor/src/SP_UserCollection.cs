/*
 * Wraps a SharePoint user collection and copies its users into a list of SP_User at construction.
 * Add, the indexer and enumeration work only on that local list. GetByID checks the list first and
 * then the live collection.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace SharePointMonitor
{
    public class SP_UserCollection : IEnumerable<SP_User>
    {
        private readonly List<SP_User> _users;
        private readonly object _SPUserCollection;
        public SP_UserCollection(object SPUserCollection)
        {
            _SPUserCollection = SPUserCollection;
            var values = SP_Utils.GetEnumerableValue(SPUserCollection);
            _users = new List<SP_User>(values.Select(i => new SP_User(i)));
        }
        public SP_User this[int i] { get { return _users[i]; } }
        /// <summary>
        /// Appends to the local list only; the live SharePoint collection is not changed. GetByID's
        /// first loop does find users added this way.
        /// </summary>
        public void Add(SP_User user)
        {
            _users.Add(user);
        }
        public IEnumerator<SP_User> GetEnumerator()
        {
            return _users.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _users.GetEnumerator();
        }

        /// <summary>
        /// A local match by ID wins. On a miss, the live GetByID(int) is invoked by reflection, and
        /// a null reply is returned as null.
        /// </summary>
        public SP_User GetByID(int userId)
        {
            foreach (var i in _users)
            {
                if (i.ID == userId)
                {
                    return i;
                }
            }
            var SPUser = _SPUserCollection.GetType().GetMethod("GetByID", new System.Type[] { typeof(int) }).Invoke(_SPUserCollection, new object[] { userId });
            if (SPUser == null) return null;
            return new SP_User(SPUser);
        }
    }
}
