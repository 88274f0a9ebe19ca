/*
 * Holds a float field value, written after the base class output and read back by Parse using
 * StreamHelper's float helpers.
 */
using System.IO;

namespace Configuration.Amqp
{
    public class FloatFieldValue : FieldValue
    {
        public static byte Tag = 0x66;

        public float Value { get; set; }

        public override byte GetTag()
        {
            return FloatFieldValue.Tag;
        }

        public override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            StreamHelper.WriteFloat(stream, this.Value);
        }

        public static FloatFieldValue Parse(Stream stream)
        {
            return new FloatFieldValue { Value = StreamHelper.ReadFloat(stream) };
        }

        /// <summary>
        /// Formats with the current culture, so the decimal separator can vary between machines.
        /// </summary>
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
