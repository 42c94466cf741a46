/*
 * Checks that the converter's status and task files deserialize with Newtonsoft.Json into
 * StatusInfo and TaskItem, and that numeric status codes become TaskItem.StatusCode values.
 * ReadFile writes the given JSON to a temp file named with the type's filename prefix and a random
 * part, then reads it back and deserializes it. The file is deleted in a finally block, so it goes
 * even when deserializing throws.
 */
using System.IO;
using ConverterCommunicationModels;
using Newtonsoft.Json;
using NUnit.Framework;

namespace Quabevel.Tests.SolutionItems
{
    /// <summary>The converter writes its task and status files as JSON with numeric status codes.</summary>
    public class ConverterFilesTests
    {
        private static T ReadFile<T>(string prefix, string json)
        {
            var path = Path.Combine(Path.GetTempPath(), prefix + Path.GetRandomFileName() + ".json");
            File.WriteAllText(path, json);
            try
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Code 9 maps to Validation. More code and status pairs can be added as test cases.
        /// </summary>
        [TestCase(9, TaskItem.StatusCode.Validation)]
        public void StatusFile_GivesTheConvertersStatusAndProgress(int code, TaskItem.StatusCode status)
        {
            var info = ReadFile<StatusInfo>(StatusInfo.FilenamePrefix,
                "{\"TaskId\":\"t1\",\"PercentDone\":42.5,\"Status\":" + code +
                ",\"Jobs\":[{\"Name\":\"Convert\",\"Progress\":42},{\"Name\":\"Index\"}],\"CurrentJobIndex\":0,\"CurrentStepName\":\"Reading\"}");

            Assert.That(info.Status, Is.EqualTo(status));
            Assert.That(info.TaskId, Is.EqualTo("t1"));
            Assert.That(info.PercentDone, Is.EqualTo(42.5));
            Assert.That(info.Jobs[0].Progress, Is.EqualTo(42));
            // The second job has no Progress in the JSON and reads back as null, so Progress has
            // to stay nullable.
            Assert.That(info.Jobs[1].Progress, Is.Null);
            Assert.That(info.CurrentStepName, Is.EqualTo("Reading"));
        }

        [Test]
        public void FailedTaskFile_GivesResultAndReason()
        {
            var task = ReadFile<TaskItem>(TaskItem.FilenamePrefix,
                "{\"Id\":\"t1\",\"Name\":\"Scan\",\"SourceFiles\":[\"a.e57\"],\"OutputBasePath\":\"/out\",\"OutputDir\":\"Scan\"," +
                "\"Status\":4,\"ResultCode\":3,\"FailedReason\":\"disk full\"}");

            // Status 4 maps to Error, and ResultCode stays a plain number.
            Assert.That(task.Status, Is.EqualTo(TaskItem.StatusCode.Error));
            Assert.That(task.ResultCode, Is.EqualTo(3));
            Assert.That(task.FailedReason, Is.EqualTo("disk full"));
            Assert.That(task.SourceFiles, Is.EqualTo(new[] { "a.e57" }));
        }
    }
}
