/*
 * Unsigned 16-bit field whose reading and writing go through StreamHelper's UInt16 helpers, and
 * whose ToString prints the number.
 */
using System.IO;

namespace Configuration.Amqp
{
	public class UShortField : AmqpField
	{
		public ushort Value;
		
		public override void Serialize(Stream stream)
		{
			StreamHelper.WriteUInt16(stream, Value);
		}
		public override void Parse(Stream stream)
		{
			Value = StreamHelper.ReadUInt16(stream);
		}
		public override string ToString()
		{
			return Value.ToString();
		}
	}
}
