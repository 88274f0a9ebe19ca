/*
 * Finds the timestamp of the last recognisable log line in a file. It reads only the final 2048
 * bytes and returns the latest match of either of two timestamp formats as UTC; any failure yields
 * false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NLog;

namespace ConfigurationAgent.Statistics
{
    internal static class LogFileStats
    {
        private static readonly Regex LogLineRegex = new Regex("^(\\d{8}T\\d{6})\\s.+", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        private static readonly Regex LogLineRegex2 = new Regex("^(\\d{4}-\\d{2}-\\d{2}T\\d{2}:\\d{2}:\\d{2}.\\d{3}Z)\\s.+", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public static bool TryGetLastEventTimeInLogFile(string logFilePath, out DateTime eventTime)
        {
            eventTime = DateTime.MinValue;
            try
            {
                // The share flags let the file be read while another process still writes to it,
                // renames it or deletes it.
                using (var fstream = File.Open(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    // Files under 64 bytes are treated as holding no usable event.
                    if (fstream.Length < 64)
                    {
                        return false;
                    }

                    // Seeks to at most 2048 bytes before the end. For a 5000-byte file reading
                    // starts at 2952, so the first line read may begin mid-line.
                    var position = fstream.Length - Math.Min(fstream.Length, 2048);
                    fstream.Position = position;

                    using (var reader = new StreamReader(fstream, Encoding.UTF8))
                    {
                        var lastLine = reader.ReadLine();
                        // Every line is tested and later matches overwrite earlier ones, so the
                        // last line with a timestamp wins; lines without one leave eventTime as it
                        // was.
                        while (lastLine != null)
                        {
                            var match = LogLineRegex.Match(lastLine);
                            if (match.Success)
                            {
                                eventTime = DateTime.ParseExact(match.Groups[1].Value, "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
                            }
                            else
                            {
                                match = LogLineRegex2.Match(lastLine);
                                if (match.Success)
                                {
                                    eventTime = DateTime.ParseExact(match.Groups[1].Value, "yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
                                }
                            }

                            lastLine = reader.ReadLine();
                        }
                    }

                    // False when no line in the tail matched either format.
                    return eventTime != DateTime.MinValue;
                }
            }
            catch (Exception e)
            {
                // A missing or unopenable file, or a timestamp that ParseExact rejects, ends here
                // and returns false.
                Log.Debug("Failed to get last event time from file {0}. {1}.", logFilePath, e.Message);
                //ignore
            }

            return false;
        }
    }
}
