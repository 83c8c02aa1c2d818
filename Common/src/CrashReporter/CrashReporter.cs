/*
 * Builds a crash report from session details and a list of error entries, and stores it as JSON
 * that is XORed with a repeating key and Base64-encoded, one line per commit, in a file under the
 * user's application data folder. A caller constructs the report, adds entries with AddToReport,
 * then calls CommitToDisk. Later, UploadToEndpoint reads every stored line back, decodes it and
 * POSTs each report on its own thread. It then deletes the file, and a report whose send fails
 * appends itself again under the shared lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Common;
using Newtonsoft.Json;

namespace CrashReporter
{
    public class KatastrofaReport
    {
        private static readonly string _xorKey = "YOUR_XOR_KEY";
        private readonly string _operatingSystemName;
        private readonly string _applicationVersion;
        private const string _apiToken = "YOUR_API_TOKEN";
        /// <summary>
        /// Holds the "session" key, set by the constructor, and the "errors" key, set on each
        /// commit.
        /// </summary>
        private readonly Dictionary<string, object> _report = new Dictionary<string, object>();
        private readonly List<object> _errors = new List<object>();
        private readonly string _reportFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\.pelrerex\\CrashReport.dat";
        private readonly Dictionary<string, string> _sessionInfo = new Dictionary<string, string>();
        /// <summary>
        /// Static, so it is shared by every instance that writes the same file.
        /// </summary>
        private static readonly object _fileLock = new object();

        public KatastrofaReport(string ApplicationVersion)
        {
            try {
                _operatingSystemName = VersionUtilities.WindowsVersion();
            } catch {
                _operatingSystemName = "Unknown Operating System";
            }
            _applicationVersion = ApplicationVersion;
            AddSessionInfo("version", _applicationVersion);
            AddSessionInfo("os", _operatingSystemName);
            // Month and day have no leading zeros, and the time uses a 12-hour clock with an AM/PM
            // marker.
            AddSessionInfo("datetime", DateTime.Now.ToString("M/d/yyyy hh:mm:ss tt"));
            _report["session"] = _sessionInfo;
        }

        public void AddToReport(KatastrofaObject katastrofa)
        {
            // The anonymous type's property names become the JSON keys of each error entry.
            _errors.Add(new { Exception = katastrofa.Exception, Info = katastrofa.Info, AdditionalData = katastrofa.AdditionalData });
        }

        public void AddSessionInfo(string key, string value)
        {
            // Dictionary.Add throws on a duplicate key, so "version", "os" and "datetime" cannot
            // be added again after construction.
            _sessionInfo.Add(key, value);
        }

        private List<string> LoadFromDisk()
        {
            try {
                var ReportList = new List<string>();
                // FileMode.Open throws when the file is missing, so this returns null and the
                // upload reports false.
                using(var FileStream = File.Open(_reportFile, FileMode.Open)) {
                    using(var reader = new StreamReader(FileStream)) {
                        string line;
                        while((line = reader.ReadLine()) != null) {
                            // A corrupt line is skipped; the others are still sent.
                            try {
                                ReportList.Add(_XORdecrypt(line));
                            } catch(FormatException) {
                            }
                        }
                    }
                }
                return ReportList;
            } catch(Exception) {
                return null;
            }
        }

        public bool CommitToDisk()
        {
            // The same list object is stored each time, so the serialized report always carries
            // the current entries.
            _report["errors"] = _errors;
            try {
                using(var FileStream = File.Open(_reportFile, FileMode.Append)) {
                    using(var writer = new StreamWriter(FileStream)) {
                        // Base64 output contains no line breaks, so each commit stays on exactly
                        // one line for LoadFromDisk to read back.
                        writer.WriteLine(_XORencrypt(JsonConvert.SerializeObject(_report)));
                    }
                }
                // Entries are cleared only after the write succeeds, so a failed commit keeps them
                // for the next attempt.
                _errors.Clear();
                return true;
            } catch(Exception) {
                return false;
            }
        }

        private static string _XORencrypt(string text)
        {
            var textArray = Encoding.UTF8.GetBytes(text);
            var outputArray = new byte[textArray.Length];
            for(var i = 0; i < textArray.Length; i++) {
                // The key is indexed per byte, not per character. With a four-character key, byte
                // 5 uses key character 1. The cast keeps only the low 8 bits.
                outputArray[i] = (byte)(textArray[i] ^ _xorKey[i % _xorKey.Length]);
            }
            return Convert.ToBase64String(outputArray);
        }

        static string _XORdecrypt(string text)
        {
            // Throws FormatException on text that is not valid Base64, which LoadFromDisk catches
            // per line.
            var textArray = Convert.FromBase64String(text);
            var outputArray = new byte[textArray.Length];
            for(var i = 0; i < textArray.Length; i++) {
                outputArray[i] = (byte)(textArray[i] ^ _xorKey[i % _xorKey.Length]);
            }
            return Encoding.UTF8.GetString(outputArray);
        }

        public bool UploadToEndpoint(string endpoint)
        {
            var ReportList = LoadFromDisk();
            if(ReportList == null)
                return false;
            // Held until the file is deleted, so a report that fails to send is written back after.
            lock(_fileLock) {
                try {
                    foreach(var report in ReportList) {
                        // Threads are not joined, so true means the sends were started and not
                        // that they succeeded.
                        var endThread = new Thread(() => _SendReport(report, endpoint));
                        endThread.Start();
                    }
                    if(File.Exists(_reportFile)) {
                        File.Delete(_reportFile);
                    }
                    return true;
                } catch(Exception) {
                    return false;
                }
            }
        }

        private void _SendReport(string report, string endpoint)
        {
            try {
                using(var client = new WebClient()) {
                    var parameters = new System.Collections.Specialized.NameValueCollection();
                    parameters.Add("data", report);
                    client.UploadValues("https://" + endpoint + "/crash_reporter/accept/" + _apiToken + "/", "POST", parameters);
                }
            } catch(Exception) {
                // The report is kept for the next upload.
                lock(_fileLock) {
                    try {
                        // The report is re-encoded so the file keeps the same one-line-per-report
                        // format.
                        File.AppendAllText(_reportFile, _XORencrypt(report) + Environment.NewLine);
                    } catch(Exception) {
                    }
                }
            }
        }

    }

    /// <summary>
    /// One error entry. Its exception, info and additional data may each be null, depending on the
    /// constructor used.
    /// </summary>
    public class KatastrofaObject
    {
        public Exception Exception;
        public string Info;
        public Dictionary<string, string> AdditionalData;

        public KatastrofaObject(Exception exception, string info = null, Dictionary<string, string> additionalData = null)
        {
            Exception = exception;
            Info = info;
            AdditionalData = additionalData;
        }

        public KatastrofaObject(Exception exception, Dictionary<string, string> additionalData = null)
        {
            Exception = exception;
            Info = null;
            AdditionalData = additionalData;
        }

        public KatastrofaObject(string info, Dictionary<string, string> additionalData = null)
        {
            Exception = null;
            Info = info;
            AdditionalData = additionalData;
        }
    }
}
