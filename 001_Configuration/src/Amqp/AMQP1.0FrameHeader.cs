/*
 * Holds a type octet defaulting to 0x03 and frame properties, with no reading or writing code.
 */
namespace Configuration.Amqp
{
    public class FrameHeader
    {

        public OctetField TypeId { get; private set; } = new OctetField()
        {
            Value = 0x03
        };

        public FrameProperties FrameProperties { get; private set; } = new FrameProperties();

    }
}
