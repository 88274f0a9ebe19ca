/*
 * Serializes a ping message with protobuf-net under a base-128 length prefix and reads it back,
 * checking the envelope's type and sequence, the nested ping fields, and which optional parts
 * survive the trip.
 */
using System.IO;
using guard.datasource;
using ProtoBuf;
using Xunit;

namespace Installer.Tests
{
    /// <summary>The guard.datasource contracts go over the wire with protobuf-net.</summary>
    public class GuardMessageTests
    {
        public GuardMessageTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void APingEnvelopeRoundTrips()
        {
            Guard_ds_message message = new Guard_ds_message();
            message.type = Guard_ds_message.Type.PING;
            message.ping = new Ping { timestamp = new Timestamp { unix_time = 1700000000, usec = 5 }, client_identifier = "vm:FAM-NAS", current_master = "appliance", current_master_ip = 0x0100007F };
            message.exception = new Exception();
            message.sequence = 7;

            MemoryStream stream = new MemoryStream();
            Serializer.SerializeWithLengthPrefix(stream, message, PrefixStyle.Base128);
            // The stream is rewound before reading; the length prefix lets the reader stop at the
            // end of this one message.
            stream.Position = 0;
            Guard_ds_message back = Serializer.DeserializeWithLengthPrefix<Guard_ds_message>(stream, PrefixStyle.Base128);

            Assert.Equal(Guard_ds_message.Type.PING, back.type);
            Assert.Equal(7u, back.sequence);
            Assert.Equal("vm:FAM-NAS", back.ping.client_identifier);
            Assert.Equal(0x0100007Fu, back.ping.current_master_ip);
            Assert.Equal(5u, back.ping.timestamp.usec);
            // The empty exception part still comes back non-null, while handshake, never set,
            // stays null.
            Assert.NotNull(back.exception);
            Assert.Null(back.handshake);
        }
    }
}
