using Autodesk.Revit.DB;
using NUnit.Framework;
using PointStreamRevit;
using RevitStandIn;

namespace Quabevel.Tests.Revit
{
    /// <summary>When the ribbon's commands are available.</summary>
    public class AvailabilityTests
    {
        private AddIn _addIn;

        [SetUp]
        public void Start() => _addIn = new AddIn();

        /// <summary>
        /// An omitted selection becomes an empty CategorySet, as when nothing is selected.
        /// </summary>
        private bool Available(Autodesk.Revit.UI.IExternalCommandAvailability availability, CategorySet selection = null) =>
            availability.IsCommandAvailable(_addIn.Host.UIApplication, selection ?? new CategorySet());

        /// <summary>
        /// Stores the settings in the document's per-view dictionary under the active view's id and
        /// also makes them the view model's current settings, so both places hold the same cloud.
        /// </summary>
        private RenderSettings ShowAPointCloud()
        {
            View view = _addIn.Document.ActiveView;
            var settings = _addIn.DocumentData.m_renderSettings[view.Id] = new RenderSettings(view);
            settings.SetPointCloudProperties("scan", new PointCloudProperties { PrettyName = "scan" });
            _addIn.App.m_renderSettingsViewModel.RenderSettings = settings;
            return settings;
        }

        [Test]
        public void ProjectOnly_NeedsAnOpenProject()
        {
            var noDocument = new RevitHost("2026");
            var familyHost = new RevitHost("2026");
            // Two other hosts must be refused: one has no document open, and the other's open
            // document comes from CreateDocument(true).
            familyHost.OpenDocument(familyHost.CreateDocument(true));

            Assert.That(new ProjectOnlyAvailability().IsCommandAvailable(noDocument.UIApplication, new CategorySet()), Is.False);
            Assert.That(new ProjectOnlyAvailability().IsCommandAvailable(familyHost.UIApplication, new CategorySet()), Is.False);
            Assert.That(Available(new ProjectOnlyAvailability()), Is.True);
        }

        [Test]
        public void PointcloudVisible_NeedsAPointCloudInTheActiveViewsSettings_AndPointCloudsShown()
        {
            Assert.That(Available(new PointcloudVisibleAvailability()), Is.False);

            ShowAPointCloud();
            Assert.That(Available(new PointcloudVisibleAvailability()), Is.True);

            // Hiding point clouds in the active view, inside a transaction, turns the command off
            // again even though the settings still hold the cloud.
            _addIn.Modify("Hide point clouds", () => _addIn.Document.ActiveView.ArePointCloudsHidden = true);
            Assert.That(Available(new PointcloudVisibleAvailability()), Is.False);
        }

        [Test]
        public void QualityAnalysisCommands_NeedTheAnalysisOverrideThatToggleAnalysisSets()
        {
            ShowAPointCloud();
            var selection = new CategorySet();
            selection.Insert(_addIn.Host.AddElement(_addIn.Document, BuiltInCategory.OST_GenericModel, new BoundingBoxXYZ()).Category);
            // With a cloud shown and an element's category selected, the colour maps command stays
            // off while no render mode override is set.
            Assert.That(Available(new QualityAnalysisColorMapsAvailability()), Is.False);

            // as ToggleAnalysisCmd sets it
            _addIn.App.m_renderSettingsViewModel.HasRenderModeOverride = true;
            _addIn.App.m_renderSettingsViewModel.RenderModeOverride = CLI.RenderMode.DistanceToMesh;

            Assert.That(Available(new QualityAnalysisColorMapsAvailability()), Is.True);
            Assert.That(Available(new QualityAnalysisUpdateAvailability(), selection), Is.True);
            // The update command also needs a non-empty category set; the colour maps command was
            // checked without one.
            Assert.That(Available(new QualityAnalysisUpdateAvailability()), Is.False, "nothing selected");
        }
    }
}
