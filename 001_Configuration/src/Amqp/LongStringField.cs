using System.IO;


namespace Configuration.Amqp
{
	/// <summary>
	/// Strings up to 2 ^ 32 in length, length-prefixed but not null-terminated
	/// </summary>
	public class LongStringField : AmqpField
	{
		/// <summary>
		/// Defaults to empty, so an unset field serializes as a 4-byte zero length.
		/// </summary>
		public string Value
		{
			get;
			set;
		} = "";

		public override void Serialize(Stream stream)
		{
			StreamHelper.WriteLongString(stream, Value);
		}
		public override void Parse(Stream stream)
		{
			Value = StreamHelper.ReadLongString(stream);
		}
		
		public override string ToString()
        {
			return Value;
		}
	}
}
