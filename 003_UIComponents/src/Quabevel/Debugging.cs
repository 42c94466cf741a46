using UIComponents.Properties;

namespace Quabevel
{
    /// <summary>Diagnostics switches taken from the user settings.</summary>
    public static class Debugging
    {
        /// <summary>Applies the file log settings (FileLogEnabled, FileLogLevel, FileLogPath) to the engine's log.</summary>
        public static void UpdateLogState()
        {
            var settings = Settings.Default;
            var path = string.IsNullOrEmpty(settings.FileLogPath) ? CLI.Log.DefaultLogFilePath() : settings.FileLogPath;
            // An empty path means the engine's default file. When disabled the level is set to
            // Off, which also stops a log that was already running.
            CLI.Log.ActivateFileLog(path, settings.FileLogEnabled ? (CLI.LogLevel)settings.FileLogLevel : CLI.LogLevel.Off);
        }
    }
}
