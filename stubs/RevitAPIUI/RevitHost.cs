// Stands in for Revit itself, the host around the Revit API: the actions Revit and its user take that an add-in does not
// call (loading add-ins, opening documents and views, pressing ribbon buttons, running queued external events, answering
// picks and dialogs, modelling elements, choosing the PDF export quality, printing, exporting, saving, closing views). For
// the host example and tests; not part of the Revit API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.PointClouds;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using UIFramework;

namespace RevitStandIn
{
    /// <summary>
    /// Plays Revit for one session. Documents are plain objects: a document made with CreateDocument and filled through the
    /// API plays a saved project until OpenDocument opens it; a closed document can be opened again.
    /// </summary>
    public class RevitHost
    {
        private class OpenView
        {
            public View View;
            public UIView UIView;
            public MFCMDIChildFrameControl Frame;
        }

        private static readonly object EscapeAnswer = new();

        private readonly List<IExternalApplication> m_applications = new();
        private readonly List<Document> m_documents = new();
        private readonly Dictionary<Document, UIDocument> m_uiDocuments = new();
        private readonly List<OpenView> m_openViews = new();
        private readonly MainWindow m_mainWindow = new();
        private readonly Queue<object> m_pickAnswers = new();
        private readonly Queue<TaskDialogResult> m_dialogAnswers = new();
        private Document m_activeDocument;

        public RevitHost(string versionNumber)
        {
            Application = new Application(versionNumber);
            UIApplication = new UIApplication(this, Application);
            UIControlledApplication = new UIControlledApplication(UIApplication);
            Current = this;
        }

        /// <summary>The host that runs now (the last one made).</summary>
        public static RevitHost Current { get; private set; }

        public Application Application { get; }
        public UIApplication UIApplication { get; }
        public UIControlledApplication UIControlledApplication { get; }

        /// <summary>The rectangle each view window gets when it opens.</summary>
        public Rectangle ViewWindowRectangle { get; set; } = new Rectangle(0, 0, 1280, 720);

        /// <summary>How often an add-in asked for views to be redrawn.</summary>
        public int RedrawCount { get; internal set; }

        /// <summary>The message the last command that ran left.</summary>
        public string LastMessage { get; private set; }

        /// <summary>The task dialogs shown so far.</summary>
        public IList<TaskDialog> ShownDialogs { get; } = new List<TaskDialog>();

        internal UIDocument ActiveUIDocument => m_activeDocument == null ? null : m_uiDocuments[m_activeDocument];

        // --- add-ins ---

        /// <summary>Loads an external application as its .addin manifest names it and calls its OnStartup.</summary>
        public Result LoadApplication(string assemblyPath, string fullClassName, Guid addInId)
        {
            Type type = LoadAssembly(assemblyPath).GetType(fullClassName, true);
            var application = (IExternalApplication)Activator.CreateInstance(type, true);
            UIControlledApplication.ActiveAddInId = new AddInId(addInId);
            Result result = application.OnStartup(UIControlledApplication);
            if (result == Result.Succeeded)
                m_applications.Add(application);
            return result;
        }

        /// <summary>Raises ApplicationClosing, then calls OnShutdown of every loaded application.</summary>
        public void Shutdown()
        {
            UIControlledApplication.OnApplicationClosing(new ApplicationClosingEventArgs());
            foreach (var application in m_applications)
                application.OnShutdown(UIControlledApplication);
            m_applications.Clear();
        }

        // --- documents and views ---

        /// <summary>
        /// A document that is not open yet, holding what a new project holds: project information (projects only), the
        /// project base point and the survey point at the origin, its location in the shared coordinates, a 3D view family type, the floor plan "Level 1" (active)
        /// and the 3D view "{3D}".
        /// </summary>
        public Document CreateDocument(bool isFamilyDocument)
        {
            var document = new Document(Application, isFamilyDocument);
            if (!isFamilyDocument)
            {
                document.ProjectInformation = document.Add(new ProjectInfo(document));
                document.Add(new BasePoint(document, false));
                document.Add(new BasePoint(document, true));
                document.ActiveProjectLocation = document.Add(new ProjectLocation(document));
            }
            document.Add(new ViewFamilyType(document, "3D View", ViewFamily.ThreeDimensional));
            document.ActiveView = document.Add(new ViewPlan(document, "Level 1"));
            XYZ forward = new XYZ(-1, 1, -1).Normalize();
            XYZ up = forward.CrossProduct(XYZ.BasisZ).CrossProduct(forward).Normalize();
            document.Add(new View3D(document, "{3D}", new ViewOrientation3D(new XYZ(100, -100, 100), up, forward), false));
            return document;
        }

