using System;
using System.IO;

namespace IBM.Selnetec.Diagnostics
{
    /// <summary>
    /// Appends timestamped lines "time type [category] message" to a text file. Writes from
    /// several threads (the installer's worker and its forms) are serialized.
    /// </summary>
    public class TextLog
    {
        private readonly string fileName;
        private readonly object sync = new object();

        public TextLog(string _fileName)
        {
            fileName = _fileName;
        }

        public string FileName
        {
            get { return fileName; }
        }

        public void Write(TextLogEntryType type, string category, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-11} [{2}] {3}{4}",
                DateTime.Now, type, category, message, Environment.NewLine);

            lock (sync)
            {
                File.AppendAllText(fileName, line);
            }
        }
    }
}
