/*
 * Checks the tab-separated event line as a round trip: an ActivityEvent written by FormatTsvLine
 * is parsed back by FileActivityEvent.TryParse and compared field by field. It also checks lines
 * TryParse must refuse, and how syslog templates and macros are split between the FileOper and
 * SharePoint filters.
 */
using System;
using System.Linq;
using MonitorService.Model;
using Xunit;

namespace MonitorService.Model.Tests
{
    public class ActivityEventTests
    {
        [Fact]
        public void FormatTsvLine_IsReadBackByFileActivityEvent()
        {
            var written = new ActivityEvent
            {
                TimeUtc = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc),
                HostName = "filer1",
                UserId = @"DOM\alice",
                Operation = Operation.Rename,
                ObjectType = ObjectType.Folder,
                Path = @"\vol1\old",
                RenamePath = @"\vol1\new",
                ClientIp = "10.1.2.3",
                Protocol = Protocol.CIFS,
                UncPath = @"\\filer1\share\old",
                VolumeId = "V1",
                ShareName = "share",
                ProtocolVersion = "3.0"
            };

            var line = written.FormatTsvLine(null);
            // The line has 18 columns although several fields are empty, so empty fields still
            // keep their tabs.
            Assert.Equal(18, line.Split('\t').Length);

            FileActivityEvent read;
            Assert.True(FileActivityEvent.TryParse(line, out read));
            Assert.Equal(written.TimeUtc, read.TimestampUtc);
            // The time keeps its value through the round trip and comes back with UTC kind.
            Assert.Equal(DateTimeKind.Utc, read.TimestampUtc.Kind);
            Assert.Equal("filer1", read.Host);
            Assert.Equal(@"DOM\alice", read.UserId);
            Assert.Equal(FileOperation.Rename, read.Operation);
            Assert.Equal(ObjectType.Folder, read.ObjectType);
            Assert.Equal(@"\vol1\old", read.Path);
            Assert.Equal(@"\vol1\new", read.NewPath);
            Assert.Equal("10.1.2.3", read.ClientIp);
            Assert.Equal(Protocol.CIFS, read.Protocol);
            Assert.Equal("", read.UncPath); // written only for outputs that report UNC paths
            // IOType is never set on the written event and reads back as LocalIO.
            Assert.Equal(IOType.LocalIO, read.IOType);
            Assert.Equal("V1", read.VolumeId);
            Assert.Equal("share", read.ShareName);
            Assert.Equal("3.0", read.ProtocolVersion);

            // The millisecond form of the time column parses too.
            var ms = "2024-05-06T07:08:09.123Z" + line.Substring(line.IndexOf('\t'));
            Assert.True(FileActivityEvent.TryParse(ms, out read));
            Assert.Equal(123, read.TimestampUtc.Millisecond);
        }

        [Fact]
        public void TryParse_RejectsBadLines()
        {
            FileActivityEvent read;
            Assert.False(FileActivityEvent.TryParse("", out read));
            // Only three columns, far fewer than a written line has.
            Assert.False(FileActivityEvent.TryParse("20240506T070809\thost\tuser", out read));
            // Eight columns with usable values, but a time column that is not a timestamp.
            Assert.False(FileActivityEvent.TryParse("yesterday\th\tu\tRead\tFILE\tp\t\t1.2.3.4", out read));
        }

        [Fact]
        public void SyslogTemplates_AreSplitByDeviceKind()
        {
            var fileTemplates = SyslogTemplates.Templates(SyslogTemplateFilter.FileOper).Select(t => t.Id).ToArray();
            var spTemplates = SyslogTemplates.Templates(SyslogTemplateFilter.SharePoint).Select(t => t.Id).ToArray();

            Assert.Contains(SyslogTemplateEnum.LEEF, fileTemplates);
            Assert.DoesNotContain(SyslogTemplateEnum.SharePointDefault, fileTemplates);
            // The SharePoint filter yields exactly these two ids, in this order.
            Assert.Equal(new[] { SyslogTemplateEnum.SharePointDefault, SyslogTemplateEnum.Custom }, spTemplates);
            Assert.Contains(SyslogTemplates.Macros(SyslogTemplateFilter.SharePoint), m => m.Name == "%SITE_URL%");
            Assert.DoesNotContain(SyslogTemplates.Macros(SyslogTemplateFilter.FileOper), m => m.Name == "%SITE_URL%");
        }
    }
}
