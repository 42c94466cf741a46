using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ConverterCommunicationModels;
using Newtonsoft.Json;

namespace UIComponents.ProjectSources.Local
{
    /// <summary>
    /// The converter's task files for the point clouds of one folder (basePath). A conversion is a TaskItem file
    /// (TaskItem.FilenamePrefix + id + ".json") in TaskItem.TaskFileBase. The converter (PointCloudProcessor) picks it up,
    /// rewrites it as the task advances, writes its progress to a StatusInfo file (StatusInfo.FilenamePrefix + id + ".json")
    /// and deletes both when the task is over. While it runs it holds the mutex named ComGUIDs.PresenceGUID.
    /// </summary>
    class TaskManager : IDisposable
    {
        /// <summary>
        /// Handlers of these events may run on thread-pool threads, because the watcher raises its
        /// events there.
        /// </summary>
        public event Action<TaskItem> OnReadTask;
        public event Action<StatusInfo> OnUpdateTask;
        public event Action<TaskItem> OnRemoveTask;

        private readonly string mBasePath;
        private readonly ConcurrentDictionary<string, TaskItem> mTasks = new ConcurrentDictionary<string, TaskItem>();
        private FileSystemWatcher mWatcher;

        public TaskManager(string basePath)
        {
            mBasePath = basePath;
        }

        /// <summary>Reads the tasks of this folder and their status that are already there.</summary>
        public void Init()
        {
            TaskItem.EnsureLocation();
            foreach (var file in Directory.GetFiles(TaskItem.TaskFileBase, TaskItem.FilenamePrefix + "*.json"))
                ReadTaskFile(file);
            foreach (var file in Directory.GetFiles(TaskItem.TaskFileBase, StatusInfo.FilenamePrefix + "*.json"))
                ReadStatusFile(file);
        }

        public TaskItem GetItem(string id)
        {
            // A null id yields null here, since TryGetValue would throw on a null key.
            return id != null && mTasks.TryGetValue(id, out var task) ? task : null;
        }

        /// <summary>Queues the task for the converter; false if the converter is not running.</summary>
        public Task<bool> SendTaskCommand(TaskItem task)
        {
            // Only the converter's presence mutex decides this. Without it the file is not written
            // and the task is not tracked.
            if (!IsConverterRunning())
                return Task.FromResult(false);
            // The status is set before the write, so the file the converter picks up already says
            // Pending.
            task.EnqueueDate = DateTime.Now;
            task.Status = TaskItem.StatusCode.Pending;
            WriteTaskFile(task);
            return Task.FromResult(true);
        }

        /// <summary>Asks the converter to stop the task; false if the task is unknown or the converter is not running.</summary>
        public Task<bool> CancelTask(string id)
        {
            var task = GetItem(id);
            if (task == null || !IsConverterRunning())
                return Task.FromResult(false);
            task.Status = TaskItem.StatusCode.Cancelling;
            WriteTaskFile(task);
            return Task.FromResult(true);
        }

        /// <summary>Removes the task's files without the converter.</summary>
        public void ForceDelete(string id)
        {
            if (id == null)
                return;
            File.Delete(FilePath(TaskItem.FilenamePrefix, id));
            File.Delete(FilePath(StatusInfo.FilenamePrefix, id));
            // Listeners hear of the removal only for a task this folder tracked.
            if (mTasks.TryRemove(id, out var task))
                OnRemoveTask?.Invoke(task);
        }

        /// <summary>Follows the converter's changes to the task files.</summary>
        public void StartTrackChanges()
        {
            // A second call keeps the running watcher.
            if (mWatcher != null)
                return;
            TaskItem.EnsureLocation();
            // Only names matching "~$*.json" raise events. OnFileChanged then sorts them by
            // prefix.
            mWatcher = new FileSystemWatcher(TaskItem.TaskFileBase, "~$*.json");
            mWatcher.Created += OnFileChanged;
            mWatcher.Changed += OnFileChanged;
            mWatcher.Renamed += OnFileChanged;
            mWatcher.Deleted += OnFileDeleted;
            mWatcher.EnableRaisingEvents = true;
        }

        public void StopTrackChanges()
        {
            mWatcher?.Dispose();
            mWatcher = null;
        }

        public void Dispose()
        {
            StopTrackChanges();
        }

        private static bool IsConverterRunning()
        {
            // Only whether the mutex exists matters, so the handle is released at once.
            if (!Mutex.TryOpenExisting(ComGUIDs.PresenceGUID, out var presence))
                return false;
            presence.Dispose();
            return true;
        }

        private static string FilePath(string prefix, string id)
        {
            return Path.Combine(TaskItem.TaskFileBase, prefix + id + ".json");
        }

        private void WriteTaskFile(TaskItem task)
        {
            TaskItem.EnsureLocation();
            // The file is written first. If WriteAllText throws, neither mTasks nor the listeners
            // change.
            File.WriteAllText(FilePath(TaskItem.FilenamePrefix, task.Id), JsonConvert.SerializeObject(task, Formatting.Indented));
            mTasks[task.Id] = task;
            OnReadTask?.Invoke(task);
        }

        private bool IsOwnTask(TaskItem task)
        {
            // Full paths are compared with trailing separators trimmed and case ignored, so
            // "C:\Data\" and "c:\data" match. An empty OutputBasePath never matches, and tasks of
            // other folders are ignored.
            return !string.IsNullOrEmpty(task.OutputBasePath) && string.Equals(Path.GetFullPath(task.OutputBasePath).TrimEnd('/', '\\'),
                Path.GetFullPath(mBasePath).TrimEnd('/', '\\'), StringComparison.OrdinalIgnoreCase);
        }

        private void ReadTaskFile(string path)
        {
            try
            {
                var task = JsonConvert.DeserializeObject<TaskItem>(File.ReadAllText(path));
                if (task == null || !IsOwnTask(task))
                    return;
                mTasks[task.Id] = task;
                OnReadTask?.Invoke(task);
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException)
            {
                // the converter is still writing the file: its next change is read again
            }
        }

        private void ReadStatusFile(string path)
        {
            try
            {
                var status = JsonConvert.DeserializeObject<StatusInfo>(File.ReadAllText(path));
                // A status counts only for a task already in mTasks. This is why Init reads all
                // task files before the status files.
                if (status != null && mTasks.ContainsKey(status.TaskId))
                    OnUpdateTask?.Invoke(status);
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException)
            {
                // the converter is still writing the file: its next change is read again
            }
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            var name = Path.GetFileName(e.FullPath);
            if (name.StartsWith(TaskItem.FilenamePrefix))
                ReadTaskFile(e.FullPath);
            else if (name.StartsWith(StatusInfo.FilenamePrefix))
                ReadStatusFile(e.FullPath);
        }

        private void OnFileDeleted(object sender, FileSystemEventArgs e)
        {
            var name = Path.GetFileNameWithoutExtension(e.FullPath);
            // The id is the name without extension after the prefix. A deleted status file removes
            // nothing.
            if (name.StartsWith(TaskItem.FilenamePrefix) && mTasks.TryRemove(name.Substring(TaskItem.FilenamePrefix.Length), out var task))
                OnRemoveTask?.Invoke(task);
        }
    }
}
