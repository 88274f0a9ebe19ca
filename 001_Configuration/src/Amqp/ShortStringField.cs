using System.IO;


namespace Configuration.Amqp
{
	/// <summary>
	/// Short strings are length-prefixed and end with a terminating null byte (0)
	/// </summary>
	public class ShortStringField : AmqpField
	{
		/// <summary>
		/// Defaults to empty, so serializing an unset field writes a zero-length string.
		/// </summary>
		public string Value
		{
			get;
			set;
		} = "";
		
		public override void Serialize(Stream stream)
		{
			StreamHelper.WriteShortString(stream, Value);
		}
		public override void Parse(Stream stream)
		{
			Value = StreamHelper.ReadShortString(stream);
		}
		
		public override string ToString()
        {
			return Value;
		}
	}
}
