/*
 * Runs the view models behind the visibility manager, the color map dialog and the simple preview
 * without their views. The preview tests use a Moq partial mock of ProjectSource, so only
 * CompletePointCloud and GetLocationObject are replaced and everything else runs its real code.
 * The successful case loads a real Potree folder into the engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Moq;
using NUnit.Framework;
using UIComponents;
using UIComponents.Dialogs;
using UIComponents.ProjectSources;

namespace Quabevel.Tests.UIComponentsTests.Views
{
    // The view models of the popups and dialogs (their views need WPF at run time).
    public class ViewModelTests
    {
        [Test]
        public void VisibilityManager_HighlightsOneCloud_AndTellsWhetherAllSomeOrNoneAreVisible()
        {
            var vm = new VisibilityManagerViewModel();
            var (a, b) = (new VisibilityManagerItemViewModel { Name = "A" }, new VisibilityManagerItemViewModel { Name = "B" });
            vm.Items.Add(a);
            vm.Items.Add(b);

            // UpdateSelection marks only the given item selected and makes it SelectedItem.
            vm.UpdateSelection(b);
            Assert.That((a.IsSelected, b.IsSelected, vm.SelectedItem), Is.EqualTo((false, true, b)));

            b.IsVisible = false;
            // AllItemsVisible is recomputed only by this call, which is made after each change:
            // null for a mix, false for none, true for all.
            vm.UpdateAllItemsVisible();
            Assert.That(vm.AllItemsVisible, Is.Null);
            a.IsVisible = false;
            vm.UpdateAllItemsVisible();
            Assert.That(vm.AllItemsVisible, Is.False);
            a.IsVisible = b.IsVisible = true;
            vm.UpdateAllItemsVisible();
            Assert.That(vm.AllItemsVisible, Is.True);
        }

        [Test]
        public void ColorMapSelection_OpensOnTheClosestRanges_AndGivesBackTheChosenMap()
        {
            // 0.021 lies between presets, so the dialog is expected to open on the closest one,
            // 0.02; the tolerance 0.05 matches a preset exactly.
            var current = new ColorMapModel { ColorMap = CLI.ColorMap.Viridis, MaxDistance = 0.021f, MaxDistancePassFail = 0.05f };

            var vm = new ColorMapSelectionDialogModel(current, ColorMapUnits.Millimeters);
            Assert.That((vm.SelectedColorMap, vm.SelectedDeviationPreset.Distance, vm.SelectedTolerancePreset.Distance),
                Is.EqualTo((CLI.ColorMap.Viridis, 0.02f, 0.05f)));
            // With millimeter units the preset names are in millimeters, the first being ± 5 mm.
            Assert.That(vm.DeviationPresets.First().Name, Is.EqualTo("± 5 mm"));

            vm.SelectedColorMap = CLI.ColorMap.Turbo;
            vm.SelectedDeviationPreset = vm.DeviationPresets.Single(p => p.Distance == 0.1f);
            var chosen = vm.ToColorMapModel();
            // The deviation range is symmetric around zero: the 0.1 preset gives -0.1 to 0.1.
            Assert.That((chosen.ColorMap, chosen.MinDistance, chosen.MaxDistance), Is.EqualTo((CLI.ColorMap.Turbo, -0.1f, 0.1f)));
            // The 0.05 tolerance gives a pass/fail band of ±0.05 and a warning band half as wide,
            // ±0.025.
            Assert.That((chosen.MinDistancePassFail, chosen.MaxDistancePassFail, chosen.MinDistanceWarn, chosen.MaxDistanceWarn),
                Is.EqualTo((-0.05f, 0.05f, -0.025f, 0.025f)));
        }

        [Test]
        public async Task SimplePreview_OpensTheCompletedCloudsInTheEngine()
        {
            var dir = PotreeFolder.Write(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), "Hall");
            try
            {
                var pc = new PointCloudModel { Name = "Hall", Location = dir };
                // CallBase keeps the real ProjectSource code for every member not set up below.
                var source = new Mock<ProjectSource> { CallBase = true };
                source.Setup(s => s.CompletePointCloud(pc, false)).ReturnsAsync(pc);
                // Points the engine at the Potree folder written above.
                source.Setup(s => s.GetLocationObject(pc)).Returns(new CLI.PoTree2FileSystemLocation(dir));
                var vm = new SimplePreviewModel();

                await vm.Init(new List<PointCloudModel> { pc }, source.Object);

                Assert.That(vm.State, Is.EqualTo(SimplePreviewModel.StateEnum.Loaded));
                Assert.That(vm.PointClouds.Single().name(), Is.EqualTo("Hall"));
                // The engine clouds are disposable and are released before the folder is deleted.
                vm.PointClouds.ForEach(p => p.Dispose());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [TestCase("incomplete", SimplePreviewModel.StateEnum.Empty)]
        [TestCase("failing", SimplePreviewModel.StateEnum.Error)]
        [TestCase("cancelled", SimplePreviewModel.StateEnum.Cancelled)]
        public async Task SimplePreview_SaysWhyItShowsNothing(string kind, SimplePreviewModel.StateEnum state)
        {
            var pc = new PointCloudModel { Name = "Hall" };
            var source = new Mock<ProjectSource> { CallBase = true };
            // One case throws from CompletePointCloud; the others get null back, meaning no
            // completed cloud.
            if (kind == "failing")
                source.Setup(s => s.CompletePointCloud(pc, false)).ThrowsAsync(new IOException("offline"));
            else
                source.Setup(s => s.CompletePointCloud(pc, false)).ReturnsAsync((PointCloudModel)null);
            var vm = new SimplePreviewModel();
            if (kind == "cancelled")
                vm.CancelInit();

            await vm.Init(new List<PointCloudModel> { pc }, source.Object);

            // PointClouds may be null when nothing was loaded, hence the ?? 0.
            Assert.That((vm.State, vm.PointClouds?.Count ?? 0), Is.EqualTo((state, 0)));
        }
    }
}
