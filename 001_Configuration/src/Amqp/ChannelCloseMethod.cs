/*
 * Represents a channel close method with a reply code, reply text, and the class and method id of
 * the method that caused the close. Arguments are written and parsed in that order. The payload
 * size is the serialized argument length plus 4 bytes for this method's own id, and parsing fails
 * when the bytes consumed differ from that size.
 */
using System;
using System.IO;
using System.Text;


namespace Configuration.Amqp
{
	public class ChannelCloseMethod : Method
	{
		public UShortField ReplyCode { get; private set; } = new UShortField();

		public ShortStringField ReplyText { get; private set; } = new ShortStringField();

		public UShortField FailedClassId { get; private set; } = new UShortField();

		public UShortField FailedMethodId { get; private set; } = new UShortField();


		public ChannelCloseMethod()
		{
			Payload.ClassId.Value = 20;
			Payload.MethodId.Value = 40;
		}

		internal override uint CalculatePayloadSize()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				SerializeArguments(stream);
				//id
				return (uint)stream.Position + sizeof(UInt32);
			}
		}

		internal override void ParseArguments(Stream stream, uint size)
		{
			// Back up over the 4-byte id already read, so that start_position plus size lands
			// exactly after the last argument.
			long start_position = stream.Position - sizeof(UInt32);
			ReplyCode.Parse(stream);
			ReplyText.Parse(stream);
			FailedClassId.Parse(stream);
			FailedMethodId.Parse(stream);

			long current_position = stream.Position;
			if (start_position + size != current_position)
				throw new Exception("Failed to parse method arguments");
		}

		internal override void SerializeArguments(Stream stream)
		{
			ReplyCode.Serialize(stream);
			ReplyText.Serialize(stream);
			FailedClassId.Serialize(stream);
			FailedMethodId.Serialize(stream);
		}


		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("ChannelCloseMethod (");
			sb.AppendFormat("ReplyCode: {0}; ", ReplyCode);
			sb.AppendFormat("ReplyText: {0}; ", ReplyText);
			sb.AppendFormat("FailedClassId: {0}; ", FailedClassId);
			sb.AppendFormat("FailedMethodId: {0}; ", FailedMethodId);
			sb.Append(")");
			return sb.ToString();
		}
	}
}
