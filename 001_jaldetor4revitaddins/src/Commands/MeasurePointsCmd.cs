/*
 * Revit command that places a marker family instance at each point the user picks on a point
 * cloud, repeating until the user cancels. Each placement commits its own transaction, so every
 * point is a separate undo step. Pick failures show a notification and are tallied by reason in
 * static counters that TrackEvents reports.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using CLI;
using Logging;
using System;
using System.Collections.Generic;

namespace PointStreamRevit
{
	[Transaction(TransactionMode.Manual)]
	public class MeasurePointsCmd : IExternalCommand
	{
		private static Dictionary<string, int> Failures { get; set; } = new Dictionary<string, int>();
		private static int SuccessCount { get; set; }

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try
			{
				// runs on the main thread
				UIDocument uiDoc = commandData?.Application?.ActiveUIDocument;
				Document doc = uiDoc?.Document;
				// check if the active view is supported
				if (!PickHelper.IsViewSupported(doc?.ActiveView))
				{
					message = "Measure points is not supported for the current view type.";
					return Result.Failed;
				}

				while (true)
				{
					var pickResult = PickHelper.PickPoint(uiDoc, "Pick point on point cloud or ESC to cancel");
					if (pickResult.Succeeded)
					{
						using (var trans = new Transaction(doc, "Create point annotation"))
						{
							trans.Start();
							CreatePickSymbol(doc, pickResult.Result);
							trans.Commit();
							SuccessCount++;
						}
						// update UI
						uiDoc.RefreshActiveView();
					}
					else if (pickResult.Cancelled)
					{
						// Cancelling is the normal way to leave the loop, so it reports success
						// and the placed points stay.
						return Result.Succeeded;
					}
					else
					{
						string reason = pickResult.Reason.ToString();
						Notification notification = new Notification($"Point pick failed ({reason})",
																	 1.5F);
						notification.Show();
						Failures[reason] = Failures.GetValueOrDefault(reason, 0) + 1;

						// A failure that cannot be retried also ends with success, keeping the
						// points already placed.
						if (!pickResult.CanRetry) return Result.Succeeded;
					}
				}
			}
			catch (Exception ex)
			{
				LoggingSentry.CaptureExceptionAndMessage(ex);
				return Result.Failed;
			}
		}

		/// <summary>
		/// Must run inside an open transaction, as Execute provides. The symbol is taken from the
		/// document, or loaded by name if absent; an exception is thrown when neither yields one.
		/// </summary>
		public void CreatePickSymbol(Document doc, XYZ position)
		{
			// determine if the symbol is in the document, otherwise try to load it
			var docUtils = new DocumentUtils(doc);

			var familySymbol = docUtils.GetFamilySymbol(Globals.PickPointFamilySymbolName) ??
							   docUtils.LoadFamilySymbol(Globals.PickPointFamilySymbolName) ??
							   throw new InvalidOperationException("Family symbol is not valid");

			// Revit requires a symbol to be activated before instances of it can be placed.
			if (!familySymbol.IsActive)
			{
				familySymbol.Activate();
			}

			// create the instance
			var instance = doc.Create.NewFamilyInstance(position, familySymbol, StructuralType.NonStructural);
		}

		public static void TrackEvents()
		{
			if (Failures.Count > 0 || SuccessCount > 0)
				TrackedEventsRevit.MeasuredPoints(SuccessCount, Failures);
		}
	}
}
