namespace Configuration.Amqp
{
    using System.IO;

    public class UIntField : AmqpField
    {
        public uint Value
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
            // Writes the bare value with no tag byte in front, unlike the FieldValue types.
            StreamHelper.WriteUInt32(stream, Value);
        }

        /// <summary>
        /// Parse AMQP data from stream
        /// </summary>
        /// <param name="stream">stream to read data from</param>
        public override void Parse(Stream stream)
        {
            // No tag is read first, so the stream must already sit at this field's value.
            Value = StreamHelper.ReadUInt32(stream);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
