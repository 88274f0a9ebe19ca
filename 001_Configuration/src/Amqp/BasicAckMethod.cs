/*
 * Represents a basic acknowledgement method: a delivery tag plus a multiple flag, written and read
 * in that order. The flag travels in a bit group. Payload size is measured by serializing into a
 * scratch stream. Parsing checks the bytes consumed against the declared size.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;


namespace Configuration.Amqp
{
	public class BasicAckMethod : Method
	{
		public ULongField Tag { get; private set; } = new ULongField();

		public BitField Multiple { get; private set; } = new BitField();


		public BasicAckMethod()
		{
			Payload.ClassId.Value = 60;
			Payload.MethodId.Value = 80;
		}

		internal override uint CalculatePayloadSize()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				SerializeArguments(stream);
				//id
				return (uint)stream.Position + sizeof(System.UInt32);
			}
		}

		internal override void ParseArguments(Stream stream, uint size)
		{
			// The caller has already read the 4-byte class and method id, so stepping back 4 gives
			// the payload start. Size counts that id too: 9 argument bytes make size 13.
			long start_position = stream.Position - sizeof(UInt32);
			Tag.Parse(stream);
			BitArray bitVals = StreamHelper.ReadBits(stream);
			Multiple.Value = bitVals.Get(0);
			long current_position = stream.Position;
			if (start_position + size != current_position)
				throw new Exception("Failed to parse method arguments");
		}

		internal override void SerializeArguments(Stream stream)
		{
			Tag.Serialize(stream);
			StreamHelper.WriteBits(stream, Multiple.Value);
		}


		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("BasicAckMethod (");
			sb.AppendFormat("Method: {0}; ", base.ToString());
			sb.Append("Tag: " + Tag + "; Multple: " + Multiple + "; ");
			sb.Append(")");
			return sb.ToString();
		}
	}
}
