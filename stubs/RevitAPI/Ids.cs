// Stands in for the Revit API (RevitAPI.dll): element ids, built-in categories and parameters, parameters, references and sets.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>Built-in categories; their ids are negative so that they never meet an element's id.</summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_GenericModel = -2000001,
        OST_PointClouds = -2000002,
        OST_SitePropertyLineSegment = -2000003,
        OST_Walls = -2000004,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        BASEPOINT_ANGLETON_PARAM = -1000001,
        VIEWER_BOUND_ACTIVE_FAR = -1000002,
        VIEWER_BOUND_OFFSET_FAR = -1000003,
        VIEWER_BOUND_ACTIVE_NEAR = -1000004,
        VIEWER_BOUND_OFFSET_NEAR = -1000005,
        SYMBOL_FAMILY_NAME_PARAM = -1000006,
    }

    /// <summary>An element's id; equal by value.</summary>
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(long id)
        {
            Value = id;
        }

        public ElementId(BuiltInCategory category) : this((long)category)
        {
        }

        public ElementId(BuiltInParameter parameter) : this((long)parameter)
        {
        }

        public long Value { get; }

        public static ElementId InvalidElementId => new ElementId(-1);

        public bool Equals(ElementId other) => other is not null && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => Value.ToString();
    }

    public class Category
    {
        private static readonly Dictionary<BuiltInCategory, Category> s_categories = new();

        private Category(BuiltInCategory builtInCategory)
        {
            BuiltInCategory = builtInCategory;
            Id = new ElementId(builtInCategory);
        }

        public BuiltInCategory BuiltInCategory { get; }
        public ElementId Id { get; }

        internal static Category Get(BuiltInCategory builtInCategory)
        {
            lock (s_categories)
            {
                if (!s_categories.TryGetValue(builtInCategory, out var category))
                    s_categories[builtInCategory] = category = new Category(builtInCategory);
                return category;
            }
        }
    }

    /// <summary>A built-in parameter of one element; setting it changes the element.</summary>
    public class Parameter
    {
        private readonly Element m_element;

        internal Parameter(Element element, object value)
        {
            m_element = element;
            Value = value;
        }

        internal object Value { get; private set; }

        public double AsDouble() => Convert.ToDouble(Value);

        public bool Set(int value) => SetValue(value);

        public bool Set(double value) => SetValue(value);

        private bool SetValue(object value)
        {
            Value = value;
            m_element.NoteModified();
            return true;
        }
    }

    /// <summary>What a pick returns: a reference to an element.</summary>
    public class Reference
    {
        internal Reference(ElementId elementId)
        {
            ElementId = elementId;
        }

        public ElementId ElementId { get; }
    }

    public class AddInId
    {
        private readonly Guid m_guid;

        public AddInId(Guid val)
        {
            m_guid = val;
        }

        public Guid GetGUID() => m_guid;
    }

    /// <summary>The elements handed to an external command; the add-in reads nothing from it.</summary>
    public class ElementSet
    {
    }

    /// <summary>The categories of the selected elements, handed to an availability class.</summary>
    public class CategorySet
    {
        private readonly List<Category> m_categories = new();

        public int Size => m_categories.Count;

        public void Insert(Category category)
        {
            if (!m_categories.Contains(category))
                m_categories.Add(category);
        }
    }
}
