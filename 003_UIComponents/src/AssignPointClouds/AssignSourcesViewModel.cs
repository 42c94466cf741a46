/*
 * Builds an editable view of point clouds and the source locations that their stored paths point
 * to, and turns the edits back into point-cloud inputs. The constructor splits each input path
 * through the sources manager into a type id, a source identifier and a model id, and shares one
 * SourceModel per type and identifier pair. Dialog-driven commands add, replace or remove path
 * assignments. Each change then runs UpdateForSourceAsync or UpdateStatesForPointCloudAsync, which
 * query the sources manager to set per-path states, pick each point cloud's selected path and
 * availability, and refresh the statistics. All async work reads one shared cancellation token,
 * and GetResult or GetChangeSet read the paths back out.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Logging;
using UIComponents.ProjectSources;

namespace UIComponents.AssignPointClouds
{
    public partial class AssignSourcesViewModel : ObservableObject
    {
        
        /// <summary>
        /// The ObservableProperty attribute makes the toolkit generate a public property that
        /// raises change notifications, here and on the fields below. UpdateStatistics replaces
        /// Statistics with a new object rather than editing it.
        /// </summary>
        [ObservableProperty]
        private AssignmentStatistics _statistics;
        /// <summary>
        /// AddNewLocation and InvestigateSource act on this point cloud, and both do nothing while
        /// it is null or flagged as removed.
        /// </summary>
        [ObservableProperty]
        private PointCloudAssignment _selectedPointCloud;
        /// <summary>
        /// Set true at the start of the longer flows and set back to false at their end and on each
        /// early exit.
        /// </summary>
        [ObservableProperty]
        private bool _isProcessing;
        [ObservableProperty]
        private string _progressMessage;
        /// <summary>
        /// Only MarkChanged writes this, and it only ever sets it to true.
        /// </summary>
        [ObservableProperty]
        private bool _hasChanges;

        /// <summary>
        /// Holds one entry per input point cloud, in input order, and entries are never taken out.
        /// Removal is the IsRemoved flag, so GetResult still emits a removed cloud, with an empty
        /// path list.
        /// </summary>
        public ObservableCollection<PointCloudAssignment> PointCloudAssignments { get; }

        /// <summary>
        /// Holds the SourceModel shared by every path with the same type id and identifier.
        /// UpdateForSourceAsync and RemovePathAssignment find related paths by comparing these
        /// references.
        /// </summary>
        public ObservableCollection<SourceModel> SourceModels { get; }

        private readonly List<PointCloudInput> _inputPcs;
        private readonly IAssignSourcesDialogService _dialogService;
        /// <summary>
        /// There is one source for the whole lifetime of the view model. After CancelOperations has
        /// run, its token stays cancelled, so later state checks stop at their first token test.
        /// </summary>
        private readonly CancellationTokenSource _cancelAsync;
        private readonly IProjectSourcesManager _sourcesManager;

        public AssignSourcesViewModel(List<PointCloudInput> inputPcs,
                                      IAssignSourcesDialogService dialogService,
                                      IProjectSourcesManager sourcesManager = null)
        {
            _inputPcs = inputPcs;
            _dialogService = dialogService;
            // Without an injected manager, an adapter built with null is used. If it reports no
            // sources, its settings are read so that Sources and DecomposePath have data to work
            // with.
            _sourcesManager = sourcesManager ?? new ProjectSourcesManagerAdapter(null);
            if (!_sourcesManager.Sources.Any()) _sourcesManager.ReadSettings();
            
            PointCloudAssignments = new ObservableCollection<PointCloudAssignment>();
            SourceModels = new ObservableCollection<SourceModel>();
            _cancelAsync = new CancellationTokenSource();

            foreach (var pc in inputPcs)
            {
                // The point cloud's type id comes from its first path only. A null or empty path
                // list, or a blank first path, leaves it null.
                string typeId = null;
                if (pc?.Paths != null && pc.Paths.Count > 0 && !string.IsNullOrWhiteSpace(pc.Paths.First()))
                {
                    var primaryPath = pc.Paths.First();
                    _sourcesManager.DecomposePath(primaryPath, out typeId, out _, out _);
                }

                var assignment = new PointCloudAssignment(pc, typeId);
                PointCloudAssignments.Add(assignment);

                // Every path, the first included, goes through BuildPathAssignment, which returns
                // null for blank paths and for paths without a type id. Those paths are dropped
                // from the view.
                foreach (var path in pc.Paths ?? new List<string>())
                {
                    var pathAssignment = BuildPathAssignment(pc.Name, path);
                    if (pathAssignment != null)
                        assignment.PathAssignments.Add(pathAssignment);
                }

                // The handler is attached after the initial paths are added, so building the view
                // marks nothing as changed. Any later add or remove on this list flags the cloud
                // and the view model as changed.
                assignment.PathAssignments.CollectionChanged += (_, __) => MarkChanged(assignment);
            }
        }

        public void CancelOperations()
        {
            // The loops in UpdateStatesForPointCloudAsync and MatchOtherPointClouds test this
            // token between items and return early once it is cancelled.
            _cancelAsync.Cancel();
            IsProcessing = false;
        }
        
        /// <summary>
        /// Returns the manager's sources that have the same type id as the point cloud and that
        /// none of its paths is linked to yet. For example, three sources of that type with one of
        /// them already assigned gives the other two. A null cloud gives an empty list.
        /// </summary>
        public IReadOnlyList<ProjectSource> GetUnusedSources(PointCloudAssignment pc)
        {
            if (pc == null) return Array.Empty<ProjectSource>();

            // collect already assigned sources
            HashSet<ProjectSource> assignedSources =
            [
                ..from path in pc.PathAssignments
                    select path?.Source?.Source
                    into source
                    where source != null
                    select source
            ];

            return (from source in _sourcesManager.Sources
                where source.TypeId == pc.TypeId
                where !assignedSources.Contains(source)
                select source).ToList();
        }

        /// <summary>
        /// Splits the path into type, source and model ids and reuses an existing SourceModel for
        /// the same type and identifier, creating and registering one if there is none. This way
        /// later paths to the same source share one object.
        /// </summary>
        private PathAssignment BuildPathAssignment(string name, string path)
        {
            string typeId = null;
            string sourceId = null;
            string modelId = null;

            if (string.IsNullOrWhiteSpace(path))
                return null;

            _sourcesManager.DecomposePath(path, out typeId, out sourceId, out modelId);
            if (string.IsNullOrWhiteSpace(typeId)) return null;

            SourceModel sourceModel = null;
            sourceModel =
                SourceModels.FirstOrDefault(s => s.TypeId == typeId &&
                                                 s.Identifier == sourceId);
            if (sourceModel == null)
            {
                sourceModel = new SourceModel
                {
                    TypeId = typeId,
                    Identifier = sourceId,
                };
                SourceModels.Add(sourceModel);
            }

            return new PathAssignment
            {
                Path = path,
                Source = sourceModel,
                ModelId = modelId,
                Name = name,
                Title = GenerateAssignmentTitle(typeId, sourceId, modelId),
            };
        }

        /// <summary>
        /// For Local and Http types the model id labels the assignment, and for all other types the
        /// source identifier does. For example, a Local path with model id M is titled M.
        /// </summary>
        private string GenerateAssignmentTitle(string typeId, string sourceId, string modelId) =>
            typeId is "Local" or "Http" ? modelId : sourceId;
        
        /// <summary>
        /// Queries the manager once per path, in order and awaiting each query, and sets that
        /// path's state. The earliest Available path becomes the selected assignment, and the
        /// cloud's availability follows it. A cancellation stops the loop and returns before the
        /// selection or availability is touched.
        /// </summary>
        private async Task UpdateStatesForPointCloudAsync(PointCloudAssignment pc)
        {
            PathAssignment firstAssignment = null;
            CancellationToken token = _cancelAsync.Token;
            foreach (var pathAssignment in pc.PathAssignments)
            {
                if (token.IsCancellationRequested) return;
                // A blank path gets no query and stays Uninitialized.
                if (string.IsNullOrWhiteSpace(pathAssignment.Path))
                {
                    pathAssignment.State = AssignmentState.Uninitialized;
                    continue;
                }
                (var model, var source, string resolvedPath) =
                       await _sourcesManager.GetPointCloudFromSourcesAsync(pathAssignment.Path, false, token);
                    // When no source resolves, a Local cloud reports NotFound and any other type
                    // reports Error.
                    if (source == null)
                    {
                        pathAssignment.State = (pc.TypeId == "Local")
                            ? AssignmentState.NotFound
                            : AssignmentState.Error;
                    }
                    else
                    {
                        // The resolved source and its state are written onto the shared
                        // SourceModel, so every path that points to it sees them.
                        pathAssignment.Source.Source = source;
                        pathAssignment.Source.State = source.State;
                        if (model == null)
                        {
                            // The source was found but the model was not. A login state maps to
                            // LoginNeeded, the Okay, Empty and Loading states map to NotFound, and
                            // every other state maps to Error.
                            switch (source.State)
                            {
                                case ProjectSource.SourceState.LoginNeeded:
                                    pathAssignment.State = AssignmentState.LoginNeeded;
                                    break;
                                case ProjectSource.SourceState.Okay:
                                case ProjectSource.SourceState.Empty:
                                case ProjectSource.SourceState.Loading:
                                    pathAssignment.State = AssignmentState.NotFound;
                                    break;
                                default:
                                    pathAssignment.State = AssignmentState.Error;
                                    break;
                            }
                        }
                        else
                        {
                            pathAssignment.State = AssignmentState.Available;
                            // The ??= keeps the earliest available path in list order.
                            firstAssignment ??= pathAssignment;
                        }
                    }
            }

            // With no available path, the first path is selected whatever its state. An empty list
            // gives null, and the cloud is then NotAvailable.
            firstAssignment ??= pc.PathAssignments.FirstOrDefault();
            pc.SelectedAssignment = firstAssignment;
            pc.Availability = (firstAssignment?.State == AssignmentState.Available)
                ? PointCloudAssignment.AvailabilityState.Available
                : PointCloudAssignment.AvailabilityState.NotAvailable;
        }

        /// <summary>
        /// Counts non-removed clouds: Available if the selected path is Available, otherwise
        /// NeedAttention, which includes clouds with no selection. For example, one removed cloud,
        /// one available cloud and one needing login give Available 1 and NeedAttention 1.
        /// </summary>
        private void UpdateStatistics()
        {
            var newStats = new AssignmentStatistics();
            foreach (var pc in this.PointCloudAssignments)
            {
                if (pc.IsRemoved) continue;
                var state = pc.SelectedAssignment?.State ?? AssignmentState.Uninitialized;
                if (state == AssignmentState.Available)
                    newStats.Available++;
                else
                    newStats.NeedAttention++;
            }
            Statistics = newStats;
        }

        /// <summary>
        /// The RelayCommand attribute generates a LogInCommand for this method. It acts only once a
        /// source has been resolved, and after a successful login it rechecks every cloud that uses
        /// the same SourceModel.
        /// </summary>
        [RelayCommand]
        private async Task LogIn(PathAssignment assignment)
        {
            var source = assignment?.Source?.Source;
            if (source != null)
            {
                bool isOk = _dialogService.AskLogin(source, assignment.ModelId);
                if (isOk) await UpdateForSourceAsync(assignment.Source);
            }
        }

        /// <summary>
        /// If the dialog returns a source of the same type that matches the existing identifier,
        /// the source is attached to the shared SourceModel and all of its users are rechecked. Any
        /// other source is treated as a new location through InvestigateSource, with this path's
        /// model id as the hint.
        /// </summary>
        [RelayCommand]
        private async Task SetupSource(PathAssignment pathAssignment)
        {
            if (pathAssignment != null)
            {
                ProjectSource source =
                    _dialogService.AskSourceSetup(pathAssignment.Source.TypeId, pathAssignment.Source.Identifier);
                if (source != null)
                {
                    bool matchesId = source.TypeId == pathAssignment.Source.TypeId && 
                                     source.IsMatchingSource(pathAssignment.Source.Identifier);
                    if (matchesId)
                    {
                        pathAssignment.Source.Source = source;
                        await UpdateForSourceAsync(pathAssignment.Source);
                        return;
                    }

                    await InvestigateSource(source, pathAssignment.ModelId);
                }
            }
        }
        
        /// <summary>
        /// Removes a path only while its point cloud still has more than one. It then re-evaluates
        /// that cloud and offers to remove the paths of other multi-path clouds that share the same
        /// SourceModel.
        /// </summary>
        [RelayCommand]
        private async Task RemovePathAssignment(PathAssignment pathAssignment)
        {
            if (pathAssignment == null) return;

            var parentPc = PointCloudAssignments.FirstOrDefault(pc => pc.PathAssignments.Contains(pathAssignment));

            // Only remove the assignment if the parent point cloud keeps at least one other location
            if (parentPc != null && parentPc.PathAssignments.Count > 1)
            {
                var sourceModel = pathAssignment.Source;
                parentPc.PathAssignments.Remove(pathAssignment);

                await UpdateStatesForPointCloudAsync(parentPc);

                // Find other PCs that use the same source as the current PC
                var otherAssignments = PointCloudAssignments.Where(pc => pc != parentPc && pc.PathAssignments.Count > 1)
                    .SelectMany(pc => pc.PathAssignments.Select(pa => (pc, pa)))
                    .Where(entry => entry.pa.Source == sourceModel)
                    .ToList();

                // The confirmation dialog appears only when such paths exist. Declining leaves
                // them in place.
                if (otherAssignments.Count > 0 && _dialogService.ConfirmRemovePathFromOthers(otherAssignments.Count))
                {
                    foreach (var entry in otherAssignments)
                    {
                        entry.pc.PathAssignments.Remove(entry.pa);
                        await UpdateStatesForPointCloudAsync(entry.pc);
                    }
                }

                // The removed assignment still holds its SourceModel, so the remaining users of
                // that source are rechecked, and that also refreshes the statistics. Without a
                // source, only the statistics are recomputed.
                if (pathAssignment?.Source != null)
                    await UpdateForSourceAsync(pathAssignment.Source);
                else
                    UpdateStatistics();
            }
        }

        [RelayCommand]
        private async Task AddNewLocation()
        {
            var selectedPc = SelectedPointCloud;
            if (selectedPc == null || selectedPc.IsRemoved) return;

            // The location flow is chosen by the cloud's type id. Every type other than Http and
            // Local goes through remote source setup.
            switch (selectedPc.TypeId)
            {
                case "Http":
                    await AddHttpLocation(selectedPc);
                    break;
                case "Local":
                    await AddLocalLocation(selectedPc);
                    break;
                default:
                    await AddRemoteLocation(selectedPc);
                    break;
            }
        }

        private async Task AddLocalLocation(PointCloudAssignment selectedPc)
        {
            var (candidateModelId, source) = await GenerateLocalSource(selectedPc);
            // A null candidate means there was no selection or the picker was cancelled, and
            // nothing is shown. A candidate without a source reports that no matches were found.
            if (candidateModelId != null)
            {
                if (source == null)
                {
                    _dialogService?.ShowNoMatchesFound();
                }
                else
                {
                    await InvestigateSource(source, candidateModelId);
                }
            }

        }

        /// <summary>
        /// Needs a selected assignment. It asks for a file, takes its directory without trailing
        /// backslashes, and compares that case-insensitively with the identifiers of Local sources,
        /// so "C:\data\" and "c:\DATA" match. With no match, it asks the manager for a transient
        /// source. The picked file is returned as the candidate model id.
        /// </summary>
        private async Task<(string, ProjectSource)> GenerateLocalSource(PointCloudAssignment selectedPc)
        {
            if (selectedPc?.SelectedAssignment == null) return (null, null);

            string selectedFile = _dialogService?.AskLocalFolder($"Please pick a folder for {selectedPc.Name}");
            if (string.IsNullOrWhiteSpace(selectedFile)) return (null, null);

            string basePath = System.IO.Path.GetDirectoryName(selectedFile);
            if (string.IsNullOrWhiteSpace(basePath)) return (null, null);

            string basePathNormalized = basePath.TrimEnd('\\');
            ProjectSource source = _sourcesManager.Sources.FirstOrDefault(s =>
                s.TypeId == "Local" &&
                string.Equals(s.Identifier?.TrimEnd('\\'), basePathNormalized,
                    StringComparison.OrdinalIgnoreCase));
            source ??= await _sourcesManager.GetTransientSource("Local", basePathNormalized, selectedFile);

            return (selectedFile, source);
        }
        
        /// <summary>
        /// The dialog supplies the source and the model together, so the assignment is added
        /// directly without matching, and the cloud's users of that source are then rechecked.
        /// </summary>
        private async Task AddHttpLocation(PointCloudAssignment selectedPc)
        {
            (ProjectSource source, PointCloudModel model) = _dialogService.AskHttpPointCloud();

            if (source != null && model != null)
            {
                var assignment = AddAssignment(selectedPc, model, source);
                await UpdateForSourceAsync(assignment?.Source);
            }
        }

        private async Task AddRemoteLocation(PointCloudAssignment selectedPc)
        {
            // The source is set up for the cloud's type. A null result is stopped by the null
            // check in InvestigateSource.
            ProjectSource source = _dialogService.AskSourceSetup(selectedPc.TypeId, null);
            // Use the currently selected PathAssignment's model id when providing a hint
            await InvestigateSource(source, selectedPc.SelectedAssignment?.ModelId);
        }

        /// <summary>
        /// Asks the source to match the candidate id against the cloud's name. A null model,
        /// NotFound or LocationMismatch shows the no-match message and returns null.
        /// CorrectLocationWrongName needs the user's confirmation when a dialog service exists and
        /// is accepted without one. Other qualities are accepted directly.
        /// </summary>
        private async Task<PathAssignment> ResolveSelectedMatch(ProjectSource source,
            PointCloudAssignment selectedPc,
            string candidateModelId)
        {
            CancellationToken token = _cancelAsync.Token;

            if (string.IsNullOrWhiteSpace(candidateModelId))
            {
                _dialogService?.ShowNoMatchesFound();
                return null;
            }

            var (selectedModel, quality) = await source.TryMatchModel(candidateModelId, selectedPc.Name, token);
            if (selectedModel == null || quality == ProjectSource.ModelMatchQuality.NotFound ||
                quality == ProjectSource.ModelMatchQuality.LocationMismatch)
            {
                _dialogService?.ShowNoMatchesFound();
                return null;
            }

            if (quality == ProjectSource.ModelMatchQuality.CorrectLocationWrongName)
            {
                var selectedName = selectedModel?.Name;
                if (_dialogService != null)
                {
                    bool confirmOk = _dialogService.ConfirmNameMismatch(selectedPc.Name, selectedName);
                    if (!confirmOk) return null;
                }
            }
            return AddAssignment(selectedPc, selectedModel, source);
        }

        /// <summary>
        /// Searches for possible matches in other point clouds.
        /// Returns them (pc and match) but does not modify any state
        /// </summary>
        private async Task<List<SourceMatch>> MatchOtherPointClouds(ProjectSource source, PointCloudAssignment skipAssignment)
        {
            var matches = new List<SourceMatch>();
            CancellationToken token = _cancelAsync.Token;

            // Only clouds of the source's type are checked, and the cloud being edited and clouds
            // that are already Available are skipped.
            foreach (PointCloudAssignment pc in PointCloudAssignments.Where(pc => pc.TypeId == source.TypeId))
            {
                if (pc == skipAssignment || pc.Availability == PointCloudAssignment.AvailabilityState.Available) continue;
                if (token.IsCancellationRequested) return matches;

                var candidates =
                    (from pa in pc.PathAssignments
                         where pa != null &&
                               source.TypeId == pa.Source?.TypeId
                         select pa).ToList();
                    
                if (candidates.Count == 0) continue;

                foreach (PathAssignment pathAssignment in candidates)
                {
                    if (token.IsCancellationRequested) return matches;
                    var modelId = pathAssignment.ModelId;
                    if (string.IsNullOrWhiteSpace(modelId)) continue;
                    var (model, quality) =
                        await source.TryMatchModel(modelId, pc.Name, token);

                    // The first path whose model id the source resolves gives the one match for
                    // this cloud, and the break skips its other paths.
                    if (model != null)
                    {
                        matches.Add(new SourceMatch(pc, model, quality));
                        break;
                    }

                }
            }

            return matches;
        }

        /// <summary>
        /// The steps run in order: a remote source that needs login asks for it first, then the
        /// source is initialised, then the selected cloud's match is resolved and added. After
        /// that, unavailable clouds of the same type are searched, the user picks which matches to
        /// add, and the shared source is rechecked. IsProcessing is reset on every exit path.
        /// </summary>
        public async Task InvestigateSource(ProjectSource source, string candidateModelId)
        {
            var pc = SelectedPointCloud;
            if (pc == null || pc.IsRemoved || source == null) return;
            IsProcessing = true;

            if (source is IRemoteProjectSource && source.State == ProjectSource.SourceState.LoginNeeded)
            {
                if (!_dialogService.AskLogin(source, null))
                {
                    IsProcessing = false;
                    return;
                }
            }

            source.Init();

            var selected = await ResolveSelectedMatch(source, pc, candidateModelId);
            if (selected == null)
            {
                IsProcessing = false;
                return;
            }

            var matches = await MatchOtherPointClouds(source, pc);
            
            if (matches.Count > 0)
            {
                // A null answer from the dialog counts as no matches chosen. Chosen paths that
                // break down to the same type and identifier share the selected SourceModel, so
                // the recheck below covers them too.
                var negotiatedMatches = _dialogService.ConfirmAssignAdditional(matches, pc.Name, selected.ModelId)
                                     ?? Array.Empty<SourceMatch>();
                foreach (var match in negotiatedMatches)
                {
                    _ = AddAssignment(match.Assignment, match.Model, source);
                }
            }

            await UpdateForSourceAsync(selected.Source);
            IsProcessing = false;
        }

        /// <summary>
        /// Builds a path from the model and source and replaces any path of the cloud whose title
        /// is the same once trailing slashes are ignored, so "a/" and "a" count as equal. The list
        /// edits set the change flags. It returns null for a removed cloud or for a path that
        /// cannot be decomposed.
        /// </summary>
        private PathAssignment AddAssignment(PointCloudAssignment pc,
                                             PointCloudModel model,
                                             ProjectSource source)
        {
            if (pc == null || pc.IsRemoved) return null;

            string path = _sourcesManager.ConstructPath(model, source);
            var extraAssignment = BuildPathAssignment(model.Name, path);
            if (extraAssignment == null) return null;

            var sameTitles =
                (from a in pc.PathAssignments
                 where a.Title.TrimEnd('/') == extraAssignment.Title.TrimEnd('/')
                 select a).ToList();
            foreach (var sameTitle in sameTitles) pc.PathAssignments.Remove(sameTitle);
            pc.PathAssignments.Add(extraAssignment);

            return extraAssignment;
        }

        public async Task UpdateForSourceAsync(SourceModel sourceModel)
        {
            if (sourceModel == null) return;

            IsProcessing = true;
            bool identifierChanged = false;
            // When the resolved source's identifier differs from the stored one, the stored
            // identifier is updated and titles are regenerated below.
            if (sourceModel.Source != null && sourceModel.Identifier != sourceModel.Source.Identifier)
            {
                sourceModel.Identifier = sourceModel.Source.Identifier;
                identifierChanged = true;
            }

            foreach (var pc in PointCloudAssignments)
            {
                if (pc.IsRemoved) continue;
                // Only the first path per cloud that uses this SourceModel is retitled. Clouds
                // without such a path are not rechecked.
                var path = pc.PathAssignments.FirstOrDefault(pa => (pa.Source == sourceModel));
                if (path == null) continue;
                ProgressMessage = $"Checking {pc.Name}...";
                await UpdateStatesForPointCloudAsync(pc);
                if (identifierChanged)
                    path.Title = GenerateAssignmentTitle(pc.TypeId, sourceModel.Identifier, path.ModelId);
            }
            UpdateStatistics();
            IsProcessing = false;
            ProgressMessage = string.Empty;
        }
        
        /// <summary>
        /// Rechecks every non-removed cloud in turn, showing its name as progress, and then
        /// recomputes the statistics.
        /// </summary>
        public async Task UpdateAsync()
        {
            IsProcessing = true;
            foreach (var pc in PointCloudAssignments)
            {
                if (pc.IsRemoved) continue;
                ProgressMessage = $"Checking {pc.Name}...";
                await UpdateStatesForPointCloudAsync(pc);
            }

            UpdateStatistics();
            IsProcessing = false;
            ProgressMessage = String.Empty;
        }

        /// <summary>
        /// Emits one entry per cloud, removed ones included with empty paths. The id and name come
        /// from the original input, and the name falls back to the cloud's own name.
        /// </summary>
        public List<PointCloudInput> GetResult()
        {
            var result = new List<PointCloudInput>(PointCloudAssignments.Count);

            foreach (var pc in PointCloudAssignments)
            {
                result.Add(new PointCloudInput
                {
                    Id = pc.Input?.Id,
                    Name = pc.Input?.Name ?? pc.Name,
                    Paths = BuildPathsForAssignment(pc)
                });
            }

            return result;
        }

        /// <summary>
        /// Has the same shape as GetResult but only includes clouds flagged IsChanged, which
        /// includes toggled removals.
        /// </summary>
        public List<PointCloudInput> GetChangeSet()
        {
            var changed = new List<PointCloudInput>();

            foreach (var pc in PointCloudAssignments.Where(pc => pc.IsChanged))
            {
                changed.Add(new PointCloudInput
                {
                    Id = pc.Input?.Id,
                    Name = pc.Input?.Name ?? pc.Name,
                    Paths = BuildPathsForAssignment(pc)
                });
            }

            return changed;
        }

        /// <summary>
        /// Flips the removed flag. Restoring a cloud re-queries its states, while removing one just
        /// marks it NotAvailable without any queries. The statistics are recomputed either way,
        /// since they skip removed clouds.
        /// </summary>
        [RelayCommand]
        private async Task ToggleRemovePointCloud(PointCloudAssignment assignment)
        {
            if (assignment == null) return;

            assignment.IsRemoved = !assignment.IsRemoved;
            MarkChanged(assignment);

            if (assignment.IsRemoved == false)
            {
                await UpdateStatesForPointCloudAsync(assignment);
            }
            else
            {
                assignment.Availability =
                    PointCloudAssignment.AvailabilityState.NotAvailable;
            }

            UpdateStatistics();
        }

        /// <summary>
        /// A removed cloud yields an empty list, so its paths are dropped from the output.
        /// Otherwise the non-blank paths are returned in list order.
        /// </summary>
        private List<string> BuildPathsForAssignment(PointCloudAssignment assignment)
        {
            if (assignment == null || assignment.IsRemoved)
                return new List<string>();

            return assignment.PathAssignments
                .Select(pa => pa.Path)
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .ToList();
        }


        /// <summary>
        /// Both flags are only ever set here, never cleared.
        /// </summary>
        private void MarkChanged(PointCloudAssignment assignment)
        {
            if (assignment == null) return;
            assignment.IsChanged = true;
            HasChanges = true;
        }
    }
}
