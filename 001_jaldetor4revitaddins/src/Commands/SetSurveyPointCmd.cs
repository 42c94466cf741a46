using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Logging;

namespace PointStreamRevit;

/// <summary>
/// "Set Survey Coordinate System": makes the project's shared (survey) coordinates those of a point cloud's reference
/// system, so that points of the cloud's system land where the cloud shows them.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class SetSurveyPointCmd : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;

            Reference pickRef;
            try
            {
                // Only point cloud instances can be picked. Esc throws OperationCanceledException,
                // which is tracked as cancelled rather than failed.
                pickRef = uiDoc.Selection.PickObject(ObjectType.Element, new PointCloudSelectionFilter(), "Select the point cloud whose coordinate system becomes the survey coordinate system");
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                TrackedEventsRevit.SurveyPointSet("Cancelled");
                return Result.Cancelled;
            }
            var pointCloudInstance = (PointCloudInstance)doc.GetElement(pickRef);

            // reference system -> point cloud (local) -> project (internal coordinates)
            Transform referenceToInternal = pointCloudInstance.GetTransform() * PointCloudUtils.GetReferenceTransform(pointCloudInstance).Inverse;
            // point clouds turn about the vertical only (the insert modes), so this is a turn about Z and a shift
            var decomposed = TransformUtils.DecomposeTransform(referenceToInternal);
            (XYZ axis, double angle) = decomposed.Rotation;

            // the origin of the reference system gets the shared coordinates (0, 0, 0), its angle the angle to true north
            using (Transaction transaction = new(doc, "Set survey coordinate system"))
            {
                transaction.Start();
                // The decomposed angle is about an axis that may point down. Flipping the sign
                // gives the angle about +Z, so 30° about (0,0,-1) becomes -30°. The point passed
                // here, in internal coordinates, gets the given shared position.
                doc.ActiveProjectLocation.SetProjectPosition(decomposed.Translation, new ProjectPosition(0, 0, 0, axis.Z < 0 ? -angle : angle));
                transaction.Commit();
            }

            TrackedEventsRevit.SurveyPointSet("Success");
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            LoggingSentry.CaptureExceptionAndMessage(ex);
            TrackedEventsRevit.SurveyPointSet("Failed");
            return Result.Failed;
        }
    }

    /// <summary>
    /// References are never allowed, so only whole elements can be picked.
    /// </summary>
    private class PointCloudSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem) => elem is PointCloudInstance;

        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}
