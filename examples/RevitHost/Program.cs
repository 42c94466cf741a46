using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.PointClouds;
using Autodesk.Revit.UI;
using RevitStandIn;

namespace RevitHostExample
{
    /// <summary>
    /// Revit's part around the add-in, with the Revit stand-in: load the add-in its manifest names, open a project holding
    /// a Quabevel point cloud, activate a 3D view, press ribbon buttons, run the queued external events, close, shut down.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main()
        {
            var host = new RevitHost("2025");

            // Revit reads the manifest in its Addins folder and starts the application it names
            string manifestPath = Path.Combine(AppContext.BaseDirectory, "PointStreamRevit.addin");
            XElement addIn = XDocument.Load(manifestPath).Root.Elements("AddIn").Single(a => (string)a.Attribute("Type") == "Application");
            string assemblyPath = Path.Combine(Path.GetDirectoryName(manifestPath), (string)addIn.Element("Assembly"));
            Result started = host.LoadApplication(assemblyPath, (string)addIn.Element("FullClassName"), Guid.Parse((string)addIn.Element("AddInId")));
            Console.WriteLine("OnStartup: " + started);
            if (started != Result.Succeeded)
                return 1;

            // a saved project with a point cloud type of the add-in's engine ("Quabevel") and an instance of it
            Document document = host.CreateDocument(false);
            using (var transaction = new Transaction(document, "Point cloud"))
            {
                transaction.Start();
                PointCloudType type = PointCloudType.Create(document, "Quabevel", "Scan");
                PointCloudInstance.Create(document, type.Id, Transform.Identity);
                transaction.Commit();
            }
            host.OpenDocument(document);
            host.ActivateView(new FilteredElementCollector(document).OfClass(typeof(View3D)).Cast<View3D>().First());

            // each button runs if its panel is enabled and its availability class allows it
            Press(host, "ButtonColorTomo");
            Press(host, "ButtonToggleVisibility");
            Press(host, "ButtonVisibilityManager");
            host.AnswerEscape();
            Press(host, "ButtonSetSurveyPt");

            // the add-in's licence check runs on a worker thread and raises an external event; Revit runs the queued ones
            RibbonItem licenseButton = host.FindRibbonItem("ButtonLicense");
            string toolTip = licenseButton.ToolTip;
            while (licenseButton.ToolTip == toolTip && host.WaitForExternalEvent(TimeSpan.FromSeconds(30)))
                Console.WriteLine("External events run: " + host.RunExternalEvents());
            Console.WriteLine("Licence: " + licenseButton.ToolTip);
            Press(host, "ButtonColorRgb");

            host.CloseDocument(document);
            host.Shutdown();
            Console.WriteLine("OnShutdown done");
            return 0;
        }

        private static void Press(RevitHost host, string buttonName)
        {
            Result? result = host.PressButton(buttonName);
            Console.WriteLine(buttonName + ": " + (result == null ? "not available" : result + " " + host.LastMessage));
        }
    }
}
