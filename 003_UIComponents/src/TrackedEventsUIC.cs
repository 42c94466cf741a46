/*
 * Sends usage events of the point-cloud browser to EventTracker.Inst, each with a fixed event name
 * and a small PostHog property set such as counts, source type IDs, durations and states. Every
 * public method swallows any exception from building or capturing its event, so tracking never
 * breaks the calling UI action. The source events share CaptureSource, which records only the
 * source's TypeId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logging;
using UIComponents.Dialogs;
using UIComponents.ProjectSources;

namespace UIComponents
{
    // Events of the point-cloud browser and its dialogs (the Revit ones are in TrackedEventsRevit)
    public static class TrackedEventsUIC
    {
        /// <summary>
        /// Count is the number of results, and Modes and SourceTypes hold each distinct value once.
        /// For example, three results with modes A, A and B give Count 3 and two mode names. A
        /// result whose Source is null adds one null entry to SourceTypes. A null list throws
        /// inside the try, so no event is sent.
        /// </summary>
        public static void PointCloudsInserted(List<InsertResultType> pointClouds)
        {
            try
            {
                var properties =
                    new PostHog.Model.Properties()
                        .SetEventProperty("Count", pointClouds.Count)
                        .SetEventProperty("Modes", pointClouds.Select(pc => Enum.GetName(typeof(InsertMode), pc.Mode)).Distinct().ToList())
                        .SetEventProperty("SourceTypes", pointClouds.Select(pc => pc.Source?.TypeId).Distinct().ToList());

                EventTracker.Inst.Capture("UICPointCloudsInserted", properties);
            }
            catch
            {
            }
        }

        /// <summary>
        /// FileCount is the number of entries ValidFileNames returns for the new point cloud.
        /// </summary>
        public static void PointCloudStartConvert(NewPointCloudModel newPointCloud)
        {
            try
            {
                var properties =
                    new PostHog.Model.Properties()
                        .SetEventProperty("FileCount", newPointCloud.ValidFileNames().Count());

                EventTracker.Inst.Capture("UICPointCloudStartConvert", properties);
            }
            catch
            {
            }
        }

        public static void PointCloudDeleted()
        {
            try
            {
                EventTracker.Inst.Capture("UICPointCloudDeleted");
            }
            catch
            {
            }
        }

        public static void SourceRemoved(ProjectSource source)
        {
            CaptureSource("UICSourceRemoved", source);
        }

        public static void SourceCreateOpened()
        {
            try
            {
                EventTracker.Inst.Capture("UICSourceCreateOpened");
            }
            catch
            {
            }
        }

        public static void SourceCreateStarted(ProjectSource source)
        {
            CaptureSource("UICSourceCreateStarted", source);
        }

        public static void SourceCreateFinished(ProjectSource source)
        {
            CaptureSource("UICSourceCreateFinished", source);
        }

        public static void SourceCreateCancelled(ProjectSource source)
        {
            CaptureSource("UICSourceCreateCancelled", source);
        }

        /// <summary>
        /// Duration is sent in seconds as a fraction, so 1500 ms becomes 1.5. A null source gives a
        /// null SourceType.
        /// </summary>
        public static void PreviewOpened(ProjectSource source, TimeSpan duration, string state)
        {
            try
            {
                var properties =
                    new PostHog.Model.Properties()
                        .SetEventProperty("SourceType", source?.TypeId)
                        .SetEventProperty("Duration", duration.TotalSeconds)
                        .SetEventProperty("State", state);

                EventTracker.Inst.Capture("UICPreviewOpened", properties);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A null folder sends an ItemCount of 0 instead of failing.
        /// </summary>
        public static void PreviewFolderOpened(ProjectFolderModel folder, ProjectSource source, TimeSpan duration, string state)
        {
            try
            {
                var properties =
                    new PostHog.Model.Properties()
                        .SetEventProperty("SourceType", source?.TypeId)
                        .SetEventProperty("ItemCount", folder?.Items.Count ?? 0)
                        .SetEventProperty("Duration", duration.TotalSeconds)
                        .SetEventProperty("State", state);

                EventTracker.Inst.Capture("UICPreviewFolderOpened", properties);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A null source still sends the event, with a null SourceType.
        /// </summary>
        private static void CaptureSource(string name, ProjectSource source)
        {
            try
            {
                var properties =
                    new PostHog.Model.Properties()
                        .SetEventProperty("SourceType", source?.TypeId);

                EventTracker.Inst.Capture(name, properties);
            }
            catch
            {
            }
        }
    }
}
