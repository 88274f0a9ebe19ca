/*
 * Method with class id 20 and method id 11 carrying one reserved UIntField. Its size is measured
 * by a trial serialization plus the four id bytes, and parsing throws unless the reserved field
 * ends exactly at the declared size.
 */
using System;
using System.IO;

namespace Configuration.Amqp
{
    public class ChannelOpenOkMethod : Method
    {
        public UIntField Reservered
		{
			get;
			private set;
		}
		= new UIntField();

		public ChannelOpenOkMethod() : base()
        {
			Payload.ClassId.Value   = 20;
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
        /// <summary>
        /// The declared size counts the ids too, so the start is taken four bytes before the
        /// current position.
        /// </summary>
        internal override void ParseArguments(Stream stream, uint size)
        {
			long expectPosition  = stream.Position - 4/*СlassId + MethodId*/;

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
