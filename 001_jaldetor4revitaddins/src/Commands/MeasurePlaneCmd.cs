/*
 * Revit command that lets the user pick a plane in a point cloud and turns the fitted plane into
 * the active view's work plane. Execute loops on the pick. A failure shows a short notification
 * near the cursor and, when the pick result allows it, asks again; success or cancel ends the
 * command. Pick outcomes are counted in static members that persist across runs until TrackEvents
 * reports them.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CLI;
using Logging;
using System;
using System.Collections.Generic;

namespace PointStreamRevit;

[Transaction(TransactionMode.Manual)]
class MeasurePlaneCmd : IExternalCommand
{
	/// <summary>
	/// Failure counts keyed by the reason's text and shared by every run of the command; two
	/// failures with the same reason leave its count at 2.
	/// </summary>
	private static Dictionary<string, int> Failures { get; set; } = new Dictionary<string, int>();
	private static int SuccessCount { get; set; }

	/// <summary>
	/// Fit parameters passed to every plane pick; only code in the same assembly can set them.
	/// </summary>
	public static float FitPlaneInlierThresholdInMeters { get; internal set; }
	public static uint FitPlaneWindowSize { get; internal set; }

	public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
	{
		try
		{
			var app = commandData.Application;
			var uiDoc = app?.ActiveUIDocument;
			// check if the active view is supported
			if (!PickHelper.IsViewSupported(uiDoc?.Document?.ActiveView))
			{
				message = "Measure plane is not supported for the current view type.";
				return Result.Failed;
			}

			while (true)
			{
				var pickResult = PickHelper.PickPlane(FitPlaneWindowSize, FitPlaneInlierThresholdInMeters, uiDoc);
				if (pickResult.Succeeded)
				{
					// now get a plane through the operation and create a new sketch plane from this
					var sketchPlane = CreateSketchPlaneFromPlane(uiDoc.Document, pickResult.Result);

					SuccessCount++;
					return Result.Succeeded;
				}
				else if (pickResult.Cancelled)
				{
					return Result.Cancelled;
				}
				else if (pickResult.Failed)
				{
					string reason = pickResult.Reason.ToString();
					Notification notification = new Notification($"Plane pick failed ({reason}).\nTry again or EXC to cancel.",
																 1.5F);
					notification.Show();
					Failures[reason] = Failures.GetValueOrDefault(reason, 0) + 1;

					if (!pickResult.CanRetry) return Result.Failed;
				}
				else
				{
					throw new InvalidOperationException("Unexpected result type");
				}
			}
		}
		catch (Exception ex)
		{
			LoggingSentry.CaptureExceptionAndMessage(ex);
			return Result.Failed;
		}
	}

	private SketchPlane CreateSketchPlaneFromPlane(Document doc, CLI.Plane fittedPlane)
	{
		// The command uses manual transaction mode, so creating the sketch plane and changing the
		// view need their own transaction.
		using (var trans = new Transaction(doc, "Create SketchPlane from Plane"))
		{
			trans.Start();

			// convert to Revit XYZ vectors
			XYZ normal = new XYZ(fittedPlane.mNormal.X, fittedPlane.mNormal.Y, fittedPlane.mNormal.Z).Normalize();
			XYZ origin = fittedPlane.mOrigin.ToXYZ();

			// create a consistent X-axis
			XYZ xAxis;
			// When the normal lies almost along X (both Y² and Z² below 1e-9), projecting BasisX
			// would give a near-zero vector, so BasisY is used instead. For normal (1,0,0) the
			// x-axis becomes (0,1,0) and the y-axis (0,0,1).
			if (normal.Y * normal.Y < 1e-9 && normal.Z * normal.Z < 1e-9)
			{
				xAxis = (XYZ.BasisY - XYZ.BasisY.DotProduct(normal) * normal).Normalize();
			}
			else
			{
				xAxis = (XYZ.BasisX - XYZ.BasisX.DotProduct(normal) * normal).Normalize();
			}

			// complete the orthogonal basis
			var yAxis = normal.CrossProduct(xAxis).Normalize();

			Autodesk.Revit.DB.Plane plane = Autodesk.Revit.DB.Plane.CreateByOriginAndBasis(origin, xAxis, yAxis);
			var sketchPlane = SketchPlane.Create(doc, plane);
			doc.ActiveView.SketchPlane = sketchPlane;
			doc.ActiveView.ShowActiveWorkPlane();

			trans.Commit();
			return sketchPlane;
		}
	}

	public static void TrackEvents()
	{
		if (Failures.Count > 0 || SuccessCount > 0)
			TrackedEventsRevit.MeasuredPlanes(SuccessCount, Failures);
	}
}
