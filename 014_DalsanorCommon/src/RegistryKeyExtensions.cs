/*
 * Reaches a subkey of an open key in a chosen view by reopening the key's hive with OpenBaseKey in
 * that view and addressing the subkey by its full path from the hive. The open, create or delete
 * then runs on that hive key with that path.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace Dalsanor.Common
{
    /// <summary>
    /// Subkey access in a chosen registry view: the key's path is reopened from its hive in that view.
    /// </summary>
    public static class RegistryKeyExtensions
    {
        public static RegistryKey OpenSubKey(this RegistryKey key, string name, RegistryView view)
        {
            return OpenSubKey(key, name, false, view);
        }

        public static RegistryKey OpenSubKey(this RegistryKey key, string name, bool writable, RegistryView view)
        {
            string path;
            // Like RegistryKey.OpenSubKey, this gives null when the path does not exist in that
            // view.
            return OpenViewHive(key, view, name, out path).OpenSubKey(path, writable);
        }

        public static RegistryKey CreateSubKey(this RegistryKey key, string name, RegistryView view)
        {
            string path;
            return OpenViewHive(key, view, name, out path).CreateSubKey(path);
        }

        public static void DeleteSubKeyTree(this RegistryKey key, string name, RegistryView view)
        {
            string path;
            OpenViewHive(key, view, name, out path).DeleteSubKeyTree(path);
        }

        private static RegistryKey OpenViewHive(RegistryKey key, RegistryView view, string name, out string path)
        {
            // For a key named HIVE, separator, Software and a name X, hiveName is HIVE and path is
            // Software, separator, X; for a hive key itself the path is just X.
            int separator = key.Name.IndexOf(RegistryUtilities.RegistryKeySplitter);
            string hiveName = separator < 0 ? key.Name : key.Name.Substring(0, separator);
            path = separator < 0 ? name : key.Name.Substring(separator + 1) + RegistryUtilities.RegistryKeySplitter + name;
            // The hive is found by opening every RegistryHive base key in the default view and
            // comparing its name without case; First throws if none matches.
            RegistryHive hive = Enum.GetValues(typeof(RegistryHive)).Cast<RegistryHive>()
                .First(h => string.Equals(RegistryKey.OpenBaseKey(h, Microsoft.Win32.RegistryView.Default).Name, hiveName, StringComparison.OrdinalIgnoreCase));
            return RegistryKey.OpenBaseKey(hive, (Microsoft.Win32.RegistryView)view);
        }
    }
}
