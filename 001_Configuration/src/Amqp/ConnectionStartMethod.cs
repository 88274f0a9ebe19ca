using System;
using System.IO;
using System.Text;

namespace Configuration.Amqp
{
    /// <summary>
    /// This method starts the connection negotiation process by telling the client the protocol version that the server proposes,
    /// along with a list of security mechanisms which the client can use for authentication.
    /// 
    /// https://www.rabbitmq.com/resources/specs/amqp0-9-1.pdf, page 85.
    /// </summary>
    public class ConnectionStartMethod : Method
    {
        /// <summary>
        /// protocol major version
        /// </summary>
        public OctetField VersionMajor
        {
            // Defaults to version 0-9 when this object is built for sending; parsing overwrites
            // it.
            get;
            private set;
        }
        = new OctetField()
        {
            Value = 0
        };

        /// <summary>
        /// protocol minor version
        /// </summary>
        public OctetField VersionMinor
        {
            get;
            private set;
        }
        = new OctetField()
        {
            Value = 9
        };

        /// <summary>
        /// server properties
        /// </summary>
        public TableField PeerProperties
        {
            get;
            private set;
        }
        = new TableField();
        
        /// <summary>
        /// available security mechanisms
        /// </summary>
        public LongStringField Mechanisms
        {
            get;
            private set;
        }
        = new LongStringField()
        {
            Value = "AMQPLAIN PLAIN"
        };

        /// <summary>
        /// available message locales
        /// </summary>
        public LongStringField Locales
        {
            get;
            private set;
        }
        = new LongStringField()
        {
            Value = "en_US"
        };

        /// <summary>
        /// Создать метод
        /// </summary>
        public ConnectionStartMethod()
        {
            Payload.ClassId.Value = 10;
            Payload.MethodId.Value = 10;
        }

        internal override UInt32 CalculatePayloadSize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                SerializeArguments(stream);

                // With an empty properties table the defaults give 1 + 1 + 4 + (4 + 14) + (4 + 5)
                // = 33 argument bytes, plus 4 for ids, 37 in total.
                return (UInt32)stream.Position + 4/*СlassId + MethodId*/;
            }
        }

        /// <summary>
        /// Argument order is fixed by the wire layout and must match ParseArguments: major, minor,
        /// properties, mechanisms, locales.
        /// </summary>
        internal override void SerializeArguments(Stream stream)
        {
            VersionMajor.Serialize(stream);
            VersionMinor.Serialize(stream);
            PeerProperties.Serialize(stream);
            Mechanisms.Serialize(stream);
            Locales.Serialize(stream);
        }

        internal override void ParseArguments(Stream stream, uint size)
        {
            long expectPosition = stream.Position - 4/*СlassId + MethodId*/;

            VersionMajor.Parse(stream);
            VersionMinor.Parse(stream);
            // The table reads its own 4-byte length and appends to Values, so parsing into a used
            // instance keeps old entries.
            PeerProperties.Parse(stream);
            Mechanisms.Parse(stream);
            Locales.Parse(stream);
            
            long currentPosition = stream.Position;

            // Throws when the fields consumed differ from the declared size.
            if (expectPosition + size != currentPosition)
            {
                throw new Exception("Failed to parse method arguments");
            }
        }

        /// <summary>
        /// Строковое представление аргументов
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("ConnectionStartMethod (");
            sb.AppendFormat("VersionMajor: {0}; ", VersionMajor);
            sb.AppendFormat("VersionMinor: {0}; ", VersionMinor);
            sb.AppendFormat("PeerProperties: {0}; ", PeerProperties);
            sb.AppendFormat("Mechanisms: {0}; ", Mechanisms);
            sb.AppendFormat("Locales: {0}; ", Locales);
            sb.Append(")");

            return sb.ToString();
        }
    }
}
