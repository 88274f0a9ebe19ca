using System;
using System.Collections.Generic;
using System.Globalization;
using MonitorService.Model.Output;
using NLog;

namespace MonitorService.Model
{
    /// <summary>
    /// General activity event object format
    /// </summary>
    public class ActivityEvent : IActivityEvent
    {
        public ActivityEvent()
        {
            // Defaults to the moment the event is created; sources that know the real time
            // overwrite it.
            TimeUtc = DateTime.UtcNow;
        }

        public DateTime TimeUtc { get; set; }

        public string HostName { get; set; }

        public string UserId { get; set; }

        public Operation Operation { get; set; }

        public ObjectType ObjectType { get; set; }

        public string Path { get; set; }

        public string RenamePath { get; set; }

        public string UncPath { get; set; }

        public string UncRenamePath { get; set; }

        public string ClientIp { get; set; }

        public Protocol Protocol { get; set; }

        public string ProtocolVersion { get; set; }

        public string VolumeId { get; set; }

        public string ShareName { get; set; }

        private Dictionary<string, string> _parameters;
        public IDictionary<string, string> Parameters
        {
            // Created on first access, with case-insensitive keys, so "Volume" and "volume" find
            // the same entry.
            get { return _parameters ?? (_parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)); }
        }

        public virtual string GetTsvHeaderLine()
        {
            return null;
        }

        /// <summary>
        /// Always produces 18 tab-separated columns; columns 8-11 are always empty and must stay so
        /// that later columns keep their positions.
        /// </summary>
        public string FormatTsvLine(IOutput output)
        {
            // Without milliseconds the time has no separators and no zone, e.g. 20240102T030405;
            // with them it looks like 2024-01-02T03:04:05.123Z. Tabs inside field values are not
            // escaped. With no output, UNC paths are left out.
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t{14}\t{15}\t{16}\t{17}",
                (output == null) || !output.GetUseMilliseconds() ? TimeUtc.ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture) : TimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture), //0
                HostName, //1
                UserId, //2
                Operation.ToTsvString(), //3
                ObjectType.ToTsvString(), //4
                Path, //5
                RenamePath, //6
                ClientIp, string.Empty, string.Empty, string.Empty, string.Empty, //7-11
                Protocol.ToTsvString(), //12
                (output != null && output.ReportUncPaths) ? UncPath : "", //13
                (output != null && output.ReportUncPaths) ? UncRenamePath : "", //14
                VolumeId, //15
                ShareName, //16
                ProtocolVersion); //17
        }
    }

    /// <summary>
    /// Extension methods for the IActivityEvent interface. Provide quick accessors for vendor specific headers.
    /// This may consume a bit more CPU for this at this point as it's dictionary lookup based, but we'll get back
    /// to optimization later.
    /// </summary>
    public static class ActivityEventExtension
    {

        /// <summary>
        /// Returns Dell Celerra zone name associated with the event. Some versions of Celerra servers may pass this information in the event parameters.
        /// </summary>
        /// <param name="e">current IActivityEvent instance.</param>
        /// <returns>Celerra/VNX zone name or empty string if the information is not available in the original event activity notification.</returns>
        public static string GetZoneName(this IActivityEvent e)
        {
            string res;
            if (e.Parameters.TryGetValue(ExtendedEventAttributes.ZONE_NAME, out res))
                return res;
            // An empty string means the parameter was absent, so callers cannot tell it apart from
            // an empty value that was actually sent.
            return "";
        }

        /// <summary>
        /// Returns Nasuni volume Id associated with the event.
        /// </summary>        
        /// <param name="e">current IActivityEvent instance.</param>
        /// <returns>Nasuni volume Id if available.</returns>
        public static string GetNasuniVolumeId(this IActivityEvent e)
        {
            string res;
            if (e.Parameters.TryGetValue(ExtendedEventAttributes.NASUNI_VOLUME, out res))
                return res;
            return "";
        }

        public static string GetAccountName(this IActivityEvent e)
        {
            string res;
            if (e.Parameters.TryGetValue(ExtendedEventAttributes.ACCOUNT_NAME, out res))
                return res;
            return "";
        }
    }
}
