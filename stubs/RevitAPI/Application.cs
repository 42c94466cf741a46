// Stands in for the Revit API (RevitAPI.dll): the application and its document events, attributes and exceptions.
using System;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The Revit application of the session; it is the sender of the document events.</summary>
    public class Application
    {
        internal Application(string versionNumber)
        {
            VersionNumber = versionNumber;
            ControlledApplication = new ControlledApplication(this);
        }

        public string VersionNumber { get; }

        internal ControlledApplication ControlledApplication { get; }
    }

    /// <summary>The application as an add-in sees it at start-up: the version and the document events.</summary>
    public class ControlledApplication
    {
        private readonly Application m_application;

        internal ControlledApplication(Application application)
        {
            m_application = application;
        }

        public string VersionNumber => m_application.VersionNumber;

        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentPrintingEventArgs> DocumentPrinting;
        public event EventHandler<DocumentPrintedEventArgs> DocumentPrinted;
        public event EventHandler<FileExportingEventArgs> FileExporting;
        public event EventHandler<FileExportedEventArgs> FileExported;
        public event EventHandler<DocumentSavingEventArgs> DocumentSaving;
        public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs;

        internal void OnDocumentCreated(DocumentCreatedEventArgs e) => DocumentCreated?.Invoke(m_application, e);
        internal void OnDocumentOpened(DocumentOpenedEventArgs e) => DocumentOpened?.Invoke(m_application, e);
        internal void OnDocumentClosing(DocumentClosingEventArgs e) => DocumentClosing?.Invoke(m_application, e);
        internal void OnDocumentChanged(DocumentChangedEventArgs e) => DocumentChanged?.Invoke(m_application, e);
        internal void OnDocumentPrinting(DocumentPrintingEventArgs e) => DocumentPrinting?.Invoke(m_application, e);
        internal void OnDocumentPrinted(DocumentPrintedEventArgs e) => DocumentPrinted?.Invoke(m_application, e);
        internal void OnFileExporting(FileExportingEventArgs e) => FileExporting?.Invoke(m_application, e);
        internal void OnFileExported(FileExportedEventArgs e) => FileExported?.Invoke(m_application, e);
        internal void OnDocumentSaving(DocumentSavingEventArgs e) => DocumentSaving?.Invoke(m_application, e);
        internal void OnDocumentSavingAs(DocumentSavingAsEventArgs e) => DocumentSavingAs?.Invoke(m_application, e);
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        /// <summary>
        /// Only Manual exists in this stub, whereas Revit's TransactionMode also has ReadOnly.
        /// </summary>
        Manual,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        /// <summary>
        /// The mode is dropped here and the attribute exposes no Mode property, unlike Revit, whose
        /// TransactionAttribute keeps the mode in Mode.
        /// </summary>
        public TransactionAttribute(TransactionMode mode)
        {
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    /// <summary>Thrown by a pick when the user cancels it (ESC).</summary>
    public class OperationCanceledException : Exception
    {
        /// <summary>
        /// This stub derives straight from System.Exception, whereas Revit's derives from
        /// Autodesk.Revit.Exceptions.ApplicationException, so a catch of that base type does not
        /// catch this one here.
        /// </summary>
        public OperationCanceledException(string message) : base(message)
        {
        }
    }
}
