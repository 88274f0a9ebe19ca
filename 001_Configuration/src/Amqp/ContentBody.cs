/*
 * Body frame that writes the base frame fields first, then the raw payload, then the frame end
 * marker. Parse reads the base fields, rejects any frame whose type is not Body, and uses the
 * payload size the base parse left in Properties to know how many payload bytes to read. The size
 * reported for serialization is simply the data length.
 */
using System;
using System.IO;

namespace Configuration.Amqp
{
	public class ContentBody : Frame
	{
        /// <summary>
        /// Полезные данные
        /// </summary>
        public BodyPayload Payload
        {
            get;
            private set;
        }
        = new BodyPayload();

        /// <summary>
        /// Конец фрейма
        /// </summary>
        public FrameEnd End
        {
            get;
            private set;
        }
        = new FrameEnd();
        
		public ContentBody()
		{
			TypeId.Value = (byte)FrameType.Body;
		}

		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);
			
			Payload.Serialize(stream);
			
			End.Serialize(stream);
		}
		public override void Parse(Stream stream)
		{
			base.Parse(stream);

			if (TypeId.Value != (byte) FrameType.Body)
			{
				throw new Exception("Invalid content body type id");
			}
			
			Payload.Parse(stream, Properties.PayloadSize.Value);
			
			End.Parse(stream);
		}
		
		
		internal override UInt32 CalculatePayloadSize()
        {
            return (UInt32)Payload.Data.Length;
        }
	}
}
