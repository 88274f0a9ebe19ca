/*
 * Hands out one shared SerializedDb per database file. The first request for a file opens its
 * connection, and AddRef counts every hand-out. KillConnection drops the entry and closes the
 * connection, so the next request for that file opens a new one. A single lock guards the table.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Dalsanor.Common;

namespace Configuration.Management.Database.Utils
{
    /// <summary>
    /// Keeps one SerializedDb, on one open connection, per database file.
    /// </summary>
    static class SerializedDbManager
    {
        private static readonly object _sync = new object();
        /// <summary>
        /// Keyed by the file string as given, compared case-sensitively, so two spellings of one
        /// path get separate connections.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<SerializedDb, SQLiteConnection>> _dbs =
            new Dictionary<string, KeyValuePair<SerializedDb, SQLiteConnection>>();

        /// <summary>
        /// Returns the shared SerializedDb of the file with one more reference; Release gives it back.
        /// </summary>
        public static SerializedDb GetDb(string dbFile)
        {
            lock (_sync)
            {
                KeyValuePair<SerializedDb, SQLiteConnection> entry;
                if (!_dbs.TryGetValue(dbFile, out entry))
                {
                    var conn = new SQLiteConnection("Data Source={0}".FormatWith(dbFile));
                    // Opened inside the lock, so concurrent first requests for a file create one
                    // connection.
                    conn.Open();
                    entry = new KeyValuePair<SerializedDb, SQLiteConnection>(new SerializedDb(dbFile, conn), conn);
                    _dbs[dbFile] = entry;
                }
                entry.Key.AddRef();
                return entry.Key;
            }
        }

        public static void KillConnection(string dbFile)
        {
            lock (_sync)
            {
                KeyValuePair<SerializedDb, SQLiteConnection> entry;
                if (_dbs.TryGetValue(dbFile, out entry))
                {
                    // A file with no entry is ignored.
                    _dbs.Remove(dbFile);
                    entry.Value.Close();
                    entry.Value.Dispose();
                }
            }
        }
    }
}
