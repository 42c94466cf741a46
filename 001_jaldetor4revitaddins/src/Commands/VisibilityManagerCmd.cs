using System;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Logging;
using UIComponents.Dialogs;

namespace PointStreamRevit;

/// <summary>
/// "Visibility": shows and colours the point clouds of the active view one by one.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class VisibilityManagerCmd : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            ElementId viewId = uiDoc.Document.ActiveView.Id;
            DocumentData docData = PointStreamApp.Instance.m_docData[uiDoc.Document];
            RenderSettings renderSettings = docData.m_renderSettings[viewId];

            var visibilityManager = new VisibilityManager { Placement = PlacementMode.MousePoint, StaysOpen = false };
            ShowPointClouds(visibilityManager.Model, renderSettings, docData.m_viewRendererCollection.m_viewRendererDict.GetValueOrDefault(viewId), uiDoc);

            // the popup does not block: the command waits until it closes, so that its changes are made while the command runs
            var frame = new DispatcherFrame();
            visibilityManager.Closed += (sender, e) => frame.Continue = false;
            visibilityManager.IsOpen = true;
            Dispatcher.PushFrame(frame);
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            LoggingSentry.CaptureExceptionAndMessage(ex);
            return Result.Failed;
        }
    }

    /// <summary>
    /// Lists the point clouds of the view's settings; each change of an item goes to the settings and the view's renderer,
    /// and the item under the pointer is selected (highlighted) in Revit.
    /// </summary>
    internal static void ShowPointClouds(VisibilityManagerViewModel model, RenderSettings renderSettings, ViewRenderer viewRenderer, UIDocument uiDoc)
    {
        foreach (PointCloudProperties props in renderSettings.PointCloudProperties.Values)
        {
            var item = new VisibilityManagerItemViewModel { Name = props.PrettyName, IsVisible = props.Visible, Color = ToColorString(props.UniformColor) };
            item.PropertyChanged += (sender, e) =>
            {
                props.Visible = item.IsVisible;
                props.UniformColor = ToUniformColor(item.Color);
                if (props.ElementId != null && viewRenderer != null && viewRenderer.m_addedPointCloudInstanceIds.TryGetValue(props.ElementId, out CLI.Pointcloud pointcloud))
                {
                    pointcloud.Visible = props.Visible;
                    pointcloud.UniformColor = props.UniformColor;
                }
                if (e.PropertyName == nameof(VisibilityManagerItemViewModel.IsSelected) && item.IsSelected && props.ElementId != null)
                    uiDoc.Selection.SetElementIds(new List<ElementId> { props.ElementId });
                uiDoc.RefreshActiveView();
            };
            model.Items.Add(item);
        }
        model.UpdateAllItemsVisible();
    }

    // ARGB as "#RRGGBB"
    private static string ToColorString(uint argb) => "#" + (argb & 0xFFFFFF).ToString("X6");

    private static uint ToUniformColor(string color) => 0xFF000000 | Convert.ToUInt32(color.TrimStart('#'), 16);
}
