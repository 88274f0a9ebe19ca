namespace Configuration.Amqp
{
    using System.IO;

    public class ULongField : AmqpField
    {
        public ulong Value
        {
            get;
            set;
        }

        /// <summary>
        /// Serialize AMQP data to wire
        /// </summary>
        /// <param name="stream">stream to write data to</param>
        public override void Serialize(Stream stream)
        {
            // Writes the bare 64-bit value with no tag byte, so the reader must expect a ulong
            // here.
            StreamHelper.WriteUInt64(stream, Value);
        }

        /// <summary>
        /// Parse AMQP data from stream
        /// </summary>
        /// <param name="stream">stream to read data from</param>
        public override void Parse(Stream stream)
        {
            // No tag is checked, so the stream must already sit at this value.
            Value = StreamHelper.ReadUInt64(stream);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
