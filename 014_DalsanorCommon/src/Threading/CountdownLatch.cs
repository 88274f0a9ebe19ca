using System;
using System.Threading;

namespace Dalsanor.Common.Threading
{
    /// <summary>
    /// Implementation of a "latch", a synchronization mechanism that blocks a number of threads until some series
    /// of actions in other threads complete.
    /// Construct an instance with the number of actions to signal, pass that instance to those actions,
    /// and then from the main thread call WaitOne() or WaitOne(timeout) method which blocks the thread until
    /// all actions complete and call Signal().
    /// </summary>
    public class CountdownLatch : IDisposable
    {
        /// <summary>
        /// Only changed through Interlocked.Decrement, so concurrent Signal calls never lose a
        /// decrement.
        /// </summary>
        private long _count;
        private readonly ManualResetEvent _event;

        public CountdownLatch(long initialCount)
        {
            Arg.Satisfies(
                initialCount >= 0,
                "initialCount",
                "Initial count cannot be negative.");

            _count = initialCount;
            // A latch created with zero is already open, so WaitOne returns at once.
            _event = new ManualResetEvent(_count == 0);
        }

        public long Remains
        {
            get { return _count; }
        }

        public WaitHandle WaitHandle
        {
            get { return _event; }
        }

        /// <summary>
        /// Call to decrement the number of actions that are signaled.
        /// </summary>
        public void Signal()
        {
            // Only the call that takes the count exactly to zero sets the event; extra Signal
            // calls drive the count negative and leave the event set.
            if (Interlocked.Decrement(ref _count) == 0)
            {
                _event.Set();
            }
        }

        /// <summary>
        /// Call to wait until all other threads have completed
        /// </summary>
        public bool WaitOne()
        {
            return _event.WaitOne();
        }

        /// <summary>
        /// Call to wait until all other threads have completed or the timeout expires.
        /// </summary>
        public bool WaitOne(TimeSpan timeout)
        {
            return _event.WaitOne(timeout);
        }

        public void Dispose()
        {
            // Disposing while threads still wait on the handle leaves them with a closed event.
            _event.Close();
        }
    }
}
