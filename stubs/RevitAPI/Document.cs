// Stands in for the Revit API (RevitAPI.dll): a document holding its elements, transactions and the element collector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A project (or family) document: its elements by id, in the order they were made. Changes made inside a transaction
    /// are reported by DocumentChanged when it commits, while the document is open in the host.
    /// </summary>
    public class Document
    {
        private readonly SortedDictionary<long, Element> m_elements = new();
        private long m_lastId;

        internal Document(Application application, bool isFamilyDocument)
        {
            Application = application;
            IsFamilyDocument = isFamilyDocument;
            PrintManager = new PrintManager();
            Create = new Creation.Document(this);
        }

        public bool IsFamilyDocument { get; }
        public View ActiveView { get; internal set; }
        public ProjectInfo ProjectInformation { get; internal set; }
        public PrintManager PrintManager { get; }
        public Creation.Document Create { get; }

        internal Application Application { get; }
        internal bool IsOpen { get; set; }
        internal Transaction OpenTransaction { get; set; }
        internal ExportPDFSettings ActivePDFExportSettings { get; set; }
        internal IEnumerable<Element> Elements => m_elements.Values;

        public Element GetElement(ElementId id) => m_elements.GetValueOrDefault(id.Value);

        public Element GetElement(Reference reference) => GetElement(reference.ElementId);

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            Element element = GetElement(elementId) ?? throw new ArgumentException("No element with id " + elementId + ".");
            m_elements.Remove(elementId.Value);
            element.IsValidObject = false;
            OpenTransaction?.NoteDeleted(element);
            return new List<ElementId> { elementId };
        }

        /// <summary>Loads a family from its file: the family takes the file's name and holds the named symbol.</summary>
        public bool LoadFamilySymbol(string fileName, string symbolName, IFamilyLoadOptions familyLoadOptions, out FamilySymbol symbol)
        {
            symbol = null;
            if (!File.Exists(fileName))
                return false;

            string familyName = Path.GetFileNameWithoutExtension(fileName);
            FamilySymbol loaded = Elements.OfType<FamilySymbol>().FirstOrDefault(s => s.FamilyName == familyName && s.Name == symbolName);
            if (loaded != null)
            {
                symbol = loaded;
                return familyLoadOptions.OnFamilyFound(Elements.OfType<FamilyInstance>().Any(i => i.Symbol == loaded), out _);
            }

            symbol = Add(new FamilySymbol(this, familyName, symbolName, BuiltInCategory.OST_GenericModel));
            return true;
        }

        internal T Add<T>(T element) where T : Element
        {
            element.Id = new ElementId(++m_lastId);
            m_elements.Add(element.Id.Value, element);
            element.IsValidObject = true;
            OpenTransaction?.NoteAdded(element);
            return element;
        }

        internal void Restore(Element element)
        {
            m_elements.Add(element.Id.Value, element);
            element.IsValidObject = true;
        }

        internal void Remove(Element element)
        {
            m_elements.Remove(element.Id.Value);
            element.IsValidObject = false;
        }

        internal void RaiseDocumentChanged(DocumentChangedEventArgs args)
        {
            if (IsOpen)
                Application.ControlledApplication.OnDocumentChanged(args);
        }
    }

    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        Committed,
        RolledBack,
    }

    /// <summary>
    /// One transaction at a time per document. Commit reports the added, modified and deleted elements through
    /// DocumentChanged; RollBack removes what was added and brings back what was deleted (changed values stay).
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly Document m_document;
        private readonly List<Element> m_added = new();
        private readonly HashSet<ElementId> m_modified = new();
        private readonly List<Element> m_deleted = new();

        public Transaction(Document document, string name)
        {
            m_document = document;
            Name = name;
        }

        public string Name { get; }
        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

        public TransactionStatus Start()
        {
            if (m_document.OpenTransaction != null)
                throw new InvalidOperationException("Transaction \"" + m_document.OpenTransaction.Name + "\" has already started.");
            m_document.OpenTransaction = this;
            return Status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            UpdaterRegistry.Run(m_document, m_deleted.ToList());
            End(TransactionStatus.Committed);
            var added = m_added.Select(e => e.Id).ToList();
            var deleted = m_deleted.Select(e => e.Id).ToList();
            var modified = m_modified.Except(added).Except(deleted).ToList();
            if (added.Count + modified.Count + deleted.Count > 0)
                m_document.RaiseDocumentChanged(new DocumentChangedEventArgs(m_document, added, modified, deleted));
            return Status;
        }

        public TransactionStatus RollBack()
        {
            End(TransactionStatus.RolledBack);
            foreach (var element in m_added)
                m_document.Remove(element);
            foreach (var element in m_deleted)
                m_document.Restore(element);
            return Status;
        }

        public void Dispose()
        {
            if (Status == TransactionStatus.Started)
                RollBack();
        }

        internal void NoteAdded(Element element) => m_added.Add(element);

        internal void NoteModified(ElementId id) => m_modified.Add(id);

        internal void NoteDeleted(Element element)
        {
            if (!m_added.Remove(element))
                m_deleted.Add(element);
        }

        private void End(TransactionStatus status)
        {
            if (Status != TransactionStatus.Started)
                throw new InvalidOperationException("Transaction \"" + Name + "\" has not started.");
            m_document.OpenTransaction = null;
            Status = status;
        }
    }

    /// <summary>Collects a document's elements, or those visible in a view, narrowed by its filters when enumerated.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document m_document;
        private readonly View m_view;
        private readonly List<Func<Element, bool>> m_filters = new();

        public FilteredElementCollector(Document document)
        {
            m_document = document;
        }

        public FilteredElementCollector(Document document, ElementId viewId)
        {
            m_document = document;
            m_view = (View)document.GetElement(viewId);
        }

        public FilteredElementCollector OfClass(Type type) => Where(new ElementClassFilter(type).PassesFilter);

        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => e is not ElementType);

        public FilteredElementCollector WhereElementIsViewIndependent() => Where(e => e.OwnerViewId == ElementId.InvalidElementId);

        public IList<Element> ToElements() => this.ToList();

        public IEnumerator<Element> GetEnumerator() =>
            m_document.Elements.Where(e => (m_view == null || m_view.Shows(e)) && m_filters.All(f => f(e))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private FilteredElementCollector Where(Func<Element, bool> filter)
        {
            m_filters.Add(filter);
            return this;
        }
    }

    public abstract class ElementFilter
    {
        internal abstract bool PassesFilter(Element element);
    }

    /// <summary>Passes the elements of a class and of the classes derived from it.</summary>
    public class ElementClassFilter : ElementFilter
    {
        private readonly Type m_type;

        public ElementClassFilter(Type type)
        {
            m_type = type;
        }

        internal override bool PassesFilter(Element element) => m_type.IsInstanceOfType(element);
    }

    public class ElementParameterFilter : ElementFilter
    {
        private readonly FilterRule m_rule;

        public ElementParameterFilter(FilterRule rule)
        {
            m_rule = rule;
        }

        internal override bool PassesFilter(Element element) => m_rule.Matches(element);
    }

    /// <summary>A rule "parameter equals string".</summary>
    public class FilterRule
    {
        private readonly BuiltInParameter m_parameter;
        private readonly string m_value;

        internal FilterRule(BuiltInParameter parameter, string value)
        {
            m_parameter = parameter;
            m_value = value;
        }

        internal bool Matches(Element element) => element.get_Parameter(m_parameter)?.Value as string == m_value;
    }

    public static class ParameterFilterRuleFactory
    {
        public static FilterRule CreateEqualsRule(ElementId parameter, string value) =>
            new FilterRule((BuiltInParameter)parameter.Value, value);
    }
}
