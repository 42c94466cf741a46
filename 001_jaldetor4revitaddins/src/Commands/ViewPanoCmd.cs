/*
 * Opens a panoramic 3D view for a panorama camera symbol the user picks in the active document.
 * Execute checks the pick, reads the camera's stored pano data through PanoStorage, builds a
 * panorama loader via CreatePanoLoader, and then either reuses the current view (if it is already
 * a registered panoramic view) or creates a new perspective view. Both paths record the pano data
 * in the document's DocumentData, turn off cropping and section box, set clip planes, and activate
 * the view. Every early exit reports its outcome through TrackedEventsRevit.PanoOpened. The
 * selection filter and the symbol enumerator restrict picking to, and list, instances of the
 * PanoCam family symbol.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using UIComponents;

namespace PointStreamRevit
{
	/// <summary>
	/// Manual mode: the command opens and commits its own transaction around the view changes.
	/// </summary>
	[Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	internal class ViewPanoCmd : IExternalCommand
	{
		/// <summary>
		/// Far clip offset in feet, written into every view this command sets up; it has no
		/// initializer, so it stays 0 until something assigns it.
		/// </summary>
		public static double DefaultFarPlaneInFeet { get; set; }	// clipping of panoramas

		/// <summary>
		/// Near clip offset: 0.01 multiplied by Globals.ScaleMetersToFeet, read-only.
		/// </summary>
		public static double DefaultNearPlaneInFeet { get; } = 0.01 * Globals.ScaleMetersToFeet;	// clipping of panoramas

		public Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
		{
			try
			{
				UIDocument uiDoc = commandData.Application.ActiveUIDocument;
				Reference pickRef = null;
				try
				{
					// PickObject throws OperationCanceledException when the user escapes; the
					// filter only lets PanoCam family instances be highlighted.
					pickRef = uiDoc.Selection.PickObject(ObjectType.Element, new Quabevel360CamSelectionFilter(), "Select a Quabevel panorama symbol (" + Globals.PanoCamFamilySymbolName + ") to switch to panoramic view");
				}
				catch (Autodesk.Revit.Exceptions.OperationCanceledException)
				{
					// A cancelled pick returns Succeeded so Revit shows no error message.
					TrackedEventsRevit.PanoOpened("Local", "Cancelled");
					return Result.Succeeded;
				}

				if (pickRef == null)
				{
					message = "No panoramic camera symbol picked";
					TrackedEventsRevit.PanoOpened("Local", "NoCamSymbolPicked");
					return Result.Failed;
				}
				FamilyInstance pickedPanoCamInstance = uiDoc.Document.GetElement(pickRef) as FamilyInstance;
				if (pickedPanoCamInstance == null)
				{
					message = "No Family Instance Picked";
					TrackedEventsRevit.PanoOpened("Local", "NoFamilyInstancePicked");
					return Result.Failed;
				}
				PanoStorage pStor = new PanoStorage();
				PanoCamData panoData;
				// Fails both when nothing is stored on the instance and when the stored data comes
				// back null.
				if (!pStor.RetrievePanoData(pickedPanoCamInstance, out panoData) || panoData == null)
				{
					message = "No reference to panoramic image data";
					TrackedEventsRevit.PanoOpened("Local", "NoRefToPano");
					return Result.Failed;
				}
				ElementId pointCloudInstanceID = panoData.PointCloudInstanceId.ToElementId();

				CLI.PanoramaLoader panoLoader = CreatePanoLoader(panoData, uiDoc.Document);
				if (panoLoader == null)
				{
					message = "No pano.json file";
					TrackedEventsRevit.PanoOpened("Local", "PanoNotFound");
					return Result.Failed;
				}
				// Create panoramic view.
				string viewName = panoLoader.Name;
				Transform t = pickedPanoCamInstance.GetTransform();
				View3D? panoramicView = null;
				ViewOrientation3D viewOrientation = null;
				// The indexer throws if the document has no DocumentData entry; that lands in the
				// outer catch and yields Failed.
				DocumentData dd = PointStreamApp.Instance.m_docData[uiDoc.Document];
				using (Transaction tx = new Transaction(uiDoc.Document, "Create panoramic view"))
				{
					tx.Start();
					View view = commandData.View;
					// The current view is already panoramic, so it is reused and rebound to the
					// new camera instead of creating another view.
					if (dd.m_panoramicViews.ContainsKey(view.Id))
					{
						panoramicView = view as View3D;
						string basePanoViewName = "Panoramic View (" + viewName + ")";
						string panoramicViewName = CreateUniqueViewName(uiDoc.Document, basePanoViewName);
						panoramicView.Name = panoramicViewName;
						ViewOrientation3D currentOrientation = panoramicView.GetOrientation();
						// Keeps the user's current look direction and moves only the eye to the
						// picked camera's origin.
						viewOrientation = new ViewOrientation3D(t.Origin, currentOrientation.UpDirection, currentOrientation.ForwardDirection);
						dd.m_panoramicViews[view.Id] = new PanoData { PanoCamData = panoData, DefaultOrientation = viewOrientation };
						// Replaces the renderer of this view with the newly loaded panorama.
						dd.m_viewRendererCollection.SetPanoRenderer(view.Id, panoLoader, viewOrientation);

						// Show PanoCamInstance my un-hiding the PanoCam family(ies)
						EnumeratePanoCamFamilySymbols enumPanocam = new EnumeratePanoCamFamilySymbols(uiDoc.Document);
						// Camera symbols hidden while an earlier panorama was shown become visible
						// again, before the current one is hidden below.
						IEnumerable<ElementId> hiddenOnes = from el in enumPanocam.All() where el.IsHidden(panoramicView) select el.Id;
						if (hiddenOnes.Any())
							panoramicView.UnhideElements(hiddenOnes.ToList());
						panoramicView.HideElements(new List<ElementId> { pickedPanoCamInstance.Id });	// This is the PanoCam corresponding to the pano currently on screen.
					}
					else
					{
						// Uses the first ViewFamilyType whose family is ThreeDimensional as the
						// type of the new perspective view.
						View3D perspView = View3D.CreatePerspective(uiDoc.Document, (from x in new FilteredElementCollector(uiDoc.Document).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>() where x.ViewFamily == ViewFamily.ThreeDimensional select x).FirstOrDefault().Id);
						string basePanoViewName = "Panoramic View (" + viewName + ")";
						string panoramicViewName = CreateUniqueViewName(uiDoc.Document, basePanoViewName);
						perspView.Name = panoramicViewName;
						// New views start at the camera origin looking along +X with +Z up.
						viewOrientation = new ViewOrientation3D(t.Origin, new XYZ(0.0, 0.0, 1.0), new XYZ(1.0, 0.0, 0.0));
						dd.m_panoramicViews.Add(perspView.Id, new PanoData { PanoCamData = panoData, DefaultOrientation = viewOrientation });
						perspView.HideElements(new List<ElementId> { pickedPanoCamInstance.Id });

						panoramicView = perspView;
					}
					// Runs for both branches inside the same transaction, so the orientation,
					// disabled cropping and clip settings are committed together.
					panoramicView.SetOrientation(viewOrientation);
					panoramicView.CropBoxActive = false;
					panoramicView.CropBoxVisible = false;
					panoramicView.IsSectionBoxActive = false;
					panoramicView.get_Parameter(BuiltInParameter.VIEWER_BOUND_ACTIVE_FAR).Set(1);
					panoramicView.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR).Set(DefaultFarPlaneInFeet);
					panoramicView.get_Parameter(BuiltInParameter.VIEWER_BOUND_ACTIVE_NEAR).Set(1);
					panoramicView.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_NEAR).Set(DefaultNearPlaneInFeet);
					tx.Commit();
				}
				// Activated after the commit, since Revit refuses to change the active view while
				// a transaction is open.
				uiDoc.ActiveView = panoramicView;
				TrackedEventsRevit.PanoOpened("Local", "Success");
				return Result.Succeeded;
			}
			catch (Exception e)
			{
				// Any unexpected exception is logged and reported as Failed without setting
				// message.
				Logging.LoggingSentry.CaptureExceptionAndMessage(e);
				return Result.Failed;
			}
		}

		/// <summary>
		/// Resolves the point cloud model from the camera's stored point cloud instance id, finds
		/// the panorama matching the stored path in it, and asks for a loader. Each of the three
		/// lookups shows the same error dialog on failure and returns null; the first two also log
		/// which step failed.
		/// </summary>
		public static CLI.PanoramaLoader CreatePanoLoader(PanoCamData panoCamData, Document doc)
		{
			var pcMDS = PointStreamApp.Instance.GetPointCloudModel(panoCamData.PointCloudInstanceId.ToElementId(), doc, false);
			if (pcMDS == null)
			{
				RaiseFailedOpenFileError(panoCamData.Path);
				Logging.LoggingSentry.Write("Pano", "State", "SourceNotAvailable");
				return null;
			}
			var (pc, ps) = pcMDS.Value;

			var panoModel = ModelDataInteractive.FetchPanoramaModel(ps, pc, panoCamData.Path);
			if (panoModel == null)
			{
				RaiseFailedOpenFileError(panoCamData.Path);
				Logging.LoggingSentry.Write("Pano", "State", "PointCloudNoPanoFound");
				return null;
			}
			CLI.PanoramaLoader panoLoader = ModelDataInteractive.GetPanoramaLoader(ps, panoModel);
			if (panoLoader == null)
				RaiseFailedOpenFileError(panoCamData.Path);
			return panoLoader;
		}

		/// <summary>
		/// Appends a space and a freshly generated GUID to the base name, so repeated panoramas
		/// with the same loader name never share a view name; the document is not consulted.
		/// </summary>
		private string CreateUniqueViewName(Document doc, string baseName)
		{
			Guid guid = Guid.NewGuid();
			return $"{baseName} {guid.ToString()}";
		}

		/// <summary>
		/// Shows a modal dialog with only an OK button, naming the path that could not be opened.
		/// </summary>
		private static void RaiseFailedOpenFileError(string panoPath)
		{
			TaskDialog failedOpeningFileDialog = new TaskDialog("Panoramic image not found");
			failedOpeningFileDialog.MainInstruction = "The Quabevel panoramic image " + panoPath + " could not be opened.";
			failedOpeningFileDialog.MainContent = "Please make sure, that the project exists and the location is accessible. The data reference will be kept in the Revit document. When the source is available again, please re-open the Revit document.";
			failedOpeningFileDialog.CommonButtons = TaskDialogCommonButtons.Ok;
			failedOpeningFileDialog.Show();
		}
	}

	/// <summary>
	/// The panorama symbols (instances of the PanoCam family symbol) of a document.
	/// </summary>
	internal class EnumeratePanoCamFamilySymbols
	{
		private readonly Document m_doc;

		public EnumeratePanoCamFamilySymbols(Document doc)
		{
			m_doc = doc;
		}

		/// <summary>
		/// Returns an empty sequence when the PanoCam symbol is not loaded in the document.
		/// Otherwise the query is deferred: the collector runs each time the result is enumerated,
		/// so a caller that calls both Any and ToList scans the document twice.
		/// </summary>
		public IEnumerable<Element> All()
		{
			DocumentUtils docUtils = new DocumentUtils(m_doc);
			FamilySymbol panoCamSymbol = docUtils.GetFamilySymbol(Globals.PanoCamFamilySymbolName);
			if (panoCamSymbol == null)
				return Enumerable.Empty<Element>();

			return from el in new FilteredElementCollector(m_doc).OfClass(typeof(FamilyInstance))
				   let symbol = (el as FamilyInstance).Symbol
				   where symbol.Id == panoCamSymbol.Id
				   select el;
		}
	}

	/// <summary>
	/// Restrict element selection to Quabevel panorama cams.
	/// </summary>
	internal class Quabevel360CamSelectionFilter : Autodesk.Revit.UI.Selection.ISelectionFilter
	{
		/// <summary>
		/// Accepts an element only if it is a FamilyInstance whose Name equals
		/// Globals.PanoCamFamilySymbolName.
		/// </summary>
		public bool AllowElement(Element elem)
		{
			FamilyInstance fi = elem as FamilyInstance;
			if (fi == null)
				return false;
			string symbolName = fi.Name;
			if (symbolName != Globals.PanoCamFamilySymbolName)
				return false;
			return true;
		}

		public bool AllowReference(Reference reference, XYZ position)
		{
			// Rejects every reference; whether an element can be picked is decided only by
			// AllowElement.
			return false;
		}
	}
}
