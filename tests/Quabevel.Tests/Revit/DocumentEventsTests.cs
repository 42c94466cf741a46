using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using NUnit.Framework;
using PointStreamRevit;

namespace Quabevel.Tests.Revit
{
    /// <summary>The add-in's handlers of Revit's document and view events, subscribed as OnStartup subscribes them.</summary>
    public class DocumentEventsTests
    {
        [Test]
        public void PrintingAViewThatShowsAQuabevelCloud_AsksFirst_NoCancels()
        {
            var addIn = new AddIn();
            addIn.Host.UIControlledApplication.ViewActivated += Handler<ViewActivatedEventArgs>(addIn, "OnViewActivated");
            addIn.Host.UIControlledApplication.ControlledApplication.DocumentPrinting += Handler<DocumentPrintingEventArgs>(addIn, "OnDocumentPrinting");
            addIn.Modify("Add point cloud", () =>
                PointCloudInstance.Create(addIn.Document, PointCloudType.Create(addIn.Document, PointStreamEngine.EngineIdentifier, "scan").Id, Transform.Identity));
            View3D view = new FilteredElementCollector(addIn.Document).OfClass(typeof(View3D)).Cast<View3D>().First();
            addIn.Host.ActivateView(view);
            addIn.Host.AnswerDialog(TaskDialogResult.No);

            Assert.That(addIn.Host.Print(addIn.Document, new List<ElementId> { view.Id }), Is.False);
            Assert.That(addIn.Host.ShownDialogs.Single().MainInstruction, Is.EqualTo("Would you like to proceed with printing?"));
        }

        private static EventHandler<T> Handler<T>(AddIn addIn, string name) =>
            (EventHandler<T>)Delegate.CreateDelegate(typeof(EventHandler<T>), addIn.App, name);
    }
}
