/*
 * Entry point of the agent. Without an interactive session, it sets the log level from the
 * registry and runs the Windows service. Otherwise it builds an App on the INI path, starts it and
 * reads keys from the console until 'q', leaving the using block to stop and dispose the App. Any
 * exception escaping Main is logged as fatal and rethrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using ConfigurationAgent.Management;
using ConfigurationAgent.Utils;
using Dalsanor.Common;
using MonitorService.Model;

namespace ConfigurationAgent
{
    /// <summary>
    /// A non-interactive session runs the Windows service (under Mono: mono-service). Otherwise
    /// the agent runs in the console until 'q' is pressed.
    /// </summary>
    static class Program
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The INI path recorded in the registry; without one, the INI file beside the executable.
        /// </summary>
        public static string GetIniFilePath()
        {
            // For example, an empty registry value gives the INI file name from the branding
            // strings, placed in the folder of the running assembly.
            string file = FileMonitorInstallation.GetIniFilePath();
            if (file.IsNullOrEmpty())
                file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Branding.Strings.IniFileName);
            return file;
        }

        static void Main(string[] args)
        {
            try
            {
                UnhandledExceptionsLogger.Initialize();

                if (!Environment.UserInteractive)
                {
                    TraceUtils.SetNLogLevel(TraceUtils.GetTraceLevelFromRegistry());
                    ServiceBase.Run(new ServiceBase[] { new Service() });
                }
                else
                {
                    var logs = new ConsoleLog("ConfigurationAgent", true);
                    using (var app = new App(GetIniFilePath()))
                    {
                        app.Start();
                        Console.WriteLine("The agent has been started. Press 'q' to terminate, +/- to change logging verbosity.");
                        while (true)
                        {
                            // Keys are lower-cased, so 'Q' also quits. Any other key goes to the
                            // console log, which uses + and - to change verbosity.
                            var c = char.ToLower(Console.ReadKey(true).KeyChar);
                            if ('q' == c)
                                break;
                            logs.ProcessKeyInput(c);
                        }
                        Console.WriteLine("\nStopping...\n");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.FatalException("Unhandled exception.", ex);
                throw;
            }
        }
    }
}
