/*
 * Heartbeat frame. The constructor sets the type from FrameType.Heartbeat and the payload size is
 * always 0. Serializing and parsing handle the frame header followed directly by the end octet,
 * with no payload between.
 */
using System;
using System.IO;

namespace Configuration.Amqp
{
    public class Heartbeat : Frame
    {

        public FrameEnd End { get; private set; } = new FrameEnd();

        public Heartbeat()
        {
            TypeId.Value = (byte)FrameType.Heartbeat;
        }

        public override void Serialize(Stream stream)
        {
            base.Serialize(stream);

            End.Serialize(stream);
        }

        public override void Parse(Stream stream)
        {
            base.Parse(stream);

            End.Parse(stream);
        }

        internal override UInt32 CalculatePayloadSize()
        {
            return 0;
        }

        public override string ToString()
        {
            return "Heartbeat (" + base.ToString() + ")";
        }

    }
}
