/*
 * Method frame laid out as frame header, class and method ids, arguments, then the end octet.
 * Serialize and Parse follow that order, and subclasses fill in the argument hooks.
 */
using System;
using System.IO;

namespace Configuration.Amqp
{
    public class Method : Frame
    {

        public MethodPayload Payload { get; internal set; } = new MethodPayload();

        public FrameEnd End { get; internal set; } = new FrameEnd();

        public override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            Payload.Serialize(stream);

            SerializeArguments(stream);

            End.Serialize(stream);
        }

        public override void Parse(System.IO.Stream stream)
        {
            base.Parse(stream);

            // Checked after the header is read but before the payload, so a non-method frame fails
            // here without consuming further bytes.
            if (TypeId.Value != 0x01)
            {
                throw new Exception("Invalid method frame type id " + TypeId.Value);
            }

            Payload.Parse(stream);

            ParseArguments(stream, Properties.PayloadSize.Value);

            End.Parse(stream);
        }

        /// <summary>
        /// Empty by default, so a method without arguments writes and reads nothing between the ids
        /// and the end octet; ParseArguments gets the header's payload size unchanged.
        /// </summary>
        internal virtual void SerializeArguments(Stream stream)
        {
        }

        internal virtual void ParseArguments(Stream stream, UInt32 size)
        {
        }

        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("Method (");
            builder.AppendFormat("Frame: {0}; ", base.ToString());
            builder.AppendFormat("Payload: {0}; ", Payload);
            builder.Append(")");

            return builder.ToString();
        }

    }
}
