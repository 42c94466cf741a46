using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CLI;
using CLI.NavVis.Ivion;
using NUnit.Framework;

namespace Quabevel.Tests.CliEngine
{
    /// <summary>The IVION stand-in serves the folder QUABEVEL_IVION_DIR names.</summary>
    public class NavVisTests
    {
        private const string Url = "https://ivion.example.com";
        private string _folder;

        [SetUp]
        public void WriteInstance()
        {
            _folder = Path.Combine(Path.GetTempPath(), "ivion-" + Guid.NewGuid().ToString("N"));
            string site = Path.Combine(_folder, "7");
            PotreeTestData.Write(Path.Combine(site, "scan"));
            File.WriteAllText(Path.Combine(_folder, "sites.json"), @"[{ ""Id"": 7, ""Name"": ""Office"" }]");
            File.WriteAllText(Path.Combine(site, "datasets.json"), @"[{ ""Id"": 70, ""Name"": ""scan"", ""Title"": ""Scan 1"", ""PointCloudType"": ""POTREE2"",
                ""BoundingBox"": { ""mMin"": { ""X"": 10, ""Y"": 20, ""Z"": 30 }, ""mMax"": { ""X"": 18, ""Y"": 28, ""Z"": 38 } },
                ""ReferenceSystemId"": 3, ""SiteModelEntityIds"": [71], ""LocalToSite"": [1, 0, 0, 5, 0, 1, 0, 6, 0, 0, 1, 7, 0, 0, 0, 1] }]");
            File.WriteAllText(Path.Combine(site, "sitemodel.json"), @"[{ ""Id"": 71, ""Type"": ""floor"", ""Name"": ""1"" }]");
            File.WriteAllText(Path.Combine(site, "images.json"), @"[
                { ""Id"": 1, ""DatasetId"": 70, ""FilePath"": ""pano/1.json"", ""DatasetLocation"": { ""X"": 0, ""Y"": 0, ""Z"": 0 } },
                { ""Id"": 2, ""DatasetId"": 70, ""FilePath"": ""pano/2.json"", ""DatasetLocation"": { ""X"": 0.5, ""Y"": 0, ""Z"": 0 } },
                { ""Id"": 3, ""DatasetId"": 99, ""FilePath"": ""pano/3.json"", ""DatasetLocation"": { ""X"": 9, ""Y"": 0, ""Z"": 0 } }]");
            Environment.SetEnvironmentVariable(IvionApi.FolderVariable, _folder);
        }

        [TearDown]
        public void DeleteInstance()
        {
            Environment.SetEnvironmentVariable(IvionApi.FolderVariable, null);
            Directory.Delete(_folder, true);
        }

        [Test]
        public void ListsWhatItsFolderHolds()
        {
            var api = new IvionApi(Url);
            var filter = new ImageFilter(new List<ulong> { 70 });
            filter.addSpacing(1);

            Assert.That(IvionApi.validateInstanceUrl(Url), Is.EqualTo(ValidateInstanceUrlResult.Success));
            Assert.That(api.loginBrowser("Quabevel RenderApp", 30) && api.isPublicAccessible(), Is.True);
            Assert.That(api.listSites().Select(s => (s.Id, s.Name)), Is.EqualTo(new[] { (7UL, "Office") }));
            Dataset dataset = api.listDatasets(7).Single();
            Assert.That((dataset.Title, dataset.BoundingBox.mMax.Z, dataset.SiteModelEntityIds.Single()), Is.EqualTo(("Scan 1", 38.0, 71UL)));
            Assert.That(api.getSiteModel(7).Single().Type, Is.EqualTo("floor"));
            Assert.That(api.localToSiteTrafo(7, 3).m13, Is.EqualTo(6));
            Assert.That(api.localToGlobalTrafo(7, 3), Is.EqualTo(Matrix44.Identity));
            // Image 2 is within the spacing of image 1, image 3 is of another dataset.
            Assert.That(api.listImages(7, filter).Select(i => (i.Id, i.FilePath)), Is.EqualTo(new[] { (1UL, Path.Combine(_folder, "7", "pano/1.json")) }));
        }

        [Test]
        public void HandsOutLocationsPointcloudOpens()
        {
            var api = new IvionApi(Url);
            var location = new PoTree2NavVisLocation(api, 7, "scan");

            Assert.That(location.metaData().Points, Is.EqualTo((ulong)PotreeTestData.PointCount));
            using (var cloud = new Pointcloud(api.httpsLocation(7, "scan"), "scan", 1000, 1.0))
                Assert.That(cloud.referencePosition(), Is.EqualTo(PotreeTestData.Min));
            Assert.That(api.hasVisibilityOctree(7, "scan"), Is.False);
        }

        [Test]
        public void WithoutAFolderNoInstanceAnswers()
        {
            Environment.SetEnvironmentVariable(IvionApi.FolderVariable, null);
            var api = new IvionApi(Url);

            Assert.That(IvionApi.validateInstanceUrl(Url), Is.EqualTo(ValidateInstanceUrlResult.NotAnIvionInstance));
            Assert.That(api.isPublicAccessible() || api.loginBrowser("Quabevel RenderApp", 30) || api.isLoginAuthorized(), Is.False);
            Assert.That(api.listSites(), Is.Empty);
            Assert.Throws<InvalidOperationException>(() => new PoTree2NavVisLocation(api, 7, "scan"));
        }
    }
}
