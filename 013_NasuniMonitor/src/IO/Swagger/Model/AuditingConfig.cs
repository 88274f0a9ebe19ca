using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Auditing settings of one volume
    /// </summary>
    [DataContract]
    public partial class AuditingConfig
    {
        /// <summary>
        /// Protocols whose events are audited
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ProtocolWhitelistEnum
        {
            [EnumMember(Value = "AUDIT_PROTO_CIFS")]
            AUDITPROTOCIFS = 1,

            [EnumMember(Value = "AUDIT_PROTO_NFS")]
            AUDITPROTONFS = 2,

            [EnumMember(Value = "AUDIT_PROTO_FTP")]
            AUDITPROTOFTP = 3
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuditingConfig" /> class.
        /// </summary>
        [JsonConstructor]
        public AuditingConfig(string volume = default(string), string enabled = default(string), string collapse = default(string), int? daysToKeep = default(int?), string outputType = default(string), string destination = default(string), List<string> pathBlacklist = default(List<string>), List<string> pathWhitelist = default(List<string>), string userBlacklistEnabled = default(string), List<string> userBlacklist = default(List<string>), List<ProtocolWhitelistEnum> protocolWhitelist = default(List<ProtocolWhitelistEnum>), string pathWhitelistEnabled = default(string), string create = default(string), string delete = default(string), string rename = default(string), string close = default(string), string security = default(string), string metadata = default(string), string write = default(string), string read = default(string))
        {
            this.Volume = volume;
            this.Enabled = enabled;
            this.Collapse = collapse;
            this.DaysToKeep = daysToKeep;
            this.OutputType = outputType;
            this.Destination = destination;
            this.PathBlacklist = pathBlacklist;
            this.PathWhitelist = pathWhitelist;
            this.UserBlacklistEnabled = userBlacklistEnabled;
            this.UserBlacklist = userBlacklist;
            this.ProtocolWhitelist = protocolWhitelist;
            this.PathWhitelistEnabled = pathWhitelistEnabled;
            this.Create = create;
            this.Delete = delete;
            this.Rename = rename;
            this.Close = close;
            this.Security = security;
            this.Metadata = metadata;
            this.Write = write;
            this.Read = read;
        }

        /// <summary>
        /// Gets or Sets Volume
        /// </summary>
        [DataMember(Name = "volume", EmitDefaultValue = false)]
        public string Volume { get; set; }

        /// <summary>
        /// Gets or Sets Enabled
        /// </summary>
        [DataMember(Name = "enabled", EmitDefaultValue = false)]
        public string Enabled { get; set; }

        /// <summary>
        /// Gets or Sets Collapse
        /// </summary>
        [DataMember(Name = "collapse", EmitDefaultValue = false)]
        public string Collapse { get; set; }

        /// <summary>
        /// Gets or Sets DaysToKeep
        /// </summary>
        [DataMember(Name = "days_to_keep", EmitDefaultValue = false)]
        public int? DaysToKeep { get; set; }

        /// <summary>
        /// Gets or Sets OutputType
        /// </summary>
        [DataMember(Name = "output_type", EmitDefaultValue = false)]
        public string OutputType { get; set; }

        /// <summary>
        /// Gets or Sets Destination
        /// </summary>
        [DataMember(Name = "destination", EmitDefaultValue = false)]
        public string Destination { get; set; }

        /// <summary>
        /// Gets or Sets PathBlacklist
        /// </summary>
        [DataMember(Name = "path_blacklist", EmitDefaultValue = false)]
        public List<string> PathBlacklist { get; set; }

        /// <summary>
        /// Gets or Sets PathWhitelist
        /// </summary>
        [DataMember(Name = "path_whitelist", EmitDefaultValue = false)]
        public List<string> PathWhitelist { get; set; }

        /// <summary>
        /// Gets or Sets UserBlacklistEnabled
        /// </summary>
        [DataMember(Name = "user_blacklist_enabled", EmitDefaultValue = false)]
        public string UserBlacklistEnabled { get; set; }

        /// <summary>
        /// Gets or Sets UserBlacklist
        /// </summary>
        [DataMember(Name = "user_blacklist", EmitDefaultValue = false)]
        public List<string> UserBlacklist { get; set; }

        /// <summary>
        /// Gets or Sets ProtocolWhitelist
        /// </summary>
        [DataMember(Name = "protocol_whitelist", EmitDefaultValue = false)]
        public List<ProtocolWhitelistEnum> ProtocolWhitelist { get; set; }

        /// <summary>
        /// Gets or Sets PathWhitelistEnabled
        /// </summary>
        [DataMember(Name = "path_whitelist_enabled", EmitDefaultValue = false)]
        public string PathWhitelistEnabled { get; set; }

        /// <summary>
        /// Gets or Sets Create
        /// </summary>
        [DataMember(Name = "create", EmitDefaultValue = false)]
        public string Create { get; set; }

        /// <summary>
        /// Gets or Sets Delete
        /// </summary>
        [DataMember(Name = "delete", EmitDefaultValue = false)]
        public string Delete { get; set; }

        /// <summary>
        /// Gets or Sets Rename
        /// </summary>
        [DataMember(Name = "rename", EmitDefaultValue = false)]
        public string Rename { get; set; }

        /// <summary>
        /// Gets or Sets Close
        /// </summary>
        [DataMember(Name = "close", EmitDefaultValue = false)]
        public string Close { get; set; }

        /// <summary>
        /// Gets or Sets Security
        /// </summary>
        [DataMember(Name = "security", EmitDefaultValue = false)]
        public string Security { get; set; }

        /// <summary>
        /// Gets or Sets Metadata
        /// </summary>
        [DataMember(Name = "metadata", EmitDefaultValue = false)]
        public string Metadata { get; set; }

        /// <summary>
        /// Gets or Sets Write
        /// </summary>
        [DataMember(Name = "write", EmitDefaultValue = false)]
        public string Write { get; set; }

        /// <summary>
        /// Gets or Sets Read
        /// </summary>
        [DataMember(Name = "read", EmitDefaultValue = false)]
        public string Read { get; set; }

        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
