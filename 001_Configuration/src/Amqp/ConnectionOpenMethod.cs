/*
 * Method with class id 10 and method id 40 carrying a path short string followed by two reserved
 * octets, serialized and parsed in that order.
 */
using System;
using System.IO;

namespace Configuration.Amqp
{
	public class ConnectionOpenMethod : Method
	{
        public ShortStringField Path
        {
            get;
            private set;
        }
        = new ShortStringField();

        public OctetField Reservered1
        {
            get;
            private set;
        }
        = new OctetField();

        public OctetField Reservered2
        {
            get;
            private set;
        }
        = new OctetField();
        
        public ConnectionOpenMethod() : base()
		{
			Payload.ClassId.Value   = 10;
			Payload.MethodId.Value  = 40;
		}
		
		/// <summary>
		/// The two octets add 2 bytes, so the size is the path's encoded length + 2 + 4.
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
			// The arguments start four bytes back because the ids were consumed before this call.
			// The path and then both octets must end exactly at start + size.
			long expectPosition  = stream.Position - 4/*СlassId + MethodId*/;

			Path.Parse(stream);
			Reservered1.Parse(stream);
			Reservered2.Parse(stream);

			long currentPosition = stream.Position;

			if (expectPosition + size != currentPosition)
			{
				throw new Exception("Failed to parse method arguments");
			}
		}
        internal override void SerializeArguments(Stream stream)
        {
        	Path.Serialize(stream);
        	Reservered1.Serialize(stream);
        	Reservered2.Serialize(stream);
		}
	}
}
