/*
 * Wraps a SharePoint user object and reads its fields through SP_Utils.GetPropValue on each
 * access. UserId copies the live user id into a plain SPUserIdInfo. Sid falls back to that copy's
 * NameId when the live Sid is null or empty.
 */
namespace SharePointMonitor
{
    public class SP_User
    {
        private readonly object _user;
        public SP_User(object SPUser)
        {
            _user = SPUser;
        }
        public string Name { get { return (string)SP_Utils.GetPropValue(_user, "Name"); } }
        public string LoginName { get { return (string)SP_Utils.GetPropValue(_user, "LoginName"); } }
        public string Sid
        {
            get
            {
                var sid = SP_Utils.GetPropValue(_user, "Sid");
                //sometimes sid is blank, so use UserId.NameId in that case instead.
                if (sid == null || (string)sid == string.Empty)
                {
                    // If UserId is also null, the original null or empty sid is returned
                    // unchanged.
                    var userId = UserId;
                    return userId == null ? (string)sid : userId.NameId;
                }
                return (string)sid;
            }
        }

        /// <summary>
        /// Returns null when the live UserId is null; otherwise it copies NameId and NameIdIssuer
        /// into a detached SPUserIdInfo.
        /// </summary>
        public SPUserIdInfo UserId
        {
            get
            {
                var userId = SP_Utils.GetPropValue(_user, "UserId");
                if (userId == null) return null;
                var nameId = (string)SP_Utils.GetPropValue(userId, "NameId");
                var nameIdIssuer = (string)SP_Utils.GetPropValue(userId, "NameIdIssuer");
                return new SPUserIdInfo(nameId, nameIdIssuer);
            }
        }

        public int ID { get { return (int)SP_Utils.GetPropValue(_user, "ID"); } }
    }

    /// <summary>
    /// Holds the two id strings; they are settable only through the constructor.
    /// </summary>
    public class SPUserIdInfo
    {
        public SPUserIdInfo(string nameId, string nameIdIssuer)
        {
            this.NameId = nameId;
            this.NameIdIssuer = nameIdIssuer;
        }
        public string NameId { get; private set; }
        public string NameIdIssuer { get; private set; }
    }
}
