using System;
using System.Collections.Generic;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Logging;
using UIComponents;
using UIComponents.Dialogs;

namespace PointStreamRevit;

/// <summary>
/// "Public URL": inserts the point cloud behind a public URL.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class InsertUrlCmd : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            var dialog = new InsertUrlDialog { DialogMode = InsertUrlDialogMode.Insert };
            // The owner keeps the modal dialog in front of Revit's main window.
            new WindowInteropHelper(dialog)
            {
                Owner = commandData.Application.MainWindowHandle
            };
            // Closing without OK, or with no result, inserts nothing.
            if (dialog.ShowDialog() != true || dialog.InsertResult == null)
                return Result.Cancelled;

            // The single result goes through the same list-based insert path as the "Point Cloud"
            // command.
            return PointStreamApp.Instance.InsertPointClouds(commandData.Application, new List<InsertResultType> { dialog.InsertResult }) ? Result.Succeeded : Result.Failed;
        }
        catch (Exception ex)
        {
            LoggingSentry.CaptureExceptionAndMessage(ex);
            return Result.Failed;
        }
    }
}
