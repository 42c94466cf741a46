using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace UIComponents.ProjectSources
{
    /// <summary>
    /// A provider of point clouds (a local folder, a NavVis instance, PointShare Plus, a web server), organised as a tree of
    /// folders under RootFolder. Derived sources implement the *Internal members; the public ones keep the common state.
    /// </summary>
    public abstract class ProjectSource : INotifyPropertyChanged
    {
        public enum SourceState { Unknown, Loading, Okay, Available, Empty, Error, LoginNeeded }

        /// <summary>How well a model found by TryMatchModel fits the hint it was searched with.</summary>
        public enum ModelMatchQuality { NotFound, PerfectMatch, CorrectLocationWrongName, LocationMismatch }

        /// <summary>The persisted configuration of a source (serialized to sources.json).</summary>
        public abstract class ConfigBase
        {
            public bool CanAdd { get; set; }
            public abstract ConfigBase Copy();
        }

        private string _title;
        private string _identifier;
        private bool _canAdd;
        private SourceState _state = SourceState.Unknown;
        private ProjectFolderModel _rootFolder;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public string Uuid { get; set; }
        public string Title { get => _title; protected set { _title = value; NotifyPropertyChanged(nameof(Title)); } }
        /// <summary>Identifies the source instance (folder, user@url ...); stored in the model paths.</summary>
        public string Identifier { get => _identifier; protected set { _identifier = value; NotifyPropertyChanged(nameof(Identifier)); } }
        public bool CanAdd { get => _canAdd; protected set { _canAdd = value; NotifyPropertyChanged(nameof(CanAdd)); } }
        public bool HasSpatialReference { get; protected set; }
        public SourceState State { get => _state; protected set { _state = value; NotifyPropertyChanged(nameof(State)); } }
        public ConfigBase Config { get; protected set; }
        public ProjectFolderModel RootFolder { get => _rootFolder; protected set { _rootFolder = value; NotifyPropertyChanged(nameof(RootFolder)); } }
        public bool IsInitialized { get; private set; }

        public abstract string TypeId { get; }

        /// <summary>Initializes the source once; later calls do nothing.</summary>
        public bool Init()
        {
            if (!IsInitialized)
                IsInitialized = InitInternal();
            return IsInitialized;
        }

        /// <summary>Stops the source; a hard reset also drops its sign-in.</summary>
        public void Shutdown(bool isHardReset)
        {
            if (IsInitialized)
                ShutdownInternal(isHardReset);
            IsInitialized = false;
        }

        /// <summary>Releases what the window started (tracking); the tree and sign-in stay, so its result can still be inserted.</summary>
        public void Destroy()
        {
            StopTrackChanges();
        }

        public void StartTrackChanges() { StartTrackChangesInternal(); }
        public void StopTrackChanges() { StopTrackChangesInternal(); }

        /// <summary>Loads the top level of the source's tree into RootFolder.</summary>
        public Task FetchProjectFolders(CancellationToken cancelled, bool sync = false)
        {
            Init();
            return FetchProjectFoldersInternal(cancelled, sync);
        }

        /// <summary>Loads the items and sub-folders of a folder.</summary>
        public Task FetchFolderItems(ProjectFolderModel folder, CancellationToken cancelled, bool sync = false)
        {
            Init();
            return FetchFolderItemsInternal(folder, cancelled, sync);
        }

        /// <summary>The first model below root (depth first) that fulfills the predicate, or null.</summary>
        protected PointCloudModel FirstOrDefault(Func<PointCloudModel, bool> predicate, ProjectFolderModel root)
        {
            if (root == null)
                return null;
            return root.Items.FirstOrDefault(predicate)
                ?? root.Children.Select(child => FirstOrDefault(predicate, child)).FirstOrDefault(pc => pc != null);
        }

        /// <summary>The folder below root (root included) that holds the model, or null.</summary>
        protected ProjectFolderModel GetFolder(PointCloudModel model, ProjectFolderModel root)
        {
            if (root == null)
                return null;
            if (root.Items.Contains(model))
                return root;
            return root.Children.Select(child => GetFolder(model, child)).FirstOrDefault(f => f != null);
        }

        /// <summary>Whether a source id stored in a model path denotes this source.</summary>
        public virtual bool IsMatchingSource(string sourceId)
        {
            return !string.IsNullOrWhiteSpace(sourceId) && !string.IsNullOrWhiteSpace(Identifier)
                && string.Equals(Identifier.TrimEnd('/', '\\'), sourceId.TrimEnd('/', '\\'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Locations of extra per-point attributes the engine streams along with the model; none by default.</summary>
        public virtual IEnumerable<CLI.Location> GetExternalAttributeLocationObjects(PointCloudModel model)
        {
            return Enumerable.Empty<CLI.Location>();
        }

        protected abstract bool InitInternal();
        protected abstract void ShutdownInternal(bool isHardReset);
        protected abstract Task FetchProjectFoldersInternal(CancellationToken cancelled, bool sync);
        protected abstract Task FetchFolderItemsInternal(ProjectFolderModel folder, CancellationToken cancelled, bool sync);
        protected abstract void StartTrackChangesInternal();
        protected abstract void StopTrackChangesInternal();

        public abstract Task<PointCloudModel> CompletePointCloud(PointCloudModel pc, bool sync = false);
        public abstract CLI.Location GetLocationObject(PointCloudModel model);
        public abstract string ConstructModelId(PointCloudModel pc);
        public abstract Task<PointCloudModel> FindByModelId(string modelId, bool sync = false);
        public abstract Task<PointCloudModel> FetchSingleModel(string modelId, CancellationToken cancelled, bool sync = false);
        public abstract bool CheckModelAvailable(PointCloudModel model);
        public abstract Task<(PointCloudModel Model, ModelMatchQuality Quality)> TryMatchModel(string hint, string nameHint, CancellationToken cancelled);
        public abstract JObject SerializeConfigToJson();
        public abstract bool DeserializeConfigFromJson(JObject config);
    }
}
