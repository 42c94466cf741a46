// Stands in for Revit's UIFramework.dll: the main window and the frames of its open views, as the Revit add-in uses them.
// Plain classes: the host (RevitStandIn.RevitHost) adds a frame per opened view and raises its Loaded and IsClosing.
using System;
using System.Collections.Generic;

namespace UIFramework
{
    public class MainWindow
    {
        private static MainWindow s_mainWindow;
        private readonly List<MFCMDIChildFrameControl> m_views = new();

        internal MainWindow()
        {
            s_mainWindow = this;
        }

        /// <summary>The main window of the running host, or null when no host runs.</summary>
        public static MainWindow getMainWnd() => s_mainWindow;

        /// <summary>The frames of the open views, in the order they were opened.</summary>
        public List<MFCMDIChildFrameControl> getAllViews() => new List<MFCMDIChildFrameControl>(m_views);

        internal void AddView(MFCMDIChildFrameControl frame) => m_views.Add(frame);

        internal void RemoveView(MFCMDIChildFrameControl frame) => m_views.Remove(frame);
    }

    /// <summary>The frame of one open view. Loaded comes once the view is shown, IsClosing when it is closed.</summary>
    public class MFCMDIChildFrameControl
    {
        public event EventHandler IsClosing;
        public event EventHandler Loaded;

        internal void RaiseLoaded() => Loaded?.Invoke(this, EventArgs.Empty);

        internal void RaiseIsClosing() => IsClosing?.Invoke(this, EventArgs.Empty);
    }
}
