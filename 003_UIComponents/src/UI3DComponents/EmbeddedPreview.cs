/*
 * Draws point clouds into a WPF Image with the engine's renderer. Setting PointClouds hands the
 * clouds to the renderer and starts its asynchronous loading. A size change rebuilds the bitmap
 * and the camera. On each WPF render frame the renderer's picture is copied into the bitmap, but
 * only when the renderer reports that it needs a redraw. Dispose unhooks the frame handler,
 * releases the renderer and disposes the clouds last passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace UI3DComponents
{
    /// <summary>
    /// A small 3-D view of point clouds: the engine's renderer (CLI.PointCloudRenderer) draws PointClouds into an Image,
    /// looking at their bounding box from above, and redraws while the engine streams in more points.
    /// </summary>
    public class EmbeddedPreview : Border, IDisposable
    {
        /// <summary>
        /// The change callback passes the new value to Show, which ignores null, so setting null
        /// leaves the current clouds on screen.
        /// </summary>
        public static readonly DependencyProperty PointCloudsProperty =
            DependencyProperty.Register(nameof(PointClouds), typeof(IEnumerable<CLI.Pointcloud>), typeof(EmbeddedPreview),
                new PropertyMetadata(null, (d, e) => ((EmbeddedPreview)d).Show(e.NewValue as IEnumerable<CLI.Pointcloud>)));

        /// <summary>
        /// With Stretch None the bitmap is shown at its own size, which UpdateViewport keeps equal
        /// to the control's size.
        /// </summary>
        private readonly Image _image = new Image { Stretch = Stretch.None };
        private CLI.PointCloudRenderer _renderer;
        private WriteableBitmap _bitmap;
        /// <summary>
        /// Starts empty so that Dispose can loop over it even if no clouds were ever set.
        /// </summary>
        private List<CLI.Pointcloud> _pointClouds = new List<CLI.Pointcloud>();

        public EmbeddedPreview()
        {
            Child = _image;
            SizeChanged += (s, e) => UpdateViewport();
            // Rendering is a static event, so this handler keeps the control alive until Dispose
            // removes it.
            CompositionTarget.Rendering += OnRendering;
        }

        public IEnumerable<CLI.Pointcloud> PointClouds
        {
            get => (IEnumerable<CLI.Pointcloud>)GetValue(PointCloudsProperty);
            set => SetValue(PointCloudsProperty, value);
        }

        private void Show(IEnumerable<CLI.Pointcloud> pointClouds)
        {
            if (pointClouds == null)
                return;
            // The renderer is created on the first non-null set and then reused; removeAll drops
            // the clouds of any earlier set.
            _renderer ??= new CLI.PointCloudRenderer();
            _renderer.removeAll();
            _pointClouds = pointClouds.ToList();
            foreach (var pointCloud in _pointClouds)
                _renderer.add(pointCloud);
            _renderer.startAsyncLoading();
            // Before layout ActualWidth is 0, so this call returns early and the later SizeChanged
            // sets up the view.
            UpdateViewport();
        }

        private void UpdateViewport()
        {
            // WriteableBitmap needs a positive size, and a size below 1 would truncate to 0.
            if (_renderer == null || ActualWidth < 1 || ActualHeight < 1)
                return;
            // The size is truncated, so a width of 300.7 gives a 300-pixel bitmap.
            _bitmap = new WriteableBitmap((int)ActualWidth, (int)ActualHeight, 96d, 96d, PixelFormats.Bgra32, null);
            _image.Source = _bitmap;
            _renderer.setViewport(_bitmap.PixelWidth, _bitmap.PixelHeight);

            var box = _renderer.boundingBox();
            var center = box.center();
            // The box diagonal is floored at 1 so that an empty or tiny box still gets a usable
            // camera distance.
            double size = Math.Max(box.sizes().Length(), 1.0);
            // The eye sits above one corner, offset by 0.6 of the diagonal on each axis: a
            // diagonal of 10 puts it at center + (-6, -6, 6), about 10.4 away.
            var eye = center + new CLI.Vector3(-0.6 * size, -0.6 * size, 0.6 * size);
            // The far plane is 10 times the diagonal, but never less than 2000, so it only grows
            // for diagonals above 200.
            _renderer.setPerspective(45.0f, 0.01f, (float)Math.Max(2000.0, 10.0 * size), 0.0f, 0.0f);
            // The camera looks from the eye toward the center, with Z as up.
            _renderer.setCameraPose(eye, center - eye, CLI.Vector3.UnitZ);
            Draw();
        }

        private void OnRendering(object sender, EventArgs e)
        {
            // Draw assumes both a renderer and a bitmap exist, so frames before the first layout
            // are skipped.
            if (_renderer != null && _bitmap != null && _renderer.needsRedraw())
                Draw();
        }

        private void Draw()
        {
            _renderer.render();
            try
            {
                // The back buffer may only be written between Lock and Unlock, and finally makes
                // sure Unlock runs even if the copy throws.
                _bitmap.Lock();
                _renderer.getColorImage(_bitmap.BackBuffer, _bitmap.BackBufferStride, _bitmap.PixelHeight);
                // Marking the whole bitmap dirty makes WPF show the new pixels.
                _bitmap.AddDirtyRect(new Int32Rect(0, 0, _bitmap.PixelWidth, _bitmap.PixelHeight));
            }
            finally
            {
                _bitmap.Unlock();
            }
        }

        /// <summary>Stops drawing and releases the renderer and the point clouds.</summary>
        public void Dispose()
        {
            // Unhooked first so that no frame tries to draw with the renderer while it is being
            // released.
            CompositionTarget.Rendering -= OnRendering;
            if (_renderer != null)
            {
                _renderer.stopAsyncLoading();
                _renderer.removeAll();
                _renderer = null;
            }
            // These are the clouds from the last Show; the list is emptied so a second Dispose
            // disposes nothing twice.
            foreach (var pointCloud in _pointClouds)
                pointCloud.Dispose();
            _pointClouds.Clear();
            _bitmap = null;
            _image.Source = null;
        }
    }
}
