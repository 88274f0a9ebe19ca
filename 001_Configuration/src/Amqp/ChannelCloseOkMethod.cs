/*
 * Represents a channel close acknowledgement, which has no arguments.
 */
using System;
using System.IO;


namespace Configuration.Amqp
{
	public class ChannelCloseOkMethod : Method
	{
		public ChannelCloseOkMethod()
		{
			Payload.ClassId.Value = 20;
			Payload.MethodId.Value = 41;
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

		/// <summary>
		/// Nothing is read, so the check passes only when size is 4, the id alone;
		/// CalculatePayloadSize yields exactly 4 for the same reason.
		/// </summary>
		internal override void ParseArguments(Stream stream, uint size)
		{
			long start_position = stream.Position - sizeof(UInt32);
			long current_position = stream.Position;
			if (start_position + size != current_position)
				throw new Exception("Failed to parse method arguments");
		}

		internal override void SerializeArguments(Stream stream)
		{
		}
	}
}
