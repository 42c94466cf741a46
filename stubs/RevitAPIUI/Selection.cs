// Stands in for the Revit UI API (RevitAPIUI.dll): picking and the selection (Autodesk.Revit.UI.Selection).
// The user's picks are the host's queued answers (RevitHost.AnswerPick / AnswerEscape); ESC, or no answer left, cancels.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using RevitStandIn;

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Element,
    }

    [Flags]
    public enum ObjectSnapTypes
    {
        None = 0,
    }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        private readonly RevitHost m_host;
        private readonly UIDocument m_uiDocument;
        private List<ElementId> m_elementIds = new();

        internal Selection(RevitHost host, UIDocument uiDocument)
        {
            m_host = host;
            m_uiDocument = uiDocument;
        }

        /// <summary>The next picked element that the filter allows; elements it refuses cannot be picked.</summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (true)
            {
                if (m_host.NextPickAnswer(statusPrompt) is ElementId id && m_uiDocument.Document.GetElement(id) is Element element
                    && selectionFilter.AllowElement(element))
                    return new Reference(id);
            }
        }

        /// <summary>The next picked point, on the active view's work plane if it has one.</summary>
        public XYZ PickPoint(ObjectSnapTypes snapSettings, string statusPrompt)
        {
            while (true)
            {
                if (m_host.NextPickAnswer(statusPrompt) is not XYZ point)
                    continue;
                SketchPlane sketchPlane = m_uiDocument.ActiveView.SketchPlane;
                if (sketchPlane == null || !sketchPlane.IsValidObject)
                    return point;
                Plane plane = sketchPlane.GetPlane();
                return point - plane.SignedDistance(point) * plane.Normal;
            }
        }

        public ICollection<ElementId> GetElementIds() => new List<ElementId>(m_elementIds);

        public void SetElementIds(ICollection<ElementId> elementIds) => m_elementIds = new List<ElementId>(elementIds);
    }
}
