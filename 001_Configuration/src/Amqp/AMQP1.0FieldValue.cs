/*
 * Defines the tagged field value kinds: decimal, short and long string, array, timestamp, nested
 * table and an empty value. Each type reports a one-byte tag through GetTag. In Serialize, each
 * type calls base.Serialize before writing its own body through StreamHelper or the wrapped field.
 * The static Parse methods read only the body and no tag, so a caller must already have consumed
 * the tag and picked the type from it. ArrayFieldValue and TableFieldValue hold further values, so
 * reading and writing recurse through FieldValue.Parse and each element's Serialize.
 */
using System;
using System.IO;

namespace Configuration.Amqp
{
    public class DecimalFieldValue : FieldValue
    {

        /// <summary>
        /// GetTag returns this static value, so every DecimalFieldValue reports the same tag.
        /// </summary>
        public static byte Tag = 0x44;

        public override byte GetTag()
        {
            return Tag;
        }

        public byte Scale { get; set; }

        public UInt32 Value { get; set; }

        public override void Serialize(System.IO.Stream stream)
        {
            base.Serialize(stream);

            // Scale is written before Value, the same order Parse reads them in; changing one
            // order without the other breaks the round trip.
            StreamHelper.WriteByte(stream, Scale);
            StreamHelper.WriteUInt32(stream, Value);
        }

        public static DecimalFieldValue Parse(System.IO.Stream stream)
        {
            return new DecimalFieldValue()
            {
                Scale = StreamHelper.ReadByte(stream),
                Value = StreamHelper.ReadUInt32(stream)
            };
        }

        /// <summary>
        /// Prints the scale, a dot and the raw value, so Scale 2 with Value 1234 gives "2.1234".
        /// </summary>
        public override string ToString()
        {
            return Scale.ToString() + "." + Value.ToString();
        }

    }

    public class ShortStringFieldValue : FieldValue
    {

        public static byte Tag = 0x73;

        public override byte GetTag()
        {
            return Tag;
        }

        public string Value { get; set; }

        public override void Serialize(System.IO.Stream stream)
        {
            base.Serialize(stream);

            StreamHelper.WriteShortString(stream, Value);
        }

        public static ShortStringFieldValue Parse(System.IO.Stream stream)
        {
            return new ShortStringFieldValue()
            {
                Value = StreamHelper.ReadShortString(stream)
            };
        }

        public override string ToString()
        {
            // A null Value makes this throw NullReferenceException.
            return Value.ToString();
        }

    }

    public class LongStringFieldValue : FieldValue
    {

        public static byte Tag = 0x53;

        public override byte GetTag()
        {
            return Tag;
        }

        public string Value { get; set; }

        public override void Serialize(System.IO.Stream stream)
        {
            base.Serialize(stream);

            StreamHelper.WriteLongString(stream, Value);
        }

        public static LongStringFieldValue Parse(System.IO.Stream stream)
        {
            return new LongStringFieldValue()
            {
                Value = StreamHelper.ReadLongString(stream)
            };
        }

        public override string ToString()
        {
            return Value.ToString();
        }

    }

    /// <summary>
    /// Serialize writes the tag, a 32-bit element count and then each tagged element, matching
    /// what Parse reads.
    /// </summary>
    public class ArrayFieldValue : FieldValue
    {

        public static byte Tag = 0x41;

        public override byte GetTag()
        {
            return Tag;
        }

        /// <summary>
        /// Starts as an empty list, so a new array serializes as the base output followed by a zero
        /// count.
        /// </summary>
        public System.Collections.Generic.List<FieldValue> Value { get; set; } = new System.Collections.Generic.List<FieldValue>();

        public override void Serialize(System.IO.Stream stream)
        {
            base.Serialize(stream);

            // The count is the list size cast to UInt32 and is written before any element, so
            // Parse knows how many values to read.
            StreamHelper.WriteUInt32(stream, (UInt32)Value.Count);
            foreach (var item in Value)
            {
                item.Serialize(stream);
            }
        }

        public static ArrayFieldValue Parse(System.IO.Stream stream)
        {
            var value = new ArrayFieldValue();

            var size = StreamHelper.ReadUInt32(stream);
            // A count of 0 skips the loop and returns an empty list; each element goes through
            // FieldValue.Parse rather than a specific type's Parse, since elements can be of any
            // kind.
            for (var i = 0; i < size; ++i)
            {
                value.Value.Add(FieldValue.Parse(stream));
            }

            return value;
        }

        public override string ToString()
        {
            // Joins each element's ToString with ", "; an empty array gives an empty string.
            return string.Join(", ", Value);
        }

    }

    public class TimeStampFieldValue : FieldValue
    {

        public static byte Tag = 0x54;

        public override byte GetTag()
        {
            return Tag;
        }

        public DateTime Value { get; set; }

        public override void Serialize(System.IO.Stream stream)
        {
            base.Serialize(stream);

            StreamHelper.WritePosixTime(stream, Value);
        }

        public static TimeStampFieldValue Parse(Stream stream)
        {
            return new TimeStampFieldValue()
            {
                Value = StreamHelper.ReadPosixTime(stream)
            };
        }

        public override string ToString()
        {
            return Value.ToString();
        }

    }

    public class TableFieldValue : FieldValue
    {

        public static byte Tag = 0x46;

        public override byte GetTag()
        {
            return Tag;
        }

        /// <summary>
        /// Starts as an empty TableField, which Parse fills in place rather than replacing.
        /// </summary>
        public TableField Value { get; set; } = new TableField();

        public override void Serialize(Stream stream)
        {
            base.Serialize(stream);

            Value.Serialize(stream);
        }

        public static TableFieldValue Parse(Stream stream)
        {
            var value = new TableFieldValue();

            value.Value.Parse(stream);

            return value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

    }

    public class NoFieldValue : FieldValue
    {

        public static byte Tag = 0x56;

        public override byte GetTag()
        {
            return Tag;
        }

        /// <summary>
        /// Writes only what base.Serialize writes; there is no body, and Parse consumes nothing
        /// from the stream.
        /// </summary>
        public override void Serialize(System.IO.Stream stream)
        {
            base.Serialize(stream);
        }

        public static NoFieldValue Parse(System.IO.Stream stream)
        {
            return new NoFieldValue();
        }
    }
}
