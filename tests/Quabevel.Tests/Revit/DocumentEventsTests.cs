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
        /// <summary>A project whose 3D view, activated with OnViewActivated subscribed, shows a Quabevel point cloud.</summary>
        private static (AddIn, View3D) ProjectShowingACloud()
        {
            var addIn = new AddIn();
            // OnViewActivated must be subscribed before ActivateView, or the activation that sets
            // up the view's renderer goes unseen.
            addIn.Host.UIControlledApplication.ViewActivated += addIn.Handler<ViewActivatedEventArgs>("OnViewActivated");
            // A point cloud type of the add-in's engine, plus one instance at the identity
            // transform, is what makes the project show a Quabevel cloud.
            addIn.Modify("Add point cloud", () =>
                PointCloudInstance.Create(addIn.Document, PointCloudType.Create(addIn.Document, PointStreamEngine.EngineIdentifier, "scan").Id, Transform.Identity));
            View3D view = new FilteredElementCollector(addIn.Document).OfClass(typeof(View3D)).Cast<View3D>().First();
            addIn.Host.ActivateView(view);
            return (addIn, view);
        }

        [Test]
        public void PrintingAViewThatShowsAQuabevelCloud_AsksFirst_NoCancels()
        {
            var (addIn, view) = ProjectShowingACloud();
            addIn.Host.UIControlledApplication.ControlledApplication.DocumentPrinting += addIn.Handler<DocumentPrintingEventArgs>("OnDocumentPrinting");
            addIn.Host.AnswerDialog(TaskDialogResult.No);

            // Answering No cancels the print, after exactly one dialog.
            Assert.That(addIn.Host.Print(addIn.Document, new List<ElementId> { view.Id }), Is.False);
            Assert.That(addIn.Host.ShownDialogs.Single().MainInstruction, Is.EqualTo("Would you like to proceed with printing?"));
        }

        [Test]
        public void ExportingAPdfOfAProjectThatShowsAQuabevelCloud_AsksFirst_NoCancels()
        {
            var (addIn, _) = ProjectShowingACloud();
            // Both export handlers are subscribed, as in the Yes test, where OnFileExported has to
            // undo what OnFileExporting set.
            addIn.Host.UIControlledApplication.ControlledApplication.FileExporting += addIn.Handler<FileExportingEventArgs>("OnFileExporting");
            addIn.Host.UIControlledApplication.ControlledApplication.FileExported += addIn.Handler<FileExportedEventArgs>("OnFileExported");
            addIn.Host.AnswerDialog(TaskDialogResult.No);

            Assert.That(addIn.Host.Export(addIn.Document, ImportExportFileFormat.PDF), Is.False);
            Assert.That(addIn.Host.ShownDialogs.Single().MainInstruction, Is.EqualTo("Would you like to proceed with exporting?"));
        }

        [Test]
        public void ExportingAPdfOfAProjectThatShowsAQuabevelCloud_Yes_ReloadsSynchronouslyAtTheChosenQualityUntilExported()
        {
            var (addIn, view) = ProjectShowingACloud();
            var events = addIn.Host.UIControlledApplication.ControlledApplication;
            events.FileExporting += addIn.Handler<FileExportingEventArgs>("OnFileExporting");
            events.FileExported += addIn.Handler<FileExportedEventArgs>("OnFileExported");
            RevitRenderServer server = addIn.DocumentData.m_viewRendererCollection.m_viewRendererDict[view.Id].m_revitRenderServer;
            (bool, float) whileExporting = default;
            // Subscribed after the add-in's handler, so, with handlers called in subscription
            // order, it records the renderer's state as that handler left it during the export.
            events.FileExporting += (_, _) => whileExporting = (server.SyncReload, server.m_renderSettings.DpiScale);
            // A 300 DPI setting gives a scale of 300 / 96 = 3.125 while exporting; after
            // FileExported the server is back to asynchronous reloads at scale 1.
            addIn.Host.SetActivePDFExportSettings(addIn.Document, PDFExportQualityType.DPI300);
            addIn.Host.AnswerDialog(TaskDialogResult.Yes);

            Assert.That(addIn.Host.Export(addIn.Document, ImportExportFileFormat.PDF), Is.True);
            Assert.That(whileExporting, Is.EqualTo((true, 300 / 96.0f)));
            Assert.That((server.SyncReload, server.m_renderSettings.DpiScale), Is.EqualTo((false, 1.0f)));
        }

        [Test]
        public void ClosingAView_StopsAndDropsItsRenderer()
        {
            var addIn = new AddIn();
            // As in Revit, OnStartup subscribes before the project's first view opens: ViewEvents pairs each activated view with its new frame.
            addIn.Host.CloseDocument(addIn.Document);
            // Subscribing before OpenDocument lets the handler see the project's first view open
            // together with its frame.
            addIn.Host.UIControlledApplication.ViewActivated += addIn.Handler<ViewActivatedEventArgs>("OnViewActivated");
            addIn.Host.OpenDocument(addIn.Document);
            View3D view = new FilteredElementCollector(addIn.Document).OfClass(typeof(View3D)).Cast<View3D>().First();
            addIn.Host.ActivateView(view);
            var renderers = addIn.DocumentData.m_viewRendererCollection.m_viewRendererDict;
            Assert.That(renderers.ContainsKey(view.Id), Is.True);

            addIn.Host.CloseView(view);
            // The renderer is checked only after the host runs its pending external events.
            addIn.Host.RunExternalEvents();

            Assert.That(renderers.ContainsKey(view.Id), Is.False);
            // Whichever view is active after the close still has its renderer, so only the closed
            // view's entry is removed.
            Assert.That(renderers.ContainsKey(addIn.Document.ActiveView.Id), Is.True);
        }
    }
}
