/*
 * Adapts a bare SharePoint account name to IFilteredAccount, with no SID, no agent and the name
 * always unresolved.
 */
using System.Security.Principal;

namespace Configuration.Management.Database.Accounts
{
    public class FilteredSharePointAccount : MonitorService.Model.NotifyPropertyChanged, IFilteredAccount
    {
        private string _name;

        public FilteredSharePointAccount(string name)
        {
            // The name must not be null or empty, because Value and ToString return it directly.
            Dalsanor.Common.Arg.IsNotNullOrEmpty(name, "name");

            _name = name;
        }

        public string Name { get { return _name; } }

        /// <summary>
        /// There is no SID, so SID is null and the resolved and agent flags stay false.
        /// </summary>
        public SecurityIdentifier SID { get { return null; } }

        public bool IsNameResolved { get { return false; } }

        public Agent Agent { get { return null; } }

        public bool HasAgent { get { return false; } }

        public string Value { get { return Name; } }

        public override string ToString()
        {
            return Name;
        }
    }
}
