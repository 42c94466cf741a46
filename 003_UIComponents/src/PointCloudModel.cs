/*
 * Holds one point cloud's display data and processing status for the UI; the setters of its backed
 * properties raise PropertyChanged so bindings update. Plain fields and auto-properties such as
 * SiteId, IsComplete, Size, Date and HasRGB change without notice. Order is written by the
 * search-term sorting through ISortableByName. State is set directly or through SetErrorState, and
 * TaskCurrentJobName is derived from TaskJobs and TaskCurrentJobIndex.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace UIComponents
{
    public class PointCloudModel : INotifyPropertyChanged, ISortableByName
    {
        /// <summary>
        /// PointCloudStateGroupMixer maps these values to display groups; Unknown, _3DTiles and
        /// ProcessingError fall into its catch-all group.
        /// </summary>
        public enum ModelState { Unknown, Available, Pending, Processing, Cancelling, Canceled, Stalled, Error, Unsupported, _3DTiles, ProcessingError }

        private ModelState _state = ModelState.Unknown;
        private DateTime _processingStartDate;

        /// <summary>
        /// Both transforms start as identity and can only be replaced from inside this assembly.
        /// </summary>
        public CLI.Matrix44 TrafoLocalToProject { get; internal set; } = CLI.Matrix44.Identity;
        public CLI.Matrix44 TrafoLocalToGlobal { get; internal set; } = CLI.Matrix44.Identity;

        private string _name;
        private long _pointCount;
        private string _location;
        private string _pic;

        public PointCloudModel()
        {
        }

        /// <summary>
        /// Error is set before State, so handlers reacting to the State change can already read the
        /// error. It returns the same instance so the call can be chained.
        /// </summary>
        public PointCloudModel SetErrorState(CLI.ConverterResult err) {
            Error = err;
            State = PointCloudModel.ModelState.Error;
            return this;
        }

        private CLI.ConverterResult _error;
        private double _taskCompletion;
        private List<ConverterCommunicationModels.TaskJobInfo> _taskJobs;
        private int? _taskCurrentJobIndex;
        private string _taskCurrentStepName;
        private TimeSpan? _processingElapsed;
        private TimeSpan _conversionTime;
        private string _taskFailedReason;
        private Vec3 _length;
        private Vec3 _origin;

        public string TaskId { get; set; }
        public DateTime Date { get; set; }
        public DateTime ProcessingStartDate { get => _processingStartDate; set { _processingStartDate = value; NotifyPropertyChanged(nameof(ProcessingStartDate)); } }

        public string SiteId;
        public string Name { get => _name; set { _name = value; NotifyPropertyChanged(nameof(Name)); } }

        public string InternalName;
        public string InternalId;

        public long PointCount { get => _pointCount; set { _pointCount = value; NotifyPropertyChanged(nameof(PointCount)); } }

        public bool IsComplete;
        public ModelState State { get => _state; set { _state = value; NotifyPropertyChanged(nameof(State)); } }

        public long Size { get; set; }
        public string Location { get => _location; set { _location = value; NotifyPropertyChanged(nameof(Location)); } }
        public string Pic { get => _pic; set { _pic = value; NotifyPropertyChanged(nameof(Pic)); } }
        public CLI.ConverterResult Error { get => _error; set { _error = value; NotifyPropertyChanged(nameof(Error)); } }
        public double TaskCompletion { get => _taskCompletion; set { _taskCompletion = value; NotifyPropertyChanged(nameof(TaskCompletion)); } }
        /// <summary>
        /// Setting TaskJobs or TaskCurrentJobIndex also raises a change for TaskCurrentJobName,
        /// which has no setter of its own and would otherwise never notify.
        /// </summary>
        public List<ConverterCommunicationModels.TaskJobInfo> TaskJobs { get => _taskJobs; set { _taskJobs = value; NotifyPropertyChanged(nameof(TaskJobs)); NotifyPropertyChanged(nameof(TaskCurrentJobName)); } }
        public int? TaskCurrentJobIndex { get => _taskCurrentJobIndex; set { _taskCurrentJobIndex = value; NotifyPropertyChanged(nameof(TaskCurrentJobIndex)); NotifyPropertyChanged(nameof(TaskCurrentJobName)); } }
        /// <summary>
        /// Returns null when no index is set, there is no job list, or the index is outside the
        /// list. For example, index 2 with three jobs gives the third job's Name, while index 3
        /// gives null.
        /// </summary>
        public string TaskCurrentJobName { get { if (!TaskCurrentJobIndex.HasValue || TaskJobs == null) return null; var ind = TaskCurrentJobIndex.Value; return ind < 0 || ind >= TaskJobs.Count ? null : TaskJobs[ind]?.Name; } }
        public string TaskCurrentStepName { get => _taskCurrentStepName; set { _taskCurrentStepName = value; NotifyPropertyChanged(nameof(TaskCurrentStepName)); } }
        public TimeSpan? ProcessingElapsed { get => _processingElapsed; set { _processingElapsed = value; NotifyPropertyChanged(nameof(ProcessingElapsed)); } }
        public TimeSpan ConversionTime { get => _conversionTime; set { _conversionTime = value; NotifyPropertyChanged(nameof(ConversionTime)); } }
        public string TaskFailedReason { get => _taskFailedReason; set { _taskFailedReason = value; NotifyPropertyChanged(nameof(TaskFailedReason)); } }
        public bool HasRGB { get; set; }
        public bool HasIntensity { get; set; }

        public Vec3 Length { get => _length; set { _length = value; NotifyPropertyChanged(nameof(Length)); } }
        public Vec3 Origin { get => _origin; set { _origin = value; NotifyPropertyChanged(nameof(Origin)); } }
        public List<string> InputFiles { get; set; }
        public List<PanoramaModel> PanoramaImages { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so code outside the class can raise a change for any property name; nothing
        /// happens when no handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public enum PanoLoadState { Unknown, Loading, Loaded, Empty, Error }

        private PanoLoadState _panoState;

        /// <summary>
        /// The backing field starts at Unknown, the enum's first value.
        /// </summary>
        public PanoLoadState PanoState { get => _panoState; set { _panoState = value; NotifyPropertyChanged(nameof(PanoState)); } }
        
        private int _order;

        /// <summary>
        /// Values written by the sorter are 0 when unscored, -1 when the term is absent, and up to
        /// 20 for an early match.
        /// </summary>
        public int Order { get => _order; set { _order = value; NotifyPropertyChanged(nameof(Order)); } }

        public ulong ReferenceSystemId;
    }
}
