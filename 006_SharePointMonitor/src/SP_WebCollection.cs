/*
 * Wraps an object array of SharePoint webs as a list of SP_Web. It supports indexing, enumeration
 * and a Names projection that reads each web's Name by reflection on every access. Add changes
 * only the local list.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace SharePointMonitor
{
    public class SP_WebCollection : IEnumerable<SP_Web>
    {
        private readonly List<SP_Web> _webs;
        public SP_WebCollection(object[] SPWebs)
        {
            _webs = new List<SP_Web>(SPWebs.Select(i => new SP_Web(i)));
        }
        public string[] Names { get { return _webs.Select(i => i.Name).ToArray(); } }
        public SP_Web this[int i] { get { return _webs[i]; } }
        public void Add(SP_Web web)
        {
            _webs.Add(web);
        }
        public IEnumerator<SP_Web> GetEnumerator()
        {
            return _webs.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _webs.GetEnumerator();
        }
    }
}
