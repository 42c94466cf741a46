using System;
using System.Linq;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Logging;
using UIComponents;

namespace PointStreamRevit;

/// <summary>
/// "Point Cloud": chooses point clouds in the Quabevel window and inserts them into the project.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class InsertPointCloudCmd : IExternalCommand
{
    /// <summary>
    /// Nothing is inserted unless the window closes with OK and holds a result.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;

            var mainWindow = new MainWindow();
            // the last placed point cloud to align to
            mainWindow.Model.EnableInsertModeOriginToLastPlaced = new FilteredElementCollector(doc).OfClass(typeof(PointCloudInstance)).Any();
            // The owner keeps the modal window in front of Revit's main window.
            new WindowInteropHelper(mainWindow)
            {
                Owner = commandData.Application.MainWindowHandle
            };
            if (mainWindow.ShowDialog() != true || mainWindow.Model.Result == null)
                return Result.Cancelled;

            // Failed is returned when PointStreamApp reports that the insert did not succeed.
            return PointStreamApp.Instance.InsertPointClouds(commandData.Application, mainWindow.Model.Result) ? Result.Succeeded : Result.Failed;
        }
        catch (Exception ex)
        {
            LoggingSentry.CaptureExceptionAndMessage(ex);
            return Result.Failed;
        }
    }
}
