/*
 * Method with class id 85 and method id 11 with no arguments. Serialization writes nothing and its
 * size is always 4. Parsing succeeds only when the declared size is exactly 4, because the
 * position does not move.
 */
using System;
using System.IO;

namespace Configuration.Amqp
{
    public class ConfirmSelectOkMethod : Method
    {
        public ConfirmSelectOkMethod() : base()
        {
            Payload.ClassId.Value   = 85;
            Payload.MethodId.Value  = 11;
        }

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
            // With nothing read, current minus expected is always 4, so any other size throws.
            long expectPosition = stream.Position - 4/*СlassId + MethodId*/;
            long currentPosition = stream.Position;

            if (expectPosition + size != currentPosition)
            {
                throw new Exception("Failed to parse method arguments");
            }
        }
        internal override void SerializeArguments(Stream stream)
        {

        }
    }
}
