/*
 * Builds MonitoredHost objects from in-memory INI sections and checks what they derive: type, id
 * and enabled state from the section name and keys, and one output per configured destination.
 * Through DefaultFilters it checks which events are reported or ignored by path, user SID,
 * extension and read rules. Host always fills HOST and ID, so each test names only the keys it
 * varies.
 */
using System;
using System.Linq;
using MonitorService.Model;
using MonitorService.Model.Filters;
using MonitorService.Model.Logging;
using MonitorService.Model.Output;
using Xunit;

namespace MonitorService.Model.Tests
{
    public class MonitoredHostTests
    {
        private static MonitoredHost Host(string section, params string[] keyValues)
        {
            var ini = new MemoryIniFile();
            ini.SetValue(section, "HOST", "filer1");
            ini.SetValue(section, "ID", "7");
            // keyValues holds key and value pairs: Host("S", "A", "1") sets A=1 in section S. An
            // odd count throws IndexOutOfRangeException on the last key.
            for (int i = 0; i < keyValues.Length; i += 2)
                ini.SetValue(section, keyValues[i], keyValues[i + 1]);
            return MonitoredHost.CreateFromIniFile(section, ini);
        }

        /// <summary>
        /// Events differ only in path, operation and user, so each assertion shows one filter rule
        /// at work.
        /// </summary>
        private static ActivityEvent Event(string path, Operation op = Operation.Update, string user = "S-1-5-21-1")
        {
            return new ActivityEvent { HostName = "filer1", UserId = user, Path = path, Operation = op, ObjectType = ObjectType.File };
        }

        [Fact]
        public void CreateFromIniFile_BuildsOneOutputPerDestination()
        {
            // Two log files and one syslog server give three outputs; DAYS_TO_RETAIN_LOG and
            // REPORT_UNC_PATH show up on the first file output.
            var host = Host("NETAPP3", "LOG_FILE", @"C:\logs\a.tsv", "LOG_FILE_SI", @"C:\logs\b.tsv",
                "SYSLOGBULK", "127.0.0.1:514", "DAYS_TO_RETAIN_LOG", "3", "REPORT_UNC_PATH", "True");
            try
            {
                Assert.Equal(StorageDeviceType.NetApp, host.HostType);
                Assert.Equal("7", host.Id);
                Assert.True(host.IsEnabled);
                // Outputs come in the order LOG_FILE, LOG_FILE_SI, SYSLOGBULK.
                Assert.Equal(3, host.Outputs.Count);

                var sa = Assert.IsAssignableFrom<ITsvFileOutput>(host.Outputs[0]);
                Assert.Equal(@"C:\logs\a.tsv", sa.FilePath);
                Assert.Equal(3u, sa.DaysToRetain);
                Assert.True(sa.ReportUncPaths);
                Assert.Equal(@"C:\logs\b.tsv", ((ITsvFileOutput)host.Outputs[1]).FilePath);
                var syslog = Assert.IsAssignableFrom<ISyslogOutput>(host.Outputs[2]);
                Assert.Equal("127.0.0.1:514", syslog.SyslogServer);
                // The syslog output takes all three kinds of log: bulk, notify and skip.
                Assert.Equal(LogFileMask.BulkLogFile | LogFileMask.NotifyLogFile | LogFileMask.SkipLogFile, syslog.ActiveMask);
            }
            finally
            {
                // The host is disposed even when an assertion fails.
                host.Dispose();
            }

            // The DISABLED_ prefix gives a host that is not enabled and has no outputs.
            var disabled = Host("DISABLED_NETAPP3");
            Assert.False(disabled.IsEnabled);
            Assert.Empty(disabled.Outputs);
        }

