/*
 * Runs as a Revit external application: it registers a custom point cloud engine, builds a ribbon
 * tab of insert, display, analysis, tools and help commands, and keeps per-document state in
 * m_docData keyed by the Revit Document. Revit events drive that state. Creating or opening a
 * document, or activating a view, adds an entry. View activation creates render settings and a
 * ViewRenderer for the view and attaches point cloud instances to it. Document changes forward
 * moves, additions and deletions to the renderers, and closing stops the renderers and drops the
 * entry. Printing and image or PDF export switch every renderer to SyncReload with a raised
 * DpiScale, and the matching Printed or Exported event resets them. OnStartup must run before any
 * handler, because it creates the dictionary, engine, updater and view-event objects that the
 * handlers use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.PointClouds;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using UIComponents.Properties;
using Settings = UIComponents.Properties.Settings;
using UIComponents;
using UIComponents.ProjectSources;

namespace PointStreamRevit
{
    /// <summary>
    /// Revit loads this class and calls OnStartup and OnShutdown; commands reach the engine, ribbon
    /// items and document data through the static Instance that OnStartup sets.
    /// </summary>
    public class PointStreamApp : IExternalApplication
    {
        /// <summary>
        /// Assigned in OnStartup, so it stays null until Revit has started the application.
        /// </summary>
        internal static PointStreamApp Instance;
        /// <summary>
        /// Created in OnStartup from the license button and the Display and Tools panels;
        /// InitPointCloudAccess and CreatePointCloudView consult it before showing or rendering
        /// clouds.
        /// </summary>
        private LicensedProduct m_licensedProduct;

        internal LicensedProduct LicensedProduct
        {
            get => m_licensedProduct;
            private set { m_licensedProduct = value; }
        }

        /// <summary>
        /// Per-document state holding view renderers, render settings per view ElementId and
        /// panoramic views. Entries are added on document creation or opening, or on the first view
        /// activation, and removed on closing or cleared on application closing. Several handlers
        /// index it directly, so a document without an entry raises KeyNotFoundException, which the
        /// surrounding try blocks log.
        /// </summary>
        public Dictionary<Document, DocumentData> m_docData;

        /// <summary>
        /// Registered with Revit under EngineIdentifier; its AccessObjects dictionary, keyed by
        /// point cloud name, supplies the PointStreamAccess used for each cloud.
        /// </summary>
        private PointStreamEngine m_pointStreamEngine;
        public PointStreamEngine PointStreamEngine
        {
            get => m_pointStreamEngine;
            private set { m_pointStreamEngine = value; }
        }

        /// <summary>
        /// View model for the active view's render settings; OnViewActivated swaps its
        /// RenderSettings, and its PropertyChanged event drives ribbon state through
        /// OnRenderSettingsChanged.
        /// </summary>
        public RenderSettingsViewModel m_renderSettingsViewModel;
        /// <summary>
        /// Holds the four color-mode toggles; OnRenderSettingsChanged selects one by button name,
        /// so those names must match the ones given in OnStartup.
        /// </summary>
        public RadioButtonGroup m_radioButtonGroup;
        /// <summary>
        /// Point size selector whose member names map to 50, 20 and 5 percent in
        /// PointSizeComboCurrentChanged and back again in OnRenderSettingsChanged.
        /// </summary>
        public ComboBox m_comboBoxPointSize;
        /// <summary>
        /// Receives the point size percentage in OnRenderSettingsChanged, and only when it has been
        /// set.
        /// </summary>
        public TextBox m_textBox;

        /// <summary>
        /// Kept so ToggleVisibilityButton can swap its icon between the on and off images.
        /// </summary>
        public PushButton m_toggleVisibilityBtn;
        /// <summary>
        /// Assigned only when EXPERIMENTAL is set and the Analyze panel exists;
        /// ToggleAnalysisButton uses it and is called only under the same condition.
        /// </summary>
        public PushButton m_toggleAnalysisBtn;
        /// <summary>
        /// Kept so TogglePanosVisibilityButton can reflect whether pano symbols are hidden in the
        /// active view.
        /// </summary>
        public PushButton m_togglePanosBtn;

        /// <summary>
        /// Built in OnStartup over a PointCloudInstance class filter; registered for each document
        /// on creation and opening, and unregistered when that document closes.
        /// </summary>
        private PanoCamUpdater m_panoCamUpdater;

        /// <summary>
        /// Registered for the active view on every activation and unregistered once in OnShutdown.
        /// </summary>
        private ViewEvents m_viewEvents;

        //exit and save user settings
        public Result OnShutdown(UIControlledApplication application)
        {
            // Each removal here matches a subscription in OnStartup; a new delegate built from the
            // same instance method compares equal to the subscribed one, so -= detaches it.
            application.ViewActivated -= new EventHandler<ViewActivatedEventArgs>(OnViewActivated);
            application.ControlledApplication.DocumentCreated -= new EventHandler<Autodesk.Revit.DB.Events.DocumentCreatedEventArgs>(OnDocumentCreated);
            application.ControlledApplication.DocumentOpened -= new EventHandler<Autodesk.Revit.DB.Events.DocumentOpenedEventArgs>(OnDocumentOpened);
            application.ControlledApplication.DocumentClosing -= new EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs>(OnDocumentClosing);
            application.ControlledApplication.DocumentChanged -= new EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(OnDocumentChanged);
            application.ApplicationClosing -= new EventHandler<ApplicationClosingEventArgs>(OnApplicationClosing);
            application.ControlledApplication.DocumentPrinting -= new EventHandler<Autodesk.Revit.DB.Events.DocumentPrintingEventArgs>(OnDocumentPrinting);
            application.ControlledApplication.DocumentPrinted -= new EventHandler<Autodesk.Revit.DB.Events.DocumentPrintedEventArgs>(OnDocumentPrinted);
            application.ControlledApplication.FileExporting -= new EventHandler<Autodesk.Revit.DB.Events.FileExportingEventArgs>(OnFileExporting);
            application.ControlledApplication.FileExported -= new EventHandler<Autodesk.Revit.DB.Events.FileExportedEventArgs>(OnFileExported);
            application.ControlledApplication.DocumentSaving -= new EventHandler<Autodesk.Revit.DB.Events.DocumentSavingEventArgs>(OnDocumentSaving);
            application.ControlledApplication.DocumentSavingAs -= new EventHandler<Autodesk.Revit.DB.Events.DocumentSavingAsEventArgs>(OnDocumentSavingAs);

            // Uses the same identifier as the registration in OnStartup, so the engine Revit holds
            // is the one removed.
            PointCloudEngineRegistry.UnregisterPointCloudEngine(PointStreamRevit.PointStreamEngine.EngineIdentifier);
            // Releases the view events that OnViewActivated registered for each activated view.
            m_viewEvents.UnregisterEvents();

            // Persists the user settings, including values that commands or dialogs changed during
            // the session.
            Settings.Default.Save();
            // Frees the renderer's cache after every renderer has been stopped by the closing
            // handlers.
            CLI.PointCloudRenderer.destroyCache();

            // The measure commands report their tracked events before Deinit shuts the tracker
            // down, so they still have a tracker to report to.
            MeasurePointsCmd.TrackEvents();
            MeasurePlaneCmd.TrackEvents();
            Logging.EventTracker.Inst.Deinit();

            return Result.Succeeded;
        }

        /// <summary>
        /// Builds URL-type help pointing at an HTML page in the Help folder beside the add-in
        /// assembly; for example "License" gives &lt;assembly folder&gt;/Help/License.html.
        /// </summary>
        private ContextualHelp CreateHelp(string name)
        {
            var assemblyFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            return new ContextualHelp(ContextualHelpType.Url, assemblyFolder + "/Help/" + name + ".html");
        }

        //initializes own ui and settings
        public Result OnStartup(UIControlledApplication application)
        {
            // Combines the renderer version and its short commit hash with a dot; the result tags
            // every logging and tracking call below.
            string versionString = CLI.PointCloudRenderer.versionString() + "." + CLI.PointCloudRenderer.shortCommitSHA1();

            // Logging and tracking are initialized first, so failures later in startup can already
            // be captured.
            Logging.LoggingSentry.Init(versionString);
            Logging.EventTracker.Inst.Init(Logging.EventTracker.Product.Revit, versionString);
            // Null-conditional access falls back to "unknown" when the application or its
            // ControlledApplication is null.
            TrackedEventsRevit.Launched(application?.ControlledApplication?.VersionNumber ?? "unknown");

            // Forces the two WPF theme assemblies to load by name before any dialog that uses them
            // is shown.
            System.Reflection.Assembly.Load("ModernWpf");
            System.Reflection.Assembly.Load("ModernWpf.Controls");

            Quabevel.EnvConfig.SetProduct(Quabevel.EnvConfig.ProductType.QuabevelForRevit);
            Quabevel.Debugging.UpdateLogState();

            // Created before the ribbon so that AddStackedButtons and the handlers subscribed
            // below can write into it.
            m_renderSettingsViewModel = new RenderSettingsViewModel();

            // Copies the stored query options into static fields of PointStreamAccess, so every
            // access object created later uses them; the integer setting is cast directly to the
            // enum.
            PointStreamAccess.PointStreamAccessApiSupport = (PointStreamAccessApiSupport)Settings.Default.RevitPointCloudQueryApiSupport;
            PointStreamAccess.PointStreamAccessMaxLevel = Settings.Default.RevitPointCloudQueryMaxLevel;
            PointStreamAccess.PointStreamAccessSpacing = Settings.Default.RevitPointCloudQuerySpacing;

            // The setting is stored in meters, while the command works in Revit's internal feet,
            // so the value is converted with the meters-to-feet factor.
            ViewPanoCmd.DefaultFarPlaneInFeet = Settings.Default.RevitPanoFarPlane * Globals.ScaleMetersToFeet;

            // The inlier threshold stays in meters, unlike the far plane above, because the
            // fields' own names declare meters.
            MeasurePlaneCmd.FitPlaneInlierThresholdInMeters = Settings.Default.RevitFitPlaneInlierThreshold;
            MeasurePlaneCmd.FitPlaneWindowSize = Settings.Default.RevitFitPlaneWindowSize;

            // The file log is enabled only when the setting asks for it, at the stored level cast
            // to CLI.LogLevel.
            if (Settings.Default.FileLogEnabled)
                CLI.Log.ActivateFileLog(CLI.Log.DefaultLogFilePath(), (CLI.LogLevel)Settings.Default.FileLogLevel);

            // Published before the engine is registered, so code reached through the engine or the
            // commands can already use Instance.
            Instance = this;

            // The dictionary must exist before any event handler runs, since each of them indexes
            // it.
            m_docData = new();
            PointStreamEngine = new PointStreamEngine();
            // The same engine object is kept in PointStreamEngine so its AccessObjects can be
            // looked up by cloud name.
            PointCloudEngineRegistry.RegisterPointCloudEngine(PointStreamRevit.PointStreamEngine.EngineIdentifier, PointStreamEngine, false);

            // Every PushButtonData receives this assembly path so that Revit can resolve the full
            // command class names given with it.
            string asm = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string tabName = "Quabevel";
            application.CreateRibbonTab(tabName);

            RibbonPanel panelInsert = application.CreateRibbonPanel(tabName, "Insert");
            RibbonPanel panelDisplay = application.CreateRibbonPanel(tabName, "Display");

            // The Analyze panel exists only in experimental mode; it stays null otherwise, which
            // is why the analysis block later tests both conditions.
            RibbonPanel panelAnalyze = null;
            if (EXPERIMENTAL)
            {
                panelAnalyze = application.CreateRibbonPanel(tabName, "Analyze");
            }

            RibbonPanel panelTools = application.CreateRibbonPanel(tabName, "Tools");
            RibbonPanel panelHelp = application.CreateRibbonPanel(tabName, "Help");

            PushButtonData btndata;
            PushButtonData sourceBtnData;

            // AvailabilityClassName limits the command to the contexts accepted by
            // ProjectOnlyAvailability; the small Image is needed because this button sits inside a
            // split button.
            btndata = new PushButtonData("ButtonInsertPointCloud", "Point Cloud", asm, "PointStreamRevit.InsertPointCloudCmd")
            {
                LargeImage = ResourceHelper.LoadBitmapFromResource("icons/insert-point-cloud-link-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                Image = ResourceHelper.LoadBitmapFromResource("icons/insert-point-cloud-link-light-16.png", System.Reflection.Assembly.GetExecutingAssembly()),
                ToolTip = "Insert a new point cloud",
                LongDescription = "Inserts point cloud data from a local file system or officially configured and supported sources. This tool allows you to easily integrate point clouds into your Revit project from files stored on your local machine or network drives, as well as from sources that have been configured within Quabevel for Revit's source management settings",
                AvailabilityClassName = typeof(ProjectOnlyAvailability).FullName
            };
            btndata.SetContextualHelp(CreateHelp("InsertPointCloud"));

            sourceBtnData = new PushButtonData("ButtonInsertUrl", "Public URL", asm, "PointStreamRevit.InsertUrlCmd")
            {
                LargeImage = ResourceHelper.LoadBitmapFromResource("icons/insert-point-cloud-url-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                Image = ResourceHelper.LoadBitmapFromResource("icons/insert-point-cloud-url-light-16.png", System.Reflection.Assembly.GetExecutingAssembly()),
                ToolTip = "Quick insert from a public URL",
                LongDescription = "Inserts point cloud data from a publicly accessible URL by specifying a remote data folder. This tool is designed for self-hosted cloud platforms and third-party services that cannot be set up as a direct source in Quabevel for Revit and do not require authentication.",
                AvailabilityClassName = typeof(ProjectOnlyAvailability).FullName
            };
            sourceBtnData.SetContextualHelp(CreateHelp("InsertPointCloudUrl"));

            // The two insert buttons share one split button.
            var splitButtonData = new SplitButtonData("SplitButtonInsert", "Insert");
            var splitButton = panelInsert.AddItem(splitButtonData) as SplitButton;
            // Turning off synchronization keeps the first button, Point Cloud, as the split
            // button's face instead of the one last used.
            splitButton.IsSynchronizedWithCurrentItem = false;
            splitButton.AddPushButton(btndata);
            splitButton.AddPushButton(sourceBtnData);

            PushButtonData meshData;
            PushButtonData tessellateData;
            // The mesh and tessellate buttons exist only when the QUABEVEL_ENABLE_EXPERIMENTAL
            // variable is set.
            if (EXPERIMENTAL)
            {
                meshData = new PushButtonData("ButtonInsertMesh", "Insert Mesh", asm, "PointStreamRevit.InsertMeshCmd")
                {
                    ToolTip = "Insert an OBJ mesh",
                    LargeImage = ResourceHelper.LoadBitmapFromResource("icons/insert-mesh-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                    AvailabilityClassName = typeof(ProjectOnlyAvailability).FullName
                };
                panelInsert.AddItem(meshData);

                tessellateData = new PushButtonData("ButtonTessellate", "TessellateGeometry", asm, "PointStreamRevit.TessellateCmd")
                {
                    ToolTip = "Tessellate geometry",
                    LargeImage = ResourceHelper.LoadBitmapFromResource("icons/insert-mesh-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                    AvailabilityClassName = typeof(ProjectOnlyAvailability).FullName
                };
                panelInsert.AddItem(tessellateData);
            }

            // All four toggles in this group run the same command class, ToggleColorCmd; only
            // their names and icons differ.
            var radioButtonGroupData = new RadioButtonGroupData("radioGroupColor");
            m_radioButtonGroup = panelDisplay.AddItem(radioButtonGroupData) as RadioButtonGroup;

            ToggleButtonData toggleButtonDataRGB = new ToggleButtonData("ButtonColorRgb", "RGB", asm, "PointStreamRevit.ToggleColorCmd")
            {
                ToolTip = "RGB color",
                LargeImage = ResourceHelper.LoadBitmapFromResource("icons/color-rgb-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                AvailabilityClassName = typeof(ProjectOnlyAvailability).FullName
            };
            toggleButtonDataRGB.SetContextualHelp(CreateHelp("DisplayRgb"));

            ToggleButtonData toggleButtonDataNormal = new ToggleButtonData("ButtonColorNormal", "Normal", asm, "PointStreamRevit.ToggleColorCmd")
            {
                ToolTip = "Colorize by normal",
                LargeImage = ResourceHelper.LoadBitmapFromResource("icons/color-normal-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                AvailabilityClassName = typeof(ProjectOnlyAvailability).FullName
            };
            toggleButtonDataNormal.SetContextualHelp(CreateHelp("DisplayNormal"));

            ToggleButtonData toggleButtonDataTomo = new ToggleButtonData("ButtonColorTomo", "X-ray", asm, "PointStreamRevit.ToggleColorCmd")
            {
                ToolTip = "X-ray display",
                LargeImage = ResourceHelper.LoadBitmapFromResource("icons/color-tomo-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                AvailabilityClassName = typeof(ProjectOnlyAvailability).FullName
            };
            toggleButtonDataTomo.SetContextualHelp(CreateHelp("DisplayTomo"));

            ToggleButtonData toggleButtonDataScan = new ToggleButtonData("ButtonColorScan", "Cloud", asm, "PointStreamRevit.ToggleColorCmd")
            {
                ToolTip = "Colorize by point cloud",
                LargeImage = ResourceHelper.LoadBitmapFromResource("icons/color-scan-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                AvailabilityClassName = typeof(ProjectOnlyAvailability).FullName
            };
            toggleButtonDataScan.SetContextualHelp(CreateHelp("DisplayCloud"));

            // The order of adding fixes the on-ribbon order RGB, Normal, X-ray, Cloud.
            m_radioButtonGroup.AddItem(toggleButtonDataRGB);
            m_radioButtonGroup.AddItem(toggleButtonDataNormal);
            m_radioButtonGroup.AddItem(toggleButtonDataTomo);
            m_radioButtonGroup.AddItem(toggleButtonDataScan);

            // Places the point size combo and the Settings button between the color group and the
            // visibility buttons.
            panelDisplay.AddSeparator();
            AddStackedButtons(panelDisplay);

            btndata = new PushButtonData("ButtonToggleVisibility", "On/Off", asm, "PointStreamRevit.ToggleVisibilityCmd")
            {
                ToolTip = "Toggle point cloud visibility",
                LargeImage = ResourceHelper.LoadBitmapFromResource("icons/toggle-visibility-on-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                AvailabilityClassName = typeof(ProjectOnlyAvailability).FullName
            };
            btndata.SetContextualHelp(CreateHelp("OnOff"));
            // The returned PushButton is stored so its icon can change when the render settings
            // report Hidden.
            m_toggleVisibilityBtn = panelDisplay.AddItem(btndata) as PushButton;

            // Uses a different availability class from the other display buttons, so Revit enables
            // it only when PointcloudVisibleAvailability allows.
            btndata = new PushButtonData("ButtonVisibilityManager", "Visibility", asm, "PointStreamRevit.VisibilityManagerCmd")
            {
                ToolTip = "Manage visibility of individual point clouds",
                LargeImage = ResourceHelper.LoadBitmapFromResource("icons/visibility-manager-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                AvailabilityClassName = typeof(PointcloudVisibleAvailability).FullName
            };
            btndata.SetContextualHelp(CreateHelp("VisManager"));
            panelDisplay.AddItem(btndata);

            panelDisplay.AddSeparator();

            btndata = new PushButtonData("ButtonTogglePanos", "On/Off", asm, "PointStreamRevit.TogglePanosCmd")
            {
                ToolTip = "Toggle the visibility of panoramic image symbols in the current view.",
                LongDescription = "Creates or updates a view filter that controls the visibility of panoramic image symbols. Use this to hide the symbols for printing or when they obstruct the view. Advanced users can customize their appearance via Revit�s visibility/graphics overrides.",
                LargeImage = ResourceHelper.LoadBitmapFromResource("icons/panos-on-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                AvailabilityClassName = typeof(ProjectOnlyAvailability).FullName
            };
            btndata.SetContextualHelp(CreateHelp("TogglePanos"));
            // Stored so that view activation and view changes can swap the icon to match the pano
            // filter state.
            m_togglePanosBtn = panelDisplay.AddItem(btndata) as PushButton;

            btndata = new PushButtonData("ButtonViewPano", "View Pano", asm, "PointStreamRevit.ViewPanoCmd")
            {
                ToolTip = "Select a pano symbol to view panoramic image",
                LargeImage = ResourceHelper.LoadBitmapFromResource("icons/view-pano-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                AvailabilityClassName = typeof(ProjectOnlyAvailability).FullName
            };
            btndata.SetContextualHelp(CreateHelp("ViewPano"));
            panelDisplay.AddItem(btndata);

            // Requires both the flag and the panel; the panel check guards AddItem against a null
            // panel.
            if (EXPERIMENTAL && panelAnalyze != null)
            {
                btndata = new PushButtonData("ButtonEnableAnalysis", "Quality\nAnalysis", asm, "PointStreamRevit.ToggleAnalysisCmd")
                {
                    ToolTip = "Enable Distance Analysis",
                    LargeImage = ResourceHelper.LoadBitmapFromResource("icons/quality-analysis-off-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                    AvailabilityClassName = typeof(PointcloudVisibleAvailability).FullName
                };
                // The only assignment of m_toggleAnalysisBtn, which is therefore null outside
                // experimental mode.
                m_toggleAnalysisBtn = panelAnalyze.AddItem(btndata) as PushButton;

                btndata = new PushButtonData("ButtonSetColorMap", "Color Map", asm, "PointStreamRevit.SetColorMapCmd")
                {
                    ToolTip = "Select color map from the list of presets",
                    LargeImage = ResourceHelper.LoadBitmapFromResource("icons/quality-analysis-colormaps-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                    AvailabilityClassName = typeof(QualityAnalysisColorMapsAvailability).FullName
                };
                panelAnalyze.AddItem(btndata);

                btndata = new PushButtonData("ButtonUpdateAnalysis", "Update", asm, "PointStreamRevit.UpdateAnalysisCmd")
                {
                    ToolTip = "Update analysis based on current selection",
                    LargeImage = ResourceHelper.LoadBitmapFromResource("icons/quality-analysis-refresh-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                    AvailabilityClassName = typeof(QualityAnalysisUpdateAvailability).FullName
                };
                panelAnalyze.AddItem(btndata);
            }

            // Placed on the Tools panel, which the LicensedProduct receives a few lines below.
            btndata = new PushButtonData("ButtonSetSurveyPt", "Set Survey\nCoordinate System", asm, "PointStreamRevit.SetSurveyPointCmd")
            {
                ToolTip = "Change the survey coordinate system so that it corresponds to the system of a selected point cloud",
                LargeImage = ResourceHelper.LoadBitmapFromResource("icons/set-survey-point-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                AvailabilityClassName = typeof(ProjectOnlyAvailability).FullName
            };
            btndata.SetContextualHelp(CreateHelp("SetSurveyCoordinateSystem"));
            panelTools.AddItem(btndata);

            // Unlike most buttons, this one sets no AvailabilityClassName, so Revit applies its
            // default availability to the license command.
            var licenseBtnData = new PushButtonData("ButtonLicense", "Config/License", asm, "PointStreamRevit.LicenseCmd")
            {
                ToolTip = "Show license information",
                LargeImage = ResourceHelper.LoadBitmapFromResource("icons/config-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
            };
            licenseBtnData.SetContextualHelp(CreateHelp("License"));
            var licenseButton = panelHelp.AddItem(licenseBtnData) as PushButton;
            // The product receives the license button and the Display and Tools panels, then runs
            // its first check immediately, before the remaining tool buttons are added.
            m_licensedProduct = new LicensedProduct(licenseButton, new List<RibbonPanel>() { panelDisplay, panelTools });
            m_licensedProduct.RunLicenseCheck(true);

            // Measure Points has no availability class either, so its enablement follows Revit's
            // default.
            btndata = new PushButtonData("ButtonMeasurePoints", "Measure Points", asm, "PointStreamRevit.MeasurePointsCmd")
            {
                ToolTip = "Click on the point cloud to create point symbols",
                LargeImage = ResourceHelper.LoadBitmapFromResource("icons/measure-point-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
            };
            btndata.SetContextualHelp(CreateHelp("MeasurePoints"));
            panelTools.AddItem(btndata);

            if (EXPERIMENTAL)
            {
                var btnMeasurePlaneData = new PushButtonData("ButtonMeasurePlane", "Measure Plane", asm, "PointStreamRevit.MeasurePlaneCmd")
                {
                    ToolTip = "Click on a planar region in the point cloud and create a work plane",
                    LargeImage = ResourceHelper.LoadBitmapFromResource("icons/measure-plane-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                };
                btnMeasurePlaneData.SetContextualHelp(CreateHelp("MeasurePlane"));
                panelTools.AddItem(btnMeasurePlaneData);
            }

            // The handlers are attached only after the ribbon and the fields they touch exist;
            // each one is detached in OnShutdown except the view-model handler.
            application.ApplicationClosing += new EventHandler<ApplicationClosingEventArgs>(OnApplicationClosing);
            application.ControlledApplication.DocumentChanged += new EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(OnDocumentChanged);
            application.ControlledApplication.DocumentClosing += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs>(OnDocumentClosing);
            application.ControlledApplication.DocumentOpened += new EventHandler<Autodesk.Revit.DB.Events.DocumentOpenedEventArgs>(OnDocumentOpened);
            application.ControlledApplication.DocumentCreated += new EventHandler<Autodesk.Revit.DB.Events.DocumentCreatedEventArgs>(OnDocumentCreated);
            application.ViewActivated += new EventHandler<ViewActivatedEventArgs>(OnViewActivated);
            // Every property change on the view model refreshes the ribbon, including changes made
            // by PointSizeComboCurrentChanged itself.
            m_renderSettingsViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnRenderSettingsChanged);
            application.ControlledApplication.DocumentPrinting += new EventHandler<Autodesk.Revit.DB.Events.DocumentPrintingEventArgs>(OnDocumentPrinting);
            application.ControlledApplication.DocumentPrinted += new EventHandler<Autodesk.Revit.DB.Events.DocumentPrintedEventArgs>(OnDocumentPrinted);
            application.ControlledApplication.FileExporting += new EventHandler<Autodesk.Revit.DB.Events.FileExportingEventArgs>(OnFileExporting);
            application.ControlledApplication.FileExported += new EventHandler<Autodesk.Revit.DB.Events.FileExportedEventArgs>(OnFileExported);
            application.ControlledApplication.DocumentSaving += new EventHandler<Autodesk.Revit.DB.Events.DocumentSavingEventArgs>(OnDocumentSaving);
            application.ControlledApplication.DocumentSavingAs += new EventHandler<Autodesk.Revit.DB.Events.DocumentSavingAsEventArgs>(OnDocumentSavingAs);

            // The updater watches only PointCloudInstance elements, through this class filter, and
            // is tied to this add-in's ActiveAddInId.
            ElementClassFilter f = new ElementClassFilter(typeof(PointCloudInstance));
            m_panoCamUpdater = new PanoCamUpdater(application.ActiveAddInId, f);

            // Created last; OnViewActivated needs it and OnShutdown unregisters it.
            m_viewEvents = new ViewEvents();

            return Result.Succeeded;
        }

        /// <summary>
        /// Writes the document's DocumentData into the document inside its own transaction before
        /// Save As. A document without an entry throws KeyNotFoundException, which is logged, and
        /// the save goes on without serialized data.
        /// </summary>
        private void OnDocumentSavingAs(object sender, DocumentSavingAsEventArgs e)
        {
            try
            {
                if (e.Document == null)
                    return;

                // Serialization modifies the document, so it has to run inside an open transaction
                // that is committed before Revit writes the file.
                using (Transaction t = new(e.Document, "Saving as"))
                {
                    t.Start();
                    m_docData[e.Document].Serialize(e.Document);
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                Logging.LoggingSentry.CaptureExceptionAndMessage(ex);
            }
        }

        /// <summary>
        /// Same serialization as OnDocumentSavingAs, for a plain save; the transaction name differs
        /// only for the undo list.
        /// </summary>
        private void OnDocumentSaving(object sender, DocumentSavingEventArgs e)
        {
            try
            {
                if (e.Document == null)
                    return;

                using (Transaction t = new(e.Document, "Saving"))
                {
                    t.Start();
                    m_docData[e.Document].Serialize(e.Document);
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                Logging.LoggingSentry.CaptureExceptionAndMessage(ex);
            }
        }

        /// <summary>
        /// Maps the PDF export quality to dots per inch; any value not listed gives 96, which later
        /// yields a DpiScale of exactly 1.0.
        /// </summary>
        private float PDFExportQualityTypeToDpi(PDFExportQualityType quality)
        {
            switch (quality)
            {
                case PDFExportQualityType.DPI72: return 72;
                case PDFExportQualityType.DPI144: return 144;
                case PDFExportQualityType.DPI300: return 300;
                case PDFExportQualityType.DPI600: return 600;
                case PDFExportQualityType.DPI1200: return 1200;
                case PDFExportQualityType.DPI2400: return 2400;
                case PDFExportQualityType.DPI3600: return 3600;
                case PDFExportQualityType.DPI4000: return 4000;
                default: return 96;
            }
        }

        /// <summary>
        /// For image and PDF exports of documents that contain clouds known to the engine, asks
        /// whether to continue, then raises every renderer's DpiScale and sets SyncReload.
        /// OnFileExported undoes both.
        /// </summary>
        private void OnFileExporting(object sender, FileExportingEventArgs e)
        {
            try
            {
                if (e.Format == ImportExportFileFormat.Image || e.Format == ImportExportFileFormat.PDF)
                {
                    // Keeps only instances whose names are keys in the engine's AccessObjects; the
                    // query is lazy and is enumerated by Count below.
                    var pointCloudInstances = new FilteredElementCollector(e.Document)
                        .OfClass(typeof(PointCloudInstance))
                        .Select(el => el as PointCloudInstance)
                        .Where(pc => PointStreamEngine.AccessObjects.ContainsKey(pc.Name));

                    // Documents without engine-backed clouds export untouched and are never asked
                    // the question.
                    if (pointCloudInstances.Count() == 0)
                        return;

                    // The question appears only when the export can be cancelled; otherwise the
                    // export always continues with raised resolution.
                    if (e.Cancellable && !RaiseContinueExportingQuestion())
                    {
                        e.Cancel();
                    }
                    else
                    {
                        float dpi = 1.0f;
                        // The DPI always comes from the active predefined PDF settings, even for
                        // image exports; with no settings or options it falls back to 600.
                        ExportPDFSettings pdfSettings = ExportPDFSettings.GetActivePredefinedSettings(e.Document);
                        PDFExportOptions options = pdfSettings?.GetOptions();

                        if (options != null)
                            dpi = PDFExportQualityTypeToDpi(options.ExportQuality);
                        else
                            dpi = 600; // default to high quality

                        // Every renderer of the document is switched, not only those of exported
                        // views; a missing entry throws and is logged.
                        DocumentData docData = m_docData[e.Document];
                        foreach (ViewRenderer viewRenderer in docData.m_viewRendererCollection.m_viewRendererDict.Values)
                        {
                            viewRenderer.m_revitRenderServer.SyncReload = true;
                            // DpiScale is relative to 96 dpi; for example, DPI300 gives 300 / 96 =
                            // 3.125 and the default 600 gives 6.25.
                            viewRenderer.m_revitRenderServer.m_renderSettings.DpiScale = dpi / 96.0f;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LoggingSentry.CaptureExceptionAndMessage(ex);
            }
        }

        /// <summary>
        /// Restores SyncReload to false and DpiScale to 1.0 after image and PDF exports. Unlike the
        /// exporting handler, it does not check for clouds, so it resets the renderers after every
        /// such export.
        /// </summary>
        private void OnFileExported(object sender, FileExportedEventArgs e)
        {
            try
            {
                if (e.Format == ImportExportFileFormat.Image || e.Format == ImportExportFileFormat.PDF)
                {
                    DocumentData docData = m_docData[e.Document];
                    foreach (ViewRenderer viewRenderer in docData.m_viewRendererCollection.m_viewRendererDict.Values)
                    {
                        viewRenderer.m_revitRenderServer.SyncReload = false;
                        viewRenderer.m_revitRenderServer.m_renderSettings.DpiScale = 1.0f;
                    }

                    TrackedEventsRevit.FileExported();
                }
            }
            catch (Exception ex)
            {
                Logging.LoggingSentry.CaptureExceptionAndMessage(ex);
            }
        }

        /// <summary>
        /// Returns 600 for every raster quality, so a print always scales renderers by 600 / 96 =
        /// 6.25.
        /// </summary>
        private float RasterQualityTypeToDpi(RasterQualityType quality)
        {
            return 600;
        }

        /// <summary>
        /// Before printing a document with engine-backed clouds, asks whether to continue when a
        /// printed view has a visible renderer, then sets SyncReload and the print DpiScale on
        /// every renderer of the document.
        /// </summary>
        private void OnDocumentPrinting(object sender, DocumentPrintingEventArgs e)
        {
            try
            {
                var pointCloudInstances = new FilteredElementCollector(e.Document)
                    .OfClass(typeof(PointCloudInstance))
                    .Select(el => el as PointCloudInstance)
                    .Where(pc => PointStreamEngine.AccessObjects.ContainsKey(pc.Name));

                if (pointCloudInstances.Count() == 0)
                    return;

                DocumentData docData = m_docData[e.Document];

                bool showDlg = false;
                // Only views being printed that have a renderer count; the first one whose
                // settings are not Hidden is enough to show the dialog.
                foreach (var id in e.GetViewElementIds())
                {
                    ViewRenderer viewRenderer;
                    if (docData.m_viewRendererCollection.m_viewRendererDict.TryGetValue(id, out viewRenderer))
                    {
                        if (!viewRenderer.m_revitRenderServer.m_renderSettings.Hidden)
                        {
                            showDlg = true;
                            break;
                        }
                    }
                }

                // The single & binds tighter than &&, so this reads (Cancellable & showDlg) &&
                // !question; the dialog appears only when both are true, and otherwise printing
                // continues at high resolution.
                if (e.Cancellable & showDlg && !RaiseContinuePrintingQuestion())
                {
                    e.Cancel();
                }
                else
                {
                    // Reads the raster quality from the current print setting, although
                    // RasterQualityTypeToDpi maps every value to 600.
                    PrintManager printManager = e.Document.PrintManager;
                    PrintSetup printSetup = printManager.PrintSetup;
                    var rasterQualityType = printSetup.CurrentPrintSetting.PrintParameters.RasterQuality;
                    float dpi = RasterQualityTypeToDpi(rasterQualityType);

                    foreach (ViewRenderer viewRenderer in docData.m_viewRendererCollection.m_viewRendererDict.Values)
                    {
                        viewRenderer.m_revitRenderServer.SyncReload = true;
                        viewRenderer.m_revitRenderServer.m_renderSettings.DpiScale = dpi / 96.0f;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LoggingSentry.CaptureExceptionAndMessage(ex);
            }
        }

        /// <summary>
        /// Restores SyncReload and DpiScale on every renderer after printing and records the print;
        /// it runs even when the printing handler returned early.
        /// </summary>
        private void OnDocumentPrinted(object sender, DocumentPrintedEventArgs e)
        {
            try
            {
                DocumentData docData = m_docData[e.Document];
                foreach (ViewRenderer viewRenderer in docData.m_viewRendererCollection.m_viewRendererDict.Values)
                {
                    viewRenderer.m_revitRenderServer.SyncReload = false;
                    viewRenderer.m_revitRenderServer.m_renderSettings.DpiScale = 1.0f;
                }

                TrackedEventsRevit.DocumentPrinted();
            }
            catch (Exception ex)
            {
                Logging.LoggingSentry.CaptureExceptionAndMessage(ex);
            }
        }

        /// <summary>
        /// Chooses the off or on icon from PanoCamFilter's state for the given view, so the button
        /// shows whether pano symbols are hidden there.
        /// </summary>
        public void TogglePanosVisibilityButton(Document doc, View activeView)
        {
            if (PanoCamFilter.Hidden(doc, activeView))
                m_togglePanosBtn.LargeImage = ResourceHelper.LoadBitmapFromResource("icons/panos-off-light-32.png", System.Reflection.Assembly.GetExecutingAssembly());
            else
                m_togglePanosBtn.LargeImage = ResourceHelper.LoadBitmapFromResource("icons/panos-on-light-32.png", System.Reflection.Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Shows the off icon while point clouds are hidden and the on icon otherwise;
        /// OnRenderSettingsChanged supplies the flag.
        /// </summary>
        public void ToggleVisibilityButton(bool hidden)
        {
            if (hidden)
            {
                m_toggleVisibilityBtn.LargeImage = ResourceHelper.LoadBitmapFromResource("icons/toggle-visibility-off-light-32.png", System.Reflection.Assembly.GetExecutingAssembly());
            }
            else
            {
                m_toggleVisibilityBtn.LargeImage = ResourceHelper.LoadBitmapFromResource("icons/toggle-visibility-on-light-32.png", System.Reflection.Assembly.GetExecutingAssembly());
            }
        }

        /// <summary>
        /// While analysis is on, the color radio group is disabled, so the color mode cannot be
        /// switched until analysis is turned off.
        /// </summary>
        public void ToggleAnalysisButton(bool analysisOn)
        {
            if (analysisOn)
            {
                m_toggleAnalysisBtn.LargeImage = ResourceHelper.LoadBitmapFromResource("icons/quality-analysis-on-light-32.png", System.Reflection.Assembly.GetExecutingAssembly());
                m_radioButtonGroup.Enabled = false;
            }
            else
            {
                m_toggleAnalysisBtn.LargeImage = ResourceHelper.LoadBitmapFromResource("icons/quality-analysis-off-light-32.png", System.Reflection.Assembly.GetExecutingAssembly());
                m_radioButtonGroup.Enabled = true;
            }
        }

        /// <summary>
        /// Stacks the point size combo over the Settings button on the given panel, stores the
        /// combo, fills it with three sizes and subscribes its change handler.
        /// </summary>
        private void AddStackedButtons(RibbonPanel panel)
        {
            var comboBoxDataPointSize = new ComboBoxData("comboBoxPointSize")
            {
                ToolTip = "Select an option to adjust point size",
                LongDescription = "The default point size is optimized for the best visual experience. If you want to recognize fine structures more precisely, select a finer point size",
            };

            var pushButtonViewSettings = new PushButtonData("ButtonViewSettings", "Settings", System.Reflection.Assembly.GetExecutingAssembly().Location, "PointStreamRevit.RenderSettingsCmd")
            {
                ToolTip = "Advanced point cloud display settings",
                LargeImage = ResourceHelper.LoadBitmapFromResource("icons/render-settings-light-32.png", System.Reflection.Assembly.GetExecutingAssembly()),
                Image = ResourceHelper.LoadBitmapFromResource("icons/render-settings-light-16.png", System.Reflection.Assembly.GetExecutingAssembly()),
                AvailabilityClassName = typeof(ProjectOnlyAvailability).FullName
            };
            pushButtonViewSettings.SetContextualHelp(CreateHelp("DisplaySettings"));

            // AddStackedItems returns the items in the order given, so index 0 is the combo box.
            var ribbonItems = panel.AddStackedItems(comboBoxDataPointSize, pushButtonViewSettings);
            m_comboBoxPointSize = ribbonItems[0] as ComboBox;
            m_comboBoxPointSize.ItemText = "Select Point Size";
            m_comboBoxPointSize.ToolTip = "Select an option to adjust point size";
            m_comboBoxPointSize.LongDescription = "The default point size is optimized for the best visual experience. If you want to recognize fine structures more precisely, select a finer point size";
            m_comboBoxPointSize.SetContextualHelp(CreateHelp("SelectPointSize"));

            // The member names, not their labels, are the keys matched in
            // PointSizeComboCurrentChanged and OnRenderSettingsChanged.
            var d = new ComboBoxMemberData("comboPointSizeDefault", "Automatic (default)");
            m_comboBoxPointSize.AddItem(d);

            var m = new ComboBoxMemberData("comboPointSizeMedium", "Medium");
            m_comboBoxPointSize.AddItem(m);

            var f = new ComboBoxMemberData("comboPointSizeFine", "Fine");
            m_comboBoxPointSize.AddItem(f);

            // Subscribed after the items are added, so filling the combo does not run the handler.
            m_comboBoxPointSize.CurrentChanged += new EventHandler<ComboBoxCurrentChangedEventArgs>(PointSizeComboCurrentChanged);
        }

        /// <summary>
        /// Translates the selected combo member into a point size percentage on the view model:
        /// default 50, medium 20, fine 5. An unknown name leaves the value unchanged, but it is
        /// still tracked.
        /// </summary>
        private void PointSizeComboCurrentChanged(object sender, ComboBoxCurrentChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                switch (comboBox.Current.Name)
                {
                    case "comboPointSizeDefault":
                        {
                            m_renderSettingsViewModel.PointSizePercentage = 50;
                        }
                        break;
                    case "comboPointSizeMedium":
                        {
                            m_renderSettingsViewModel.PointSizePercentage = 20;
                        }
                        break;
                    case "comboPointSizeFine":
                        {
                            m_renderSettingsViewModel.PointSizePercentage = 5;
                        }
                        break;
                }

                // Reports the current percentage, which is the previous value when no case
                // matched.
                TrackedEventsRevit.PointSizeChanged(m_renderSettingsViewModel.PointSizePercentage, true);
            }
        }

        /// <summary>
        /// Runs on every view-model property change, whatever the property, and rebuilds the ribbon
        /// state from scratch: visibility icon, analysis icon, selected color toggle and point size
        /// combo.
        /// </summary>
        private void OnRenderSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var vm = sender as RenderSettingsViewModel;

            ToggleVisibilityButton(vm.Hidden);
            // The analysis icon is touched only in experimental mode, because m_toggleAnalysisBtn
            // exists only there.
            if (EXPERIMENTAL)
                ToggleAnalysisButton(vm.HasRenderModeOverride && vm.RenderModeOverride == CLI.RenderMode.Analysis);

            // Single throws when no toggle has the expected name; the four names are fixed in
            // OnStartup. Analysis, Standard and unknown modes keep the current selection.
            switch (vm.RenderMode)
            {
                case CLI.RenderMode.Default:
                    m_radioButtonGroup.Current = m_radioButtonGroup.GetItems().Single(toggleBtn => toggleBtn.Name == "ButtonColorRgb");
                    break;
                case CLI.RenderMode.Tomo:
                case CLI.RenderMode.TomoPreview:
                    m_radioButtonGroup.Current = m_radioButtonGroup.GetItems().Single(toggleBtn => toggleBtn.Name == "ButtonColorTomo");
                    break;
                case CLI.RenderMode.Normal:
                    m_radioButtonGroup.Current = m_radioButtonGroup.GetItems().Single(toggleBtn => toggleBtn.Name == "ButtonColorNormal");
                    break;
                case CLI.RenderMode.Scan:
                    m_radioButtonGroup.Current = m_radioButtonGroup.GetItems().Single(toggleBtn => toggleBtn.Name == "ButtonColorScan");
                    break;
                case CLI.RenderMode.Analysis:
                    // do nothing
                    break;
                case CLI.RenderMode.Standard:
                    // do nothing
                    break;
                default:
                    break;
            }

            if (m_textBox != null)
                m_textBox.Value = vm.PointSizePercentage;

            // Only the three preset percentages select a combo item; a value such as 35, set
            // elsewhere, leaves the combo showing its previous choice.
            if (vm.PointSizePercentage == 50)
                m_comboBoxPointSize.Current = m_comboBoxPointSize.GetItems().Single(cmbItem => cmbItem.Name == "comboPointSizeDefault");
            else if (vm.PointSizePercentage == 20)
                m_comboBoxPointSize.Current = m_comboBoxPointSize.GetItems().Single(cmbItem => cmbItem.Name == "comboPointSizeMedium");
            else if (vm.PointSizePercentage == 5)
                m_comboBoxPointSize.Current = m_comboBoxPointSize.GetItems().Single(cmbItem => cmbItem.Name == "comboPointSizeFine");
        }

        /// <summary>
        /// Tells the user that the stored source of a cloud could not be opened, naming the element
        /// and the source id; only GetPointCloudModel calls it, and only when not quiet.
        /// </summary>
        private void RaiseFailedOpenFileError(Element elem, string originalSourceId)
        {
            TaskDialog mainDialog = new TaskDialog("Quabevel project not found");
            mainDialog.MainInstruction = "The Quabevel scan project " + elem.Name + " could not be opened.";
            mainDialog.MainContent = "Please make sure, that the project exists and the location " + originalSourceId + " is accessible. The data reference will be kept in the Revit document. When the source is available again, please re-open the Revit document.";
            mainDialog.CommonButtons = TaskDialogCommonButtons.Ok;
            mainDialog.Show();
        }

        /// <summary>
        /// Returns true only for Yes; closing the dialog any other way counts as a refusal and
        /// cancels printing.
        /// </summary>
        private bool RaiseContinuePrintingQuestion()
        {
            TaskDialog mainDialog = new TaskDialog("Printing point clouds");
            mainDialog.MainInstruction = "Would you like to proceed with printing?";
            mainDialog.MainContent = "This may take some time, especially with higher resolutions.";
            mainDialog.ExpandedContent = "The process of printing point clouds in higher resolution may take a few moments. If you are ready, Quabevel point clouds will be printed in high quality with the current Display settings! However, if you'd prefer to cancel, just click \"No\". You might also consider hiding the point clouds before printing\n\nWould you like to continue?";

            mainDialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
            mainDialog.DefaultButton = TaskDialogResult.Yes;
            mainDialog.TitleAutoPrefix = true;

            TaskDialogResult tResult = mainDialog.Show();
            return (tResult == TaskDialogResult.Yes);
        }

        /// <summary>
        /// Same dialog as for printing, worded for exporting; anything but Yes cancels the export.
        /// </summary>
        private bool RaiseContinueExportingQuestion()
        {
            TaskDialog mainDialog = new TaskDialog("Exporting point clouds");
            mainDialog.MainInstruction = "Would you like to proceed with exporting?";
            mainDialog.MainContent = "This may take some time, especially with higher resolutions.";
            mainDialog.ExpandedContent = "The process of exporting point clouds in higher resolution may take a few moments. If you are ready, Quabevel point clouds will be exported in high quality with the current Display settings! However, if you'd prefer to cancel, just click \"No\". You might also consider hiding the point clouds before exporting\n\nWould you like to continue?";

            mainDialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
            mainDialog.DefaultButton = TaskDialogResult.Yes;
            mainDialog.TitleAutoPrefix = true;

            TaskDialogResult tResult = mainDialog.Show();
            return (tResult == TaskDialogResult.Yes);
        }

        /// <summary>
        /// A view activation may already have created the entry, so one is added only when missing;
        /// the pano updater is then registered for the new document.
        /// </summary>
        private void OnDocumentCreated(object sender, DocumentCreatedEventArgs e)
        {
            try
            {
                if (e.Document == null)
                    return;

                if (!m_docData.ContainsKey(e.Document))
                    m_docData[e.Document] = new DocumentData();
                m_panoCamUpdater.RegisterUpdater(e.Document);
            }
            catch (Exception ex)
            {
                Logging.LoggingSentry.CaptureExceptionAndMessage(ex);
            }
        }

        /// <summary>
        /// Ensures an entry, prepares each cloud's access and tries to attach it to the active
        /// view, then restores the serialized DocumentData and registers the pano updater.
        /// </summary>
        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            try
            {
                if (e.Document == null)
                    return;

                DocumentData docData;
                if (!m_docData.TryGetValue(e.Document, out docData))
                    docData = m_docData[e.Document] = new DocumentData();

                var pointCloudInstances = new FilteredElementCollector(e.Document)
                    .OfClass(typeof(PointCloudInstance))
                    .Select(el => el as PointCloudInstance);
                // InitPointCloudAccess may show the open-error dialog; CreatePointCloudView then
                // looks up the same model quietly so the dialog is not repeated.
                foreach (var pc in pointCloudInstances)
                {
                    InitPointCloudAccess(pc, e.Document);
                    // The view is attached only if the active view already has render settings and
                    // a renderer; otherwise the next OnViewActivated attaches it.
                    CreatePointCloudView(pc, e.Document, e.Document.ActiveView.Id);
                }

                docData.Deserialize(e.Document);
                m_panoCamUpdater.RegisterUpdater(e.Document);
            }
            catch (Exception ex)
            {
                Logging.LoggingSentry.CaptureExceptionAndMessage(ex);
            }
        }

        //modify Pointcloud transforms after changes in the Revit doc
        private void OnDocumentChanged(object sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
        {
            try
            {
                Document doc = e.GetDocument();
                if (doc == null)
                    return;

                // Filters modified ids down to point cloud instances; each id is looked up again
                // below to read its current transform.
                var changedElementIds = e.GetModifiedElementIds()
                    .Where(elementId => doc.GetElement(elementId) is PointCloudInstance);
                foreach (ElementId pointCloudId in changedElementIds)
                {
                    var el = doc.GetElement(pointCloudId) as PointCloudInstance;
                    Transform transform = el.GetTransform();
                    SetTransformPointcloud(pointCloudId, doc, transform);
                }

                var changedViews = e.GetModifiedElementIds().Select(elementId => doc.GetElement(elementId)).OfType<View>();
                // Any modified view, not only the active one, triggers the refresh.
                if (changedViews.Count() > 0)
                {
                    m_renderSettingsViewModel.ViewUpdated();
                    TogglePanosVisibilityButton(doc, doc.ActiveView);
                }

                var pointCloudInstances = e.GetAddedElementIds()
                    .Select(id => doc.GetElement(id) as PointCloudInstance)
                    .Where(el => el != null);
                // The added clouds are attached only when the sender is the Revit Application
                // object; the pattern variable app is otherwise not used.
                if (pointCloudInstances.Any() && sender is Autodesk.Revit.ApplicationServices.Application app)
                {
                    foreach (var pc in pointCloudInstances)
                    {
                        InitPointCloudAccess(pc, doc);
                        CreatePointCloudView(pc, doc, doc.ActiveView.Id);
                    }
                }

                // A deleted id may be a cloud, a view or anything else: RemovePointcloud strips
                // clouds from renderers, and Remove drops render settings keyed by a deleted view,
                // doing nothing for other ids.
                var deletedElementIds = e.GetDeletedElementIds();
                foreach (ElementId elementId in deletedElementIds)
                {
                    RemovePointcloud(elementId, doc);
                    m_docData[doc].m_renderSettings.Remove(elementId);
                }
            }
            catch (Exception ex)
            {
                Logging.LoggingSentry.CaptureExceptionAndMessage(ex);
            }
        }

        /// <summary>
        /// Unregisters the pano updater, stops the document's renderers and drops its entry;
        /// renderers are stopped before the entry is removed because afterwards they can no longer
        /// be reached.
        /// </summary>
        private void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            try
            {
                if (e.Document == null)
                    return;

                if (m_panoCamUpdater != null)
                {
                    m_panoCamUpdater.UnregisterUpdater(e.Document);
                }

                m_docData[e.Document].m_viewRendererCollection.Stop();
                m_docData.Remove(e.Document);
            }
            catch (Exception ex)
            {
                Logging.LoggingSentry.CaptureExceptionAndMessage(ex);
            }
        }

        /// <summary>
        /// Stops every renderer of every open document before clearing the dictionary, so none
        /// keeps running into OnShutdown.
        /// </summary>
        private void OnApplicationClosing(object sender, ApplicationClosingEventArgs e)
        {
            try
            {
                foreach (var docData in m_docData.Values)
                {
                    docData.m_viewRendererCollection.Stop();
                }
                m_docData.Clear();
            }
            catch (Exception ex)
            {
                Logging.LoggingSentry.CaptureException(ex);
            }
        }

        /// <summary>
        /// On each view switch, ensures the document entry and the view's render settings and
        /// renderer, attaches clouds to non-panoramic views, copies cloud colors from the previous
        /// view and hands the settings to the view model, which refreshes the ribbon.
        /// </summary>
        private void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            try
            {
                if (e.Document == null || e.CurrentActiveView == null)
                    return;

                DocumentData docData;
                if (!m_docData.TryGetValue(e.Document, out docData))
                {
                    docData = m_docData[e.Document] = new DocumentData();
                }

                ElementId currentActiveViewId = e.CurrentActiveView.Id;

                // View events are registered before the UIApplication check, so they are set up
                // even when the handler returns early below.
                m_viewEvents.RegisterEvents(e.Document, e.CurrentActiveView.Id);

                ViewRendererCollection viewRendererCollection = docData.m_viewRendererCollection;

                UIApplication uiApp = sender as UIApplication;
                if (uiApp == null)
                    return;

                UIDocument uiDoc = uiApp.ActiveUIDocument;
                // Finds the open UIView for the activated view; a view without an open window ends
                // the handler before any renderer is made.
                UIView uiView = uiDoc?.GetOpenUIViews().FirstOrDefault(v => v.ViewId == currentActiveViewId);

                if (uiView == null)
                    return;

                var windowRectangle = uiView.GetWindowRectangle();
                // A null result marks an ordinary view; a panoramic entry changes the renderer
                // created below and skips attaching the clouds.
                var panoramicData = docData.m_panoramicViews.GetValueOrDefault(uiView.ViewId);

                RenderSettings renderSettings;
                // Settings are created and restored from the view only on its first activation;
                // later activations reuse the stored object.
                if (!docData.m_renderSettings.TryGetValue(currentActiveViewId, out renderSettings))
                {
                    renderSettings = docData.m_renderSettings[currentActiveViewId] = new RenderSettings(e.CurrentActiveView);
                    renderSettings.Deserialize();
                }

                // Creates at most one renderer per view; later activations keep the existing one.
                if (!viewRendererCollection.ViewHasServer(currentActiveViewId))
                {
                    viewRendererCollection.AddNewRendererForView(uiView, uiApp, panoramicData, renderSettings);
                }

                if (panoramicData == null)
                {
                    var pointCloudInstances = new FilteredElementCollector(e.Document)
                        .OfClass(typeof(PointCloudInstance))
                        .Select(el => el as PointCloudInstance);
                    // CreatePointCloudView needs both the settings and the renderer created just
                    // above, which is why this loop comes after them.
                    foreach (PointCloudInstance pc in pointCloudInstances)
                    {
                        CreatePointCloudView(pc, e.Document, currentActiveViewId);
                    }
                }

                RenderSettings previousRenderSettings;
                // Colors assigned in the previous view carry over, so each cloud keeps its color
                // when the user switches views.
                if (e.PreviousActiveView != null && docData.m_renderSettings.TryGetValue(e.PreviousActiveView.Id, out previousRenderSettings))
                {
                    renderSettings.CopyPointCloudColorsFrom(previousRenderSettings);
                }

                // Assigning the settings makes the view model report a change, which runs
                // OnRenderSettingsChanged.
                m_renderSettingsViewModel.RenderSettings = renderSettings;

                TogglePanosVisibilityButton(e.Document, e.CurrentActiveView);
            }
            catch (Exception ex)
            {
                Logging.LoggingSentry.CaptureExceptionAndMessage(ex);
            }
        }

        /// <summary>
        /// Inserts each requested cloud in one transaction: it creates a uniquely named type,
        /// stores its path and base transform, builds a user transform for the insert mode, creates
        /// a pinned instance and places pano symbols. Any failure rolls back all items and returns
        /// false.
        /// </summary>
        public bool InsertPointClouds(UIApplication app, List<InsertResultType> toInsert)
        {
            Document doc = app.ActiveUIDocument.Document;

            // Names of existing clouds, used to make each new display name unique.
            var assignedNames = new HashSet<string>(
                new FilteredElementCollector(doc)
                    .OfClass(typeof(PointCloudInstance))
                    .Select(el => el as PointCloudInstance)
                    .Select(pc => pc.Name));

            using (Transaction transaction = new(doc, "Add point cloud"))
            {
                transaction.Start();
                foreach (var item in toInsert)
                {
                    var pointCloudModel = item.PointCloud;
                    var source = item.Source;
                    var insertMode = item.Mode;

                    string pointCloudPath = ProjectSourcesManager.ConstructPath(pointCloudModel, source);
                    // The display name is the model name plus the internal name in parentheses,
                    // with slashes replaced by dashes; for example "Scan" with internal name "a/b"
                    // gives "Scan (a-b)", which is then made unique.
                    string displayName = DocumentUtils.CreateUniqueName($"{pointCloudModel.Name}{(pointCloudModel.InternalName != null ? $" ({pointCloudModel.InternalName})" : "")}".Replace('/', '-'), assignedNames);

                    // create psz type
                    var pointCloudType = PointCloudType.Create(doc, PointStreamRevit.PointStreamEngine.EngineIdentifier, displayName);
                    // A failed type creation undoes every item already inserted in this call.
                    if (pointCloudType == null)
                    {
                        transaction.RollBack();
                        return false;
                    }

                    // set the transformation
                    Transform transform = Transform.Identity;
                    // The base transform comes from the model's local-to-global or
                    // local-to-project transform, converted to feet.
                    if (item.UseSpatialReference)
                        transform = pointCloudModel.TrafoLocalToGlobal.ToTransform().ToFeet();  // revit coordinates stay fixed, only reinterpretation of coordinates
                    else
                        transform = pointCloudModel.TrafoLocalToProject.ToTransform().ToFeet(); // revit coordinates change, move psz but keep coordinate system axis


                    // persist the psz path
                    var storage = new PointCloudPathStorage();
                    // The path and base transform are stored on the type, where GetPointCloudModel
                    // later reads the path to reopen the cloud.
                    var data = new PointCloudData
                    {
                        PointCloudPath = pointCloudPath,
                        LocalToReferenceTransform = transform
                    };
                    storage.StorePointCloudData(pointCloudType, data);

                    // get offset to compensate for origin shift T
                    PointStreamAccess access = PointStreamEngine.AccessObjects[displayName];
                    // Looked up by the same display name given to the type; the access object is
                    // initialized here so its extents and offset are known before placement.
                    access.InitPointcloud(pointCloudModel, source);
                    access.UpdateExtents();
                    XYZ offset = access.GetOffset(); // Unit: Meter
                    // Maps the offset through the base transform to feet; the center-to-center
                    // case subtracts this translation.
                    XYZ translation = transform.OfPoint(offset); // Unit: Feet

                    // determine user transformation
                    Transform userTrafo = Transform.Identity;

                    // Each mode yields userTrafo, which is applied after the base transform in
                    // finalTransform = userTrafo * transform.
                    switch (insertMode)
                    {
                        case InsertMode.OriginToInternalOrigin:
                            {
                                // nothing to do
                            }
                            break;

                        // Places the cloud's offset point at the center of the visible model.
                        // Example: center (10,0,0) and translation (4,0,0) give origin (6,0,0), so
                        // the offset point lands at 4 + 6 = 10. An empty model centers on zero.
                        case InsertMode.CenterToCenter:
                            {
                                var extents = GetModelExtents(doc);
                                var modelCenter = XYZ.Zero;
                                if (extents != null)
                                    modelCenter = 0.5 * (extents.Min + extents.Max);
                                userTrafo.Origin = modelCenter - translation;
                            }
                            break;

                        // Builds the shared-coordinates transform right to left: translate by
                        // minus the survey point's shared position, rotate about Z by the project
                        // base point angle around the origin, then translate to the survey point's
                        // position. Missing parts are skipped.
                        case InsertMode.BySharedCoordinates:
                            {
                                BasePoint surveyPoint = BasePoint.GetSurveyPoint(doc);
                                BasePoint projectPoint = BasePoint.GetProjectBasePoint(doc);
                                Parameter angleP = projectPoint.get_Parameter(BuiltInParameter.BASEPOINT_ANGLETON_PARAM);

                                if (surveyPoint != null)
                                {
                                    Transform trafo = Transform.CreateTranslation(-surveyPoint.SharedPosition);
                                    userTrafo = trafo;
                                }

                                if (angleP != null)
                                {
                                    Transform trafo = Transform.CreateRotationAtPoint(XYZ.BasisZ, angleP.AsDouble(), XYZ.Zero);
                                    userTrafo = trafo.Multiply(userTrafo);
                                }

                                if (surveyPoint != null)
                                {
                                    Transform trafo = Transform.CreateTranslation(surveyPoint.Position);
                                    userTrafo = trafo.Multiply(userTrafo);
                                }
                            }
                            break;

                        // Aligns the new cloud with the last instance the collector returns, using
                        // that instance's transform times the inverse of its stored reference
                        // transform; without any instance in the document, the whole insertion is
                        // rolled back.
                        case InsertMode.OriginToLastPlaced:
                            {
                                var pointClouds = new FilteredElementCollector(doc)
                                .OfClass(typeof(PointCloudInstance))
                                .Select(el => el as PointCloudInstance);

                                if (pointClouds.Any())
                                {
                                    var lastPointCloud = pointClouds.Last();
                                    Transform lastReference = PointCloudUtils.GetReferenceTransform(lastPointCloud);
                                    Transform lastTransform = lastPointCloud.GetTransform();

                                    // Transform layout: l = new transform (unknown), u = user transform (unknown), i = identity, t = last transform (ok), r = last reference (ok)
                                    // x_feet_i -u-> x_feet_l -t-> x_global -r^-1-> x_meter_i
                                    // x_feet_i -X-> x_meter_i
                                    // --> X = r^-1 * t * u

                                    // Solve by
                                    // u = r * t^-1 * X

                                    userTrafo = lastTransform * lastReference.Inverse;
                                }
                                else
                                {
                                    transaction.RollBack();
                                    return false;
                                }
                            }
                            break;
                        default:
                            break;
                    }

                    // compose final transformation matrix
                    Transform finalTransform = userTrafo * transform;

                    // create the instance
                    var pointCloudInstance = PointCloudInstance.Create(doc, pointCloudType.Id, finalTransform);
                    // A failed instance creation also undoes all earlier items of this call.
                    if (pointCloudInstance == null)
                    {
                        transaction.RollBack();
                        return false;
                    }

                    // Pinned so the cloud cannot be moved by accident, which would desynchronize
                    // it from its pano symbols.
                    pointCloudInstance.Pinned = true;

                    // Runs after the instance exists because InsertPanos reads the instance's
                    // transform.
                    InsertPanos(pointCloudPath, doc, pointCloudInstance.Id);
                }

                transaction.Commit();
                return true;
            }
        }

        /// <summary>
        /// Places a pinned pano-camera family instance for each panorama of the cloud's model, at
        /// its position mapped through the cloud instance's transform, and stores the pano id and
        /// cloud instance id on it. Exceptions are logged only, so a pano failure does not undo the
        /// cloud insertion.
        /// </summary>
        private static void InsertPanos(string identifier, Document document, ElementId pointCloudInstanceId)
        {
            try
            {
                Transform pointCloudInstanceTransform = (document.GetElement(pointCloudInstanceId) as PointCloudInstance).GetTransform();

                (var pointCloudModel, var projectSource, _) = ModelDataInteractive.Get(identifier);

                // Throws into the catch below, which logs it and skips all panos.
                if (pointCloudModel == null)
                    throw new ArgumentNullException("pc", "point cloud must not be null");

                // Only sources implementing IPanoramaProvider can supply panoramas; other sources
                // end here without symbols.
                if (projectSource is not IPanoramaProvider panoramaProvider)
                    return;

                // Blocks until the panoramas are fetched, inside the caller's open transaction,
                // and cannot be cancelled.
                panoramaProvider.FetchPanoramas(pointCloudModel, System.Threading.CancellationToken.None, true).GetAwaiter().GetResult();

                // Dem Punktwolkenprojekt sind nachträglich Panoramas zugeordnet worden
                if (!pointCloudModel.PanoramaImages.Any())
                    return;

                var util = new DocumentUtils(document);
                // Loads the family only when the symbol is not already in the document.
                var symbol = util.GetFamilySymbol(Globals.PanoCamFamilySymbolName) ?? util.LoadFamilySymbol(Globals.PanoCamFamilySymbolName);

                foreach (var pano in pointCloudModel.PanoramaImages)
                {
                    // positions of the uniformly faced panoramas are stored in meter. Hence, we have to scale the points to "base feet"
                    var panoramaPositionMeter = pano.Position;
                    // Uses the cloud instance's own transform, so the symbols follow however the
                    // cloud was placed.
                    var panoramaPositionFeet = pointCloudInstanceTransform.OfPoint(panoramaPositionMeter.ToXYZ());

                    // A family symbol must be active before instances of it can be created.
                    symbol.Activate();
                    var newPano = document.Create.NewFamilyInstance(panoramaPositionFeet, symbol, StructuralType.NonStructural);
                    newPano.Pinned = true;

                    var panoData = new PanoCamData
                    {
                        Path = pano.Id,
                        PointCloudInstanceId = pointCloudInstanceId.ToLongValue()
                    };

                    // The stored instance id lets each pano symbol be traced back to its cloud.
                    var db = new PanoStorage();
                    db.StorePanoData(newPano, panoData);
                }
            }
            catch (Exception ex)
            {
                Logging.LoggingSentry.CaptureExceptionAndMessage(ex);
            }
        }

        /// <summary>
        /// Returns the union of bounding boxes of the non-type, view-independent elements in the
        /// active view, skipping point clouds, generic models, property lines, the INVALID category
        /// and elements without a category or box; returns null when nothing qualifies.
        /// </summary>
        private static BoundingBoxXYZ GetModelExtents(Document doc)
        {
            IList<BuiltInCategory> visibilityToHide = new List<BuiltInCategory>
            {
                BuiltInCategory.OST_PointClouds,
                BuiltInCategory.OST_GenericModel,
                BuiltInCategory.OST_SitePropertyLineSegment,
                BuiltInCategory.INVALID,
            };

            // The collector is restricted to the active view, so the extents, and with them the
            // center-to-center placement, depend on what that view shows.
            FilteredElementCollector coll = new FilteredElementCollector(doc, doc.ActiveView.Id)
                .WhereElementIsNotElementType()
                .WhereElementIsViewIndependent();

            BoundingBoxXYZ boundingBox = null;
            foreach (Element elem in coll)
            {
                if (elem.Category == null)
                {
                    // Project information can be included in the search results (probably a mistake!)
                    continue;
                }

                var category = elem.Category.BuiltInCategory;
                if (visibilityToHide.Contains(category))
                {
                    continue;
                }

                // The box is taken in the active view, so elements without one there are skipped.
                var elemBB = elem.get_BoundingBox(doc.ActiveView);
                if (elemBB == null)
                {
                    continue;
                }

                if (boundingBox == null)
                    boundingBox = new BoundingBoxXYZ() { Min = elemBB.Min, Max = elemBB.Max };
                else
                    boundingBox.ExpandToContain(elemBB);
            }
            return boundingBox;
        }

        // modify point cloud transform
        internal void SetTransformPointcloud(ElementId pointcloudId, Document doc, Transform transform)
        {
            // Forwards the new transform to the document's renderer collection; an unknown
            // document throws KeyNotFoundException, which OnDocumentChanged logs.
            m_docData[doc].m_viewRendererCollection.SetTransformPointcloud(pointcloudId, transform);
        }

        //remove point cloud from Dictionaries
        internal void RemovePointcloud(ElementId elementId, Document doc)
        {
            // Removes the element from every renderer of the document; a non-null name means the
            // renderer held that cloud, and the name is then dropped from that view's settings.
            foreach (var pair in m_docData[doc].m_viewRendererCollection.m_viewRendererDict)
            {
                pair.Value.RemovePointcloud(elementId, out string prettyName);
                if (prettyName != null)
                    m_docData[doc].m_renderSettings.GetValueOrDefault(pair.Key)?.RemovePointcloud(prettyName);
            }
        }

        /// <summary>
        /// Resolves the instance's model and source, showing the open-error dialog on failure, then
        /// prepares the engine's access object for that instance's name. Unresolved clouds are
        /// skipped before the license dialog.
        /// </summary>
        internal void InitPointCloudAccess(PointCloudInstance pointCloudInstance, Document doc)
        {
            var optModel = GetPointCloudModel(pointCloudInstance.Id, doc, false);
            if (optModel == null)
                return;

            m_licensedProduct.ShowLicenseDialogOnce();

            (PointCloudModel pc, ProjectSource source) = optModel.Value;

            PointStreamAccess access = PointStreamEngine.AccessObjects[pointCloudInstance.Name];
            access.InitPointcloud(pc, source);
            access.UpdateExtents();
        }

        /// <summary>
        /// Attaches a cloud to one view's renderer. It runs only with a valid license and only when
        /// the view already has settings and a renderer, applying stored visibility and color or
        /// recording defaults for a new cloud.
        /// </summary>
        internal void CreatePointCloudView(PointCloudInstance pointCloudInstance, Document doc, ElementId viewId)
        {
            // Quiet lookup, since InitPointCloudAccess has already reported a missing source.
            var optModel = GetPointCloudModel(pointCloudInstance.Id, doc, true);
            if (optModel == null)
                return;

            (PointCloudModel pc, ProjectSource source) = optModel.Value;

            PointStreamAccess access = PointStreamEngine.AccessObjects[pointCloudInstance.Name];

            if (m_licensedProduct.LicenseValid == CLI.LicenseCheckResult.OK)
            {
                ViewRenderer viewRenderer;
                if (m_docData[doc].m_renderSettings.TryGetValue(viewId, out RenderSettings renderSettings) && m_docData[doc].m_viewRendererCollection.m_viewRendererDict.TryGetValue(viewId, out viewRenderer))
                {
                    // Uses the instance's total transform, so the renderer draws the cloud where
                    // Revit places it.
                    Transform trafo = pointCloudInstance.GetTotalTransform();
                    var pointcloud = access.CreatePointcloud(pc, source);
                    viewRenderer.AddPointcloud(pointcloud, trafo, pointCloudInstance.Id);

                    // Properties are keyed by the cloud's name; the instance id is refreshed
                    // because ids differ between sessions or re-insertions.
                    var props = renderSettings.GetPointCloudProperties(pointcloud.name());

                    if (props != null)
                    {
                        pointcloud.Visible = props.Visible;
                        pointcloud.UniformColor = props.UniformColor;
                        props.ElementId = pointCloudInstance.Id;
                    }
                    else
                    {
                        renderSettings.SetPointCloudProperties(pointcloud.name(), new PointCloudProperties()
                        {
                            Visible = true, PrettyName = pointcloud.name(), UniformColor = pointcloud.UniformColor, ElementId = pointCloudInstance.Id
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Reads the stored path from the instance's type and resolves it to a model and source;
        /// returns null for a non-cloud element, missing stored data or an unresolved source,
        /// showing the error dialog only when quiet is false.
        /// </summary>
        public (PointCloudModel, ProjectSource)? GetPointCloudModel(ElementId pointCloudInstanceId, Document doc, bool quiet)
        {
            // fetch element
            PointCloudInstance pointCloudInstance = doc.GetElement(pointCloudInstanceId) as PointCloudInstance;
            if (pointCloudInstance == null)
            {
                return null;
            }

            PointCloudPathStorage storage = new PointCloudPathStorage();
            PointCloudType pointCloudType = doc.GetElement(pointCloudInstance.GetTypeId()) as PointCloudType;
            PointCloudData data = storage.RetrievePointCloudData(pointCloudType);

            if (data == null)
            {
                return null;
            }

            (var model, var source, var originalSourceId) = ModelDataInteractive.GetInteractive(pointCloudInstance.Name, data.PointCloudPath);
            // ModelDataInteractive returns a null model when the source cannot be reached; the
            // original source id is still returned for the error message.
            if (model == null)
            {
                // Path was not found. Either because peer was offline or because project was deleted/moved 
                if (!quiet)
                    RaiseFailedOpenFileError(pointCloudInstance, originalSourceId);
                return null;
            }
            return (model, source);
        }

        /// <summary>
        /// Read from the environment on every access; any value, even an empty string, turns the
        /// experimental features on.
        /// </summary>
        public static bool EXPERIMENTAL
        {
            get => Environment.GetEnvironmentVariable("QUABEVEL_ENABLE_EXPERIMENTAL") != null;
        }
    }
}
