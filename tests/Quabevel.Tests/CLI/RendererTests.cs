using System.IO;
using CLI;
using NUnit.Framework;

namespace Quabevel.Tests.CliEngine
{
    /// <summary>Picks search the points of the clouds the renderer holds, in its frame (here world metres).</summary>
    public class RendererTests
    {
        private static string _folder;
        private Pointcloud _cloud;
        private PointCloudRenderer _renderer;
        // A point of the deepest node (r72), read through a hierarchy chunk of its own.
        private static readonly Vector3 Point = PotreeTestData.Nodes[3].Points[0];

        [OneTimeSetUp]
        public static void WriteCloud() => _folder = PotreeTestData.WriteTemp();

        [OneTimeTearDown]
        public static void DeleteCloud() => Directory.Delete(_folder, true);

        [SetUp]
        public void Load()
        {
            _cloud = new Pointcloud(new PoTree2FileSystemLocation(_folder), "tiny", 1000, 1.0);
            _renderer = new PointCloudRenderer();
            _renderer.add(_cloud);
        }

        [TearDown]
        public void Close() => _cloud.Dispose();

        private static double Distance(Vector3? a, Vector3 b) => (a.Value - b).Length();

        [Test]
        public void PositionPickFindsALoadedPointAndMissesWhereThereIsNone()
        {
            Assert.That(Distance(_renderer.pickPoint(Point + new Vector3(0.001, 0, 0)), Point), Is.LessThan(1e-6));
            Assert.That(Distance(_renderer.pickClosestPointWithTolerance(Point + new Vector3(0, 0.04, 0), 5), Point), Is.LessThan(1e-6));
            Assert.That(_renderer.pickPoint(Point + new Vector3(0, 0.04, 0)), Is.Null);
            Assert.That(_renderer.pickClosestPointWithTolerance(new Vector3(12, 26, 37), 5), Is.Null);

            _renderer.removeAll();
            Assert.That(_renderer.pickPoint(Point), Is.Null);
        }

        [Test]
        public void ScreenPickTakesThePointUnderThePixelNearestToTheEye()
        {
            // Nine points of the cloud lie on the diagonal from its minimum (10, 20, 30); looking along it, all land on the centre pixel.
            _renderer.setViewport(101, 101);
            _renderer.setPerspective(60, 0.01f, 1000, 0, 0);
            _renderer.setCameraPose(new Vector3(9, 19, 29), Vector3.One, Vector3.UnitZ);

            Assert.That(Distance(_renderer.pickClosestPointWithTolerance(50, 50, 2), new Vector3(10.5, 20.5, 30.5)), Is.LessThan(1e-6));
            Assert.That(_renderer.pickClosestPointWithTolerance(100, 0, 2), Is.Null);
        }
    }
}
