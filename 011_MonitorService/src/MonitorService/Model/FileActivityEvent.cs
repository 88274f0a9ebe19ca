using System;
using System.Globalization;
using MonitorService.Model.Utils;

namespace MonitorService.Model
{
    /// <summary>
    /// One activity event read back from a TSV log line, as ActivityEvent.FormatTsvLine writes it:
    /// time, host, user, operation, object type, path, new path, client IP, I/O type and three
    /// empty columns, protocol, UNC path, UNC new path, volume, share and protocol version.
    /// </summary>
    [Serializable]
    public class FileActivityEvent : IEquatable<FileActivityEvent>
    {
        private static readonly string[] TimeFormats = { "yyyyMMddTHHmmss", "yyyy-MM-ddTHH:mm:ss.fffZ" };

        public DateTime TimestampUtc { get; set; }
        public string Host { get; set; }
        public string UserId { get; set; }
        public FileOperation Operation { get; set; }
        public ObjectType ObjectType { get; set; }
        public string Path { get; set; }
        public string NewPath { get; set; }
        public string ClientIp { get; set; }
        public IOType IOType { get; set; }
        public Protocol Protocol { get; set; }
        public string UncPath { get; set; }
        public string UncNewPath { get; set; }
        public string VolumeId { get; set; }
        public string ShareName { get; set; }
        public string ProtocolVersion { get; set; }

        /// <summary>
        /// Parses a line with at least the first eight columns; a bad time gives false. An
        /// operation the enum does not know gives no operation (None), an empty I/O type column
        /// counts as local I/O.
        /// </summary>
        public static bool TryParse(string line, out FileActivityEvent fileActivityEvent)
        {
            fileActivityEvent = null;
            if (string.IsNullOrEmpty(line))
                return false;
            var c = line.TrimEnd('\r', '\n').Split('\t');
            if (c.Length < 8)
                return false;

            DateTime time;
            if (!DateTime.TryParseExact(c[0], TimeFormats, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time))
                return false;

            Func<int, string> col = i => i < c.Length ? c[i] : string.Empty;
            fileActivityEvent = new FileActivityEvent
            {
                TimestampUtc = DateTime.SpecifyKind(time, DateTimeKind.Utc),
                Host = col(1),
                UserId = col(2),
                Operation = EnumValue.GetByDescriptionOrDefault(col(3), FileOperation.None),
                ObjectType = col(4) == ObjectType.File.ToTsvString() ? ObjectType.File
                    : col(4) == ObjectType.Folder.ToTsvString() ? ObjectType.Folder : ObjectType.Unknown,
                Path = col(5),
                NewPath = col(6),
                ClientIp = col(7),
                IOType = EnumValue.GetByDescriptionOrDefault(col(8), IOType.LocalIO),
                Protocol = col(12).StringToProtocol(),
                UncPath = col(13),
                UncNewPath = col(14),
                VolumeId = col(15),
                ShareName = col(16),
                ProtocolVersion = col(17)
            };
            return true;
        }

        public bool Equals(FileActivityEvent other)
        {
            return other != null && TimestampUtc == other.TimestampUtc && Host == other.Host && UserId == other.UserId &&
                   Operation == other.Operation && ObjectType == other.ObjectType && Path == other.Path &&
                   NewPath == other.NewPath && ClientIp == other.ClientIp && IOType == other.IOType &&
                   Protocol == other.Protocol && UncPath == other.UncPath && UncNewPath == other.UncNewPath &&
                   VolumeId == other.VolumeId && ShareName == other.ShareName && ProtocolVersion == other.ProtocolVersion;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FileActivityEvent);
        }

        public override int GetHashCode()
        {
            return TimestampUtc.GetHashCode() ^ (Path ?? string.Empty).GetHashCode() ^ (int)Operation;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:u} {1} {2} {3} {4} {5} {6}",
                TimestampUtc, Host, UserId, EnumValue.FindDescriptionFor(Operation), ObjectType.ToTsvString(), Path, NewPath);
        }
    }
}
