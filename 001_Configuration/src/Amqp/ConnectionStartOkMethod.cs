/*
 * Method with class id 10 and method id 11 carrying the client's property table, the chosen
 * mechanism, response data and a locale. The four fields are written and read in that same order,
 * so the serialize and parse lists must stay in step. CalculatePayloadSize builds the full
 * argument bytes in a scratch stream only to measure them, then adds the four id bytes.
 * ParseArguments relies on the ids having been read already and throws when the fields do not end
 * exactly at the declared size.
 */
using System;
using System.Text;
using System.IO;

namespace Configuration.Amqp
{
    /// <summary>
    /// This method selects a SASL security mechanism.
    /// 
    /// https://www.rabbitmq.com/resources/specs/amqp0-9-1.pdf, page 86.
    /// </summary>
    public class ConnectionStartOkMethod : Method
    {
        /// <summary>
        /// client properties
        /// </summary>
        public TableField ClientProperties
        {
            get;
            private set;
        }
        = new TableField();

        /// <summary>
        /// selected security mechanism
        /// </summary>
        public ShortStringField Mechanism
        {
            get;
            private set;
        }
        = new ShortStringField();

        /// <summary>
        /// security response data
        /// </summary>
        public LongStringField Response
        {
            get;
            private set;
        }
        = new LongStringField();

        /// <summary>
        /// selected message locale
        /// </summary>
        public ShortStringField Locale
        {
            get;
            private set;
        }
        = new ShortStringField();

        /// <summary>
        /// Создать метод
        /// </summary>
        public ConnectionStartOkMethod()
        {
            Payload.ClassId.Value = 10;
            Payload.MethodId.Value = 11;
        }

        /// <summary>
        /// The table is serialized with its own patched length prefix, so the measured size
        /// includes that prefix too.
        /// </summary>
        internal override UInt32 CalculatePayloadSize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                SerializeArguments(stream);

                return (UInt32)stream.Position + 4/*СlassId + MethodId*/;
            }
        }

        internal override void ParseArguments(Stream stream, uint size)
        {
            long expectPosition = stream.Position - 4/*СlassId + MethodId*/;

            // The table parse appends to the existing property list, so a reused instance keeps
            // its earlier entries.
            ClientProperties.Parse(stream);
            Mechanism.Parse(stream);
            Response.Parse(stream);
            Locale.Parse(stream);
            
            long currentPosition = stream.Position;

            if (expectPosition + size != currentPosition)
            {
                throw new Exception("Failed to parse method arguments");
            }
        }

        /// <summary>
        /// The order here defines the wire layout that ParseArguments reads back.
        /// </summary>
        internal override void SerializeArguments(Stream stream)
        {
            ClientProperties.Serialize(stream);
            Mechanism.Serialize(stream);
            Response.Serialize(stream);
            Locale.Serialize(stream);
        }

        /// <summary>
        /// Строковое представление аргументов
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("ConnectionStartMethod (");
            sb.AppendFormat("ClientProperties: {0}; ", ClientProperties);
            sb.AppendFormat("Mechanism: {0}; ", Mechanism);
            sb.AppendFormat("Response: {0}; ", Response);
            sb.AppendFormat("Locale: {0}; ", Locale);
            sb.Append(")");

            return sb.ToString();
        }
    }
}
