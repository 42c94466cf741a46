using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using NUnit.Framework;
using PointStreamRevit;
using Quabevel.Tests.CliEngine;
using RevitStandIn;
using UIComponents;
using UIComponents.Dialogs;

namespace Quabevel.Tests.Revit
{
    /// <summary>The ribbon's commands, as far as they need no window: survey point, tessellation, OBJ meshes, visibility, display settings.</summary>
    public class CommandsTests
    {
        private static string _folder;
        private AddIn _addIn;

        [OneTimeSetUp]
        public static void WriteCloud() => _folder = PotreeTestData.WriteTemp();

        [OneTimeTearDown]
        public static void DeleteCloud() => Directory.Delete(_folder, true);

        [SetUp]
        public void Start() => _addIn = new AddIn();

        private static bool Near(XYZ a, XYZ b) => (a - b).GetLength() < 1e-6;

        private UIDocument UIDocument => _addIn.Host.UIApplication.ActiveUIDocument;

        private ViewRenderer ViewRenderer => _addIn.DocumentData.m_viewRendererCollection.m_viewRendererDict[_addIn.Document.ActiveView.Id];

        private PointCloudInstance Insert(string name, InsertMode mode)
        {
            // rotation by 90 degrees about Z, then a translation of (1, 2, 3) metres
            var model = new PointCloudModel { Name = name, TrafoLocalToProject = new CLI.Matrix44(0, -1, 0, 1, 1, 0, 0, 2, 0, 0, 1, 3, 0, 0, 0, 1) };
            _addIn.App.InsertPointClouds(_addIn.Host.UIApplication,
                new List<InsertResultType> { new InsertResultType { Mode = mode, PointCloud = model, Source = AddIn.Source(_folder) } });
            return new FilteredElementCollector(_addIn.Document).OfClass(typeof(PointCloudInstance)).Cast<PointCloudInstance>().Last();
        }

        private void SetSharedCoordinates(XYZ position, XYZ sharedPosition, double angleToTrueNorth)
        {
            _addIn.Host.MoveBasePoint(BasePoint.GetSurveyPoint(_addIn.Document), position, sharedPosition);
            _addIn.Modify("Angle to true north", () =>
                BasePoint.GetProjectBasePoint(_addIn.Document).get_Parameter(BuiltInParameter.BASEPOINT_ANGLETON_PARAM).Set(angleToTrueNorth));
        }

        /// <summary>The test cloud drawn by the active view's renderer, in a colour of its own, as CreatePointCloudView leaves it.</summary>
        private (RenderSettings, PointCloudProperties, CLI.Pointcloud) ShowCloudInActiveView()
        {
            PointCloudInstance instance = Insert("scan", InsertMode.OriginToInternalOrigin);
            View view = _addIn.Document.ActiveView;
            var settings = _addIn.DocumentData.m_renderSettings[view.Id] = new RenderSettings(view);
            _addIn.DocumentData.m_viewRendererCollection.AddNewRendererForView(UIDocument.GetOpenUIViews().Single(v => v.ViewId == view.Id), _addIn.Host.UIApplication, null, settings);
            var pointcloud = _addIn.Engine.AccessObjects[instance.Name].CreatePointcloud(new PointCloudModel(), AddIn.Source(_folder));
            ViewRenderer.AddPointcloud(pointcloud, instance.GetTotalTransform(), instance.Id);
            var props = new PointCloudProperties { PrettyName = pointcloud.name(), UniformColor = 0xFF102030, ElementId = instance.Id };
            settings.SetPointCloudProperties(pointcloud.name(), props);
            return (settings, props, pointcloud);
        }

        [TestCase(0.5, TestName = "SetSurveyPoint_MakesThePickedCloudsSystemTheSharedOne_CloudsPlacedByItLandOnIt")]
        [TestCase(Math.PI, TestName = "SetSurveyPoint_TakesAHalfTurnToo")]
        public void SetSurveyPoint(double angleToTrueNorth)
        {
            SetSharedCoordinates(new XYZ(10, 0, 0), new XYZ(110, 50, 0), angleToTrueNorth);
            var first = Insert("a", InsertMode.BySharedCoordinates);
            SetSharedCoordinates(XYZ.Zero, XYZ.Zero, 0);

            _addIn.Host.AnswerPick(first.Id);
            Assert.That(_addIn.Host.RunCommand(new SetSurveyPointCmd()), Is.EqualTo(Result.Succeeded));

            var second = Insert("b", InsertMode.BySharedCoordinates);
            Assert.That(Near(second.GetTransform().Origin, first.GetTransform().Origin), Is.True);
            Assert.That(Near(second.GetTransform().BasisX, first.GetTransform().BasisX), Is.True);
        }

