using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// AMQP destination the filer sends its audit events to
    /// </summary>
    [DataContract]
    public partial class AMQPAuditDestination
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AMQPAuditDestination" /> class.
        /// </summary>
        [JsonConstructor]
        public AMQPAuditDestination(string name = default(string), string host = default(string), int? port = default(int?), string caCert = default(string), string username = default(string), string password = default(string), string vhost = default(string), string exchange = default(string), string routingKey = default(string))
        {
            this.Name = name;
            this.Host = host;
            this.Port = port;
            this.CaCert = caCert;
            this.Username = username;
            this.Password = password;
            this.Vhost = vhost;
            this.Exchange = exchange;
            this.RoutingKey = routingKey;
        }

        /// <summary>
        /// Gets or Sets Name
        /// </summary>
        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets Host
        /// </summary>
        [DataMember(Name = "host", EmitDefaultValue = false)]
        public string Host { get; set; }

        /// <summary>
        /// Gets or Sets Port
        /// </summary>
        [DataMember(Name = "port", EmitDefaultValue = false)]
        public int? Port { get; set; }

        /// <summary>
        /// Gets or Sets CaCert
        /// </summary>
        [DataMember(Name = "ca_cert", EmitDefaultValue = false)]
        public string CaCert { get; set; }

        /// <summary>
        /// Gets or Sets Username
        /// </summary>
        [DataMember(Name = "username", EmitDefaultValue = false)]
        public string Username { get; set; }

        /// <summary>
        /// Gets or Sets Password
        /// </summary>
        [DataMember(Name = "password", EmitDefaultValue = false)]
        public string Password { get; set; }

        /// <summary>
        /// Gets or Sets Vhost
        /// </summary>
        [DataMember(Name = "vhost", EmitDefaultValue = false)]
        public string Vhost { get; set; }

        /// <summary>
        /// Gets or Sets Exchange
        /// </summary>
        [DataMember(Name = "exchange", EmitDefaultValue = false)]
        public string Exchange { get; set; }

        /// <summary>
        /// Gets or Sets RoutingKey
        /// </summary>
        [DataMember(Name = "routing_key", EmitDefaultValue = false)]
        public string RoutingKey { get; set; }
    }
}
