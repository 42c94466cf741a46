/*
 * Declares the registry of project sources that the assignment dialog programs against: the
 * observable Sources list, reading settings, getting a transient source from a type, source id and
 * model id, resolving one or several stored paths into the model, its source and the resolved
 * path, and building and splitting such paths.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace UIComponents.ProjectSources
{
    /// <summary>The registry of project sources as the assignment dialog uses it (ProjectSourcesManagerAdapter wraps the singleton).</summary>
    public interface IProjectSourcesManager
    {
        ObservableCollection<ProjectSource> Sources { get; }
        void ReadSettings();
        Task<ProjectSource> GetTransientSource(string sourceType, string sourceId, string modelId);
        (PointCloudModel model, ProjectSource source, string resolvedPath) GetPointCloudFromSources(string path);
        (PointCloudModel model, ProjectSource source, string resolvedPath) GetPointCloudFromSources(IEnumerable<string> paths);
        /// <summary>
        /// The async forms default sync to true and take a cancellation token that defaults to
        /// none.
        /// </summary>
        Task<(PointCloudModel model, ProjectSource source, string resolvedPath)> GetPointCloudFromSourcesAsync(string path, bool sync = true, CancellationToken cancelled = default);
        Task<(PointCloudModel model, ProjectSource source, string resolvedPath)> GetPointCloudFromSourcesAsync(IEnumerable<string> paths, bool sync = true, CancellationToken cancelled = default);
        string ConstructPath(PointCloudModel pc, ProjectSource src);
        void DecomposePath(string path, out string typeId, out string sourceId, out string modelId);
    }
}
