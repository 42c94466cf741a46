/*
 * Revit command that opens the add-in's settings dialog on the update page when a newer version is
 * known, and on the license page otherwise. Once the dialog closes it re-runs the license check in
 * non-quiet mode; any exception is logged and the command reports failure.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Logging;
using UIComponents;

namespace PointStreamRevit;

[Transaction(TransactionMode.Manual)]
public class LicenseCmd : IExternalCommand
{
	public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
	{
		try
		{
			SettingsWindow settingsWindow = new SettingsWindow();
			LicensedProduct licensedProduct = PointStreamApp.Instance.LicensedProduct;
			if (licensedProduct.UpdateAvailable())
			{
				settingsWindow.OpenUpdateSettingsPage();
			}
			else
			{
				settingsWindow.OpenLicenseSettingsPage();
			}
			// Parenting the WPF window to Revit's main window handle keeps the modal dialog above
			// Revit.
			new System.Windows.Interop.WindowInteropHelper(settingsWindow)
			{
				Owner = commandData.Application.MainWindowHandle
			};
			settingsWindow.ShowDialog();
			licensedProduct.RunLicenseCheck(quiet: false);
			return Result.Succeeded;
		}
		catch (Exception ex)
		{
			LoggingSentry.CaptureExceptionAndMessage(ex);
			return Result.Failed;
		}
	}
}
