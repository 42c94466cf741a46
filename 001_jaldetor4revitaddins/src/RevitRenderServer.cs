using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;

namespace PointStreamRevit
{
	/// <summary>
	/// Draws the image of a view's renderer into the view (a DirectContext3D server, one per view).
	/// </summary>
	public class RevitRenderServer : IDirectContext3DServer
	{
		// passes to let a synchronous reload (printing, exporting) finish loading before the image is taken
		private const int MaxSyncReloadPasses = 50;

		// the point size of 100 percent, in pixels
		private const float MaxPointSizeInPixels = 6.0f;

		private readonly Guid m_serverId = Guid.NewGuid();
		private readonly UIView m_uiView;
		private readonly CLI.IRenderer m_renderer;
		private Transform m_transform = Transform.Identity;

		public RenderSettings m_renderSettings;

		/// <summary>
		/// The point clouds the view's renderer draws (set by their ViewRenderer).
		/// </summary>
		public IEnumerable<CLI.Pointcloud> Pointclouds { get; set; } = new List<CLI.Pointcloud>();

		public RevitRenderServer(UIView uiView, CLI.IRenderer renderer, RenderSettings renderSettings)
		{
			m_uiView = uiView;
			m_renderer = renderer;
			m_renderSettings = renderSettings;
		}

		/// <summary>
		/// Load everything before drawing (printing and exporting).
		/// </summary>
		public bool SyncReload { get; set; }

		/// <summary>
		/// The last image drawn: BGRA32, FrameWidth x FrameHeight.
		/// </summary>
		public byte[] Frame { get; private set; }
		public int FrameWidth { get; private set; }
		public int FrameHeight { get; private set; }

		/// <summary>
		/// The transform of the point cloud instance a panorama belongs to.
		/// </summary>
		public void SetTransform(Transform transform)
		{
			m_transform = transform;
		}

		public Guid GetServerId() => m_serverId;
		public ExternalServiceId GetServiceId() => ExternalServices.BuiltInExternalServices.DirectContext3DService;
		public string GetName() => "Quabevel renderer";
		public string GetVendorId() => "Quabevel";
		public string GetDescription() => "Draws Quabevel point clouds and panoramas";
		public string GetApplicationId() => "";
		public string GetSourceId() => "";
		public bool UsesHandles() => false;
		public bool UseInTransparentPass(View dBView) => false;

		// each server draws its own view
		public bool CanExecute(View dBView) => dBView.Id == m_uiView.ViewId;

		// no box: the image covers the whole view
		public Outline GetBoundingBox(View dBView) => null;

