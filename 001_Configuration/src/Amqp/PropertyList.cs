using System.IO;
using System.Text;

namespace Configuration.Amqp
{
	/// <summary>
	/// The basic-class content properties that follow the property flags of a content header. Only
	/// the properties whose flag is set travel, in spec order; an absent property is null here.
	/// Constants.basic_property_* number them 1, 2, 4, ... from the first, which is flag bit 15.
	/// </summary>
	public class PropertyList
	{
		public ShortStringField ContentType { get; set; }

		public ShortStringField ContentEncoding { get; set; }

		public TableField Headers { get; set; }

		public OctetField DeliveryMode { get; set; }

		public OctetField Priority { get; set; }

		public ShortStringField CorrelationId { get; set; }

		public ShortStringField ReplyTo { get; set; }

		public ShortStringField Expiration { get; set; }

		public ShortStringField MessageId { get; set; }

		public TimeStampField Timestamp { get; set; }

		public ShortStringField Type { get; set; }

		public ShortStringField UserId { get; set; }

		public ShortStringField AppId { get; set; }

		/// <summary>
		/// The reserved last property (cluster-id); read when a peer sets it, never needed otherwise.
		/// </summary>
		public ShortStringField Reserved { get; set; }

		public void Serialize(Stream stream)
		{
			foreach (var field in Fields)
			{
				if (field != null)
					field.Serialize(stream);
			}
		}

		public void Parse(Stream stream, byte high, byte low)
		{
			var flags = (high << 8) | low;

			ContentType = Read(stream, flags, Constants.basic_property_content_type_flag, new ShortStringField());
			ContentEncoding = Read(stream, flags, Constants.basic_property_content_encoding, new ShortStringField());
			Headers = Read(stream, flags, Constants.basic_property_headers, new TableField());
			DeliveryMode = Read(stream, flags, Constants.basic_property_delivery_mode, new OctetField());
			Priority = Read(stream, flags, Constants.basic_property_priority, new OctetField());
			CorrelationId = Read(stream, flags, Constants.basic_property_correlation_id, new ShortStringField());
			ReplyTo = Read(stream, flags, Constants.basic_property_reply_to, new ShortStringField());
			Expiration = Read(stream, flags, Constants.basic_property_expiration, new ShortStringField());
			MessageId = Read(stream, flags, Constants.basic_property_message_id, new ShortStringField());
			Timestamp = Read(stream, flags, Constants.basic_property_timestamp, new TimeStampField());
			Type = Read(stream, flags, Constants.basic_property_type, new ShortStringField());
			UserId = Read(stream, flags, Constants.basic_property_user_id, new ShortStringField());
			AppId = Read(stream, flags, Constants.basic_property_app_id, new ShortStringField());
			Reserved = Read(stream, flags, Constants.basic_property_reserved, new ShortStringField());
		}

		public override string ToString()
		{
			var builder = new StringBuilder();
			builder.Append("PropertyList (");
			foreach (var field in Fields)
			{
				if (field != null)
					builder.AppendFormat("{0}; ", field);
			}
			builder.Append(")");

			return builder.ToString();
		}

		private AmqpField[] Fields
		{
			get
			{
				return new AmqpField[]
				{
					ContentType, ContentEncoding, Headers, DeliveryMode, Priority, CorrelationId, ReplyTo,
					Expiration, MessageId, Timestamp, Type, UserId, AppId, Reserved
				};
			}
		}

		/// <summary>
		/// Property number 1 &lt;&lt; i is present when flag bit 15 - i is set.
		/// </summary>
		private static T Read<T>(Stream stream, int flags, int property, T field) where T : AmqpField
		{
			var bit = 0x8000;
			for (var value = property; value > 1; value >>= 1)
			{
				bit >>= 1;
			}

			if ((flags & bit) == 0)
				return null;

			field.Parse(stream);
			return field;
		}
	}
}
