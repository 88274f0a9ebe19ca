/*
 * Represents a basic publish method carrying a reserved short, an exchange name, a routing key and
 * two flags. Arguments go on the wire in declaration order, with Mandatory and Immediate packed
 * into one octet as bits 0 and 1. SerializeArguments and ParseArguments must keep the same order
 * and bit layout. CalculatePayloadSize serializes into a scratch stream and adds 4 bytes for the
 * class and method id.
 */
using System;
using System.IO;
using System.Text;


namespace Configuration.Amqp
{
	public class BasicPublishMethod : Method
	{
		public UShortField Reservered { get; private set; } = new UShortField();

		public ShortStringField ExchangeName { get; private set; } = new ShortStringField();

		public ShortStringField RoutingKey { get; private set; } = new ShortStringField();

		public BitField Mandatory { get; private set; } = new BitField();

		public BitField Immediate { get; private set; } = new BitField();


		public BasicPublishMethod()
		{
			Payload.ClassId.Value = 60;
			Payload.MethodId.Value = 40;
		}

		internal override uint CalculatePayloadSize()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				// The scratch stream starts at 0, so its position after writing equals the
				// argument byte count.
				SerializeArguments(stream);
				//id
				return (uint)stream.Position + sizeof(UInt32);
			}
		}

		internal override void ParseArguments(Stream stream, uint size)
		{
			long start_position = stream.Position - sizeof(UInt32);
			Reservered.Parse(stream);
			ExchangeName.Parse(stream);
			RoutingKey.Parse(stream);

			OctetField flags = new OctetField();
			flags.Parse(stream);
			Mandatory.Value = flags.CheckBit(0);
			Immediate.Value = flags.CheckBit(1);

			long current_position = stream.Position;
			// Any difference between the declared size and the bytes the fields actually consumed
			// is treated as a parse failure.
			if (start_position + size != current_position)
				throw new Exception("Failed to parse method arguments");
		}

		internal override void SerializeArguments(Stream stream)
		{
			Reservered.Serialize(stream);
			ExchangeName.Serialize(stream);
			RoutingKey.Serialize(stream);

			OctetField flags = new OctetField();
			flags.SetBit(0, Mandatory.Value);
			flags.SetBit(1, Immediate.Value);
			flags.Serialize(stream);
		}


		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("BasicPublishMethod (");
			sb.Append(base.ToString());
			sb.AppendFormat("Reservered: {0}; ", Reservered);
			sb.AppendFormat("ExchangeName: {0}; ", ExchangeName);
			sb.AppendFormat("RoutingKey: {0}; ", RoutingKey);
			sb.AppendFormat("Mandatory: {0}; ", Mandatory);
			sb.AppendFormat("Immediate: {0}; ", Immediate);
			sb.Append(")");
			return sb.ToString();
		}
	}
}