        /// <summary>A new project: made, opened (DocumentCreated) and its active view activated.</summary>
        public Document NewDocument()
        {
            Document document = CreateDocument(false);
            Open(document, true);
            return document;
        }

        /// <summary>
        /// Opens a document: each point cloud type asks its engine for its access again, DocumentOpened is raised, then the
        /// document's active view is activated.
        /// </summary>
        public void OpenDocument(Document document)
        {
            foreach (var type in document.Elements.OfType<PointCloudType>())
                type.CreateAccess();
            Open(document, false);
        }

        /// <summary>Raises DocumentClosing, closes the document's view windows and frees its point cloud accesses.</summary>
        public void CloseDocument(Document document)
        {
            Application.ControlledApplication.OnDocumentClosing(new DocumentClosingEventArgs(document));
            foreach (var openView in m_openViews.Where(v => v.View.Document == document).ToList())
                CloseWindow(openView);
            foreach (var type in document.Elements.OfType<PointCloudType>())
                type.FreeAccess();
            document.IsOpen = false;
            m_documents.Remove(document);
            m_uiDocuments.Remove(document);
            if (m_activeDocument == document)
            {
                m_activeDocument = null;
                if (m_documents.Count > 0)
                    ActivateView(m_documents.Last().ActiveView);
            }
        }

        /// <summary>
        /// Activates a view of an open document: opens its window if needed, raises ViewActivated (sender: the
        /// UIApplication), and for a new window then its frame's Loaded.
        /// </summary>
        public void ActivateView(View view)
        {
            Document document = view.Document;
            if (!document.IsOpen)
                throw new InvalidOperationException("The view's document is not open.");
            View previous = m_activeDocument?.ActiveView;
            OpenView openView = m_openViews.FirstOrDefault(v => v.View == view);
            if (openView != null && previous == view)
                return;

            bool isNew = openView == null;
            if (isNew)
            {
                openView = new OpenView { View = view, UIView = new UIView(view.Id, ViewWindowRectangle), Frame = new MFCMDIChildFrameControl() };
                m_openViews.Add(openView);
                m_mainWindow.AddView(openView.Frame);
            }
            m_activeDocument = document;
            document.ActiveView = view;
            UIControlledApplication.OnViewActivated(new ViewActivatedEventArgs(document, view, previous));
            if (isNew)
                openView.Frame.RaiseLoaded();
        }

        /// <summary>Closes a view's window (its frame raises IsClosing); closing a document's last view closes the document.</summary>
        public void CloseView(View view)
        {
            OpenView openView = m_openViews.First(v => v.View == view);
            CloseWindow(openView);
            var remaining = m_openViews.Where(v => v.View.Document == view.Document).ToList();
            if (remaining.Count == 0)
                CloseDocument(view.Document);
            else if (m_activeDocument == view.Document && view.Document.ActiveView == view)
                ActivateView(remaining.Last().View);
        }

        internal IList<UIView> GetOpenUIViews(Document document) =>
            m_openViews.Where(v => v.View.Document == document).Select(v => v.UIView).ToList();

        // --- the model ---

        /// <summary>Adds a model element with a category, a box and geometry (in a transaction of its own if none runs).</summary>
        public Element AddElement(Document document, BuiltInCategory category, BoundingBoxXYZ boundingBox, params GeometryObject[] geometry)
        {
            Element element = null;
            Modify(document, "Add element", () =>
                element = document.Add(new Element(document, null, category) { Box = boundingBox, Geometry = new GeometryElement(geometry) }));
            return element;
        }

        /// <summary>Moves the survey point or the project base point.</summary>
        public void MoveBasePoint(BasePoint basePoint, XYZ position, XYZ sharedPosition) =>
            Modify(basePoint.Document, "Move base point", () =>
            {
                basePoint.Position = position;
                basePoint.SharedPosition = sharedPosition;
                basePoint.NoteModified();
            });

        /// <summary>Makes PDF export settings of that quality the document's active ones.</summary>
        public void SetActivePDFExportSettings(Document document, PDFExportQualityType exportQuality) =>
            Modify(document, "PDF export settings", () =>
                document.ActivePDFExportSettings = document.Add(new ExportPDFSettings(document, "PDF " + exportQuality,
                    new PDFExportOptions { ExportQuality = exportQuality })));

        public static Mesh CreateMesh(IList<XYZ> vertices, IList<int> triangleIndices) => new Mesh(vertices, triangleIndices);

