/*
 * Keeps the polling position of each SharePoint host and saves it to Data\polling.xml under the
 * data directory. The constructor builds one PollingHost per configured id and then loads the
 * file. Every host found in the file starts from the saved range end, and new hosts start from
 * DateTime.MinValue. SaveToFile writes the range end and the host ids back. The per-host
 * RangeStart is not written, because a load rebuilds it from the single saved range end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NLog;
using EnPath = System.IO.Path;
using EnFile = System.IO.File;

namespace SharePointMonitor
{
    public class Polling
    {
        /// <summary>
        /// Seven fractional digits keep every tick, so a saved range end parses back to the same
        /// DateTime value, though the parsed value does not carry the UTC kind.
        /// </summary>
        private const string FMT = "yyyy-MM-dd HH:mm:ss.fffffff";

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly Dictionary<string, PollingHost> _dict;
        private readonly string filename;
        private DateTime _rangeEndUtc;
        public DateTime RangeEndUtc { get { return _rangeEndUtc; } }

        /// <summary>
        /// Builds a new array on each call, so changing the array does not alter the dictionary,
        /// but the PollingHost objects inside are the same instances.
        /// </summary>
        public PollingHost[] Hosts { get { return _dict.Select(kv => kv.Value).ToArray(); } }

        [XmlType("Host")]
        public class PollingHost
        {
            public PollingHost(string hostId):this()
            {
                HostId = hostId;
            }

            public PollingHost()
            {
                RangeStart = DateTime.MinValue;
            }
            [XmlAttribute]
            public string HostId { get; set; }
            /// <summary>
            /// Not serialized. After a load it equals the file's RangeEndUtc, and with no file it
            /// stays at DateTime.MinValue.
            /// </summary>
            [XmlIgnore]
            public DateTime RangeStart { get; set; }
        }

        [XmlType("Polling")]
        public class PollingFile
        {
            [XmlIgnore]
            public DateTime RangeEndUtc { get; set; }
            [XmlAttribute("RangeEndUtc")]
            public string RangeEndUtcUtcString
            {
                get
                {
                    return RangeEndUtc.ToString(FMT, CultureInfo.InvariantCulture);
                }
                set
                {
                    RangeEndUtc = DateTime.ParseExact(value, FMT, CultureInfo.InvariantCulture);
                }
            }
            public PollingHost[] Hosts { get; set; }
        }

        readonly XmlSerializer serializer = new XmlSerializer(typeof(PollingFile), new XmlRootAttribute());

        public Polling(string[] hostIds, string dataDirectoryPath)
        {
            filename = EnPath.Combine(dataDirectoryPath, @"Data\polling.xml");
            _rangeEndUtc = DateTime.MinValue;
            // ToDictionary throws on a duplicate id, so hostIds must be distinct. The dictionary
            // has to exist before LoadFromFile, which only replaces entries whose ids it already
            // holds.
            _dict = hostIds.Select(g => new PollingHost(g)).ToDictionary(h => h.HostId, h => h);
            LoadFromFile();
        }

        public PollingHost HostById(string id)
        {
            PollingHost host = null;
            // An unknown id leaves host null, so callers get null instead of an exception.
            _dict.TryGetValue(id, out host);
            return host;
        }

        public void SaveToFile(DateTime rangeEnd)
        {
            try
            {
                var dir = EnPath.GetDirectoryName(filename);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                using (var writer = new StreamWriter(filename))
                {
                    var ns = new XmlSerializerNamespaces();
                    // Mapping an empty prefix to an empty namespace stops XmlSerializer from
                    // adding the xsi and xsd declarations to the root element.
                    ns.Add("", "");
                    // Fresh hosts carry only their ids, so the file stores one range end shared by
                    // every id in the dictionary.
                    var pf = new PollingFile { RangeEndUtc = rangeEnd, Hosts = _dict.Select(kv => new PollingHost(kv.Key)).ToArray() };
                    serializer.Serialize(writer, pf, ns);
                    // The in-memory range end moves only after Serialize returns. Any I/O or
                    // serialization failure is logged and swallowed, and the previous value is
                    // kept.
                    _rangeEndUtc = rangeEnd;
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        void LoadFromFile()
        {
            if (EnFile.Exists(filename))
            {
                try
                {
                    using (var reader = new StreamReader(filename))
                    {
                        var f = (PollingFile)serializer.Deserialize(reader);
                        _rangeEndUtc = f.RangeEndUtc;

                        // Saved hosts whose ids are no longer configured are dropped. Configured
                        // ids missing from the file keep RangeStart at DateTime.MinValue.
                        foreach (var h in f.Hosts)
                        {
                            if (_dict.ContainsKey(h.HostId))
                            {
                                h.RangeStart = _rangeEndUtc;
                                _dict[h.HostId] = h;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e.Message);
                }
            }
        }
    }
}
