/*
 * Each method enters its lock mode at once, blocking until the lock is granted, and returns a
 * releaser bound to the matching exit method. Disposing the releaser leaves the lock; the releaser
 * must be disposed on the thread that entered, as ReaderWriterLockSlim requires.
 */
using System;
using System.Threading;

namespace Dalsanor.Common
{
    /// <summary>
    /// Takes a lock now and releases it when the returned object is disposed, for use in a using block.
    /// </summary>
    public static class ReaderWriterLockSlimExtensions
    {
        public static IDisposable GetReadLock(this ReaderWriterLockSlim rwLock)
        {
            rwLock.EnterReadLock();
            // The delegate binds this lock instance and mode, so the exit always matches the
            // entry.
            return new LockReleaser(rwLock.ExitReadLock);
        }

        public static IDisposable GetWriteLock(this ReaderWriterLockSlim rwLock)
        {
            rwLock.EnterWriteLock();
            return new LockReleaser(rwLock.ExitWriteLock);
        }

        public static IDisposable GetUpgradeableReadLock(this ReaderWriterLockSlim rwLock)
        {
            rwLock.EnterUpgradeableReadLock();
            return new LockReleaser(rwLock.ExitUpgradeableReadLock);
        }

        private sealed class LockReleaser : IDisposable
        {
            private Action _exit;

            public LockReleaser(Action exit)
            {
                _exit = exit;
            }

            public void Dispose()
            {
                // Swapping in null makes Dispose run the exit at most once, even if it is called
                // twice or from two threads.
                Action exit = Interlocked.Exchange(ref _exit, null);
                if (exit != null)
                    exit();
            }
        }
    }
}
