/*
 * Counts the warning and error events routed to it and shows the running totals in the console
 * window title, ahead of the title it was constructed with. Fatal and Error both raise the error
 * count, and Warn raises the warning count. Any other level leaves both the counts and the title
 * unchanged.
 */
using System;
using System.Threading;
using NLog;
using NLog.Targets;
using Dalsanor.Common;

namespace MonitorService.Model
{
    [Target("Stats")]
    public sealed class StatsTarget : Target
    {
        private readonly string _title;
        private int _errors;
        private int _warnings;

        public StatsTarget(string title)
        {
            _title = title;
        }

        protected override void Write(LogEventInfo logEvent)
        {
            if (null == logEvent)
            {
                return;
            }

            var print = false;
            if (logEvent.Level == LogLevel.Fatal)
            {
                // Interlocked keeps the counts exact if events are written from several threads.
                Interlocked.Increment(ref _errors);
                print = true;
            }
            else if (logEvent.Level == LogLevel.Error)
            {
                Interlocked.Increment(ref _errors);
                print = true;
            }
            else if (logEvent.Level == LogLevel.Warn)
            {
                Interlocked.Increment(ref _warnings);
                print = true;
            }

            if (print)
            {
                // This is reached only after an increment, so at least one count is positive. For
                // example, 2 errors and 0 warnings give "2 errors - " followed by the title.
                if (_errors > 0 && _warnings > 0)
                {
                    Console.Title = "{0} errors, {1} warnings - {2}".FormatWith(_errors, _warnings, _title);
                }
                else if (_errors > 0)
                {
                    Console.Title = "{0} errors - {1}".FormatWith(_errors, _title);
                }
                else
                {
                    Console.Title = "{0} warnings - {1}".FormatWith(_warnings, _title);
                }
            }
        }
    }
}
