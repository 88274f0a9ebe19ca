namespace Configuration.Amqp
{
    using System.IO;

    /// <summary>
    /// Represents an uint AMQP fixed-width value
    /// </summary>
    public class UIntFieldValue : FieldValue
    {
        public uint Value
        {
            get;
            set;
        }

        /// <summary>
        /// The same width as the int type, and only this tag tells them apart.
        /// </summary>
        public static byte Tag = 0x69;

        #region FieldValue Members

        /// <summary>
        /// Return the constructor tag of this type
        /// </summary>
        public override byte GetTag()
        {
            return Tag;
        }

        /// <summary>
        /// Serialize this object to a stream
        /// </summary>
        /// <param name="stream">Stream to write the serialized bytes</param>
        public override void Serialize(Stream stream)
        {
            // The base output must precede the value, since Parse starts after the tag.
            base.Serialize(stream);

            // Must pair with ReadUInt32 in Parse. Reading it as Int32 would turn values above
            // 2147483647 negative.
            StreamHelper.WriteUInt32(stream, Value);
        }

        #endregion

        /// <summary>
        /// Parse an AMQP fixed-width 4-byte type from a stream
        /// </summary>
        /// <param name="stream">Stream to read bytes</param>
        /// <returns>Parsed value</returns>
        public static UIntFieldValue Parse(Stream stream)
        {
            // tag byte is already read.
            return new UIntFieldValue { Value = StreamHelper.ReadUInt32(stream) };
        }

        public override string ToString()
        {
            // Decimal digits with no sign, from 0 up to 4294967295.
            return Value.ToString();
        }
    }
}
