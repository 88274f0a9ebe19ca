using System.Collections.Generic;
using System.Linq;

namespace Dalsanor.Common.Collections.Generic
{
    /// <summary>
    /// A named list of items with child lists, for indented reports.
    /// </summary>
    public class TreeList<T> : List<T>
    {
        private readonly List<TreeList<T>> _childs = new List<TreeList<T>>();

        public string NodeName { get; set; }

        public IEnumerable<TreeList<T>> Childs
        {
            get { return _childs; }
        }

        /// <summary>
        /// True when this node holds no items of its own.
        /// </summary>
        public bool EmptyList
        {
            get { return Count == 0; }
        }

        /// <summary>
        /// True when neither this node nor any descendant holds an item.
        /// </summary>
        public bool EmptyListInAllTree
        {
            get { return EmptyList && _childs.All(c => c.EmptyListInAllTree); }
        }

        public void Add(TreeList<T> child)
        {
            _childs.Add(child);
        }
    }
}
