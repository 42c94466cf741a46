using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using NUnit.Framework;
using PointStreamRevit;
using RevitStandIn;
using UIComponents;

namespace Quabevel.Tests.Revit
{
    /// <summary>The ribbon's commands, as far as they need no window: survey point, tessellation, OBJ meshes.</summary>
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

        private PointCloudInstance Insert(string name, InsertMode mode)
        {
            // rotation by 90 degrees about Z, then a translation of (1, 2, 3) metres
            var model = new PointCloudModel { Name = name, TrafoLocalToProject = new CLI.Matrix44(0, -1, 0, 1, 1, 0, 0, 2, 0, 0, 1, 3, 0, 0, 0, 1) };
            // Sends one insertion request with the given mode; the new instance is taken to be the
            // last PointCloudInstance the collector yields.
            _addIn.App.InsertPointClouds(_addIn.Host.UIApplication,
                new List<InsertResultType> { new InsertResultType { Mode = mode, PointCloud = model, Source = AddIn.Source(_folder) } });
            return new FilteredElementCollector(_addIn.Document).OfClass(typeof(PointCloudInstance)).Cast<PointCloudInstance>().Last();
        }

        private void SetSharedCoordinates(XYZ position, XYZ sharedPosition, double angleToTrueNorth)
        {
            // The host moves the survey point using both positions, then the angle is set on the
            // project base point in its own transaction.
            _addIn.Host.MoveBasePoint(BasePoint.GetSurveyPoint(_addIn.Document), position, sharedPosition);
            _addIn.Modify("Angle to true north", () =>
                BasePoint.GetProjectBasePoint(_addIn.Document).get_Parameter(BuiltInParameter.BASEPOINT_ANGLETON_PARAM).Set(angleToTrueNorth));
        }

        [TestCase(0.5, TestName = "SetSurveyPoint_MakesThePickedCloudsSystemTheSharedOne_CloudsPlacedByItLandOnIt")]
        [TestCase(Math.PI, TestName = "SetSurveyPoint_TakesAHalfTurnToo")]
        public void SetSurveyPoint(double angleToTrueNorth)
        {
            // The first cloud is placed under a non-trivial shared system, then the shared system
            // is reset to identity. The second cloud can therefore land on the first only if the
            // command makes the picked cloud's system the shared one again.
            SetSharedCoordinates(new XYZ(10, 0, 0), new XYZ(110, 50, 0), angleToTrueNorth);
            var first = Insert("a", InsertMode.BySharedCoordinates);
            SetSharedCoordinates(XYZ.Zero, XYZ.Zero, 0);

            _addIn.Host.AnswerPick(first.Id);
            Assert.That(_addIn.Host.RunCommand(new SetSurveyPointCmd()), Is.EqualTo(Result.Succeeded));

            var second = Insert("b", InsertMode.BySharedCoordinates);
            // Equal origins and equal X axes show both clouds in one place with one heading.
            Assert.That(Near(second.GetTransform().Origin, first.GetTransform().Origin), Is.True);
            Assert.That(Near(second.GetTransform().BasisX, first.GetTransform().BasisX), Is.True);
        }

        [Test]
        public void SetSurveyPoint_Escape_LeavesTheSharedCoordinates()
        {
            Insert("a", InsertMode.CenterToCenter);
            // With ESC as the only queued answer the pick cancels, and the survey point must stay
            // at the origin.
            _addIn.Host.AnswerEscape();

            Assert.That(_addIn.Host.RunCommand(new SetSurveyPointCmd()), Is.EqualTo(Result.Cancelled));
            Assert.That(Near(BasePoint.GetSurveyPoint(_addIn.Document).Position, XYZ.Zero), Is.True);
        }

        [Test]
        public void Tessellate_InAViewWithoutPointClouds_Fails()
        {
            Assert.That(_addIn.Host.RunCommand(new TessellateCmd()), Is.EqualTo(Result.Failed));
            Assert.That(_addIn.Host.LastMessage, Is.EqualTo("The active view shows no Quabevel point clouds."));
        }

        [Test]
        public void Tessellate_TheSelectedElementsSolidFacesAndInstanceGeometry_CountsTheirTriangles()
        {
            // Subscribed before the 3D view is activated, so the add-in's handler runs for that
            // view as it would after OnStartup.
            _addIn.Host.UIControlledApplication.ViewActivated += _addIn.Handler<Autodesk.Revit.UI.Events.ViewActivatedEventArgs>("OnViewActivated");
            _addIn.Host.ActivateView(new FilteredElementCollector(_addIn.Document).OfClass(typeof(View3D)).Cast<View3D>().First());
            // The quad's indices 0,1,2 and 0,2,3 make two triangles and the second mesh makes one,
            // so the solid plus the instance moved 5 up give 2 + 1 = 3 triangles for one element.
            var quad = RevitHost.CreateMesh(new[] { XYZ.Zero, XYZ.BasisX, new XYZ(1, 1, 0), XYZ.BasisY }, new[] { 0, 1, 2, 0, 2, 3 });
            var triangle = RevitHost.CreateMesh(new[] { XYZ.Zero, XYZ.BasisX, XYZ.BasisY }, new[] { 0, 1, 2 });
            Element element = _addIn.Host.AddElement(_addIn.Document, BuiltInCategory.OST_GenericModel, new BoundingBoxXYZ(),
                RevitHost.CreateSolid(quad), RevitHost.CreateGeometryInstance(Transform.CreateTranslation(new XYZ(0, 0, 5)), triangle));
            _addIn.Host.UIApplication.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { element.Id });

            Assert.That(_addIn.Host.RunCommand(new TessellateCmd()), Is.EqualTo(Result.Succeeded));
            Assert.That(_addIn.Host.ShownDialogs.Last().MainInstruction, Is.EqualTo("3 triangles from 1 selected elements"));
        }

        [Test]
        public void InsertMesh_ReadsAnObjFile_PolygonsAsTriangleFans()
        {
            string path = Path.GetTempFileName();
            // Four vertices. The first face is a quad fanned into triangles 1-2-3 and 1-3-4. The
            // second face uses negative indices counted back from the last vertex, so -4, -3 and
            // -1 mean 1, 2 and 4, adding one more triangle: 4 vertices and 3 triangles. The file
            // also has a comment, vt and vn lines and the v//vn form.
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
    }
}
