using System;
using System.Text;
using System.IO;

namespace Configuration.Amqp
{
    /// <summary>
    /// The connection-secure method is sent from the server to the client during handshaking as a means of challenging the client for verification. 
    /// The method provides a block of security-related data for the client to use in selecting and configuring its authentication resources.
    ///
    /// https://www.rabbitmq.com/resources/specs/amqp0-9-1.pdf, page 86.
    /// </summary>
    public class ConnectionSecure : Method
    {

        /// <summary>
        /// security challenge data
        /// </summary>
        public LongStringField Challenge
        {
            get;
            // Internal setter lets the parsing code replace the field instance.
            internal set;
        }
        = new LongStringField();

        /// <summary>
        /// Создать метод
        /// </summary>
        public ConnectionSecure()
        {
            Payload.ClassId.Value = 10;
            Payload.MethodId.Value = 20;
        }

        internal override UInt32 CalculatePayloadSize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                SerializeArguments(stream);

                // The challenge is a long string, so its 4-byte length prefix counts too: a
                // 10-byte challenge gives 4 + 10 + 4 = 18, assuming one byte per character.
                return (UInt32)stream.Position + 4/*СlassId + MethodId*/;
            }
        }

        internal override void ParseArguments(Stream stream, uint size)
        {
            // Class and method ids were consumed before this call, so the declared size is
            // measured from 4 bytes back.
            long expectPosition = stream.Position - 4/*СlassId + MethodId*/;

            Challenge.Parse(stream);
            
            long currentPosition = stream.Position;

            // Throws when the challenge length disagrees with the declared method size.
            if (expectPosition + size != currentPosition)
            {
                throw new Exception("Failed to parse method arguments");
            }
        }

        internal override void SerializeArguments(Stream stream)
        {
            Challenge.Serialize(stream);
        }

        /// <summary>
        /// Строковое представление аргументов
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ConnectionSecure (");
            sb.Append(base.ToString());
            sb.AppendFormat("Challenge: {0}; ", Challenge);

            sb.AppendLine(")");

            // This ToString ends with a line break, unlike the other methods.
            return sb.ToString();
        }
    }
}
