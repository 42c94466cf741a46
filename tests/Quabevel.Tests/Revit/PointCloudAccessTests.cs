/*
 * Checks the add-in's point cloud engine against a Potree 2.0 test cloud written once to a
 * temporary folder. Insert creates a point cloud type and an instance in a transaction, looks up
 * the access the engine keeps under the type's name, and points it at the test cloud before
 * updating its extents. Points come back through an unmanaged buffer that Read allocates and frees
 * around each call.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.PointClouds;
using NUnit.Framework;
using PointStreamRevit;
using UIComponents;

namespace Quabevel.Tests.Revit
{
    /// <summary>Serving Quabevel point clouds to Revit: the engine, its accesses and iterators on a Potree 2.0 cloud.</summary>
    public class PointCloudAccessTests
    {
        private static string _folder;
        private AddIn _addIn;

        [OneTimeSetUp]
        public static void WriteCloud() => _folder = PotreeTestData.WriteTemp();

        [OneTimeTearDown]
        public static void DeleteCloud() => Directory.Delete(_folder, true);

        [SetUp]
        public void Start() => _addIn = new AddIn();

        private PointCloudInstance Insert(string name)
        {
            PointCloudInstance instance = null;
            _addIn.Modify("Add point cloud", () =>
            {
                var type = PointCloudType.Create(_addIn.Document, PointStreamEngine.EngineIdentifier, name);
                instance = PointCloudInstance.Create(_addIn.Document, type.Id, Transform.Identity);
            });
            // The access is looked up by the type's name after the transaction; it is then given
            // an empty model and the test source before its extents are updated.
            PointStreamAccess access = _addIn.Engine.AccessObjects[name];
            access.InitPointcloud(new PointCloudModel(), AddIn.Source(_folder));
            access.UpdateExtents();
            return instance;
        }

        private static XYZ Feet(CLI.Vector3 metres) => metres.ToXYZ();

        private static double Distance(XYZ a, XYZ b) => (a - b).GetLength();

        [Test]
        public void CreatingAPointCloudType_CreatesItsAccess_WhichServesExtentOffsetAndColours()
        {
            Insert("scan");

            PointStreamAccess access = _addIn.Engine.AccessObjects["scan"];
            Outline extent = access.GetExtent();
            var max = PotreeTestData.Min + new CLI.Vector3(PotreeTestData.Size, PotreeTestData.Size, PotreeTestData.Size);
            Assert.That(access.GetName(), Is.EqualTo("scan"));
            Assert.That(access.GetColorEncoding(), Is.EqualTo(PointCloudColorEncoding.ARGB));
            // The extent runs from Min to Min plus Size on each axis and the offset is its centre,
            // all within 1e-9 after the same conversion.
            Assert.That(Distance(extent.MinimumPoint, Feet(PotreeTestData.Min)), Is.LessThan(1e-9));
            Assert.That(Distance(extent.MaximumPoint, Feet(max)), Is.LessThan(1e-9));
            Assert.That(Distance(access.GetOffset(), Feet(0.5 * (PotreeTestData.Min + max))), Is.LessThan(1e-9));
        }

        [Test]
        public void ReadPoints_GivesThePointsRevitsFilterKeeps_InFeet()
        {
            Insert("scan");
            // keep x >= 14 m: the root's cell straddles the plane, so its points are tested one by one
            var filter = PointCloudFilterFactory.CreateMultiPlaneFilter(new List<Plane> { Plane.CreateByNormalAndOrigin(XYZ.BasisX, Feet(new CLI.Vector3(14, 0, 0))) });

            // At most 64 points are requested, within the 100 that Read's buffer holds.
            var read = Read(buffer => _addIn.Engine.AccessObjects["scan"].ReadPoints(filter, ElementId.InvalidElementId, buffer, 64));

            // The expected points are each node's points with x of at least 14 m, paired with that
            // node's single ARGB colour. Colours are compared as a multiset, and each read
            // position must lie within 1e-3 of some expected point.
            var expected = PotreeTestData.Nodes.SelectMany(n => n.Points.Where(p => p.X >= 14).Select(p => (Feet(p), n.Argb))).ToList();
            Assert.That(read.Select(p => p.Color), Is.EquivalentTo(expected.Select(e => e.Argb)));
            Assert.That(read.Select(p => expected.Min(e => Distance(e.Item1, new XYZ(p.X, p.Y, p.Z)))), Is.All.LessThan(1e-3));
        }

        [Test]
        public void ReadPoints_WithRevitsFramingBuffer_GivesTheEightCornersOfTheExtent()
        {
            Insert("scan");
            // With no planes and a 100-point cap, the read must give eight points whose X values
            // are only the extent's minimum and maximum X, as floats.
            var filter = PointCloudFilterFactory.CreateMultiPlaneFilter(new List<Plane>());

            var read = Read(buffer => _addIn.Engine.AccessObjects["scan"].ReadPoints(filter, ElementId.InvalidElementId, buffer, 100));

            Outline extent = _addIn.Engine.AccessObjects["scan"].GetExtent();
            Assert.That(read, Has.Count.EqualTo(8));
            Assert.That(read.Select(p => p.X).Distinct(), Is.EquivalentTo(new[] { (float)extent.MinimumPoint.X, (float)extent.MaximumPoint.X }));
        }

        [Test]
        public void Unlicensed_RevitsIteratorGivesTheRootLevelOnly()
        {
            var instance = Insert("scan");
            var filter = PointCloudFilterFactory.CreateMultiPlaneFilter(new List<Plane>());

            // AddIn leaves the licence unchecked and sets the access level fields itself; in that
            // state the host's iterator must yield 4 points, the root level's count.
            var points = _addIn.Host.ReadPointCloud(instance, _addIn.Document.ActiveView, filter, 0, 1000);

            Assert.That(points, Has.Count.EqualTo(4));
        }

        private static List<CloudPoint> Read(System.Func<System.IntPtr, int> readPoints)
        {
            // Room for 100 CloudPoint structs, so every cap passed to ReadPoints must be at most
            // 100; the count it returns decides how many structs are copied out.
            System.IntPtr buffer = Marshal.AllocHGlobal(100 * Marshal.SizeOf<CloudPoint>());
            try
            {
                int count = readPoints(buffer);
                return Enumerable.Range(0, count).Select(i => Marshal.PtrToStructure<CloudPoint>(buffer + i * Marshal.SizeOf<CloudPoint>())).ToList();
            }
            finally
            {
                // Freed in finally, after the points have been copied into managed structs.
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