        /// <summary>A solid whose faces are the given triangle meshes.</summary>
        public static Solid CreateSolid(params Mesh[] faces) => new Solid(faces);

        public static GeometryInstance CreateGeometryInstance(Transform transform, params GeometryObject[] symbolGeometry) =>
            new GeometryInstance(new GeometryElement(symbolGeometry), transform);

        // --- the ribbon ---

        /// <summary>The ribbon item of that name (buttons in split buttons, radio groups and combo boxes included), or null.</summary>
        public RibbonItem FindRibbonItem(string name) =>
            UIControlledApplication.AllPanels.SelectMany(p => p.AllItems).FirstOrDefault(i => i.Name == name);

        /// <summary>
        /// Presses a push or toggle button as the user does. It runs only if it, its group and its panel are enabled and its
        /// availability class allows it (without one, only while a document is open); then null is returned instead of a
        /// result. A radio toggle becomes its group's Current before its command runs.
        /// </summary>
        public Result? PressButton(string name)
        {
            var button = FindRibbonItem(name) as PushButton ?? throw new ArgumentException("No push button named \"" + name + "\".");
            if (!button.IsUsable || !IsAvailable(button))
                return null;
            if (button.Parent is RadioButtonGroup group)
                group.Current = (ToggleButton)button;

            Type type = LoadAssembly(button.AssemblyName).GetType(button.ClassName, true);
            return RunCommand((IExternalCommand)Activator.CreateInstance(type, true));
        }

        /// <summary>Runs an external command in the active view, as a button does once it is pressed.</summary>
        public Result RunCommand(IExternalCommand command)
        {
            string message = "";
            Result result = command.Execute(new ExternalCommandData(UIApplication, m_activeDocument?.ActiveView), ref message, new ElementSet());
            LastMessage = message;
            return result;
        }

        private bool IsAvailable(PushButton button)
        {
            if (string.IsNullOrEmpty(button.AvailabilityClassName))
                return m_activeDocument != null;
            Type type = LoadAssembly(button.AssemblyName).GetType(button.AvailabilityClassName, true);
            var availability = (IExternalCommandAvailability)Activator.CreateInstance(type, true);
            var categories = new CategorySet();
            if (m_activeDocument != null)
            {
                foreach (var id in ActiveUIDocument.Selection.GetElementIds())
                {
                    if (m_activeDocument.GetElement(id)?.Category is Category category)
                        categories.Insert(category);
                }
            }
            return availability.IsCommandAvailable(UIApplication, categories);
        }

        // --- external events ---

        /// <summary>Runs the external events raised so far on the calling thread; returns how many ran.</summary>
        public int RunExternalEvents() => ExternalEvent.RunPending(UIApplication);

        /// <summary>Waits until an external event is raised (e.g. from an add-in's worker thread); false on time-out.</summary>
        public bool WaitForExternalEvent(TimeSpan timeout) => ExternalEvent.WaitForPending(timeout);

        // --- the user's answers ---

        /// <summary>The user's next pick clicks this element.</summary>
        public void AnswerPick(ElementId elementId) => m_pickAnswers.Enqueue(elementId);

        /// <summary>The user's next pick clicks this point.</summary>
        public void AnswerPick(XYZ point) => m_pickAnswers.Enqueue(point);

        /// <summary>The user's next pick is cancelled with ESC (so is every pick with no answer left).</summary>
        public void AnswerEscape() => m_pickAnswers.Enqueue(EscapeAnswer);

        /// <summary>The user answers the next task dialog with this button (else its default button, else its first one).</summary>
        public void AnswerDialog(TaskDialogResult result) => m_dialogAnswers.Enqueue(result);

        internal object NextPickAnswer(string statusPrompt)
        {
            if (m_pickAnswers.Count == 0 || m_pickAnswers.Peek() == EscapeAnswer)
            {
                if (m_pickAnswers.Count > 0)
                    m_pickAnswers.Dequeue();
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user cancelled: " + statusPrompt);
            }
            return m_pickAnswers.Dequeue();
        }

        internal TaskDialogResult ShowDialog(TaskDialog dialog)
        {
            ShownDialogs.Add(dialog);
            if (m_dialogAnswers.Count > 0)
                return m_dialogAnswers.Dequeue();
            if (dialog.DefaultButton != TaskDialogResult.None)
                return dialog.DefaultButton;
            if (dialog.CommonButtons.HasFlag(TaskDialogCommonButtons.Yes))
                return TaskDialogResult.Yes;
            return dialog.CommonButtons.HasFlag(TaskDialogCommonButtons.No) ? TaskDialogResult.No : TaskDialogResult.Ok;
        }

