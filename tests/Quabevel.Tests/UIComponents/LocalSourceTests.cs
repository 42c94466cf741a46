/*
 * Exercises the local folder source on a fresh temp folder per test. It covers the scan that turns
 * Potree 2.0 folders into PointCloudModels and the path check. It also covers the task files
 * through which new scans go to the converter and their conversion state comes back. Task and
 * status files are written under TaskItem.TaskFileBase, and the tests remove the ones they create
 * with ForceDelete. Holding a named mutex on ComGUIDs.PresenceGUID decides whether the converter
 * counts as running when a task is sent.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ConverterCommunicationModels;
using Newtonsoft.Json;
using NUnit.Framework;
using UIComponents;
using UIComponents.Dialogs;
using UIComponents.ProjectSources;
using UIComponents.ProjectSources.Local;

namespace Quabevel.Tests.UIComponentsTests
{
    // LocalTaskProvider.Init starts a DispatcherTimer (WPF), which ProjectSourceLocal's folder fetch calls first: the folder
    // scan, the task files and the status mapping are run through their own classes.
    public class LocalSourceTests
    {
        /// <summary>
        /// A new GUID-named folder under the temp path for each test, deleted with all its contents
        /// afterwards.
        /// </summary>
        private string _dir;

        [SetUp]
        public void CreateFolder() => Directory.CreateDirectory(_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));

        [TearDown]
        public void DeleteFolder() => Directory.Delete(_dir, true);

        [Test]
        public async Task Init_ListsThePotree2CloudsOfTheFolder()
        {
            // Writes a two-point cloud whose metadata names it "Scan A".
            var scan = PotreeFolder.Write(Path.Combine(_dir, "scan"), "Scan A");
            // info.json supplies the shown name, "Hall" instead of the metadata's "Scan A", and
            // the list of input files.
            File.WriteAllText(Path.Combine(scan, "info.json"), "{ \"Name\": \"Hall\", \"InputFiles\": [\"hall.e57\"] }");
            File.WriteAllText(Path.Combine(scan, "thumbnail.png"), "");
            // A folder without Potree files has to be skipped, so exactly one cloud is expected.
            Directory.CreateDirectory(Path.Combine(_dir, "not a cloud"));
            var clouds = new ObservableCollection<PointCloudModel>();

            await new PointCloudsLocalSource(_dir, clouds).Init(CancellationToken.None, false);

            var pc = clouds.Single();
            // PointCount 2 comes from the metadata's points, and Location is the scan folder
            // itself.
            Assert.That((pc.Name, pc.State, pc.PointCount, pc.HasRGB, pc.Location), Is.EqualTo(("Hall", PointCloudModel.ModelState.Available, 2L, true, scan)));
            // Origin is the bounding-box minimum (10, 20, 30), and Length is max minus min:
            // (12-10, 23-20, 34-30) = (2, 3, 4).
            Assert.That((pc.Origin.X, pc.Origin.Y, pc.Origin.Z, pc.Length.X, pc.Length.Y, pc.Length.Z), Is.EqualTo((10d, 20d, 30d, 2d, 3d, 4d)));
            Assert.That(pc.InputFiles, Is.EqualTo(new[] { "hall.e57" }));
            Assert.That(pc.Pic, Is.EqualTo(Path.Combine(scan, "thumbnail.png")));
        }

        [Test]
        public async Task Init_ListsBrokenCloudsAsErrors_WithoutFailing()
        {
            // Three clouds broken in different ways: one with no octree.bin, one whose info.json
            // holds null, and one whose metadata has only a point count.
            File.Delete(Path.Combine(PotreeFolder.Write(Path.Combine(_dir, "no octree"), "a"), "octree.bin"));
            File.WriteAllText(Path.Combine(PotreeFolder.Write(Path.Combine(_dir, "null info"), "b"), "info.json"), "null");
            File.WriteAllText(Path.Combine(PotreeFolder.Write(Path.Combine(_dir, "bad metadata"), "c"), "metadata.json"), "{ \"points\": 2 }");
            var clouds = new ObservableCollection<PointCloudModel>();

            await new PointCloudsLocalSource(_dir, clouds).Init(CancellationToken.None, true);

            Assert.That(clouds.Select(pc => pc.State), Is.All.EqualTo(PointCloudModel.ModelState.Error));
            // Compared without order: one storage error and two metadata errors, and Init finishes
            // instead of throwing.
            Assert.That(clouds.Select(pc => pc.Error), Is.EquivalentTo(new[] { CLI.ConverterResult.StorageError, CLI.ConverterResult.MetadataIncompatible, CLI.ConverterResult.MetadataIncompatible }));
        }

        [Test]
        public void IsPathValid_TellsWhetherAFolderCanBeASource()
        {
            // Either result is accepted for an existing folder.
            Assert.That(PointCloudsLocalSource.IsPathValid(_dir), Is.EqualTo(PathSourceResult.Valid).Or.EqualTo(PathSourceResult.LowMemory));
            Assert.That(PointCloudsLocalSource.IsPathValid(Path.Combine(_dir, "missing")), Is.EqualTo(PathSourceResult.NotPresent));
            // An empty string is reported as Empty, not as NotPresent.
            Assert.That(PointCloudsLocalSource.IsPathValid(""), Is.EqualTo(PathSourceResult.Empty));
        }

        [Test]
        public async Task SendTaskCommand_WritesTheTaskFile_OnlyWhileTheConverterRuns()
        {
            var manager = new TaskManager(_dir);
            var task = new TaskItem { Id = Guid.NewGuid().ToString(), Name = "Hall", SourceFiles = { "hall.e57" }, OutputBasePath = _dir, OutputDir = "hall" };
            // The task file name is TaskFileBase joined with FilenamePrefix, the task id and
            // .json.
            var file = Path.Combine(TaskItem.TaskFileBase, TaskItem.FilenamePrefix + task.Id + ".json");
            try
            {
                // With no mutex held, false comes back and no file is written.
                Assert.That(await manager.SendTaskCommand(task), Is.False);
                Assert.That(File.Exists(file), Is.False);

                // The named mutex is held just for this call, so only this send sees the converter
                // as running.
                using (new Mutex(false, ComGUIDs.PresenceGUID))
                    Assert.That(await manager.SendTaskCommand(task), Is.True);
                var written = JsonConvert.DeserializeObject<TaskItem>(File.ReadAllText(file));
                // The written task keeps the given fields and starts as Pending.
                Assert.That((written.Name, written.OutputBasePath, written.OutputDir, written.Status), Is.EqualTo(("Hall", _dir, "hall", TaskItem.StatusCode.Pending)));
                Assert.That(written.SourceFiles, Is.EqualTo(new[] { "hall.e57" }));
            }
            finally { manager.ForceDelete(task.Id); }
            // ForceDelete in finally removes the task file even when an assertion above failed.
            Assert.That(File.Exists(file), Is.False);
        }

        [Test]
        public async Task AddPointCloud_SendsTheConverterATaskForTheNewScan_AndForceDeleteDropsIt()
        {
            var scan = Path.Combine(_dir, "hall.e57");
            File.WriteAllText(scan, "");
            // An existing "hall" output folder sends the new cloud to "hall1" instead, as checked
            // below.
            Directory.CreateDirectory(Path.Combine(_dir, "hall"));
            var source = new ProjectSourceLocal().WithRoot(Folders.Folder("Local"));
            source.UpdateConfig(_dir, true);
            source.Init();
            var extensible = (IExtensibleProjectSource)source;
            // Refused here: the listed file does not exist and no mutex is held.
            Assert.That(await extensible.AddPointCloud(new NewPointCloudModel { PCName = "Hall", TargetPath = _dir, FileNames = { Path.Combine(_dir, "gone.e57") } }), Is.False);

            using (new Mutex(false, ComGUIDs.PresenceGUID))
                Assert.That(await extensible.AddPointCloud(new NewPointCloudModel { PCName = "Hall", TargetPath = _dir, TempPath = "/work", FileNames = { scan } }), Is.True);

            // The new cloud is added to the root folder at once, carrying the TaskId of its task
            // file.
            var pc = source.RootFolder.Items.Single();
            var file = Path.Combine(TaskItem.TaskFileBase, TaskItem.FilenamePrefix + pc.TaskId + ".json");
            var task = JsonConvert.DeserializeObject<TaskItem>(File.ReadAllText(file));
            Assert.That((task.Name, task.OutputBasePath, task.OutputDir, task.ProcessingPath, task.Status), Is.EqualTo(("Hall", _dir, "hall1", "/work", TaskItem.StatusCode.Pending)));
            Assert.That(task.SourceFiles, Is.EqualTo(new[] { scan }));
            // Location is the renumbered output folder, _dir/hall1.
            Assert.That((pc.Name, pc.State, pc.Location), Is.EqualTo(("Hall", PointCloudModel.ModelState.Pending, Path.Combine(_dir, "hall1"))));

            // Removes both the task file and the cloud from the root folder.
            extensible.ForceDeleteTask(pc);
            Assert.That((File.Exists(file), source.RootFolder.Items.Count), Is.EqualTo((false, 0)));
        }

        [Test]
        public void RemovePointCloud_DeletesAFolderTheScanFoundBroken()
        {
            // A real Potree folder, marked broken with SetErrorState.
            var pc = new PointCloudModel { Location = PotreeFolder.Write(Path.Combine(_dir, "broken"), "x") }.SetErrorState(CLI.ConverterResult.StorageError);
            var source = new ProjectSourceLocal().WithRoot(Folders.Folder("Local", pc));
            source.UpdateConfig(_dir, true);
            source.Init();

            ((IExtensibleProjectSource)source).RemovePointCloud(pc);

            // The folder is deleted from disk and the cloud leaves the root folder.
            Assert.That((Directory.Exists(pc.Location), source.RootFolder.Items.Count), Is.EqualTo((false, 0)));
        }

        [Test]
        public void TaskAndStatusFiles_GiveTheCloudsTheirConversionState()
        {
            // Three tasks: one in progress, one with a failure reason, and one whose output base
            // is another folder.
            var running = WriteTask(_dir, TaskItem.StatusCode.Processing, null);
            var failed = WriteTask(_dir, TaskItem.StatusCode.Pending, "out of disk space");
            var otherFolder = WriteTask(Path.Combine(_dir, "elsewhere"), TaskItem.StatusCode.Pending, null);
            // Status files carry the progress, and each is tied to its task by TaskId.
            WriteStatus(new StatusInfo { TaskId = running, PercentDone = 40, Status = TaskItem.StatusCode.Processing, CurrentStepName = "Indexing" });
            WriteStatus(new StatusInfo { TaskId = failed, Status = TaskItem.StatusCode.Error });
            var clouds = new ObservableCollection<PointCloudModel>();
            var provider = new LocalTaskProvider(_dir, clouds);
            try
            {
                provider.Tasks.Init();

                // Only tasks whose OutputBasePath is the provider's folder become clouds, so
                // otherFolder is left out.
                Assert.That(clouds.Select(pc => pc.TaskId), Is.EquivalentTo(new[] { running, failed }));
                var pc = clouds.Single(c => c.TaskId == running);
                // Location is OutputBasePath joined with OutputDir, here the task id; the progress
                // and step name come from the status file.
                Assert.That((pc.State, pc.TaskCompletion, pc.TaskCurrentStepName, pc.Location), Is.EqualTo((PointCloudModel.ModelState.Processing, 40d, "Indexing", Path.Combine(_dir, running))));
                pc = clouds.Single(c => c.TaskId == failed);
                // An Error status together with the task's FailedReason gives an Error state that
                // carries that reason.
                Assert.That((pc.State, pc.TaskFailedReason), Is.EqualTo((PointCloudModel.ModelState.Error, "out of disk space")));

                // Force-deleting a task also drops its cloud from the collection.
                provider.Tasks.ForceDelete(failed);
                Assert.That(clouds.Select(c => c.TaskId), Is.EqualTo(new[] { running }));
            }
            finally
            {
                // Deletes all three task files, including the one the provider did not list.
                foreach (var id in new[] { running, failed, otherFolder })
                    provider.Tasks.ForceDelete(id);
            }
        }

        /// <summary>
        /// Writes a task file with the given status and reason; its Name and OutputDir are the new
        /// id, which is returned.
        /// </summary>
        private static string WriteTask(string basePath, TaskItem.StatusCode status, string failedReason)
        {
            var id = Guid.NewGuid().ToString();
            TaskItem.EnsureLocation();
            File.WriteAllText(Path.Combine(TaskItem.TaskFileBase, TaskItem.FilenamePrefix + id + ".json"), JsonConvert.SerializeObject(
                new TaskItem { Id = id, Name = id, OutputBasePath = basePath, OutputDir = id, Status = status, FailedReason = failedReason }));
            return id;
        }

        private static void WriteStatus(StatusInfo status)
        {
            // Status files sit beside the task files but use StatusInfo's own prefix, keyed by the
            // task id.
            File.WriteAllText(Path.Combine(TaskItem.TaskFileBase, StatusInfo.FilenamePrefix + status.TaskId + ".json"), JsonConvert.SerializeObject(status));
        }
    }
}
