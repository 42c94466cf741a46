/*
 * Mirrors the jobs known to a TaskManager into a shared collection of PointCloudModel entries so
 * that queued and running conversions appear next to finished point clouds. The constructor
 * subscribes to the manager's read, update and remove events. Each event finds the model with the
 * matching TaskId and creates, updates or removes it. Init must run before any events are handled:
 * it loads the manager, starts a one-second timer that refreshes the elapsed processing time of
 * every model, and then raises OnLoaded. Dispose stops that timer and disposes the manager.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using ConverterCommunicationModels;

namespace UIComponents.ProjectSources.Local
{
    partial class LocalTaskProvider : IDisposable
    {
        public delegate void LoadedHandler();

        public event LoadedHandler OnLoaded;
        /// <summary>
        /// Handlers receive the model after it has already been taken out of the shared collection.
        /// </summary>
        public delegate void TaskRemovedHandler(PointCloudModel pc);

        public event TaskRemovedHandler OnTaskRemoved;

        public bool IsLoaded;
        private readonly string mBasePath;
        /// <summary>
        /// The caller owns this collection and may also fill it from another source, so entries are
        /// always matched by TaskId and never assumed to come only from here.
        /// </summary>
        private readonly ObservableCollection<PointCloudModel> mPointClouds;
        /// <summary>
        /// Stays null until Init and goes back to null in Dispose, which lets Start and Stop run
        /// safely more than once.
        /// </summary>
        private DispatcherTimer mProcessingElapsedTimer;

        public TaskManager Tasks;

        /// <summary>
        /// Only wires up events here; no task is read until Init calls Tasks.Init.
        /// </summary>
        public LocalTaskProvider(string basePath, ObservableCollection<PointCloudModel> pointClouds)
        {
            mBasePath = basePath;
            mPointClouds = pointClouds;
            IsLoaded = false;
            Tasks = new TaskManager(mBasePath);
            Tasks.OnReadTask += task =>
            {
                if (this != null) OnAddTask(task);
            };
            Tasks.OnUpdateTask += status =>
            {
                if (this != null) OnUpdateTask(status);
            };
            Tasks.OnRemoveTask += t =>
            {
                if (this != null) OnRemoveTask(t);
            };
        }

        public void Init(CancellationToken cancelled)
        {
            // Loading the manager can raise OnReadTask for existing tasks, so models exist before
            // the first elapsed-time refresh below.
            Tasks.Init();
            StartProcessingElapsedTimer();
            // Refreshes immediately so the first value does not wait one second for the timer.
            UpdateProcessingElapsed();

            IsLoaded = true;
            OnLoaded?.Invoke();
        }

        

        private void OnAddTask(TaskItem task)
        {
            // A model for this task may already exist, for example when a task is read again, so
            // it is reused rather than added twice.
            var pc = mPointClouds.FirstOrDefault(p => p.TaskId == task.Id);
            if (pc == null)
            {
                pc = new PointCloudModel();
                // -1 marks the completion as not yet reported until a StatusInfo supplies a real
                // percentage.
                pc.TaskCompletion = -1d;
                mPointClouds.Add(pc);
            }

            UpdateByTaskInfo(pc, task);
        }

        private void OnUpdateTask(StatusInfo info)
        {
            var pc = mPointClouds.FirstOrDefault(x => x.TaskId == info.TaskId);
            if (pc == null)
            {
                Trace.WriteLine("Strange, an update was called for a PC we don't know ...");
                return;
            }

            UpdateByStatusInfo(pc, info);
        }

        private static void UpdateTaskProgressDetails(PointCloudModel pc,
            System.Collections.Generic.List<TaskJobInfo> jobs, int? currentJobIndex, string currentStepName)
        {
            pc.TaskJobs = jobs;
            pc.TaskCurrentJobIndex = currentJobIndex;
            pc.TaskCurrentStepName = currentStepName;
        }

        /// <summary>
        /// Maps a manager status onto the model state and protects two states: Available is final,
        /// and Cancelling can only move on to Stalled. Codes without a case leave the state
        /// unchanged.
        /// </summary>
        private void UpdateStatus(PointCloudModel pc, TaskItem.StatusCode code)
        {
            if (code != TaskItem.StatusCode.Stalled && pc.State == PointCloudModel.ModelState.Cancelling) return;
            if (pc.State == PointCloudModel.ModelState.Available) return;
            switch (code)
            {
                case TaskItem.StatusCode.Pending:
                    pc.State = PointCloudModel.ModelState.Pending;
                    break;
                case TaskItem.StatusCode.Processing:
                case TaskItem.StatusCode.Validation:
                    pc.State = PointCloudModel.ModelState.Processing;
                    break;
                case TaskItem.StatusCode.Canceled:
                    pc.State = PointCloudModel.ModelState.Canceled;
                    break;
                case TaskItem.StatusCode.Cancelling:
                    pc.State = PointCloudModel.ModelState.Cancelling;
                    break;
                case TaskItem.StatusCode.Error:
                    pc.State = PointCloudModel.ModelState.Error;
                    break;
                case TaskItem.StatusCode.Stalled:
                    pc.State = PointCloudModel.ModelState.Stalled;
                    break;
            }
        }

        private void UpdateByStatusInfo(PointCloudModel pc, StatusInfo info)
        {
            var task = Tasks.GetItem(pc.TaskId);
            // A task that has not started yet reports a default start date, which would wipe a
            // start date already known, so that date is only overwritten when the task is gone
            // (reset to default) or has a real start date.
            if (task == null || task.StartDate != default(DateTime)) pc.ProcessingStartDate = task?.StartDate ?? default(DateTime);
            pc.TaskCompletion = info.PercentDone;
            UpdateTaskProgressDetails(pc, info.Jobs, info.CurrentJobIndex, info.CurrentStepName);
            // The error code and reason are only held by the TaskItem, not by StatusInfo, so they
            // are copied from it when it can still be found.
            if (info.Status == TaskItem.StatusCode.Error)
            {
                if (task != null)
                {
                    pc.Error = (CLI.ConverterResult)task.ResultCode;
                    pc.TaskFailedReason = task.FailedReason;
                }
            }
            UpdateStatus(pc, info.Status);
            // Refreshes right away so the shown time matches the new state without waiting for the
            // next timer tick.
            UpdateProcessingElapsed(pc, DateTime.Now);
        }

        private void UpdateByTaskInfo(PointCloudModel pc, TaskItem task)
        {
            pc.Name = task.Name;
            pc.TaskId = task.Id;
            pc.Date = task.EnqueueDate;
            pc.ProcessingStartDate = task.StartDate;
            // The model's Location is the task's output folder, and it is the same path the
            // directory scan uses to recognise finished point clouds.
            pc.Location = Path.Combine(task.OutputBasePath, task.OutputDir);
            UpdateTaskProgressDetails(pc, task.Jobs, task.CurrentJobIndex, task.CurrentStepName);
            UpdateStatus(pc, task.Status);
            UpdateProcessingElapsed(pc, DateTime.Now);
            // Runs after UpdateStatus, so the error details are set even when the state itself was
            // protected from changing.
            if (task.Status == TaskItem.StatusCode.Error)
            {
                pc.Error = (CLI.ConverterResult)task.ResultCode;
                pc.TaskFailedReason = task.FailedReason;
            }
        }

        private void OnRemoveTask(TaskItem task)
        {
            var pc = mPointClouds.FirstOrDefault(x => x.TaskId == task.Id);
            if (pc == null)
            {
                Trace.WriteLine("Remove was called for a PC we don't know ...");
                return;
            }

            if (pc.State == PointCloudModel.ModelState.Available)
            {
                // Conversion ended. Ignore this; the directory scan will take care of the new PC.
                return;
            }

            // Only unfinished entries such as canceled or failed tasks reach this point and are
            // dropped from the list.
            mPointClouds.Remove(pc);

            OnTaskRemoved?.Invoke(pc);
        }

        private void StartProcessingElapsedTimer()
        {
            if (mProcessingElapsedTimer != null) return;
            mProcessingElapsedTimer = new DispatcherTimer();
            // DispatcherTimer ticks on the dispatcher of the thread that created it, so the models
            // are updated on that thread.
            mProcessingElapsedTimer.Interval = TimeSpan.FromSeconds(1);
            mProcessingElapsedTimer.Tick += OnProcessingElapsedTimerTick;
            mProcessingElapsedTimer.Start();
        }

        private void StopProcessingElapsedTimer()
        {
            if (mProcessingElapsedTimer == null) return;
            mProcessingElapsedTimer.Stop();
            mProcessingElapsedTimer.Tick -= OnProcessingElapsedTimerTick;
            mProcessingElapsedTimer = null;
        }

        private void OnProcessingElapsedTimerTick(object sender, EventArgs e)
        {
            UpdateProcessingElapsed();
        }

        private void UpdateProcessingElapsed()
        {
            var now = DateTime.Now;
            foreach (var pc in mPointClouds)
                UpdateProcessingElapsed(pc, now);
        }

        /// <summary>
        /// Only Processing and Cancelling models get a duration, and every other state clears it.
        /// Example: started 10:00:00, now 10:02:30 gives 2 min 30 s. If the start lies in the
        /// future, for example because of clock differences, the value is clamped to zero, and an
        /// unknown start gives null.
        /// </summary>
        private static void UpdateProcessingElapsed(PointCloudModel pc, DateTime now)
        {
            if (pc.State == PointCloudModel.ModelState.Processing || pc.State == PointCloudModel.ModelState.Cancelling)
            {
                if (pc.ProcessingStartDate == default(DateTime))
                    pc.ProcessingElapsed = null;
                else
                {
                    var elapsed = now - pc.ProcessingStartDate;
                    pc.ProcessingElapsed = elapsed < TimeSpan.Zero ? TimeSpan.Zero : elapsed;
                }
            }
            else
                pc.ProcessingElapsed = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopProcessingElapsedTimer();
                // After the first dispose Tasks is null, so a second call only stops the already
                // stopped timer.
                if (Tasks == null) return;
                Tasks.Dispose();
                Tasks = null;
            }
        }

        public void StartTrackChanges()
        {
            // The null checks make these calls do nothing after Dispose.
            Tasks?.StartTrackChanges();
        }

        public void StopTrackChanges()
        {
            Tasks?.StopTrackChanges();
        }
    }
}
