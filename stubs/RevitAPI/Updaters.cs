// Stands in for the Revit API (RevitAPI.dll): updaters, which Revit runs when a transaction that changed elements they watch
// commits (dynamic model update, Autodesk.Revit.DB). Only element deletion is watched here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    public enum ChangePriority
    {
        FreeStandingComponents,
    }

    /// <summary>The changes an updater is triggered by.</summary>
    public class ChangeType
    {
        internal ChangeType(bool deletion)
        {
            IsDeletion = deletion;
        }

        internal bool IsDeletion { get; }
    }

    /// <summary>An updater's id: the add-in and a GUID of its own; equal by value.</summary>
    public class UpdaterId : IEquatable<UpdaterId>
    {
        private readonly Guid m_addInGuid;

        public UpdaterId(AddInId addInId, Guid guid)
        {
            m_addInGuid = addInId.GetGUID();
            Guid = guid;
        }

        public Guid Guid { get; }

        public bool Equals(UpdaterId other) => other is not null && other.m_addInGuid == m_addInGuid && other.Guid == Guid;
        public override bool Equals(object obj) => Equals(obj as UpdaterId);
        public override int GetHashCode() => HashCode.Combine(m_addInGuid, Guid);
    }

    /// <summary>What an updater is handed when it runs: the document and the elements of its triggers.</summary>
    public class UpdaterData
    {
        private readonly Document m_document;
        private readonly ICollection<ElementId> m_deleted;

        internal UpdaterData(Document document, ICollection<ElementId> deleted)
        {
            m_document = document;
            m_deleted = deleted;
        }

        public Document GetDocument() => m_document;
        public ICollection<ElementId> GetDeletedElementIds() => new List<ElementId>(m_deleted);
    }

    /// <summary>The updaters registered per document and their triggers; runs them when a transaction commits.</summary>
    public static class UpdaterRegistry
    {
        private class Registration
        {
            public IUpdater Updater;
            public Document Document;
            public readonly List<(ElementFilter Filter, ChangeType Change)> Triggers = new();
        }

        private static readonly List<Registration> s_registrations = new();

        public static bool IsUpdaterRegistered(UpdaterId id, Document document) => Find(id, document) != null;

        public static void RegisterUpdater(IUpdater updater, Document document)
        {
            if (IsUpdaterRegistered(updater.GetUpdaterId(), document))
                throw new InvalidOperationException("The updater " + updater.GetUpdaterName() + " is already registered.");
            s_registrations.Add(new Registration { Updater = updater, Document = document });
        }

        public static void UnregisterUpdater(UpdaterId id, Document document) => s_registrations.Remove(Find(id, document));

        public static void AddTrigger(UpdaterId id, Document document, ElementFilter filter, ChangeType change) =>
            (Find(id, document) ?? throw new InvalidOperationException("The updater is not registered.")).Triggers.Add((filter, change));

        /// <summary>Runs the document's updaters whose deletion triggers take one of the deleted elements.</summary>
        internal static void Run(Document document, IList<Element> deleted)
        {
            foreach (var registration in s_registrations.Where(r => r.Document == document).ToList())
            {
                var ids = deleted.Where(e => registration.Triggers.Any(t => t.Change.IsDeletion && t.Filter.PassesFilter(e))).Select(e => e.Id).ToList();
                if (ids.Count > 0)
                    registration.Updater.Execute(new UpdaterData(document, ids));
            }
        }

        private static Registration Find(UpdaterId id, Document document) =>
            s_registrations.FirstOrDefault(r => r.Document == document && r.Updater.GetUpdaterId().Equals(id));
    }
}
