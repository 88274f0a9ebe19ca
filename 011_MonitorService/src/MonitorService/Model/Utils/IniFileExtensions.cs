using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace MonitorService.Model.Utils
{
    /// <summary>
    /// Typed reads and writes of INI values. Booleans are written as ON/OFF and read from ON/OFF
    /// or True/False; lists are ';'-joined; passwords are stored protected (DataProtection).
    /// </summary>
    public static class IniFileExtensions
    {
        public static string GetValueOrDefault(this IIniFile iniFile, string section, string key, string defaultValue)
        {
            string value;
            return iniFile.GetSection(section).TryGetValue(key, out value) ? value : defaultValue;
        }

        public static bool GetBoolValueOrDefault(this IIniFile iniFile, string section, string key, bool defaultValue)
        {
            return ParseBool(iniFile.GetValueOrDefault(section, key, null), defaultValue);
        }

        public static string GetPassword(this IIniFile iniFile, string section, string key)
        {
            return UnprotectOrPlain(iniFile.GetValue(section, key));
        }

        public static string[] GetArrayValue(this IIniFile iniFile, string section, string key)
        {
            return SplitArray(iniFile.GetValue(section, key));
        }

        public static void SetValue(this IIniFile iniFile, string section, string key, bool value)
        {
            iniFile.SetValue(section, key, FormatBool(value));
        }

        public static void SetValueOrRemoveIfEmpty(this IIniFile iniFile, string section, string key, string value)
        {
            iniFile.SetValue(section, key, string.IsNullOrEmpty(value) ? null : value);
        }

        public static void SetValueOrRemoveIfEmpty(this IIniFile iniFile, string section, string key, string[] values)
        {
            iniFile.SetValueOrRemoveIfEmpty(section, key, values == null ? null : string.Join(";", values));
        }

        public static void SetPasswordOrRemoveIfEmpty(this IIniFile iniFile, string section, string key, string password)
        {
            iniFile.SetValue(section, key, string.IsNullOrEmpty(password) ? null : DataProtection.Protect(password));
        }

        public static void SetEnumValue<T>(this IIniFile iniFile, string section, string key, T value) where T : struct
        {
            iniFile.SetValue(section, key, value.ToString());
        }

        internal static string FormatBool(bool value)
        {
            return value ? "ON" : "OFF";
        }

        internal static bool ParseBool(string text, bool defaultValue)
        {
            if (string.IsNullOrEmpty(text))
                return defaultValue;
            var t = text.Trim();
            if (t.Equals("ON", StringComparison.OrdinalIgnoreCase) || t == "1")
                return true;
            if (t.Equals("OFF", StringComparison.OrdinalIgnoreCase) || t == "0")
                return false;
            bool b;
            return bool.TryParse(t, out b) ? b : defaultValue;
        }

        internal static string[] SplitArray(string text)
        {
            return string.IsNullOrEmpty(text)
                ? new string[0]
                : text.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        internal static string UnprotectOrPlain(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value ?? string.Empty;
            try
            {
                return DataProtection.Unprotect(value);
            }
            catch (CryptographicException)
            {
                return value;
            }
        }
    }

    public static class IniFileUtils
    {
        /// <summary>
        /// Expands %VARIABLE% references in every value except those of the listed keys.
        /// </summary>
        public static void ExpandEnviromentVariables(MemoryIniFile iniFile, string[] keysToSkip)
        {
            var skip = new HashSet<string>(keysToSkip ?? new string[0], StringComparer.OrdinalIgnoreCase);
            foreach (var section in iniFile.GetSectionNames().ToArray())
            {
                foreach (var pair in iniFile.GetSection(section))
                {
                    if (skip.Contains(pair.Key) || string.IsNullOrEmpty(pair.Value))
                        continue;
                    var expanded = Environment.ExpandEnvironmentVariables(pair.Value);
                    if (expanded != pair.Value)
                        iniFile.SetValue(section, pair.Key, expanded);
                }
            }
        }
    }

    /// <summary>
    /// Reads the values of one section and remembers which keys were never read, so the caller
    /// can keep keys it does not know when it saves the section again.
    /// </summary>
    public class UnreferencedParametersDetector
    {
        private readonly Dictionary<string, string> _values;
        private readonly HashSet<string> _read = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public UnreferencedParametersDetector(IIniFile iniFile, string section)
        {
            _values = iniFile.GetSection(section);
        }

        public Dictionary<string, string> UnreferencedParameters
        {
            get
            {
                return _values.Where(p => !_read.Contains(p.Key))
                    .ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
            }
        }

        public string GetValue(string section, string key)
        {
            return GetValueOrDefault(section, key, string.Empty);
        }

        public string GetValueOrDefault(string section, string key, string defaultValue)
        {
            _read.Add(key);
            string value;
            return _values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public bool GetBoolValueOrDefault(string section, string key, bool defaultValue)
        {
            return IniFileExtensions.ParseBool(GetValueOrDefault(section, key, null), defaultValue);
        }

        public string GetPassword(string section, string key)
        {
            return IniFileExtensions.UnprotectOrPlain(GetValue(section, key));
        }

        public string[] GetArrayValue(string section, string key)
        {
            return IniFileExtensions.SplitArray(GetValue(section, key));
        }

        public T GetEnumValueOrDefault<T>(string section, string key, T defaultValue) where T : struct
        {
            T value;
            var text = GetValueOrDefault(section, key, null);
            return !string.IsNullOrEmpty(text) && Enum.TryParse(text.Trim(), true, out value) ? value : defaultValue;
        }
    }
}
