using System.Collections.Generic;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.PointClouds;
using Autodesk.Revit.UI;
using Moq;
using PointStreamRevit;
using RevitStandIn;
using UIComponents;
using UIComponents.ProjectSources;

namespace Quabevel.Tests.Revit
{
    /// <summary>
    /// The add-in's state as PointStreamApp.OnStartup leaves it, without the ribbon (its images need WPF, which does not
    /// run here): the engine registered, no licence checked yet, a project open in the stand-in host.
    /// </summary>
    internal class AddIn
    {
        public readonly RevitHost Host = new RevitHost("2026");
        public readonly PointStreamApp App = new PointStreamApp();
        public readonly PointStreamEngine Engine = new PointStreamEngine();
        public readonly Document Document;

        public AddIn()
        {
            // Each AddIn replaces the static Instance, so only the newest AddIn is the one reached
            // through it.
            PointStreamApp.Instance = App;
            App.m_docData = new Dictionary<Document, DocumentData>();
            App.m_renderSettingsViewModel = new RenderSettingsViewModel();
            SetPrivate("m_pointStreamEngine", Engine);
            SetPrivate("m_licensedProduct", new LicensedProduct(null, new List<RibbonPanel>()));
            SetPrivate("m_viewEvents", new ViewEvents());
            PointCloudEngineRegistry.RegisterPointCloudEngine(PointStreamEngine.EngineIdentifier, Engine, false);
            PointStreamAccess.PointStreamAccessApiSupport = PointStreamAccessApiSupport.None;
            PointStreamAccess.PointStreamAccessMaxLevel = -1;
            Document = Host.NewDocument();
        }

        /// <summary>
        /// The first read creates and stores the entry, so this never throws and later reads return
        /// the same object.
        /// </summary>
        public DocumentData DocumentData => App.m_docData.TryGetValue(Document, out var data) ? data : App.m_docData[Document] = new DocumentData();

        /// <summary>The add-in's handler of that name, to subscribe to a host event as OnStartup subscribes it.</summary>
        public System.EventHandler<T> Handler<T>(string name) =>
            (System.EventHandler<T>)System.Delegate.CreateDelegate(typeof(System.EventHandler<T>), App, name);

        /// <summary>
        /// GetField gives null for a renamed or missing field, and SetValue then throws a
        /// NullReferenceException, so renaming these fields in PointStreamApp breaks every test.
        /// </summary>
        private void SetPrivate(string field, object value) =>
            typeof(PointStreamApp).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(App, value);

        /// <summary>A source whose models are the Potree 2.0 cloud in folder.</summary>
        public static ProjectSource Source(string folder)
        {
            // With CallBase, every member not set up below runs ProjectSource's own code; only the
            // type, the model id and the location are faked.
            var source = new Mock<ProjectSource> { CallBase = true };
            source.Setup(s => s.TypeId).Returns("Local");
            source.Setup(s => s.ConstructModelId(It.IsAny<PointCloudModel>())).Returns(folder);
            source.Setup(s => s.GetLocationObject(It.IsAny<PointCloudModel>())).Returns(new CLI.PoTree2FileSystemLocation(folder));
            // Identifier, the model id and the location all give the folder, so the cloud is named
            // the same way throughout.
            typeof(ProjectSource).GetProperty(nameof(ProjectSource.Identifier)).SetValue(source.Object, folder);
            return source.Object;
        }

        /// <summary>
        /// The document is edited only inside a transaction, as Revit requires. If change throws,
        /// the transaction is disposed without Commit.
        /// </summary>
        public void Modify(string name, System.Action change)
        {
            using var transaction = new Transaction(Document, name);
            transaction.Start();
            change();
            transaction.Commit();
        }
    }
}
