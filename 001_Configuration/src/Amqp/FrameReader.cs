/*
 * Reads and writes AMQP frames on one stream. WriteFrame serializes a frame into memory and writes
 * it in one call. ReadProtocolHeader reads the fixed 8-byte header, and NextFrame reads a 7-byte
 * frame header, the payload and the end octet into a local buffer. CreateFrame then parses that
 * buffer through a MemoryStream: it reads the generic frame fields, dispatches on frame type and,
 * for method frames, on class and method id. The concrete frame then reads its arguments and end
 * octet from the same stream. Unknown ids raise exceptions rather than being skipped.
 */
using NLog;
using System;
using System.IO;
using System.Net.Sockets;

namespace Configuration.Amqp
{
    public class FrameReader
    {
        /// <summary>
        /// Shared by every reader; WriteFrame and NextFrame log each frame at Trace level.
        /// </summary>
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used for both reading and writing; it is never disposed here.
        /// </summary>
        private Stream input;

        public FrameReader(Stream stream)
        {
            input = stream;
        }

        public void WriteFrame(Frame value)
		{
            Log.Trace("Write: {0}", value);

            // The frame is built completely in memory first, so the underlying stream gets it in a
            // single Write followed by Flush rather than piece by piece from each field.
            using (var data = new MemoryStream())
            {
                value.Serialize(data);

                // After serializing, Position equals the number of bytes written, so exactly the
                // frame's bytes are copied out.
                input.Write(data.ToArray(), 0, (int)data.Position);
                input.Flush();
            }
        }

        public ProtocolHeader ReadProtocolHeader()
        {
            // The protocol header has a fixed length of 8 bytes; nothing beyond it is read here.
            const int length = 8;

			const int buffer_size = 128 * 1024;

            var size = 0;

            var buffer = new byte[buffer_size];

            var total = 0;
			// Read can return fewer bytes than asked, so the loop keeps reading into the next free
			// slot until all 8 are in; a return of 0 means the stream ended and becomes
			// EndOfStreamException.
			while (total < length)
            {
                var read = input.Read(buffer, total, length - total);
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }
                total += read;
            }

            size += length;

            // The first four bytes must match the fixed protocol signature; the remaining four are
            // left to ProtocolHeader.Parse.
            if (buffer[0] != 0x41 || buffer[1] != 0x4D || buffer[2] != 0x51 || buffer[3] != 0x50)
            {
                throw new Exception("Not AMQP protocol");
            }
			
            return CreateHeader(buffer, size);
        }

		public Frame NextFrame()
        {
			// Wraps the whole read so that I/O failures, including EndOfStreamException, which
			// derives from IOException, pass through the catch below.
			try
			{
				// Seven bytes: one type octet, a two-byte channel and a four-byte payload size,
				// read below at offsets 0, 1 and 3.
				const int length = 7;

				const int buffer_size = 128 * 1024;

				var size = 0;

				var buffer = new byte[buffer_size];

				var total = 0;
				// Same partial-read loop as for the protocol header, filling bytes 0 to 6.
				while (total < length)
				{
					var read = input.Read(buffer, total, length - total);
					if (read <= 0)
					{
						throw new EndOfStreamException();
					}
					total += read;
				}

				size += length;

				// The header fields are decoded here only to size the rest of the read;
				// CreateFrame parses them again from the buffer.
				var type = StreamHelper.ReadByte(buffer, 0);
				var channel = StreamHelper.ReadUInt16(buffer, 1);
				var payload_size = StreamHelper.ReadUInt32(buffer, 3);

				// The payload and the end octet must fit after the header in the fixed buffer. A
				// 131064-byte payload plus the end octet fills the 131072-byte buffer exactly, and
				// 131065 or more throws before any payload is read.
				if (payload_size >= buffer_size - length)
				{
					throw new Exception("Frame payload too large " + payload_size);
				}

				total = 0;
				// One extra byte is read so the frame-end octet arrives in the same buffer; for a
				// 12-byte payload this loop reads 13 bytes.
				payload_size++;

				while (total < payload_size)
				{
					// Payload bytes go right after the 7 header bytes, at offset 7 plus whatever
					// has already arrived.
					var read = input.Read(buffer, length + total, (int)(payload_size - total));
					if (read <= 0)
					{
						throw new EndOfStreamException();
					}
					total += read;
				}

				// size now covers header, payload and end octet, e.g. 7 + 13 = 20 for a 12-byte
				// payload, and bounds the MemoryStream that CreateFrame parses.
				size += (int)payload_size;

				var value = CreateFrame(buffer, size);

				Log.Trace("Read: {0}", value.ToString());

				return value;
			}
			catch (IOException e)
			{
				// A socket error surfaces as the inner exception of an IOException. An interrupted
				// socket is logged at Info and the SocketException itself is thrown, so callers
				// see it instead of the IOException wrapper.
				var socketException = e.InnerException as SocketException;

				if (socketException != null)
				{
					if (socketException.SocketErrorCode == SocketError.Interrupted)
					{
						Log.Info("AMQP reader has been interrupted");
                        throw socketException;
					}
				}

				// Any other IOException, including EndOfStreamException, is rethrown unchanged.
				throw;
			}
        }

