// Stands in for the Revit API (RevitAPI.dll): the arguments of the document events (Autodesk.Revit.DB.Events).
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Events
{
    /// <summary>Arguments of a document event; a cancellable one (raised before the action) can be cancelled.</summary>
    public class RevitAPIEventArgs : EventArgs
    {
        private bool m_cancelled;

        internal RevitAPIEventArgs(bool cancellable)
        {
            Cancellable = cancellable;
        }

        public bool Cancellable { get; }

        public void Cancel()
        {
            if (!Cancellable)
                throw new InvalidOperationException("This event cannot be cancelled.");
            m_cancelled = true;
        }

        public bool IsCancelled() => m_cancelled;
    }

    public class DocumentCreatedEventArgs : RevitAPIEventArgs
    {
        internal DocumentCreatedEventArgs(Document document) : base(false)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class DocumentOpenedEventArgs : RevitAPIEventArgs
    {
        /// <summary>
        /// No Status is kept on the post-event arguments in this stub (created, opened, printed,
        /// exported), unlike Revit, whose post events report through Status whether the action
        /// succeeded.
        /// </summary>
        internal DocumentOpenedEventArgs(Document document) : base(false)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class DocumentClosingEventArgs : RevitAPIEventArgs
    {
        /// <summary>
        /// This stub makes closing non-cancellable, so Cancel throws, whereas Revit lets
        /// DocumentClosing be cancelled except while the application itself is closing.
        /// </summary>
        internal DocumentClosingEventArgs(Document document) : base(false)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        private readonly Document m_document;
        private readonly List<ElementId> m_added;
        private readonly List<ElementId> m_modified;
        private readonly List<ElementId> m_deleted;

        internal DocumentChangedEventArgs(Document document, List<ElementId> added, List<ElementId> modified, List<ElementId> deleted)
            : base(false)
        {
            m_document = document;
            m_added = added;
            m_modified = modified;
            m_deleted = deleted;
        }

        public Document GetDocument() => m_document;
        public ICollection<ElementId> GetAddedElementIds() => new List<ElementId>(m_added);
        public ICollection<ElementId> GetModifiedElementIds() => new List<ElementId>(m_modified);
        public ICollection<ElementId> GetDeletedElementIds() => new List<ElementId>(m_deleted);
    }

    public class DocumentPrintingEventArgs : RevitAPIEventArgs
    {
        private readonly List<ElementId> m_viewIds;

        internal DocumentPrintingEventArgs(Document document, IEnumerable<ElementId> viewIds) : base(true)
        {
            Document = document;
            m_viewIds = new List<ElementId>(viewIds);
        }

        public Document Document { get; }

        public IList<ElementId> GetViewElementIds() => new List<ElementId>(m_viewIds);
    }

    public class DocumentPrintedEventArgs : RevitAPIEventArgs
    {
        internal DocumentPrintedEventArgs(Document document) : base(false)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class FileExportingEventArgs : RevitAPIEventArgs
    {
        internal FileExportingEventArgs(Document document, ImportExportFileFormat format) : base(true)
        {
            Document = document;
            Format = format;
        }

        public Document Document { get; }
        public ImportExportFileFormat Format { get; }
    }

    public class FileExportedEventArgs : RevitAPIEventArgs
    {
        internal FileExportedEventArgs(Document document, ImportExportFileFormat format) : base(false)
        {
            Document = document;
            Format = format;
        }

        public Document Document { get; }
        public ImportExportFileFormat Format { get; }
    }

    public class DocumentSavingEventArgs : RevitAPIEventArgs
    {
        internal DocumentSavingEventArgs(Document document) : base(true)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class DocumentSavingAsEventArgs : RevitAPIEventArgs
    {
        /// <summary>
        /// The path is ignored here and no PathName property exists, unlike Revit, whose saving-as
        /// arguments report the target path.
        /// </summary>
        internal DocumentSavingAsEventArgs(Document document, string pathName) : base(true)
        {
            Document = document;
        }

        public Document Document { get; }
    }
}
