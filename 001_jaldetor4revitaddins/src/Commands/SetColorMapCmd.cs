using System;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Logging;
using UIComponents;

namespace PointStreamRevit;

/// <summary>
/// "Color Map": the colour map and distance range of the quality analysis in the active view.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class SetColorMapCmd : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            // The indexers throw when the document or view has no entry; the catch turns that into
            // Failed.
            RenderSettings renderSettings = PointStreamApp.Instance.m_docData[uiDoc.Document].m_renderSettings[uiDoc.Document.ActiveView.Id];

            // The dialog starts from the current colour map, with distances in metres.
            var dialog = new ColorMapSelectionDialog(renderSettings.ColorMap, ColorMapUnits.Meters, PointStreamApp.EXPERIMENTAL);
            new WindowInteropHelper(dialog)
            {
                Owner = commandData.Application.MainWindowHandle
            };
            // Cancelling leaves the colour map untouched.
            if (dialog.ShowDialog() != true)
                return Result.Cancelled;

            // the view's renderer takes it when it draws next
            renderSettings.ColorMap = dialog.Model;
            uiDoc.RefreshActiveView();
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            LoggingSentry.CaptureExceptionAndMessage(ex);
            return Result.Failed;
        }
    }
}
