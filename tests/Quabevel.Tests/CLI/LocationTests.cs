using System;
using System.IO;
using System.Linq;
using System.Threading;
using CLI;
using Moq;
using NUnit.Framework;

namespace Quabevel.Tests.CliEngine
{
    /// <summary>Locations and metadata over HTTP, from a folder served on 127.0.0.1: tiny (Potree 2.0), v1 (cloud.js), ept (ept.json), empty.</summary>
    public class LocationTests
    {
        private static string _root;
        private static LocalFileServer _server;

        [OneTimeSetUp]
        public static void Serve()
        {
            _root = Path.Combine(Path.GetTempPath(), "served-" + Guid.NewGuid().ToString("N"));
            PotreeTestData.Write(Path.Combine(_root, "tiny"));
            Directory.CreateDirectory(Path.Combine(_root, "v1"));
            File.WriteAllText(Path.Combine(_root, "v1", "cloud.js"),
                @"{ ""version"": ""1.7"", ""octreeDir"": ""data"", ""points"": 1234, ""spacing"": 1.5, ""scale"": 0.001,
                    ""boundingBox"": { ""lx"": 1, ""ly"": 2, ""lz"": 3, ""ux"": 11, ""uy"": 12, ""uz"": 13 } }");
            Directory.CreateDirectory(Path.Combine(_root, "ept"));
            File.WriteAllText(Path.Combine(_root, "ept", "ept.json"),
                @"{ ""points"": 99, ""dataType"": ""laszip"", ""bounds"": [0, 0, 0, 16, 16, 16], ""boundsConforming"": [1, 2, 3, 14, 15, 6] }");
            Directory.CreateDirectory(Path.Combine(_root, "empty"));
            _server = new LocalFileServer(_root);
        }

        [OneTimeTearDown]
        public static void Stop()
        {
            _server.Dispose();
            Directory.Delete(_root, true);
        }

        [TestCase("https://host/a/cloud.js", LocationType.PotreeV1, "https://host/a")]
        [TestCase("https://host/a/ept.json", LocationType.EntwineHttps, "https://host/a")]
        [TestCase("http://host/a/METADATA.JSON", LocationType.PotreeV2, "http://host/a")]
        [TestCase("https://host/a/octree.bin/", LocationType.PotreeV2, "https://host/a")]
        [TestCase("{server}tiny/", LocationType.PotreeV2, "{server}tiny")]
        [TestCase("{server}v1", LocationType.PotreeV1, "{server}v1")]
        [TestCase("{server}ept", LocationType.EntwineHttps, "{server}ept")]
        [TestCase("{server}empty", LocationType.PotreeV2, "{server}empty")]
        public void DetectLocationTypeByUrl_TellsTheKindByFileNameOrByProbingTheFolder(string url, LocationType type, string location)
        {
            var detected = LocationHelper.detectLocationTypeByUrl(url.Replace("{server}", _server.Url));
            Assert.That(detected, Is.EqualTo(Tuple.Create(type, location.Replace("{server}", _server.Url))));
        }

        [TestCase("ftp://host/a/cloud.js")]
        [TestCase("host/a")]
        [TestCase("")]
        public void DetectLocationTypeByUrl_RecognisesNoOtherThanHttpUrls(string url)
        {
            Assert.That(LocationHelper.detectLocationTypeByUrl(url), Is.Null);
        }

        [Test]
        public void MetaData_IsReadFromPotree2Potree1AndEntwineFiles()
        {
            PoTreeMetaData v2 = new PoTree2HttpsLocation(_server.Url + "tiny", null).FetchMetaDataAsync(CancellationToken.None).Result;
            Assert.That((v2.Name, v2.Points, v2.Offset, v2.BoundingBox.sizes()), Is.EqualTo(("tiny", 12UL, PotreeTestData.Min, new Vector3(8, 8, 8))));

            PoTreeMetaData v1 = new PoTree1HttpsLocation(_server.Url + "v1", null).FetchMetaData(CancellationToken.None);
            Assert.That((v1.Name, v1.Points, v1.Offset, v1.BoundingBox.sizes()), Is.EqualTo(("v1", 1234UL, new Vector3(1, 2, 3), new Vector3(10, 10, 10))));

            EntwineMetaData ept = new EntwineHttpsLocation(_server.Url + "ept").FetchMetaData();
            Assert.That(ept.BoundsConforming, Is.EqualTo(new BoundingBox(new Vector3(1, 2, 3), new Vector3(14, 15, 6))));

            Assert.Throws<AggregateException>(() => new PoTree2HttpsLocation(_server.Url + "empty", null).FetchMetaDataAsync(CancellationToken.None).Wait());
        }

        [Test]
        public void Potree2Cloud_IsReadOverHttp()
        {
            var location = new PoTree2HttpsLocation(_server.Url + "tiny", null);
            Assert.That(location.exists() && !new PoTree2HttpsLocation(_server.Url + "empty", null).exists());
            using var pointcloud = new Pointcloud(location, "tiny", 1000, 1.0);
            var filter = new Mock<IPointFilter>();
            filter.Setup(f => f.TestCell(It.IsAny<BoundingBox>())).Returns(CellTestResult.V_INSIDE);
            IntPtr buffer = TestHelper.PointQuery.CreatePointBuffer(20);
            try
            {
                int count = pointcloud.createPointCloudQuery(filter.Object, -1, 0).readPoints(buffer, 20);

                var all = PotreeTestData.Nodes.SelectMany(n => n.Points).ToArray();
                Assert.That(count, Is.EqualTo(all.Length));
                Assert.That(PotreeTestData.ReadBuffer(buffer, count).Select((r, i) => (r.position - all[i]).Length()), Is.All.LessThan(1e-4));
                Assert.That(pointcloud.referencePosition(), Is.EqualTo(PotreeTestData.Min));
            }
            finally
            {
                TestHelper.PointQuery.FreePointBuffer(buffer);
            }
        }
    }
}
