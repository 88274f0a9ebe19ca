/*
 * Sets up the console window and NLog output for an interactive run. The constructor prints the
 * title with the executing assembly's version, sets it as the window title and widens the window.
 * It then adds a colored console target and a StatsTarget to the active configuration. Key presses
 * passed to ProcessKeyInput move the console rule's minimum level through ChangeLogLevel and
 * SetLogLevel, which share _logLevel as the current threshold ordinal. Only the console rule is
 * adjusted, so the stats rule stays at Warn and the window-title counts do not depend on console
 * verbosity.
 */
using System;
using System.Reflection;
using NLog;
using NLog.Config;
using NLog.Targets;
using Dalsanor.Common;

namespace MonitorService.Model
{
    public class ConsoleLog
    {
        /// <summary>
        /// Upper bound of the adjustable range. Fatal lies above it, so SetLogLevel never disables
        /// Fatal on the console rule.
        /// </summary>
        private static readonly LogLevel MaxLevel = LogLevel.Error;

        private readonly LoggingRule _consoleLoggingRule;

        private int _logLevel;

        /// <summary>
        /// Targets and rules are added to LogManager.Configuration directly (an empty one is made
        /// when no NLog configuration was loaded).
        /// </summary>
        public ConsoleLog(string applicationTitle, bool printTitle = true)
        {
            var title = "{0}. Version {1}.".FormatWith(applicationTitle, Assembly.GetExecutingAssembly().GetName().Version);

            if (printTitle)
            {
                Console.WriteLine(title);
            }

            Console.Title = title;

            // Resizing can throw when no console window exists or the width exceeds the allowed
            // maximum; a failure only skips the resize.
            try
            {
                if (Console.WindowWidth < 110)
                {
                    Console.WindowWidth = 110;
                }
            }
            catch
            {
                // ignored
            }

            var consoleTarget = CreateConsoleTarget();

            // With no loaded NLog configuration there is nothing to add targets to, so an empty
            // one is created first.
            if (LogManager.Configuration == null)
            {
                LogManager.Configuration = new LoggingConfiguration();
            }

            LogManager.Configuration.AddTarget("console", consoleTarget);
            var statsTarget = new StatsTarget(title);
            LogManager.Configuration.AddTarget("stats", statsTarget);
            _consoleLoggingRule = new LoggingRule("*", LogLevel.Trace, consoleTarget);
            LogManager.Configuration.LoggingRules.Add(_consoleLoggingRule);
            // A Warn minimum means StatsTarget only receives Warn, Error and Fatal, which are the
            // levels it counts.
            var statsLoggingRule = new LoggingRule("*", LogLevel.Warn, statsTarget);
            LogManager.Configuration.LoggingRules.Add(statsLoggingRule);
            // Loggers created before this call keep their old routing until they are reconfigured.
            LogManager.ReconfigExistingLoggers();

            _logLevel = 0; //all
        }

        /// <summary>
        /// '-' shows fewer levels, '+' shows more and 'c' clears the screen; matching is
        /// case-sensitive and other keys do nothing.
        /// </summary>
        public void ProcessKeyInput(char key)
        {
            if ('-' == key)
            {
                ChangeLogLevel(1);
            }
            if ('+' == key)
            {
                ChangeLogLevel(-1);
            }
            if ('c' == key)
            {
                Console.Clear();
            }
        }

        public void SetLogLevel(LogLevel level)
        {
            _logLevel = level.Ordinal;

            // Example for Warn (ordinal 3): Trace, Debug and Info are disabled, and Warn and Error
            // are enabled. Fatal stays as the constructor set it.
            for (var i = LogLevel.Trace.Ordinal; i <= MaxLevel.Ordinal; i++)
            {
                if (i < _logLevel)
                {
                    _consoleLoggingRule.DisableLoggingForLevel(LogLevel.FromOrdinal(i));
                }
                else
                {
                    _consoleLoggingRule.EnableLoggingForLevel(LogLevel.FromOrdinal(i));
                }
            }
            LogManager.ReconfigExistingLoggers();
        }

        private void ChangeLogLevel(int delta)
        {
            // The result is clamped to Trace..Error: at Error (4), '-' gives min(5, 4) = 4, and at
            // Trace, '+' gives max(-1, 0) = 0.
            SetLogLevel(LogLevel.FromOrdinal(Math.Max(Math.Min(_logLevel + delta, MaxLevel.Ordinal), LogLevel.Trace.Ordinal)));
            // Draws one ■ per shown level from Error down and one dot per hidden level, so Info
            // (2) prints -[■■■..]+ (Info).
            Console.WriteLine("Log details: -[{0}{1}]+ ({2})", new string('■', MaxLevel.Ordinal - _logLevel + 1), new string('.', _logLevel), LogLevel.FromOrdinal(_logLevel));
        }


        private static Target CreateConsoleTarget()
        {
            var target = new ColoredConsoleTarget();

            target.Layout = "${time} ${level} ${message}";

            target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule("level == LogLevel.Fatal",
                ConsoleOutputColor.White, ConsoleOutputColor.Red));
            target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule("level == LogLevel.Error",
                ConsoleOutputColor.White, ConsoleOutputColor.Red));
            target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule("level == LogLevel.Warn",
                ConsoleOutputColor.Black, ConsoleOutputColor.Yellow));
            target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule("level == LogLevel.Info",
                ConsoleOutputColor.White, ConsoleOutputColor.NoChange));
            target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule("level == LogLevel.Debug",
                ConsoleOutputColor.Gray, ConsoleOutputColor.NoChange));
            target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule("level == LogLevel.Trace",
                ConsoleOutputColor.DarkGray, ConsoleOutputColor.NoChange));

            return target;
        }
    }
}
