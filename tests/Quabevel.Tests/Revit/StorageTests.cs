/*
 * Checks how point cloud data, panorama camera data and per-view render settings are written to
 * Revit elements or the saved document and read back again. Every test starts from a new add-in
 * and document. AddPointCloud and PlacePanoCam build the elements a test needs inside Modify
 * transactions, and PlacePanoCam needs the id of an existing point cloud, so it runs after
 * AddPointCloud. Values are stored through PointCloudPathStorage, PanoStorage or RenderSettings.
 * Each test then reads them back through a new storage object, or a new RenderSettings for the
 * same view, so nothing comes from the object that wrote them.
 */
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using NUnit.Framework;
using PointStreamRevit;

namespace Quabevel.Tests.Revit
{
    /// <summary>What the add-in keeps in the document: point cloud paths and placements, panorama symbols, view settings.</summary>
    public class StorageTests
    {
        /// <summary>
        /// Replaced by Start before every test, so no test sees elements or handlers left by
        /// another.
        /// </summary>
        private AddIn _addIn;

        [SetUp]
        public void Start() => _addIn = new AddIn();

        /// <summary>
        /// Loads the pano camera family from the assets folder beside the PointStreamApp assembly,
        /// places one instance at the origin and stores pano data tying it to the given point cloud
        /// instance, all in one transaction. The result is assigned inside the callback, so it is
        /// null unless Modify has run the callback before returning.
        /// </summary>
        private FamilyInstance PlacePanoCam(ElementId pointCloudInstanceId)
        {
            FamilyInstance panoCam = null;
            _addIn.Modify("Place pano", () =>
            {
                string family = Path.Combine(Path.GetDirectoryName(typeof(PointStreamApp).Assembly.Location), "assets", Globals.PanoCamFamilySymbolName + ".rfa");
                _addIn.Document.LoadFamilySymbol(family, Globals.PanoCamFamilySymbolName, new PanoFamilyLoadOptions(), out FamilySymbol symbol);
                panoCam = _addIn.Document.Create.NewFamilyInstance(XYZ.Zero, symbol, StructuralType.NonStructural);
                // The instance id is stored as a long, and the retrieval test turns it back with
                // ToElementId before comparing it.
                new PanoStorage().StorePanoData(panoCam, new PanoCamData { Path = "pano-7", PointCloudInstanceId = pointCloudInstanceId.ToLongValue() });
            });
            return panoCam;
        }

        /// <summary>
        /// Creates a point cloud type named "scan" for the PointStreamEngine identifier and one
        /// instance of it at the identity transform.
        /// </summary>
        private PointCloudInstance AddPointCloud()
        {
            PointCloudInstance instance = null;
            _addIn.Modify("Add point cloud", () =>
            {
                var type = PointCloudType.Create(_addIn.Document, PointStreamEngine.EngineIdentifier, "scan");
                instance = PointCloudInstance.Create(_addIn.Document, type.Id, Transform.Identity);
            });
            return instance;
        }

        /// <summary>
        /// A second store replaces the whole record: the transform left out the second time reads
        /// back as null, not as the earlier translation.
        /// </summary>
        [Test]
        public void PointCloudData_IsReadBackFromThePointCloudType_AndReplacedWhenStoredAgain()
        {
            // The data is kept on the type element, not on the instance, so the test fetches the
            // instance's type.
            var type = _addIn.Document.GetElement(AddPointCloud().GetTypeId());
            var transform = Transform.CreateTranslation(new XYZ(1, 2, 3));

            _addIn.Modify("Store", () => new PointCloudPathStorage().StorePointCloudData(type, new PointCloudData { PointCloudPath = "Local|a|b", LocalToReferenceTransform = transform }));
            var data = new PointCloudPathStorage().RetrievePointCloudData(type);

            Assert.That(data.PointCloudPath, Is.EqualTo("Local|a|b"));
            // A translation by (1, 2, 3) gives an origin Z of 3 and leaves BasisX as the unit X
            // axis, so its X is 1.
            Assert.That(data.LocalToReferenceTransform.Origin.Z, Is.EqualTo(3));
            Assert.That(data.LocalToReferenceTransform.BasisX.X, Is.EqualTo(1));

            _addIn.Modify("Store again", () => new PointCloudPathStorage().StorePointCloudData(type, new PointCloudData { PointCloudPath = "Local|a|c" }));
            data = new PointCloudPathStorage().RetrievePointCloudData(type);

            Assert.That((data.PointCloudPath, data.LocalToReferenceTransform), Is.EqualTo(("Local|a|c", (Transform)null)));
        }

