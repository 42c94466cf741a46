using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using NUnit.Framework;
using PointStreamRevit;
using Quabevel.Tests.CliEngine;
using UIComponents;

namespace Quabevel.Tests.Revit
{
    /// <summary>Picking points on the point cloud of the active view (Measure Points, Measure Plane).</summary>
    public class PickHelperTests
    {
        private static string _folder;
        private AddIn _addIn;

        [OneTimeSetUp]
        public static void WriteCloud() => _folder = PotreeTestData.WriteTemp();

        [OneTimeTearDown]
        public static void DeleteCloud() => Directory.Delete(_folder, true);

        [SetUp]
        public void Start() => _addIn = new AddIn();

        private PickResult<XYZ> Pick() => PickHelper.PickPoint(_addIn.Host.UIApplication.ActiveUIDocument, "Pick point");

        [Test]
        public void Escape_CancelsThePick_AndRemovesTheTemporarySketchPlane()
        {
            _addIn.Host.AnswerEscape();

            var result = Pick();

            Assert.That(result.Cancelled, Is.True);
            Assert.That(result.CanRetry, Is.False);
            Assert.That(new FilteredElementCollector(_addIn.Document).OfClass(typeof(SketchPlane)).ToElements(), Is.Empty);
        }

        [Test]
        public void PickInAViewWithoutRenderer_FailsWithoutRetry()
        {
            _addIn.Host.AnswerPick(new XYZ(1, 2, 0));
            Assert.That(Pick().Reason, Is.EqualTo(PickFailureReason.NoDocumentData));

            _addIn.Host.AnswerPick(new XYZ(1, 2, 0));
            _ = _addIn.DocumentData;
            var result = Pick();

            Assert.That(result.Failed, Is.True);
            Assert.That(result.Reason, Is.EqualTo(PickFailureReason.NoRenderer));
            Assert.That(result.CanRetry, Is.False);
        }
    
        /// <summary>The active view's renderer showing the test cloud, moved so that its first point lies on the view's work plane (z = 0).</summary>
        private void ShowCloudInActiveView()
        {
            var firstPoint = PotreeTestData.Nodes[0].Points[0].ToXYZ();
            PointCloudInstance instance = null;
            _addIn.Modify("Add point cloud", () =>
            {
                var type = PointCloudType.Create(_addIn.Document, PointStreamEngine.EngineIdentifier, "scan");
                instance = PointCloudInstance.Create(_addIn.Document, type.Id, Transform.CreateTranslation(new XYZ(0, 0, -firstPoint.Z)));
            });
            var uiApp = _addIn.Host.UIApplication;
            var view = _addIn.Document.ActiveView;
            var settings = _addIn.DocumentData.m_renderSettings[view.Id] = new RenderSettings(view);
            _addIn.DocumentData.m_viewRendererCollection.AddNewRendererForView(uiApp.ActiveUIDocument.GetOpenUIViews().Single(v => v.ViewId == view.Id), uiApp, null, settings);
            var pointcloud = _addIn.Engine.AccessObjects["scan"].CreatePointcloud(new PointCloudModel(), AddIn.Source(_folder));
            _addIn.DocumentData.m_viewRendererCollection.m_viewRendererDict[view.Id].AddPointcloud(pointcloud, instance.GetTotalTransform(), instance.Id);
        }

        [Test]
        public void PickOnThePointCloud_GivesThePointHit()
        {
            ShowCloudInActiveView();
            var firstPoint = PotreeTestData.Nodes[0].Points[0].ToXYZ();
            _addIn.Host.AnswerPick(new XYZ(firstPoint.X + 0.001, firstPoint.Y, 0));

            var result = Pick();

            Assert.That(result.Succeeded, Is.True);
            Assert.That((result.Result - new XYZ(firstPoint.X, firstPoint.Y, 0)).GetLength(), Is.LessThan(1e-5));
        }

        [Test]
        public void PickBesideThePointCloud_MissesAndMayBeRetried()
        {
            ShowCloudInActiveView();
            _addIn.Host.AnswerPick(new XYZ(100, 0, 0));

            var result = Pick();

            Assert.That(result.Reason, Is.EqualTo(PickFailureReason.PointMiss));
            Assert.That(result.CanRetry, Is.True);
        }
    }
}
