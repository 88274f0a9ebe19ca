/*
 * Method with class id 10 and method id 41 whose only argument is one reserved octet.
 */
using System;
using System.IO;

namespace Configuration.Amqp
{
    public class ConnectionOpenOkMethod : Method
    {
        public OctetField Reservered
        {
            get;
            private set;
        }
        = new OctetField();
        public ConnectionOpenOkMethod() : base()
        {
            Payload.ClassId.Value   = 10;
            Payload.MethodId.Value  = 41;
        }

        /// <summary>
        /// Always 1 + 4 = 5, since the only argument is one octet.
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
            // For a well-formed message the size is 5. Entering at position 8 gives a start of 4,
            // and the octet leaves the stream at 9 = 4 + 5. Any other size throws.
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
    }
}
