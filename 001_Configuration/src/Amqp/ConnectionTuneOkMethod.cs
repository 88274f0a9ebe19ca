using System;
using System.Text;
using System.IO;

namespace Configuration.Amqp
{
    /// <summary>
    /// This method sends the client's connection tuning parameters to the server.
    /// Certain fields are negotiated, others provide capability information.
    /// 
    /// https://www.rabbitmq.com/resources/specs/amqp0-9-1.pdf, page 89.
    /// </summary>
    public class ConnectionTuneOkMethod : Method
    {
        /// <summary>
        /// negotiated maximum channels
        /// </summary>
        public UShortField ChannelMax
        {
            // Negotiated values sent back to the server, usually no larger than those proposed in
            // tune.
            get;
            private set;
        }
        = new UShortField();

        /// <summary>
        /// negotiated maximum frame size
        /// </summary>
        public UIntField FrameMax
        {
            get;
            private set;
        }
        = new UIntField();

        /// <summary>
        /// desired heartbeat delay
        /// </summary>
        public UShortField Heartbeat
        {
            get;
            private set;
        }
        = new UShortField();

        /// <summary>
        /// Создать метод
        /// </summary>
        public ConnectionTuneOkMethod()
        {
            Payload.ClassId.Value = 10;
            Payload.MethodId.Value = 31;
        }

        internal override UInt32 CalculatePayloadSize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                SerializeArguments(stream);

                // Fixed layout: 2 + 4 + 2 = 8 argument bytes plus 4 for ids, always 12.
                return (UInt32)stream.Position + 4/*СlassId + MethodId*/;
            }
        }

        internal override void ParseArguments(Stream stream, uint size)
        {
            long expectPosition = stream.Position - 4/*СlassId + MethodId*/;

            // Order is channel max, frame max, heartbeat, matching the serialize order.
            ChannelMax.Parse(stream);
            FrameMax.Parse(stream);
            Heartbeat.Parse(stream);
            
            long currentPosition = stream.Position;

            // Any payload size other than 12 fails this check.
            if (expectPosition + size != currentPosition)
            {
                throw new Exception("Failed to parse method arguments");
            }
        }

        internal override void SerializeArguments(Stream stream)
        {
            ChannelMax.Serialize(stream);
            FrameMax.Serialize(stream);
            Heartbeat.Serialize(stream);
        }

        /// <summary>
        /// Строковое представление аргументов
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("ConnectionTuneOkMethod (");
            sb.AppendFormat("ChannelMax: {0}; ", ChannelMax);
            sb.AppendFormat("FrameMax: {0}; ", FrameMax);
            sb.AppendFormat("Heartbeat: {0}; ", Heartbeat);
            sb.Append(")");

            return sb.ToString();
        }
    }
}
