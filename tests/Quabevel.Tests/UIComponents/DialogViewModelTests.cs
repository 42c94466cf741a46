/*
 * Drives the dialog view models without their views. It covers the clip manager's selection,
 * saving, deleting and multi-selection, and the match confirmation's HasSelection. It also covers
 * the insert-folder tree's selection and result set, and the URL check of the insert service. Each
 * test builds its own view model and fresh items, so nothing carries over between tests.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NUnit.Framework;
using UIComponents;
using UIComponents.AssignPointClouds;
using UIComponents.Dialogs;
using UIComponents.InsertFolderDialogTypes;

namespace Quabevel.Tests.UIComponentsTests
{
    public class DialogViewModelTests
    {
        /// <summary>
        /// Builds three new clips on every call: the first is the fixed-name All Points entry, and
        /// the other two are ordinary clips that the tests select, delete or rename.
        /// </summary>
        private static ClipManagerItemViewModel[] Clips() => new[]
        {
            new ClipManagerItemViewModel { DisplayName = "All Points", IsAllPoints = true, IsNameEditable = false },
            new ClipManagerItemViewModel { DisplayName = "Floor 1" },
            new ClipManagerItemViewModel { DisplayName = "Floor 2" },
        };

        [Test]
        public void ClipManager_SelectsOneClip_AndSavesOnlyANewName()
        {
            var vm = new ClipManagerViewModel();
            var clips = Clips();
            var saved = 0;
            vm.SaveCurrentAction = () => saved++;

            vm.SetItems(clips);
            // SetItems starts on the All Points entry, and saving stays disabled there even after
            // a new name is typed.
            Assert.That((vm.SelectedItem, vm.IsAllPointsActive), Is.EqualTo((clips[0], true)));
            vm.NewClipName = "Floor 3";
            Assert.That(vm.SaveCurrentCommand.CanExecute(null), Is.False);

            vm.SelectedItem = clips[2];
            // Selecting clips[2] makes it the only active clip.
            Assert.That(clips.Select(c => c.IsActive), Is.EqualTo(new[] { false, false, true }));
            Assert.That(vm.SaveCurrentCommand.CanExecute(null), Is.True);
            // The name is refused because, trimmed and compared without case, it equals the
            // existing "Floor 1".
            vm.NewClipName = " floor 1 ";
            Assert.That(vm.SaveCurrentCommand.CanExecute(null), Is.False);

            vm.NewClipName = "Floor 3";
            vm.SaveCurrentCommand.Execute(null);
            // A save runs SaveCurrentAction once and clears the typed name.
            Assert.That((saved, vm.NewClipName), Is.EqualTo((1, "")));
        }

        [Test]
        public void ClipManager_DeletesAClip_AndGoesBackToAllPoints()
        {
            var vm = new ClipManagerViewModel();
            var deleted = 0;
            var clips = Clips();
            clips[1].DeleteAction = () => deleted++;
            vm.SetItems(clips);
            vm.IsMultiSelectionMode = true;

            // Deleting clips[1] runs its DeleteAction, drops it from Items (3 to 2), reselects All
            // Points and ends multi-selection mode.
            vm.DeleteItemCommand.Execute(clips[1]);

            Assert.That((deleted, vm.Items.Count, vm.SelectedItem, vm.IsMultiSelectionMode), Is.EqualTo((1, 2, clips[0], false)));
        }

        [Test]
        public void ClipManager_MultiSelection_KeepsTheClipsChosenThere()
        {
            var vm = new ClipManagerViewModel();
            var clips = Clips();
            vm.SetItems(clips);
            vm.IsMultiSelectionMode = true;
            // Leaving multi-selection with nothing chosen falls back to All Points.
            vm.IsMultiSelectionMode = false;
            Assert.That((vm.SelectedItem, vm.IsAllPointsActive), Is.EqualTo((clips[0], true)));
            vm.IsMultiSelectionMode = true;
            clips[1].IsActive = clips[2].IsActive = true;

            // With clips 1 and 2 both active, leaving multi-selection keeps just one of them
            // active, here clips[1].
            vm.IsMultiSelectionMode = false;
            Assert.That(clips.Select(c => c.IsActive), Is.EqualTo(new[] { false, true, false }));
            // Returning to multi-selection restores both clips chosen there, and All Points is
            // then inactive.
            vm.IsMultiSelectionMode = true;

            Assert.That(clips.Select(c => c.IsActive), Is.EqualTo(new[] { false, true, true }));
            Assert.That(vm.IsAllPointsActive, Is.False);
        }

        [Test]
        public void ConfirmOtherMatches_CanConfirmWhileAMatchIsSelected()
        {
            var matches = new[] { new SourceMatch(null, new PointCloudModel(), default), new SourceMatch(null, new PointCloudModel(), default) };
            var vm = new ConfirmOtherMatchesViewModel(matches);
            // The matches count as selected right after construction, and HasSelection then
            // follows every change to their IsSelected.
            Assert.That(vm.HasSelection, Is.True);

            matches[0].IsSelected = matches[1].IsSelected = false;
            Assert.That(vm.HasSelection, Is.False);
            matches[1].IsSelected = true;
            Assert.That(vm.HasSelection, Is.True);
        }

        // The mixed state of a folder is kept up to date by handlers that LoadContents sets up through a WPF Dispatcher.
        [Test]
        public void InsertFolder_SelectsAFolderWithItsChildren_AndCountsACloudOnceItIsSelectedAnywhere()
        {
            var model = new InsertFolderDialogModel(null, null);
            var root = model.RootFolders[0];
            var cloud = new PointCloudModel { PointCount = 5 };
            var sub = new FolderInsertModel();
            PointCloudInsertModel item = new() { Model = cloud }, sameCloud = new() { Model = cloud };
            sub.Children.Add(sameCloud);
            root.Children.Add(item);
            root.Children.Add(sub);

            // Selecting the root cascades past the nested folder down to its cloud as well.
            model.UpdateChildrenState(root, true);
            Assert.That(new ElementInsertModel[] { item, sub, sameCloud }.Select(e => e.IsSelected), Is.All.True);
            root.IsSelected = null;
            // With the root in the mixed (null) state, a call with false leaves the children as
            // they were.
            model.UpdateChildrenState(root, false);
            Assert.That(item.IsSelected, Is.True);

            model.UpdateResultSet(item);
            model.UpdateResultSet(sameCloud);
            item.IsSelected = false;
            // item and sameCloud share one cloud, so the cloud stays in the result while either of
            // them is selected, and it is listed once.
            model.UpdateResultSet(item);
            Assert.That(model.GetSelectedItems(), Is.EqualTo(new[] { cloud }));
            sameCloud.IsSelected = false;
            model.UpdateResultSet(sameCloud);
            Assert.That(model.GetSelectedItems(), Is.Empty);
        }

        // Past these checks PrepareInsertAsync asks ProjectSourcesManager.Instance, whose constructor needs WPF at run time.
        [TestCase("", "Please enter a URL")]
        [TestCase("ftp://example.com/cloud/metadata.json", "Please enter a valid URL")]
        public async Task InsertUrl_RefusesWhatIsNoWebAddress(string url, string message)
        {
            var service = new InsertUrlService();
            Assert.That(await service.PrepareInsertAsync(url, CancellationToken.None), Is.False);
            // The empty input and the ftp scheme get different messages, and both set HasError.
            Assert.That((service.HasError, service.ErrorMessage), Is.EqualTo((true, message)));
        }
    }
}
