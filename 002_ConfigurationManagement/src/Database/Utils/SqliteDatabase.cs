using System;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using Dapper;
using NLog;
using Dalsanor.Common;

namespace Configuration.Management.Database.Utils
{
    /// <summary>
    /// A SQLite database file shared by reference count. The constructor creates the file if needed,
    /// runs the embedded schema script and takes the first reference; Dispose releases one reference.
    /// </summary>
    public abstract class SqliteDatabase : IDisposable
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private int _refCount;
        private readonly string _connectionString;
        private readonly string _readOnlyConnectionString;

        protected SqliteDatabase(string filePath, string schemaResourceName)
        {
            Arg.IsNotNullOrEmpty(filePath, nameof(filePath));
            Arg.IsNotNullOrEmpty(schemaResourceName, nameof(schemaResourceName));

            FilePath = filePath;
            // Not enlisted in an ambient System.Transactions transaction (one may be current on a
            // WCF callback thread): a batch commits with its own SQLiteTransaction.
            _connectionString = "Data Source={0};Enlist=False".FormatWith(filePath);
            _readOnlyConnectionString = "Data Source={0};Read Only=True;Enlist=False".FormatWith(filePath);

            var dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            string schema;
            using (var stream = GetType().Assembly.GetManifestResourceStream(schemaResourceName))
            {
                if (stream == null)
                    throw new InvalidOperationException("Schema resource {0} not found.".FormatWith(schemaResourceName));
                using (var reader = new StreamReader(stream))
                    schema = reader.ReadToEnd();
            }

            Log.Debug("Opening database {0}", filePath);
            using (var conn = GetConnection(false))
                conn.Execute(schema);

            _refCount = 1;
        }

        public string FilePath { get; }

        public void AddRef()
        {
            Interlocked.Increment(ref _refCount);
        }

        /// <summary>
        /// Returns an opened connection; the caller disposes it.
        /// </summary>
        public SQLiteConnection GetConnection(bool readOnly = true)
        {
            var conn = new SQLiteConnection(readOnly ? _readOnlyConnectionString : _connectionString);
            conn.Open();
            // Readers and the writer of search results work at the same time: a locked database is
            // waited for (up to 30 s) instead of failing at once.
            conn.Execute("pragma busy_timeout = 30000");
            return conn;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases one reference; returns true once the last one is gone.
        /// </summary>
        protected virtual bool Dispose(bool disposing)
        {
            var refCount = Interlocked.Decrement(ref _refCount);
            if (refCount > 0)
                return false;
            if (refCount == 0)
                Log.Debug("Database {0} closed", FilePath);
            return true;
        }
    }
}
