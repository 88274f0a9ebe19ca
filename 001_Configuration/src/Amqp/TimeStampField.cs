/*
 * Timestamp field that holds a DateTime and converts it to and from POSIX time through
 * StreamHelper on write and read.
 */
using System;
using System.IO;


namespace Configuration.Amqp
{
	public class TimeStampField : AmqpField
	{
		public DateTime Value;
		
		public override void Serialize(Stream stream)
		{
			StreamHelper.WritePosixTime(stream, Value);
		}
		public override void Parse(Stream stream)
		{
			Value = StreamHelper.ReadPosixTime(stream);
		}
		public override string ToString()
        {
			return Value.ToString();
		}
	}
}