		public void RenderScene(View dBView, DisplayStyle displayStyle)
		{
			// Hidden draws nothing and leaves the last Frame as it was.
			if (m_renderSettings.Hidden)
				return;

			Rectangle rectangle = m_uiView.GetWindowRectangle();
			// Window pixels scaled for printing and exporting: 800 x 600 at DpiScale 2 gives 1600
			// x 1200.
			int width = (int)((rectangle.Right - rectangle.Left) * m_renderSettings.DpiScale);
			int height = (int)((rectangle.Bottom - rectangle.Top) * m_renderSettings.DpiScale);
			// A window with no area draws nothing and keeps the previous frame.
			if (width <= 0 || height <= 0)
				return;

			// Views that are not 3D have no orientation, so the camera keeps its last pose.
			ViewOrientation3D orientation = (dBView as View3D)?.GetOrientation();
			if (m_renderer is CLI.PointCloudRenderer pointCloudRenderer)
			{
				pointCloudRenderer.setViewport(width, height);
				pointCloudRenderer.setRenderMode(m_renderSettings.EffectiveRenderMode);
				pointCloudRenderer.setBrightness(m_renderSettings.Brightness);
				pointCloudRenderer.setContrast(m_renderSettings.Contrast);
				// Colours are set before rendering so the frame shows the current mode.
				SetPointcloudColors(m_renderSettings.EffectiveRenderMode);
				if (m_renderSettings.EffectiveRenderMode == CLI.RenderMode.DistanceToMesh)
				{
					// the distances of the colour map's range, its pass/fail band and its warn band
					UIComponents.ColorMapModel colorMap = m_renderSettings.ColorMap;
					pointCloudRenderer.setColorizationRange(new CLI.Vector3(colorMap.MinDistance, colorMap.MinDistancePassFail, colorMap.MinDistanceWarn),
						new CLI.Vector3(colorMap.MaxDistance, colorMap.MaxDistancePassFail, colorMap.MaxDistanceWarn), colorMap.ColorMap);
				}
				// 50 percent at DpiScale 1 gives 3 pixels; at DpiScale 2, 6 pixels.
				pointCloudRenderer.setPointSize(m_renderSettings.PointSizePercentage / 100.0f * MaxPointSizeInPixels * m_renderSettings.DpiScale);
				if (orientation != null)
					pointCloudRenderer.setCameraPose(ToVector(orientation.EyePosition), ToVector(orientation.ForwardDirection), ToVector(orientation.UpDirection));
				Render(pointCloudRenderer.render, pointCloudRenderer.needsRedraw, pointCloudRenderer.getColorImage, width, height);
			}
			else if (m_renderer is CLI.PanoRenderer panoRenderer)
			{
				panoRenderer.setViewport(width, height);
				if (orientation != null)
				{
					// the panorama turns with its point cloud
					Transform inverse = m_transform.Inverse;
					// Taking the difference of two transformed points cancels the translation and
					// leaves only the rotation, which maps a direction into the point cloud's
					// frame. The camera stays at the origin.
					XYZ forward = inverse.OfPoint(orientation.ForwardDirection) - inverse.OfPoint(XYZ.Zero);
					XYZ up = inverse.OfPoint(orientation.UpDirection) - inverse.OfPoint(XYZ.Zero);
					panoRenderer.setCameraPose(CLI.Vector3.Zero, ToVector(forward), ToVector(up));
				}
				Render(panoRenderer.render, panoRenderer.needsRedraw, panoRenderer.getColorImage, width, height);
			}
		}

		// X-ray modes draw every point cloud in the X-ray colour, or in its own colour
		private void SetPointcloudColors(CLI.RenderMode renderMode)
		{
			// Only Tomo and TomoPreview use the X-ray colour.
			bool xRayColor = (renderMode == CLI.RenderMode.Tomo || renderMode == CLI.RenderMode.TomoPreview) && !m_renderSettings.UseCloudColorsInTomographicRenderModes;
			foreach (CLI.Pointcloud pointcloud in Pointclouds)
			{
				pointcloud.TomographicContrast = m_renderSettings.ContrastXRay;
				PointCloudProperties props = m_renderSettings.GetPointCloudProperties(pointcloud.name());
				// A cloud with no entry keeps its colour but still gets the X-ray contrast.
				if (props != null)
					pointcloud.UniformColor = xRayColor ? m_renderSettings.TomographicColor : props.UniformColor;
			}
		}

		private void Render(Action render, Func<bool> needsRedraw, Action<IntPtr, int, int> getColorImage, int width, int height)
		{
			render();
			// One render always. With SyncReload, more follow while a redraw is needed, up to 50
			// renders in all.
			for (int pass = 1; SyncReload && pass < MaxSyncReloadPasses && needsRedraw(); pass++)
				render();

			// 4 bytes per pixel with a row stride of width * 4: 1600 x 1200 takes 7,680,000 bytes.
			byte[] frame = new byte[width * height * 4];
			// Pinned so the native copy writes to a fixed address. The handle is freed even if the
			// copy throws.
			GCHandle handle = GCHandle.Alloc(frame, GCHandleType.Pinned);
			try
			{
				getColorImage(handle.AddrOfPinnedObject(), width * 4, height);
			}
			finally
			{
				handle.Free();
			}
			// The frame and its size change only after a complete copy; if the copy throws, the
			// previous frame stays.
			Frame = frame;
			FrameWidth = width;
			FrameHeight = height;
		}

		private static CLI.Vector3 ToVector(XYZ xyz)
		{
			return new CLI.Vector3(xyz.X, xyz.Y, xyz.Z);
		}
	}
}
