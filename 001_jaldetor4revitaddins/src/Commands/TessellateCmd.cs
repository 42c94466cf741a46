using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CLI;
using Logging;

namespace PointStreamRevit;

/// <summary>
/// "TessellateGeometry" (experimental): tessellates the selected elements into the mesh the quality analysis of the active
/// view measures the points' distances to, before the analysis is on (UpdateAnalysisCmd does the same while it is on),
/// and tells how many triangles it made.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class TessellateCmd : IExternalCommand
{
    /// <summary>
    /// Builds the mesh from the current selection. With an empty selection there are no triangles
    /// and the command fails.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;
            if (!PointStreamApp.Instance.m_docData.TryGetValue(doc, out var docData)
                || docData.m_viewRendererCollection.m_viewRendererDict.GetValueOrDefault(doc.ActiveView.Id)?.m_renderer is not PointCloudRenderer pcr)
            {
                message = "The active view shows no Quabevel point clouds.";
                return Result.Failed;
            }

            // A new Tessellator per run, so its vertex and index lists start empty.
            var tessellator = new UpdateAnalysisCmd.Tessellator();
            TriangleMesh mesh = tessellator.TessellateSelection(uiDoc);
            if (mesh.numTriangles() == 0)
            {
                message = "No valid mesh could be created from the selected elements.";
                return Result.Failed;
            }

            // Replaces any mesh the renderer already measures distances to.
            pcr.setMeshForDistanceColorization(mesh);

            TaskDialog dialog = new TaskDialog("Tessellate geometry");
            // The element count includes selected elements that gave no geometry.
            dialog.MainInstruction = tessellator.TriangleCount + " triangles from " + uiDoc.Selection.GetElementIds().Count + " selected elements";
            dialog.MainContent = "The quality analysis measures the distances of the points to them.";
            dialog.CommonButtons = TaskDialogCommonButtons.Ok;
            dialog.Show();
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            LoggingSentry.CaptureExceptionAndMessage(ex);
            return Result.Failed;
        }
    }
}
