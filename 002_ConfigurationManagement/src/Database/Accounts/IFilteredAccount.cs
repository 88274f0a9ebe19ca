/*
 * Describes a filtered account: a name, an optional SID and an optional agent.
 */
using System.Security.Principal;

namespace Configuration.Management.Database.Accounts
{
    public interface IFilteredAccount
    {
        string Name { get; }
        SecurityIdentifier SID { get; }
        string Value { get; }
        bool IsNameResolved { get; }
        Agent Agent { get; }
        bool HasAgent { get; }
    }
}
