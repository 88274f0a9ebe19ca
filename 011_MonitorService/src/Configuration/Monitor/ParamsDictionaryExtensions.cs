using Dalsanor.Common;

namespace MonitorService.Model
{
    /// <summary>
    /// Reads typed values out of an IParamsDictionary, falling back to the given default when a key
    /// is missing or its value does not parse.
    /// </summary>
    public static class ParamsDictionaryExtensions
    {
        /// <summary>
        /// Splits a value by a semicolon
        /// </summary>
        public static string[] GetArrayValue(this IParamsDictionary dict, string keyName)
        {
            var val = dict.GetValueOrDefault(keyName, "");
            // A missing or empty value yields an empty array rather than one empty element; "a;;b"
            // still yields three elements, the middle one empty.
            return val.IsNullOrEmpty() ? new string[] {} : val.Split(';');
        }

        public static bool GetBoolValueOrDefault(this IParamsDictionary dict, string keyName, bool defValue)
        {
            var val = dict.GetValueOrDefault(keyName, defValue.ToString());
            // "OFF" and "ON" are the INI's own texts; "True" and "False" (any case), as the
            // Settings examples write them, are read too. Anything else gives defValue.
            if (val == "OFF")
                return false;
            if (val == "ON")
                return true;
            bool parsed;
            if (bool.TryParse(val, out parsed))
                return parsed;
            return defValue;
        }

        public static int GetIntValueOrDefault(this IParamsDictionary dict, string keyName, int defValue)
        {
            int res;
            // A missing key parses the default's own text, so it round-trips; a non-numeric or
            // out-of-range value also returns defValue.
            if (int.TryParse(dict.GetValueOrDefault(keyName, defValue.ToString()), out res))
                return res;

            return defValue;
        }

        public static uint GetUIntValueOrDefault(this IParamsDictionary dict, string keyName, uint defValue)
        {
            uint res;
            // Negative numbers fail to parse as uint and return defValue.
            if (uint.TryParse(dict.GetValueOrDefault(keyName, defValue.ToString()), out res))
                return res;

            return defValue;
        }
    }
}
