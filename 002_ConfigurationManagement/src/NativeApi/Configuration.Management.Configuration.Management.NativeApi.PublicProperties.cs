/*
 * Translates between a StorageDevice's extra properties and the flat list of name and value
 * strings exchanged with native code. A static table maps each property name to a public option
 * name, may limit the entry to one device type, and gives the text that replaces line feeds in
 * stored strings. GetExtraOptions reads the mapped properties by reflection into alternating names
 * and values, and SetExtraOptions takes the reverse path, turning each option name back into a
 * property through TranslateName and parsing its text into the property's type. Two properties may
 * share a public name, such as api-protocol for Nasuni and NetApp, and the device type decides
 * which one applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using MonitorService.Model;

namespace Configuration.Management.NativeApi
{
    public static class PublicProperties
    {
        /// <summary>
        /// Returns names and values as consecutive elements; a Nasuni device whose AmqpPort is 5672
        /// and whose ReadOptimize is true contributes the pairs amqp-port, 5672 and read-optimize,
        /// True.
        /// </summary>
        public static string[] GetExtraOptions (StorageDevice device)
        {
            // Keyed by public name, so two matching properties with the same public name leave
            // only the value read last; the device-type filter keeps the shared api-protocol names
            // from meeting for one device.
            var options = new Dictionary < string, string > ();
            var t = device.GetType ();

            foreach (var v in Map)
            {

                // The value is converted with ToString, so a bool becomes True or False and an
                // enum its member name; every mapped property is expected to exist on the device
                // and to hold a non-null value.
                var o = t.GetProperty (v.Key).GetValue (device, null).ToString ();

                // Only empty strings are left out, so the native side gets no entry for them; zero
                // and false are still sent.
                if (o.Length == 0) continue;

                // An entry tied to a device type is sent only for devices of that type, while an
                // entry typed Unknown is sent for any device.
                if (v.Value.Type == device.DeviceType || v.Value.Type == StorageDeviceType.Unknown)
                {
                    options[v.Value.Translated] = o;
                }
            }

            var result = new List < string > ();
            foreach (var o in options)
            {
                result.Add (o.Key);
                result.Add (o.Value);
            }

            return result.ToArray ();
        }

        /// <summary>
        /// Keyed by property name, and each entry's Name repeats its key; TranslateName returns
        /// whole entries, so callers also get the entry's NewLineSeparator.
        /// </summary>
        private static readonly Dictionary < String, NameMap > Map =
            new Dictionary < String, NameMap >
            {
                {
                    "ReadOptimize", new NameMap
                    {
                        Name = "ReadOptimize",
                        Translated = "read-optimize"
                    }
                },
                {
                    "ReportUserName", new NameMap
                    {
                        Name = "ReportUserName",
                        Translated = "report-username"
                    }
                },
                {
                    "ReportUncPath", new NameMap
                    {
                        Name = "ReportUncPath",
                        Translated = "report-uncpath"
                    }
                },
                {
                    "LoginUserName", new NameMap
                    {
                        Name = "LoginUserName",
                        Translated = "login"
                    }
                },
                {
                    "LoginPassword", new NameMap
                    {
                        Name = "LoginPassword",
                        Translated = "password"
                    }
                },
                {
                    "DiscardReorderedAcl", new NameMap
                    {
                        Name = "DiscardReorderedAcl",
                        Translated = "discard-reodered-acl"
                    }
                },
                {
                    "OfficeTempFileFiltering", new NameMap
                    {
                        Name = "OfficeTempFileFiltering",
                        Translated = "office-temp-file-filtering"
                    }
                },
                {
                    "UseMillisecondsTimestamp", new NameMap
                    {
                        Name = "UseMillisecondsTimestamp",
                        Translated = "use-ms-timestamp"
                    }
                },
                {
                    "AmqpPort", new NameMap
                    {
                        Name = "AmqpPort",
                        Translated = "amqp-port",
                        Type = StorageDeviceType.Nasuni
                    }
                },
                {
                    "AmqpUserName", new NameMap
                    {
                        Name = "AmqpUserName",
                        Translated = "amqp-user",
                        Type = StorageDeviceType.Nasuni
                    }
                },
                {
                    "AmqpUserPassword", new NameMap
                    {
                        Name = "AmqpUserPassword",
                        Translated = "amqp-password",
                        Type = StorageDeviceType.Nasuni
                    }
                },
                {
                    "NasuniApiProtocol", new NameMap
                    {
                        Name = "NasuniApiProtocol",
                        Translated = "api-protocol",
                        Type = StorageDeviceType.Nasuni
                    }
                },
                {
                    "NetAppApiProtocol", new NameMap
                    {
                        Name = "NetAppApiProtocol",
                        Translated = "api-protocol",
                        Type = StorageDeviceType.NetApp
                    }
                },
                {
                    "NasuniApiHttpsHostnameVerification", new NameMap
                    {
                        Name = "NasuniApiHttpsHostnameVerification",
                        Translated = "api-https-hostname-verification",
                        Type = StorageDeviceType.Nasuni
                    }
                },
                {
                    "NetAppApiHttpsHostnameVerification", new NameMap
                    {
                        Name = "NetAppApiHttpsHostnameVerification",
                        Translated = "api-https-hostname-verification",
                        Type = StorageDeviceType.NetApp
                    }
                },
                {
                    "SyslogTemplateText", new NameMap
                    {
                        Name = "SyslogTemplateText",
                        Translated = "syslog-template-text"
                    }
                },
                {
                    "TranslateUid", new NameMap
                    {
                        Name = "TranslateUid",
                        Translated = "translate-uid"
                    }
                },
                {
                    "TranslateUidBaseDn", new NameMap
                    {
                        Name = "TranslateUidBaseDn",
                        Translated = "translate-uid-base-dn"
                    }
                },
                {
                    "TranslateUidFilter", new NameMap
                    {
                        Name = "TranslateUidFilter",
                        Translated = "translate-uid-filter"
                    }
                },
                {
                    "NasuniApiCaCert", new NameMap
                    {
                        Name = "NasuniApiCaCert",
                        Translated = "api-ca-cert",
                        Type = StorageDeviceType.Nasuni,
                        NewLineSeparator = @"\n"
                    }
                },
                {
                    "NasuniApiKeyName", new NameMap
                    {
                        Name = "NasuniApiKeyName",
                        Translated = "api-key-name",
                        Type = StorageDeviceType.Nasuni
                    }
                },
                {
                    "NasuniApiKeyValue", new NameMap
                    {
                        Name = "NasuniApiKeyValue",
                        Translated = "api-key-value",
                        Type = StorageDeviceType.Nasuni
                    }
                },
                {
                    "NetAppApiCaCerts", new NameMap
                    {
                        Name = "NetAppApiCaCerts",
                        Translated = "api-ca-certs",
                        Type = StorageDeviceType.NetApp,
                        NewLineSeparator = @"\n"
                    }
                },
                {
                    "NetAppMode", new NameMap
                    {
                        Name = "NetAppMode",
                        Translated = "netapp-mode",
                        Type = StorageDeviceType.NetApp
                    }
                },
            };

        /// <summary>
        /// Returns the first entry whose public name matches and whose type is the given type or
        /// Unknown; api-protocol with NetApp skips the Nasuni entry and returns NetAppApiProtocol.
        /// </summary>
        public static NameMap TranslateName (string publicName, StorageDeviceType type)
        {
            foreach (var m in Map)
            {
                if (m.Value.Translated == publicName)
                {
                    if (type == m.Value.Type || m.Value.Type == StorageDeviceType.Unknown)
                        return m.Value;
                }
            }

            // With no match the public name is used as the property name too, with the default
            // separator, so SetExtraOptions then looks for a property literally named like the
            // option.
            return new NameMap
            {
                Name = publicName,
                Translated = publicName
            };
        }

        /// <summary>
        /// Each option is applied on its own: a failure is recorded and the remaining options are
        /// still set, and at the end all messages are thrown together, one per line. Options
        /// applied before a failure stay set on the device even though the method throws.
        /// </summary>
        public static void SetExtraOptions (StorageDevice device, Dictionary < string, string > values)
        {
            var result = new StringBuilder ();
            var t = device.GetType ();

            foreach (var o in values)
            {
                try
                {
                    var map = TranslateName (o.Key, device.DeviceType);
                    var p = t.GetProperty (map.Name);

                    // Enum values are parsed by member name, matching case; bool.Parse accepts
                    // true or false in any letter case, and int.Parse uses the current culture.
                    if (p.PropertyType.IsEnum) // Correctly handle Enum
                    {
                        p.SetValue (device, Enum.Parse (p.PropertyType, o.Value), null);
                    }
                    else if (p.PropertyType == typeof (string))
                    {
                        // Strings pass through NormalizeValue, which replaces each line feed with
                        // the entry's separator.
                        p.SetValue (device, NormalizeValue (o.Value, map), null);
                    }
                    else if (p.PropertyType == typeof (bool))
                    {
                        p.SetValue (device, bool.Parse (o.Value), null);
                    }
                    else if (p.PropertyType == typeof (int))
                    {
                        p.SetValue (device, int.Parse (o.Value), null);
                    }
                    else
                        throw new Exception (string.Format (
                                                 "Can't set property {3}:{4} {0} with type {1}. Dectype {2}",
                                                 p.Name,
                                                 p.PropertyType,
                                                 p.PropertyType.DeclaringType,
                                                 o.Key,
                                                 o.Value
                                                 ));
                }
                catch (System.Exception e)
                {
                    // Only the message is kept; it becomes one line of the combined exception
                    // thrown below.
                    result.AppendLine (e.Message);
                }

            }

            var succoss = result.ToString ();
            // An empty result means every option was applied.
            if (succoss.Length > 0)
                throw new Exception (succoss);
        }

        /// <summary>
        /// With the default separator a value of a, line feed, b is stored as a;b, while the CA
        /// certificate entries store a backslash and an n in place of the line feed.
        /// </summary>
        public static string NormalizeValue (string value, NameMap map)
        {
            value = ReplaceNewLineSeparator (value, map.NewLineSeparator);
            return value;
        }

        public static string ReplaceNewLineSeparator (string src, string value)
        {
            // Only line feeds are replaced, so a carriage return from a CRLF pair stays in the
            // value.
            return src.Replace ("\n", value);
        }
    }

    /// <summary>
    /// One extra option: the device property it maps to, the name native callers use, the device
    /// type it is limited to, and the text written in place of line feeds when a string value is
    /// stored.
    /// </summary>
    public class NameMap
    {
        public string Name { get; set; }
        public string Translated { get; set; }
        public StorageDeviceType Type { get; set; }
        /// <summary>
        /// Defaults to a semicolon; the CA certificate entries set it to a backslash followed by
        /// the letter n, two literal characters.
        /// </summary>
        public string NewLineSeparator { get; set; } = ";";
    }
}
