/*
 * Base for a monitoring agent that reads its settings from an INI file and keeps the NLog level in
 * step with a registry value. The constructor connects a ConfigFile watcher to
 * ConfigurationChanged and a RegistryMonitor that re-applies the trace level; Dispose releases
 * both. AgentParameters and QueryMonitoredHosts parse the INI file again on each call instead of
 * caching, so each call reflects the file as it is at that moment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;
using MonitorService.Model.Utils;
using NLog;

namespace MonitorService.Model
{
    public abstract class Agent : IAgent, IDisposable
    {
        private RegistryMonitor _log_level_monitor;
        private ConfigFile _iniFile;
        private bool _disposed = false;
        private readonly static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Left to derived classes, and nothing in this base class calls it.
        /// </summary>
        public abstract void RestartMeAsync();

        private ConfigFile Config { get { return _iniFile; } }

        /// <summary>
        /// The level is applied once from the registry before the monitor starts. Logging therefore
        /// uses the configured level even if the registry value never changes afterwards.
        /// </summary>
        public Agent(string iniFilePath, string logLevelRegKey)
        {
            _iniFile = new ConfigFile(iniFilePath);
            _iniFile.FileChanged += _iniFile_FileChanged;

            //Init logger
            TraceUtils.SetNLogLevel(TraceUtils.GetTraceLevelFromRegistry());

            _log_level_monitor = new RegistryMonitor(RegistryHive.LocalMachine, logLevelRegKey);
            _log_level_monitor.RegChanged += _log_level_monitor_RegChanged;
            _log_level_monitor.Start();
        }

        void _log_level_monitor_RegChanged(object sender, EventArgs e)
        {
            TraceUtils.SetNLogLevel(TraceUtils.GetTraceLevelFromRegistry());
        }

        private void _iniFile_FileChanged(object sender, EventArgs e)
        {
            // Passes on the watcher's own sender and arguments, not this agent.
            if (ConfigurationChanged != null)
                ConfigurationChanged.Invoke(sender, e);
        }

        //General agent configuration from Ini file, Section - AGENT 
        public IParamsDictionary AgentParameters
        {
            get
            {
                try
                {
                    var par = new ParamsDictionary();
                    // The file is opened from its path again on every read. In this class the
                    // ConfigFile instance supplies only the path and change notifications.
                    var iniFile = new IniFile(Config.IniFilePath);
                    foreach (var p in iniFile.GetSection("AGENT"))
                    {
                        par.Put(p.Key, p.Value);
                    }
                    return par;
                }
                catch (Exception)
                {
                    // Any exception raised while reading the file reaches the caller unchanged.
                    throw;
                }
            }
        }

        public Version AgentVersion
        {
            // Reports the version of the assembly that holds this class, which may differ from the
            // assembly of a derived agent.
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        public string DataDirectoryPath
        {
            // Like every member that reads Config, this is valid only before Dispose, because
            // Dispose sets the file to null.
            get { return Path.GetDirectoryName(Config.IniFilePath); }
        }

        public event EventHandler<EventArgs> ConfigurationChanged;
        public event EventHandler<EventArgs> TraceLevelChanged;

        //Read and return all hosts defined in the ini file
        public IList<IMonitoredHost> QueryMonitoredHosts()
        {
            Log.Trace("QueryMonitoredHosts");

            var result = new List<IMonitoredHost>();

            Log.Trace("Parse ini file '{0}'", Config.IniFilePath);

            //Read all data
            var ini = new IniFile(Config.IniFilePath);

            //Create monitored hosts        
            foreach (var section in ini.GetSectionNames())
            {
                // Sections with an unknown device type and the AGENT section are skipped rather
                // than treated as hosts.
                var deviceType = StorageDeviceTypes.GetDeviceTypeFromSectionName(section);
                if (deviceType == StorageDeviceType.Unknown || deviceType == StorageDeviceType.AgentSettings)
                    continue;

                Log.Trace("Create monitored host '{0}'", section);
                // Each host is built from its section name plus the whole parsed file.
                result.Add(MonitoredHost.CreateFromIniFile(section, ini));
            }

            return result;
        }

        public ServiceTraceLevel TraceLevel
        {
            get
            {
                return TraceUtils.GetTraceLevelFromRegistry();
            }
            set
            {
                // Writes and notifies only when the level actually changes, so setting the current
                // level again raises nothing. Listeners receive this agent as the sender and null
                // event arguments.
                if (TraceUtils.GetTraceLevelFromRegistry() != value)
                {
                    TraceUtils.SetTraceLevel(value);
                    if (TraceLevelChanged != null)
                        TraceLevelChanged.Invoke(this, null);
                }
            }
        }

        #region IDisposable implementation

        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls release the watcher and the monitor only
            // once.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_iniFile != null)
                    {
                        _iniFile.Dispose();
                        _iniFile = null;
                    }
                    if (_log_level_monitor != null)
                    {
                        _log_level_monitor.Dispose();
                        _log_level_monitor = null;
                    }
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
