/*
 * Tagged values used inside tables: each value goes on the wire as a one-byte tag followed by its
 * data. The base Serialize writes the tag from GetTag, and each subclass override calls it first
 * and then writes its value. FieldValue.Parse does the reverse: it consumes the tag, picks the
 * subclass whose Tag matches, and lets that subclass's static Parse read only the value bytes.
 * Calling a subclass's Parse directly skips the tag, so it is only correct once the tag has
 * already been read.
 */
using System;
using System.IO;


namespace Configuration.Amqp
{
	public abstract class FieldValue
	{
		public abstract byte GetTag();

		public virtual void Serialize(Stream stream)
		{
			stream.WriteByte(GetTag());
		}

		/// <summary>
		/// Example: a stream holding 'U' and then two bytes yields an SIntFieldValue built from
		/// those two bytes. Tags are compared in a fixed chain and the first match wins.
		/// </summary>
		public static FieldValue Parse(Stream stream)
		{
			byte tag = StreamHelper.ReadByte(stream);

			if (tag == BoolFieldValue.Tag)
			{
				return BoolFieldValue.Parse(stream);
			}
			else if (tag == SSintFieldValue.Tag)
			{
				return SSintFieldValue.Parse(stream);
			}
			else if (tag == SSuintFieldValue.Tag)
			{
				return SSuintFieldValue.Parse(stream);
			}
			else if (tag == SIntFieldValue.Tag)
			{
				return SIntFieldValue.Parse(stream);
			}
			else if (tag == SUintFieldValue.Tag)
			{
				return SUintFieldValue.Parse(stream);
			}
			else if (tag == IntFieldValue.Tag)
			{
				return IntFieldValue.Parse(stream);
			}
			else if (tag == UIntFieldValue.Tag)
			{
				return UIntFieldValue.Parse(stream);
			}
			else if (tag == LongIntFieldValue.Tag)
			{
				return LongIntFieldValue.Parse(stream);
			}
			else if (tag == ULongIntFieldValue.Tag)
			{
				return ULongIntFieldValue.Parse(stream);
			}
			else if (tag == FloatFieldValue.Tag)
			{
				return FloatFieldValue.Parse(stream);
			}
			else if (tag == DoubleFieldValue.Tag)
			{
				return DoubleFieldValue.Parse(stream);
			}
			else if (tag == DecimalFieldValue.Tag)
			{
				return DecimalFieldValue.Parse(stream);
			}
			else if (tag == ShortStringFieldValue.Tag)
			{
				return ShortStringFieldValue.Parse(stream);
			}
			else if (tag == LongStringFieldValue.Tag)
			{
				return LongStringFieldValue.Parse(stream);
			}
			else if (tag == TimeStampFieldValue.Tag)
			{
				return TimeStampFieldValue.Parse(stream);
			}
			else if (tag == ArrayFieldValue.Tag)
			{
				return ArrayFieldValue.Parse(stream);
			}
			else if (tag == TableFieldValue.Tag)
			{
				return TableFieldValue.Parse(stream);
			}
			else if (tag == NoFieldValue.Tag)
			{
				return NoFieldValue.Parse(stream);
			}
			else
			{
				// An unknown tag aborts the whole parse, and the message shows the tag byte as a
				// character.
				throw new Exception("Unexpected tag '" + (char)tag + "'");
			}
		}
	}
	public class SSintFieldValue : FieldValue
	{
		/// <summary>
		/// Tag is a public static field, so changing it changes both what this type emits and what
		/// the dispatcher matches.
		/// </summary>
		public static byte Tag = (byte)'b';

		public sbyte Value
        {
            get;
            set;
        }
		
		public override byte GetTag()
		{
			return Tag;
		}
		/// <summary>
		/// The base call comes first, so the tag precedes the value on the wire.
		/// </summary>
		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);
			
			StreamHelper.WriteSByte(stream, Value);
		}
		
		public static SSintFieldValue Parse(Stream stream)
		{
			// FieldValue.Parse has already consumed the tag, so only the value is read here.
			var fv = new SSintFieldValue();
			
			fv.Value = StreamHelper.ReadSByte(stream);
			
			return fv;
		}
		public override string ToString()
        {
			return Value.ToString();
		}
	}
	public class SSuintFieldValue : FieldValue
	{
		/// <summary>
		/// 'B' marks an unsigned byte value.
		/// </summary>
		public static byte Tag = (byte)'B';
		public byte Value
        {
            get;
            set;
        }
		
		public override byte GetTag()
		{
			return Tag;
		}
		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);
			StreamHelper.WriteByte(stream, Value);
		}
		public static SSuintFieldValue Parse(Stream stream)
		{
			var fv = new SSuintFieldValue();
			
			fv.Value = StreamHelper.ReadByte(stream);
			
			return fv;
		}
		public override string ToString()
        {
			return Value.ToString();
		}
	}
	public class SIntFieldValue : FieldValue
	{
		/// <summary>
		/// 'U' marks a signed 16-bit value in this scheme.
		/// </summary>
		public static byte Tag = (byte)'U';
		
		public Int16 Value
        {
            get;
            set;
        }
		
		public override byte GetTag()
		{
			return Tag;
		}
		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);
			
			StreamHelper.WriteInt16(stream, Value);
		}

		public static SIntFieldValue Parse(Stream stream)
		{
			var fv = new SIntFieldValue();
			
			fv.Value = StreamHelper.ReadInt16(stream);
			
			return fv;
		}
		
		public override string ToString()
        {
			return Value.ToString();
		}
	}


	public class LongIntFieldValue : FieldValue
	{
		/// <summary>
		/// 'L' marks a signed 64-bit value, written and read through StreamHelper's Int64 helpers.
		/// </summary>
		public static byte Tag = (byte)'L';
		
		public Int64 Value
        {
            get;
            set;
        }
		
		public override byte GetTag()
		{
			return Tag;
		}
		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);
			
			StreamHelper.WriteInt64(stream, Value);
		}
		
		public static LongIntFieldValue Parse(Stream stream)
		{
			var fv = new LongIntFieldValue();
			
			fv.Value = StreamHelper.ReadInt64(stream);
			
			return fv;
		}
		
		public override string ToString()
        {
			return Value.ToString();
		}
	}
}
