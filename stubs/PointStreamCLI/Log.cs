// Stand-in for the native point-cloud engine (CLI): its file log.
using System;

namespace CLI
{
    public static class Log
    {
        /// <summary>True if the file log could not be started.</summary>
        public static bool LogInitFailed
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>Where the file log goes unless told otherwise.</summary>
        public static string DefaultLogFilePath()
        {
            throw new NotImplementedException();
        }

        /// <summary>Writes the engine's messages of the given level and above to the file at path.</summary>
        public static void ActivateFileLog(string path, LogLevel level)
        {
            throw new NotImplementedException();
        }
    }
}
