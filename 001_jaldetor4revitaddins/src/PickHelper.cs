using System;
using System.Numerics;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using CLI;

namespace PointStreamRevit
{
    class PickHelper
    {
        UIDocument m_uidoc;
        string m_pickMessage;

        private PickHelper(UIDocument uidoc, string pickMessage)
        {
            m_uidoc = uidoc;
            m_pickMessage = pickMessage;
        }

        /// <summary>
        /// Checks if the current view has a suitable sketch plane to pick a point on.
        /// </summary>
        /// <param name="origin">View origin.</param>
        /// <param name="normal">View normal.</param>
        /// <returns>True if there is a suitable sketch plane, false otherwise</returns>
        bool HasSuitableSketchPlane(out XYZ origin, out XYZ normal)
        {
            // Candidates: 3dView (ISO, for example), Plan View, Elevation View, Section View or Radar View
            View activeView = m_uidoc.ActiveView;
            if (activeView is View3D)
            {
                // Get current camera orientation/angle
                var view3d = activeView as View3D;
                var viewOrientation = view3d.GetOrientation();
                origin = viewOrientation.EyePosition + viewOrientation.ForwardDirection;
                normal = viewOrientation.ForwardDirection.Negate();
            }
            else
            {
                normal = activeView.ViewDirection;
                origin = activeView.Origin;
            }

            if (activeView.SketchPlane == null || !activeView.SketchPlane.IsValidObject)
            {
                // Check if there is an active sketch plane
                return false;
            }

            var angle = activeView.SketchPlane.GetPlane().Normal.DotProduct(normal);
            if (Math.Abs(angle) < 1e-2f)
            {
                // Check for orthogonality
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create a Sketch Plane to do picking.
        /// </summary>
        ScopedElement CreateSketchPlane(XYZ origin, XYZ normal)
        {
            ScopedElement sketchPlane = null;
            Document doc = m_uidoc.Document;
            Autodesk.Revit.DB.Plane plane = Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(normal, origin);
            using (Transaction sketchPlaneTransaction = new Transaction(doc, m_pickMessage))
            {
                sketchPlaneTransaction.Start();
                try
                {
                    SketchPlane newSketchPlane = SketchPlane.Create(doc, plane);
                    doc.ActiveView.SketchPlane = newSketchPlane;
                    doc.ActiveView.HideActiveWorkPlane();
                    sketchPlane = new ScopedElement(newSketchPlane.Id, doc);
                    sketchPlaneTransaction.Commit();
                }
                catch (Exception ex) { sketchPlaneTransaction.RollBack(); }
            }

            return sketchPlane;
        }

        /// <summary>
        /// Pick a point on the sketch plane
        /// </summary>
        /// <returns>Picked Point excatly on the sketch plane</returns>
        PickResult<XYZ> PickOnSketchPlane() {
            ScopedElement temporarySketchPlane = null;

            if (!HasSuitableSketchPlane(out var origin, out var normal))
            {
                // Create temporary SketchPlane
                temporarySketchPlane = CreateSketchPlane(origin, normal);
                if (temporarySketchPlane == null || temporarySketchPlane.ElementId == ElementId.InvalidElementId)
                {
                    // Cancel if something goes wrong creating it
                    return PickResult<XYZ>.Failure(PickFailureReason.NoSketchPlane);
                }
            }

            using (temporarySketchPlane)
            {
                try
                {
                    XYZ pickedPoint = m_uidoc.Selection.PickPoint(ObjectSnapTypes.None, m_pickMessage);
                    return PickResult<XYZ>.Success(pickedPoint);
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException ex)
                {
                    return PickResult<XYZ>.Failure(PickFailureReason.UserCancelled);
                }
            }
        }

        public static PickResult<XYZ> PickPoint(UIDocument uidoc, string prompt)
        {
            Document doc = uidoc.Document;
            View view = uidoc.ActiveView;

            var pickHelper = new PickHelper(uidoc, prompt);
            var sketchPlanePicked = pickHelper.PickOnSketchPlane();
            if (!sketchPlanePicked.Succeeded) return PickResult<XYZ>.Failure(sketchPlanePicked.Reason);


            if (!PointStreamApp.Instance.m_docData.TryGetValue(doc, out var docData))
                return PickResult<XYZ>.Failure(PickFailureReason.NoDocumentData);

            if (!docData.m_viewRendererCollection.m_viewRendererDict.TryGetValue(view.Id, out var renderer))
                return PickResult<XYZ>.Failure(PickFailureReason.NoRenderer);

            if (renderer.m_renderer is not PointCloudRenderer pointCloudRenderer)
                return PickResult<XYZ>.Failure(PickFailureReason.NoPointCloudRenderer);


            var res = pointCloudRenderer.pickPoint(sketchPlanePicked.Result!.ToVector3());
            if (!res.HasValue)
            {
                // search in window to provide a more robust fitting
                for (int tol = 1; tol <= 5; tol++)
                {
                    res = pointCloudRenderer.pickClosestPointWithTolerance(sketchPlanePicked.Result!.ToVector3(), tol);
                    if (res.HasValue)
                        break;
                }
            }

            if (res.HasValue)
                return PickResult<XYZ>.Success(res.Value.ToXYZ());
            else
                return PickResult<XYZ>.Failure(PickFailureReason.PointMiss);
        }

        /// <summary>
        /// Allows the user to pick a best-fit plane in the cloud based on a selected point and a tolerance radius.
        /// </summary>
        /// <param name="windowSize">The fixed window size for the fitting process, is the side length of an octree cell in meter at level 16. Provide a value greater than 0.</param>
        /// <param name="inlierThreshold">A point is considered an inlier if the distance between the point and the plane is less than this threshold.</param>
        /// <returns>
        /// A <see cref="CLI.Plane"/> representing the best-fit plane derived from the nearby points.
        /// </returns>
        public static PickResult<CLI.Plane> PickPlane(uint windowSize, float inlierThreshold, UIDocument uidoc)
        {
            if (windowSize == 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(windowSize), "Fit plane window size must be greater than 0");
            }

            Document doc = uidoc.Document;
            View view = uidoc.ActiveView;

            var pickHelper = new PickHelper(uidoc, "Pick plane");
            var sketchPlanePicked = pickHelper.PickOnSketchPlane();
            if (!sketchPlanePicked.Succeeded) return PickResult<CLI.Plane>.Failure(sketchPlanePicked.Reason);


            if (!PointStreamApp.Instance.m_docData.TryGetValue(doc, out var docData))
                return PickResult<CLI.Plane>.Failure(PickFailureReason.NoDocumentData);

            if (!docData.m_viewRendererCollection.m_viewRendererDict.TryGetValue(view.Id, out var renderer))
                return PickResult<CLI.Plane>.Failure(PickFailureReason.NoRenderer);

            if (renderer.m_renderer is not PointCloudRenderer pointCloudRenderer)
                return PickResult<CLI.Plane>.Failure(PickFailureReason.NoPointCloudRenderer);


            var plane = pointCloudRenderer.pickPlane(sketchPlanePicked.Result!.ToVector3(), windowSize, inlierThreshold);
            if (plane.HasValue)
                return PickResult<CLI.Plane>.Success(plane.Value);
            else
                return PickResult<CLI.Plane>.Failure(PickFailureReason.NoPlaneFound);
        }


        /// <summary>
        /// Checks if the view is supported to pick.
        /// </summary>
        internal static bool IsViewSupported(View activeView)
        {
            if (activeView == null)
                return false;

            return activeView is View3D || activeView is ViewPlan || activeView is ViewSection || activeView is ViewDrafting;
        }
    }
}
