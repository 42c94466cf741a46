/*
 * Builds and tracks a dialog tree for choosing point clouds from a project folder. LoadContents
 * mirrors the source folder hierarchy into dialog nodes through the recursive LoadFolderContent,
 * adding nodes on the UI dispatcher. It then completes every reachable point cloud through the
 * source, one at a time, while updating Progress. Selection changes on item nodes fire handlers
 * that call UpdateFolderState, UpdateResultSet and UpdateState in turn; these keep a counted map
 * of selected models and derive NumPointClouds, TotalPointCount and CanInsert from it.
 * CancelLoading stops loading and content completion, and CancelCompletion stops
 * CompleteSelection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using UIComponents.ProjectSources;

namespace UIComponents
{
    public class InsertFolderDialogModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Checked between folders, items and completion steps, and passed to FetchFolderItems;
        /// once cancelled, UpdateState keeps CanInsert false.
        /// </summary>
        public readonly CancellationTokenSource CancelLoading = new CancellationTokenSource();
        /// <summary>
        /// Only the CompleteSelection loop reads this source.
        /// </summary>
        public readonly CancellationTokenSource CancelCompletion = new CancellationTokenSource();

        /// <summary>
        /// Starts true so the dialog shows its loading state before LoadContents has run.
        /// </summary>
        private bool _isLoading = true;
        private bool _canInsert = false;
        private bool _isManyPointClouds = false;
        private ulong _totalPointCount = 0;
        private int _numPointClouds = 0;
        private bool _hasError = false;
        private double _progress;
        private bool _canSelect = true;
        /// <summary>
        /// Maps each selected model to the number of item nodes that currently select it; with two
        /// selecting nodes the count is 2, and deselecting one leaves 1, so the model stays
        /// selected.
        /// </summary>
        private Dictionary<PointCloudModel, int> _selectedPointClouds = new Dictionary<PointCloudModel, int>();

        public ObservableCollection<InsertFolderDialogTypes.FolderInsertModel> RootFolders { get; set; }

        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
        }

        public bool CanInsert
        {
            get => _canInsert;
            set { _canInsert = value; OnPropertyChanged(nameof(CanInsert)); }
        }

        public bool IsManyPointClouds
        {
            get => _isManyPointClouds;
            set { _isManyPointClouds = value; OnPropertyChanged(nameof(IsManyPointClouds)); }
        }

        public ulong TotalPointCount
        {
            get => _totalPointCount;
            set { _totalPointCount = value; OnPropertyChanged(nameof(TotalPointCount)); }
        }

        public int NumPointClouds
        {
            get => _numPointClouds;
            set { _numPointClouds = value; OnPropertyChanged(nameof(NumPointClouds)); }
        }

        public bool HasError
        {
            get => _hasError;
            set { _hasError = value; OnPropertyChanged(nameof(HasError)); }
        }

        public double Progress
        {
            get => _progress;
            set { _progress = value; OnPropertyChanged(nameof(Progress)); }
        }

        public bool CanSelect
        {
            get => _canSelect;
            set { _canSelect = value; OnPropertyChanged(nameof(CanSelect)); }
        }

        /// <summary>
        /// Root folder of the dataset.
        /// </summary>
        public ProjectFolderModel Folder { get; private set; }

        /// <summary>
        /// Data source this data set originates from.
        /// </summary>
        public ProjectSource Source { get; private set; }

        public InsertFolderDialogModel(ProjectFolderModel folder, ProjectSource source)
        {
            this.Folder = folder;
            this.Source = source;

            // Holds exactly one unselected root node wrapping the given folder; LoadFolderContent
            // fills it when called without a parent, and LoadContents clears its children first.
            this.RootFolders = new ObservableCollection<InsertFolderDialogTypes.FolderInsertModel>(new[]
            {
                new InsertFolderDialogTypes.FolderInsertModel() { Folder = folder, IsSelected = false }
            });
        }

        /// <summary>
        /// Updates the result set of selected point clouds to reflect the selection state
        /// of a model
        /// </summary>
        /// <param name="model">The model, of which to update the local selection state</param>
        public void UpdateResultSet(InsertFolderDialogTypes.PointCloudInsertModel model)
        {
            // IsSelected is a nullable bool, so null (mixed) is treated like deselected.
            if (model.IsSelected ?? false)
            {
                if (!this._selectedPointClouds.ContainsKey(model.Model))
                    this._selectedPointClouds.Add(model.Model, 1);
                else this._selectedPointClouds[model.Model] += 1;
            }
            else
            {
                if (this._selectedPointClouds.ContainsKey(model.Model))
                {
                    // Entries are removed at zero so Count and Keys hold only selected models;
                    // deselecting a model not in the map does nothing.
                    this._selectedPointClouds[model.Model] -= 1;
                    if (this._selectedPointClouds[model.Model] <= 0)
                        this._selectedPointClouds.Remove(model.Model);
                }
            }
        }

        /// <summary>
        /// Returns null for models that are not Available, so those never get a node; a new item
        /// takes its folder's selection, with a mixed folder giving false.
        /// </summary>
        private InsertFolderDialogTypes.PointCloudInsertModel AddItem(PointCloudModel pc, InsertFolderDialogTypes.FolderInsertModel folder, Dispatcher dispatcher)
        {
            // Check state
            if (pc.State != PointCloudModel.ModelState.Available)
                return null;

            // Create item
            InsertFolderDialogTypes.PointCloudInsertModel model =
                new InsertFolderDialogTypes.PointCloudInsertModel()
                {
                    Model = pc,
                    IsSelected = folder.IsSelected ?? false
                };

            // Order matters: the folder state is recomputed first, then the counted map, then the
            // derived totals that read that map.
            model.PropertyChanged += (s, e) =>
            {
                if ("IsSelected" != e.PropertyName) return;
                this.UpdateFolderState(folder);
                this.UpdateResultSet(model);
                this.UpdateState();
            };

            // Invoke runs synchronously on the dispatcher thread, so the bound collection is
            // changed on the UI thread and the node exists before this returns.
            dispatcher.Invoke(() => folder.Children.Add(model));
            return model;
        }

        private void UpdateState()
        {
            // An error forces CanInsert false and leaves the counts and totals as they were.
            if (HasError)
            {
                CanInsert = false;
                return;
            }

            NumPointClouds = _selectedPointClouds.Count;
            IsManyPointClouds = NumPointClouds > 30;
            // Sums PointCount as ulong over distinct selected models; for example, models with
            // 1,000 and 2,500 points give 3,500.
            TotalPointCount = _selectedPointClouds.Keys.Aggregate(0ul, (ulong c, PointCloudModel elem) => c + (ulong)elem.PointCount);
            // Insertion needs at least one selected model and loading that was not cancelled.
            CanInsert = _selectedPointClouds.Any() && !CancelLoading.IsCancellationRequested;
        }

        /// <summary>
        /// Asynchronously loads the content for the folder provided in the ctor
        /// </summary>
        public async Task LoadContents(Dispatcher dispatcher)
        {
            // Clearing the root children and the map first means the whole tree and selection are
            // rebuilt on each call; selection stays disabled until the tree is built.
            this.IsLoading = true;
            this.CanSelect = false;
            this.RootFolders.First().Children.Clear();
            this._selectedPointClouds.Clear();
            await this.LoadFolderContent(this.Folder, this.Source, dispatcher);
            this.CanSelect = true;

            // Stack with caching tasks
            await this.CompleteContents();

            // Next step can be canceled
            if (this.CancelLoading.IsCancellationRequested)
                return;

            // Reached only without cancellation; after a cancel IsLoading stays true.
            this.IsLoading = false;
            this.UpdateState();
        }

        /// <summary>
        /// Complete cloud loading
        /// </summary>
        private async Task CompleteContents()
        {
            if (this.CancelLoading.Token.IsCancellationRequested) return;

            // Collect unique model set
            HashSet<PointCloudModel> resultSet = new HashSet<PointCloudModel>();
            Queue<ProjectFolderModel> queue = new Queue<ProjectFolderModel>();
            queue.Enqueue(this.Folder);

            // Breadth-first walk over the source folders rather than dialog nodes; the HashSet
            // means a model listed in several folders is completed once.
            while (queue.Any() && !this.CancelLoading.Token.IsCancellationRequested)
            {
                ProjectFolderModel f = queue.Dequeue();
                resultSet.UnionWith(f.Items);
                foreach (ProjectFolderModel child in f.Children)
                    queue.Enqueue(child);
            }

            // Complete models
            this.Progress = 0;
            // Doubles keep the division fractional; with 4 models Progress reads 25 after the
            // first. With none, the loop never runs and Progress stays 0.
            double numElems = resultSet.Count;
            double numProcessed = 0;

            foreach (PointCloudModel pc in resultSet)
            {
                if (this.CancelLoading.Token.IsCancellationRequested) return;
                // Each completion is awaited before the next, and UpdateState runs after it so
                // totals reflect the newly completed data.
                await this.Source.CompletePointCloud(pc, false);
                this.UpdateState();
                this.Progress = 100 * (++numProcessed / numElems);
            }
        }

        /// <summary>
        /// Completes all selected point clouds.
        /// </summary>
        public async Task CompleteSelection()
        {
            // CanInsert is cleared here, but each UpdateState inside the loop recomputes it;
            // IsLoading and CanSelect are not set back by this method.
            this.IsLoading = true;
            this.CanSelect = false;
            this.CanInsert = false;
            this.Progress = 0;
            double numElems = this._selectedPointClouds.Count;
            double numProcessed = 0;

            foreach (PointCloudModel pc in this._selectedPointClouds.Keys)
            {
                // A cancel breaks out and leaves Progress at the last reached value.
                if (this.CancelCompletion.IsCancellationRequested)
                    break;

                await this.Source.CompletePointCloud(pc, false);
                this.UpdateState();
                this.Progress = 100 * (++numProcessed / numElems);
            }
        }

        /// <summary>
        /// Loads the content of a folder and all nested children
        /// </summary>
        /// <param name="folder">The folder, whose content to load</param>
        /// <param name="source">The data source</param>
        /// <param name="parent">Parent container of source folder in the dialog</param>
        public async Task LoadFolderContent(ProjectFolderModel folder, ProjectSource source,
            Dispatcher dispatcher, InsertFolderDialogTypes.FolderInsertModel parent = null)
        {
            // Map source data set into dialog
            InsertFolderDialogTypes.FolderInsertModel insertFolder = null;
            // A null parent marks the top-level call, which reuses the existing root node.
            if (parent == null)
            {
                insertFolder = this.RootFolders.First();
            }
            else
            {
                // A new subfolder node takes its parent's selection and starts as holding only
                // point clouds.
                insertFolder = new InsertFolderDialogTypes.FolderInsertModel()
                {
                    Folder = folder,
                    IsSelected = parent.IsSelected,
                    HasPointCloudsOnly = true
                };

                // UpdateFolderState sets the parent's IsSelected, which fires the parent's own
                // handler, so a change climbs the tree one level per event.
                insertFolder.PropertyChanged += (s, e) =>
                {
                    if ("IsSelected" != e.PropertyName) return;
                    this.UpdateFolderState(parent);
                };

                // The parent loses its only-point-clouds flag, gains the node and is recomputed,
                // all on the dispatcher thread.
                dispatcher.Invoke(() =>
                {
                    parent.HasPointCloudsOnly = false;
                    parent.Children.Add(insertFolder);
                    this.UpdateFolderState(parent);
                });
            }

            // Create items
            foreach (PointCloudModel pc in folder.Items)
            {
                if (this.CancelLoading.Token.IsCancellationRequested) return;
                InsertFolderDialogTypes.PointCloudInsertModel model = this.AddItem(pc, insertFolder, dispatcher);
                // Items already selected through their folder are added to the map directly,
                // because the PropertyChanged handler fires only on later changes.
                if (model?.IsSelected ?? false)
                    this.UpdateResultSet(model);
            }

            // The handler is attached before the fetch so items arriving during it are mirrored by
            // OnItemsAdded; the finally block detaches it even when the fetch throws or is
            // cancelled.
            if (!folder.IsComplete)
            {
                // Register wait for children
                NotifyCollectionChangedEventHandler h = (s, e) => this.OnItemsAdded(s, e, insertFolder, dispatcher);
                folder.Items.CollectionChanged += h;
                try
                {
                    await source.FetchFolderItems(folder, this.CancelLoading.Token, false);
                }
                finally
                {
                    folder.Items.CollectionChanged -= h;
                }
            }

            // Load children
            foreach (ProjectFolderModel child in folder.Children)
            {
                if (this.CancelLoading.Token.IsCancellationRequested) return;
                // Recursion runs depth-first after this folder's items, so child folders found by
                // the fetch are visited too.
                await this.LoadFolderContent(child, source, dispatcher, insertFolder);
            }
        }

        /// <summary>
        /// Each new item is cast to PointCloudModel; unavailable ones are skipped by AddItem, and
        /// the folder and totals are recomputed once per batch.
        /// </summary>
        private void OnItemsAdded(object sender, NotifyCollectionChangedEventArgs e,
            InsertFolderDialogTypes.FolderInsertModel folder, Dispatcher dispatcher)
        {
            if (e.NewItems == null || e.NewItems.Count == 0) return;
            foreach (object o in e.NewItems)
            {
                PointCloudModel item = (PointCloudModel)o;
                InsertFolderDialogTypes.PointCloudInsertModel model = this.AddItem(item, folder, dispatcher);
                if (model?.IsSelected ?? false) this.UpdateResultSet(model);
            }

            this.UpdateFolderState(folder);
            this.UpdateState();
        }

        /// <summary>
        /// Returns the collected atomic selection
        /// </summary>
        public List<PointCloudModel> GetSelectedItems()
        {
            // Returns a new list of the distinct selected models.
            return this._selectedPointClouds.Keys.ToList();
        }


        /// <summary>
        /// Updates the selected state of a folder to all children
        /// </summary>
        /// <param name="folder">The folder, whose children to update</param>
        /// <param name="state">The selection state to apply</param>
        public void UpdateChildrenState(InsertFolderDialogTypes.FolderInsertModel folder, bool state)
        {
            // A folder in the mixed state does not push a state down; nested folders receive the
            // state through recursion.
            if (!folder.IsSelected.HasValue) return;
            foreach (InsertFolderDialogTypes.ElementInsertModel child in folder.Children)
            {
                child.IsSelected = state;
                InsertFolderDialogTypes.FolderInsertModel childFolder = child as InsertFolderDialogTypes.FolderInsertModel;
                if (childFolder != null)
                {
                    this.UpdateChildrenState(childFolder, state);
                }
            }
        }

        /// <summary>
        /// Updates the folder state depending on it's children
        /// </summary>
        private void UpdateFolderState(InsertFolderDialogTypes.FolderInsertModel folder)
        {
            // With three children: all selected gives true, none selected and none mixed gives
            // false, and one selected gives null; a folder with no children becomes false.
            int numSelected = folder.Children.Count(child => child.IsSelected ?? false);
            int numMixed = folder.Children.Count(child => !child.IsSelected.HasValue);
            if (numSelected > 0 && numSelected == folder.Children.Count) folder.IsSelected = true;
            else if (numSelected == 0 && numMixed == 0) folder.IsSelected = false;
            else folder.IsSelected = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
