using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Moq;
using Moq.Protected;
using NUnit.Framework;
using UIComponents;
using UIComponents.Dialogs;
using UIComponents.ProjectSources;

namespace Quabevel.Tests.UIComponentsTests
{
    public class MainWindowViewModelTests
    {
        private Mock<IMainWindowDialogService> _dialog;
        private Mock<ProjectSource> _source;
        private PointCloudModel _pc;
        private MainWindowViewModel _vm;

        [SetUp]
        public void Open()
        {
            (_dialog, _source, _pc) = (new(), new() { CallBase = true }, new() { Name = "Hall" });
            _source.Setup(s => s.TypeId).Returns("Local");
            // The source reports _pc as available and complete, so the insert commands can go as
            // far as the licence check.
            _source.Setup(s => s.CheckModelAvailable(_pc)).Returns(true);
            _source.Setup(s => s.CompletePointCloud(_pc, false)).ReturnsAsync(_pc);
            _vm = new MainWindowViewModel(_dialog.Object) { SelectedSource = _source.Object };
        }

        /// <summary>
        /// The insert commands are looked up by property name and run with _pc as their parameter.
        /// </summary>
        private Task Insert(string command) =>
            ((IAsyncRelayCommand<object>)typeof(MainWindowViewModel).GetProperty(command).GetValue(_vm)).ExecuteAsync(_pc);

        [Test]
        public async Task Insert_IsRefusedWithoutALicence()
        {
            // The window's licence check (FirstLicenseWindow.Check) asks the CLI licence stand-in, which refuses.
            _dialog.Setup(d => d.RequestLicenseCheck()).Returns(() => new CLI.QuabevelForRevitLicenseCheck().check() == CLI.LicenseCheckResult.OK);
            await Insert(nameof(MainWindowViewModel.InsertCenterToCenterCommand));

            // A refused licence leaves Result unset and never closes the window.
            Assert.That(_vm.Result, Is.Null);
            _dialog.Verify(d => d.RequestClose(It.IsAny<bool>()), Times.Never);
        }

        [Test]
        public async Task CreatePointCloud_ConvertsOnlyIntoASourceThatCanAdd()
        {
            var request = new NewPointCloudModel { PCName = "Hall" };
            _dialog.Setup(d => d.RequestNewPointCloud(It.IsAny<ProjectSource>())).Returns(request);

            // _source never had CanAdd set, so the dialog is not even asked for a new cloud.
            await _vm.CreatePointCloudCommand.ExecuteAsync(null);
            _dialog.Verify(d => d.RequestNewPointCloud(It.IsAny<ProjectSource>()), Times.Never);

            var source = new Mock<ProjectSource> { CallBase = true };
            var extensible = source.As<IExtensibleProjectSource>();
            // CanAdd is set through reflection on ProjectSource, so it takes effect on the mock.
            typeof(ProjectSource).GetProperty(nameof(ProjectSource.CanAdd)).SetValue(source.Object, true);
            _vm.SelectedSource = source.Object;
            await _vm.CreatePointCloudCommand.ExecuteAsync(null);

            // The unset mock returns false from AddPointCloud, so the failure notice must be
            // raised.
            extensible.Verify(s => s.AddPointCloud(request));
            _dialog.Verify(d => d.RaiseAddPointCloudUnsuccessful());
        }

        [Test]
        public async Task Folders_AreOpenedAndLeftAlongTheBreadcrumbs()
        {
            var b = Folders.Folder("B");
            var a = Folders.Folder("A", b);
            var root = Folders.Folder("Root", a);
            var source = new Mock<ProjectSource> { CallBase = true };
            _vm.SelectedSource = source.Object.WithRoot(root);
            Assert.That(_vm.CurrentFolder, Is.SameAs(root));

            await _vm.OpenFolderCommand.ExecuteAsync(a);
            await _vm.OpenFolderCommand.ExecuteAsync(b);
            Assert.That((_vm.CurrentFolder, _vm.Parents), Is.EqualTo((b, new[] { root, a })));
            // Opening b fetches its items exactly once, with the last argument false.
            source.Protected().Verify<Task>("FetchFolderItemsInternal", Times.Once(), b, ItExpr.IsAny<CancellationToken>(), false);

            // Going back drops only the last breadcrumb.
            await _vm.FolderBackCommand.ExecuteAsync(null);
            Assert.That((_vm.CurrentFolder, _vm.Parents), Is.EqualTo((a, new[] { root })));
            await _vm.OpenFolderCommand.ExecuteAsync(b);
            // Choosing a breadcrumb jumps to it and drops every breadcrumb after it.
            await _vm.FolderChooseCommand.ExecuteAsync(root);
            Assert.That((_vm.CurrentFolder, _vm.Parents), Is.EqualTo((root, new ProjectFolderModel[0])));
        }

        [Test]
        public void SortTerm_OrdersTheCurrentFolderByWhereTheNamesHoldIt()
        {
            PointCloudModel hall = new() { Name = "Hall A" }, basement = new() { Name = "Basement" }, added = new() { Name = "Small hall" };
            var halls = Folders.Folder("Old halls");
            _vm.CurrentFolder = Folders.Folder("Root", hall, basement, halls);

            _vm.SortTerm = "hall";
            // A cloud added after SortTerm is set is ranked too; a name without the term gets -1.
            _vm.CurrentFolder.Items.Add(added);
            Assert.That((hall.Order, basement.Order, halls.Order, added.Order), Is.EqualTo((20, -1, 16, 14)));

            // An empty term resets every Order to 0.
            _vm.SortTerm = "";
            Assert.That((hall.Order, basement.Order, halls.Order, added.Order), Is.EqualTo((0, 0, 0, 0)));
        }
    }
}
