/*
 * Wraps a Windows security identifier together with a display name that may only become known
 * later. When no name is supplied, the SID text stands in as the name and the account passes
 * itself to AccountResolver. Whoever assigns Name later raises change notification, and
 * IsNameResolved turns true. Agent, when present, is what the resolver uses for a remote lookup
 * instead of translating the SID locally.
 */
using System;
using System.Security.Principal;
using MonitorService.Model;
using NLog;
using Dalsanor.Common;

namespace Configuration.Management.Database.Accounts
{
    public class FilteredAccount : NotifyPropertyChanged, IFilteredAccount
    {
        //====================
        #region Static
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        #endregion
        //====================

        private Agent _agent;
        private string _name;
        private bool _isNameResolved;

        public FilteredAccount(string sid, string name = null)
            : this(null, sid, name)
        {
        }

        public FilteredAccount(Agent agent, string sid, string name = null)
        {
            Arg.IsNotNullOrEmpty(sid, "sid");
            _agent = agent;
            SID = new SecurityIdentifier(sid);
            _name = name;
            // Resolve runs inside the constructor, so the account is queued or named from cache
            // before the caller even holds it; SID and _agent must already be set here because the
            // resolver reads both.
            if (name.IsNullOrEmpty())
            {
                _name = sid;
                AccountResolver.Resolve(this); // notify resolver that we need the name at some point; 
            }
            else
                IsNameResolved = true;
        }

        public FilteredAccount(SecurityIdentifier sid)
        {
            Arg.IsNotNull(sid, "sid");
            SID = sid;
            _name = sid.ToString();
            AccountResolver.Resolve(this); // notify resolver that we need the name at some point; 
        }

        public static bool IsSidValid(string sid)
        {
            // The "S-" prefix check rejects obvious non-SIDs without an exception, so a string
            // such as "abc" returns false at once; anything passing it is confirmed by
            // constructing a SecurityIdentifier, which throws on a malformed string.
            if (sid.IsNullOrEmpty() || !sid.StartsWith("S-"))
                return false;
            try
            {
                new SecurityIdentifier(sid);
                return true;
            }
            catch (Exception)
            {
                Log.Trace("Invalid SID: '{0}'", sid);
                return false;
            }
        }

        public SecurityIdentifier SID { get; private set; }

        public string Name
        {
            // A null or empty _name falls back to the SID text, so an empty name taken from the
            // resolver's cache still displays the SID.
            get { return _name.IsNullOrEmpty() ? SID.ToString() : _name; }
            set
            {
                if (value == _name)
                    return;
                _name = value;
                RaisePropertyChanged(() => Name);
                // Any assignment of a different value marks the name resolved, including an empty
                // string.
                IsNameResolved = true;
            }
        }

        public bool IsNameResolved
        {
            get { return _isNameResolved; }
            private set
            {
                if (value == _isNameResolved)
                    return;
                _isNameResolved = value;
                RaisePropertyChanged(() => IsNameResolved);
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public Agent Agent
        {
            get { return _agent; }
        }

        public bool HasAgent
        {
            get { return Agent != null; }
        }

        public string Value
        {
            get { return SID.ToString(); }
        }
    }
}
