/*
 * Toggles distance-to-mesh colouring for the point cloud drawn in the active view. It finds the
 * renderer registered for the active view's id in the per-document data, and fails unless that
 * renderer is a PointCloudRenderer. A comparison mesh is built from the current selection only
 * when the renderer has none yet. It then flips the shared override flag, so running it again
 * switches the colouring off and keeps the mesh.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CLI;
using Logging;
using ModernWpf;

namespace PointStreamRevit;

[Transaction(TransactionMode.Manual)]
internal class ToggleAnalysisCmd : IExternalCommand
{
  public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
  {
    try
    {
      var uidoc = commandData.Application.ActiveUIDocument;
      var doc = uidoc?.Document;
      if (doc == null)
      {
        message = "No active document found.";
        return Result.Failed;
      }

      if (!PointStreamApp.Instance.m_docData.TryGetValue(doc, out var docData)) return Result.Failed;
      var renderer = docData.m_viewRendererCollection.m_viewRendererDict.GetValueOrDefault(doc.ActiveView.Id)?.m_renderer;
      if (renderer == null) return Result.Failed;
      if (renderer is not PointCloudRenderer) return Result.Failed;
      var pcr = renderer as PointCloudRenderer;
  
      // An existing mesh is reused, so a new selection has no effect here; UpdateAnalysisCmd is
      // what replaces the mesh.
      if(!pcr.hasMeshForDistanceColorization()) 
      {
        var tessellator = new UpdateAnalysisCmd.Tessellator();
        var mesh = tessellator.TessellateSelection(uidoc);
        if (mesh == null || mesh.numVertices() == 0 || mesh.numTriangles() == 0)
        {
          message = "No valid mesh could be created from the selected elements.";
          return Result.Failed;
        }
        
        pcr.setMeshForDistanceColorization(mesh);
      }

      PointStreamApp.Instance.m_renderSettingsViewModel.HasRenderModeOverride = !PointStreamApp.Instance.m_renderSettingsViewModel.HasRenderModeOverride;
      // The override mode is written on every run, but the flag flipped above decides whether it
      // applies.
      PointStreamApp.Instance.m_renderSettingsViewModel.RenderModeOverride = RenderMode.DistanceToMesh;
      
      return Result.Succeeded;
    }
    catch (Exception ex)
    {
      LoggingSentry.CaptureExceptionAndMessage(ex);
      return Result.Failed;
    }
  }
}
