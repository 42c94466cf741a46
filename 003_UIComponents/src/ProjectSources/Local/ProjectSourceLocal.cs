using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using UIComponents.Dialogs;

namespace UIComponents.ProjectSources.Local
{
  /// <summary>An LPS32 module project source representing a local folder. This initial implementation polls the folder for changes.<br/>
  /// ⚠ This project source expects a particular internal organization of point cloud folders including a metadata.json<br/>
  /// file for each. LPS might write a file there if not already there.</summary>
  public class ProjectSourceLocal : ProjectSource, IExtensibleProjectSource, IPanoramaProvider
  {
    public const string TypeIdValue = "Local";
    public override string TypeId { get => TypeIdValue; }
    private LocalTaskProvider _tasksProvider;
    private PointCloudsLocalSource _localProvider;

    /// <summary>
    /// Creating the root folder on first access keeps Items non-null. Both providers share this
    /// collection.
    /// </summary>
    private ObservableCollection<PointCloudModel> Items
    {
      get
      {
        if (RootFolder == null)
          RootFolder = new ProjectFolderModel { Name = TypeIdValue };
        return RootFolder.Items;
      }
    }

    /// <summary>The project source argument is not needed for this local file source module</summary>
    public ProjectSourceLocal() : base()
    {
      Title = TypeIdValue;
      State = SourceState.Loading;
      HasSpatialReference = false;
    }

    /// <summary>Dispatcher to the proper initialization depending on the module's state</summary>
    protected override bool InitInternal()
    {
      if (Config == null)
        throw new InvalidOperationException("Local project source initialized without being configured.");

      // Both providers work on Items, and Config must be a LocalConfig. An earlier task provider
      // is disposed so its timer and manager stop touching Items.
      Items.CollectionChanged += OnItemsChanged;

      _localProvider = new PointCloudsLocalSource(((LocalConfig)Config).TargetPath, Items);
      _localProvider.OnLoaded += OnProviderLoaded;

      _tasksProvider?.Dispose();
      _tasksProvider = new LocalTaskProvider(((LocalConfig)Config).TargetPath, Items);
      _tasksProvider.OnLoaded += OnProviderLoaded;
      _tasksProvider.OnTaskRemoved += OnTaskRemoved;

      State = SourceState.Loading;

      return true;
    }

    protected override void ShutdownInternal(bool isHardReset)
    {
      Items.CollectionChanged -= OnItemsChanged;
      _tasksProvider?.Dispose();
      _tasksProvider = null;
      _localProvider = null;
      // Clearing IsComplete makes the next fetch clear Items and rescan.
      RootFolder.IsComplete = false;
    }

    /// <summary>Provide a new configuration and apply it.<br/>
    /// ⚠ This will erase all changes made to use settings dialog property grid, so take care of it, rather.</summary>
    /// <param name="targetPath"></param>
    public void UpdateConfig(string targetPath, bool canAdd)
    {
      Config = new LocalConfig { TargetPath = targetPath, CanAdd = canAdd };
      Identifier = targetPath;
      CanAdd = canAdd;
    }

    public override JObject SerializeConfigToJson() { return JObject.FromObject(Config); }
    public override bool DeserializeConfigFromJson(JObject config)
    {
      Config = config.ToObject<LocalConfig>();
      if (Config != null)
      {
        Identifier = ((LocalConfig)Config).TargetPath;
        CanAdd = ((LocalConfig)Config).CanAdd;
      }
      return Config != null;
    }

    private void OnProviderLoaded()
    {
      // Each provider raises this. Only after both have loaded is an empty list reported as Empty;
      // other states come from OnItemsChanged.
      if (_localProvider.IsLoaded && _tasksProvider.IsLoaded)
        if (Items.Count == 0)
          State = SourceState.Empty;
    }

    private async void OnTaskRemoved(PointCloudModel pc)
    {
      // Only a task removed while still Processing causes its folder to be read again.
      if (pc.State == PointCloudModel.ModelState.Processing)
        await _localProvider.CheckNewPointCloud(pc.Location, false); // refetch the point cloud
    }

    /// <summary>Figure out the actual path to the converter, if empty there's no case for _sureness_ that it's available</summary>
    public static string GetAppPath(string filename)
    {
      var appPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PointCloudProcessor.build", filename);
      if (File.Exists(appPath))
        return appPath;
      else
      {
        var quabevelPrefix = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Quabevel\\QuabevelForRevit\\Settings", "InstallPath", null) as string
                        ?? Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Quabevel\\QuabevelForRevit\\Settings", "InstallPath", null) as string;
        if (quabevelPrefix == null)
          return null;
        var fullPath = Path.Combine(quabevelPrefix, filename);
        return File.Exists(fullPath) ? fullPath : null;
      }
    }

