/*
 * Holds an unsigned 64-bit field value; Serialize appends it to the base class output and Parse
 * reads it back with StreamHelper.
 */
using System.IO;

namespace Configuration.Amqp
{
    public class ULongIntFieldValue : FieldValue
    {
        public static byte Tag = 0x6c;

        public ulong Value { get; set; }

        public override byte GetTag()
        {
            return ULongIntFieldValue.Tag;
        }

        public override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            StreamHelper.WriteUInt64(stream, this.Value);
        }

        /// <summary>
        /// Consumes only the value's bytes; the tag, if present in the stream, is not read here.
        /// </summary>
        public static ULongIntFieldValue Parse(Stream stream)
        {
            return new ULongIntFieldValue { Value = StreamHelper.ReadUInt64(stream) };
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
