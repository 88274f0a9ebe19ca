/*
 * Keeps host parameters as string pairs in a dictionary whose default comparer treats keys
 * case-sensitively. It offers lookups with a fallback, a boolean parse and a read that tries to
 * decrypt the stored value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using NLog;
using MonitorService.Model.Utils;

namespace MonitorService.Model
{
    public class ParamsDictionary : IParamsDictionary, IEnumerable<KeyValuePair<string, string>>, IEnumerable
    {
        private Dictionary<string, string> _dict = new Dictionary<string, string>();

        public ParamsDictionary()
        {
        }

        /// <summary>
        /// Adding with Add means a duplicate key in the input throws ArgumentException, whereas Put
        /// overwrites.
        /// </summary>
        public ParamsDictionary(IEnumerable<KeyValuePair<string,string>> e)
        {
            foreach (var kp in e)
            {
                _dict.Add(kp.Key, kp.Value);
            }
        }

        /// <summary>
        /// A missing key reads as empty text before Unprotect is called. If Unprotect throws
        /// CryptographicException, the stored text is returned as it is, so the caller gets the
        /// same string type whether the value was decrypted or not.
        /// </summary>
        public string GetEncryptedValue(string keyName)
        {
            string val = GetValueOrDefault(keyName, "");

            try
            {
                return DataProtection.Unprotect(val);
            }
            catch (CryptographicException)
            {
                return val;
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<string, string>>)_dict).GetEnumerator();
        }

        
        public string GetValueOrDefault(string keyName, string defaultValue)
        {
            string val;
            if (_dict.TryGetValue(keyName,out val))
            {
                return val;
            }
            else
            {
                return defaultValue;
            }
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)_dict).GetEnumerator();
        }

        /// <summary>
        /// Assigning through the indexer adds or replaces, so the last value put for a key wins.
        /// </summary>
        public void Put(string key, string value)
        {
            _dict[key] = value;
        }

        /// <summary>
        /// Missing and empty values give the default. Otherwise bool.TryParse decides: it accepts
        /// True or false in any case, with surrounding spaces, so "1" or "yes" also fall back to
        /// the default.
        /// </summary>
        public bool GetBool(string keyName, bool defaultValue)
        {
            string val = GetValueOrDefault(keyName,"");

            if (string.IsNullOrEmpty(val))
            {
                return defaultValue;
            }

            bool ret;
            if (bool.TryParse(val, out ret))
            {
                return ret;
            }

            return defaultValue;
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    }
}
