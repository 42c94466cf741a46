using System;
using System.Collections.Generic;

using CLI;
using Sentry;

namespace Logging
{
    /// <summary>
    /// Error reports of all parts. They go to Sentry, started without a DSN (none is known, so Sentry sends nothing),
    /// and to the engine's file log.
    /// </summary>
    public static class LoggingSentry
    {
        /// <summary>
        /// Guids already reported in this process. Never cleared, so each guid reports once per
        /// process. Locked because callers can be on several threads.
        /// </summary>
        private static readonly HashSet<string> _reportedGuids = new HashSet<string>();

        public static void Init(string version)
        {
            SentrySdk.Init(options =>
            {
                options.Dsn = SentryConstants.DisableSdkDsnValue;
                options.Release = version;
            });
            Log.Write(LogLevel.Info, "Started " + version);
        }

        public static void CaptureException(Exception ex)
        {
            SentrySdk.CaptureException(ex);
            Log.Write(LogLevel.Error, ex.GetType().FullName + ": " + ex.Message);
        }

        /// <summary>Reports the exception together with its message and stack.</summary>
        public static void CaptureExceptionAndMessage(Exception ex)
        {
            SentrySdk.CaptureException(ex);
            SentrySdk.CaptureMessage(ex.Message, SentryLevel.Error);
            Log.Write(LogLevel.Error, ex.ToString());
        }

        /// <summary>Reports the exception only the first time the given place (guid) reports one.</summary>
        public static void CaptureExceptionAndMessageOnce(Exception ex, string guid)
        {
            // Only the set is locked; the first caller for a guid reports, and later ones return.
            lock (_reportedGuids)
            {
                if (!_reportedGuids.Add(guid))
                    return;
            }
            // The guid is tagged on both events so they can be grouped by place.
            SentrySdk.CaptureException(ex, scope => scope.SetTag("guid", guid));
            SentrySdk.CaptureMessage(ex.Message, scope => scope.SetTag("guid", guid), SentryLevel.Error);
            Log.Write(LogLevel.Error, guid + " " + ex);
        }

        /// <summary>
        /// The breadcrumb rides along with later Sentry events.
        /// </summary>
        public static void Write(string category, string key, string value)
        {
            SentrySdk.AddBreadcrumb(key + ": " + value, category, data: new Dictionary<string, string> { { key, value } });
            Log.Write(LogLevel.Info, category + " " + key + ": " + value);
        }
    }
}
