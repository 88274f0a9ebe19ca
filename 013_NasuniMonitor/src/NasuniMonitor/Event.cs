using System;
using System.Globalization;
using MonitorService.Model;
using Newtonsoft.Json.Linq;

namespace NasuniMonitor
{
    /// <summary>
    /// One audit event of a filer. The filer sends it as a JSON object:
    /// volume (volume guid), proto (AUDIT_PROTO_CIFS / AUDIT_PROTO_NFS), event_type (create, delete,
    /// rename, write, read, security, metadata, close), is_dir, path, newpath, username, sid,
    /// client_ip and timestamp (ISO 8601, UTC).
    /// </summary>
    public class Event : ActivityEvent
    {
        string _json;
        string _sid;

        public Event()
        {
            Parameters[Settings.PARAM_SHARE_NAME] = "";
        }

        /// <summary>
        /// Rebuilds an event from the values the compound filter hands back.
        /// </summary>
        public Event(DateTime time, string operation, string objectType, string host, string sid, string file, string newFile,
            string protocol, string uncPath, string uncRenamePath, string ip, string account, string volume, string json, string share)
        {
            TimeUtc = time;
            Operation = operation.StringToOperation();
            ObjectType = objectType == ObjectType.Folder.ToTsvString() ? ObjectType.Folder : ObjectType.File;
            HostName = host;
            _sid = sid;
            path = file;
            newpath = newFile;
            Path = file;
            RenamePath = newFile;
            Protocol = protocol.StringToProtocol();
            UncPath = uncPath;
            UncRenamePath = uncRenamePath;
            ClientIp = ip;
            username = account;
            VolumeId = volume;
            _json = json;
            ShareName = share ?? "";
        }

        /// <summary>
        /// Throws when the body is not JSON or lacks the volume or the event type.
        /// </summary>
        public static Event Parse(string json)
        {
            var o = JObject.Parse(json);
            var volume = (string)o["volume"];
            var type = (string)o["event_type"];
            if (string.IsNullOrEmpty(volume) || string.IsNullOrEmpty(type))
                throw new FormatException("Event has no volume or event type: " + json);

            var ev = new Event();
            ev._json = json;
            ev.VolumeId = volume;
            ev.proto = (string)o["proto"] ?? "";
            ev.Protocol = ConvertProtocol(ev.proto);
            ev.Operation = ConvertOperation(type);
            ev.ObjectType = (bool?)o["is_dir"] == true ? ObjectType.Folder : ObjectType.File;
            ev.path = (string)o["path"] ?? "";
            ev.newpath = (string)o["newpath"] ?? "";
            ev.Path = ev.path;
            ev.RenamePath = ev.newpath;
            ev._sid = (string)o["sid"] ?? "";
            ev.username = (string)o["username"] ?? "";
            ev.ClientIp = (string)o["client_ip"] ?? "";
            var time = (string)o["timestamp"];
            ev.TimeUtc = string.IsNullOrEmpty(time)
                ? DateTime.UtcNow
                : DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            return ev;
        }

        static Operation ConvertOperation(string type)
        {
            switch (type.ToLowerInvariant())
            {
                case "create": return Operation.Add;
                case "delete": return Operation.Delete;
                case "rename": return Operation.Rename;
                case "write": return Operation.Update;
                case "read": return Operation.Read;
                case "security": return Operation.PermissionChange;
                case "metadata": return Operation.FileAttributeChange;
                default: return Operation.Unknown;
            }
        }

        public static Protocol ConvertProtocol(string value)
        {
            switch (value)
            {
                case "AUDIT_PROTO_CIFS": return Protocol.CIFS;
                case "AUDIT_PROTO_NFS": return Protocol.NFS;
                default: return Protocol.UNKNOWN;
            }
        }

        /// <summary>
        /// The filer puts its live-tree prefix "/now" in front of some paths; the prefix is dropped
        /// so it is not doubled when the path is joined under the volume's "/now" tree.
        /// </summary>
        public static string FixNowBug(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            if (value == "/now") return "/";
            if (value.StartsWith("/now/")) return value.Substring("/now".Length);
            return value;
        }

        /// <summary>
        /// Attribute changes that are not permission changes are not reported.
        /// </summary>
        public bool IncludePermissionChange => Operation != Operation.FileAttributeChange;

        public string proto { get; set; }

        public string path { get; set; }

        public string newpath { get; set; }

        /// <summary>
        /// The account name; the reported user is the account name when there is one, else the SID.
        /// </summary>
        public string username
        {
            get { return this.GetAccountName(); }
            set
            {
                Parameters[ExtendedEventAttributes.ACCOUNT_NAME] = value ?? "";
                UserId = string.IsNullOrEmpty(value) ? _sid : value;
            }
        }

        public new string VolumeId
        {
            get { return base.VolumeId; }
            set
            {
                base.VolumeId = value;
                Parameters[ExtendedEventAttributes.NASUNI_VOLUME] = value;
            }
        }

        public new string ShareName
        {
            get { return base.ShareName; }
            set
            {
                base.ShareName = value;
                Parameters[Settings.PARAM_SHARE_NAME] = value ?? "";
            }
        }

        public override string ToString()
        {
            return _json;
        }
    }
}
