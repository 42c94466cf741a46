/*
 * Status snapshot of one task, holding the same progress fields as TaskItem. Jobs starts out null
 * here, and CurrentJobIndex is null until a job index is set.
 */
using System.Collections.Generic;

using ConverterCommunicationModels;

namespace ConverterCommunicationModels
{
    public class StatusInfo
    {
        public static readonly string FilenamePrefix = "~$status-";

        public string TaskId { get; set; } = "";
        public double PercentDone { get; set; } = 0;
        public TaskItem.StatusCode Status { get; set; } = TaskItem.StatusCode.Unknown;
        public List<TaskJobInfo> Jobs { get; set; }
        public int? CurrentJobIndex { get; set; }
        public string CurrentStepName { get; set; }
    }
}
