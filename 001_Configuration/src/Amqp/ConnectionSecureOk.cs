using System;
using System.Text;
using System.IO;

namespace Configuration.Amqp
{
    /// <summary>
    /// This method attempts to authenticate, passing a block of SASL data for the security mechanism at the server side.
    /// 
    /// https://www.rabbitmq.com/resources/specs/amqp0-9-1.pdf, page 87.
    /// </summary>
    public class ConnectionSecureOk : Method
    {
        /// <summary>
        /// security response data
        /// </summary>
        public LongStringField Response
        {
            get;
            // Internal setter lets the parsing code replace the field instance.
            internal set;
        }
        = new LongStringField();

        /// <summary>
        /// Создать метод
        /// </summary>
        public ConnectionSecureOk()
        {
            Payload.ClassId.Value = 10;
            Payload.MethodId.Value = 21;
        }

        internal override UInt32 CalculatePayloadSize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                SerializeArguments(stream);

                // A long-string response adds its 4-byte length prefix and its bytes to the 4
                // bytes of ids.
                return (UInt32)stream.Position + 4/*СlassId + MethodId*/;
            }
        }

        internal override void ParseArguments(Stream stream, uint size)
        {
            // Class and method ids were consumed before this call, so the declared size is
            // measured from 4 bytes back.
            long expectPosition = stream.Position - 4/*СlassId + MethodId*/;

            Response.Parse(stream);
            
            long currentPosition = stream.Position;

            // Throws when the response length disagrees with the declared method size.
            if (expectPosition + size != currentPosition)
            {
                throw new Exception("Failed to parse method arguments");
            }
        }

        internal override void SerializeArguments(Stream stream)
        {
            Response.Serialize(stream);
        }

        /// <summary>
        /// Строковое представление аргументов
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ConnectionSecureOk (");
            sb.Append(base.ToString());
            sb.AppendFormat("Response: {0}; ", Response);
            sb.Append(")");

            return sb.ToString();
        }
    }
}
