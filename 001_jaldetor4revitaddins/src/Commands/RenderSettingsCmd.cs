using System;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Logging;

namespace PointStreamRevit;

/// <summary>
/// "Settings": the advanced point cloud display settings of the active view.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class RenderSettingsCmd : IExternalCommand
{
    /// <summary>
    /// The window edits the view model's settings in place. Any way of closing it counts as
    /// Succeeded.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            RenderSettingsViewModel renderSettingsViewModel = PointStreamApp.Instance.m_renderSettingsViewModel;
            // RenderSettings is null when the active view has no point cloud display settings.
            if (renderSettingsViewModel.RenderSettings == null)
            {
                message = "The active view has no point cloud display settings.";
                return Result.Failed;
            }

            var window = new RenderSettingsWindow(renderSettingsViewModel);
            new WindowInteropHelper(window)
            {
                Owner = commandData.Application.MainWindowHandle
            };
            window.ShowDialog();
            // Redraws the view so the edited settings show.
            commandData.Application.ActiveUIDocument.RefreshActiveView();
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            LoggingSentry.CaptureExceptionAndMessage(ex);
            return Result.Failed;
        }
    }
}
