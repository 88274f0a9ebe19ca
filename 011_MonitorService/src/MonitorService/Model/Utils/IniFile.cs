using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MonitorService.Model.Utils
{
    /// <summary>
    /// An INI file on disk, read and written through like the Windows profile functions: every
    /// read reads the file, every write reads it, changes it and saves it at once, so all
    /// instances on one path see each other's writes. Section and key names ignore case, ';' and
    /// '#' start comment lines, and comments and blank lines are kept.
    /// </summary>
    public class IniFile : IIniFile
    {
        /// <summary>
        /// Encoding of new INI files: "Unicode" (UTF-16 LE with a byte order mark).
        /// </summary>
        public static Encoding DefaultEncoding = Encoding.Unicode;

        private Encoding _encoding;

        private List<string> ReadAll()
        {
            return ReadLines(FilePath, out _encoding);
        }

        public IniFile(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));
            FilePath = path;
        }

        public string FilePath { get; private set; }

        public string[] GetSectionNames()
        {
            return ReadAll().Select(ParseSectionName).Where(n => n != null)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        IEnumerable<string> IIniFile.GetSectionNames()
        {
            return GetSectionNames();
        }

        /// <summary>
        /// The keys of the section in file order; for a key given twice the first value wins.
        /// A missing section gives an empty dictionary.
        /// </summary>
        public Dictionary<string, string> GetSection(string sectionName)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in EnumerateSection(ReadAll(), sectionName))
            {
                if (!result.ContainsKey(pair.Key))
                    result.Add(pair.Key, pair.Value);
            }
            return result;
        }

        /// <summary>
        /// The value, or an empty string when the key is missing.
        /// </summary>
        public string GetValue(string sectionName, string keyName)
        {
            return GetValueOrDefault(sectionName, keyName, string.Empty);
        }

        public string GetValueOrDefault(string sectionName, string keyName, string defaultValue)
        {
            foreach (var pair in EnumerateSection(ReadAll(), sectionName))
            {
                if (string.Equals(pair.Key, keyName, StringComparison.OrdinalIgnoreCase))
                    return pair.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Sets the value, adding the section or key when missing; a null value removes the key.
        /// </summary>
        public void SetValue(string sectionName, string keyName, string value)
        {
            Update(lines => SetValue(lines, sectionName, keyName, value));
        }

        public void DeleteKey(string sectionName, string keyName)
        {
            SetValue(sectionName, keyName, null);
        }

        public void DeleteSection(string sectionName)
        {
            Update(lines =>
            {
                for (int i = 0; i < lines.Count;)
                {
                    if (IsSection(lines[i], sectionName))
                    {
                        lines.RemoveAt(i);
                        while (i < lines.Count && ParseSectionName(lines[i]) == null)
                            lines.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
            });
        }

        public void RenameSection(string oldSectionName, string newSectionName)
        {
            Update(lines =>
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    if (IsSection(lines[i], oldSectionName))
                        lines[i] = "[" + newSectionName + "]";
                }
            });
        }

        /// <summary>
        /// Rewrites the file as UTF-16 when it is stored in another encoding.
        /// </summary>
        public void ConvertToUnicode()
        {
            if (!File.Exists(FilePath))
                return;
            var lines = ReadAll();
            if (_encoding.CodePage != DefaultEncoding.CodePage)
            {
                _encoding = DefaultEncoding;
                Save(lines);
            }
        }

        #region File access

        private void Update(Action<List<string>> change)
        {
            Encoding encoding;
            var lines = ReadLines(FilePath, out encoding);
            _encoding = File.Exists(FilePath) ? encoding : DefaultEncoding;
            change(lines);
            Save(lines);
        }

        private void Save(List<string> lines)
        {
            var directory = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            File.WriteAllText(FilePath, string.Join("\r\n", lines) + (lines.Count > 0 ? "\r\n" : ""), _encoding);
        }

        private static List<string> ReadLines(string path, out Encoding encoding)
        {
            encoding = DefaultEncoding;
            if (!File.Exists(path))
                return new List<string>();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream, new UTF8Encoding(false), true))
            {
                var text = reader.ReadToEnd();
                encoding = reader.CurrentEncoding;
                var lines = text.Replace("\r\n", "\n").Split('\n').ToList();
                if (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
                    lines.RemoveAt(lines.Count - 1);
                return lines;
            }
        }

        #endregion

        #region Line parsing (shared with MemoryIniFile's text form)

        internal static string ParseSectionName(string line)
        {
            var t = line.Trim();
            if (t.Length >= 2 && t[0] == '[')
            {
                var end = t.IndexOf(']');
                if (end > 0)
                    return t.Substring(1, end - 1).Trim();
            }
            return null;
        }

        internal static bool TryParseKeyValue(string line, out KeyValuePair<string, string> pair)
        {
            pair = default(KeyValuePair<string, string>);
            var t = line.TrimStart();
            if (t.Length == 0 || t[0] == ';' || t[0] == '#')
                return false;
            var eq = t.IndexOf('=');
            if (eq <= 0)
                return false;
            pair = new KeyValuePair<string, string>(t.Substring(0, eq).Trim(), t.Substring(eq + 1).Trim());
            return true;
        }

        private static bool IsSection(string line, string sectionName)
        {
            return string.Equals(ParseSectionName(line), sectionName, StringComparison.OrdinalIgnoreCase);
        }

        private static IEnumerable<KeyValuePair<string, string>> EnumerateSection(List<string> lines, string sectionName)
        {
            bool inSection = false;
            foreach (var line in lines)
            {
                var name = ParseSectionName(line);
                if (name != null)
                {
                    inSection = string.Equals(name, sectionName, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                KeyValuePair<string, string> pair;
                if (inSection && TryParseKeyValue(line, out pair))
                    yield return pair;
            }
        }

        private static void SetValue(List<string> lines, string sectionName, string keyName, string value)
        {
            int lastLineOfSection = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                var name = ParseSectionName(lines[i]);
                if (name != null)
                {
                    if (inSection)
                        break;
                    inSection = string.Equals(name, sectionName, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                        lastLineOfSection = i;
                    continue;
                }
                if (!inSection)
                    continue;
                KeyValuePair<string, string> pair;
                if (TryParseKeyValue(lines[i], out pair))
                {
                    if (string.Equals(pair.Key, keyName, StringComparison.OrdinalIgnoreCase))
                    {
                        if (value == null)
                            lines.RemoveAt(i);
                        else
                            lines[i] = pair.Key + "=" + value;
                        return;
                    }
                    lastLineOfSection = i;
                }
            }

            if (value == null)
                return;
            if (lastLineOfSection < 0)
            {
                if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length > 0)
                    lines.Add(string.Empty);
                lines.Add("[" + sectionName + "]");
                lines.Add(keyName + "=" + value);
            }
            else
            {
                lines.Insert(lastLineOfSection + 1, keyName + "=" + value);
            }
        }

        #endregion
    }
}
