/*
 * Round-trips AMQP frames through a MemoryStream. A protocol header and six frames are written
 * with FrameReader.WriteFrame, and the raw bytes at the start and the end are checked. The stream
 * is then rewound, and a second FrameReader reads the header and each frame back in the order
 * written until the stream runs out. A theory feeds short malformed byte sequences to a fresh
 * reader and compares the message of the exception each one raises.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Configuration.Amqp;
using Xunit;

namespace Configuration.Tests
{
    public class AmqpTests
    {
        [Fact]
        public void FramesWrittenAreReadBackByFrameReader()
        {
            var stream = new MemoryStream();
            // The FrameReader type also writes. WriteFrame appends at the stream's position, so
            // the protocol header serialized next lands first and the frames follow in call order.
            var writer = new FrameReader(stream);
            new ProtocolHeader().Serialize(stream);

            var start = new ConnectionStartMethod();
            start.PeerProperties.Values.Add(new KeyValuePair<string, FieldValue>("product", new LongStringFieldValue { Value = "monitor" }));
            writer.WriteFrame(start);

            var publish = new BasicPublishMethod();
            publish.Properties.Channel.Value = 1;
            publish.RoutingKey.Value = "q1";
            writer.WriteFrame(publish);

            var body = Encoding.UTF8.GetBytes("{\"volume\":\"V1\",\"path\":\"/dir/ä.txt\"}");
            var header = new ContentHeader();
            header.Properties.Channel.Value = 1;
            header.Payload.Class.Value = Constants.class_basic;
            header.Payload.BodySize.Value = (ulong)body.Length;
            header.Payload.PropertyFlags.High.Value = 0x80 | 0x20; // content-type, headers
            header.Payload.PropertyFlags.Low.Value = 0x40;         // timestamp
            header.Payload.PropertyList.ContentType = new ShortStringField { Value = "application/json" };
            header.Payload.PropertyList.Headers = new TableField();
            header.Payload.PropertyList.Headers.Values.Add(new KeyValuePair<string, FieldValue>("n", new LongIntFieldValue { Value = -5 }));
            header.Payload.PropertyList.Timestamp = new TimeStampField { Value = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc) };
            writer.WriteFrame(header);

            var content = new ContentBody();
            content.Properties.Channel.Value = 1;
            content.Payload.Data = body;
            writer.WriteFrame(content);

            var ack = new BasicAckMethod();
            ack.Tag.Value = 0x0102030405UL;
            writer.WriteFrame(ack);
            writer.WriteFrame(new Heartbeat());

            // Big-endian on the wire: frame type, channel 0, then a 4-byte size.
            var bytes = stream.ToArray();
            // The 13 bytes span the eight header bytes, then the frame type byte, the two channel
            // bytes and the two high bytes of the first frame's size.
            Assert.Equal(new byte[] { 0x41, 0x4D, 0x51, 0x50, 0, 0, 9, 1, 1, 0, 0, 0, 0 }, bytes.Take(13).ToArray());
            Assert.Equal(0xCE, bytes.Last());

            // Rewinding is needed because the writes left Position at the end, and a reader
            // started there would hit end of stream at once.
            stream.Position = 0;
            var reader = new FrameReader(stream);
            Assert.True(reader.ReadProtocolHeader().IsSupported);

            var readStart = Assert.IsType<ConnectionStartMethod>(reader.NextFrame());
            // The test never set these values, so the reader returns ConnectionStartMethod's own
            // defaults, which WriteFrame sent along.
            Assert.Equal(9, readStart.VersionMinor.Value);
            Assert.Equal("AMQPLAIN PLAIN", readStart.Mechanisms.Value);
            Assert.Equal("monitor", readStart.PeerProperties.Values.Single(p => p.Key == "product").Value.ToString());

            var readPublish = Assert.IsType<BasicPublishMethod>(reader.NextFrame());
            Assert.Equal(1, readPublish.Properties.Channel.Value);
            Assert.Equal("q1", readPublish.RoutingKey.Value);

            var readHeader = Assert.IsType<ContentHeader>(reader.NextFrame());
            Assert.Equal((byte)FrameType.Header, readHeader.TypeId.Value);
            Assert.Equal((ulong)body.Length, readHeader.Payload.BodySize.Value);
            var properties = readHeader.Payload.PropertyList;
            Assert.Equal("application/json", properties.ContentType.Value);
            // ContentEncoding and AppId had no flag bit set, so they come back null rather than as
            // empty fields.
            Assert.Null(properties.ContentEncoding);
            // The value is compared through ToString, which checks that the negative sign survives
            // the round trip.
            Assert.Equal("-5", properties.Headers.Values.Single().Value.ToString());
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), properties.Timestamp.Value);
            Assert.Null(properties.AppId);

            var readBody = Assert.IsType<ContentBody>(reader.NextFrame());
            Assert.Equal(body, readBody.Payload.Data);

            // The tag is wider than 32 bits, which checks that the upper bytes of the tag field
            // are both written and read back.
            Assert.Equal(0x0102030405UL, Assert.IsType<BasicAckMethod>(reader.NextFrame()).Tag.Value);
            Assert.IsType<Heartbeat>(reader.NextFrame());
            // Past the last frame, NextFrame throws EndOfStreamException instead of returning
            // null.
            Assert.Throws<EndOfStreamException>(() => reader.NextFrame());
        }

        [Theory]
        [InlineData("48 54 54 50 2F 31 2E 31", "Not AMQP protocol")]                  // "HTTP/1.1" instead of the protocol header
        [InlineData("08 00 00 00 00 00 00 00", "Invalid frame end")]                  // heartbeat without its 0xCE end
        [InlineData("01 00 00 00 00 00 04 00 32 00 0A CE", "Class type 50")]          // queue.declare: not served
        [InlineData("05 00 00 00 00 00 00 CE", "Unexpected frame id 5")]              // unknown frame type
        public void MalformedInputIsRejected(string hex, string error)
        {
            // Turns the space-separated hex into bytes; for example, "08 00" gives { 0x08, 0x00 }.
            var bytes = hex.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray();
            var reader = new FrameReader(new MemoryStream(bytes));

            // Only the HTTP case starts with 0x48, so only that case goes through
            // ReadProtocolHeader, while the others start straight at a frame. ThrowsAny accepts
            // any exception type, and only the message is compared.
            var e = Assert.ThrowsAny<Exception>(() => { if (bytes[0] == 0x48) reader.ReadProtocolHeader(); else reader.NextFrame(); });
            Assert.Equal(error, e.Message);
        }
    }
}
