/*
 * Writes diagnostic lines to a daily file under a Logs folder relative to the working directory.
 */
using System;
using System.IO;

namespace RecordServer.Log
{
    /// <summary>
    /// Appends one line a call to Logs/yyyyMMdd.log: time, type, tag and message.
    /// </summary>
    public static class Logger
    {
        private const string LOG_DIR = "Logs";
        /// <summary>
        /// Shared by all callers so appends happen one at a time.
        /// </summary>
        private static readonly object _lock = new object();

        public static void Trace(string tag, string msg, LogType type)
        {
            // Taken once, so the file's date and the line's stamp come from the same instant.
            DateTime now = DateTime.Now;
            lock (_lock)
            {
                Directory.CreateDirectory(LOG_DIR);
                File.AppendAllText(Path.Combine(LOG_DIR, now.ToString("yyyyMMdd") + ".log"),
                    now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + type + "] " + tag + ": " + msg + Environment.NewLine);
            }
        }
    }
}