        private ProtocolHeader CreateHeader(byte[] buffer, int size)
        {
            // The MemoryStream covers only the first size bytes, so parsing past them hits the end
            // of the stream instead of unused buffer space.
            using (var stream = new MemoryStream(buffer, 0, size))
            {
                return ProtocolHeader.Parse(stream);
            }
        }

        private Frame CreateFrame(byte[] buffer, int size)
        {
            using (var stream = new MemoryStream(buffer, 0, size))
            {
                // A plain Frame reads the type octet, channel and payload size first. Its TypeId
                // and Properties are then handed to the concrete frame, which continues from the
                // same stream position.
                var frame = new Frame();

                frame.Parse(stream);

                // Type 1 is a method, 2 a content header, 3 a content body and 8 a heartbeat; any
                // other type throws.
                switch (frame.TypeId.Value)
                {
                    case 0x01: return CreateMethodFrame(stream, frame.TypeId, frame.Properties);
                    case 0x02: return CreateContentHeaderFrame(stream, frame.TypeId, frame.Properties);
                    case 0x03: return CreateContentBodyFrame(stream, frame.TypeId, frame.Properties);
                    case 0x08: return CreateHearbeatFrame(stream, frame.TypeId, frame.Properties);
                    default: throw new Exception("Unexpected frame id " + frame.TypeId.Value);
                }
            }
        }

