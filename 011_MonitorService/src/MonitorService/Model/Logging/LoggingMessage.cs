/*
 * Carries one logging frame's routing data (id, host and target-file flags) and its body as a char
 * array, and renders them as text for log output.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MonitorService.Model.Logging
{
    public class LoggingMessage
    {
        public LoggingMessage()
        {
        }

        public String Id { get; set; }
        public String Host { get; set; }
        public LogFileMask TargetFiles { get; set; }

        /// <summary>
        /// Null until SetBody or SetBodyLength runs, and GetBodyLength, GetBody users and ToString
        /// need it set.
        /// </summary>
        private char[] _body;

        public void SetBodyLength(long length)
        {
            if (length <1)
            {
                throw new ArgumentException("length cannot be less than 1");
            }
            // Replaces any previous body with length '\0' characters; lengths below 1 are rejected
            // above.
            this._body = new char[length];
        }

        public long GetBodyLength()
        {
            return _body.Length;
        }

        public char[] GetBody()
        {
            return _body;
        }

        public void SetBody(String str)
        {
            _body = str.ToArray();
        }

        /// <summary>
        /// Joins the names of the set flags with commas and returns "None" when none of the four is
        /// set. For example, Bulk plus SkipSyslog gives "Bulk,SkipSyslog".
        /// </summary>
        private String LogFileMaskToString(LogFileMask mask)
        {
            List<string> targets = new List<string>();
            if ((mask & LogFileMask.BulkLogFile) == LogFileMask.BulkLogFile)
                targets.Add("Bulk");
            if ((mask & LogFileMask.NotifyLogFile) == LogFileMask.NotifyLogFile)
                targets.Add("Notify");
            if ((mask & LogFileMask.SkipLogFile) == LogFileMask.SkipLogFile)
                targets.Add("SkipLogFile");
            if ((mask & LogFileMask.SkipSyslog) == LogFileMask.SkipSyslog)
                targets.Add("SkipSyslog");

            if (targets.Count == 0)
                return "None";
            else
                return String.Join(",", targets.ToArray());
        }

        public override string ToString()
        {
            return "Message id: " + Id + ", host: " + Host + ", targets: " + LogFileMaskToString(TargetFiles)
                 + ", size: " + GetBodyLength() + ", body: " + new String(_body);
        }
    }
}
