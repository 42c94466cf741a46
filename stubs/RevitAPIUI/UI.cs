// Stands in for the Revit UI API (RevitAPIUI.dll): external applications, commands and events, the UI application and
// documents, and task dialogs. The host side that drives them is RevitStandIn.RevitHost.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using RevitStandIn;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest
    {
        Accepted,
        Pending,
    }

    /// <summary>
    /// Raise (from any thread) queues the handler; the host runs the queued handlers on its own thread
    /// (RevitHost.RunExternalEvents). An event that is already queued is not queued twice.
    /// </summary>
    public class ExternalEvent
    {
        private static readonly List<ExternalEvent> s_pending = new();
        private readonly IExternalEventHandler m_handler;

        private ExternalEvent(IExternalEventHandler handler)
        {
            m_handler = handler;
        }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            lock (s_pending)
            {
                if (s_pending.Contains(this))
                    return ExternalEventRequest.Pending;
                s_pending.Add(this);
                Monitor.PulseAll(s_pending);
                return ExternalEventRequest.Accepted;
            }
        }

        /// <summary>Runs the handlers queued now, in the order they were raised.</summary>
        internal static int RunPending(UIApplication application)
        {
            List<ExternalEvent> events;
            lock (s_pending)
            {
                events = new List<ExternalEvent>(s_pending);
                s_pending.Clear();
            }
            foreach (var externalEvent in events)
                externalEvent.m_handler.Execute(application);
            return events.Count;
        }

        internal static bool WaitForPending(TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            lock (s_pending)
            {
                while (s_pending.Count == 0)
                {
                    var remaining = deadline - DateTime.UtcNow;
                    if (remaining <= TimeSpan.Zero)
                        return false;
                    Monitor.Wait(s_pending, remaining);
                }
                return true;
            }
        }
    }

    /// <summary>The application as an add-in gets it at start-up: document events, view events and the ribbon.</summary>
    public class UIControlledApplication
    {
        private readonly UIApplication m_uiApplication;
        private readonly Dictionary<string, List<RibbonPanel>> m_tabs = new();

        internal UIControlledApplication(UIApplication uiApplication)
        {
            m_uiApplication = uiApplication;
            ControlledApplication = uiApplication.Application.ControlledApplication;
        }

        public ControlledApplication ControlledApplication { get; }
        public AddInId ActiveAddInId { get; internal set; }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated;
        public event EventHandler<ApplicationClosingEventArgs> ApplicationClosing;

        /// <summary>
        /// A repeated tab name is ignored in this stub, whereas Revit throws an ArgumentException
        /// when a tab of that name already exists.
        /// </summary>
        public void CreateRibbonTab(string tabName) => m_tabs.TryAdd(tabName, new List<RibbonPanel>());

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panel = new RibbonPanel(panelName);
            // An unknown tab name throws the dictionary's KeyNotFoundException in this stub, where
            // Revit throws an ArgumentException.
            m_tabs[tabName].Add(panel);
            return panel;
        }

        internal IEnumerable<RibbonPanel> AllPanels => m_tabs.Values.SelectMany(panels => panels);

        internal void OnViewActivated(ViewActivatedEventArgs e) => ViewActivated?.Invoke(m_uiApplication, e);

        internal void OnApplicationClosing(ApplicationClosingEventArgs e) => ApplicationClosing?.Invoke(m_uiApplication, e);
    }

    public class UIApplication
    {
        private readonly RevitHost m_host;

        internal UIApplication(RevitHost host, Application application)
        {
            m_host = host;
            Application = application;
        }

        public Application Application { get; }

        /// <summary>The document of the active view, or null when no document is open.</summary>
        public UIDocument ActiveUIDocument => m_host.ActiveUIDocument;

        /// <summary>The stand-in host has no native window.</summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;
    }

    public class UIDocument
    {
        private readonly RevitHost m_host;

        internal UIDocument(RevitHost host, Document document)
        {
            m_host = host;
            Document = document;
            Selection = new Selection.Selection(host, this);
        }

        public Document Document { get; }

        /// <summary>Setting it activates the view (ViewActivated is raised).</summary>
        public View ActiveView
        {
            get => Document.ActiveView;
            set => m_host.ActivateView(value);
        }

        public Selection.Selection Selection { get; }

        public IList<UIView> GetOpenUIViews() => m_host.GetOpenUIViews(Document);

        /// <summary>
        /// Only counts the call on the host in this stub; Revit redraws the active view.
        /// </summary>
        public void RefreshActiveView() => m_host.RedrawCount++;

        /// <summary>
        /// Only counts the call, the same as RefreshActiveView, in this stub; Revit redraws every
        /// open view.
        /// </summary>
        public void UpdateAllOpenViews() => m_host.RedrawCount++;
    }

    /// <summary>The window of an open view.</summary>
    public class UIView
    {
        private readonly Rectangle m_windowRectangle;

        internal UIView(ElementId viewId, Rectangle windowRectangle)
        {
            ViewId = viewId;
            m_windowRectangle = windowRectangle;
        }

        public ElementId ViewId { get; }

        public Rectangle GetWindowRectangle() => m_windowRectangle;
    }

    public class ExternalCommandData
    {
        internal ExternalCommandData(UIApplication application, View view)
        {
            Application = application;
            View = view;
        }

        public UIApplication Application { get; }

        /// <summary>The active view when the command started.</summary>
        public View View { get; }
    }

    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Yes = 6,
        No = 7,
    }

    /// <summary>A message box; the host records it and gives the user's answer (RevitHost.AnswerDialog).</summary>
    public class TaskDialog
    {
        /// <summary>
        /// The title is dropped in this stub, unlike Revit's TaskDialog, which shows it in the
        /// dialog's caption.
        /// </summary>
        public TaskDialog(string title)
        {
        }

        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string ExpandedContent { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }
        public bool TitleAutoPrefix { get; set; }

        public TaskDialogResult Show() =>
            (RevitHost.Current ?? throw new InvalidOperationException("No host runs to show the dialog.")).ShowDialog(this);
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(Document document, View currentActiveView, View previousActiveView)
        {
            Document = document;
            CurrentActiveView = currentActiveView;
            PreviousActiveView = previousActiveView;
        }

        public Document Document { get; }
        public View CurrentActiveView { get; }
        public View PreviousActiveView { get; }
    }

    public class ApplicationClosingEventArgs : EventArgs
    {
    }

    public class ComboBoxCurrentChangedEventArgs : EventArgs
    {
    }
}
