/*
 * Opens the named status section with a read-write view and keeps a timeout and an all-zero status
 * record; disposing releases the view, mapping and mutex.
 */
using System;

namespace Configuration.Monitor.Status
{
    public class MonitorStatusWriter : IDisposable
    {
        private readonly StatusSharedMemory _sharedMemory;
        private readonly TimeSpan _timeout;
        ConfigurationStatusData _data;

        public MonitorStatusWriter(string sectionName, TimeSpan timeout)
        {
            _timeout = timeout;
            _sharedMemory = new StatusSharedMemory(sectionName, false);
            _data = default(ConfigurationStatusData);
        }

        public void Dispose()
        {
            _sharedMemory.Dispose();
        }
    }
}
