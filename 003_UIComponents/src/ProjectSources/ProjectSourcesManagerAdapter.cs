/*
 * Forwards each IProjectSourcesManager member to one ProjectSourcesManager; calls pass through
 * unchanged, except that GetTransientSource pins sync to false and the path helpers call static
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace UIComponents.ProjectSources
{
    /// <summary>
    /// Adapter which wraps ProjectSourcesManager static singleton as an IProjectSourcesManager instance.
    /// This keeps the manager object-oriented and testable (can be swapped for a mock in tests).
    /// </summary>
    public class ProjectSourcesManagerAdapter : IProjectSourcesManager
    {
        private readonly ProjectSourcesManager _manager;

        public ProjectSourcesManagerAdapter(ProjectSourcesManager manager = null)
        {
            // Without an argument the shared singleton is used, so such adapters share one Sources
            // list and one transient-source cache.
            _manager = manager ?? ProjectSourcesManager.Instance;
        }

        public ObservableCollection<ProjectSource> Sources => _manager.Sources;

        /// <summary>
        /// The bool result of ReadSettings, false when sources.json is missing, is dropped here.
        /// </summary>
        public void ReadSettings() => _manager.ReadSettings();

        public async Task<ProjectSource> GetTransientSource(string sourceType, string sourceId, string modelId)
        {
            // sync only reaches TryMakePublic for public NavVis configs.
            return await _manager.GetTransientSource(sourceType, sourceId, modelId, false);
        }

        /// <summary>
        /// Both synchronous overloads block on the async lookup with sync set to true and no
        /// cancellation.
        /// </summary>
        public (PointCloudModel model, ProjectSource source, string resolvedPath) GetPointCloudFromSources(string path)
            => _manager.GetPointCloudFromSources(path);

        public (PointCloudModel model, ProjectSource source, string resolvedPath) GetPointCloudFromSources(IEnumerable<string> paths)
            => _manager.GetPointCloudFromSources(paths);

        public Task<(PointCloudModel model, ProjectSource source, string resolvedPath)> GetPointCloudFromSourcesAsync(string path, bool sync = true, CancellationToken cancelled = default)
            => _manager.GetPointCloudFromSourcesAsync(path, sync, cancelled);

        public Task<(PointCloudModel model, ProjectSource source, string resolvedPath)> GetPointCloudFromSourcesAsync(IEnumerable<string> paths, bool sync = true, CancellationToken cancelled = default)
            => _manager.GetPointCloudFromSourcesAsync(paths, sync, cancelled);

        /// <summary>
        /// These ignore _manager; DecomposePath splits a ConstructPath result back into type,
        /// source id (trailing slashes trimmed) and model id.
        /// </summary>
        public string ConstructPath(PointCloudModel pc, ProjectSource src) => ProjectSourcesManager.ConstructPath(pc, src);

        public void DecomposePath(string path, out string typeId, out string sourceId, out string modelId) => ProjectSourcesManager.DecomposePath(path, out typeId, out sourceId, out modelId);
    }
}
