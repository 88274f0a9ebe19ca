/*
 * Single-byte field with helpers for treating the byte as eight flags. Example: Value 5 has bits 0
 * and 2 set, so CheckBit(2) is true and SetBit(0, false) leaves 4.
 */
using System.IO;

namespace Configuration.Amqp
{
    public class OctetField : AmqpField
    {
        public byte Value;

        public override void Serialize(Stream stream)
        {
            stream.WriteByte(Value);
        }
        public override void Parse(Stream stream)
        {
            Value = (byte)stream.ReadByte();
        }
        public bool IsLowBitSet
		{
			get
			{
				return (Value & 0x01) != 0;
			}
		}
		
		public bool CheckBit(int bit)
		{
			return (Value & (1 << bit)) != 0;
		}

        /// <summary>
        /// For num of 8 or more, the shifted mask loses its bit in the byte cast, so the value is
        /// left unchanged.
        /// </summary>
        public void SetBit(int num, bool value)
		{
			if (value)
				Value |= (byte)(1 << num);
			else
				Value &= (byte)~(1 << num);
		}
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
