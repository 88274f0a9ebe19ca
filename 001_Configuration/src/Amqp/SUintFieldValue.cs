namespace Configuration.Amqp
{
    using System.IO;

    /// <summary>
    /// Represents an ushort AMQP fixed-width value
    /// </summary>
    public class SUintFieldValue : FieldValue
    {
        public ushort Value
        {
            get;
            set;
        }

        /// <summary>
        /// This tag is distinct from the bool, int and uint tags, so a reader can tell the types
        /// apart.
        /// </summary>
        public static byte Tag = 0x75;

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
            // The base output must precede the value bytes, because Parse assumes the tag is
            // already consumed.
            base.Serialize(stream);

            // The range is 0 to 65535, and Parse reads it back with the matching 16-bit reader.
            StreamHelper.WriteUInt16(stream, Value);
        }

        #endregion

        /// <summary>
        /// Parse an AMQP fixed-width 2-byte type from a stream
        /// </summary>
        /// <param name="stream">Stream to read bytes</param>
        /// <returns>Parsed value</returns>
        public static SUintFieldValue Parse(Stream stream)
        {
            // tag byte is already read.
            return new SUintFieldValue { Value = StreamHelper.ReadUInt16(stream) };
        }

        public override string ToString()
        {
            // Plain decimal digits, for example 65535.
            return Value.ToString();
        }
    }
}
