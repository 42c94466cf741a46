/*
 * Drives AssignSourcesViewModel, which holds each point cloud's stored source paths and their
 * availability, using a hand-written sources manager and a Moq dialog service. PathIn builds paths
 * with the real ProjectSourcesManager.ConstructPath and puts the available ones in the stub's
 * Resolved map, so UpdateAsync can resolve exactly those paths. Source mocks a ProjectSource whose
 * model id is the model's Location, and its TryMatchModel setup decides what InvestigateSource
 * finds. Each test opens the model, runs UpdateAsync where path states matter, then checks
 * assignments, statistics, and which dialog prompts were raised and how often.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Moq;
using NUnit.Framework;
using UIComponents;
using UIComponents.AssignPointClouds;
using UIComponents.ProjectSources;
using UIComponents.ProjectSources.Local;
using Quality = UIComponents.ProjectSources.ProjectSource.ModelMatchQuality;

namespace Quabevel.Tests.UIComponentsTests
{
    public class AssignSourcesViewModelTests
    {
        /// <summary>The registry as the dialog sees it: stored paths resolve to what the test puts in Resolved.</summary>
        private class SourcesManager : IProjectSourcesManager
        {
            /// <summary>
            /// Keyed by the constructed path. A path missing here resolves to a null model and
            /// source but keeps the path itself, which is how a test marks a path as unavailable.
            /// </summary>
            public readonly Dictionary<string, (PointCloudModel, ProjectSource)> Resolved = new();
            public ObservableCollection<ProjectSource> Sources { get; } = new();
            public void ReadSettings() { }
            public Task<ProjectSource> GetTransientSource(string sourceType, string sourceId, string modelId) => Task.FromResult<ProjectSource>(null);
            public (PointCloudModel model, ProjectSource source, string resolvedPath) GetPointCloudFromSources(string path) => Resolve(path);
            /// <summary>
            /// For a list, only the first path is looked up, in both the sync and async forms.
            /// </summary>
            public (PointCloudModel model, ProjectSource source, string resolvedPath) GetPointCloudFromSources(IEnumerable<string> paths) => Resolve(paths.First());
            public Task<(PointCloudModel model, ProjectSource source, string resolvedPath)> GetPointCloudFromSourcesAsync(string path, bool sync = true, CancellationToken cancelled = default) => Task.FromResult(Resolve(path));
            public Task<(PointCloudModel model, ProjectSource source, string resolvedPath)> GetPointCloudFromSourcesAsync(IEnumerable<string> paths, bool sync = true, CancellationToken cancelled = default) => Task.FromResult(Resolve(paths.First()));
            /// <summary>
            /// Both delegate to the real static code, so the paths in the tests have the production
            /// format.
            /// </summary>
            public string ConstructPath(PointCloudModel pc, ProjectSource src) => ProjectSourcesManager.ConstructPath(pc, src);
            public void DecomposePath(string path, out string typeId, out string sourceId, out string modelId) => ProjectSourcesManager.DecomposePath(path, out typeId, out sourceId, out modelId);
            private (PointCloudModel, ProjectSource, string) Resolve(string path) => Resolved.TryGetValue(path, out var r) ? (r.Item1, r.Item2, path) : (null, null, path);
        }

        private SourcesManager _manager;
        private Mock<IAssignSourcesDialogService> _dialog;

        /// <summary>
        /// Creates a new manager and a new dialog mock for each test, so Resolved entries and
        /// Verify counts start empty.
        /// </summary>
        [SetUp]
        public void Open() => (_manager, _dialog) = (new(), new());

        private static ProjectSourceLocal Local(string folder)
        {
            var source = new ProjectSourceLocal();
            source.UpdateConfig(folder, false);
            return source;
        }

        /// <summary>
        /// The model's Location is the source identifier, a slash, then the name. With available
        /// set to false the path is built but never resolved.
        /// </summary>
        private string PathIn(ProjectSource source, string name, bool available)
        {
            var model = new PointCloudModel { Name = name, Location = source.Identifier + "/" + name };
            var path = _manager.ConstructPath(model, source);
            if (available) _manager.Resolved[path] = (model, source);
            return path;
        }

        /// <summary>
        /// CallBase runs ProjectSource's own code for any member left without a setup. Identifier
        /// is set through reflection, not through a Moq setup.
        /// </summary>
        private static Mock<ProjectSource> Source(string identifier)
        {
            var source = new Mock<ProjectSource> { CallBase = true };
            source.Setup(s => s.TypeId).Returns("Local");
            source.Setup(s => s.ConstructModelId(It.IsAny<PointCloudModel>())).Returns<PointCloudModel>(pc => pc.Location);
            typeof(ProjectSource).GetProperty(nameof(ProjectSource.Identifier)).SetValue(source.Object, identifier);
            return source;
        }

        /// <summary>
        /// Each cloud's name serves as both its Id and its Name, in the order given.
        /// </summary>
        private AssignSourcesViewModel Open(params (string name, string[] paths)[] clouds) =>
            new(clouds.Select(c => new PointCloudInput { Id = c.name, Name = c.name, Paths = c.paths.ToList() }).ToList(), _dialog.Object, _manager);

        /// <summary>
        /// Scan 1 has an unresolved path then a resolved one, so they read NotFound then Available,
        /// and the available one is selected. Scan 2's only path is unresolved and Scan 3 has none,
        /// so both are NotAvailable, and Scan 3 has no selection. That gives 1 available and 2
        /// needing attention.
        /// </summary>
        [Test]
        public async Task UpdateAsync_FindsWhichStoredPathsAreAvailable()
        {
            var a = Local("/a");
            var vm = Open(("Scan 1", new[] { PathIn(Local("/old"), "Scan 1", false), PathIn(a, "Scan 1", true) }),
                          ("Scan 2", new[] { PathIn(a, "Scan 2", false) }),
                          ("Scan 3", new string[0]));

            await vm.UpdateAsync();

            var (scan1, scan2, scan3) = (vm.PointCloudAssignments[0], vm.PointCloudAssignments[1], vm.PointCloudAssignments[2]);
            Assert.That(scan1.PathAssignments.Select(p => p.State), Is.EqualTo(new[] { AssignmentState.NotFound, AssignmentState.Available }));
            Assert.That((scan1.SelectedAssignment, scan1.Availability), Is.EqualTo((scan1.PathAssignments[1], PointCloudAssignment.AvailabilityState.Available)));
            Assert.That(scan2.Availability, Is.EqualTo(PointCloudAssignment.AvailabilityState.NotAvailable));
            Assert.That((scan3.SelectedAssignment, scan3.Availability), Is.EqualTo(((PathAssignment)null, PointCloudAssignment.AvailabilityState.NotAvailable)));
            Assert.That((vm.Statistics.Available, vm.Statistics.NeedAttention), Is.EqualTo((1, 2)));
        }

        /// <summary>
        /// A perfect match assigns at once. The right location with the wrong name asks for
        /// confirmation (the mock answers yes) and assigns. A location mismatch shows the no-match
        /// message and assigns nothing.
        /// </summary>
        [TestCase(Quality.PerfectMatch, false, true)]
        [TestCase(Quality.CorrectLocationWrongName, true, true)]
        [TestCase(Quality.LocationMismatch, false, false)]
        public async Task InvestigateSource_AsksToConfirmANameMismatch(Quality quality, bool asksConfirmation, bool assigns)
        {
            var vm = Open(("Scan 1", new[] { PathIn(Local("/old"), "Scan 1", false) }));
            await vm.UpdateAsync();
            var found = new PointCloudModel { Name = "Scan 1 (copy)", Location = "/b/Scan 1" };
            var source = Source("/b");
            // None of the cases passes NotFound, so the found model always comes back and the
            // quality alone decides the outcome.
            source.Setup(s => s.TryMatchModel("/old/Scan 1", "Scan 1", It.IsAny<CancellationToken>())).ReturnsAsync((quality == Quality.NotFound ? null : found, quality));
            _dialog.Setup(d => d.ConfirmNameMismatch("Scan 1", "Scan 1 (copy)")).Returns(true);
            vm.SelectedPointCloud = vm.PointCloudAssignments[0];

            await vm.InvestigateSource(source.Object, "/old/Scan 1");

            _dialog.Verify(d => d.ConfirmNameMismatch(It.IsAny<string>(), It.IsAny<string>()), Times.Exactly(asksConfirmation ? 1 : 0));
            _dialog.Verify(d => d.ShowNoMatchesFound(), Times.Exactly(assigns ? 0 : 1));
            Assert.That(vm.PointCloudAssignments[0].PathAssignments.Any(p => p.ModelId == "/b/Scan 1"), Is.EqualTo(assigns));
            // IsProcessing has to be false again once the investigation ends, whatever it found.
            Assert.That(vm.IsProcessing, Is.False);
        }

        /// <summary>
        /// After Scan 1 is matched, the same source is tried with Scan 2's old path. The dialog
        /// must be offered exactly one further match, for Scan 2, and since the mock accepts every
        /// offer both clouds gain a /b path.
        /// </summary>
        [Test]
        public async Task InvestigateSource_OffersMatchesForTheOtherUnavailableClouds()
        {
            var old = Local("/old");
            var vm = Open(("Scan 1", new[] { PathIn(old, "Scan 1", false) }), ("Scan 2", new[] { PathIn(old, "Scan 2", false) }));
            await vm.UpdateAsync();
            var models = new[] { "Scan 1", "Scan 2" }.ToDictionary(n => "/old/" + n, n => new PointCloudModel { Name = n, Location = "/b/" + n });
            var source = Source("/b");
            source.Setup(s => s.TryMatchModel(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<CancellationToken>()))
                  .Returns<string, string, CancellationToken>((hint, name, _) => Task.FromResult((models[hint], Quality.PerfectMatch)));
            // Returning the offered list unchanged accepts every additional match.
            _dialog.Setup(d => d.ConfirmAssignAdditional(It.IsAny<IReadOnlyList<SourceMatch>>(), "Scan 1", It.IsAny<string>()))
                   .Returns<IReadOnlyList<SourceMatch>, string, string>((matches, _, _) => matches);
            vm.SelectedPointCloud = vm.PointCloudAssignments[0];

            await vm.InvestigateSource(source.Object, "/old/Scan 1");

            _dialog.Verify(d => d.ConfirmAssignAdditional(It.Is<IReadOnlyList<SourceMatch>>(m => m.Single().Assignment == vm.PointCloudAssignments[1]), "Scan 1", It.IsAny<string>()));
            Assert.That(vm.PointCloudAssignments.Select(pc => pc.PathAssignments.Last().ModelId), Is.EqualTo(new[] { "/b/Scan 1", "/b/Scan 2" }));
            Assert.That(vm.HasChanges, Is.True);
        }

        /// <summary>
        /// A cloud with no stored path gives no hint to match against, so the no-match message is
        /// expected and processing has to end.
        /// </summary>
        [Test]
        public async Task AddNewLocation_ForACloudWithNoLocationYet_FindsNoMatchWithoutAHint()
        {
            var vm = Open(("Scan 1", new string[0]));
            _dialog.Setup(d => d.AskSourceSetup(null, null)).Returns(Source("/b").Object);
            vm.SelectedPointCloud = vm.PointCloudAssignments[0];

            await vm.AddNewLocationCommand.ExecuteAsync(null);

            _dialog.Verify(d => d.ShowNoMatchesFound());
            Assert.That(vm.IsProcessing, Is.False);
        }

        /// <summary>
        /// Both clouds have a path in /a. Removing Scan 1's /a path asks whether to remove it from
        /// others, for a count of 1, which is Scan 2, and the mock confirms. Scan 2 is then left
        /// with only its unavailable /b path, so it becomes NotAvailable. Scan 1 keeps its
        /// available /b path, which gives statistics of 1 and 1.
        /// </summary>
        [Test]
        public async Task RemovePathAssignment_FromTheOtherCloudsToo_ChecksThemAgain()
        {
            var (a, b) = (Local("/a"), Local("/b"));
            var vm = Open(("Scan 1", new[] { PathIn(a, "Scan 1", true), PathIn(b, "Scan 1", true) }),
                          ("Scan 2", new[] { PathIn(a, "Scan 2", true), PathIn(b, "Scan 2", false) }));
            await vm.UpdateAsync();
            _dialog.Setup(d => d.ConfirmRemovePathFromOthers(1)).Returns(true);

            await vm.RemovePathAssignmentCommand.ExecuteAsync(vm.PointCloudAssignments[0].PathAssignments[0]);

            var scan2 = vm.PointCloudAssignments[1];
            Assert.That((scan2.SelectedAssignment, scan2.Availability), Is.EqualTo((scan2.PathAssignments.Single(), PointCloudAssignment.AvailabilityState.NotAvailable)));
            Assert.That((vm.Statistics.Available, vm.Statistics.NeedAttention), Is.EqualTo((1, 1)));
        }
    }
}
