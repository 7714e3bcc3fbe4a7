using System;
using System.IO;

namespace RalriVio
{
    /// <summary>
    /// The app's log: one line per entry ("time [tag] message") in a text file in the app's data
    /// folder, which the settings page copies out or deletes. It sits in the root namespace, where
    /// every caller (pages, managers and the Android head's services) finds it.
    /// </summary>
    public static class Logger
    {
        static readonly object fileLock = new object();

        public static string LogFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Log.txt");

        /// <summary>
        /// Writes the entry to the console and to the log file.
        /// </summary>
        public static void Log(string message, string tag)
        {
            Console.WriteLine($"[{tag}] {message}");
            LogFile(message, tag);
        }

        public static void Log(Exception ex, string tag)
        {
            Log(GetInnerMessage(ex), tag);
        }

        /// <summary>
        /// Writes the entry to the log file only; a failed write is ignored so that logging never
        /// stops the caller.
        /// </summary>
        public static void LogFile(string message, string tag)
        {
            try
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{tag}] {message}{Environment.NewLine}");
                }
            }
            catch { }
        }

        /// <summary>
        /// The whole log, or an empty text when there is none yet.
        /// </summary>
        public static string ReadLogFile()
        {
            lock (fileLock)
                return File.Exists(LogFilePath) ? File.ReadAllText(LogFilePath) : "";
        }

        public static void DeleteLogFile()
        {
            lock (fileLock)
                if (File.Exists(LogFilePath))
                    File.Delete(LogFilePath);
        }

        /// <summary>
        /// The message of the innermost exception, which names the real cause (the outer ones are
        /// usually wrappers such as AggregateException or HttpRequestException).
        /// </summary>
        public static string GetInnerMessage(Exception ex)
        {
            if (ex == null)
                return "";
            while (ex.InnerException != null)
                ex = ex.InnerException;
            return ex.Message;
        }
    }
}
