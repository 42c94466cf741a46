/*
 * Drives a window for browsing project sources, moving through their folder trees and inserting
 * chosen point clouds or folders of them. LoadSources must run first: it fills Sources, creates
 * the first cancellation token, subscribes to collection changes and picks the selected source,
 * whose change hook then fetches its folders. Navigation keeps the folders above CurrentFolder in
 * Parents, and each folder switch cancels the pending fetch and starts a new token. Insert
 * commands build InsertResultType entries, check them through their source, store them in Result
 * and ask the dialog service to close the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using UIComponents.Dialogs;
using UIComponents.ProjectSources;
using UIComponents;
using UIComponents.ProjectSources.Local;
using System.Numerics;
using UIComponents.Properties;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Shapes;
using Path = System.IO.Path;

namespace UIComponents
{
	/// <summary>
	/// ViewModel of MainWindow.
	/// </summary>
	public partial class MainWindowViewModel : ObservableObject
	{
		/// <summary>
		/// Each ObservableProperty field gets a generated public property that raises change
		/// notification; the partial On...Changed methods below run after the SelectedSource and
		/// SortTerm setters.
		/// </summary>
		[ObservableProperty]
		private bool _canInsert;

		[ObservableProperty]
		private bool _enableInsertModeOriginToLastPlaced;

		[ObservableProperty]
		private bool _enableInsertModeBySharedCoordinates;

		[ObservableProperty]
		private ObservableCollection<ProjectSource> _sources;
		
		[ObservableProperty] 
		private ProjectSource _selectedSource;
		
		[ObservableProperty] 
		private ProjectFolderModel _currentFolder;
		
		[ObservableProperty] 
		private bool _showAsTiles;

		[ObservableProperty] 
		private bool _useSpatialReference;

		[ObservableProperty] 
		private bool _sortByDate;
		
		/// <summary>
		/// A non-blank value creates a sort controller and a blank one disposes it, as handled in
		/// OnSortTermChanged.
		/// </summary>
		[ObservableProperty]
		private string _sortTerm;

		/// <summary>
		/// Used as a stack: the last item is the direct parent of CurrentFolder. OpenFolder pushes,
		/// and FolderBack and FolderChoose pop.
		/// </summary>
		[ObservableProperty]
		private ObservableCollection<ProjectFolderModel> _parents;
		
		/// <summary>
		/// CancellationTokenSource for queries to cancel all previously started http queries.
		/// </summary>
		public CancellationTokenSource SourceCancel;

		/// <summary>
		/// Gets a list of inserted point clouds. A list of all point clouds in case of a MultiSelection insertion.
		/// </summary>
		/// 
		public List<InsertResultType> Result;

		readonly IMainWindowDialogService _dialogService;
		/// <summary>
		/// Exists only while SortTerm holds non-whitespace text, and is null otherwise.
		/// </summary>
		private MainWindowVMSortController _sortController;

		public MainWindowViewModel(IMainWindowDialogService dialogService)
		{
			this.Parents = new ObservableCollection<ProjectFolderModel>();
			this._dialogService = dialogService;
		}

		public void LoadSources()
		{
			var sourcesManager = ProjectSourcesManager.Instance;

			// Settings are read only when the shared manager has no sources yet, so an already
			// loaded list is reused.
			if (!sourcesManager.Sources.Any()) sourcesManager.ReadSettings();

			// Must exist before OnSourcesChanged is subscribed, because that handler reads
			// SourceCancel.Token without a null check.
			SourceCancel = new CancellationTokenSource();

			Sources = sourcesManager.Sources;

			if (!Sources.Any() && Settings.Default.PointCloudsPath == "")
				_dialogService.AskSourceSetup(true);
			
			// Only changes made after this point reach OnSourcesChanged; sources already present
			// are initialized by the loop below.
			Sources.CollectionChanged += OnSourcesChanged;

			foreach (var source in this.Sources)
			{
				if (!source.IsInitialized) source.Init();
			}

			// Setting SelectedSource runs OnSelectedSourceChanged, which fetches the folders of
			// the restored source.
			SelectedSource = Sources.FirstOrDefault(s => s.Uuid == Settings.Default.LastSelectedSource);
			
			if (SelectedSource == null && Sources.Any())
			{
				SelectedSource = Sources.First();
			}
		}

		/// <summary>
		/// Removed sources stop tracking and are destroyed; added ones start fetching folders and
		/// tracking. If the selected source was removed or none was selected, the last remaining
		/// one is chosen (null when the list is empty), and any addition selects the last source.
		/// Events that leave the list empty with no removed items, such as a reset, are skipped.
		/// </summary>
		private async void OnSourcesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (Sources.Any() || e.OldItems != null)
			{
				if (e.OldItems != null)
				{
					foreach (var oldElement in e.OldItems.Cast<ProjectSource>())
					{
						oldElement.StopTrackChanges();
						oldElement.Destroy();
					}
				}

				var tasksList = new List<Task>();

				if (e.NewItems != null)
				{
					foreach (var newElement in e.NewItems.Cast<ProjectSource>())
					{
						tasksList.Add(newElement.FetchProjectFolders(SourceCancel.Token));
						newElement.StartTrackChanges();
					}
				}

				if (e.OldItems != null && (e.OldItems.Contains(SelectedSource) || SelectedSource == null))
					this.SelectedSource = Sources.LastOrDefault();

				if (e.NewItems != null)
				{
					this.SelectedSource = Sources.Last();
				}
				// The fetches run concurrently and are awaited together only after the selection
				// has been updated.
				await Task.WhenAll(tasksList);
			}
		}

		/// <summary>
		/// Cancel all current queries
		/// </summary>
		public void Dispose()
		{
			// Relies on LoadSources having run, since SourceCancel and Sources are used without
			// null checks.
			SourceCancel.Cancel();
			Sources.CollectionChanged -= OnSourcesChanged;

			foreach (var source in this.Sources)
			{
				source.StopTrackChanges();
				source.Destroy();
			}
			_sortController?.Dispose();
		}

		async partial void OnSelectedSourceChanged(ProjectSource value)
		{
			// The token is replaced before the null check, so queries for the previous source are
			// cancelled even when the selection is cleared.
			SourceCancel?.Cancel();
			SourceCancel = new CancellationTokenSource();
			if (SelectedSource == null) return;

			CurrentFolder = SelectedSource.RootFolder;
			await SelectedSource.FetchProjectFolders(SourceCancel.Token);
			// If the selection changed while the fetch was awaited, the newer call owns the state
			// and this one stops.
			if (SelectedSource != value) return;
			SelectedSource.StartTrackChanges();
			Parents.Clear();

			await UpdateCurrentFolder(SelectedSource.RootFolder);
		}

		partial void OnSortTermChanged(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				_sortController?.Dispose();
				_sortController = null;
			}
			else if (_sortController == null) _sortController = new MainWindowVMSortController(this);
		}

		/// <summary>
		/// Cancels whatever fetch is running, then sets CurrentFolder before loading so the view
		/// switches at once; a null folder only clears the view.
		/// </summary>
		private async Task UpdateCurrentFolder(ProjectFolderModel folder)
		{
			SourceCancel?.Cancel();
			SourceCancel = new CancellationTokenSource();
			CurrentFolder = folder;

			if (folder != null)
			{
				await SelectedSource.FetchFolderItems(CurrentFolder, SourceCancel.Token);
			}
		}

		private async Task InsertPointCloud(PointCloudModel pc, InsertMode insertMode)
		{
			var pointClouds = new List<InsertResultType>()
			{
				new InsertResultType()
				{
					Mode = insertMode,
					PointCloud = pc,
					Source = SelectedSource,
					UseSpatialReference = this.UseSpatialReference
				}
			};

			await InsertPointClouds(pointClouds);
		}

		private async Task InsertFolder(ProjectFolderModel folder, InsertMode insertMode)
		{
			List<PointCloudModel> selectedPointClouds = await _dialogService.AskFolderSelection(folder, SelectedSource);
			// A null list from the folder dialog ends the insertion without any message.
			if (selectedPointClouds == null) return;

			var pointClouds = selectedPointClouds.Select(item => new InsertResultType()
			{
				Mode = InsertMode.OriginToLastPlaced,
				PointCloud = item,
				Source = SelectedSource,
				UseSpatialReference = this.UseSpatialReference
			}).ToList();

			// Only the first point cloud gets the requested mode; every later one uses
			// OriginToLastPlaced.
			if(pointClouds.Any()) pointClouds.First().Mode = insertMode;

			await InsertPointClouds(pointClouds);
		}

		private async Task InsertPointClouds(List<InsertResultType> pointClouds)
		{
			// For two product types from the environment config, a refused license check stops the
			// insertion.
			if (Quabevel.EnvConfig.Product == Quabevel.EnvConfig.ProductType.QuabevelForRevit || Quabevel.EnvConfig.Product == Quabevel.EnvConfig.ProductType.QstreamForRevit)
				if (!_dialogService.RequestLicenseCheck()) return;

			TrackedEventsUIC.PointCloudsInserted(pointClouds);

			var invalidElements = pointClouds.Where(pc => !pc.Source.CheckModelAvailable(pc.PointCloud));
			// Any unavailable point cloud aborts the whole batch before any is completed.
			if (invalidElements.Any()) // refresh not failsafe
			{
				_dialogService.RaiseInvalidPointCloudsInfo(invalidElements.Select(el => el.PointCloud).ToList());
				return;
			}

			// Entries are completed in order; the first that yields null is reported and stops the
			// loop, leaving Result unset and the window open.
			foreach (var elem in pointClouds)
				if (await elem.Source.CompletePointCloud(elem.PointCloud, false) == null) { _dialogService.RaiseInvalidPointCloudsInfo(new List<PointCloudModel> { elem.PointCloud }); return; }
			
			// Reached only when every entry passed both checks.
			Result = pointClouds;
			_dialogService.RequestClose(true);
		}

		/// <summary>
		/// Point clouds are inserted singly and folders go through folder selection; null and other
		/// types do nothing.
		/// </summary>
		private async Task Insert(object o, InsertMode insertMode)
		{
			if(o == null) return;
			
			if (o is PointCloudModel pc)
			{
				await InsertPointCloud(pc, insertMode);
			}

			if (o is ProjectFolderModel folder)
			{
				await InsertFolder(folder, insertMode);
			}
		}
		
		[RelayCommand]
		private async Task InsertCenterToCenter(object o) => await Insert(o, InsertMode.CenterToCenter);
		
		[RelayCommand]
		private async Task InsertOriginToOrigin(object o) => await Insert(o, InsertMode.OriginToInternalOrigin);

		[RelayCommand]
		private async Task InsertBySharedCoordinates(object o) => await Insert(o, InsertMode.BySharedCoordinates);

		[RelayCommand]
		private async Task InsertOriginToLastPlaced(object o) => await Insert(o, InsertMode.OriginToLastPlaced);

		[RelayCommand]
		private async Task OpenFolder(ProjectFolderModel folder)
		{
			if (folder == null) return;
			
			// Clearing SortTerm disposes any sort controller before the folder changes.
			SortTerm = "";

			Parents.Add(CurrentFolder);

			await UpdateCurrentFolder(folder);
		}

		[RelayCommand]
		private async Task FolderBack()
		{
			var parentFolder = this.Parents.LastOrDefault();
			if (parentFolder != null)
			{
				SortTerm = "";

				// The parent leaves the stack only after its items have loaded.
				await this.UpdateCurrentFolder(parentFolder);

				this.Parents.Remove(parentFolder);
			}
		}

		[RelayCommand]
		private async Task FolderChoose(ProjectFolderModel target)
		{
			if (target == null) return;

			SortTerm = "";
			
			ProjectFolderModel poppedFolder = null;
			// Pops until the target comes off or the stack is empty. With Parents [Root, A, B] and
			// target A, B and then A are popped, leaving [Root] with A current. A target not in
			// the stack empties it and makes the bottom folder current.
			while (Parents.Count > 0 && poppedFolder != target)
			{
				poppedFolder = Parents.LastOrDefault();
				Parents.RemoveAt(Parents.Count - 1);
			}

			await UpdateCurrentFolder(poppedFolder);
		}

		[RelayCommand]
		private async Task CreatePointCloud()
		{
			var localSource = SelectedSource as ProjectSourceLocal;
			// Adding works only for sources implementing IExtensibleProjectSource whose CanAdd is
			// true.
			if (SelectedSource is not IExtensibleProjectSource extensible || !SelectedSource.CanAdd) return;
			var result = _dialogService.RequestNewPointCloud(SelectedSource);
			if (result == null) return;
			TrackedEventsUIC.PointCloudStartConvert(result);
			bool success = await extensible.AddPointCloud(result);
			// A false result is reported through the dialog service; no exception is caught here.
			if (!success) _dialogService.RaiseAddPointCloudUnsuccessful();
		}

		[RelayCommand]
		private void DeletePointCloud(PointCloudModel pc)
		{
			if (SelectedSource is not IExtensibleProjectSource source) return;
			try
			{
				// Any exception from removal is shown to the user with its message instead of
				// propagating.
				source.RemovePointCloud(pc);
				TrackedEventsUIC.PointCloudDeleted();
			}
			catch (Exception e)
			{
				_dialogService.RaiseDeleteFailedInfo(pc, e.Message);
			}
		}

		[RelayCommand]
		private async Task ReloadSource(bool isHardReset)
		{
			//stop everything
			SelectedSource.Shutdown(isHardReset);
			// Re-initializes the source after shutdown, reloads folders with the current token and
			// shows the root; tracking restarts only when the state is not Error.
			SelectedSource.Init();
			await SelectedSource.FetchProjectFolders(SourceCancel.Token);
			await UpdateCurrentFolder(SelectedSource.RootFolder);

			if(SelectedSource.State != ProjectSource.SourceState.Error) 
				SelectedSource.StartTrackChanges();
		}

		[RelayCommand]
		private async Task Login()
		{
			bool result = _dialogService.AskLogin(this.SelectedSource);
			if (result)
			{
				// After a successful login, navigation resets to the root of the selected source.
				Parents.Clear();
				CurrentFolder = SelectedSource.RootFolder;
				await SelectedSource.FetchProjectFolders(SourceCancel.Token);

				await UpdateCurrentFolder(SelectedSource.RootFolder);
			}
		}

		[RelayCommand]
		private void AddSource()
		{
			ProjectSource newSource = _dialogService.AskSourceSetup(false);
		}

		[RelayCommand]
		private void DeleteFailedConversion(PointCloudModel pc)
		{
			// The info dialog is shown first, then the same removal path as DeletePointCloud runs.
			_dialogService.RaiseDeleteConversionInfo(pc);
			DeletePointCloud(pc);
		}

		[RelayCommand]
		private void CancelTask(PointCloudModel pc) => (SelectedSource as IExtensibleProjectSource)?.CancelTask(pc);
	}
}
