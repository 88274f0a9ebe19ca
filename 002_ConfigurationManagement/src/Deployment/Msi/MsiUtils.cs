/*
 * Reads one value from a package's Property table through the native msi.dll API. It opens the
 * database read-only, runs a query view, fetches one record and copies its first field, then
 * closes every handle it opened. A nonzero return code becomes an InvalidOperationException that
 * names the failing call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Dalsanor.Common;

namespace Configuration.Management.Deployment.Msi
{
    /// <summary>
    /// Reads properties of an MSI package from its Property table through msi.dll (Windows only).
    /// </summary>
    public static class MsiUtils
    {
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_NO_MORE_ITEMS = 259;
        private const int ERROR_MORE_DATA = 234;
        /// <summary>
        /// Passed as the persist mode of MsiOpenDatabase, so the package is opened without changes.
        /// </summary>
        private static readonly IntPtr MSIDBOPEN_READONLY = IntPtr.Zero;

        public static Guid GetProductCode(string msiPath)
        {
            // Throws if the stored value isn't GUID text.
            return new Guid(GetProperty(msiPath, "ProductCode"));
        }

        public static string GetProductVersion(string msiPath)
        {
            return GetProperty(msiPath, "ProductVersion");
        }

        private static string GetProperty(string msiPath, string name)
        {
            Arg.IsNotNullOrEmpty(msiPath, "msiPath");
            // The handles start at zero, so when a call fails partway the finally block closes
            // only the ones that were opened.
            IntPtr db = IntPtr.Zero, view = IntPtr.Zero, record = IntPtr.Zero;
            try
            {
                Check(MsiOpenDatabase(msiPath, MSIDBOPEN_READONLY, out db), "MsiOpenDatabase", msiPath);
                // The name is a constant of this class, so it can sit in the query text.
                Check(MsiDatabaseOpenView(db, "SELECT `Value` FROM `Property` WHERE `Property` = '{0}'".FormatWith(name), out view), "MsiDatabaseOpenView", msiPath);
                Check(MsiViewExecute(view, IntPtr.Zero), "MsiViewExecute", msiPath);
                var r = MsiViewFetch(view, out record);
                // No row means the package lacks the property; this case gets its own message
                // instead of the generic error.
                if (r == ERROR_NO_MORE_ITEMS)
                    throw new InvalidOperationException("Property {0} not found in {1}.".FormatWith(name, msiPath));
                Check(r, "MsiViewFetch", msiPath);

                int size = 256;
                var value = new StringBuilder(size);
                r = MsiRecordGetString(record, 1, value, ref size);
                // When the buffer is too small, the call sets size to the needed length without
                // the terminating null, so one is added before retrying; a 300-character value
                // retries with 301.
                if (r == ERROR_MORE_DATA)
                {
                    size++;
                    value = new StringBuilder(size);
                    r = MsiRecordGetString(record, 1, value, ref size);
                }
                Check(r, "MsiRecordGetString", msiPath);
                return value.ToString();
            }
            finally
            {
                // Handles are closed in the reverse order of opening.
                if (record != IntPtr.Zero) MsiCloseHandle(record);
                if (view != IntPtr.Zero) MsiCloseHandle(view);
                if (db != IntPtr.Zero) MsiCloseHandle(db);
            }
        }

        private static void Check(int result, string function, string msiPath)
        {
            // Any nonzero code fails here, so the expected codes (no more items, more data) are
            // handled before Check is called.
            if (result != ERROR_SUCCESS)
                throw new InvalidOperationException("{0} failed for {1} with error {2}.".FormatWith(function, msiPath, result));
        }

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiOpenDatabase(string szDatabasePath, IntPtr phPersist, out IntPtr phDatabase);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiDatabaseOpenView(IntPtr hDatabase, string szQuery, out IntPtr phView);

        [DllImport("msi.dll")]
        private static extern int MsiViewExecute(IntPtr hView, IntPtr hRecord);

        [DllImport("msi.dll")]
        private static extern int MsiViewFetch(IntPtr hView, out IntPtr hRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiRecordGetString(IntPtr hRecord, int iField, StringBuilder szValueBuf, ref int pcchValueBuf);

        [DllImport("msi.dll")]
        private static extern int MsiCloseHandle(IntPtr hAny);
    }
}
