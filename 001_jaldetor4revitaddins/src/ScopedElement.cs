/*
 * Deletes a document element when disposed, in its own transaction, so a using block can own a
 * temporary element's lifetime.
 */
using System;
using Autodesk.Revit.DB;

namespace PointStreamRevit
{
	class ScopedElement : IDisposable
	{
		ElementId m_elementId;
		Document m_doc;
		public ScopedElement(ElementId elementId, Document doc)
		{
			m_elementId = elementId;
			m_doc = doc;
		}
		/// <summary>
		/// With no document stored, Dispose deletes nothing.
		/// </summary>
		public ScopedElement()
		{
			m_elementId = ElementId.InvalidElementId;
		}
		public void Dispose()
		{
			if (m_elementId != null && m_doc != null && m_elementId != ElementId.InvalidElementId )
			{
				using (Transaction trans = new Transaction(m_doc, "Delete element"))
				{
					trans.Start();
					m_doc.Delete(m_elementId);
					trans.Commit();
				}
			}
		}
		public ElementId ElementId { get => m_elementId; }
	}
}
