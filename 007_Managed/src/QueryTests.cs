/*
 * NUnit tests that run point cloud queries through mocked CLI.IPointFilter objects. Each test
 * checks how many points readPoints writes into an unmanaged buffer and how often the filter's
 * TestCell and TestPoint are called. Setup opens the location and point cloud and allocates three
 * buffers before every test, and TearDown releases them afterwards, so no state carries over
 * between tests. The static TestCell helper sorts a cell box against a fixed volume and serves as
 * the mock's cell callback in the two volume tests.
 */
using Moq;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;
using static CLI.TestHelper;

namespace PointStreamCLITest
{
    [TestFixture]
    [Ignore("Ignore since the referenced point cloud is not available in general")]
    public class QueryTests
    {
        /// <summary>
        /// Setup uses this path without checking it; LocationExists is the test that asserts it is
        /// present.
        /// </summary>
        const string m_locationFilePath = @"D:\data\sitestream\Colour-Project";
        /// <summary>
        /// Both fields are rebuilt in every Setup, and only the point cloud is disposed in
        /// TearDown.
        /// </summary>
        CLI.Location m_location;
        CLI.Pointcloud m_pointcloud;

        /// <summary>
        /// Each size goes both to CreatePointBuffer and as the capacity argument of readPoints,
        /// paired with the handle below it.
        /// </summary>
        const int m_bufferSize_20 = 20;
        nint m_vertexBuffer_20;

        const int m_bufferSize_10K = 10 * 1000;
        nint m_vertexBuffer_10K;

        /// <summary>
        /// Evaluates to 999,999, which QueryCompleteBounds expects as an exactly full buffer.
        /// </summary>
        const int m_bufferSize_1M = 1000 * 1000 - 1;
        nint m_vertexBuffer_1M;

        /// <summary>
        /// Classifies a cell against the volume, for example with volume (0,0,0)-(1,1,1): bbox
        /// (2,0,0)-(3,1,1) gives V_CONFLICT, bbox (0.2,0.2,0.2)-(0.8,0.8,0.8) gives V_INSIDE, and
        /// bbox (0.5,0.5,0.5)-(1.5,1.5,1.5) gives V_UNKNOWN.
        /// </summary>
        public static CLI.CellTestResult TestCell(CLI.BoundingBox volume, CLI.BoundingBox bbox)
        {
            // The comparisons are strict, so a box that only touches a volume face, such as min.X
            // equal to volume max.X, is not a conflict and falls through to the later checks.
            if ((bbox.mMin.X > volume.mMax.X) || (bbox.mMin.Y > volume.mMax.Y) || (bbox.mMin.Z > volume.mMax.Z))
            {
                return CLI.CellTestResult.V_CONFLICT; // we are fully outside
            }
            else if ((bbox.mMax.X < volume.mMin.X) || (bbox.mMax.Y < volume.mMin.Y) || (bbox.mMax.Z < volume.mMin.Z))
            {
                return CLI.CellTestResult.V_CONFLICT; // we are fully outside
            }
            else if ((bbox.mMax.X <= volume.mMax.X) && (bbox.mMax.Y <= volume.mMax.Y) && (bbox.mMax.Z <= volume.mMax.Z) &&
              (bbox.mMin.X >= volume.mMin.X) && (bbox.mMin.Y >= volume.mMin.Y) && (bbox.mMin.Z >= volume.mMin.Z))
            {
                return CLI.CellTestResult.V_INSIDE; // we are fully contained
            }
            else
            {
                return CLI.CellTestResult.V_UNKNOWN; // we are not sure the points are all inside or all outside
            }
        }

        [SetUp]
        public void Setup()
        {
            m_location = new CLI.PoTreeFileSystemLocation(m_locationFilePath);
            m_pointcloud = new CLI.Pointcloud(m_location, "porsche", 10 * 1000 * 1000, 1.0);

            // Freshly allocated for each test and released in TearDown, so a test may fill them
            // without affecting the others.
            m_vertexBuffer_20 = PointQuery.CreatePointBuffer(m_bufferSize_20);
            m_vertexBuffer_10K = PointQuery.CreatePointBuffer(m_bufferSize_10K);
            m_vertexBuffer_1M = PointQuery.CreatePointBuffer(m_bufferSize_1M);
        }

