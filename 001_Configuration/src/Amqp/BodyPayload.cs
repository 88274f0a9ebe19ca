/*
 * Holds a content body as raw bytes: Serialize writes all of Data, and Parse replaces Data with
 * size bytes.
 */
using System.IO;


namespace Configuration.Amqp
{
	public class BodyPayload
	{
		public void Serialize(Stream stream)
		{
			stream.Write(Data, 0, Data.Length);
		}


		public void Parse(Stream stream, uint size)
		{
			var data_offset = (int)size;
			Data = new byte[data_offset];
			stream.Read(Data, 0, Data.Length);
		}


		public byte[] Data { get; set; } = new byte[1];

	}
}