        [Test]
        public void SetSurveyPoint_Escape_LeavesTheSharedCoordinates()
        {
            Insert("a", InsertMode.CenterToCenter);
            _addIn.Host.AnswerEscape();

            Assert.That(_addIn.Host.RunCommand(new SetSurveyPointCmd()), Is.EqualTo(Result.Cancelled));
            Assert.That(Near(BasePoint.GetSurveyPoint(_addIn.Document).Position, XYZ.Zero), Is.True);
        }

        [Test]
        public void Tessellate_GivesTheAnalysisTheSelectedElementsMesh_AndTellsItsTriangles()
        {
            ShowCloudInActiveView();
            var square = RevitHost.CreateMesh(new List<XYZ> { XYZ.Zero, XYZ.BasisX, XYZ.BasisY, new XYZ(1, 1, 0) }, new List<int> { 0, 1, 2, 1, 3, 2 });
            Element element = _addIn.Host.AddElement(_addIn.Document, BuiltInCategory.OST_GenericModel, new BoundingBoxXYZ(), RevitHost.CreateSolid(square));
            UIDocument.Selection.SetElementIds(new List<ElementId> { element.Id });

            Assert.That(_addIn.Host.RunCommand(new TessellateCmd()), Is.EqualTo(Result.Succeeded));

            Assert.That(((CLI.PointCloudRenderer)ViewRenderer.m_renderer).hasMeshForDistanceColorization(), Is.True);
            Assert.That(_addIn.Host.ShownDialogs.Single().MainInstruction, Is.EqualTo("2 triangles from 1 selected elements"));
        }

        [Test]
        public void Tessellate_InAViewWithoutPointClouds_Fails()
        {
            Assert.That(_addIn.Host.RunCommand(new TessellateCmd()), Is.EqualTo(Result.Failed));
            Assert.That(_addIn.Host.LastMessage, Is.EqualTo("The active view shows no Quabevel point clouds."));
        }

        [Test]
        public void InsertMesh_ReadsAnObjFile_PolygonsAsTriangleFans()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[] { "# square", "v 0 0 0", "v 1 0 0", "v 1 1 0", "v 0 1.5 0", "vt 0 0", "vn 0 0 1", "f 1/1/1 2/1/1 3/1/1 4/1/1", "f -4//1 -3//1 -1//1" });
            try
            {
                CLI.TriangleMesh mesh = InsertMeshCmd.ReadObj(path);

                Assert.That((mesh.numVertices(), mesh.numTriangles()), Is.EqualTo((4, 3)));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Test]
        public void VisibilityManager_ChangesGoToTheSettingsAndTheRenderer_ThePointedCloudIsSelected()
        {
            (RenderSettings settings, PointCloudProperties props, CLI.Pointcloud pointcloud) = ShowCloudInActiveView();
            var model = new VisibilityManagerViewModel();

            VisibilityManagerCmd.ShowPointClouds(model, settings, ViewRenderer, UIDocument);
            VisibilityManagerItemViewModel item = model.Items.Single();
            Assert.That((item.Name, item.IsVisible, item.Color), Is.EqualTo((props.PrettyName, true, "#102030")));

            item.IsVisible = false;
            item.SetColorCommand.Execute("#E53935");
            model.UpdateSelection(item);

            Assert.That((props.Visible, props.UniformColor), Is.EqualTo((false, 0xFFE53935)));
            Assert.That((pointcloud.Visible, pointcloud.UniformColor), Is.EqualTo((false, 0xFFE53935)));
            Assert.That(UIDocument.Selection.GetElementIds(), Is.EqualTo(new[] { props.ElementId }));
        }

        [Test]
        public void DisplaySettings_ReachTheRendererWhenTheViewIsDrawn_ResetBringsBackTheDefaults()
        {
            (RenderSettings settings, _, CLI.Pointcloud pointcloud) = ShowCloudInActiveView();
            RenderSettingsViewModel model = _addIn.App.m_renderSettingsViewModel;
            model.RenderSettings = settings;
            var renderer = (CLI.PointCloudRenderer)ViewRenderer.m_renderer;
            void Draw() => ViewRenderer.m_revitRenderServer.RenderScene(_addIn.Document.ActiveView, DisplayStyle.Shading);

            model.Brightness = 0.25;
            model.Contrast = 1.5;
            model.RenderMode = CLI.RenderMode.Tomographic;
            settings.TomographicColor = 0xFF00FF00;
            Draw();
            Assert.That((renderer.brightness(), renderer.contrast(), pointcloud.UniformColor), Is.EqualTo((0.25f, 1.5f, 0xFF00FF00)));

            model.UseCloudColorsInTomographicRenderModes = true;
            Draw();
            Assert.That(pointcloud.UniformColor, Is.EqualTo(0xFF102030));

            model.Reset();
            Draw();
            Assert.That((renderer.brightness(), renderer.contrast(), pointcloud.UniformColor), Is.EqualTo((0.0f, 1.0f, 0xFFFFFFFF)));
        }
    }
}
