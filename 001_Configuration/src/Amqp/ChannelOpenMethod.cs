/*
 * Method with class id 20 and method id 10 whose only argument is one reserved octet. Its payload
 * size is measured by serializing the arguments into a scratch stream, and parsing checks the
 * bytes it consumed against the declared size.
 */
using System;
using System.Text;
using System.IO;

namespace Configuration.Amqp
{
    public class ChannelOpenMethod : Method
    {
        public OctetField Reservered
        {
            get;
            private set;
        }
        = new OctetField();

        public ChannelOpenMethod() : base()
        {
            Payload.ClassId.Value = 20;
            Payload.MethodId.Value = 10;
        }

        /// <summary>
        /// Example: the single octet serializes to 1 byte, so the result is 1 + 4 = 5.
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
            // The ids were read just before this call, so the arguments start four bytes back.
            // With size 5 and entry at position 10, the check expects 6 + 5 = 11 after the octet.
            long expectPosition = stream.Position - 4/*СlassId + MethodId*/;

            Reservered.Parse(stream);

            long currentPosition = stream.Position;

            if (expectPosition + size != currentPosition)
            {
                throw new Exception("Failed to parse method arguments");
            }
        }
        internal override void SerializeArguments(Stream stream)
        {
            Reservered.Serialize(stream);
        }

        /// <summary>
        /// Строковое представление аргументов
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ChannelOpenMethod (");
            sb.Append(")");

            return sb.ToString();
        }
    }
}