        [Fact]
        public void Filters_IncludeExcludePathsSidsAndExtensions()
        {
            var host = Host("WINDOWS1", "INCPATH", @"C:\data", "EXCPATH", @"C:\data\private", "EXCSIDS", "s-1-5-18",
                "EXCEXTS", "mp3;.iso");
            using (var filters = DefaultFilters.Create(host))
            {
                // Paths match case-insensitively: C:\Data falls under INCPATH C:\data.
                Assert.Equal(FilterResult.ReportEvent, filters.Evaluate(Event(@"C:\Data\report.docx")));
                // A path without a drive letter still matches the included folder.
                Assert.Equal(FilterResult.ReportEvent, filters.Evaluate(Event(@"\data\other.txt")));
                Assert.Equal(FilterResult.IgnoreEvent, filters.Evaluate(Event(@"C:\other\report.docx")));
                // EXCPATH wins over INCPATH for the folder below it.
                Assert.Equal(FilterResult.IgnoreEvent, filters.Evaluate(Event(@"C:\data\private\x.txt")));
                // Folder names count whole: a sibling that only begins with a listed name is not under it.
                Assert.Equal(FilterResult.ReportEvent, filters.Evaluate(Event(@"C:\data\privateer\x.txt")));
                // C:\database only begins with the included name, so it is outside C:\data.
                Assert.Equal(FilterResult.IgnoreEvent, filters.Evaluate(Event(@"C:\database\x.txt")));
                // The SID is listed in lower case and still excludes the upper-case user.
                Assert.Equal(FilterResult.IgnoreEvent, filters.Evaluate(Event(@"C:\data\x.txt", user: "S-1-5-18")));
                // EXCEXTS entries match with or without a leading dot and in any case: mp3
                // excludes .MP3, .iso excludes .iso.
                Assert.Equal(FilterResult.IgnoreEvent, filters.Evaluate(Event(@"C:\data\song.MP3")));
                Assert.Equal(FilterResult.IgnoreEvent, filters.Evaluate(Event(@"C:\data\disk.iso")));
                // desktop.ini is ignored although no key lists it.
                Assert.Equal(FilterResult.IgnoreEvent, filters.Evaluate(Event(@"C:\data\desktop.ini")));
            }
        }

        [Fact]
        public void Filters_Reads()
        {
            using (var noReads = DefaultFilters.Create(Host("WINDOWS1", "RECORD_READS", "OFF")))
            {
                // RECORD_READS OFF drops reads, while the delete on the next line is still
                // reported.
                Assert.Equal(FilterResult.IgnoreEvent, noReads.Evaluate(Event(@"C:\a\1.txt", Operation.Read)));
                Assert.Equal(FilterResult.ReportEvent, noReads.Evaluate(Event(@"C:\a\1.txt", Operation.Delete)));
            }

            // Repeated reads of one file within a minute are reported once; another user's are not.
            using (var perFile = DefaultFilters.Create(Host("WINDOWS1")))
            {
                Assert.Equal(FilterResult.ReportEvent, perFile.Evaluate(Event(@"C:\a\1.txt", Operation.Read)));
                // The filter keeps state across Evaluate calls, so each using block starts with a
                // fresh set.
                Assert.Equal(FilterResult.IgnoreEvent, perFile.Evaluate(Event(@"C:\a\1.txt", Operation.Read)));
                Assert.Equal(FilterResult.ReportEvent, perFile.Evaluate(Event(@"C:\a\2.txt", Operation.Read)));
                Assert.Equal(FilterResult.ReportEvent, perFile.Evaluate(Event(@"C:\a\1.txt", Operation.Read, "S-1-5-21-2")));
            }

            // READ_OPTIMIZE counts reads per folder.
            using (var perFolder = DefaultFilters.Create(Host("WINDOWS1", "READ_OPTIMIZE", "ON")))
            {
                Assert.Equal(FilterResult.ReportEvent, perFolder.Evaluate(Event(@"C:\a\1.txt", Operation.Read)));
                // A second file in the same folder counts as a repeat read.
                Assert.Equal(FilterResult.IgnoreEvent, perFolder.Evaluate(Event(@"C:\a\2.txt", Operation.Read)));
                // A read in another folder is reported again.
                Assert.Equal(FilterResult.ReportEvent, perFolder.Evaluate(Event(@"C:\b\2.txt", Operation.Read)));
            }
        }
    }
}
