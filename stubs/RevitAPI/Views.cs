// Stands in for the Revit API (RevitAPI.dll): views, their work plane, hidden elements, view filters and 3D orientation.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        /// <summary>
        /// The members count from 0 here. In Revit, Undefined is 0 and FloorPlan is 1, so an int
        /// cast to or from ViewType names other members than in Revit.
        /// </summary>
        FloorPlan,
        CeilingPlan,
        Elevation,
        ThreeD,
        DraftingView,
        EngineeringPlan,
        Section,
    }

    /// <summary>Display styles of a view, as the add-in's display settings offer them.</summary>
    public enum DisplayStyle
    {
        Wireframe,
        HLR,
        Shading,
        ShadingWithEdges,
        Realistic,
    }

    /// <summary>
    /// A view. It shows the model elements with a box that are neither hidden in it nor hidden by one of its enabled
    /// filters whose visibility is off; point clouds only while they are not hidden.
    /// </summary>
    public class View : Element
    {
        private class FilterState
        {
            public bool Enabled = true;
            public bool Visible = true;
        }

        private readonly Dictionary<ElementId, FilterState> m_filters = new();
        private SketchPlane m_sketchPlane;
        private bool m_cropBoxActive;
        private bool m_cropBoxVisible;
        private bool m_pointCloudsHidden;
        private DisplayStyle m_displayStyle = DisplayStyle.HLR;

        internal View(Document document, string name, ViewType viewType, XYZ viewDirection, XYZ origin) : base(document, name, null)
        {
            ViewType = viewType;
            ViewDirection = viewDirection;
            Origin = origin;
        }

        public ViewType ViewType { get; }
        public XYZ ViewDirection { get; private protected set; }
        public XYZ Origin { get; private protected set; }

        internal HashSet<ElementId> HiddenElementIds { get; } = new();
        internal bool IsWorkPlaneShown { get; private set; }

        public SketchPlane SketchPlane
        {
            get => m_sketchPlane;
            set
            {
                m_sketchPlane = value;
                NoteModified();
            }
        }

        public bool ArePointCloudsHidden
        {
            get => m_pointCloudsHidden;
            set
            {
                m_pointCloudsHidden = value;
                NoteModified();
            }
        }

        public DisplayStyle DisplayStyle
        {
            get => m_displayStyle;
            set
            {
                m_displayStyle = value;
                NoteModified();
            }
        }

        public bool CropBoxActive
        {
            get => m_cropBoxActive;
            set
            {
                m_cropBoxActive = value;
                NoteModified();
            }
        }

        public bool CropBoxVisible
        {
            get => m_cropBoxVisible;
            set
            {
                m_cropBoxVisible = value;
                NoteModified();
            }
        }

        public void ShowActiveWorkPlane() => SetWorkPlaneShown(true);

        public void HideActiveWorkPlane() => SetWorkPlaneShown(false);

        public bool IsFilterApplied(ElementId filterElementId) => m_filters.ContainsKey(filterElementId);

        public void AddFilter(ElementId filterElementId)
        {
            m_filters[filterElementId] = new FilterState();
            NoteModified();
        }

        /// <summary>
        /// For a filter id the view does not have, this dictionary lookup throws
        /// KeyNotFoundException, as do SetIsFilterEnabled, GetFilterVisibility and
        /// SetFilterVisibility. Revit throws its ArgumentException for a filter not applied to the
        /// view.
        /// </summary>
        public bool GetIsFilterEnabled(ElementId filterElementId) => m_filters[filterElementId].Enabled;

        public void SetIsFilterEnabled(ElementId filterElementId, bool enable)
        {
            m_filters[filterElementId].Enabled = enable;
            NoteModified();
        }

        public bool GetFilterVisibility(ElementId filterElementId) => m_filters[filterElementId].Visible;

        public void SetFilterVisibility(ElementId filterElementId, bool visible)
        {
            m_filters[filterElementId].Visible = visible;
            NoteModified();
        }

        /// <summary>
        /// Any id is taken here, even one that names no element. Revit throws an ArgumentException
        /// when an element cannot be hidden in the view.
        /// </summary>
        public void HideElements(ICollection<ElementId> elementIdSet)
        {
            HiddenElementIds.UnionWith(elementIdSet);
            NoteModified();
        }

        public void UnhideElements(ICollection<ElementId> elementIdSet)
        {
            HiddenElementIds.ExceptWith(elementIdSet);
            NoteModified();
        }

        internal bool Shows(Element element) =>
            element is not ElementType && element.ModelBox != null && !element.IsHidden(this)
            && !(element is PointCloudInstance && ArePointCloudsHidden)
            && !m_filters.Any(f => f.Value.Enabled && !f.Value.Visible
                                   && (Document.GetElement(f.Key) as ParameterFilterElement)?.Matches(element) == true);

        private void SetWorkPlaneShown(bool shown)
        {
            IsWorkPlaneShown = shown;
            NoteModified();
        }
    }

    public class ViewPlan : View
    {
        internal ViewPlan(Document document, string name) : base(document, name, ViewType.FloorPlan, XYZ.BasisZ, XYZ.Zero)
        {
        }
    }

    public class ViewSection : View
    {
        internal ViewSection(Document document, string name, XYZ viewDirection, XYZ origin)
            : base(document, name, ViewType.Section, viewDirection, origin)
        {
        }
    }

    public class ViewDrafting : View
    {
        internal ViewDrafting(Document document, string name) : base(document, name, ViewType.DraftingView, XYZ.BasisZ, XYZ.Zero)
        {
        }
    }

    /// <summary>A 3D view: its orientation gives its origin (the eye) and its view direction (towards the eye).</summary>
    public class View3D : View
    {
        private ViewOrientation3D m_orientation;
        private bool m_sectionBoxActive;

        internal View3D(Document document, string name, ViewOrientation3D orientation, bool isPerspective)
            : base(document, name, ViewType.ThreeD, orientation.ForwardDirection.Negate(), orientation.EyePosition)
        {
            m_orientation = orientation;
            IsPerspective = isPerspective;
            AddParameter(BuiltInParameter.VIEWER_BOUND_ACTIVE_FAR, 0);
            AddParameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR, 0.0);
            AddParameter(BuiltInParameter.VIEWER_BOUND_ACTIVE_NEAR, 0);
            AddParameter(BuiltInParameter.VIEWER_BOUND_OFFSET_NEAR, 0.0);
        }

        public bool IsPerspective { get; }

        public bool IsSectionBoxActive
        {
            get => m_sectionBoxActive;
            set
            {
                m_sectionBoxActive = value;
                NoteModified();
            }
        }

        public static View3D CreatePerspective(Document document, ElementId viewFamilyTypeId)
        {
            var viewFamilyType = (ViewFamilyType)document.GetElement(viewFamilyTypeId);
            int number = document.Elements.OfType<View3D>().Count(v => v.IsPerspective) + 1;
            var orientation = new ViewOrientation3D(XYZ.Zero, XYZ.BasisZ, XYZ.BasisX);
            return document.Add(new View3D(document, viewFamilyType.Name + " " + number, orientation, true));
        }

        public ViewOrientation3D GetOrientation() => m_orientation;

        public void SetOrientation(ViewOrientation3D newViewOrientation3D)
        {
            m_orientation = newViewOrientation3D;
            ViewDirection = newViewOrientation3D.ForwardDirection.Negate();
            Origin = newViewOrientation3D.EyePosition;
            NoteModified();
        }
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>A window's rectangle in screen pixels.</summary>
    public class Rectangle
    {
        public Rectangle(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }
}
