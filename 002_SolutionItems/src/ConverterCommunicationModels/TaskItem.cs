/*
 * Describes one queued task: its timestamps, source files, output and processing paths, a
 * StatusCode, a result code with failure text, and per-job progress. Static members give the
 * task-file folder under EnvConfig.SettingsBase and a filename prefix. EnsureLocation is the only
 * code here that creates that folder, so it must run before anything writes into TaskFileBase.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Quabevel;

namespace ConverterCommunicationModels
{
    public class TaskItem
    {
        public static string TaskFileBase => Path.Combine(EnvConfig.SettingsBase, "tasks");

        public static readonly string FilenamePrefix = "~$task-";

        public enum StatusCode
        {
            /// <summary>
            /// Unknown is zero, so it is also the default value of any StatusCode that has not been
            /// set.
            /// </summary>
            Unknown = 0,
            Pending,
            Processing,
            Storing,
            Error,
            Cancelling,
            Canceled,
            Stalled,
            Done,
            Validation
        }

        public string Id { get; set; } = "";
        public DateTime EnqueueDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime UpdateDate { get; set; }
        public List<string> SourceFiles { get; set; } = new List<string>();
        public string OutputBasePath { get; set; } = "";
        public string OutputDir { get; set; } = "";
        public string ProcessingPath { get; set; } = "";
        public string Name { get; set; }
        public StatusCode Status { get; set; } = StatusCode.Unknown;
        public int ResultCode { get; set; }
        public string FailedReason { get; set; }
        public List<TaskJobInfo> Jobs { get; set; }
        public int? CurrentJobIndex { get; set; }
        public string CurrentStepName { get; set; }

        public static void EnsureLocation()
        {
            if (!Directory.Exists(TaskFileBase))
                Directory.CreateDirectory(TaskFileBase);
        }
    }
}
