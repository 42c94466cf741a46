/*
 * Binds one native renderer, either a panorama or a point cloud renderer, to a DirectContext3D
 * server that draws into Revit views. Start registers and activates the server with Revit's
 * DirectContext3D service and starts the renderer's asynchronous loading. Stop undoes both and
 * releases the input hooks. The point cloud methods do nothing unless the renderer is a
 * PointCloudRenderer. For panoramas, CreatePanoNavigationEventHandler installs window input hooks
 * that drive the view's orientation.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;

namespace PointStreamRevit
{
	public class ViewRenderer
	{
		/// <summary>
		/// Point clouds currently added, keyed by Revit instance id; the render server receives
		/// this dictionary's live Values collection, so later adds and removes are visible to it.
		/// </summary>
		public Dictionary<Autodesk.Revit.DB.ElementId, CLI.Pointcloud> m_addedPointCloudInstanceIds;
		public RevitRenderServer m_revitRenderServer;
		public CLI.IRenderer m_renderer;
		private RevitHookTest.InputHookHelper m_inputHookHelper;

		public ViewRenderer(CLI.IRenderer renderer, RevitRenderServer drawingServer)
		{
			m_renderer = renderer;
			m_revitRenderServer = drawingServer;
			m_addedPointCloudInstanceIds = new Dictionary<ElementId, CLI.Pointcloud>();
			m_revitRenderServer.Pointclouds = m_addedPointCloudInstanceIds.Values;
		}

		public void SetTransformPointcloud(ElementId pointCloudInstanceId, Transform transform)
		{
			// A panorama renderer takes the transform through the render server; point clouds each
			// get their own matrix below.
			if (m_renderer is CLI.PanoRenderer)
			{
				m_revitRenderServer.SetTransform(transform);
			}
			else if (m_renderer is CLI.PointCloudRenderer)
			{
				CLI.PointCloudRenderer rndr = m_renderer as CLI.PointCloudRenderer;
				if (!m_addedPointCloudInstanceIds.TryGetValue(pointCloudInstanceId, out var pointCloud))
					return;
				Transform trns = Transform.CreateTranslation(pointCloud.referencePosition().ToXYZ());
				// Revit applies the right operand first: points are shifted by the cloud's
				// reference position, then by the instance transform. With reference position
				// (100,0,0) and an instance translation of (5,0,0), a point at the local origin
				// ends up at (105,0,0).
				Transform project = transform * trns;
				var m = project.ToMatrix();
				pointCloud.setMatrix(System.Numerics.Matrix4x4.Transpose(m));
			}
		}

		public void RemoveAllPointclouds()
		{
			if (!(m_renderer is CLI.PointCloudRenderer pointcloudRenderer))
				return;
			pointcloudRenderer.removeAll();
			m_addedPointCloudInstanceIds.Clear();
		}
		/// <summary>
		/// pointcloudname stays null unless a cloud was actually removed; removal from the renderer
		/// is by the cloud's name.
		/// </summary>
		public void RemovePointcloud(ElementId elementId, out string? pointcloudname)
		{
			pointcloudname = null;
			if (!(m_renderer is CLI.PointCloudRenderer pointcloudRenderer))
				return;
			if (!m_addedPointCloudInstanceIds.ContainsKey(elementId))
				return;
			pointcloudname = m_addedPointCloudInstanceIds[elementId].name();
			pointcloudRenderer.removeByName(pointcloudname);
			m_addedPointCloudInstanceIds.Remove(elementId);
		}

		public void AddPointcloud(CLI.Pointcloud pointcloud, Transform transform, ElementId pointCloudInstanceId)
		{
			if (!(m_renderer is CLI.PointCloudRenderer renderer))
				return;
			// A second add for the same instance id is ignored, keeping the first cloud and its
			// matrix.
			if (m_addedPointCloudInstanceIds.ContainsKey(pointCloudInstanceId))
				return;
			m_addedPointCloudInstanceIds.Add(pointCloudInstanceId, pointcloud);
			renderer.add(pointcloud);
			Transform trns = Transform.CreateTranslation(pointcloud.referencePosition().ToXYZ());
			Transform project = transform * trns;
			var m = project.ToMatrix();
			pointcloud.setMatrix(System.Numerics.Matrix4x4.Transpose(m));
			// Loading is restarted after each add so the new cloud gets streamed.
			renderer.startAsyncLoading();
		}

		public void Stop()
		{
			// First call cpp module
			m_renderer.stopAsyncLoading();
			// Stop revit renderer server
			ExternalService externalService = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService);
			externalService.RemoveServer(m_revitRenderServer.GetServerId());
			// The server is taken off both the registered and the active server lists.
			MultiServerService multiServerService = externalService as MultiServerService;
			var activeServers = multiServerService.GetActiveServerIds();
			activeServers.Remove(m_revitRenderServer.GetServerId());
			multiServerService.SetActiveServers(activeServers);
			if (m_inputHookHelper != null)
			{
				m_inputHookHelper.Dispose();
				m_inputHookHelper = null;
			}
		}

		public void Start()
		{
			// Add our custom drawing server to revit
			ExternalService externalService = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService);
			externalService.AddServer(m_revitRenderServer);
			MultiServerService multiServerService = externalService as MultiServerService;
			var activeServers = multiServerService.GetActiveServerIds();
			activeServers.Add(m_revitRenderServer.GetServerId());
			multiServerService.SetActiveServers(activeServers);
			// start asynchronous loading thread of renderer
			m_renderer.startAsyncLoading();
		}

		/// <summary>
		/// Does nothing if the id is not a 3D view. An existing hook helper just gets the new
		/// handler; the first call finds the view window by the view's name under Revit's main
		/// window and installs hooks on it.
		/// </summary>
		public void CreatePanoNavigationEventHandler(ElementId viewId, UIApplication uiApp, ViewOrientation3D defaultOrientation)
		{
			// First get the active view object
			View3D v = uiApp.ActiveUIDocument.Document.GetElement(viewId) as View3D;
			if (v == null)
				return;
			PanoNavigationEventHandler pne = new PanoNavigationEventHandler(v, defaultOrientation);
			if (m_inputHookHelper != null)
			{
				m_inputHookHelper.SetEventHandler(pne);
			}
			else
			{
				// Then need to get the handle of the 3D View window
				RevitHookTest.View3DHandleFinder f = new RevitHookTest.View3DHandleFinder(v.Name, uiApp.MainWindowHandle);
				System.IntPtr handle = f.FindHandle();
				m_inputHookHelper = new RevitHookTest.InputHookHelper(handle, pne);
				m_inputHookHelper.InstallHooks();
			}
		}

		internal void SetPanoViewOrientationDefault(ViewOrientation3D viewOrientation)
		{
			// Does nothing until hooks have been created by CreatePanoNavigationEventHandler.
			if (m_inputHookHelper != null)
				m_inputHookHelper.SetDefaultOrientation(viewOrientation);
		}
	}
}
