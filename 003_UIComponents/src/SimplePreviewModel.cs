/*
 * Loads a set of point clouds for the SimplePreview popup, either every item of a folder or a
 * given list, through a ProjectSource. The folder path first has the source fetch the folder's
 * items. Both paths then meet in Open, which completes each model and opens it in the engine.
 * State moves from Loading to Loaded, Empty, Error or Cancelled. One CancellationTokenSource,
 * cancelled by CancelInit, serves both the fetch and the open loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using UIComponents.ProjectSources;

namespace UIComponents
{
    /// <summary>
    /// ViewModel of the SimplePreview popup: completes the point clouds of a folder or of a list and opens them in the
    /// engine (PointClouds) for the EmbeddedPreview to draw.
    /// </summary>
    public partial class SimplePreviewModel : ObservableObject
    {
        public enum StateEnum { Loading, Loaded, Empty, Error, Cancelled }

        // Points the engine loads per point cloud for a preview.
        private const long PreviewPointBudget = 2000000;

        /// <summary>
        /// Never reset or replaced, so after CancelInit any later Open on this instance ends as
        /// Cancelled.
        /// </summary>
        private readonly CancellationTokenSource _cancelInit = new CancellationTokenSource();

        public ProjectFolderModel Folder { get; private set; }
        public ProjectSource Source { get; private set; }

        [ObservableProperty] private StateEnum _state = StateEnum.Loading;
        [ObservableProperty] private List<CLI.Pointcloud> _pointClouds;

        public void CancelInit()
        {
            _cancelInit.Cancel();
        }

        public async Task Init(ProjectFolderModel folder, ProjectSource source)
        {
            Folder = folder;
            Source = source;
            try
            {
                await source.FetchFolderItems(folder, _cancelInit.Token);
            }
            catch (OperationCanceledException)
            {
                State = StateEnum.Cancelled;
                return;
            }
            catch (Exception)
            {
                State = StateEnum.Error;
                return;
            }
            // ToList copies the items, so the loop works on a snapshot of the folder.
            await Open(folder.Items.ToList());
        }

        /// <summary>
        /// Folder is not set on this path and keeps its earlier value, which may be null.
        /// </summary>
        public async Task Init(List<PointCloudModel> pointClouds, ProjectSource source)
        {
            Source = source;
            await Open(pointClouds);
        }

        private async Task Open(List<PointCloudModel> models)
        {
            State = StateEnum.Loading;
            var opened = new List<CLI.Pointcloud>();
            try
            {
                foreach (var model in models.Where(m => m != null))
                {
                    if (_cancelInit.IsCancellationRequested)
                        break;
                    var complete = await Source.CompletePointCloud(model, false);
                    if (complete == null)
                        continue;
                    // The opened engine objects belong to this method until they are handed over
                    // through PointClouds; the error and cancel paths dispose them.
                    opened.Add(new CLI.Pointcloud(Source.GetLocationObject(complete), Source.GetExternalAttributeLocationObjects(complete),
                        complete.Name, PreviewPointBudget, 1.0));
                }
            }
            catch (Exception)
            {
                opened.ForEach(pc => pc.Dispose());
                State = StateEnum.Error;
                return;
            }

            // A cancel during the loop discards even the point clouds that were already opened.
            if (_cancelInit.IsCancellationRequested)
            {
                opened.ForEach(pc => pc.Dispose());
                State = StateEnum.Cancelled;
                return;
            }
            // This is set before State, so a listener reacting to Loaded already finds the list.
            PointClouds = opened;
            State = opened.Any() ? StateEnum.Loaded : StateEnum.Empty;
        }
    }
}
