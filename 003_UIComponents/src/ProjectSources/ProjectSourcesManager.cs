using Quabevel;
using CLI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UIComponents.ProjectSources.Local;
using UIComponents.ProjectSources.PointSharePlus;
using UIComponents.ProjectSources.Http;
using UIComponents.ProjectSources.NavVis;
using System.Threading.Tasks;

namespace UIComponents.ProjectSources
{
    /// <summary>
    /// Holds the persisted sources from sources.json plus transient ones, and resolves MRU paths of
    /// the form TypeId|Base64 source id|Base64 model id to point clouds. The single instance is
    /// created on first access.
    /// </summary>
    public class ProjectSourcesManager
    {
        #region Singleton

        private static ProjectSourcesManager _instance = null;

        public static ProjectSourcesManager Instance
        {
            get => _instance ?? (_instance = new ProjectSourcesManager());
            private set => _instance = value;
        }

        #endregion

        /// <summary>
        /// For some providers, we do not keep transient sources at all times, but create them to retrieve some model on demand, e.g.:
        /// * Remote/anynomous http:// point clouds (cause users only have opened one model):
        /// * Single files on the local system (e.g. via command line parameter)
        /// * OIDC models - we need a source during authentication at some point, but after completion we currently
        ///   wanted to add model metadata so we need a source. However having that persistently would create multiple entries
        ///   for each configured OIDC provider.
        /// _transientSources contains these dynamically instantiated sources. Hereby we ensure that
        /// a) we re-use these on multiple calls for the same model
        /// b) we can keep away explicit source serialization from these
        /// </summary>
        private List<ProjectSource> _transientSources = new List<ProjectSource>();

        /// <summary>
        /// The file where sources are kept in
        /// </summary>
        public static string SourceSettingsFilePath => Path.Combine(EnvConfig.SettingsBase, "sources.json");

        /// <summary>
        /// Provides access to the registered sources
        /// </summary>
        public ObservableCollection<ProjectSource> Sources
        {
            get; private set;
        }

        /// <summary>
        /// Provides a shared registry to hold OIDC state we kept during authentication / authorization
        /// Relevant for NavVis OSC OIDC authentication
        /// </summary>
        public Lazy<OIDCAuthorizationRegistry> OidcAuthorizationRegistry { get; private set; }

        /// <summary>
        /// Private so that Instance is the only way to obtain a manager. The manager itself is the
        /// lock object for cross-thread access to Sources.
        /// </summary>
        private ProjectSourcesManager()
        {
            OidcAuthorizationRegistry = new Lazy<OIDCAuthorizationRegistry>();
            Sources = new ObservableCollection<ProjectSource>();
            // make Sources collection enumeratable from other threads as well (source validity check)
            BindingOperations.EnableCollectionSynchronization(Sources, this);
        }

