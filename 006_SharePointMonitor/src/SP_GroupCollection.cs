/*
 * Wraps a SharePoint group collection and copies its items into a list of SP_Group at
 * construction. Later changes to the live collection do not show up in that list. Indexing and
 * enumeration use only the copied list, while GetByID can still fall back to the live object.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace SharePointMonitor
{
    public class SP_GroupCollection : IEnumerable<SP_Group>
    {
        private readonly List<SP_Group> _groups;
        private readonly object _SPGroupCollection;
        public SP_GroupCollection(object SPGroupCollection)
        {
            _SPGroupCollection = SPGroupCollection;
            var values = SP_Utils.GetEnumerableValue(_SPGroupCollection);
            _groups = new List<SP_Group>(values.Select(i => new SP_Group(i)));
        }
        public SP_Group this[int i] { get { return _groups[i]; } }
        public IEnumerator<SP_Group> GetEnumerator()
        {
            return _groups.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _groups.GetEnumerator();
        }

        /// <summary>
        /// Searches the copied list first; each ID check is a reflection read. Only on a miss does
        /// it call the live GetByID(int). A null result from that call is returned as null.
        /// </summary>
        public SP_Group GetByID(int groupId)
        {
            foreach (var i in _groups)
            {
                if (i.ID == groupId)
                {
                    return i;
                }
            }
            var SPGroup = _SPGroupCollection.GetType().GetMethod("GetByID", new Type[] { typeof(int) }).Invoke(_SPGroupCollection, new object[] { groupId });
            if (SPGroup == null) return null;
            return new SP_Group(SPGroup);
        }

    }
}
