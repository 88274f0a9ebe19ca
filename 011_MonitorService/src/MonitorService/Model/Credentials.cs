/*
 * Holds a Windows account as domain, user name and password, built either from separate parts or
 * by splitting a DOMAIN\Account or Account@Domain string. An empty user name stands for the
 * current user, and FullName rebuilds the account string in the form it was parsed from. Equality
 * compares domain and user name ignoring case and the password exactly, while the hash code
 * upper-cases the same two names so that names differing only in case hash alike. The static
 * system accounts are recognised through this value equality.
 */
using Dalsanor.Common;
using System;

namespace MonitorService.Model
{
    public class Credentials : IEquatable<Credentials>
    {
        #region Static fields

        // current user / executing user context
        public static Credentials CurrentUser = new Credentials(string.Empty, string.Empty, string.Empty);

        // Network Service system account
        public static Credentials NetworkService = new Credentials("NT AUTHORITY", "NetworkService", string.Empty);

        // Local Service system account
        public static Credentials LocalService = new Credentials("NT AUTHORITY", "LocalService", string.Empty);

        // Local System Account
        public static Credentials LocalSystem = new Credentials("NT AUTHORITY", "LocalSystem", string.Empty);

        #endregion //Static fields


        #region Static methods

        public static bool HasAccountNameDomain(string accountName)
        {
            //account must have back-slash as in DOMAIN\Account format or
            //at sign as in Account@Domain - in at char position must be > 0
            return !accountName.IsNullOrEmpty() && (accountName.IndexOfAny(new[] { '\\', '@' }) > 0);
        }
        #endregion //Static methods

        #region Instance fields

        /// <summary>
        /// Set to true only by the two-argument constructor when it splits on '@', so FullName
        /// writes the account back as Account@Domain.
        /// </summary>
        private readonly bool _upnFormat = false;
        #endregion //Instance fields

        #region Instance Properties

        public string Domain { get; private set; }

        public string UserName { get; private set; }

        public string Password { get; private set; }


        public bool IsCurrentUser { get { return UserName.IsNullOrEmpty(); } }

        /// <summary>
        /// Uses value equality, so new Credentials("nt authority", "localsystem", "") matches, but
        /// any non-empty password makes it not match.
        /// </summary>
        public bool IsSystemAccount { get { return (this == LocalSystem || this == NetworkService || this == LocalService); } }

        public string FullName
        {
            get
            {
                // With Domain "CORP" and UserName "bob" this gives "CORP\bob", or "bob@CORP" when
                // parsed from UPN form; an empty domain gives just "bob", and the current user
                // gives an empty string.
                return !IsCurrentUser
                           ? Domain.IsNullOrEmpty() ? UserName : (_upnFormat ? "{1}@{0}" : "{0}\\{1}").FormatWith(Domain, UserName)
                           : string.Empty;
            }
        }


        #endregion //Instance Properties

        #region Constructors
        public Credentials(string domain, string userName, string password)
        {
            Domain = domain ?? string.Empty;
            UserName = userName ?? string.Empty;
            Password = password ?? string.Empty;

            _upnFormat = false;
        }

        public Credentials(string accountNameWithDomain, string password)
        {
            // Null or empty input yields the current user.
            if (accountNameWithDomain.IsNullOrEmpty())
            {
                Domain = string.Empty;
                UserName = string.Empty;
            }
            else
            {
                Arg.Satisfies(HasAccountNameDomain(accountNameWithDomain), "accountNameWithDomain", "The account name must be in DOMAIN\\Account or Account@Domain format");

                // A backslash past index 0 wins over '@', so "a@b\c" gives Domain "a@b" and
                // UserName "c"; only the first two split parts are kept, so "x\y\z" gives UserName
                // "y".
                if (accountNameWithDomain.IndexOf('\\') > 0)
                {
                    Domain = accountNameWithDomain.Split('\\')[0];
                    UserName = accountNameWithDomain.Split('\\')[1];
                    _upnFormat = false;
                }
                else
                {
                    Domain = accountNameWithDomain.Split('@')[1];
                    UserName = accountNameWithDomain.Split('@')[0];
                    _upnFormat = true;
                }
            }
            Password = password ?? string.Empty;
        }
        #endregion //Constructors

        public override string ToString()
        {

            return !IsCurrentUser ? FullName : "<current user>";
        }

        #region Equality

        public bool Equals(Credentials other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            return other.Domain.EqualsNoCase(Domain) && other.UserName.EqualsNoCase(UserName) &&
                   other.Password.Equals(Password);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a derived type never equals a Credentials.
            if (obj.GetType() != typeof(Credentials)) return false;

            return Equals((Credentials)obj);
        }

        public override int GetHashCode()
        {
            //always hash upper-case version
            unchecked
            {
                var hashCode = Domain.ToUpperInvariant().GetHashCode();
                hashCode = (hashCode * 397) ^ UserName.ToUpperInvariant().GetHashCode();
                hashCode = (hashCode * 397) ^ Password.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(Credentials left, Credentials right)
        {
            // The static object.Equals answers true for two nulls and false for one null before it
            // reaches the overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(Credentials left, Credentials right)
        {
            return !Equals(left, right);
        }
        #endregion //Equality

    }
}
