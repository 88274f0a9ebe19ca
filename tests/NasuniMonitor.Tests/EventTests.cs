/*
 * Checks Event.Parse on a JSON audit body that is formatted with an event type and an is_dir
 * value. The tests cover how each event type maps to an Operation, which fields the parsed event
 * exposes, how it chooses the reported user, and which exceptions malformed input raises.
 */
using System;
using MonitorService.Model;
using Newtonsoft.Json;
using Xunit;

namespace NasuniMonitor.Tests
{
    public class EventTests
    {
        /// <summary>
        /// {0} takes event_type and {1} the is_dir literal. Doubled braces are string.Format
        /// escapes for the JSON's own braces.
        /// </summary>
        const string Body = "{{\"volume\":\"v1\",\"proto\":\"AUDIT_PROTO_NFS\",\"event_type\":\"{0}\",\"is_dir\":{1},\"path\":\"/now/a/b.txt\"," +
                            "\"newpath\":\"/a/c.txt\",\"username\":\"DOM\\\\u\",\"sid\":\"S-1-5-21-9\",\"client_ip\":\"10.1.1.1\",\"timestamp\":\"2026-01-02T03:04:05Z\"}}";

        [Theory]
        [InlineData("create", Operation.Add)]
        [InlineData("delete", Operation.Delete)]
        [InlineData("rename", Operation.Rename)]
        [InlineData("write", Operation.Update)]
        [InlineData("read", Operation.Read)]
        [InlineData("security", Operation.PermissionChange)]
        [InlineData("metadata", Operation.FileAttributeChange)]
        [InlineData("close", Operation.Unknown)]
        public void Parse_MapsEachOperation(string type, Operation expected)
        {
            var ev = Event.Parse(string.Format(Body, type, "false"));

            Assert.Equal(expected, ev.Operation);
            // IncludePermissionChange must be true for every operation but FileAttributeChange,
            // including Unknown.
            Assert.Equal(expected != Operation.FileAttributeChange, ev.IncludePermissionChange);
        }

        [Fact]
        public void Parse_ReadsTheFields()
        {
            var json = string.Format(Body, "rename", "true");
            var ev = Event.Parse(json);

            Assert.Equal("v1", ev.VolumeId);
            Assert.Equal("v1", ev.GetNasuniVolumeId());
            Assert.Equal(Protocol.NFS, ev.Protocol);
            // With is_dir true, the object is a Folder.
            Assert.Equal(ObjectType.Folder, ev.ObjectType);
            Assert.Equal("/now/a/b.txt", ev.path);
            // FixNowBug drops the leading "/now" segment: "/now/a/b.txt" becomes "/a/b.txt". The
            // path property itself keeps it.
            Assert.Equal("/a/b.txt", Event.FixNowBug(ev.path));
            Assert.Equal("/a/c.txt", ev.newpath);
            Assert.Equal("DOM\\u", ev.UserId);
            Assert.Equal("10.1.1.1", ev.ClientIp);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), ev.TimeUtc);
            // ToString gives back the exact JSON text that was parsed.
            Assert.Equal(json, ev.ToString());

            // Without the account name (REPORT_USRNAME off) the SID is reported.
            ev.username = "";
            Assert.Equal("S-1-5-21-9", ev.UserId);
        }

        [Fact]
        public void Parse_RejectsMalformedBodies()
        {
            Assert.ThrowsAny<JsonException>(() => Event.Parse("{\"volume\":\"v1\","));
            // Well-formed JSON that lacks fields is reported as a FormatException, not as a JSON
            // error.
            Assert.Throws<FormatException>(() => Event.Parse("{\"proto\":\"AUDIT_PROTO_CIFS\",\"path\":\"/a\"}"));
        }
    }
}
