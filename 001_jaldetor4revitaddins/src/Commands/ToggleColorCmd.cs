/*
 * Reads which ribbon radio button is selected, turns its name into a point cloud render mode in
 * the shared render settings, and records the change for usage tracking.
 */
namespace PointStreamRevit;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Logging;
using CLI;
using RenderMode = CLI.RenderMode;

[Transaction(TransactionMode.Manual)]
public class ToggleColorCmd : IExternalCommand
{
  public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
  {
    var btnName = PointStreamApp.Instance.m_radioButtonGroup.Current.Name;
    switch (btnName)
    {
      case "ButtonColorNormal":
        PointStreamApp.Instance.m_renderSettingsViewModel.RenderMode = RenderMode.UnlitNormal;
        break;
      case "ButtonColorRgb":
        PointStreamApp.Instance.m_renderSettingsViewModel.RenderMode = RenderMode.Rgb;
        break;
      case "ButtonColorTomo":
        PointStreamApp.Instance.m_renderSettingsViewModel.RenderMode = RenderMode.Tomographic;
        break;
      case "ButtonColorScan":
        PointStreamApp.Instance.m_renderSettingsViewModel.RenderMode = RenderMode.Intensity;
        break;
      // An unknown button name leaves the mode unchanged and sends no tracking event.
      default:
        return Result.Failed;
    }
    
    // The mode is read back from the settings, so the event reports the value that was just
    // stored.
    TrackedEventsRevit.RenderModeSet(PointStreamApp.Instance.m_renderSettingsViewModel.RenderMode);

    return Result.Succeeded;
  }
}
