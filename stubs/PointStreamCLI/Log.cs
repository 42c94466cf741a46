// Stand-in for the native point-cloud engine (CLI): its file log.
using System;
using System.IO;

namespace CLI
{
    public static class Log
    {
        private static readonly object _lock = new object();
        private static StreamWriter _writer;
        private static LogLevel _level = LogLevel.Off;

        /// <summary>True if the file log could not be started.</summary>
        public static bool LogInitFailed { get; private set; }

        /// <summary>Where the file log goes unless told otherwise.</summary>
        public static string DefaultLogFilePath()
        {
            return Path.Combine(Path.GetTempPath(), "PointStreamCLI.log");
        }

        /// <summary>Writes the engine's messages of the given level and above to the file at path; LogLevel.Off stops the file log.</summary>
        public static void ActivateFileLog(string path, LogLevel level)
        {
            lock (_lock)
            {
                _writer?.Dispose();
                _writer = null;
                _level = level;
                LogInitFailed = false;
                if (level == LogLevel.Off)
                    return;
                try
                {
                    var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                    _writer = new StreamWriter(stream) { AutoFlush = true };
                }
                catch (Exception)
                {
                    LogInitFailed = true;
                }
            }
        }

        /// <summary>Writes a message to the file log if it is active for the message's level.</summary>
        public static void Write(LogLevel level, string message)
        {
            lock (_lock)
            {
                if (_writer == null || level < _level || level == LogLevel.Off)
                    return;
                _writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}");
            }
        }
    }
}
