using System;
using System.Reflection;
using NLog;

namespace MonitorService.Model.Utils
{
    public static class LogUtils
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Logs what the process runs on: program and version, OS, runtime, user, folders.
        /// </summary>
        public static void DumpEnvironmentInfo()
        {
            var entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            Log.Info("Program: {0} {1}", entry.GetName().Name, entry.GetName().Version);
            Log.Info("OS: {0}, 64-bit OS: {1}, 64-bit process: {2}", Environment.OSVersion, Environment.Is64BitOperatingSystem, Environment.Is64BitProcess);
            Log.Info("Runtime: {0}", Environment.Version);
            Log.Info("Machine: {0}, user: {1}\\{2}", Environment.MachineName, Environment.UserDomainName, Environment.UserName);
            Log.Info("Base directory: {0}", AppDomain.CurrentDomain.BaseDirectory);
            Log.Info("Current directory: {0}", Environment.CurrentDirectory);
        }
    }
}