        /// <summary>
        /// A heartbeat has no payload to read, so the end octet is expected directly after the
        /// header. With a nonzero payload size, the first payload byte is read as the end octet and
        /// throws unless it is 0xCE.
        /// </summary>
        private Frame CreateHearbeatFrame(MemoryStream stream, OctetField typeId, FrameProperties properties)
        {
            var value = new Heartbeat()
            {
                TypeId = typeId,
                Properties = properties
            };

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateContentBodyFrame(MemoryStream stream, OctetField typeId, FrameProperties properties)
        {
            var value = new ContentBody()
            {
                TypeId = typeId,
                Properties = properties
            };

            // The payload parser gets the payload size from the header, and the end octet is
            // checked only after it. The payload must consume exactly its own bytes for that check
            // to see the 0xCE octet.
            value.Payload.Parse(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateContentHeaderFrame(MemoryStream stream, OctetField typeId, FrameProperties properties)
        {
            var value = new ContentHeader()
            {
                TypeId = typeId,
                Properties = properties
            };

            value.Payload.Parse(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateMethodFrame(MemoryStream stream, OctetField typeId, FrameProperties properties)
        {
            // The class and method ids are parsed here rather than through Method.Parse, so the
            // Method type-id check does not run on this path; the concrete method reuses this
            // parsed payload.
            var payload = new MethodPayload();

            payload.Parse(stream);

            // Only these four classes are understood; any other class id throws
            // NotImplementedException, so a frame from an unsupported class ends the read rather
            // than being skipped.
            switch (payload.ClassId.Value)
            {
                case 0x3C: return CreateBasicMethod(stream, typeId, properties, payload);
                case 0x14: return CreateChannelMethod(stream, typeId, properties, payload);
                case 0x0A: return CreateConnectionMethod(stream, typeId, properties, payload);
                case 0x55: return CreateConfirmMethod(stream, typeId, properties, payload);
                default: throw new NotImplementedException("Class type " + payload.ClassId.Value);
            }
        }

        private Frame CreateConfirmMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            // Method ids are only meaningful within a class, so the same id, such as 0x0A, leads
            // to different frame types under confirm, connection and channel.
            switch (payload.MethodId.Value)
            {
                case 0x0A: return CreateConfirmSelectMethod(stream, typeId, properties, payload);
                case 0x0B: return CreateConfirmSelectOkMethod(stream, typeId, properties, payload);

                default: throw new NotImplementedException("Confirm method " + payload.MethodId.Value);
            }
        }

        private Frame CreateConfirmSelectOkMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value = new ConfirmSelectOkMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            // Every concrete method factory follows this pattern: reuse the parsed type,
            // properties and ids, let ParseArguments read the method's own fields with the header
            // payload size passed unchanged, then require the end octet.
            value.ParseArguments(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateConfirmSelectMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value = new ConfirmSelectMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            value.ParseArguments(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateConnectionMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            // Eight connection methods are handled; any other method id throws
            // NotImplementedException.
            switch (payload.MethodId.Value)
            {
                case 0x28: return CreateConnectionOpenMethod(stream, typeId, properties, payload);
                case 0x29: return CreateConnectionOpenOkMethod(stream, typeId, properties, payload);
                case 0x0A: return CreateConnectionStartMethod(stream, typeId, properties, payload);
                case 0x0B: return CreateConnectionStartOkMethod(stream, typeId, properties, payload);
                case 0x1E: return CreateConnectionTuneMethod(stream, typeId, properties, payload);
                case 0x1F: return CreateConnectionTuneOkMethod(stream, typeId, properties, payload);
                case 0x32: return CreateConnectionCloseMethod(stream, typeId, properties, payload);
                case 0x33: return CreateConnectionCloseOkMethod(stream, typeId, properties, payload);

                default: throw new NotImplementedException("Connection method " + payload.MethodId.Value);
            }
        }

        private Frame CreateConnectionCloseOkMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value = new ConnectionCloseOkMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            value.ParseArguments(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateConnectionCloseMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value = new ConnectionCloseMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            value.ParseArguments(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateConnectionTuneOkMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value = new ConnectionTuneOkMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            value.ParseArguments(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateConnectionTuneMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value = new ConnectionTuneMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            value.ParseArguments(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateConnectionStartOkMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value = new ConnectionStartOkMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            value.ParseArguments(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateConnectionStartMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value = new ConnectionStartMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            value.ParseArguments(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateConnectionOpenOkMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value_method = new ConnectionOpenOkMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            value_method.ParseArguments(stream, properties.PayloadSize.Value);

            value_method.End.Parse(stream);

            return value_method;
        }

        private Frame CreateConnectionOpenMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value = new ConnectionOpenMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            value.ParseArguments(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateChannelMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            // Four channel methods are handled; each factory below fills its frame the same way as
            // the connection ones.
            switch (payload.MethodId.Value)
            {
                case 0x28: return CreateChannelCloseMethod(stream, typeId, properties, payload);
                case 0x29: return CreateChannelCloseOkMethod(stream, typeId, properties, payload);
                case 0x0A: return CreateChannelOpenMethod(stream, typeId, properties, payload);
                case 0x0B: return CreateChannelOpenOkMethod(stream, typeId, properties, payload);

                default: throw new NotImplementedException("Channel method " + payload.MethodId.Value);
            }
        }

        private Frame CreateChannelOpenOkMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value = new ChannelOpenOkMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            value.ParseArguments(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateChannelOpenMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value = new ChannelOpenMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            value.ParseArguments(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateChannelCloseOkMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value = new ChannelCloseOkMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            value.ParseArguments(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateChannelCloseMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value = new ChannelCloseMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            value.ParseArguments(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateBasicMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            // Only two basic methods are recognised here; any other basic method id throws
            // NotImplementedException and aborts NextFrame.
            switch (payload.MethodId.Value)
            {
                case 0x28: return CreateBasicPublishMethod(stream, typeId, properties, payload);
                case 0x50: return CreateBasicAckMethod(stream, typeId, properties, payload);

                default: throw new NotImplementedException("Basic method " + payload.MethodId.Value);
            }
        }

        private Frame CreateBasicAckMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value = new BasicAckMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            value.ParseArguments(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

        private Frame CreateBasicPublishMethod(MemoryStream stream, OctetField typeId, FrameProperties properties, MethodPayload payload)
        {
            var value = new BasicPublishMethod()
            {
                TypeId = typeId,
                Properties = properties,
                Payload = payload
            };

            value.ParseArguments(stream, properties.PayloadSize.Value);

            value.End.Parse(stream);

            return value;
        }

    }
}
