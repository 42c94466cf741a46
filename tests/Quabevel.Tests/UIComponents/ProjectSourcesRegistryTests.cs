/*
 * Checks the static side of the source registry and the Local source. It covers creating sources
 * from stored type ids, the JSON round trip of a Local config, and the path string that joins a
 * source and a cloud. It also covers parsing a user-at-URL identifier and which folders the Local
 * source accepts as clouds.
 */
using System;
using System.IO;
using NUnit.Framework;
using UIComponents;
using UIComponents.ProjectSources;
using UIComponents.ProjectSources.Local;
using UIComponents.ProjectSources.NavVis;

namespace Quabevel.Tests.UIComponentsTests
{
    // The registry's own instance (sources.json, transient sources) and the NavVis and Http sources build ProjectFolderModels,
    // whose constructor needs WPF (BindingOperations) at run time: what runs here are its static parts and the Local source.
    public class ProjectSourcesRegistryTests
    {
        [Test]
        public void CreateByConfigType_MakesTheStoredTypes_AndRefusesOthers()
        {
            Assert.That(ProjectSourcesManager.CreateByConfigType("Local"), Is.InstanceOf<ProjectSourceLocal>());
            Assert.That(ProjectSourcesManager.CreateByConfigType("PointSharePlus").TypeId, Is.EqualTo("PointSharePlus"));
            // A type id that cannot be created from storage throws instead of giving null.
            Assert.Throws<InvalidOperationException>(() => ProjectSourcesManager.CreateByConfigType("Http"));
        }

        [Test]
        public void LocalConfig_WrittenAndReadBack_GivesTheSameSource()
        {
            var source = new ProjectSourceLocal();
            // The second argument sets CanAdd, which the read-back source reports as true.
            source.UpdateConfig("/data/clouds", true);

            var read = ProjectSourcesManager.CreateByConfigType(source.TypeId);
            Assert.That(read.DeserializeConfigFromJson(source.SerializeConfigToJson()), Is.True);
            Assert.That(read.Identifier, Is.EqualTo("/data/clouds"));
            Assert.That(read.CanAdd, Is.True);
            // A trailing separator on the path still matches the source.
            Assert.That(read.IsMatchingSource("/data/clouds/"), Is.True);
        }

        [Test]
        public void ConstructPath_IsSplitBackByDecomposePath()
        {
            var source = new ProjectSourceLocal();
            // The source id itself contains '|', the separator of the combined path.
            source.UpdateConfig("C:\\Clouds|A", false);
            var path = ProjectSourcesManager.ConstructPath(new PointCloudModel { Location = "C:\\Clouds|A\\Scan 1" }, source);

            ProjectSourcesManager.DecomposePath(path, out var typeId, out var sourceId, out var modelId);
            Assert.That(path, Does.StartWith("Local|"));
            // Splitting still returns the whole source id and model id, although both contain '|'.
            Assert.That((typeId, sourceId, modelId), Is.EqualTo(("Local", "C:\\Clouds|A", "C:\\Clouds|A\\Scan 1")));
            // A bare type id with no further parts throws.
            Assert.That(() => ProjectSourcesManager.DecomposePath("Local", out _, out _, out _), Throws.Exception);
        }

        [Test]
        public void NavVisIdentifier_SplitsTheUserAtTheLastAt()
        {
            // The user part itself contains '@', so the split is at the last '@' and the URL is
            // whatever follows it.
            var config = ProjectSourceNavVis.ConfigFromIdentifier("jane@example.com@https://ivion.example.com");
            Assert.That(config.URL, Is.EqualTo("https://ivion.example.com"));
            Assert.That(config.IsPublic, Is.False);
            // A "(Public)" user marks the config as public.
            Assert.That(ProjectSourceNavVis.ConfigFromIdentifier("(Public)@https://ivion.example.com").IsPublic, Is.True);
            // With no '@' at all there is no config.
            Assert.That(ProjectSourceNavVis.ConfigFromIdentifier("https://ivion.example.com"), Is.Null);
        }

        [Test]
        public void LocalSource_TakesOnlyCompletePotreeFolders()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                var source = new ProjectSourceLocal();
                source.UpdateConfig(dir, false);
                PotreeFolder.Write(Path.Combine(dir, "scan"), "scan");
                Directory.CreateDirectory(Path.Combine(dir, "empty"));

                // Only the folder that holds a full Potree cloud counts as available; an empty
                // folder does not.
                Assert.That(source.CheckModelAvailable(new PointCloudModel { Location = Path.Combine(dir, "scan") }), Is.True);
                Assert.That(source.CheckModelAvailable(new PointCloudModel { Location = Path.Combine(dir, "empty") }), Is.False);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