    private string getConverterPath()
    {

      return GetAppPath("PointCloudProcessor.exe");
    }

    private void ShowConverterNotStartedError()
    {
      MessageBox.Show($"The point cloud converter could not be found or cannot be started. This is an indicator for a broken installation. Please re-install {Quabevel.EnvConfig.ProductName}.", "Could not find converter");
    }

    /// <summary>
    /// After a failed send, the converter is started and the send retried: up to 2 launches, each
    /// followed by up to 5 sends one second apart, so at most 10 more sends. On final failure the
    /// pending entry is removed.
    /// </summary>
    private async Task TrySendTask(ConverterCommunicationModels.TaskItem task, PointCloudModel pc)
    {
      if (await _tasksProvider.Tasks.SendTaskCommand(task))
        return;
      else
      { // Converter might not be triggered yet, or in fact broken. Let's first wait for it to surely get started.
        var converterPath = getConverterPath();
        if (converterPath == null)
        {
          ShowConverterNotStartedError();
          Items.Remove(pc);
          return;
        }
        var retries = 2;
        bool success;
        do
        {
          // Disposing releases only the Process object on each pass; the started converter keeps
          // running.
          using var converterProcess = new Process { StartInfo = new ProcessStartInfo { FileName = converterPath, Arguments = string.Format("/Q /S /P {0}", (int)Quabevel.EnvConfig.Product) } };
          converterProcess.Start();
          var timeout = 5000; // 5 second timeout to start the converter
          var converterStartedSuccessfully = await Task.Run(() =>
          {
            return converterProcess.WaitForInputIdle(timeout);
          });
          var numRetries = 5; // Do a few quick follow-up retries to avoid the race-condition where the converterProcess has a bad handle during reinit / double launch
          do
          {
            // Got past the first barrier: The converter process is actually running!
            // Let's give it some more time to finish booting up.
            await Task.Delay(1000);
            // Now, send again.
            success = await _tasksProvider.Tasks.SendTaskCommand(task);
            --numRetries;
          }
          while (!success && numRetries > 0);
          --retries;

        }
        while (!success && retries > 0);

        // If the result is still negative despite the retries the converter seems to be busted, so remove the task.
        if (!success)
        {
          ShowConverterNotStartedError();
          Items.Remove(pc);
        }
      }
    }

    async void IExtensibleProjectSource.CancelTask(PointCloudModel pc)
    {
      // State becomes Cancelling whether or not the request got through. On failure the task is
      // force-deleted once the modal message box is closed.
      bool taskCancelSuccess = await _tasksProvider.Tasks.CancelTask(pc.TaskId);
      pc.State = PointCloudModel.ModelState.Cancelling;
      if (!taskCancelSuccess)
      {
        MessageBox.Show($"Communication with the point cloud processor to stop this task failed. This quite certainly means that the processor shut down without properly cancelling its work. This work item will now be forcefully removed.", "Task could not be stopped");
        ForceDeleteTask(pc);
      }
    }

    private void ForceDeleteTask(PointCloudModel pc) { _tasksProvider.Tasks.ForceDelete(pc.TaskId); }
    void IExtensibleProjectSource.ForceDeleteTask(PointCloudModel pc) { _tasksProvider.Tasks.ForceDelete(pc.TaskId); }

    void IExtensibleProjectSource.RemovePointCloud(PointCloudModel pc)
    {
      // Finished clouds, and clouds without a task, are deleted from disk at once. A cloud with a
      // task only has its task force-deleted here.
      if (pc.State == PointCloudModel.ModelState.Available || pc.TaskId == null)
      {
        _localProvider.RemovePointCloud(pc);
      }
      else
        // The potree deletion dispatch for non-available state is done later based on the task state
        _tasksProvider.Tasks.ForceDelete(pc.TaskId);
    }

    /// <summary>
    /// Uses the first file's name without extension and appends 1, 2, ... until neither a folder
    /// nor an item has the path: scan.las with scan and scan1 taken gives scan2. files must not be
    /// empty.
    /// </summary>
    private string GenerateOutputDirName(string basePath, List<string> files)
    {
      // Generate a new file name, not colliding with existing project items
      var modelName = Path.GetFileNameWithoutExtension(files.First());
      var dirName = modelName;
      string fullPath;
      var i = 1;
      fullPath = Path.Combine(basePath, dirName);
      while (Directory.Exists(fullPath) || RootFolder?.Items?.FirstOrDefault(pc => pc.Location == fullPath) != null)
      {
        dirName = $"{modelName}{i}";
        fullPath = Path.Combine(basePath, dirName);
        ++i;
      }
      return dirName;
    }


