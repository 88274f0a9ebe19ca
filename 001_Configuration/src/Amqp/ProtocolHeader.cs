using System;
using System.IO;
using System.Text;

namespace Configuration.Amqp
{
	/// <summary>
	/// The eight octets a client sends before the first frame: "AMQP", then protocol id 0 and version
	/// 0-9-1. A server that does not accept the version answers with its own header and closes.
	/// </summary>
	public class ProtocolHeader
	{
		public const string Protocol = "AMQP";

		public OctetField ProtocolId { get; private set; } = new OctetField() { Value = 0 };

		public OctetField VersionMajor { get; private set; } = new OctetField() { Value = 0 };

		public OctetField VersionMinor { get; private set; } = new OctetField() { Value = 9 };

		public OctetField VersionRevision { get; private set; } = new OctetField() { Value = 1 };

		/// <summary>
		/// True for 0-9-1, the version the frame classes implement.
		/// </summary>
		public bool IsSupported
		{
			get { return ProtocolId.Value == 0 && VersionMajor.Value == 0 && VersionMinor.Value == 9 && VersionRevision.Value == 1; }
		}

		public void Serialize(Stream stream)
		{
			var name = Encoding.ASCII.GetBytes(Protocol);
			stream.Write(name, 0, name.Length);

			ProtocolId.Serialize(stream);
			VersionMajor.Serialize(stream);
			VersionMinor.Serialize(stream);
			VersionRevision.Serialize(stream);
		}

		public static ProtocolHeader Parse(Stream stream)
		{
			var name = new byte[Protocol.Length];
			for (var i = 0; i < name.Length; ++i)
			{
				name[i] = StreamHelper.ReadByte(stream);
			}

			if (Encoding.ASCII.GetString(name) != Protocol)
			{
				throw new Exception("Not AMQP protocol");
			}

			var value = new ProtocolHeader();
			value.ProtocolId.Value = StreamHelper.ReadByte(stream);
			value.VersionMajor.Value = StreamHelper.ReadByte(stream);
			value.VersionMinor.Value = StreamHelper.ReadByte(stream);
			value.VersionRevision.Value = StreamHelper.ReadByte(stream);

			return value;
		}

		public override string ToString()
		{
			return string.Format("ProtocolHeader ({0} {1}-{2}-{3}-{4})", Protocol, ProtocolId, VersionMajor, VersionMinor, VersionRevision);
		}
	}
}
