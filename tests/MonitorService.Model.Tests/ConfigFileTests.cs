/*
 * Exercises ConfigFile on a real MonitoredHosts.ini in a per-test temporary folder: loading a file
 * that needs repair, merging, renaming and deleting sections while counting FileChanged, and
 * creating a file that is missing. Assertions check both the object model, through StorageDevices
 * and AgentSettings, and what is left on disk. xUnit builds a new instance for each test, so each
 * test gets its own folder, which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using MonitorService.Model;
using MonitorService.Model.Utils;
using Xunit;

namespace MonitorService.Model.Tests
{
    public class ConfigFileTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests and repeated runs out of each other's folders.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "msm-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _ini;

        public ConfigFileTests()
        {
            Directory.CreateDirectory(_dir);
            _ini = Path.Combine(_dir, "MonitoredHosts.ini");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Shared by both NETAPP sections below to make a duplicate id.
        /// </summary>
        private static readonly Guid Id1 = new Guid("11111111-1111-1111-1111-111111111111");

        [Fact]
        public void Load_RepairsTheFile()
        {
            // UTF-8 on disk, two enabled NETAPP sections with one id, a device
            // without ID, an old template name.
            File.WriteAllText(_ini,
                "; comment kept\r\n" +
                "[AGENT]\r\nARCHIVE_ENABLED=OFF\r\n" +
                "[NETAPP1]\r\nHOST=filer1\r\nID=" + Id1 + "\r\nLOG_FILE=na1.tsv\r\n" +
                "[NETAPP2]\r\nHOST=filer2\r\nID=" + Id1 + "\r\n" +
                "[WINDOWS5]\r\nHOST=srv1\r\nSYSLOG_TEMPLATE=SyslogLeefTemplate.txt\r\n");

            using (var config = new ConfigFile(_ini))
            {
                var devices = config.StorageDevices;
                Assert.Equal(3, devices.Count);
                // WINDOWS5 had no ID and is given a non-empty one on load.
                var windows = devices.Single(d => d.DeviceType == StorageDeviceType.Windows);
                Assert.NotEqual(Guid.Empty, windows.Id);
                // The old template name is removed from the file, and the device's template text
                // is the LEEF one.
                Assert.Null(new IniFile(_ini).GetValueOrDefault(windows.Name, "SYSLOG_TEMPLATE", null));
                Assert.StartsWith("%SYSLOG_DATE% %HOST% LEEF:1.0|", windows.SyslogTemplateText);

                var netApps = devices.Where(d => d.DeviceType == StorageDeviceType.NetApp).ToList();
                // Of the two NETAPP sections with the same id, only one stays enabled, and NETAPP2
                // is renamed to its disabled name.
                Assert.Equal(1, netApps.Count(d => d.IsEnabled));
                Assert.Equal(new DeviceSectionName("NETAPP2").MakeDisabled(), netApps.Single(d => !d.IsEnabled).Name);
                // Relative log paths are taken under the INI folder; STEALTHAUDIT follows LOG_FILE.
                Assert.Equal(Path.Combine(_dir, "na1.tsv"), netApps.Single(d => d.IsEnabled).BulkLogPath);
                Assert.True(netApps.Single(d => d.IsEnabled).StealthAudit);
                Assert.False(config.AgentSettings.ArchiveIsEnabled);
            }

            var bytes = File.ReadAllBytes(_ini);
            // The repaired file is written back as UTF-16LE, shown by its FF FE byte order mark.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2).ToArray());
            Assert.StartsWith("; comment kept", File.ReadAllText(_ini).TrimStart('\uFEFF'));
        }

        [Fact]
        public void MergeRenameDelete_ChangeTheFileAndRaiseFileChanged()
        {
            File.WriteAllText(_ini, "[NASUNI1]\r\nHOST=nas\r\nID=" + Id1 + "\r\nAMQP_PORT=5671\r\n", IniFile.DefaultEncoding);
            using (var config = new ConfigFile(_ini))
            {
                int changes = 0;
                config.FileChanged += (s, e) => changes++;

                var update = new MemoryIniFile();
                update.SetValue("NASUNI1", "HOST", "nas-new");
                update.SetValue("NASUNI1", "ID", Id1.ToString());
                update.SetValue("SHAREPOINT_MONITOR1", "HOST", "sp");
                update.SetValue("SHAREPOINT_MONITOR1", "ID", Guid.NewGuid().ToString());
                update.SetValue("AGENT", "ARCHIVE_ENABLED", "ON");
                update.SetValue("AGENT", "CUSTOM_KEY", "kept");
                // One Merge touching three sections raises FileChanged once.
                config.Merge(update);

                Assert.Equal(1, changes);
                var merged = config.StorageDevices;
                Assert.Equal("nas-new", merged.Single(d => d.DeviceType == StorageDeviceType.Nasuni).Host);
                // A merged device section replaces the old one: AMQP_PORT is gone.
                Assert.Equal("", new IniFile(_ini).GetValue("NASUNI1", "AMQP_PORT"));
                Assert.Equal("sp", merged.Single(d => d.DeviceType == StorageDeviceType.SharePoint).Host);
                Assert.True(config.AgentSettings.ArchiveIsEnabled);
                // AGENT keys the settings do not know are kept in UnknownParameters.
                Assert.Equal("kept", config.AgentSettings.UnknownParameters["CUSTOM_KEY"]);

                // The DISABLED_ prefix on the new name is what turns the device off.
                config.RenameSection("NASUNI1", "DISABLED_NASUNI1");
                Assert.False(config.StorageDevices.Single(d => d.Host == "nas-new").IsEnabled);

                config.DeleteSection("SHAREPOINT_MONITOR1");
                Assert.DoesNotContain(config.StorageDevices, d => d.DeviceType == StorageDeviceType.SharePoint);
                // Rename and delete each add one event: 1 + 1 + 1 = 3.
                Assert.Equal(3, changes);

                var copy = config.ToMemoryFile();
                // The deleted section is gone, and the renamed one still comes before AGENT.
                Assert.Equal(new[] { "DISABLED_NASUNI1", "AGENT" }, copy.GetSectionNames().ToArray());
            }
        }

        [Fact]
        public void MissingFile_IsCreatedFromTheTemplate()
        {
            // The sub folder does not exist either; the constructor creates it along with the
            // file.
            var path = Path.Combine(_dir, "sub", "MonitoredHosts.ini");
            using (var config = new ConfigFile(path))
            {
                Assert.True(File.Exists(path));
                // A newly created file holds no devices.
                Assert.Empty(config.StorageDevices);
            }
        }
    }
}
