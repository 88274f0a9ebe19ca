/*
 * Boolean wire field stored as a whole byte: true writes 1 and false writes 0, and on read any
 * nonzero byte counts as true.
 */
using System.IO;

namespace Configuration.Amqp
{
	public class BitField : AmqpField
	{
		public bool Value;
		
		public override void Serialize(Stream stream)
		{
			stream.WriteByte(Value ? (byte)1 : (byte)0);
		}
		public override void Parse(Stream stream)
		{
			Value = stream.ReadByte() != 0;
		}
		public override string ToString()
		{
			return Value.ToString();
		}
	}
}