        [TearDown]
        public void TearDown()
        {
            m_pointcloud.Dispose();

            PointQuery.FreePointBuffer(m_vertexBuffer_20);
            PointQuery.FreePointBuffer(m_vertexBuffer_10K);
            PointQuery.FreePointBuffer(m_vertexBuffer_1M);
        }

        [Test]
        public void LocationExists()
        {
            Assert.That(m_location.exists());
        }

        [Test]
        public void FilterPoints()
        {
            var mockPointFilter = new Mock<CLI.IPointFilter>();
            bool firstBox = true;
            // Only the very first cell tested is reported as V_UNKNOWN; every later cell is a
            // conflict, so only that first cell can supply points.
            mockPointFilter.Setup(filter => filter.TestCell(It.IsAny<CLI.BoundingBox>())).Returns(() =>
            {
                if (firstBox)
                {
                    firstBox = false;
                    return CLI.CellTestResult.V_UNKNOWN;
                }
                else
                {
                    return CLI.CellTestResult.V_CONFLICT;
                }
            });
            int counter = 0;
            // The counter keeps rising on every call, so calls 0 to 4 return true and all later
            // ones false, giving exactly five accepted points.
            mockPointFilter.Setup(filter => filter.TestPoint(It.IsAny<CLI.Vector3>())).Returns(() => { return counter++ < 5; });

            var query = m_pointcloud.createPointCloudQuery(mockPointFilter.Object, -1, 0);

            int actualPoints = query.readPoints(m_vertexBuffer_20, m_bufferSize_20);
            // Five is below the 20-point capacity, so the result is bounded by accepted points
            // rather than buffer size.
            Assert.That(actualPoints, Is.EqualTo(5), "actualPoints", "Is.EqualTo(pointsInside)");
            mockPointFilter.Verify(filter => filter.TestCell(It.IsAny<CLI.BoundingBox>()), Times.AtLeastOnce());
            mockPointFilter.Verify(filter => filter.TestPoint(It.IsAny<CLI.Vector3>()), Times.AtLeastOnce());
        }

        [Test]
        public void RootNodeInside()
        {
            var mockPointFilter = new Mock<CLI.IPointFilter>();
            // The assertions require that a root reported inside fills all 20 slots after one
            // TestCell call and with no per-point tests.
            mockPointFilter.Setup(filter => filter.TestCell(It.IsAny<CLI.BoundingBox>())).Returns(CLI.CellTestResult.V_INSIDE);

            var query = m_pointcloud.createPointCloudQuery(mockPointFilter.Object, -1, 0);

            int actualPoints = query.readPoints(m_vertexBuffer_20, m_bufferSize_20);
            Assert.That(actualPoints, Is.EqualTo(m_bufferSize_20), "actualPoints", "Is.EqualTo(m_bufferSize_20)");
            mockPointFilter.Verify(filter => filter.TestCell(It.IsAny<CLI.BoundingBox>()), Times.Once());
            mockPointFilter.Verify(filter => filter.TestPoint(It.IsAny<CLI.Vector3>()), Times.Never());
        }

        [Test]
        public void RootNodeOutside()
        {
            var mockPointFilter = new Mock<CLI.IPointFilter>();
            // A conflicting root must yield zero points and stop after one cell test.
            mockPointFilter.Setup(filter => filter.TestCell(It.IsAny<CLI.BoundingBox>())).Returns(CLI.CellTestResult.V_CONFLICT);

            var query = m_pointcloud.createPointCloudQuery(mockPointFilter.Object, -1, 0);

            int actualPoints = query.readPoints(m_vertexBuffer_20, m_bufferSize_20);
            Assert.That(actualPoints, Is.EqualTo(0), "actualPoints", "Is.EqualTo(0)");
            mockPointFilter.Verify(filter => filter.TestCell(It.IsAny<CLI.BoundingBox>()), Times.Once());
            mockPointFilter.Verify(filter => filter.TestPoint(It.IsAny<CLI.Vector3>()), Times.Never());
        }

