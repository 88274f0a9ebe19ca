/*
 * Holds the channel and payload size of a frame. Both are written and read in the same order,
 * channel first, then payload size. Swapping either order alone would misalign every later field.
 */
using System.IO;

namespace Configuration.Amqp
{
    public class FrameProperties
    {

        public UShortField Channel { get; set; } = new UShortField();

        public UIntField PayloadSize { get; set; } = new UIntField();

        public void Serialize(Stream stream)
        {
            Channel.Serialize(stream);
            PayloadSize.Serialize(stream);
        }

        public void Parse(Stream stream)
        {
            Channel.Parse(stream);
            PayloadSize.Parse(stream);
        }

        public override string ToString()
        {
            return "Channel: " + Channel + "; PayloadSize: " + PayloadSize;
        }

    }
}
