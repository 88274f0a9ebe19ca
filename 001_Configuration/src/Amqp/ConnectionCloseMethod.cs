/*
 * Method with class id 10 and method id 50 carrying a reply code, a reply text, and the class and
 * method ids that failed. Serialization and parsing walk the four fields in the same fixed order,
 * and the wire layout depends on that order. Reordering only one side breaks the round trip and
 * trips the size check.
 */
using System;
using System.IO;

namespace Configuration.Amqp
{
    public class ConnectionCloseMethod : Method
    {
        public UShortField ReplyCode
        {
            get;
            private set;
        }
        = new UShortField();

        public ShortStringField ReplyText
        {
            get;
            private set;
        }
        = new ShortStringField();

        public UShortField FailedClassId
        {
            get;
            private set;
        }
        = new UShortField();

        public UShortField FailedMethodId
        {
            get;
            private set;
        }
        = new UShortField();

        public ConnectionCloseMethod()
        {
        	Payload.ClassId.Value   = (ushort)10;
			Payload.MethodId.Value  = (ushort)50;
        }

		/// <summary>
		/// The size is the serialized reply code, text and two ids, plus four bytes for this
		/// method's own ids.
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
			long expectPosition  = stream.Position - 4/*СlassId + MethodId*/;

			// The parse order must match SerializeArguments exactly.
			ReplyCode.Parse(stream);
			ReplyText.Parse(stream);
			FailedClassId.Parse(stream);
			FailedMethodId.Parse(stream);

			long currentPosition = stream.Position;

			if (expectPosition + size != currentPosition)
			{
				throw new Exception("Failed to parse method arguments");
			}
		}
        internal override void SerializeArguments(Stream stream)
        {
        	ReplyCode.Serialize(stream);
			ReplyText.Serialize(stream);
			FailedClassId.Serialize(stream);
			FailedMethodId.Serialize(stream);
		}
    }
}
