/*
 * Checks that the file-log settings reach the engine log: with a Warn threshold an error is
 * written and an info line is not, and once file logging is off nothing more is written. The
 * shared Settings.Default values are saved first and put back in finally, so other tests see them
 * unchanged.
 */
using System;
using System.IO;
using NUnit.Framework;
using UIComponents.Properties;

namespace Quabevel.Tests.UIComponentsTests
{
    public class DebuggingTests
    {
        [Test]
        public void UpdateLogState_AppliesTheFileLogSettingsToTheEngineLog()
        {
            var settings = Settings.Default;
            var (enabled, level, path) = (settings.FileLogEnabled, settings.FileLogLevel, settings.FileLogPath);
            // A fresh GUID file name keeps the test from writing into any existing log.
            settings.FileLogPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            try
            {
                (settings.FileLogEnabled, settings.FileLogLevel) = (true, (int)CLI.LogLevel.Warn);
                // Setting changes reach CLI.Log only through UpdateLogState, so it is called again
                // after each change.
                Debugging.UpdateLogState();
                CLI.Log.Write(CLI.LogLevel.Info, "info");
                CLI.Log.Write(CLI.LogLevel.Error, "error");

                settings.FileLogEnabled = false;
                Debugging.UpdateLogState();
                CLI.Log.Write(CLI.LogLevel.Error, "after");

                var log = File.ReadAllText(settings.FileLogPath);
                Assert.That(log, Does.Contain("error").And.Not.Contain("info").And.Not.Contain("after"));
            }
            finally
            {
                File.Delete(settings.FileLogPath);
                (settings.FileLogEnabled, settings.FileLogLevel, settings.FileLogPath) = (enabled, level, path);
            }
        }
    }
}