    /// <summary>Add file or folder to project if not yet existing</summary>
    async Task<bool> IExtensibleProjectSource.AddPointCloud(NewPointCloudModel newPC)
    {
      // The entry is added as Pending before sending, so task events for this id update it instead
      // of adding another. Returns true once added, even if the send later removes it.
      var pcFiles = new List<string>(newPC.ValidFileNames());

      if (pcFiles.Any())
      {
        // Create a new entry
        var taskItem = new ConverterCommunicationModels.TaskItem
        {
          Name = newPC.PCName,
          Id = Guid.NewGuid().ToString(),
          SourceFiles = pcFiles,
          OutputBasePath = newPC.TargetPath,
          OutputDir = GenerateOutputDirName(newPC.TargetPath, pcFiles),
          ProcessingPath = newPC.TempPath, // Working directory where to store index images (intermediates)
        };

        var pc = new PointCloudModel
        {
          Name = newPC.PCName,
          TaskId = taskItem.Id,
          Date = DateTime.Now,
          State = PointCloudModel.ModelState.Pending
        };

        Items.Add(pc);

        // Tell converter
        await TrySendTask(taskItem, pc);

        return true;
      }
      return false;
    }

    /// <summary>Feed the collection of known point clouds with the existing point clouds</summary>
    private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Items.Clear during a fetch raises Reset, which is ignored so Loading stays. Otherwise
      // State follows whether Items is empty.
      if (e.Action == NotifyCollectionChangedAction.Reset)
        return;
      var state = Items.Count > 0 ? SourceState.Available : SourceState.Empty;
      if (state != State)
        State = state;
    }
    public override CLI.Location GetLocationObject(PointCloudModel model)
    {
      if (!Items.Contains(model))
        throw new InvalidOperationException("Project source does not contain model");
      return new CLI.PoTree2FileSystemLocation(model.Location);
    }
    /// <summary>
    /// The model id is the folder path. FindByModelId compares it exactly and case-sensitively.
    /// </summary>
    public override string ConstructModelId(PointCloudModel pc) { return pc.Location; }
    public override Task<PointCloudModel> FindByModelId(string modelId, bool sync)
    {
      return Task.FromResult(Items.FirstOrDefault(pc => pc.Location == modelId));
    }

    protected override void StartTrackChangesInternal() { _tasksProvider?.StartTrackChanges(); }
    protected override void StopTrackChangesInternal() { _tasksProvider?.StopTrackChanges(); }

    /// <summary>
    /// Only a direct child of the target folder is accepted. Any exception, e.g. a root path
    /// without a parent, returns null.
    /// </summary>
    public override async Task<PointCloudModel> FetchSingleModel(string modelId, CancellationToken cancelled, bool sync)
    {
      try
      {
        var configPath = ((LocalConfig)Config).TargetPath;
        var itemDir = new DirectoryInfo(modelId);
        var baseDir = new DirectoryInfo(configPath);
        if (itemDir.Parent.FullName != baseDir.FullName)
          return null;

        // At this point we KNOW the model is in a subfolder of our source-path, so init is necessary.
        Init();

        return (await _localProvider.CheckNewPointCloud(modelId, sync)) ? Items.FirstOrDefault(pc => object.Equals(pc.Location, modelId)) : null;
      }
      catch { return null; }
    }

    /// <summary>
    /// A folder with the hint's file name under the target path comes first and is graded by name;
    /// e.g. hint C:\old\scan and base D:\pcs give D:\pcs\scan. Otherwise the first entry with the
    /// same trimmed name is LocationMismatch.
    /// </summary>
    public override async Task<(PointCloudModel Model, ModelMatchQuality Quality)> TryMatchModel(string hint, string nameHint, CancellationToken cancelled)
    {
      await FetchProjectFolders(cancelled, false);

      if (cancelled.IsCancellationRequested || string.IsNullOrWhiteSpace(hint))
        return (null, ModelMatchQuality.NotFound);

      var baseDir = ((LocalConfig)Config)?.TargetPath;
      var fileName = Path.GetFileName(hint);
      if (string.IsNullOrWhiteSpace(baseDir) || string.IsNullOrWhiteSpace(fileName))
        return (null, ModelMatchQuality.NotFound);

      var candidate = Path.Combine(baseDir, fileName);
      // Paths compare without case; names in NamesMatch compare with case.
      var possibleHit = Items.FirstOrDefault(pc => string.Equals(pc.Location, candidate, StringComparison.OrdinalIgnoreCase));
      if (possibleHit != null)
      {
        var nameMatches = NamesMatch(nameHint, GetModelName(possibleHit));
        return (possibleHit, nameMatches ? ModelMatchQuality.PerfectMatch : ModelMatchQuality.CorrectLocationWrongName);
      }

      if (!string.IsNullOrWhiteSpace(nameHint))
      {
        var trimmed = nameHint.Trim();
        var nameMatch = Items.FirstOrDefault(pc => NamesMatch(trimmed, GetModelName(pc)));
        if (nameMatch != null)
          return (nameMatch, ModelMatchQuality.LocationMismatch);
      }

      return (null, ModelMatchQuality.NotFound);
    }

