namespace Configuration.Amqp
{
    using System.IO;

    /// <summary>
    /// Represents an int AMQP fixed-width value
    /// </summary>
    public class IntFieldValue : FieldValue
    {
        public int Value
        {
            get;
            set;
        }

        /// <summary>
        /// Differs from the uint tag, so a signed and an unsigned 4-byte value are told apart on
        /// the wire.
        /// </summary>
        public static byte Tag = 0x49;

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
            // Tag first, then value; Parse assumes the tag byte is already consumed.
            base.Serialize(stream);

            // Paired with ReadInt32 in Parse, so -1 reads back as -1 rather than 4294967295.
            StreamHelper.WriteInt32(stream, Value);
        }

        #endregion

        /// <summary>
        /// Parse an AMQP fixed-width 4-byte type from a stream
        /// </summary>
        /// <param name="stream">Stream to read bytes</param>
        /// <returns>Parsed value</returns>
        public static IntFieldValue Parse(Stream stream)
        {
            // tag byte is already read.
            return new IntFieldValue { Value = StreamHelper.ReadInt32(stream) };
        }

        public override string ToString()
        {
            // Uses the current culture, so the negative sign can differ between machines.
            return Value.ToString();
        }
    }
}