        /// <summary>
        /// Only the pano camera carries pano data, so retrieving from the point cloud instance
        /// reports false.
        /// </summary>
        [Test]
        public void PanoCamData_IsReadBackFromThePanoramaSymbol()
        {
            var pointCloud = AddPointCloud();
            var panoCam = PlacePanoCam(pointCloud.Id);

            bool found = new PanoStorage().RetrievePanoData(panoCam, out PanoCamData data);

            Assert.That(found, Is.True);
            Assert.That(data.Path, Is.EqualTo("pano-7"));
            Assert.That(data.PointCloudInstanceId.ToElementId(), Is.EqualTo(pointCloud.Id));
            Assert.That(new PanoStorage().RetrievePanoData(pointCloud, out _), Is.False);
        }

        [Test]
        public void DeletingAPointCloud_DeletesItsPanoramaSymbols()
        {
            var pointCloud = AddPointCloud();
            var panoCam = PlacePanoCam(pointCloud.Id);
            // Registered only after both elements exist and before the deletion, since the updater
            // has to see that deletion to remove the panorama symbol.
            new PanoCamUpdater(new AddInId(System.Guid.NewGuid()), new ElementClassFilter(typeof(PointCloudInstance))).RegisterUpdater(_addIn.Document);

            _addIn.Modify("Delete", () => _addIn.Document.Delete(pointCloud.Id));

            Assert.That(_addIn.Document.GetElement(panoCam.Id), Is.Null);
        }

        /// <summary>
        /// Runs once with Save and once with SaveAs, so both saving paths are covered.
        /// </summary>
        [TestCase(false)]
        [TestCase(true)]
        public void ViewSettings_AreSavedWithTheDocument_AndReadBackPerView(bool saveAs)
        {
            // Hooks the add-in's OnDocumentSaving and OnDocumentSavingAs handlers to the host's
            // events. The test relies on a save raising one of them for the settings to reach the
            // document.
            var events = _addIn.Host.UIControlledApplication.ControlledApplication;
            events.DocumentSaving += _addIn.Handler<DocumentSavingEventArgs>("OnDocumentSaving");
            events.DocumentSavingAs += _addIn.Handler<DocumentSavingAsEventArgs>("OnDocumentSavingAs");
            View view = _addIn.Document.ActiveView;
            // The settings are registered in DocumentData under the view's id, which is how they
            // are found per view.
            var settings = _addIn.DocumentData.m_renderSettings[view.Id] = new RenderSettings(view);
            settings.Hidden = true;
            settings.RenderMode = CLI.RenderMode.Scan;
            settings.SetPointCloudProperties("scan", new PointCloudProperties { PrettyName = "scan", Visible = false, UniformColor = 0xFF00FF00 });

            Assert.That(saveAs ? _addIn.Host.SaveAs(_addIn.Document, "project.rvt") : _addIn.Host.Save(_addIn.Document), Is.True);
            // A new RenderSettings for the same view, filled by Deserialize, shows what the save
            // wrote rather than what is held in memory.
            var reread = new RenderSettings(view);
            reread.Deserialize();

            Assert.That(reread.Hidden, Is.True);
            Assert.That(reread.RenderMode, Is.EqualTo(CLI.RenderMode.Scan));
            Assert.That(reread.GetPointCloudProperties("scan").Visible, Is.False);
            Assert.That(reread.GetPointCloudProperties("scan").UniformColor, Is.EqualTo(0xFF00FF00));
        }
    }
}
