using System;
using System.Collections.Generic;
using System.IO;
using CLI;
using CLI.PointSharePlus;
using NUnit.Framework;

namespace Quabevel.Tests.CliEngine
{
    /// <summary>The PointShare Plus stand-in serves the folder QUABEVEL_PSP_DIR names.</summary>
    public class PSPTests
    {
        private const string Server = "https://psp.example.com/psp";
        private string _folder;

        [SetUp]
        public void WriteServer()
        {
            _folder = Path.Combine(Path.GetTempPath(), "psp-" + Guid.NewGuid().ToString("N"));
            PotreeTestData.Write(Path.Combine(_folder, "p1", "d1"));
            File.WriteAllText(Path.Combine(_folder, "organizations.json"), @"[{ ""Id"": ""o1"", ""Name"": ""Org"" }]");
            File.WriteAllText(Path.Combine(_folder, "teams.json"), @"[{ ""Id"": ""t1"", ""Name"": ""Team"", ""OrgId"": ""o1"" }, { ""Id"": ""t2"", ""Name"": ""Other"", ""OrgId"": ""o2"" }]");
            File.WriteAllText(Path.Combine(_folder, "projects.json"), @"[{ ""Id"": ""p1"", ""Name"": ""Project"", ""OrgId"": ""o1"", ""TeamId"": ""t1"" }]");
            File.WriteAllText(Path.Combine(_folder, "datasets.json"), @"[{ ""Id"": ""d1"", ""Name"": ""Scan"", ""ProjectId"": ""p1"", ""CreatedDate"": ""2024-05-01T00:00:00"",
                ""NumberOfPoints"": 13, ""Status"": ""Final"", ""State"": ""PROCESSED"" }]");
            File.WriteAllText(Path.Combine(_folder, "p1", "d1.json"), @"{ ""boundsConforming"": [10, 20, 30, 18, 28, 38] }");
            Environment.SetEnvironmentVariable(PSPRemoteApi.FolderVariable, _folder);
        }

        [TearDown]
        public void DeleteServer()
        {
            Environment.SetEnvironmentVariable(PSPRemoteApi.FolderVariable, null);
            Directory.Delete(_folder, true);
        }

        [Test]
        public void ListsWhatItsFolderHoldsAndHandsOutLocationsPointcloudOpens()
        {
            var api = new PSPRemoteApi(Server);
            RequestError error = RequestError.Unknown;
            var organizations = new List<Organization>();
            var teams = new List<Team>();
            var projects = new List<Project>();
            var datasets = new List<Dataset>();
            string json = null;

            Assert.That(api.login("user@example.com", "secret", ref error), Is.True);
            Assert.That(api.listOrganizations(organizations), Is.EqualTo(RequestResult.Success));
            Assert.That(api.listTeams("o1", teams), Is.EqualTo(RequestResult.Success));
            Assert.That(api.listProjects("o1", "t1", projects), Is.EqualTo(RequestResult.Success));
            Assert.That(api.listDatasets("p1", datasets), Is.EqualTo(RequestResult.Success));
            Assert.That(api.getMetadataJson("p1", "d1", ref json), Is.EqualTo(RequestResult.Success));
            Assert.That((organizations[0].Name, teams.Count, teams[0].Name, projects[0].OrgId), Is.EqualTo(("Org", 1, "Team", "o1")));
            Assert.That((datasets[0].Name, datasets[0].NumberOfPoints, datasets[0].Status, datasets[0].State, datasets[0].CreatedDate),
                        Is.EqualTo(("Scan", 13L, Status.Final, State.PROCESSED, new DateTime(2024, 5, 1))));
            Assert.That(json, Does.Contain("boundsConforming"));
            using (var cloud = new Pointcloud(api.httpLocation("p1", "d1"), "Scan", 1000, 1.0))
                Assert.That(cloud.referencePosition(), Is.EqualTo(PotreeTestData.Min));
        }

        [Test]
        public void WithoutAFolderEveryRequestFails()
        {
            Environment.SetEnvironmentVariable(PSPRemoteApi.FolderVariable, null);
            var api = new PSPRemoteApi(Server);
            RequestError error = RequestError.None;
            string json = null;

            Assert.That(api.login("user@example.com", "secret", ref error), Is.False);
            Assert.That(error, Is.Not.EqualTo(RequestError.None));
            Assert.That(api.listOrganizations(new List<Organization>()), Is.EqualTo(RequestResult.ConnectionError));
            Assert.That(api.listDatasets("p1", new List<Dataset>()), Is.EqualTo(RequestResult.ConnectionError));
            Assert.That(api.getMetadataJson("p1", "d1", ref json), Is.EqualTo(RequestResult.ConnectionError));
            Assert.That(api.httpLocation("p1", "d1"), Is.Null);
        }
    }
}
