/*
 * Holds the add-in's state for one Revit document and decides when its commands are enabled.
 * DocumentData groups the stored project data, the panorama data and render settings keyed by view
 * id, and the renderers for open views; view load and close events are passed on to the renderer
 * collection. Deserialize and Serialize move ProjectDataStore between memory and the document's
 * project information. The availability checks build on each other: point cloud visibility first
 * requires a project document, and both quality analysis checks first require a visible point
 * cloud.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

using CLI;
using System.Collections.Generic;
using Autodesk.Revit.DB.Macros;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Events;
using Logging;

namespace PointStreamRevit
{
    /// <summary>
    /// Both properties start null, and a view without a DefaultOrientation is loaded without one.
    /// </summary>
    public class PanoData
    {
        public PanoCamData? PanoCamData { get; set; } = null;
        public ViewOrientation3D? DefaultOrientation { get; internal set; } = null;
    }

    public class DocumentData
    {
        public ProjectDataStore ProjectDataStore { get; set; } = new ProjectDataStore();
        public Dictionary<ElementId, PanoData> m_panoramicViews;
        public ViewRendererCollection m_viewRendererCollection;
        public Dictionary<ElementId, RenderSettings> m_renderSettings;

        public DocumentData()
        {
            m_panoramicViews = new Dictionary<ElementId, PanoData>();
            m_viewRendererCollection = new ViewRendererCollection();
            m_renderSettings = new Dictionary<ElementId, RenderSettings>();
        }

        internal void ViewClosing(ElementId closingViewId)
        {
            m_viewRendererCollection.ViewClosing(closingViewId);
        }

        /// <summary>
        /// A view with no panorama entry, or one whose entry has no default orientation, passes
        /// null to the renderer collection.
        /// </summary>
        internal void ViewLoaded(ElementId loadedViewId, UIApplication uiApp)
        {
            PanoData? panoData = null;
            m_panoramicViews.TryGetValue(loadedViewId, out panoData);
            m_viewRendererCollection.ViewLoaded(loadedViewId, uiApp, panoData?.DefaultOrientation);
        }

        /// <summary>
        /// Replaces ProjectDataStore only when something was loaded, so a document with no stored
        /// data keeps the empty store created by the field initializer.
        /// </summary>
        internal void Deserialize(Document doc)
        {
            if (doc.ProjectInformation == null)
                return;

            ProjectDataStore? projectData = QuabevelExtensibleStorage.LoadObjectFromExtensibleStorage<ProjectDataStore>(doc.ProjectInformation);
            if (projectData != null)
                ProjectDataStore = projectData;
        }

        /// <summary>
        /// Writes ProjectDataStore to the project information first, then has each RenderSettings
        /// in m_renderSettings save itself.
        /// </summary>
        internal void Serialize(Document doc)
        {
            ProjectInfo? projectInfo = doc.ProjectInformation;
            if (projectInfo == null)
                return;

            QuabevelExtensibleStorage.SaveObjectToExtensibleStorage(doc.ProjectInformation, ProjectDataStore);

            foreach (RenderSettings renderSettings in m_renderSettings.Values)
            {
                renderSettings.Serialize();
            }
        }
    }

    public class ProjectOnlyAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication? applicationData, CategorySet selectedCategories)
        {
            // The pattern match fails on any null in the chain, so only an active UI document that
            // has a Document reaches the family check.
            if (applicationData?.ActiveUIDocument?.Document is not Document doc)
                return false;

            // Check if doc is a project.
            if (applicationData.ActiveUIDocument.Document.IsFamilyDocument)
                return false;

            return true;
        }
    }

    public class PointcloudVisibleAvailability : IExternalCommandAvailability
    {
        /// <summary>
        /// Enabled only for a project document that has add-in state, whose active view has render
        /// settings with at least one point cloud, and where that view does not hide point clouds.
        /// </summary>
        public bool IsCommandAvailable(UIApplication? applicationData, CategorySet selectedCategories)
        {
            ProjectOnlyAvailability projectOnlyAvailability = new ProjectOnlyAvailability();
            if (!projectOnlyAvailability.IsCommandAvailable(applicationData, selectedCategories))
                return false;

            // docs cannot be null because otherwise we would not get here
            Autodesk.Revit.DB.Document? doc = applicationData?.ActiveUIDocument?.Document;
            View? activeView = doc?.ActiveView;
            if (activeView == null)
                return false;

            DocumentData? docData;
            // A document with no entry in m_docData disables the command.
            if (!PointStreamApp.Instance.m_docData.TryGetValue(doc, out docData))
                return false;

            RenderSettings? renderSettings;
            if (!docData.m_renderSettings.TryGetValue(activeView.Id, out renderSettings))
                return false;

            return renderSettings.PointCloudProperties.Count > 0 && !activeView.ArePointCloudsHidden;
        }
    }

    public class QualityAnalysisUpdateAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication? applicationData, CategorySet selectedCategories)
        {
            // Requires a non-empty category selection before anything else; the colour map check
            // below does not require one.
            if (selectedCategories == null || selectedCategories.Size == 0)
                return false;

            PointcloudVisibleAvailability pointcloudVisibleAvailability = new PointcloudVisibleAvailability();
            if (!pointcloudVisibleAvailability.IsCommandAvailable(applicationData, selectedCategories))
                return false;

            // docs cannot be null because otherwise we would not get here
            Autodesk.Revit.DB.View? activeView = applicationData?.ActiveUIDocument?.Document?.ActiveView;
            if (activeView == null)
                return false;

            // The override is read from the app-wide view model, not from this view's render
            // settings.
            return PointStreamApp.Instance.m_renderSettingsViewModel.HasRenderModeOverride
                && PointStreamApp.Instance.m_renderSettingsViewModel.RenderModeOverride == RenderMode.QualityAnalysis;
        }
    }

    public class QualityAnalysisColorMapsAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication? applicationData, CategorySet selectedCategories)
        {
            PointcloudVisibleAvailability pointcloudVisibleAvailability = new PointcloudVisibleAvailability();
            if (!pointcloudVisibleAvailability.IsCommandAvailable(applicationData, selectedCategories))
                return false;

            // docs cannot be null because otherwise we would not get here
            Autodesk.Revit.DB.View? activeView = applicationData?.ActiveUIDocument?.Document?.ActiveView;
            if (activeView == null)
                return false;

            // Same condition as QualityAnalysisUpdateAvailability, except that no selection is
            // needed.
            return PointStreamApp.Instance.m_renderSettingsViewModel.HasRenderModeOverride
                && PointStreamApp.Instance.m_renderSettingsViewModel.RenderModeOverride == RenderMode.QualityAnalysis;
        }
    }
}
