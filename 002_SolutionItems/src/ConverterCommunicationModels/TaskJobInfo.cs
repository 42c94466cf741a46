/*
 * Pairs a job name with an optional integer progress value.
 */
namespace ConverterCommunicationModels
{
    public class TaskJobInfo
    {
        public string Name { get; set; }

        public int? Progress { get; set; }
    }
}
