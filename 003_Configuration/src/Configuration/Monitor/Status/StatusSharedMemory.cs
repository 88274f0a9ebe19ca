/*
 * Shares one fixed-layout status record between processes through a named, machine-wide memory
 * section guarded by a named mutex. StatusSharedMemory creates or opens both objects and copies
 * the whole record in or out only while holding the mutex. MonitorStatusReader opens a read-only
 * view and turns the raw record into a MonitorStatus with a managed string and DateTime values.
 * When the mutex can't be taken in time, it returns a fixed error status instead. A writer and a
 * reader meet only when built with the same section name, since both object names derive from it.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Dalsanor.Common;

namespace Configuration.Monitor.Status
{
    /// <summary>
    /// Stored as the int field of the shared record, so each value's number is what crosses
    /// processes; renumbering breaks a reader and writer built apart.
    /// </summary>
    public enum ConfigurationStatusType
    {
        OK = 0,             // 0000 0000, message type = 0
        Warnings = 1,       // 0000 0001, message type = 0
        Errors = 2          // 0000 0010, message type = 0
    }

    public class MonitorStatusReader : IDisposable
    {
        /// <summary>
        /// Returned whenever the record can't be read, so callers see Errors with this text rather
        /// than stale or zeroed data.
        /// </summary>
        private static readonly MonitorStatus UnknownStatus = new MonitorStatus()
        {
            Status = ConfigurationStatusType.Errors,
            Message = "UNKNOWN - Status from monitoring agent is unavailable, but monitoring is active"
        };

        private readonly StatusSharedMemory _sharedMemory;
        private readonly TimeSpan _timeout;

        /// <summary>
        /// A reader started before any writer still creates the section, zero-filled, so Read then
        /// gives counts 0, times MinValue, status OK and an empty message.
        /// </summary>
        public MonitorStatusReader(string sectionName, TimeSpan timeout)
        {
            _timeout = timeout;
            _sharedMemory = new StatusSharedMemory(sectionName, true);
        }

        /// <summary>
        /// Message is copied up to its first null character.
        /// </summary>
        public unsafe MonitorStatus Read()
        {
            ConfigurationStatusData data;

            if (_sharedMemory.TryRead(_timeout, out data))
            {
                // deal with the nullable/dereference stuff here not in the above
                // function as dereferencing char* to a string means copying and so
                // therfore means a trip via the stack which adds pressure that this
                // function is to avoid.
                return new MonitorStatus
                {
                    TotalEventsLogFile = data.TotalEventsLogFile,
                    LastEventUtcTimeLogFile = TimestampToDateTimeUtc(data.LastEventTimeLogFile),
                    TotalEventsSyslog = data.TotalEventsSyslog,
                    LastEventUtcTimeSyslog = TimestampToDateTimeUtc(data.LastEventTimeSyslog),
                    Status = data.Status,
                    Message = new string(data.Message),
                };
            }

            return UnknownStatus;
        }

        public void Dispose()
        {
            _sharedMemory.Dispose();
        }

        /// <summary>
        /// Times are Windows FILETIME values; 0 marks no event yet and maps to DateTime.MinValue
        /// rather than 1601-01-01.
        /// </summary>
        private static DateTime TimestampToDateTimeUtc(long timestamp)
        {
            if (timestamp == 0)
            {
                return DateTime.MinValue;
            }

            return DateTime.FromFileTimeUtc(timestamp);
        }
    }

    /// <summary>
    /// Must match the writer byte for byte: four longs at offsets 0–31, Status at 32, then 1024
    /// UTF-16 chars from 36, total rounded up to 2088.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    unsafe struct ConfigurationStatusData
    {
        public long TotalEventsLogFile;
        public long LastEventTimeLogFile;
        public long TotalEventsSyslog;
        public long LastEventTimeSyslog;

        public ConfigurationStatusType Status;

        public fixed char Message[1024];
    }

    public struct MonitorStatus
    {
        public long TotalEventsLogFile;
        public DateTime LastEventUtcTimeLogFile;
        public long TotalEventsSyslog;
        public DateTime LastEventUtcTimeSyslog;
        public ConfigurationStatusType Status;
        public string Message;
    }

    /// <summary>
    /// Owns the section, its view and the mutex; every copy of the record happens under the mutex
    /// so no side sees a half-written record.
    /// </summary>
    class StatusSharedMemory : IDisposable
    {
        readonly MemoryMappedFile _mapping;
        readonly MemoryMappedViewAccessor _viewAccessor;
        readonly Mutex _mutex;
        bool _disposed = false;

        public StatusSharedMemory(string sectionName, bool readOnly)
        {
            Arg.IsNotNullOrEmpty(sectionName, nameof(sectionName));

            // The Global prefix puts both objects in the machine-wide namespace, so processes in
            // other sessions open the same ones.
            string sharedSectionName = "Global\\SFAM-stats-" + sectionName;
            string mutexName = "Global\\SFAM-mutex-" + sectionName;

            // These rules grant full control to LocalSystem and Administrators, and they take
            // effect only when this call creates the section.
            MemoryMappedFileSecurity permissions = new MemoryMappedFileSecurity();
            
            permissions.AddAccessRule(new AccessRule<MemoryMappedFileRights>(
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                MemoryMappedFileRights.FullControl, 
                AccessControlType.Allow));
            
            permissions.AddAccessRule(new AccessRule<MemoryMappedFileRights>(
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), 
                MemoryMappedFileRights.FullControl, 
                AccessControlType.Allow));

            _mapping = MemoryMappedFile.CreateOrOpen(
                sharedSectionName,
                // In reality the underlying OS will use the size of a page of
                // memory as the minimum size. On amd64 that's 4k.
                Math.Max(4096, Marshal.SizeOf(typeof(ConfigurationStatusData))),
                MemoryMappedFileAccess.ReadWrite,
                MemoryMappedFileOptions.None,
                permissions,
                HandleInheritability.None);

            // Size 0 maps the whole section; a read-only view makes writes through this instance
            // fail.
            _viewAccessor = _mapping.CreateViewAccessor(0, 0, readOnly ? MemoryMappedFileAccess.Read : MemoryMappedFileAccess.ReadWrite);

            var mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                MutexRights.FullControl, 
                System.Security.AccessControl.AccessControlType.Allow));
            mutexSecurity.AddAccessRule(new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                MutexRights.FullControl,
                System.Security.AccessControl.AccessControlType.Allow));

            bool created;
            // Opened if it exists, otherwise created; it is not owned either way, so construction
            // never blocks.
            _mutex = new Mutex(false, mutexName, out created, mutexSecurity);
        }

        public bool TryRead(TimeSpan timeout, out ConfigurationStatusData data)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("StatusSharedMemory is used after being disposed.");
            }

            try
            {
                // A false result means the timeout elapsed, and the method falls through to return
                // false with a zeroed record.
                if (_mutex.WaitOne(timeout))
                {
                    try
                    {
                        _viewAccessor.Read(0, out data);
                        return true;
                    }
                    finally
                    {
                        _mutex.ReleaseMutex();
                    }
                }
            }
            catch (AbandonedMutexException)
            {
                // The previous owner exited while holding the mutex; this thread now owns it, so
                // it releases it and reports failure without reading.
                _mutex.ReleaseMutex();
            }

            data = default(ConfigurationStatusData);
            return false;
        }

        public bool TryWrite(TimeSpan timeout, ref ConfigurationStatusData data)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("StatusSharedMemory is used after being disposed.");
            }

            try
            {
                if (_mutex.WaitOne(timeout))
                {
                    try
                    {
                        // Overwrites the whole record from offset 0.
                        _viewAccessor.Write(0, ref data);

                        return true;
                    }
                    finally
                    {
                        _mutex.ReleaseMutex();
                    }
                }
            }
            catch (AbandonedMutexException)
            {
                _mutex.ReleaseMutex();
            }

            return false;
        }

        public void Dispose()
        {
            // The flag makes later reads and writes throw; the view is closed before the mapping
            // it came from.
            _disposed = true;

            _viewAccessor?.Dispose();
            _mapping?.Dispose();
            _mutex?.Dispose();
        }
    }
}
