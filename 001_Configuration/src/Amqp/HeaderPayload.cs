/*
 * Content header payload, written as class, weight, body size, property flags and property list,
 * and read back in that order.
 */
using System;
using System.IO;

namespace Configuration.Amqp
{
    public class HeaderPayload
    {

        public UShortField Class { get; private set; } = new UShortField();

        public UShortField Weight { get; private set; } = new UShortField();

        public ULongField BodySize { get; private set; } = new ULongField();

        public PropertyFlags PropertyFlags { get; private set; } = new PropertyFlags();

        public PropertyList PropertyList { get; private set; } = new PropertyList();

        public void Serialize(Stream stream)
        {
            Class.Serialize(stream);
            Weight.Serialize(stream);
            BodySize.Serialize(stream);
            PropertyFlags.Serialize(stream);
            PropertyList.Serialize(stream);
        }

        /// <summary>
        /// Finds the byte length by serializing into a scratch MemoryStream and returning its final
        /// position.
        /// </summary>
        public UInt32 CalculateSize()
        {
            using (var stream = new MemoryStream())
            {
                Serialize(stream);

                return (UInt32)stream.Position;
            }
        }

        public void Parse(Stream stream, UInt32 size)
        {
            var start_position = stream.Position;

            Class.Parse(stream);

            Weight.Parse(stream);

            // Weight must be 0; any other value throws before the body size is read.
            if (Weight.Value != 0)
            {
                throw new Exception("Invalid content weight");
            }

            BodySize.Parse(stream);

            PropertyFlags.Parse(stream);

            var start = stream.Position;

            // The high and low flag values just parsed are passed on, so the property list is read
            // according to those flags.
            PropertyList.Parse(stream, PropertyFlags.High.Value, PropertyFlags.Low.Value);
        }

    }
}
