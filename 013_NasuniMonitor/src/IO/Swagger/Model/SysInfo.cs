using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// System information of the filer
    /// </summary>
    [DataContract]
    public partial class SysInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SysInfo" /> class.
        /// </summary>
        [JsonConstructor]
        public SysInfo(string hostname = default(string), List<string> ipList = default(List<string>), int? os = default(int?), string platform = default(string), string platformGuid = default(string), string serialNumber = default(string), string version = default(string))
        {
            this.Hostname = hostname;
            this.IpList = ipList;
            this.Os = os;
            this.Platform = platform;
            this.PlatformGuid = platformGuid;
            this.SerialNumber = serialNumber;
            this.Version = version;
        }

        /// <summary>
        /// Gets or Sets Hostname
        /// </summary>
        [DataMember(Name = "hostname", EmitDefaultValue = false)]
        public string Hostname { get; set; }

        /// <summary>
        /// Gets or Sets IpList
        /// </summary>
        [DataMember(Name = "ip_list", EmitDefaultValue = false)]
        public List<string> IpList { get; set; }

        /// <summary>
        /// Gets or Sets Os
        /// </summary>
        [DataMember(Name = "os", EmitDefaultValue = false)]
        public int? Os { get; set; }

        /// <summary>
        /// Gets or Sets Platform
        /// </summary>
        [DataMember(Name = "platform", EmitDefaultValue = false)]
        public string Platform { get; set; }

        /// <summary>
        /// Gets or Sets PlatformGuid
        /// </summary>
        [DataMember(Name = "platform_guid", EmitDefaultValue = false)]
        public string PlatformGuid { get; set; }

        /// <summary>
        /// Gets or Sets SerialNumber
        /// </summary>
        [DataMember(Name = "serial_number", EmitDefaultValue = false)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or Sets Version
        /// </summary>
        [DataMember(Name = "version", EmitDefaultValue = false)]
        public string Version { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class SysInfo {\n");
            sb.Append("  Hostname: ").Append(Hostname).Append("\n");
            sb.Append("  IpList: ").Append(IpList == null ? "" : string.Join(", ", IpList)).Append("\n");
            sb.Append("  Os: ").Append(Os).Append("\n");
            sb.Append("  Platform: ").Append(Platform).Append("\n");
            sb.Append("  PlatformGuid: ").Append(PlatformGuid).Append("\n");
            sb.Append("  SerialNumber: ").Append(SerialNumber).Append("\n");
            sb.Append("  Version: ").Append(Version).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
    }
}