        [Test]
        public void QueryRootNodeOnly()
        {
            var mockPointFilter = new Mock<CLI.IPointFilter>();
            mockPointFilter.Setup(filter => filter.TestCell(It.IsAny<CLI.BoundingBox>())).Returns(CLI.CellTestResult.V_UNKNOWN);
            mockPointFilter.Setup(filter => filter.TestPoint(It.IsAny<CLI.Vector3>())).Returns(true);

            // The expected counts of 9363 points and five cell tests come from the dataset; 9363
            // is under the 10K capacity, so the buffer does not limit the result.
            var query = m_pointcloud.createPointCloudQuery(mockPointFilter.Object, 0, 0);
            int actualPoints = query.readPoints(m_vertexBuffer_10K, m_bufferSize_10K);
            Assert.That(actualPoints, Is.EqualTo(9363), "actualPoints", "Is.EqualTo(points_in_first_node)");
            mockPointFilter.Verify(filter => filter.TestCell(It.IsAny<CLI.BoundingBox>()), Times.Exactly(5));
            // With TestPoint always true, every point tested ends up in the buffer, so both counts
            // match.
            mockPointFilter.Verify(filter => filter.TestPoint(It.IsAny<CLI.Vector3>()), Times.Exactly(9363)); // should be post-culled against the query volume
        }

        [Test]
        public void QueryCompleteBounds()
        {
            CLI.Vector3 centre = new CLI.Vector3(-0.8464126500385576, -3.251552722086071, -1.868999981127227);
            // Subtracting the centre shifts the min corner to (0,0,0) and the max to about
            // (6.9285, 6.9285, 6.9285), since for example 6.0821 + 0.8464 ≈ 6.9285.
            CLI.BoundingBox volume = new CLI.BoundingBox(new CLI.Vector3(-0.8464126500385576, -3.251552722086071, -1.868999981127227) - centre, new CLI.Vector3(6.082096777202414, 3.6769567051549004, 5.059509446113744) - centre);

            var mockPointFilter = new Mock<CLI.IPointFilter>();
            // The expectations of one TestCell call and no TestPoint calls hold only if the helper
            // reports the root cell inside this cube.
            mockPointFilter.Setup(filter => filter.TestCell(It.IsAny<CLI.BoundingBox>())).Returns((CLI.BoundingBox bbox) => { return TestCell(volume, bbox); });
            mockPointFilter.Setup(filter => filter.TestPoint(It.IsAny<CLI.Vector3>())).Returns((CLI.Vector3 p) => { return volume.inside(p); });

            var query = m_pointcloud.createPointCloudQuery(mockPointFilter.Object, 1000, 0);

            int actualPoints = query.readPoints(m_vertexBuffer_1M, m_bufferSize_1M);
            Assert.That(actualPoints, Is.EqualTo(m_bufferSize_1M), "actualPoints", "Is.EqualTo(m_bufferSize_1M)");
            mockPointFilter.Verify(filter => filter.TestCell(It.IsAny<CLI.BoundingBox>()), Times.Once());
            mockPointFilter.Verify(filter => filter.TestPoint(It.IsAny<CLI.Vector3>()), Times.Never());
        }

        [Test]
        public void QuerySmallBox()
        {
            // A 0.2-unit box on each side around (1.8, 3.8, 0).
            CLI.BoundingBox volume = new CLI.BoundingBox(new CLI.Vector3(1.7, 3.7, -0.1), new CLI.Vector3(1.9, 3.9, 0.1));

            var mockPointFilter = new Mock<CLI.IPointFilter>();
            // Cells that cross the box edge return V_UNKNOWN, so their points are then checked one
            // by one through TestPoint.
            mockPointFilter.Setup(filter => filter.TestCell(It.IsAny<CLI.BoundingBox>())).Returns((CLI.BoundingBox bbox) => { return TestCell(volume, bbox); });

            mockPointFilter.Setup(filter => filter.TestPoint(It.IsAny<CLI.Vector3>())).Returns((CLI.Vector3 p) =>
            {
                return volume.inside(p);
            });

            var query = m_pointcloud.createPointCloudQuery(mockPointFilter.Object, 1000, 0);

            int actualPoints = query.readPoints(m_vertexBuffer_10K, m_bufferSize_10K);
            // The test expects the small box to hold at least 10K points, so the buffer fills
            // completely.
            Assert.That(actualPoints, Is.EqualTo(m_bufferSize_10K), "actualPoints", "Is.EqualTo(m_bufferSize_10K)");
            mockPointFilter.Verify(filter => filter.TestCell(It.IsAny<CLI.BoundingBox>()), Times.AtLeastOnce());
            mockPointFilter.Verify(filter => filter.TestPoint(It.IsAny<CLI.Vector3>()), Times.AtLeastOnce());
        }
    }
}
