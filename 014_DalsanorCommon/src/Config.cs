using System;
using System.ComponentModel;
using System.Configuration;

namespace Dalsanor.Common
{
    /// <summary>
    /// Typed reads of the running program's appSettings; a missing key gives the default.
    /// </summary>
    public static class Config
    {
        public static T Get<T>(string key, T defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            if (value == null)
                return defaultValue;
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }
    }
}
