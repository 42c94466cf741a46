/*
 * Forwards Revit window-frame events for panoramic views into the Revit API context. ViewEvents
 * subscribes to the Loaded and IsClosing events of one MDI child frame from Revit's UIFramework
 * and remembers the document and view id tied to that frame. When a frame event fires, it loads
 * that pair into a shared handler and raises an ExternalEvent. Revit later runs the handler's
 * Execute, which looks up the document's DocumentData and calls ViewLoaded or ViewClosing.
 * PrepareForNextEvent must precede Raise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

using UIComponents;
using UIFramework;

namespace PointStreamRevit
{
	internal class ViewClosingEventHandler : ViewEventHandler
	{
		public override void Execute(UIApplication app)
		{
			// Nothing to do if no event was prepared. After forwarding, the fields stay set; they
			// are cleared only when the document has no DocumentData.
			if (m_currentDocument != null && m_viewId != null)
			{
				if (PointStreamApp.Instance.m_docData.TryGetValue(m_currentDocument, out DocumentData docData))
				{
					docData.ViewClosing(m_viewId);
					return;
				}
			}
			m_currentDocument = null;
			m_viewId = null;
		}
		public override string GetName()
		{
			return "QuabevelViewClosingEventHandler";
		}
	}

	internal abstract class ViewEventHandler : IExternalEventHandler
	{
		/// <summary>
		/// Shared between PrepareForNextEvent and Execute; a second Prepare before Execute runs
		/// replaces the first pair.
		/// </summary>
		protected Document m_currentDocument = null;
		protected ElementId m_viewId = null;

		internal void PrepareForNextEvent(Document doc, ElementId loadedViewId)
		{
			m_currentDocument = doc;
			m_viewId = loadedViewId;
		}

		public abstract void Execute(UIApplication app);

		public abstract string GetName();
	}

	internal class ViewEvents
	{
		ViewClosingEventHandler m_viewClosingEventHandler;
		ExternalEvent m_viewClosingEvent;
		ViewLoadedEventHandler m_viewLoadedEventHandler;
		ExternalEvent m_viewLoadedEvent;
		/// <summary>
		/// Keyed by the frame control object; each value is the document and view id passed to
		/// RegisterEvents when that frame was chosen.
		/// </summary>
		public Dictionary<object,Tuple<Document, ElementId>> m_observedFrames;

		public ViewEvents()
		{
			m_observedFrames = new Dictionary<object, Tuple<Document, ElementId>>();

			m_viewClosingEventHandler = new ViewClosingEventHandler();
			m_viewClosingEvent = ExternalEvent.Create(m_viewClosingEventHandler);
			m_viewLoadedEventHandler = new ViewLoadedEventHandler();
			m_viewLoadedEvent = ExternalEvent.Create(m_viewLoadedEventHandler);
		}
		public void RegisterEvents(Document doc, ElementId observedViewId)
		{
			UIFramework.MainWindow mainWin = UIFramework.MainWindow.getMainWnd();
			if (mainWin != null)
			{
				// Picks the first open frame not already observed, so the pair is attached to
				// whichever frame comes first in getAllViews' order.
				List<MFCMDIChildFrameControl> viewCollection = mainWin.getAllViews();
				foreach (MFCMDIChildFrameControl c in viewCollection)
				{
					if (!m_observedFrames.Keys.Contains(c))
					{
						m_observedFrames.Add(c, new Tuple<Document, ElementId>(doc, observedViewId));
						c.IsClosing += Child_IsClosing;
						c.Loaded += Child_Loaded;
						break; //We can only observe the event of one 360 view, since we can currently not tell, for which 360 view the event was raised. So we must stop here
					}
				}
			}
		}
		public void UnregisterEvents()
		{
			// Keys are cast back to MFCMDIChildFrameControl to detach both handlers before the map
			// is emptied.
			foreach (object c in m_observedFrames.Keys)
			{
				MFCMDIChildFrameControl cChild = c as MFCMDIChildFrameControl;
				cChild.IsClosing -= Child_IsClosing;
				cChild.Loaded -= Child_Loaded;
			}
			m_observedFrames.Clear();
		}

		void Child_Loaded(object sender, EventArgs e)
		{
			MFCMDIChildFrameControl childFrame = sender as MFCMDIChildFrameControl;
			if (m_observedFrames.Keys.Contains(childFrame))
			{
				Tuple<Document, ElementId> t = m_observedFrames[childFrame];
				m_viewLoadedEventHandler.PrepareForNextEvent(t.Item1, t.Item2);
				m_viewLoadedEvent.Raise();
			}
		}

		void Child_IsClosing(object sender, EventArgs e)
		{
			MFCMDIChildFrameControl childFrame = sender as MFCMDIChildFrameControl;
			if (m_observedFrames.Keys.Contains(childFrame))
			{
				Tuple<Document, ElementId> t = m_observedFrames[childFrame];
				m_viewClosingEventHandler.PrepareForNextEvent(t.Item1, t.Item2);
				m_viewClosingEvent.Raise();
				// Removed after raising, so later events from this frame are ignored and the frame
				// can be chosen again by RegisterEvents.
				m_observedFrames.Remove(childFrame);
			}
		}
	}

	internal class ViewLoadedEventHandler : ViewEventHandler
	{
		public override void Execute(UIApplication app)
		{
			if (m_currentDocument != null && m_viewId != null)
			{
				if (PointStreamApp.Instance.m_docData.TryGetValue(m_currentDocument, out DocumentData docData))
				{
					docData.ViewLoaded(m_viewId, app);
					return;
				}
			}
			m_currentDocument = null;
			m_viewId = null;
		}
		public override string GetName()
		{
			return "QuabevelViewLoadedEventHandler";
		}
	}
}
