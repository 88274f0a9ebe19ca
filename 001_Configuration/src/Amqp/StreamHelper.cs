/*
 * Converts between protocol wire values and .NET values over a Stream, with a few readers that
 * decode straight from a byte buffer. Every multi-byte integer goes through ReadBigEndian or
 * WriteBigEndian, which handle one octet at a time, most significant first. The signed, float and
 * double variants reuse those helpers and only reinterpret the same bits. Every stream read ends
 * in ReadByte or ReadBytes, which throw EndOfStreamException instead of returning a partial value.
 * Because strings carry length prefixes, a reader must call these methods in the same order the
 * writer used.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Configuration.Amqp
{
	/// <summary>
	/// Reads and writes the wire types of the protocol. Every number travels in network (big-endian)
	/// byte order; strings are UTF-8 behind a length prefix.
	/// </summary>
	public static class StreamHelper
	{
		//
		// From a buffer (the frame header is decoded in place)
		//

		public static byte ReadByte(byte[] buffer, int offset)
		{
			return buffer[offset];
		}

		public static ushort ReadUInt16(byte[] buffer, int offset)
		{
			// There is no bounds check, so offset + 1 must lie inside the buffer. For example, the
			// octets 0x01, 0x02 give 0x0102 = 258.
			return (ushort)((buffer[offset] << 8) | buffer[offset + 1]);
		}

		public static uint ReadUInt32(byte[] buffer, int offset)
		{
			// Each octet is widened to uint before shifting, so the value is assembled as
			// unsigned: 0x80, 0x00, 0x00, 0x01 gives 2147483649.
			return ((uint)buffer[offset] << 24) | ((uint)buffer[offset + 1] << 16) | ((uint)buffer[offset + 2] << 8) | buffer[offset + 3];
		}

		//
		// Octets
		//

		public static byte ReadByte(Stream stream)
		{
			var value = stream.ReadByte();
			// Stream.ReadByte returns -1 at the end of the stream, and that is turned into an
			// exception.
			if (value < 0)
				throw new EndOfStreamException();

			return (byte)value;
		}

		public static void WriteByte(Stream stream, byte value)
		{
			stream.WriteByte(value);
		}

		public static sbyte ReadSByte(Stream stream)
		{
			// This reinterprets the octet as two's complement, so 0xFF reads as -1.
			return (sbyte)ReadByte(stream);
		}

		public static void WriteSByte(Stream stream, sbyte value)
		{
			stream.WriteByte((byte)value);
		}

		public static bool ReadBool(Stream stream)
		{
			// Any nonzero octet reads as true, while WriteBool only ever emits 0 or 1.
			return ReadByte(stream) != 0;
		}

		public static void WriteBool(Stream stream, bool value)
		{
			stream.WriteByte(value ? (byte)1 : (byte)0);
		}

		//
		// Integers
		//

		public static short ReadInt16(Stream stream)
		{
			// The 16 bits are reinterpreted, not range-checked, so 0xFFFE reads as -2.
			return (short)ReadUInt16(stream);
		}

		public static void WriteInt16(Stream stream, short value)
		{
			WriteUInt16(stream, (ushort)value);
		}

		public static ushort ReadUInt16(Stream stream)
		{
			return (ushort)ReadBigEndian(stream, 2);
		}

		public static void WriteUInt16(Stream stream, ushort value)
		{
			WriteBigEndian(stream, value, 2);
		}

		public static int ReadInt32(Stream stream)
		{
			return (int)ReadUInt32(stream);
		}

		public static void WriteInt32(Stream stream, int value)
		{
			WriteUInt32(stream, (uint)value);
		}

		public static uint ReadUInt32(Stream stream)
		{
			return (uint)ReadBigEndian(stream, 4);
		}

		public static void WriteUInt32(Stream stream, uint value)
		{
			WriteBigEndian(stream, value, 4);
		}

		public static long ReadInt64(Stream stream)
		{
			return (long)ReadUInt64(stream);
		}

		public static void WriteInt64(Stream stream, long value)
		{
			WriteUInt64(stream, (ulong)value);
		}

		public static ulong ReadUInt64(Stream stream)
		{
			return ReadBigEndian(stream, 8);
		}

		public static void WriteUInt64(Stream stream, ulong value)
		{
			WriteBigEndian(stream, value, 8);
		}

		//
		// Floating point (IEEE 754, big-endian like the integers)
		//

		public static float ReadFloat(Stream stream)
		{
			// GetBytes and ToSingle both use machine byte order, so this pair only reinterprets
			// the 32 already-decoded bits whatever the host's endianness.
			return BitConverter.ToSingle(BitConverter.GetBytes(ReadUInt32(stream)), 0);
		}

		public static void WriteFloat(Stream stream, float value)
		{
			WriteUInt32(stream, BitConverter.ToUInt32(BitConverter.GetBytes(value), 0));
		}

		public static double ReadDouble(Stream stream)
		{
			return BitConverter.Int64BitsToDouble(ReadInt64(stream));
		}

		public static void WriteDouble(Stream stream, double value)
		{
			WriteInt64(stream, BitConverter.DoubleToInt64Bits(value));
		}

		//
		// Strings
		//

		/// <summary>
		/// One length octet, then up to 255 bytes of UTF-8; no terminator.
		/// </summary>
		public static string ReadShortString(Stream stream)
		{
			// A zero length gives an empty string, because ReadBytes with a count of 0 reads
			// nothing.
			var length = ReadByte(stream);

			return Encoding.UTF8.GetString(ReadBytes(stream, length));
		}

		public static void WriteShortString(Stream stream, string value)
		{
			var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
			// The 255 limit counts UTF-8 bytes, not characters, and a null string is written as an
			// empty one.
			if (bytes.Length > byte.MaxValue)
				throw new ArgumentException("Short string is longer than 255 bytes", "value");

			stream.WriteByte((byte)bytes.Length);
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// A 32-bit length, then that many bytes.
		/// </summary>
		public static string ReadLongString(Stream stream)
		{
			var length = ReadUInt32(stream);

			return Encoding.UTF8.GetString(ReadBytes(stream, (int)length));
		}

		public static void WriteLongString(Stream stream, string value)
		{
			var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);

			WriteUInt32(stream, (uint)bytes.Length);
			stream.Write(bytes, 0, bytes.Length);
		}

		//
		// Time stamps: 64-bit POSIX time, seconds since 1970-01-01 UTC
		//

		public static DateTime ReadPosixTime(Stream stream)
		{
			return PosixEpoch.AddSeconds(ReadUInt64(stream));
		}

		public static void WritePosixTime(Stream stream, DateTime value)
		{
			// The value is converted to UTC first, and the cast drops any fraction, so 1.9 seconds
			// after the epoch is written as 1.
			WriteUInt64(stream, (ulong)(value.ToUniversalTime() - PosixEpoch).TotalSeconds);
		}

		//
		// Bits: consecutive bit arguments share one octet, the first in the lowest bit
		//

		public static BitArray ReadBits(Stream stream)
		{
			return new BitArray(new[] { ReadByte(stream) });
		}

		public static void WriteBits(Stream stream, params bool[] values)
		{
			// All values share one octet, which is why at most 8 are allowed.
			if (values.Length > 8)
				throw new ArgumentException("More than 8 bits in one octet", "values");

			byte octet = 0;
			for (var i = 0; i < values.Length; ++i)
			{
				if (values[i])
					octet |= (byte)(1 << i);
			}

			stream.WriteByte(octet);
		}

		//
		// Implementation
		//

		private static readonly DateTime PosixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private static byte[] ReadBytes(Stream stream, int count)
		{
			var bytes = new byte[count];
			var total = 0;
			while (total < count)
			{
				// Stream.Read may return fewer bytes than requested, so this loops until count
				// bytes arrive; a return of 0 means the stream ended early.
				var read = stream.Read(bytes, total, count - total);
				if (read <= 0)
					throw new EndOfStreamException();

				total += read;
			}

			return bytes;
		}

		private static ulong ReadBigEndian(Stream stream, int size)
		{
			ulong value = 0;
			for (var i = 0; i < size; ++i)
			{
				// For example, with size 2 and input octets 0x01, 0x02, value becomes 0x01 and
				// then 0x0102.
				value = (value << 8) | ReadByte(stream);
			}

			return value;
		}

		private static void WriteBigEndian(Stream stream, ulong value, int size)
		{
			for (var i = size - 1; i >= 0; --i)
			{
				// Octets are written most significant first, and the cast keeps only the low 8
				// bits of each shift: 258 with size 2 writes 0x01, 0x02, and bits above size
				// octets are dropped.
				stream.WriteByte((byte)(value >> (8 * i)));
			}
		}
	}
}
