/*
 * Flips the shared render settings' Hidden flag, so each run alternates the state, and records the
 * toggle; any exception is logged and the command fails.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Logging;

namespace PointStreamRevit;

/*
 * Command - toggle visibility.
 */
[Transaction(TransactionMode.Manual)]
public class ToggleVisibilityCmd : IExternalCommand
{
  public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
  {
    try
    {
      PointStreamApp.Instance.m_renderSettingsViewModel.Hidden = !PointStreamApp.Instance.m_renderSettingsViewModel.Hidden;
      
      TrackedEventsRevit.VisibilityToggled();
      
      return Result.Succeeded;
    }
    catch (Exception ex)
    {
      LoggingSentry.CaptureExceptionAndMessage(ex);
      return Result.Failed;
    }
  }
}
