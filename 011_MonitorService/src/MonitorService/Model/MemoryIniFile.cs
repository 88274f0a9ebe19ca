/*
 * Keeps an INI file as an ordered list of sections, each an ordered list of key/value entries, and
 * matches section and key names without regard to case. SetValue is the one write path for
 * entries: DeleteKey goes through it with a null value, and every lookup goes through the private
 * Find and Same helpers. IniFileParser reads any IIniFile by section name. It turns each section
 * whose name parses to a device type into a StorageDevice, and builds AgentSettings by letting
 * that object load itself from the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MonitorService.Model
{
    /// <summary>
    /// An INI file held in memory; it travels over WCF (IniFileInfo.Content, MergeFile), so it
    /// keeps its data in plain serializable lists. Names ignore case as in IniFile.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://activitymonitor.schema")]
    public class MemoryIniFile : IIniFile
    {
        [Serializable]
        [DataContract(Namespace = "http://activitymonitor.schema")]
        public class Section
        {
            [DataMember] public string Name { get; set; }
            [DataMember] public List<Entry> Entries { get; set; }
        }

        [Serializable]
        [DataContract(Namespace = "http://activitymonitor.schema")]
        public class Entry
        {
            [DataMember] public string Key { get; set; }
            [DataMember] public string Value { get; set; }
        }

        /// <summary>
        /// The Sections getter below replaces a null list, which can happen when a serializer fills
        /// the object without running field initializers.
        /// </summary>
        [DataMember]
        private List<Section> _sections = new List<Section>();

        private List<Section> Sections
        {
            get { return _sections ?? (_sections = new List<Section>()); }
        }

        public IEnumerable<string> GetSectionNames()
        {
            // Returns an array copy, so a caller may delete sections while walking the names.
            return Sections.Select(s => s.Name).ToArray();
        }

        public Dictionary<string, string> GetSection(string sectionName)
        {
            // A missing section gives an empty dictionary; if a section holds the same key twice,
            // the later entry wins because of the indexer assignment.
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var section = Find(sectionName);
            if (section != null)
            {
                foreach (var entry in section.Entries)
                    result[entry.Key] = entry.Value;
            }
            return result;
        }

        public string GetValue(string sectionName, string keyName)
        {
            var section = Find(sectionName);
            var entry = section == null ? null : section.Entries.FirstOrDefault(e => Same(e.Key, keyName));
            // A missing section and a missing key both give the empty string, not null, so callers
            // cannot tell absence from an empty value.
            return entry == null ? string.Empty : entry.Value;
        }

        /// <summary>
        /// Sets the value, adding the section or key when missing; a null value removes the key.
        /// </summary>
        public void SetValue(string sectionName, string keyName, string value)
        {
            var section = Find(sectionName);
            if (section == null)
            {
                // Deleting from a missing section does nothing and does not create an empty
                // section.
                if (value == null)
                    return;
                section = new Section { Name = sectionName, Entries = new List<Entry>() };
                Sections.Add(section);
            }
            // Only the first entry with a matching key is changed or removed; any later duplicates
            // stay.
            var entry = section.Entries.FirstOrDefault(e => Same(e.Key, keyName));
            if (value == null)
            {
                // Removing the last key leaves the section in place with no entries.
                if (entry != null)
                    section.Entries.Remove(entry);
            }
            else if (entry == null)
            {
                section.Entries.Add(new Entry { Key = keyName, Value = value });
            }
            else
            {
                entry.Value = value;
            }
        }

        public void DeleteKey(string sectionName, string keyName)
        {
            SetValue(sectionName, keyName, null);
        }

        public void DeleteSection(string sectionName)
        {
            // Removes every section with that name, not just the first one.
            Sections.RemoveAll(s => Same(s.Name, sectionName));
        }

        private Section Find(string sectionName)
        {
            return Sections.FirstOrDefault(s => Same(s.Name, sectionName));
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The INI file as the agent sends it to the console: its path, hash and parsed content.
    /// </summary>
    [Serializable]
    public class IniFileInfo
    {
        public string Path { get; set; }
        public string Hash { get; set; }
        public MemoryIniFile Content { get; set; }
    }

    public static class IniFileParser
    {
        /// <summary>
        /// The devices of every section that names a device type, in file order.
        /// </summary>
        public static List<StorageDevice> GetDevices(IIniFile iniFile)
        {
            // Example: sections AGENT, WINDOWS1 and FOO give one device, for WINDOWS1. A
            // DISABLED_NETAPP2 section is kept as a disabled device, because Parse still returns
            // its type.
            return iniFile.GetSectionNames()
                .Where(name =>
                {
                    var type = StorageDeviceTypes.GetDeviceTypeFromSectionName(name);
                    return type != StorageDeviceType.Unknown && type != StorageDeviceType.AgentSettings;
                })
                .Select(name => StorageDevice.LoadFromSection(iniFile, name))
                .ToList();
        }

        public static AgentSettings GetAgentSettings(IIniFile iniFile)
        {
            var settings = new AgentSettings();
            settings.LoadFrom(iniFile);
            return settings;
        }
    }
}
