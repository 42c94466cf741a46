using System.Linq;
using Autodesk.Revit.DB;
using NUnit.Framework;
using PointStreamRevit;

namespace Quabevel.Tests.Revit
{
    /// <summary>Picking points on the point cloud of the active view (Measure Points, Measure Plane).</summary>
    public class PickHelperTests
    {
        private AddIn _addIn;

        [SetUp]
        public void Start() => _addIn = new AddIn();

        private PickResult<XYZ> Pick() => PickHelper.PickPoint(_addIn.Host.UIApplication.ActiveUIDocument, "Pick point");

        [Test]
        public void Escape_CancelsThePick_AndRemovesTheTemporarySketchPlane()
        {
            _addIn.Host.AnswerEscape();

            var result = Pick();

            Assert.That(result.Cancelled, Is.True);
            Assert.That(result.CanRetry, Is.False);
            // PickHelper's temporary sketch plane must be removed after a cancel, leaving no
            // SketchPlane in the document.
            Assert.That(new FilteredElementCollector(_addIn.Document).OfClass(typeof(SketchPlane)).ToElements(), Is.Empty);
        }

        [Test]
        public void PickInAViewWithoutRenderer_FailsWithoutRetry()
        {
            _addIn.Host.AnswerPick(new XYZ(1, 2, 0));
            Assert.That(Pick().Reason, Is.EqualTo(PickFailureReason.NoDocumentData));

            _addIn.Host.AnswerPick(new XYZ(1, 2, 0));
            // Reading DocumentData creates the document's entry, so the second pick gets past that
            // check and instead fails because the view has no renderer.
            _ = _addIn.DocumentData;
            var result = Pick();

            Assert.That(result.Failed, Is.True);
            Assert.That(result.Reason, Is.EqualTo(PickFailureReason.NoRenderer));
            Assert.That(result.CanRetry, Is.False);
        }
    }
}
