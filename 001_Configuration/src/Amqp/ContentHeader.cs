/*
 * Header frame laid out like the body frame: base frame fields, then the header payload, then the
 * end marker. Its payload size comes from HeaderPayload.CalculateSize, not a raw byte count.
 * Parsing throws if the type byte read by the base is not Header.
 */
using System;
using System.IO;

namespace Configuration.Amqp
{
	public class ContentHeader : Frame
	{
        /// <summary>
        /// Полезные данные
        /// </summary>
        public HeaderPayload Payload
        {
            get;
            internal set;
        }
        = new HeaderPayload();
        
        /// <summary>
        /// Конец фрейма
        /// </summary>
        public FrameEnd End
        {
            get;
            internal set;
        }
        = new FrameEnd();
        
		public ContentHeader()
		{
			TypeId.Value = (byte)FrameType.Header;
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

			if (TypeId.Value != (byte) FrameType.Header)
			{
				throw new Exception("Invalid content header type");
			}

			// The payload size read by base.Parse bounds what the header payload consumes.
			Payload.Parse(stream, Properties.PayloadSize.Value);
			
			End.Parse(stream);
		}
		
		
		internal override UInt32 CalculatePayloadSize()
		{
			return Payload.CalculateSize();
		}
    }
}
