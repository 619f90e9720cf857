/*
 * Routes every public log method into Write, which formats one timestamped line and appends it to
 * a per-day file. Appends are serialized by a lock that the singleton accessor shares. The folder
 * is resolved once from configuration and cached, and any failure while formatting or writing is
 * discarded.
 */
using System;
using System.Configuration;
using System.IO;

namespace PACT.COMMON
{
    /// <summary>
    /// Writes "time level source message" lines to Logs/PACT_yyyyMMdd.log under the application
    /// (appSettings "LogPath" may name another folder). Logging never throws into the caller.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// One lock guards the lazy singleton, the cached folder and the file appends.
        /// </summary>
        private static readonly object _Lock = new object();
        private static Logger _Instance;
        private static string _LogFolder;

        private Logger()
        {
        }

        /// <summary>
        /// Creates the instance on first call; the static log methods do not use it.
        /// </summary>
        public static Logger Instance()
        {
            lock (_Lock)
            {
                if (_Instance == null)
                    _Instance = new Logger();
                return _Instance;
            }
        }

        public static void InfoLog(string message)
        {
            Write("INFO", null, message);
        }

        public static void DebugLog(string message)
        {
            Write("DEBUG", null, message);
        }

        public static void DebugLog(string source, string message)
        {
            Write("DEBUG", source, message);
        }

        public static void DebugLog(string source, string message, object detail)
        {
            Write("DEBUG", source, Join(message, detail));
        }

        public static void ErrorLog(string message)
        {
            Write("ERROR", null, message);
        }

        public static void ErrorLog(string source, Exception ex)
        {
            // A null exception logs an empty message; otherwise ToString includes the type,
            // message and stack trace.
            Write("ERROR", source, ex == null ? string.Empty : ex.ToString());
        }

        public static void ErrorLog(string source, string message, string detail)
        {
            Write("ERROR", source, Join(message, detail));
        }

        private static string Join(string message, object detail)
        {
            // For example Join("saved", 42) gives "saved 42"; a null or empty detail leaves the
            // message alone.
            string text = detail == null ? string.Empty : detail.ToString();
            return string.IsNullOrEmpty(text) ? message : message + " " + text;
        }

        private static void Write(string level, string source, string message)
        {
            try
            {
                // One timestamp feeds both the line and the file name, so the date in a line
                // always matches its file.
                DateTime now = DateTime.Now;
                string line = now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " "
                    + (string.IsNullOrEmpty(source) ? "-" : source) + " " + message + Environment.NewLine;
                lock (_Lock)
                {
                    string folder = LogFolder();
                    Directory.CreateDirectory(folder);
                    // AppendAllText opens, writes and closes the file on each call, creating the
                    // file when absent.
                    File.AppendAllText(Path.Combine(folder, "PACT_" + now.ToString("yyyyMMdd") + ".log"), line);
                }
            }
            catch (Exception)
            {
            }
        }

        // The application's root is the AppDomain's base folder, hosted or not.
        private static string LogFolder()
        {
            // _LogFolder is only read and set inside Write's lock, so it is computed once.
            if (_LogFolder == null)
            {
                string setting = ConfigurationManager.AppSettings["LogPath"];
                // Leading ~, / and \ are stripped, so "~/AppLogs" becomes AppLogs under the base
                // folder.
                _LogFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.IsNullOrWhiteSpace(setting) ? "Logs" : setting.TrimStart('~', '/', '\\'));
            }
            return _LogFolder;
        }
    }
}
