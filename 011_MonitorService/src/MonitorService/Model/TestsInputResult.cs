/*
 * Defines serializable input and result classes for group, UID and connection tests.
 * TestSharePointResult is turned into XML text by SerializeToString and read back by
 * DeserializeFromString, and both use an XmlSerializer with a default XmlRootAttribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace MonitorService.Model
{
    [Serializable]
    public class IsInGroupResult
    {
        public bool Successful;
        public string Error;
    }

    [Serializable]
    public class TranslateUIDResult
    {
        public string SID;
        public string Error;
    }

    /// <summary>
    /// Structure to return Sharepoint Connection result to Monitor.
    /// </summary>
    [Serializable]
    public class TestSharePointResult
    {
        public bool Successful;
        public string Message;
        public string Version;

        /// <summary>
        /// Expects XML in the shape SerializeToString writes; XmlSerializer throws
        /// InvalidOperationException on text that doesn't match this type.
        /// </summary>
        public static TestSharePointResult DeserializeFromString(string xml)
        {
            using (TextReader reader = new StringReader(xml))
            {
                var serializer = new XmlSerializer(typeof(TestSharePointResult), new XmlRootAttribute());
                return (TestSharePointResult)serializer.Deserialize(reader);
            }
        }
    }

    public static class TestSharePointResultExtensions
    {
        public static string SerializeToString(this TestSharePointResult res)
        {
            using (var writer = new StringWriter())
            {
                var serializer = new XmlSerializer(typeof(TestSharePointResult), new XmlRootAttribute());
                // Mapping an empty prefix to an empty namespace stops XmlSerializer from adding
                // the xsi and xsd namespace declarations to the root element.
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                serializer.Serialize(writer, res, ns);
                // StringWriter reports UTF-16, so the XML declaration in the result names utf-16
                // however the string is encoded later.
                return writer.ToString();
            }
        }
    }

    /// <summary>
    /// Structure of input to call test nasuni from Monitor.
    /// </summary>
    [Serializable]
    public class TestNasuniInput
    {
        public string Host;
        public string ApiKeyName;
        public string ApiKeyValue;
        public NasuniApiProtocol? HostApiProtocol;
        public string ApiCaCert;
        public bool? ValidateHost;

        /// <summary>
        /// ApiKeyValue is left out of the text, and null nullable fields print as empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Host {0}, ApiKeyName {1}, Protocol {2}, Cert {3}, ValidateHost {4}",
                Host, ApiKeyName, HostApiProtocol, ApiCaCert, ValidateHost);
        }
    }

    /// <summary>
    /// Structure to return test nasuni result to Monitor.
    /// </summary>
    [Serializable]
    public class TestNasuniResult
    {
        [Serializable]
        public class NasuniValumeInfo
        {
            public string Name;
            public string Guid;
        }

        public bool Successful;
        public string Message;
        public string Version;
        public int? Os;
        public string Platform;
        public string SerialNumber;
        public string PlatformGuid;
        public string Hostname;
        public NasuniApiProtocol Protocol;
        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them or enumerate them on
        /// a new result.
        /// </summary>
        public List<string> IpList = new List<string>();
        public List<NasuniValumeInfo> Volumes = new List<NasuniValumeInfo>();
    }
}