        // --- printing, exporting, saving ---

        /// <summary>Prints views: DocumentPrinting (cancellable), then DocumentPrinted. False if an add-in cancelled.</summary>
        public bool Print(Document document, IList<ElementId> viewIds)
        {
            var printing = new DocumentPrintingEventArgs(document, viewIds);
            Application.ControlledApplication.OnDocumentPrinting(printing);
            if (printing.IsCancelled())
                return false;
            Application.ControlledApplication.OnDocumentPrinted(new DocumentPrintedEventArgs(document));
            return true;
        }

        /// <summary>Exports: FileExporting (cancellable), then FileExported. False if an add-in cancelled.</summary>
        public bool Export(Document document, ImportExportFileFormat format)
        {
            var exporting = new FileExportingEventArgs(document, format);
            Application.ControlledApplication.OnFileExporting(exporting);
            if (exporting.IsCancelled())
                return false;
            Application.ControlledApplication.OnFileExported(new FileExportedEventArgs(document, format));
            return true;
        }

        /// <summary>Saves: DocumentSaving (cancellable). False if an add-in cancelled.</summary>
        public bool Save(Document document)
        {
            var saving = new DocumentSavingEventArgs(document);
            Application.ControlledApplication.OnDocumentSaving(saving);
            return !saving.IsCancelled();
        }

        /// <summary>Saves under a path: DocumentSavingAs (cancellable). False if an add-in cancelled.</summary>
        public bool SaveAs(Document document, string pathName)
        {
            var saving = new DocumentSavingAsEventArgs(document, pathName);
            Application.ControlledApplication.OnDocumentSavingAs(saving);
            return !saving.IsCancelled();
        }

        // --- drawing with Revit's own point cloud path ---

        /// <summary>
        /// Reads a point cloud instance's points as Revit does to draw it: an iterator from the type's access (with the
        /// density overload when density &gt; 0), read in buffers of CloudPoints until it gives none or maxPoints are read.
        /// </summary>
        public IList<CloudPoint> ReadPointCloud(PointCloudInstance instance, View view, PointCloudFilter filter, double density, int maxPoints)
        {
            var access = ((PointCloudType)instance.Document.GetElement(instance.GetTypeId())).Access;
            IPointSetIterator iterator = density > 0
                ? access.CreatePointSetIterator(filter, density, view.Id)
                : access.CreatePointSetIterator(filter, view.Id);
            var points = new List<CloudPoint>();
            if (iterator == null)
                return points;

            const int bufferSize = 4096;
            int pointSize = Marshal.SizeOf<CloudPoint>();
            IntPtr buffer = Marshal.AllocHGlobal(bufferSize * pointSize);
            try
            {
                int read;
                while (points.Count < maxPoints && (read = iterator.ReadPoints(buffer, Math.Min(bufferSize, maxPoints - points.Count))) > 0)
                {
                    for (int i = 0; i < read; i++)
                        points.Add(Marshal.PtrToStructure<CloudPoint>(buffer + i * pointSize));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
                iterator.Free();
            }
            return points;
        }

        // --- helpers ---

        private void Open(Document document, bool created)
        {
            document.IsOpen = true;
            m_documents.Add(document);
            m_uiDocuments[document] = new UIDocument(this, document);
            if (created)
                Application.ControlledApplication.OnDocumentCreated(new DocumentCreatedEventArgs(document));
            else
                Application.ControlledApplication.OnDocumentOpened(new DocumentOpenedEventArgs(document));
            ActivateView(document.ActiveView);
        }

        private void CloseWindow(OpenView openView)
        {
            openView.Frame.RaiseIsClosing();
            m_openViews.Remove(openView);
            m_mainWindow.RemoveView(openView.Frame);
        }

        /// <summary>Runs a change in the transaction that runs, or in one of its own.</summary>
        private static void Modify(Document document, string name, Action change)
        {
            if (document.OpenTransaction != null)
            {
                change();
                return;
            }
            using var transaction = new Transaction(document, name);
            transaction.Start();
            change();
            transaction.Commit();
        }

        /// <summary>The add-in assembly at that path: the one already loaded from there, else loaded now.</summary>
        private static Assembly LoadAssembly(string path)
        {
            string fullPath = Path.GetFullPath(path);
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic
                       && string.Equals(a.Location, fullPath, StringComparison.OrdinalIgnoreCase))
                   ?? Assembly.LoadFrom(fullPath);
        }
    }
}
