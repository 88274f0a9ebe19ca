/*
 * Method with class id 10 and method id 51 with no arguments. It always measures 4 bytes and
 * parses only when the declared size is exactly 4.
 */
using System;
using System.IO;

namespace Configuration.Amqp
{
	public class ConnectionCloseOkMethod : Method
	{
		public ConnectionCloseOkMethod() : base()
		{
			Payload.ClassId.Value   = 10;
			Payload.MethodId.Value  = 51;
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
			// Nothing is read, so the check passes only for size 4.
			long expectPosition  = stream.Position - 4/*СlassId + MethodId*/;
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
