using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using NLog;

namespace MonitorService.Model.Utils
{
    /// <summary>
    /// Watches one registry key and raises RegChanged when its values change. The key is read
    /// again every PollInterval (default 2 s) and compared with the last read, so it works with
    /// any registry the process sees, Mono's file registry included.
    /// </summary>
    public class RegistryMonitor : IDisposable
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly RegistryHive _hive;
        private readonly string _subKey;
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private Thread _thread;

        public event EventHandler RegChanged;

        public RegistryMonitor(RegistryHive hive, string subKey)
        {
            _hive = hive;
            _subKey = subKey;
            PollInterval = TimeSpan.FromSeconds(2);
        }

        public TimeSpan PollInterval { get; set; }

        public void Start()
        {
            if (_thread != null)
                return;
            _stop.Reset();
            _thread = new Thread(Run) { IsBackground = true, Name = "RegistryMonitor " + _subKey };
            _thread.Start();
        }

        public void Stop()
        {
            if (_thread == null)
                return;
            _stop.Set();
            _thread.Join();
            _thread = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Run()
        {
            var last = ReadValues();
            while (!_stop.WaitOne(PollInterval))
            {
                var current = ReadValues();
                if (current.Count == last.Count && !current.Except(last).Any())
                    continue;
                last = current;
                try
                {
                    var handler = RegChanged;
                    if (handler != null)
                        handler(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Log.ErrorException("RegChanged handler failed", ex);
                }
            }
        }

        private HashSet<string> ReadValues()
        {
            var values = new HashSet<string>();
            try
            {
                using (var root = RegistryKey.OpenBaseKey(_hive, RegistryView.Default))
                using (var key = root.OpenSubKey(_subKey))
                {
                    if (key != null)
                    {
                        foreach (var name in key.GetValueNames())
                            values.Add(name + "=" + Convert.ToString(key.GetValue(name)));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Cannot read registry key {0}: {1}", _subKey, ex.Message);
            }
            return values;
        }
    }
}
