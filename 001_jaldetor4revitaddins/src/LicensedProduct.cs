/*
 * Tracks the add-in's license and version state and reflects it in the Revit ribbon and in point
 * cloud rendering. RunLicenseCheck queries the license and the latest release on a background
 * task, stores the results in a LicenseEventHandler, and raises an ExternalEvent so that Revit
 * runs the handler's Execute on its main thread. Execute updates the license button and licensed
 * panels, copies the results back into LicensedProduct, and removes or recreates point cloud
 * views. ShowLicenseDialogOnce shows the first-license window at most once per LicensedProduct.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CLI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace PointStreamRevit;

class LicensedProduct
{
	public string CurrentVersion { get; set; } = "";
	public string LatestVersion { get; set; } = "";
	public LicenseCheckResult LicenseValid { get; set; } = LicenseCheckResult.NOT_CHECKED;

	// UI components
	private PushButton m_btnLicense;
	private List<RibbonPanel> m_licensedRibbonPanels;

	// communicate back to the licensed product page
	private LicenseEventHandler m_licenseEventHandler;
	private ExternalEvent m_licenseEvent;

	private Lazy<bool> m_showLicenseDialogOnce;

	// --- --- --- --- --- ---
	// Public Interface

	public LicensedProduct (PushButton btnLicense, List<RibbonPanel> licensedRibbonPanels)
	{
		m_btnLicense = btnLicense;
		m_licensedRibbonPanels = licensedRibbonPanels;

		// register an external event
		m_licenseEventHandler = new LicenseEventHandler(m_btnLicense, m_licensedRibbonPanels);
		m_licenseEvent = ExternalEvent.Create(m_licenseEventHandler);

		// lazy init, showLicenseDialog will be called at most once
		m_showLicenseDialogOnce = new(() =>
		{
			var firstTimePopup = new UIComponents.FirstLicenseWindow();
			firstTimePopup.ShowDialog();
			RunLicenseCheck(false);
			return true;
		});
	}

	/// <summary>
	/// Compares numerically via System.Version, so "1.10.0" counts as newer than "1.9.0". An empty
	/// LatestVersion, meaning no known release, short-circuits to false.
	/// </summary>
	public bool UpdateAvailable()
	{
		return LatestVersion != "" && new Version(CurrentVersion) < new Version(LatestVersion);
	}

	public void RunLicenseCheck(bool quiet = true)
	{
		// Quiet is stored on the handler before the task starts, because the handler's Execute
		// reads it later to decide whether to show the license dialog.
		m_licenseEventHandler.Quiet = quiet;
		// The checks run off Revit's main thread; raising the external event hands the results
		// back to be applied where Revit API calls are allowed.
		System.Threading.Tasks.Task.Run(() =>
		{
			try
			{
				CheckForLicense();
				CheckForUpdate();
				FireLicenseEvent();
			}
			catch (Exception ex)
			{
				Logging.LoggingSentry.CaptureExceptionAndMessage(ex);
			}
		});
	}

	public void ShowLicenseDialogOnce()
	{
		// A valid license returns without reading the Lazy, so the window can still appear on a
		// later call if the license becomes invalid.
		if (LicenseValid == LicenseCheckResult.OK)
		{
			return;
		}

		var _ = m_showLicenseDialogOnce.Value;
	}

	// --- --- --- --- --- ---
	// Internal implementation

	private LicenseCheckResult CheckForLicense()
	{
		QuabevelForRevitLicenseCheck licenseCheck = new();
		var result = licenseCheck.check();
		// Results go to the handler rather than to this object; LicenseEventHandler.Execute copies
		// them back on the main thread.
		m_licenseEventHandler.LicenseValid = result;
		return result;
	}
	private bool CheckForUpdate()
	{
		QuabevelForRevitLicenseCheck licenseCheck = new();
		m_licenseEventHandler.CurrentVersion = licenseCheck.CurrentVersion;

		var productInfo = new ProductInfo();
		var result = licenseCheck.latestVersion(ref productInfo, "release", "win64");
		// A failed lookup leaves LatestVersion empty, which both UpdateAvailable and the handler
		// treat as no update.
		if (result != LicenseCheckResult.OK)
		{
			m_licenseEventHandler.LatestVersion = "";
		}
		else
		{
			m_licenseEventHandler.LatestVersion = productInfo.Version ?? "";
		}

		return UpdateAvailable();
	}
	private void FireLicenseEvent()
	{
		m_licenseEvent.Raise();
	}
}

/// <summary>
/// Applies a license check result inside Revit's API context; LicensedProduct fills its properties
/// from the background task before raising the event.
/// </summary>
class LicenseEventHandler : IExternalEventHandler
{
	private PushButton m_licenseButton;
	private IEnumerable<RibbonPanel> m_licensedPanels;

	public string CurrentVersion { get; internal set; }
	public string LatestVersion { get; internal set; }
	public CLI.LicenseCheckResult LicenseValid { get; internal set; }
	public bool Quiet { get; internal set; }

	public LicenseEventHandler(PushButton licenseButton, IEnumerable<RibbonPanel> licensedPanels)
	{
		m_licenseButton = licenseButton;
		m_licensedPanels = licensedPanels;
		Quiet = true;
	}

	public void Execute(UIApplication app)
	{
		// update ribbon panel and button
		if (LicenseValid != LicenseCheckResult.OK)
		{
			// An invalid license takes precedence over an available update, so the update icon
			// appears only with a valid license.
			LicenseNotValidUi();
		}
		else if (LatestVersion != "" && new Version(CurrentVersion) < new Version(LatestVersion))
		{
			UpdateAvailableUi();
		}
		else
		{
			SetDefaultUi();
		}

		// update PointStreamApp
		var licProduct = PointStreamApp.Instance.LicensedProduct;
		// Writes the results back so LicensedProduct's properties reflect the last completed
		// check.
		licProduct.CurrentVersion = CurrentVersion;
		licProduct.LatestVersion = LatestVersion;
		licProduct.LicenseValid = LicenseValid;

		// propagate license state to views by adding or removing point clouds
		if (LicenseValid != CLI.LicenseCheckResult.OK)
		{
			// remove all pointclouds from view renderer and redraw
			foreach (var docData in PointStreamApp.Instance.m_docData.Values)
			{
				// An invalid license clears point clouds from the renderer of every view in every
				// tracked document.
				foreach (var viewRenderer in docData.m_viewRendererCollection.m_viewRendererDict.Values)
				{
					viewRenderer.RemoveAllPointclouds();
				}
			}
		}
		else
		{
			// add instances to view renderer and redraw
			// check if the pano asset was created before
			Document doc = app.ActiveUIDocument?.Document;
			ElementId panoViewId = app.ActiveUIDocument?.ActiveView?.Id;
			// Point cloud views are recreated for every PointCloudInstance in the active document
			// unless the active view is a panoramic view already tracked for it. With no tracked
			// data for the document, panoData is null and the views are created too.
			if (null != doc && null != panoViewId)
			{
				var docData = PointStreamApp.Instance.m_docData.GetValueOrDefault(doc);
				var panoData = docData?.m_panoramicViews.GetValueOrDefault(panoViewId);
				if (null == panoData)
				{
					var pointCloudInstances = new FilteredElementCollector(doc)
						.OfClass(typeof(PointCloudInstance))
						.Select(el => el as PointCloudInstance);
					foreach (var pci in pointCloudInstances)
					{
						PointStreamApp.Instance.CreatePointCloudView(pci, doc, panoViewId);
					}
				}
			}
		}

		// redraw
		app.ActiveUIDocument?.UpdateAllOpenViews();
	}

	private void SetDefaultUi()
	{
		m_licenseButton.LargeImage = ResourceHelper.LoadBitmapFromResource("icons/config-light-32.png", System.Reflection.Assembly.GetExecutingAssembly());
		m_licenseButton.ToolTip = "Show license information";

		foreach (var panel in m_licensedPanels)
		{
			panel.Enabled = true;
		}
	}

	private void LicenseNotValidUi()
	{
		// ribbon state
		m_licenseButton.LargeImage = ResourceHelper.LoadBitmapFromResource("icons/config-overlay-excltri-light-32.png", System.Reflection.Assembly.GetExecutingAssembly());
		m_licenseButton.ToolTip = "License not activated, low quality rendering only.";

		foreach (var panel in m_licensedPanels)
		{
			panel.Enabled = false;
		}

		// show user friendly message on startup
		if (!Quiet)
		{
			// runs on the main thread
			if (PointStreamApp.Instance.PointStreamEngine.AccessObjects.Any())
			{
				TaskDialog taskDialog = new TaskDialog("License not active")
				{
					MainInstruction = "Disabling advanced point cloud rendering!",
					MainContent = "Please activate your license, request a trial version or purchase a license to enjoy the full point cloud rendering quality.",
					CommonButtons = TaskDialogCommonButtons.Ok
				};
				taskDialog.Show();
			}
		}
	}

	private void UpdateAvailableUi()
	{
		// ribbon state
		m_licenseButton.LargeImage = ResourceHelper.LoadBitmapFromResource("icons/config-overlay-ball-light-32.png", System.Reflection.Assembly.GetExecutingAssembly());
		m_licenseButton.ToolTip = $"New version {LatestVersion} available";

		foreach (var panel in m_licensedPanels)
		{
			panel.Enabled = true;
		}
	}

	/// <summary>
	/// Name Revit uses to identify this external event handler.
	/// </summary>
	public string GetName()
	{
		return "QuabevelUpdateAvailableEventHandler";
	}
}
