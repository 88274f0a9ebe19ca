using System.IO;

namespace Configuration.Amqp
{
	/// <summary>
	/// The two property-flag octets of a content header. Bit 15 (the top bit of High) marks the first
	/// property, content-type; bit 0 would announce a further flag word, which the basic class never
	/// needs.
	/// </summary>
	public class PropertyFlags
	{
		public OctetField High { get; private set; } = new OctetField();

		public OctetField Low { get; private set; } = new OctetField();

		public void Serialize(Stream stream)
		{
			High.Serialize(stream);
			Low.Serialize(stream);
		}

		public void Parse(Stream stream)
		{
			High.Value = StreamHelper.ReadByte(stream);
			Low.Value = StreamHelper.ReadByte(stream);
		}

		public override string ToString()
		{
			return string.Format("0x{0:X2}{1:X2}", High.Value, Low.Value);
		}
	}
}
