/*
 * Checks that MonitorStatusReader gives up after its 200 ms timeout instead of blocking. A helper
 * thread takes the section's named mutex and holds it while Read is called. The status read in
 * that window must be Errors with a message starting with UNKNOWN, and a read after release must
 * be OK.
 */
using System;
using System.Threading;
using Configuration.Monitor.Status;
using Xunit;

namespace Configuration.Tests
{
    public class MonitorStatusTests
    {
        [Fact]
        public void StatusThatCannotBeReadInTimeIsUnknown()
        {
            // A section named from a new GUID keeps the mutex name from meeting any other run or
            // process.
            var section = "TEST" + Guid.NewGuid().ToString("N");
            using (var reader = new MonitorStatusReader(section, TimeSpan.FromMilliseconds(200)))
            using (var held = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                // Another thread holds the section's mutex, as a writer in the middle of an update.
                var holder = new Thread(() =>
                {
                    using (var mutex = new Mutex(false, "Global\\SFAM-mutex-" + section))
                    {
                        mutex.WaitOne();
                        held.Set();
                        release.Wait();
                        mutex.ReleaseMutex();
                    }
                });
                holder.Start();
                // Waiting on held guarantees that the mutex is owned before Read starts.
                held.Wait();

                var status = reader.Read();
                release.Set();
                holder.Join();

                Assert.Equal(ConfigurationStatusType.Errors, status.Status);
                Assert.StartsWith("UNKNOWN", status.Message);
                // After the release, the same reader reads OK, so a timed-out read does not leave
                // the reader stuck.
                Assert.Equal(ConfigurationStatusType.OK, reader.Read().Status);
            }
        }
    }
}
