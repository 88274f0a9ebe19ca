/*
 * Method with class id 85 and method id 10 carrying a single NoWait flag. The flag is written and
 * read through StreamHelper's bit packing, not through BitField's own byte encoding, so NoWait's
 * Serialize and Parse are not called in this class.
 */
using System;
using System.Text;
using System.IO;

namespace Configuration.Amqp
{
    public class ConfirmSelectMethod : Method
    {
        public BitField NoWait
        {
            get;
            private set;
        }
        = new BitField();

        public ConfirmSelectMethod() : base()
        {
            Payload.ClassId.Value = 85;
            Payload.MethodId.Value = 10;
        }

        /// <summary>
        /// The size is whatever WriteBits emits for the flag, plus the four id bytes.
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

            // NoWait takes bit 0 of what ReadBits returns, and any other bits are ignored.
            System.Collections.BitArray bits = StreamHelper.ReadBits(stream);
            NoWait.Value = bits.Get(0);

            long currentPosition = stream.Position;

            if (expectPosition + size != currentPosition)
            {
                throw new Exception("Failed to parse method arguments");
            }
        }

        internal override void SerializeArguments(Stream stream)
        {
            StreamHelper.WriteBits(stream, NoWait.Value);
        }

        /// <summary>
        /// Строковое представление аргументов
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ConfirmSelectMethod (");
            sb.Append(base.ToString());
            sb.AppendFormat("NoWait: {0}; ", NoWait);
            sb.Append(")");

            return sb.ToString();
        }
    }
}
