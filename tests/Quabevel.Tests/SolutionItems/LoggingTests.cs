/*
 * Checks what the Sentry wrapper and the event tracker write to a file log. Before each test the
 * log goes to a new temp file at Info level. After each test, teardown switches logging off for
 * that path and then deletes the file, so every test reads only its own lines.
 */
using System;
using System.IO;
using CLI;
using Logging;
using NUnit.Framework;
using PostHog.Model;

namespace Quabevel.Tests.SolutionItems
{
    public class LoggingTests
    {
        private string _logPath;

        [SetUp]
        public void ActivateFileLog()
        {
            _logPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".log");
            Log.ActivateFileLog(_logPath, LogLevel.Info);
        }

        [TearDown]
        public void StopFileLog()
        {
            // Turned off before the delete, so nothing logged later writes to this path.
            Log.ActivateFileLog(_logPath, LogLevel.Off);
            File.Delete(_logPath);
        }

        /// <summary>
        /// The same guid is captured twice, so only the first exception may appear, prefixed by the
        /// guid. A different guid has to be logged again, and the release string given to Init must
        /// show up as well.
        /// </summary>
        [Test]
        public void CaptureExceptionAndMessageOnce_ReportsAGuidOnce()
        {
            LoggingSentry.Init("1.2.3.abc");
            var guid = Guid.NewGuid().ToString();

            LoggingSentry.CaptureExceptionAndMessageOnce(new InvalidOperationException("first failure"), guid);
            LoggingSentry.CaptureExceptionAndMessageOnce(new InvalidOperationException("second failure"), guid);
            LoggingSentry.CaptureExceptionAndMessageOnce(new InvalidOperationException("other place"), Guid.NewGuid().ToString());

            var log = File.ReadAllText(_logPath);
            Assert.That(log, Does.Contain("1.2.3.abc"));
            Assert.That(log, Does.Contain(guid + " System.InvalidOperationException: first failure"));
            Assert.That(log, Does.Not.Contain("second failure"));
            Assert.That(log, Does.Contain("other place"));
        }

        /// <summary>
        /// An event line gives the event name, the product and version, then the properties in the
        /// order they were set. A Capture after Deinit must write nothing.
        /// </summary>
        [Test]
        public void EventTracker_WritesEventsWithTheirProperties_UntilStopped()
        {
            EventTracker.Inst.Init(EventTracker.Product.Revit, "1.2.3.abc");
            EventTracker.Inst.Capture("RevitPanoOpened", new Properties().SetEventProperty("SourceType", "Local").SetEventProperty("ResultCode", "Success"));
            EventTracker.Inst.Deinit();
            EventTracker.Inst.Capture("RevitVisibilityToggled");

            var log = File.ReadAllText(_logPath);
            Assert.That(log, Does.Contain("Event RevitPanoOpened (Revit 1.2.3.abc) SourceType=Local, ResultCode=Success"));
            Assert.That(log, Does.Not.Contain("RevitVisibilityToggled"));
        }
    }
}
