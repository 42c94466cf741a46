/*
 * Checks how clouds are placed in a Revit document: converting the engine's Matrix44 to a Revit
 * Transform and to a matrix, decomposing a transform, and where each of the four insert modes puts
 * the instance. The Potree test cloud is written to a temporary folder once for the fixture and
 * deleted after the last test, and each test gets a new add-in. Insert passes one PointCloudModel
 * with the fixed LocalToProject matrix to InsertPointClouds. The tests then compare the resulting
 * instance's transform with origins worked out in feet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using NUnit.Framework;
using PointStreamRevit;
using UIComponents;

namespace Quabevel.Tests.Revit
{
    /// <summary>Placing point clouds: the conversions between the engine's and Revit's transforms, and the four insert modes.</summary>
    public class TransformTests
    {
        /// <summary>
        /// Static because OneTimeSetUp sets it and OneTimeTearDown deletes the folder, and all
        /// tests share that one cloud.
        /// </summary>
        private static string _folder;
        private AddIn _addIn;

        [OneTimeSetUp]
        public static void WriteCloud() => _folder = PotreeTestData.WriteTemp();

        [OneTimeTearDown]
        public static void DeleteCloud() => Directory.Delete(_folder, true);

        [SetUp]
        public void Start() => _addIn = new AddIn();

        /// <summary>
        /// Compares by distance with a tolerance of 1e-6, so rounding in the conversions does not
        /// fail the tests.
        /// </summary>
        private static bool Near(XYZ a, XYZ b) => (a - b).GetLength() < 1e-6;

        // rotation by 90 degrees about Z, then a translation of (1, 2, 3) metres
        private static readonly CLI.Matrix44 LocalToProject = new CLI.Matrix44(0, -1, 0, 1, 1, 0, 0, 2, 0, 0, 1, 3, 0, 0, 0, 1);

        /// <summary>
        /// In the matrix, the rotation columns are (0, 1, 0) and (-1, 0, 0) and the last column is
        /// (1, 2, 3). So BasisX becomes the Y axis, BasisY becomes minus X, and the origin is (1,
        /// 2, 3). ToFeet scales only that origin by ScaleMetersToFeet and leaves the basis vectors
        /// alone.
        /// </summary>
        [Test]
        public void Matrix44_ToTransform_KeepsMetres_ToFeetScalesTheOriginOnly()
        {
            Transform metres = LocalToProject.ToTransform();
            Transform feet = metres.ToFeet();

            Assert.That(Near(metres.Origin, new XYZ(1, 2, 3)), Is.True);
            Assert.That(Near(metres.BasisX, XYZ.BasisY) && Near(metres.BasisY, -XYZ.BasisX), Is.True);
            Assert.That(Near(feet.Origin, new XYZ(1, 2, 3) * Globals.ScaleMetersToFeet), Is.True);
            Assert.That(Near(feet.BasisX, XYZ.BasisY), Is.True);
        }

        [Test]
        public void ToMatrix_Transposed_MapsPointsAsTheTransformDoes()
        {
            Transform transform = LocalToProject.ToTransform();
            var point = new XYZ(4, 5, 6);

            // Vector3.Transform multiplies a row vector by the matrix, so ToMatrix's result is
            // transposed first. Traced: (4, 5, 6) maps to (-5 + 1, 4 + 2, 6 + 3) = (-4, 6, 9), and
            // transform.OfPoint has to give the same.
            var mapped = System.Numerics.Vector3.Transform(new System.Numerics.Vector3(4, 5, 6), System.Numerics.Matrix4x4.Transpose(transform.ToMatrix()));

            Assert.That(Near(new XYZ(mapped.X, mapped.Y, mapped.Z), transform.OfPoint(point)), Is.True);
        }

        /// <summary>
        /// A 90 degree turn about Z with no scaling should decompose into axis Z, angle pi/2, scale
        /// 1 and translation (1, 2, 3).
        /// </summary>
        [Test]
        public void DecomposeTransform_GivesTranslationAxisAndAngle()
        {
            var decomposed = TransformUtils.DecomposeTransform(LocalToProject.ToTransform());

            Assert.That(Near(decomposed.Translation, new XYZ(1, 2, 3)), Is.True);
            Assert.That(Near(decomposed.Rotation.axis, XYZ.BasisZ), Is.True);
            Assert.That(decomposed.Rotation.angle, Is.EqualTo(Math.PI / 2).Within(1e-9));
            Assert.That(decomposed.Scale, Is.EqualTo(1).Within(1e-9));
        }

        /// <summary>
        /// Inserts one model from the test folder with the given mode. InsertPointClouds must
        /// report success, and the last instance the collector yields is taken as the new one.
        /// </summary>
        private PointCloudInstance Insert(string name, InsertMode mode)
        {
            var model = new PointCloudModel { Name = name, TrafoLocalToProject = LocalToProject };
            bool inserted = _addIn.App.InsertPointClouds(_addIn.Host.UIApplication,
                new List<InsertResultType> { new InsertResultType { Mode = mode, PointCloud = model, Source = AddIn.Source(_folder) } });
            Assert.That(inserted, Is.True);
            return new FilteredElementCollector(_addIn.Document).OfClass(typeof(PointCloudInstance)).Cast<PointCloudInstance>().Last();
        }

        /// <summary>
        /// Takes the engine object's GetOffset, found by the instance's name, as the cloud's local
        /// centre and maps it through the instance transform into project coordinates.
        /// </summary>
        private XYZ CloudCentre(PointCloudInstance instance) =>
            instance.GetTransform().OfPoint(_addIn.Engine.AccessObjects[instance.Name].GetOffset());

        /// <summary>
        /// This mode uses the project transform alone, so the origin is (1, 2, 3) metres in feet,
        /// and the reference transform has to agree with the instance transform.
        /// </summary>
        [Test]
        public void OriginToInternalOrigin_PlacesTheCloudByItsProjectTransform_InFeet()
        {
            var instance = Insert("scan", InsertMode.OriginToInternalOrigin);

            Assert.That(Near(instance.GetTransform().Origin, new XYZ(1, 2, 3) * Globals.ScaleMetersToFeet), Is.True);
            Assert.That(Near(PointCloudUtils.GetReferenceTransform(instance).Origin, instance.GetTransform().Origin), Is.True);
        }

        [Test]
        public void CenterToCenter_PutsTheCloudsCentreOnTheModelsCentre()
        {
            var instance = Insert("scan", InsertMode.CenterToCenter);

            // an empty model's centre is the origin
            Assert.That(Near(CloudCentre(instance), XYZ.Zero), Is.True);
        }

        /// <summary>
        /// The survey point is moved from (10, 0, 0) to (110, 50, 0), a shift of (-100, -50, 0).
        /// The expected origin is the project origin in feet, (1, 2, 3) times ScaleMetersToFeet,
        /// plus that shift.
        /// </summary>
        [Test]
        public void BySharedCoordinates_MovesTheCloudFromSharedToProjectCoordinates()
        {
            var survey = BasePoint.GetSurveyPoint(_addIn.Document);
            _addIn.Host.MoveBasePoint(survey, new XYZ(10, 0, 0), new XYZ(110, 50, 0));

            var instance = Insert("scan", InsertMode.BySharedCoordinates);

            var expected = new XYZ(1, 2, 3) * Globals.ScaleMetersToFeet + new XYZ(10, 0, 0) - new XYZ(110, 50, 0);
            Assert.That(Near(instance.GetTransform().Origin, expected), Is.True);
        }

        /// <summary>
        /// "a/b" and "a-b" differ by one character, and the test requires the two instances to end
        /// up with different names. The second instance must also take the first one's origin and
        /// orientation.
        /// </summary>
        [Test]
        public void OriginToLastPlaced_PutsTheCloudWhereTheLastOneIs_AndNamesStayUnique()
        {
            var first = Insert("a/b", InsertMode.CenterToCenter);
            var second = Insert("a-b", InsertMode.OriginToLastPlaced);

            Assert.That(Near(second.GetTransform().Origin, first.GetTransform().Origin), Is.True);
            Assert.That(Near(second.GetTransform().BasisX, first.GetTransform().BasisX), Is.True);
            Assert.That(second.Name, Is.Not.EqualTo(first.Name));
        }
    }
}
