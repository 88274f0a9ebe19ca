using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Share, NFS export or FTP directory of a volume
    /// </summary>
    [DataContract]
    public partial class AccessPoint
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccessPoint" /> class.
        /// </summary>
        [JsonConstructor]
        public AccessPoint(string volume = default(string), string mountPoint = default(string), string protocol = default(string), string name = default(string), string volumeName = default(string))
        {
            this.Volume = volume;
            this.MountPoint = mountPoint;
            this.Protocol = protocol;
            this.Name = name;
            this.VolumeName = volumeName;
        }

        /// <summary>
        /// Gets or Sets Volume
        /// </summary>
        [DataMember(Name = "volume", EmitDefaultValue = false)]
        public string Volume { get; set; }

        /// <summary>
        /// Gets or Sets MountPoint
        /// </summary>
        [DataMember(Name = "mount_point", EmitDefaultValue = false)]
        public string MountPoint { get; set; }

        /// <summary>
        /// Gets or Sets Protocol
        /// </summary>
        [DataMember(Name = "protocol", EmitDefaultValue = false)]
        public string Protocol { get; set; }

        /// <summary>
        /// Gets or Sets Name
        /// </summary>
        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets VolumeName
        /// </summary>
        [DataMember(Name = "volume_name", EmitDefaultValue = false)]
        public string VolumeName { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class AccessPoint {\n");
            sb.Append("  Volume: ").Append(Volume).Append("\n");
            sb.Append("  MountPoint: ").Append(MountPoint).Append("\n");
            sb.Append("  Protocol: ").Append(Protocol).Append("\n");
            sb.Append("  Name: ").Append(Name).Append("\n");
            sb.Append("  VolumeName: ").Append(VolumeName).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
    }
}