        /// <summary>
        /// This method gives you the transient source for a specific path / point cloud.
        /// It asks the Source Manager for a persisted source and first falls back to a new transient instantiation.
        /// If required point clouds are not ready to be accessed outside of their source or need additional initializations they will be kept.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="sourceId"></param>
        /// <param name="modelId"></param>
        /// <param name="sync"></param>
        /// <returns></returns>
        public async Task<ProjectSource> GetTransientSource(string sourceType, string sourceId, string modelId, bool sync = false)
        {
            // Only Http, Local and NavVis get transient sources. Any other type, PointSharePlus
            // included, falls through to null.
            if (sourceType == "Http")
            {
                // calculate httpSourceId in form ProjectSourceHttp.BASE_URL/ServiceId/path
                string httpSourceId = ProjectSourceHttp.GetSourceIdentifier(sourceId, modelId);

                // Cached by the computed id, so repeated calls for the same service and model
                // share one source. This branch never returns null.
                ProjectSource transientSource = _transientSources.FirstOrDefault(s => s.TypeId == sourceType && s.IsMatchingSource(httpSourceId));

                if (transientSource == null)
                {
                    transientSource = new ProjectSourceHttp(httpSourceId, modelId);
                    _transientSources.Add(transientSource);
                }

                return transientSource;
            }
            else if (sourceType == "Local")
            {
                // Transient local sources are keyed by directory, compared case-insensitively and
                // ignoring a trailing backslash, so "C:\Data\" and "c:\data" hit the same entry.
                // For a root path GetDirectoryName returns null and this line throws.
                string targetPath = Path.GetDirectoryName(modelId).TrimEnd('\\').ToLower();
                ProjectSourceLocal matchByTarget = _transientSources.FirstOrDefault(s => s.TypeId == sourceType && s.Identifier.TrimEnd('\\').ToLower() == targetPath) as ProjectSourceLocal;

                if (matchByTarget == null)
                {
                    matchByTarget = new ProjectSourceLocal();
                    matchByTarget.UpdateConfig(Path.GetDirectoryName(modelId), false);
                    _transientSources.Add(matchByTarget);
                }

                // The source stays cached even when the model is unavailable; only the return
                // value reports availability.
                return matchByTarget.CheckModelAvailable(new PointCloudModel { Location = modelId }) ? matchByTarget : null;

            }
            else if (sourceType == "NavVis")
            {
                // same logic as for other sources - but also if not found we need to create a transient NavVis source for e.g. OSC models

                ProjectSource existingTransient = _transientSources.FirstOrDefault(s => s.TypeId == sourceType && s.IsMatchingSource(sourceId));
                if (existingTransient != null)
                    return existingTransient;

                // Anything thrown while parsing the identifier, configuring or making the source
                // public yields null. Nothing is cached in that case, so a later call tries again.
                try
                {
                    ProjectSourceNavVis.NavVisConfig config = ProjectSourceNavVis.ConfigFromIdentifier(sourceId);
                    if (config == null)
                        return null;

                    ProjectSourceNavVis tempNavVisSource = new ProjectSourceNavVis();
                    tempNavVisSource.UpdateConfig(config.URL); // takes care of credential provisioning etc.

                    // db://.... model found via OIDC flow (not NavVis single model URL) - needs to fetch list of public URLs
                    if (config.IsPublic)
                        await tempNavVisSource.TryMakePublic(sync);

                    // Cached only after configuration succeeded.
                    _transientSources.Add(tempNavVisSource);
                    return tempNavVisSource;
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// This structure helps with the hand-crafted JSON de-/serialization, as
        /// the typeid needs to be re-attached to the persisted data. Otherwise
        /// we would lose it due to the extra level of indirection.
        /// </summary>
        private class ConfigEntry
        {
            public string Type
            {
                get; set;
            }

            public string Uuid
            {
                get; set;
            }

            public JObject Config
            {
                get; set;
            }
        }

        /// <summary>
        /// Sources.json - re-instantiate sources from their serialized data
        /// </summary>
        /// <returns></returns>
        public bool ReadSettings()
        {
            // Returns false whenever the file is missing, even if a local source was migrated into
            // Sources. Nothing is written in this branch.
            if (!File.Exists(SourceSettingsFilePath))
            {
                MigrateLocalSource();
                return false;
            }

            string content = File.ReadAllText(SourceSettingsFilePath);
            // Content of "null" deserializes to null, and the Select below then throws.
            List<ConfigEntry> entries = JsonConvert.DeserializeObject<List<ConfigEntry>>(content);

            // ToList builds every entry before any is added. An unknown type makes
            // CreateByConfigType throw and leaves Sources empty rather than half-filled.
            Sources.Clear();
            foreach (ProjectSource source in entries.Select(e =>
            {
                ProjectSource target = CreateByConfigType(e.Type);
                target.Uuid = e.Uuid;
                target.DeserializeConfigFromJson(e.Config);
                return target;
            }).ToList())
                Sources.Add(source);

            // Runs before the migration. If every stored source was unsupported, the list is empty
            // and the legacy local path can be migrated in.
            RemoveUnsupportedSources();

            BindingOperations.EnableCollectionSynchronization(Sources, this);

            bool localWasMigrated = MigrateLocalSource();
            bool updated = UpgradeToUuid();

            // The file is rewritten only when a migration changed something.
            if (updated || localWasMigrated)
            {
                WriteSettings();
            }
            return true;
        }

        /// <summary>
        /// Removes all unsupported sources from the list of sources
        /// </summary>
        private void RemoveUnsupportedSources()
        {
            List<string> supportedSources;

            // The processor product keeps only NavVis sources.
            if (EnvConfig.Product == EnvConfig.ProductType.QuabevelProcessor)
            {
                supportedSources = new List<string> { "NavVis" };
            }
            else
            {
                supportedSources = new List<string> { "Local", "Http", "NavVis" };
            }

            // Iterate backwards so RemoveAt doesn't shift items not yet visited.
            for (int i = Sources.Count - 1; i >= 0; i--)
            {
                if (!supportedSources.Contains(Sources[i].TypeId))
                {
                    Sources.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Migration Step - If there is no Sources.json yet, but the user had chosen
        /// a path previously, we need to instantiate a local source and add it
        /// </summary>
        private bool MigrateLocalSource()
        {
            // Only for an empty list and a non-empty legacy path. canAdd is true here, unlike for
            // transient local sources.
            if (Sources.Any() || UIComponents.Properties.Settings.Default.PointCloudsPath == "")
                return false;

            ProjectSourceLocal source = new ProjectSourceLocal();
            source.Uuid = Guid.NewGuid().ToString();
            source.UpdateConfig(UIComponents.Properties.Settings.Default.PointCloudsPath, canAdd: true);
            Sources.Add(source);
            return true;
        }

        /// <summary>
        /// Migration Step - If the first source has no id, we need to assign uids
        /// </summary>
        private bool UpgradeToUuid()
        {
            // Only the first source is checked. If it has a Uuid nothing changes; otherwise every
            // source gets a fresh one, replacing any it had.
            if (!Sources.Any() || !string.IsNullOrEmpty(Sources.First().Uuid))
                return false;

            foreach (ProjectSource src in Sources)
            {
                src.Uuid = Guid.NewGuid().ToString();
            }

            return true;
        }

        /// <summary>
        /// Sources.json - just serializes Sources Content to disk
        /// </summary>
        public void WriteSettings()
        {
            // The whole file is replaced with the current Sources. Transient sources are never
            // written.
            List<ConfigEntry> entries = Sources.Select(e => new ConfigEntry { Type = e.TypeId, Uuid = e.Uuid, Config = e.SerializeConfigToJson() }).ToList();
            string content = JsonConvert.SerializeObject(entries, Formatting.Indented);

            string configDir = Path.GetDirectoryName(SourceSettingsFilePath);
            if (!Directory.Exists(configDir))
                Directory.CreateDirectory(configDir);
            File.WriteAllText(SourceSettingsFilePath, content);
        }

        /// <summary>
        /// Instantiate a new, empty source based on a configuration type
        /// Primarily used by sources.json deserialization
        /// </summary>
        /// <param name="configType"></param>
        /// <returns></returns>
        public static ProjectSource CreateByConfigType(string configType)
        {
            // Type names must match the TypeId values written by WriteSettings.
            if (configType == "Local")
                return new ProjectSourceLocal();
            else if (configType == "NavVis")
                return new ProjectSourceNavVis();
            else if (configType == "PointSharePlus")
                return new ProjectSourcePSP();

            throw new InvalidOperationException("Requested to instantiate source of type " + configType + " which is unknown.");
        }

        /// <summary>
        /// Constructs an encompassing string from a point cloud + source
        /// It can be used in the MRU Stack:
        /// [namepsaceUri]|[sourceId]|[path] -> maps to a referenced path
        /// Due to the | delimiters we need to encode the filenames
        /// Due to the shorter namepsace, the actual namespaceUri is encoded
        /// Due to the source config potentially containing extra separator characters, it is singled out
        /// The source config also is encoded
        /// </summary>
        /// <param name="pc"></param>
        /// <returns></returns>
        public static string ConstructPath(PointCloudModel pc, ProjectSource src)
        {
            string path = src.ConstructModelId(pc);

            // Base64 contains no '|', so the separator stays unambiguous. Example: TypeId "Local",
            // Identifier "ab" and model id "x" give "Local|YWI=|eA==".
            string exposedSourceInfo = Convert.ToBase64String(Encoding.UTF8.GetBytes(src.Identifier));
            string exposedModelPath = Convert.ToBase64String(Encoding.UTF8.GetBytes(path));

            return $"{src.TypeId}|{exposedSourceInfo}|{exposedModelPath}";
        }

        /// <summary>
        /// Decompose a path and return its sourceId and modelId
        /// </summary>
        /// <returns></returns>
        public static void DecomposePath(string path, out string typeId, out string sourceId, out string modelId)
        {
            // Fewer than three '|' parts throws IndexOutOfRangeException, and a part that isn't
            // Base64 throws FormatException.
            string[] splitIndicator = path.Split('|');

            typeId = splitIndicator[0];

            // A trailing '/' is dropped, so the decoded id can differ from the Identifier it was
            // built from.
            sourceId = Encoding.UTF8.GetString(Convert.FromBase64String(splitIndicator[1])).TrimEnd('/');
            modelId = Encoding.UTF8.GetString(Convert.FromBase64String(splitIndicator[2]));
        }

        /// <summary>
        /// Synchronously take this single path and try to find the associated point cloud
        /// </summary>
        /// <returns></returns>
        public (PointCloudModel model, ProjectSource source, string resolvedPath) GetPointCloudFromSources(string path)
        {
            return GetPointCloudFromSources(new[] { path });
        }

        /// <summary>
        /// Retrieve a point cloud and its source from path from various sources, local and remote only
        /// </summary>
        /// <param name="paths"></param>
        /// <returns></returns>
        public (PointCloudModel model, ProjectSource source, string resolvedPath) GetPointCloudFromSources(IEnumerable<string> paths)
        {
            // Blocks the caller until the lookup completes, with sync passed as true.
            return GetPointCloudFromSourcesAsync(paths, true, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Asynchronously take this single path and try to find the associated point cloud
        /// </summary>
        /// <returns></returns>
        public async Task<(PointCloudModel model, ProjectSource source, string resolvedPath)> GetPointCloudFromSourcesAsync(string path, bool sync = true, CancellationToken cancelled = default)
        {
            return await GetPointCloudFromSourcesAsync(new[] { path }, sync, cancelled);
        }

        /// <summary>
        /// Asynchronously retrieve a point cloud and its source from path from various sources, local and remote only
        /// </summary>
        /// <param name="paths"></param>
        /// <returns></returns>
        public async Task<(PointCloudModel model, ProjectSource source, string resolvedPath)> GetPointCloudFromSourcesAsync(IEnumerable<string> paths, bool sync = true, CancellationToken cancelled = default)
        {
            // Paths are tried in order and the first model found wins. Otherwise the last non-null
            // source and last non-blank path seen are returned.
            if (paths == null)
                return (null, null, null);

            ProjectSource lastSource = null;
            string lastPath = null;

            foreach (string rawPath in paths)
            {
                // Null or blank entries are skipped; an empty sequence yields all nulls.
                if (string.IsNullOrWhiteSpace(rawPath))
                    continue;

                var (model, source, extractedPath) = await GetPointCloudFromSinglePathAsync(rawPath, sync, cancelled);

                if (model != null)
                    return (model, source, extractedPath);

                if (source != null)
                    lastSource = source;

                if (!string.IsNullOrWhiteSpace(extractedPath))
                    lastPath = extractedPath;
            }

            return (null, lastSource, lastPath);
        }

        /// <summary>
        /// Attempt retrieval for a specific path, check known or create transient sources
        /// </summary>
        /// <param name="path"></param>
        /// <param name="sync"></param>
        /// <param name="cancelled"></param>
        /// <returns></returns>
        private async Task<(PointCloudModel model, ProjectSource source, string resolvedPath)> GetPointCloudFromSinglePathAsync(string path, bool sync, CancellationToken cancelled)
        {
            if (string.IsNullOrWhiteSpace(path))
                return (null, null, null);

            // Settings are loaded lazily. With no sources file and no legacy path, this re-reads
            // on every call.
            if (!Sources.Any()) ReadSettings();

            DecomposePath(path, out var typeId, out var sourceId, out var modelId);

            // Persisted sources take precedence; a transient one is used only when none matches.
            var candidates = Sources.Where(s => s.TypeId == typeId && s.IsMatchingSource(sourceId)).ToList();

            if (candidates.Count == 0)
            {
                var transient = await GetTransientSource(typeId, sourceId, modelId, sync);
                if (transient != null)
                    candidates = new List<ProjectSource> { transient };
            }

            foreach (var source in candidates)
            {
                // On cancellation the first candidate is returned, not the one being tried.
                if (cancelled.IsCancellationRequested)
                    return (null, candidates.FirstOrDefault(), path);

                if (!source.IsInitialized)
                    source.Init();

                // Any exception other than cancellation moves on to the next candidate.
                try
                {
                    var model = await source.FetchSingleModel(modelId, cancelled, sync);

                    if (model != null)
                        return (model, source, path);
                }
                catch (OperationCanceledException)
                {
                    return (null, candidates.FirstOrDefault(), path);
                }
                catch { }
            }
            // resolvedPath is always the encoded input path, not a decoded model id.
            return (null, candidates.FirstOrDefault(), path);

        }
    }
}
