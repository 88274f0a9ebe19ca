/*
 * Keeps the service trace level in a registry value under HKLM, applies it to NLog, and points
 * NLog's file output at a file named by the caller. GetTraceLevelFromRegistry clamps the stored
 * level to 0–5. SetTraceLevel saves a level and then applies it through SetNLogLevel, which sets
 * the global threshold. SetLogFile either redirects the file targets that already exist or creates
 * a new one. Both SetLogFile and SetNLogLevel end with ReconfigExistingLoggers, so loggers that
 * were created earlier see the change.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using MonitorService.Model.Utils;
using NLog;
using NLog.Targets;

namespace MonitorService.Model
{
  public static class TraceUtils
  {
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    public static ServiceTraceLevel GetTraceLevelFromRegistry()
    {
      using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(Branding.Strings.IniLocationRegistryKey))
      {
        if (subKey != null)
        {
          // A missing value reads as 1. The stored value is clamped, so 9 becomes 5 and -3 becomes
          // 0 before the cast to ServiceTraceLevel.
          int level = (int)subKey.GetValue("TraceLevel", 1);
          if (level < 0)
          {
            level = 0;
          }
          if (level > 5)
          {
            level = 5;
          }
          return (ServiceTraceLevel)level;
        }
      }
      // Reached only when the key cannot be opened, for example when it does not exist.
      return ServiceTraceLevel.Info;
    }

    public static void SetLogFile(string value)
    {
      // A null configuration is replaced by an empty one, so the target search and AddTarget below
      // have something to work on.
      if (NLog.LogManager.Configuration == null)
      {
        NLog.LogManager.Configuration = new NLog.Config.LoggingConfiguration();
      }
      // Only the first two FileTargets, in the order AllTargets lists them, are considered: the
      // first as the main log and the second as the error log.
      Target[] fileTargetNames = NLog.LogManager.Configuration.AllTargets.Where(o => o is FileTarget).ToArray();
      if (fileTargetNames.Length > 0)
      {
        var fileTargetLog = fileTargetNames[0] as FileTarget;

        if (!String.IsNullOrEmpty(fileTargetLog.FileName.ToString()))
        {
          // The main log moves to the services logs directory; for example, value "Monitor" gives
          // Monitor.log there.
          fileTargetLog.FileName = Path.Combine(ManagementConfig.LogsDirectoryPathServices, value + ".log");
        }
        if (fileTargetNames.Length > 1)
        {
          var fileTargetError = fileTargetNames[1] as FileTarget;

          // The second target is renamed to value.errors.tsv only if its current name without
          // extension ends in "errors", as "svc.errors.tsv" does.
          if (!String.IsNullOrEmpty(fileTargetError.FileName.ToString()) &&
            Path.GetFileNameWithoutExtension(fileTargetError.FileName.ToString()).EndsWith("errors"))
          {
            fileTargetError.FileName = Path.Combine(ManagementConfig.LogsDirectoryPathServices, value + ".errors.tsv");
          }
        }
      }
      else
      {
        // With no FileTarget configured, a new one writes value.log under NLog's ${basedir} and
        // receives every logger at Trace and above. The global threshold set by SetNLogLevel still
        // filters it.
        var fileTarget = new FileTarget();
        fileTarget.FileName = Path.Combine("${basedir}", value + ".log");
        NLog.LogManager.Configuration.AddTarget("File Target", fileTarget);
        NLog.LogManager.Configuration.LoggingRules.Add(new NLog.Config.LoggingRule("*", LogLevel.Trace, fileTarget));
      }

      NLog.LogManager.ReconfigExistingLoggers();
    }

    public static void SetTraceLevel(ServiceTraceLevel serviceTraceLevel)
    {
      // The key is opened writable. If it is missing, nothing is stored, but the level is still
      // applied to NLog below.
      using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(Branding.Strings.IniLocationRegistryKey, true))
      {
        if (subKey != null)
        {
          subKey.SetValue("TraceLevel", (int)serviceTraceLevel, RegistryValueKind.DWord);
        }
      }
      SetNLogLevel(serviceTraceLevel);
    }

    public static void SetNLogLevel(ServiceTraceLevel serviceTraceLevel)
    {
      // Any ServiceTraceLevel not listed in the switch leaves the threshold at Trace.
      var nlogTraceLevel = LogLevel.Trace;
      switch (serviceTraceLevel)
      {
        case ServiceTraceLevel.Trace:
          nlogTraceLevel = LogLevel.Trace;
          break;

        case ServiceTraceLevel.Debug:
          nlogTraceLevel = LogLevel.Debug;
          break;

        case ServiceTraceLevel.Info:
          nlogTraceLevel = LogLevel.Info;
          break;

        case ServiceTraceLevel.Warning:
          nlogTraceLevel = LogLevel.Warn;
          break;

        case ServiceTraceLevel.Error:
          nlogTraceLevel = LogLevel.Error;
          break;

        case ServiceTraceLevel.Fatal:
          nlogTraceLevel = LogLevel.Fatal;
          break;
      }

      // Drops events below this level for every logger, on top of the per-rule levels.
      NLog.LogManager.GlobalThreshold = nlogTraceLevel;
      NLog.LogManager.ReconfigExistingLoggers();
    }
  }
}
