/*
 * Holds a double field value; Serialize writes the base class output followed by the number, and
 * Parse rebuilds an instance from it.
 */
using System.IO;

namespace Configuration.Amqp
{
    public class DoubleFieldValue : FieldValue
    {
        public static byte Tag = 0x64;

        public double Value { get; set; }

        public override byte GetTag()
        {
            return DoubleFieldValue.Tag;
        }

        public override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            StreamHelper.WriteDouble(stream, this.Value);
        }

        /// <summary>
        /// Reads only the number, so any tag before it must already be consumed.
        /// </summary>
        public static DoubleFieldValue Parse(Stream stream)
        {
            return new DoubleFieldValue { Value = StreamHelper.ReadDouble(stream) };
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
