namespace Configuration.Amqp
{
    using System.IO;

    /// <summary>
    /// Represents a boolean AMQP fixed-width value
    /// </summary>
    public class BoolFieldValue : FieldValue
    {
        public bool Value
        {
            get;
            set;
        }

        /// <summary>
        /// GetTag returns this static value, so every instance of the type carries the same
        /// constructor tag.
        /// </summary>
        public static byte Tag = 0x74;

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
            // The base output comes before the value. Parse runs after the tag byte has been
            // consumed and reads only the value, so this order must hold.
            base.Serialize(stream);

            StreamHelper.WriteBool(stream, Value);
        }

        #endregion

        /// <summary>
        /// Parse an AMQP boolean value from a stream
        /// </summary>
        /// <param name="stream">Stream to read bytes</param>
        /// <returns>Parsed value</returns>
        public static BoolFieldValue Parse(Stream stream)
        {
            // tag byte is already read.
            return new BoolFieldValue { Value = StreamHelper.ReadBool(stream) };
        }

        /// <summary>
        /// Gives "True" or "False", not the wire byte.
        /// </summary>
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
