/*
 * Gives the process one logger, created on first use, whose lines go to log.txt in a .pelrerex
 * folder under the roaming application data folder.
 */
using System;
using System.IO;

namespace Logger
{
    /// <summary>
    /// Appends time-stamped lines to the log file in the settings folder.
    /// </summary>
    public class Log
    {
        private static Log _instance;

        private readonly string _logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".pelrerex", "log.txt");

        public static Log Instance
        {
            get { return _instance ?? (_instance = new Log()); }
        }

        public void WriteToLog(string text)
        {
            // The lock lets one thread append at a time; the folder is created again on each write
            // if it is missing.
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_logFile));
                File.AppendAllText(_logFile, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {text}{Environment.NewLine}");
            }
        }
    }
}