    private static bool NamesMatch(string hintName, string modelName)
    {
      if (string.IsNullOrWhiteSpace(hintName) || string.IsNullOrWhiteSpace(modelName))
        return false;
      return hintName.Trim() == modelName.Trim();
    }

    private static string GetModelName(PointCloudModel model)
    {
      if (model == null)
        return null;
      // A blank Name falls back to the folder name.
      return string.IsNullOrWhiteSpace(model.Name) ? Path.GetFileName(model.Location) : model.Name;
    }

    protected override Task FetchFolderItemsInternal(ProjectFolderModel folder, CancellationToken cancelled, bool sync)
    {
      return Task.CompletedTask;
    }

    public override Task<PointCloudModel> CompletePointCloud(PointCloudModel pc, bool sync)
    {
      // Point cloud meta information is available already
      return Task.FromResult(pc);
    }

    protected override async Task FetchProjectFoldersInternal(CancellationToken cancelled, bool sync)
    {
      // Runs until one fetch succeeds; on error IsComplete stays false, so the next call retries.
      // Entries added by the task provider's Init are already in Items when the scan builds its
      // skip list.
      if (!RootFolder.IsComplete)
      {
        State = SourceState.Loading;
        Items.Clear();
        try
        {
          // This call might fail if the selected folder has become unavailable ;)
          _tasksProvider.Init(cancelled);
          await _localProvider.Init(cancelled, sync);

          RootFolder.IsComplete = true;
        }
        catch (Exception)
        {
          State = SourceState.Error;
        }
      }
    }
    public override bool CheckModelAvailable(PointCloudModel model)
    {
      try
      {
        var path = model.Location;
        var metadata = Path.Combine(path, "metadata.json");
        var octree = Path.Combine(path, "octree.bin");
        var hierarchy = Path.Combine(path, "hierarchy.bin");

        // These are the same three files ReadFromPotreeData requires. A bad path counts as
        // unavailable.
        return File.Exists(metadata) && File.Exists(octree) && File.Exists(hierarchy);
      }
      catch
      {
        return false;
      }
    }
    public async Task FetchPanoramas(PointCloudModel pc, CancellationToken cancelled, bool sync)
    {
      // Loaded and Empty are final and skip the read.
      if (pc.PanoState != PointCloudModel.PanoLoadState.Loaded && pc.PanoState != PointCloudModel.PanoLoadState.Empty)
      {
        // _localProvider will be non-null if ProjectSource is initialized
        if (!IsInitialized || _localProvider == null)
          throw new InvalidOperationException("Attempt to fetch pano images on uninitialized source");

        if (sync)
          _localProvider.ReadPanoJsons(pc, cancelled);
        else
          await Task.Run(() => _localProvider.ReadPanoJsons(pc, cancelled));
        // Checked again after the read, so a cancel that arrives after the last file still leaves
        // Unknown and an empty list.
        if (cancelled.IsCancellationRequested)
        {
          pc.PanoState = PointCloudModel.PanoLoadState.Unknown;
          pc.PanoramaImages.Clear();
        }
      }
    }

    /// <summary>
    /// panoId is the pano json path; only its file name is used, under the cloud's panoramas
    /// folder.
    /// </summary>
    public async Task<PanoramaModel> FetchSinglePanorama(PointCloudModel pc, string panoId, CancellationToken cancelled, bool sync = false)
    {
      Init(); // May be required
      if (sync)
        return _localProvider.ReadPanorama(pc.Location, panoId);
      else
        return await Task.Run(() => _localProvider.ReadPanorama(pc.Location, panoId));
    }

    public CLI.PanoramaLoader GetPanoLoaderObject(PanoramaModel model)
    {
      return new CLI.PanoramaLoader(model.Location);
    }

    public class LocalConfig : ConfigBase
    {
      public string TargetPath { get; set; }
      /// <summary>
      /// Every config property must be listed here, or it is lost on copy.
      /// </summary>
      public override ConfigBase Copy()
      {
        return new LocalConfig
        {
          CanAdd = CanAdd,
          TargetPath = TargetPath,
        };
      }
    }
  }
}
