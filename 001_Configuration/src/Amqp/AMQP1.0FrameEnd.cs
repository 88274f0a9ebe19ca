/*
 * Writes the closing 0xCE octet of a frame; when parsing, it reads one octet and throws unless it
 * equals that value.
 */
using System;
using System.IO;

namespace Configuration.Amqp
{
    public class FrameEnd
    {

        public OctetField Tag { get; private set; } = new OctetField()
        {
            Value = 0xCE
        };

        public void Serialize(Stream stream)
        {
            Tag.Serialize(stream);
        }

        public void Parse(Stream stream)
        {
            // The octet is read into a temporary, so parsing never changes Tag itself.
            var value = new OctetField();
            value.Parse(stream);

            if (value.Value != Tag.Value)
            {
                throw new Exception("Invalid frame end");
            }
        }

    }
}
