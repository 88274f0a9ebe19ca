/*
 * Base frame that writes a type octet followed by channel and payload size, and reads them back in
 * the same order; subclasses append their payload and the frame end.
 */
using System;
using System.IO;

namespace Configuration.Amqp
{
    /// <summary>
    /// https://www.rabbitmq.com/resources/specs/amqp0-9-1.pdf
    /// </summary>
    public class Frame
    {

        public OctetField TypeId { get; internal set; } = new OctetField()
        {
            Value = 1
        };

        public FrameProperties Properties { get; internal set; } = new FrameProperties();

        public virtual void Serialize(Stream stream)
        {
            TypeId.Serialize(stream);

            // PayloadSize is recomputed from CalculatePayloadSize on every Serialize, overwriting
            // any value set before; the base returns 0, so subclasses with a payload override it.
            Properties.PayloadSize.Value = CalculatePayloadSize();
            Properties.Serialize(stream);
        }

        public virtual void Parse(Stream stream)
        {
            TypeId.Parse(stream);

            Properties.Parse(stream);
        }

        internal virtual UInt32 CalculatePayloadSize()
        {
            return 0;
        }

        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("Frame (");
            builder.AppendFormat("Type: {0}; ", TypeId);
            builder.AppendFormat("Properties: {0}; ", Properties);
            builder.Append(")");

            return builder.ToString();
        }

    }
}
