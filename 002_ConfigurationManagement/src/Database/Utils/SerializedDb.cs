/*
 * Wraps one SQLite connection so that every Execute or Query call runs inside a long-lived
 * transaction, which is committed only every CommitInterval calls so that writes are batched. The
 * transaction is opened at construction and opened again on demand after each commit. A reference
 * count decides the locking: with a single holder, calls take no lock, and once a second reference
 * is added they are serialized through a Monitor. The last Release commits pending work and hands
 * the connection to SerializedDbManager.
 */
using System;
using System.Data.SQLite;
using System.Threading;

// This holds onto an open SQLiteTransaction, which holds onto a write lock, so no interprocess activity can happen during that time.
// This will cause interprocess contention.

#pragma warning disable 1591

namespace Configuration.Management.Database.Utils
{
    using Monitor = System.Threading.Monitor;

    class SerializedDb
    {
        /// <summary>
        /// With 250 Execute calls and no explicit Commit, commits happen after the 100th and the
        /// 200th call, leaving 50 uncommitted until Commit or Release.
        /// </summary>
        private static readonly long CommitInterval = 100;
        private readonly string _databaseFileName;
        private int _refCount;
        private readonly SQLiteConnection _connection;
        private SQLiteTransaction _transaction;
        private long _executionsSinceCommit;
        private ILockingStrategy _lock = new SingleThreadStrategy();

        public SerializedDb(string databaseFileName, SQLiteConnection connection)
        {
            _databaseFileName = databaseFileName;
            _connection = connection;
            _transaction = _connection.BeginTransaction();
        }
        
        public void Execute(Action<SQLiteConnection, SQLiteTransaction> action)
        {
            // The strategy is read into a local so that the same object is unlocked as was locked,
            // even if AddRef or Release swaps _lock during the call.
            var l = _lock;
            l.Lock();
            try
            {
                if (_transaction == null)
                    _transaction = _connection.BeginTransaction();
                // If the action throws, the counter does not advance and the transaction stays
                // open for the next call.
                action(_connection, _transaction);

                CommitIfNeeded();
            }
            finally
            {
                l.Unlock();
            }
        }

        public T Query<T>(Func<SQLiteConnection, SQLiteTransaction, T> func)
        {
            var l = _lock;
            l.Lock();
            try
            {
                if (_transaction == null)
                    _transaction = _connection.BeginTransaction();

                var t = func(_connection, _transaction);
                
                CommitIfNeeded();

                return t;
            }
            finally
            {
                l.Unlock();
            }
        }

        public void Commit()
        {
            var l = _lock;
            l.Lock();
            try
            {
                if (_transaction != null)
                {
                    _transaction.Commit();
                    _transaction.Dispose();
                    _transaction = null;
                }

                // Resetting the counter here means the next automatic commit comes a full interval
                // after an explicit one.
                _executionsSinceCommit = 0;
            }
            finally
            {
                l.Unlock();
            }
                
        }

        private void CommitIfNeeded()
        {
            _executionsSinceCommit++;
            if (_executionsSinceCommit >= CommitInterval)
            {
                _transaction.Commit();
                _transaction.Dispose();
                _transaction = null;
                _executionsSinceCommit = 0;
            }
        }
        
        public void AddRef()
        {
            // Interlocked keeps the count exact across threads; locking through Monitor starts
            // with the second reference.
            if (Interlocked.Increment(ref _refCount) > 1 && !(_lock is MultiThreadStrategy))
                _lock = new MultiThreadStrategy();
        }

        public void Release()
        {
            // Pending work is committed before the count drops, including by a holder that is not
            // the last.
            Commit();
            var refCount = Interlocked.Decrement(ref _refCount);
            if (refCount == 0)
            {
                SerializedDbManager.KillConnection(_databaseFileName);
                return;
            }
            if (refCount == 1)
                _lock = new SingleThreadStrategy();
        }
        
        private class SingleThreadStrategy : ILockingStrategy
        {
            public void Lock()
            {
            }

            public void Unlock()
            {
            }
        }

        private class MultiThreadStrategy : ILockingStrategy
        {
            private readonly object _lock = new object();
            
            public void Lock()
            {
                Monitor.Enter(_lock);
            }

            public void Unlock()
            {
                Monitor.Exit(_lock);
            }
        }
        
        private interface ILockingStrategy
        {
            void Lock();
            void Unlock();
        }
    }
}
