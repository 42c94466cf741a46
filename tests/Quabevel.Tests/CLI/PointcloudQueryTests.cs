using System;
using System.IO;
using System.Linq;
using CLI;
using Moq;
using NUnit.Framework;

namespace Quabevel.Tests.CliEngine
{
    public class PointcloudQueryTests
    {
        private static string _folder;
        private Pointcloud _pointcloud;
        private IntPtr _buffer;

        [OneTimeSetUp]
        public static void WriteCloud() => _folder = PotreeTestData.WriteTemp();

        [OneTimeTearDown]
        public static void DeleteCloud() => Directory.Delete(_folder, true);

        [SetUp]
        public void Open()
        {
            _pointcloud = new Pointcloud(new PoTree2FileSystemLocation(_folder), "tiny", 1000, 1.0);
            _buffer = TestHelper.PointQuery.CreatePointBuffer(100);
        }

        [TearDown]
        public void Close()
        {
            _pointcloud.Dispose();
            TestHelper.PointQuery.FreePointBuffer(_buffer);
        }

        private static Mock<IPointFilter> Filter(CellTestResult cells, Func<Vector3, bool> points = null)
        {
            var filter = new Mock<IPointFilter>();
            filter.Setup(f => f.TestCell(It.IsAny<BoundingBox>())).Returns(cells);
            filter.Setup(f => f.TestPoint(It.IsAny<Vector3>())).Returns(points ?? (_ => true));
            return filter;
        }

        [Test]
        public void InsideCell_GivesAllPointsUntested_BreadthFirst_InWorldCoordinatesTimesScale()
        {
            var filter = Filter(CellTestResult.V_INSIDE);
            using var feet = new Pointcloud(new PoTree2FileSystemLocation(_folder), "tiny", 1000, 2.0);

            int count = feet.createPointCloudQuery(filter.Object, -1, 0).readPoints(_buffer, 100);

            var expected = PotreeTestData.Nodes.SelectMany(n => n.Points.Select(p => (p * 2.0, n.Argb))).ToArray();
            var read = PotreeTestData.ReadBuffer(_buffer, count);
            Assert.That(count, Is.EqualTo(PotreeTestData.PointCount));
            Assert.That(read.Select(r => r.argb), Is.EqualTo(expected.Select(e => e.Argb)));
            Assert.That(read.Select((r, i) => (r.position - expected[i].Item1).Length()), Is.All.LessThan(1e-4));
            filter.Verify(f => f.TestCell(It.IsAny<BoundingBox>()), Times.Once());
            filter.Verify(f => f.TestPoint(It.IsAny<Vector3>()), Times.Never());
        }

        [Test]
        public void ConflictCell_IsSkippedWithItsSubtree()
        {
            var filter = Filter(CellTestResult.V_UNKNOWN);
            filter.Setup(f => f.TestCell(It.Is<BoundingBox>(b => b.mMin.X == 4 && b.mMin.Y == 4 && b.mMin.Z == 4))).Returns(CellTestResult.V_CONFLICT);

            int count = _pointcloud.createPointCloudQuery(filter.Object, -1, 0).readPoints(_buffer, 100);

            Assert.That(count, Is.EqualTo(7), "r and r0, not r7 nor r72 below it");
            filter.Verify(f => f.TestCell(It.IsAny<BoundingBox>()), Times.Exactly(3));
        }

        [Test]
        public void UnknownCell_TestsEachPointRelativeToReferencePosition_ThenItsChildren()
        {
            var seen = new System.Collections.Generic.List<Vector3>();
            var filter = Filter(CellTestResult.V_UNKNOWN, p => { seen.Add(p); return p.X < 4; });

            int count = _pointcloud.createPointCloudQuery(filter.Object, -1, 0).readPoints(_buffer, 100);

            var all = PotreeTestData.Nodes.SelectMany(n => n.Points).ToArray();
            Assert.That(count, Is.EqualTo(all.Count(p => p.X < PotreeTestData.Min.X + 4)));
            Assert.That(seen.Select((p, i) => (p + _pointcloud.referencePosition() - all[i]).Length()), Is.All.LessThan(1e-9));
            filter.Verify(f => f.TestCell(It.IsAny<BoundingBox>()), Times.Exactly(4));
        }

        [TestCase(0, 0f, 4, TestName = "maxLevel 0 reads the root only")]
        [TestCase(1, 0f, 10, TestName = "maxLevel 1 reads two levels")]
        [TestCase(-1, 0f, 12, TestName = "maxLevel -1 reads all levels")]
        [TestCase(-1, 1f, 10, TestName = "minSpacing 1 stops above the level of spacing 0.5")]
        public void LevelAndSpacingLimits(int maxLevel, float minSpacing, int expected)
        {
            var filter = Filter(CellTestResult.V_UNKNOWN);
            Assert.That(_pointcloud.createPointCloudQuery(filter.Object, maxLevel, minSpacing).readPoints(_buffer, 100), Is.EqualTo(expected));
        }

        [Test]
        public void FullBuffer_StopsTheRead_AndTheNextCallContinues()
        {
            var query = _pointcloud.createPointCloudQuery(Filter(CellTestResult.V_UNKNOWN).Object, -1, 0);
            var counts = Enumerable.Range(0, 4).Select(i => query.readPoints(_buffer + 16 * 5 * i, 5)).ToArray();

            Assert.That(counts, Is.EqualTo(new[] { 5, 5, 2, 0 }));
            var read = PotreeTestData.ReadBuffer(_buffer, 12).Select(r => r.position).ToArray();
            var all = PotreeTestData.Nodes.SelectMany(n => n.Points).ToArray();
            Assert.That(read.Select((p, i) => (p - all[i]).Length()), Is.All.LessThan(1e-4));
        }
    }
}
