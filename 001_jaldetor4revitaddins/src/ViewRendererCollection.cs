/*
 * Keeps one ViewRenderer per view id, each pairing a renderer with a RevitRenderServer for that
 * view, and passes view lifecycle calls on to it. A view gets a panorama renderer when its
 * PanoData carries PanoCamData, otherwise a point cloud renderer. AddNewRendererForView starts the
 * renderer and, for panoramas, sets up navigation input; ViewLoaded can set that up again once the
 * window exists. SetPanoRenderer swaps the panorama shown, and ViewClosing and Stop stop renderers
 * before dropping them from the dictionary.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PointStreamRevit
{
	/// <summary>
	/// The renderers of a document's views: a point cloud renderer per view, a panorama renderer per panoramic view.
	/// </summary>
	public class ViewRendererCollection
	{
		/// <summary>
		/// Keyed by view id; adding a renderer again for the same view replaces its entry.
		/// </summary>
		public Dictionary<ElementId, ViewRenderer> m_viewRendererDict = new Dictionary<ElementId, ViewRenderer>();

		public bool ViewHasServer(ElementId viewId)
		{
			return m_viewRendererDict.ContainsKey(viewId);
		}

		public void AddNewRendererForView(UIView uiView, UIApplication uiApp, PanoData panoData, RenderSettings renderSettings)
		{
			CLI.IRenderer renderer;
			if (panoData?.PanoCamData != null)
			{
				CLI.PanoramaLoader panoLoader = ViewPanoCmd.CreatePanoLoader(panoData.PanoCamData, uiApp.ActiveUIDocument.Document);
				// If the panorama can't be loaded, nothing is added or changed for this view.
				if (panoLoader == null)
					return;
				renderer = new CLI.PanoRenderer(panoLoader);
			}
			else
			{
				renderer = new CLI.PointCloudRenderer();
			}

			ViewRenderer viewRenderer = new ViewRenderer(renderer, new RevitRenderServer(uiView, renderer, renderSettings));
			m_viewRendererDict[uiView.ViewId] = viewRenderer;
			viewRenderer.Start();

			if (panoData?.PanoCamData != null)
				viewRenderer.CreatePanoNavigationEventHandler(uiView.ViewId, uiApp, panoData.DefaultOrientation);
		}

		/// <summary>
		/// Shows another panorama in a panoramic view.
		/// </summary>
		public void SetPanoRenderer(ElementId viewId, CLI.PanoramaLoader panoLoader, ViewOrientation3D defaultOrientation)
		{
			// Does nothing for unknown views or for views whose renderer draws point clouds, so a
			// point cloud view never becomes a panorama here.
			if (!m_viewRendererDict.TryGetValue(viewId, out ViewRenderer viewRenderer) || viewRenderer.m_renderer is not CLI.PanoRenderer panoRenderer)
				return;
			panoRenderer.setPanoramaLoader(panoLoader);
			viewRenderer.SetPanoViewOrientationDefault(defaultOrientation);
		}

		public void SetTransformPointcloud(ElementId pointCloudInstanceId, Transform transform)
		{
			// Every view's renderer gets the call, together with the instance id.
			foreach (ViewRenderer viewRenderer in m_viewRendererDict.Values)
				viewRenderer.SetTransformPointcloud(pointCloudInstanceId, transform);
		}

		/// <summary>
		/// The view's window opened: a panoramic view now has a window to take the navigation input from.
		/// </summary>
		public void ViewLoaded(ElementId viewId, UIApplication uiApp, ViewOrientation3D panoDefaultOrientation)
		{
			// Without a default orientation, or for a view with no renderer, no navigation is set
			// up.
			if (panoDefaultOrientation == null || !m_viewRendererDict.TryGetValue(viewId, out ViewRenderer viewRenderer))
				return;
			viewRenderer.CreatePanoNavigationEventHandler(viewId, uiApp, panoDefaultOrientation);
		}

		public void ViewClosing(ElementId viewId)
		{
			if (!m_viewRendererDict.TryGetValue(viewId, out ViewRenderer viewRenderer))
				return;
			// Stopped before removal so no renderer is left running after it becomes unreachable.
			viewRenderer.Stop();
			m_viewRendererDict.Remove(viewId);
		}

		public void Stop()
		{
			foreach (ViewRenderer viewRenderer in m_viewRendererDict.Values)
				viewRenderer.Stop();
			// Cleared after the loop, because removing entries while iterating Values would throw.
			m_viewRendererDict.Clear();
		}
	}
}
