/*
 * Field table written as a 4-byte length prefix followed by key and tagged-value pairs. It is kept
 * as a list, so entry order and duplicate keys survive a round trip.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Configuration.Amqp
{
	public class TableField : AmqpField
    {
		public List<KeyValuePair<string, FieldValue>> Values = new List<KeyValuePair<string, FieldValue>>();

		public override void Serialize(Stream stream)
		{
			// A zero placeholder reserves the prefix and is patched once the entries' size is
			// known, which requires a seekable stream.
			long prePosition = stream.Position;

			StreamHelper.WriteUInt32(stream, 0);
			foreach (var pair in Values)
			{
				StreamHelper.WriteShortString(stream, pair.Key);
				pair.Value.Serialize(stream);
			}

			long postPosition = stream.Position;
			stream.Seek(prePosition, SeekOrigin.Begin);

			// Example: a prefix at position 10 and entries ending at 34 give 34 - 10 - 4 = 20.
			StreamHelper.WriteUInt32(stream, (uint)(postPosition - prePosition - 4));

			stream.Seek(postPosition, SeekOrigin.Begin);
		}
		public override void Parse(Stream stream)
		{
			uint length   = StreamHelper.ReadUInt32(stream);
			long position = stream.Position;

			// Pairs are read until the byte count is used up, and Values is appended to, never
			// cleared.
			while (stream.Position < (position + length))
			{
				string     key   = StreamHelper.ReadShortString(stream);
				FieldValue value = FieldValue.Parse(stream);

				Values.Add(new KeyValuePair<string, FieldValue>(key, value));
			}
		}
		public override string ToString()
        {
			StringBuilder sb = new StringBuilder();

			foreach (var keyValue in Values)
			{
				sb.AppendFormat("{0} : {1}; ", keyValue.Key, keyValue.Value);
			}

			return sb.ToString();
		}
    }
}
