/*
 * Hosts a WPF window that shows an image produced by a native point-cloud renderer and turns
 * mouse, keyboard, menu and slider input into renderer calls. Each load path creates or reuses one
 * renderer, adds a point cloud, configures viewport, colours and camera, then starts asynchronous
 * loading. A per-frame rendering hook copies the renderer's colour image into a WriteableBitmap
 * whenever the renderer reports a pending redraw. Camera state lives in _viewParameters and is
 * pushed to the renderer after each change. Named views are kept per point-cloud folder path and
 * persisted as indented JSON beside the working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using Newtonsoft.Json;

namespace RenderApp;

public partial class MainWindow : Window
{
    /// <summary>
    /// Created in MainWindow_OnSizeChanged at the window's size; the load methods and DrawImage
    /// read its pixel size, so it must exist before a cloud is loaded.
    /// </summary>
    private WriteableBitmap _writableBitmap;
    /// <summary>
    /// Single renderer reused across loads; null until the first load, and most handlers return
    /// early while it is null.
    /// </summary>
    private CLI.PointCloudRenderer _renderer;
    /// <summary>
    /// Most recently added cloud; with appending this is only the last one, and the sliders and the
    /// R key act on it alone.
    /// </summary>
    private CLI.Pointcloud _pointCloud;
    /// <summary>
    /// Last mouse position, advanced after each applied move so every Update call receives only the
    /// delta since the previous event.
    /// </summary>
    private float _xStart;
    private float _yStart;
    private float _xEnd;
    private float _yEnd;
    /// <summary>
    /// Drag mode chosen on the first mouse move after a button press and cleared on button release.
    /// </summary>
    private Movement _movement;
    private ViewParameters _viewParameters;
    /// <summary>
    /// Maps a point-cloud folder path to its saved views; this whole dictionary is what SaveToFile
    /// writes.
    /// </summary>
    private Dictionary<string, List<NamedView>> _namedViews;
    /// <summary>
    /// Points picked with Ctrl+click; collected until there are two, then consumed and cleared.
    /// </summary>
    private List<CLI.Vector3> _clickPoints = new List<CLI.Vector3>();
    /// <summary>
    /// Index of the next named view LoadNamedView will show for the current cloud; reset to 0 on
    /// each non-appending load.
    /// </summary>
    private int _namedViewsCounter;
    private const string NamedViewsFile = "namedviews.json";
    /// <summary>
    /// Folder of the cloud opened from disk; the HTTPS loaders set it to null, which disables
    /// saving and loading named views.
    /// </summary>
    private string _pointCloudFilePath;
    /// <summary>
    /// Set by pressing Left Ctrl and cleared by releasing any key; while set, mouse drags are
    /// ignored and single clicks pick points.
    /// </summary>
    private bool _ctrlKeyDown = false;

    public MainWindow()
    {
        // Nearest-neighbour scaling and aliased edges keep the bitmap pixels unblurred when they
        // are shown.
        InitializeComponent();
        _namedViews = new Dictionary<string, List<NamedView>>();
        _namedViewsCounter = 0;
        _viewParameters = ViewParameters.Default;
        RenderOptions.SetBitmapScalingMode(ImageView, BitmapScalingMode.NearestNeighbor);
        RenderOptions.SetEdgeMode(ImageView, EdgeMode.Aliased);
        // Runs once per WPF frame; the handler decides whether a redraw is needed.
        CompositionTarget.Rendering += CompositionTarget_Rendering;
        // Named views are read before any cloud is loaded so that Ctrl+O can use them immediately.
        LoadFromFile();
        Help.Visibility = Visibility.Collapsed;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // The first entry is the executable path, so a length of 2 means exactly one user
        // argument, taken as a point-cloud folder.
        var arguments = Environment.GetCommandLineArgs();
        if (arguments.Length != 2)
            return;
        var pointCloudPath = arguments[1];
        // Only loads when all three expected files exist in the folder. The path is not stored in
        // _pointCloudFilePath, so named views return early for a cloud opened this way.
        if (File.Exists(Path.Combine(pointCloudPath, "hierarchy.bin")) &&
            File.Exists(Path.Combine(pointCloudPath, "octree.bin")) &&
            File.Exists(Path.Combine(pointCloudPath, "metadata.json")))
            LoadPointCloud(pointCloudPath, false);
    }

    /// <summary>
    /// Leaves the empty dictionary from the constructor in place when the JSON file does not exist.
    /// </summary>
    private void LoadFromFile()
    {
        if (!File.Exists(NamedViewsFile))
            return;
        
        var json = File.ReadAllText(NamedViewsFile);
        _namedViews = JsonConvert.DeserializeObject<Dictionary<string, List<NamedView>>>(json); 
    }

    /// <summary>
    /// Rewrites the whole file from _namedViews on every save; the using blocks flush and close the
    /// writer before returning.
    /// </summary>
    private void SaveToFile()
    {
        using (StreamWriter sw = new StreamWriter(NamedViewsFile))
        using (JsonWriter writer = new JsonTextWriter(sw))
        {
            writer.Formatting = Formatting.Indented;

            var serializer = new JsonSerializer();
            serializer.Serialize(writer, _namedViews);
        } 
    }

    /// <summary>
    /// Draws only when the renderer asks for it, so an idle view costs only the title update below.
    /// </summary>
    private void CompositionTarget_Rendering(object sender, EventArgs e)
    {
        
        if (_renderer != null && _renderer.needsRedraw())
        {
            DrawImage();
        }

        if (_renderer != null)
        {
            // Title is rebuilt every frame from renderer statistics and point-cloud settings.
            Title = "Quabevel Renderer #nodes:" + _renderer.numVisibleOctreeNodes() + " #pts: " + _renderer.numVisiblePoints() + " point size: " + _pointCloud.PointSize + " max point size: " + _pointCloud.maxPointSize()
                    + " projection: " + (_renderer.isPerspective() ? "perspective" : "orthographic")
                    + " unitScale: " + _pointCloud.unitScale();
        }

    }

    /// <summary>
    /// Places the eye at (-10,-10,-10) looking at the bounding-box centre. With center false the
    /// target drops to the box's minimum Z, e.g. a box from Z=2 to Z=12 with centre Z=7 gives
    /// target Z=2. Z is the up axis, and the projection is re-sent because orthographic extent
    /// depends on the view distance.
    /// </summary>
    private void ResetCamera(bool center)
    {
        var eye = new CLI.Vector3(-10, -10, -10);
        var target = _renderer.boundingBox().center();
        if (!center)
            target.Z = _renderer.boundingBox().mMin.Z;
        var upDir = new CLI.Vector3(0, 0, 1);
        _viewParameters.Reset(eye, target, upDir);
        _renderer?.setCameraPose(_viewParameters.Eye(), _viewParameters.ViewDir, _viewParameters.UpDir);
        SetRendererPerspectiveOrOrthographic();
    }

    /// <summary>
    /// Renders, then copies the colour image straight into the bitmap's back buffer using its
    /// stride and height, and marks the full bitmap dirty so WPF shows it.
    /// </summary>
    private void DrawImage()
    {
        if (_renderer == null)
            return;
        _renderer.render();
        
        try
        {
            // Lock is required before writing BackBuffer; the finally block unlocks it even if the
            // copy throws, so the bitmap is never left locked.
            this._writableBitmap.Lock();
            this._renderer.getColorImage(this._writableBitmap.BackBuffer, this._writableBitmap.BackBufferStride, this._writableBitmap.PixelHeight);
            this._writableBitmap.AddDirtyRect(new Int32Rect(0, 0, this._writableBitmap.PixelWidth, this._writableBitmap.PixelHeight));
        }
        finally
        {
            this._writableBitmap.Unlock();
        }
    }

    /// <summary>
    /// Fires before ImageView exists during initialisation and with a zero size when minimised;
    /// both cases are skipped.
    /// </summary>
    private void MainWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (this.ImageView == null)
            return;
        if (this.ActualWidth <= 0 || this.ActualHeight <= 0)
            return;
        // The bitmap is replaced instead of resized, at 96 dpi so one bitmap pixel matches one
        // device-independent unit of the window size.
        this._writableBitmap = new WriteableBitmap((int)this.ActualWidth, (int)this.ActualHeight, 96d, 96d, PixelFormats.Bgra32, null);
        this.ImageView.Source = this._writableBitmap;
        // No stretching, so mouse positions on ImageView map directly to renderer pixel
        // coordinates used for picking.
        this.ImageView.Stretch = Stretch.None;
        this.ImageView.Width = this._writableBitmap.Width;
        this.ImageView.Height = this._writableBitmap.Height;
        // Keeps the renderer's output size equal to the bitmap size that getColorImage writes
        // into.
        _renderer?.setViewport(_writableBitmap.PixelWidth, _writableBitmap.PixelHeight);
        SetRendererPerspectiveOrOrthographic();
    }

    /// <summary>
    /// Loads a folder-based cloud. When append is false existing clouds are removed and the view is
    /// fully reinitialised; when true the cloud is added to the scene and the current camera and
    /// settings stay.
    /// </summary>
    private void LoadPointCloud(string path, bool append)
    {
        if (_renderer != null)
        {
            if (!append)
                _renderer.removeAll();
        }
        else
        {
            _renderer = new CLI.PointCloudRenderer();
        }

        // Wraps the folder in a file-system location for the first argument of the point cloud.
        _pointCloud = new CLI.Pointcloud(new CLI.PoTreeFileSystemLocation(path), "", 10000000, 1.0);
        // A visibility subfolder, when present, is attached as an extra attribute source.
        var visLocation = new CLI.PoTreeFileSystemLocation(path + "/visibility");
        if (visLocation.exists())
        {
            _pointCloud.addExternalAttributeLocation(visLocation);
        }

        // Added before the setup block so boundingBox() below already includes this cloud.
        _renderer.add(_pointCloud);

        if (!append)
        {
            _renderer.setAutoAdjustZRange(true);
            // Setting the slider raises OctreeNodePriorityThreshold_OnValueChanged, which writes
            // the same value back to the cloud.
            OctreeNodePriorityThreshold.Value = _pointCloud.OctreeNodePriorityThreshold;
            _renderer.setViewport(_writableBitmap.PixelWidth, _writableBitmap.PixelHeight);
            _renderer.setBackgroundColor(255, 255, 255, 255);
            _renderer.setShowBoundingBoxes(_viewParameters.ShowBoundingBoxes);

            // Both projection point sizes start from the cloud's own point size, and only the one
            // for the current mode is sent.
            _viewParameters.PointSizePerspective = _pointCloud.PointSize;
            _viewParameters.PointSizeOrthographic = _pointCloud.PointSize;
            _renderer.setPointSize(_renderer.isOrthographic() ? _viewParameters.PointSizeOrthographic : _viewParameters.PointSizePerspective);
            // ColorEnd keeps X and Y of the box minimum and takes the box height as Z; e.g. min
            // Z=5 and max Z=25 give ColorStart.Z=5 and ColorEnd.Z=20.
            _viewParameters.ColorStart = _renderer.boundingBox().mMin;
            _viewParameters.ColorEnd = new CLI.Vector3(_viewParameters.ColorStart.X, _viewParameters.ColorStart.Y, (float)(_renderer.boundingBox().mMax.Z - _viewParameters.ColorStart.Z));
            _renderer.setColorizationRange(_viewParameters.ColorStart, _viewParameters.ColorEnd, CLI.ColorMap.Turbo);
            // Target at the bottom of the box, not its centre.
            ResetCamera(false);
            _namedViewsCounter = 0;
        }

        // Loading starts in both modes, after all settings are applied.
        _renderer.startAsyncLoading();
    }

    /// <summary>
    /// Same flow as LoadPointCloud for an Entwine folder, without a visibility attribute, and with
    /// the camera aimed at the bounding-box centre.
    /// </summary>
    private void LoadEntwinePointCloud(string path, bool append)
    {
        if (_renderer != null)
        {
            if (!append)
                _renderer.removeAll();
        }
        else
        {
            _renderer = new CLI.PointCloudRenderer();
        }

        _pointCloud = new CLI.Pointcloud(new CLI.EntwineFileSystemLocation(path), "", 10000000, 1.0);
        _renderer.add(_pointCloud);

        if (!append)
        {
            _renderer.setAutoAdjustZRange(true);
            OctreeNodePriorityThreshold.Value = _pointCloud.OctreeNodePriorityThreshold;
            _renderer.setViewport(_writableBitmap.PixelWidth, _writableBitmap.PixelHeight);
            _renderer.setBackgroundColor(255, 255, 255, 255);
            _renderer.setShowBoundingBoxes(_viewParameters.ShowBoundingBoxes);

            _viewParameters.PointSizePerspective = _pointCloud.PointSize;
            _viewParameters.PointSizeOrthographic = _pointCloud.PointSize;
            _renderer.setPointSize(_renderer.isOrthographic() ? _viewParameters.PointSizeOrthographic : _viewParameters.PointSizePerspective);
            _viewParameters.ColorStart = _renderer.boundingBox().mMin;
            _viewParameters.ColorEnd = new CLI.Vector3(_viewParameters.ColorStart.X, _viewParameters.ColorStart.Y, (float)(_renderer.boundingBox().mMax.Z - _viewParameters.ColorStart.Z));
            _renderer.setColorizationRange(_viewParameters.ColorStart, _viewParameters.ColorEnd, CLI.ColorMap.Turbo);
            ResetCamera(true);
            _namedViewsCounter = 0;
        }

        _renderer.startAsyncLoading();
    }

    /// <summary>
    /// Same flow for a cloud addressed by an arbitrary location such as HTTPS, with an optional
    /// visibility location. Auto Z-range is not switched on in this path, and _pointCloudFilePath
    /// is cleared on a fresh load, so named views are unavailable for these clouds.
    /// </summary>
    private void LoadPointCloudHttps(CLI.Location location, CLI.Location visLocation, bool append)
    {
        if (_renderer != null)
        {
            if (!append)
                _renderer.removeAll();
        }
        else
        {
            _renderer = new CLI.PointCloudRenderer();
        }

        _pointCloud = new CLI.Pointcloud(location, "", 10000000, 1.0);
        if (visLocation != null)
        {
            _pointCloud.addExternalAttributeLocation(visLocation);
        }

        _renderer.add(_pointCloud);

        if (!append)
        {
            OctreeNodePriorityThreshold.Value = _pointCloud.OctreeNodePriorityThreshold;
            _renderer.setViewport(_writableBitmap.PixelWidth, _writableBitmap.PixelHeight);
            _renderer.setBackgroundColor(255, 255, 255, 255);
            _renderer.setShowBoundingBoxes(_viewParameters.ShowBoundingBoxes);

            _viewParameters.PointSizePerspective = _pointCloud.PointSize;
            _viewParameters.PointSizeOrthographic = _pointCloud.PointSize;
            _renderer.setPointSize(_renderer.isOrthographic() ? _viewParameters.PointSizeOrthographic : _viewParameters.PointSizePerspective);
            _viewParameters.ColorStart = _renderer.boundingBox().mMin;
            _viewParameters.ColorEnd = new CLI.Vector3(_viewParameters.ColorStart.X, _viewParameters.ColorStart.Y, _renderer.boundingBox().mMax.Z - _viewParameters.ColorStart.Z);
            _renderer.setColorizationRange(_viewParameters.ColorStart, _viewParameters.ColorEnd, CLI.ColorMap.Turbo);
            ResetCamera(false);
            _namedViewsCounter = 0;
            _pointCloudFilePath = null;
        }

        _renderer.startAsyncLoading();
    }

    /// <summary>
    /// Entwine counterpart of LoadPointCloudHttps, centring the camera target and without a
    /// visibility location.
    /// </summary>
    private void LoadEntwinePointCloudHttps(CLI.EntwineHttpsLocation location, bool append)
    {
        if (_renderer != null)
        {
            if (!append)
                _renderer.removeAll();
        }
        else
            _renderer = new CLI.PointCloudRenderer();

        _pointCloud = new CLI.Pointcloud(location, "", 10000000, 1.0);
        _renderer.add(_pointCloud);

        if (!append)
        {
            OctreeNodePriorityThreshold.Value = _pointCloud.OctreeNodePriorityThreshold;
            _renderer.setViewport(_writableBitmap.PixelWidth, _writableBitmap.PixelHeight);
            _renderer.setBackgroundColor(255, 255, 255, 255);
            _renderer.setShowBoundingBoxes(_viewParameters.ShowBoundingBoxes);

            _viewParameters.PointSizePerspective = _pointCloud.PointSize;
            _viewParameters.PointSizeOrthographic = _pointCloud.PointSize;
            _renderer.setPointSize(_renderer.isOrthographic() ? _viewParameters.PointSizeOrthographic : _viewParameters.PointSizePerspective);
            _viewParameters.ColorStart = _renderer.boundingBox().mMin;
            _viewParameters.ColorEnd = new CLI.Vector3(_viewParameters.ColorStart.X, _viewParameters.ColorStart.Y, _renderer.boundingBox().mMax.Z - _viewParameters.ColorStart.Z);
            _renderer.setColorizationRange(_viewParameters.ColorStart, _viewParameters.ColorEnd, CLI.ColorMap.Turbo);
            ResetCamera(true);
            _namedViewsCounter = 0;
            _pointCloudFilePath = null;
        }

        _renderer.startAsyncLoading();
    }

    /// <summary>
    /// Works as a small state machine: the first move with a button down records the start point
    /// and picks the mode, with right button overriding left when both are pressed; later moves
    /// apply deltas until both buttons are up.
    /// </summary>
    private void ImageView_OnMouseMove(object sender, MouseEventArgs e)
    {
        // Ctrl held reserves mouse input for point picking in ImageView_OnMouseDown.
        if (_ctrlKeyDown)
            return;
        if (_movement == Movement.None)
        {
            _xStart = (float)e.GetPosition(this.ImageView).X;
            _yStart = (float)e.GetPosition(this.ImageView).Y;
            if (e.LeftButton == MouseButtonState.Pressed)
                _movement = Movement.Rotate;
            if (e.RightButton == MouseButtonState.Pressed)
                _movement = Movement.Pan;
            return;
        }
        if (e.LeftButton != MouseButtonState.Pressed && e.RightButton != MouseButtonState.Pressed)
        {
            _movement = Movement.None;
            return;
        }
        _xEnd = (float)e.GetPosition(this.ImageView).X;
        _yEnd = (float)e.GetPosition(this.ImageView).Y;
        float dx = _xEnd - _xStart;
        float dy = _yEnd - _yStart;
        // Zero movement is skipped so Rotate and Pan only run for real motion.
        if (dx == 0.0f && dy == 0.0f)
            return;
        Update(dx, dy);
        // Moving the start point makes the next delta relative to this event, not to the drag
        // origin.
        _xStart = _xEnd;
        _yStart = _yEnd;
    }

    private void ImageView_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (_renderer == null)
            return;
        // Double click retargets the camera on the picked point; when nothing is found within the
        // tolerance of 10, Target stays as it was.
        if (e.ClickCount == 2)
        {
            int x = (int)e.GetPosition(this.ImageView).X;
            int y = (int)e.GetPosition(this.ImageView).Y;
            // Eye is read before Target changes, so the new ViewDir runs from the old eye position
            // to the picked point.
            var eye = _viewParameters.Eye();
            _viewParameters.Target = _renderer.pickClosestPointWithTolerance(x, y, 10) ?? _viewParameters.Target;
            _viewParameters.ViewDir = _viewParameters.Target - eye;
            _viewParameters.UpDir = CLI.Vector3.UnitZ;
            _renderer?.setCameraPose(_viewParameters.Eye(), _viewParameters.ViewDir, _viewParameters.UpDir);
        }

        // Ctrl+single click collects correspondence points; when no point is picked, the current
        // Target is used instead.
        if (e.ClickCount == 1)
        {
            if (_ctrlKeyDown)
            {
                int x = (int)e.GetPosition(this.ImageView).X;
                int y = (int)e.GetPosition(this.ImageView).Y;
                CLI.Vector3? pt = _renderer.pickClosestPointWithTolerance(x, y, 10) ?? _viewParameters.Target;
                if (pt != null)
                {
                    _clickPoints.Add(pt.Value);
                    // With two points, the first is passed as both positions and the vector from
                    // the first to the second is paired with the X axis; the list and Ctrl flag
                    // are then reset for a new pair.
                    if (_clickPoints.Count == 2)
                    {
                        _pointCloud.setTranslationAndZRotationByCorrespondences(_clickPoints[0], _clickPoints[0], _clickPoints[1] - _clickPoints[0], new CLI.Vector3(1, 0, 0));
                        _clickPoints.Clear();
                        _ctrlKeyDown = false;
                    }
                }
            }
        }
    }

    private void ImageView_OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        _movement = Movement.None;
    }

    /// <summary>
    /// Positive wheel delta, scrolling away from the user, moves closer.
    /// </summary>
    private void ImageView_OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (e.Delta > 0)
            DollyIn();
        else
            DollyOut();
    }

    /// <summary>
    /// Dispatches a mouse delta according to the current drag mode; any enum value outside the
    /// three handled ones throws.
    /// </summary>
    private void Update(float deltaX, float deltaY)
    {
        if (_renderer == null)
            return;
        switch (_movement)
        {
            case Movement.Pan:
                Pan(deltaX, deltaY);
                break;
            case Movement.Rotate:
                Rotate(deltaX, deltaY);
                break;
            case Movement.None:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Turning speed is one full turn per bitmap height; e.g. with 720 pixels, a 360-pixel drag
    /// gives pi radians. Vertical motion tilts around the renderer's right axis, then horizontal
    /// motion turns around world Z, so the horizon stays level with Z.
    /// </summary>
    private void Rotate(float dx, float dy)
    {
        double radiansPerPixel = Math.PI * 2.0 / this._writableBitmap.PixelHeight;
        double phi = -dx * radiansPerPixel;
        double theta = -dy * radiansPerPixel;
        var right = _renderer.rightDirection();
        var up = _renderer.upDirection();
        _viewParameters.ViewDir = CLI.Vector3.RotateAxisAngle(_viewParameters.ViewDir, right, theta);
        // Up is rebuilt from the renderer's current up vector so it stays perpendicular to the
        // tilted view.
        _viewParameters.UpDir = CLI.Vector3.RotateAxisAngle(up, right, theta);
        _viewParameters.ViewDir = CLI.Vector3.RotateAxisAngle(_viewParameters.ViewDir, CLI.Vector3.UnitZ, phi);
        _viewParameters.UpDir = CLI.Vector3.RotateAxisAngle(_viewParameters.UpDir, CLI.Vector3.UnitZ, phi);
        _renderer.setCameraPose(_viewParameters.Eye(), _viewParameters.ViewDir, _viewParameters.UpDir);
    }

    /// <summary>
    /// Scales pixels to world units at the target distance: 2*|ViewDir|*tan(FovY/2)/height. E.g.
    /// |ViewDir|=10, FovY=60, height 1000 gives about 0.0115 units per pixel, so dragged content
    /// tracks the cursor.
    /// </summary>
    private void Pan(float dx, float dy)
    {
        double ppu = 2.0f * _viewParameters.ViewDir.Length() * Math.Tan((_viewParameters.FovY * Math.PI / 180.0) / 2.0) / this._writableBitmap.PixelHeight;
        // Right drag moves the target left and down drag moves it up, so the scene follows the
        // mouse.
        var deltaX = -dx * ppu * _renderer.rightDirection();
        var deltaY = +dy * ppu * _renderer.upDirection();
        _viewParameters.Target += deltaX + deltaY;
        _renderer?.setCameraPose(_viewParameters.Eye(), _viewParameters.ViewDir, _viewParameters.UpDir);
    }

    /// <summary>
    /// Shrinks ViewDir by 10% per wheel step, which reduces the view distance used for Pan and the
    /// orthographic extent; below 0.001 in length it stops shrinking.
    /// </summary>
    private void DollyIn()
    {
        if (_viewParameters.ProjectionMode == Projection.Orthographic)
        {
            if (_viewParameters.ViewDir.Length() < 0.001)
                return;
            _viewParameters.ViewDir *= 0.9;
            // Orthographic extent and far plane depend on ViewDir length, so they are recomputed
            // after each zoom step.
            SetRendererPerspectiveOrOrthographic();
        }
        else
        {
            if (_viewParameters.ViewDir.Length() > 0.001)
                _viewParameters.ViewDir *= 0.9;
        }

        _renderer?.setCameraPose(_viewParameters.Eye(), _viewParameters.ViewDir, _viewParameters.UpDir);
    }

    /// <summary>
    /// Grows ViewDir by 10% per step; in perspective mode a ViewDir of length 0.001 or less is left
    /// unchanged.
    /// </summary>
    private void DollyOut()
    {
        if (_viewParameters.ProjectionMode == Projection.Orthographic)
        {
            _viewParameters.ViewDir *= 1.1;
            SetRendererPerspectiveOrOrthographic();
        }
        else
        {
            if (_viewParameters.ViewDir.Length() > 0.001)
                _viewParameters.ViewDir *= 1.1;
        }

        _renderer?.setCameraPose(_viewParameters.Eye(), _viewParameters.ViewDir, _viewParameters.UpDir);
    }

    /// <summary>
    /// Any key release clears the Ctrl flag, not only Ctrl.
    /// </summary>
    private void MainWindow_OnKeyUp(object sender, KeyEventArgs e)
    {
        _ctrlKeyDown = false;
    }

    /// <summary>
    /// Keys are ignored until a renderer exists. Ctrl+S, Ctrl+O and Ctrl with plus or minus are
    /// checked through the live keyboard state, so either Ctrl key works for them, while only Left
    /// Ctrl enables point picking.
    /// </summary>
    private void MainWindow_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (_renderer == null)
            return;
        switch (e.Key)
        {
            case Key.LeftCtrl:
                _ctrlKeyDown = true;
                break;
            case Key.Space: ResetCamera(false); break;
            // ViewDir is not normalised, so each step moves the target by 3% of the current view
            // distance; e.g. a distance of 50 moves it 1.5 units.
            case Key.Up: case Key.W: _viewParameters.Target += 0.03f * _viewParameters.ViewDir; SetRendererPerspectiveOrOrthographic(); _renderer.setCameraPose(_viewParameters.Eye(), _viewParameters.ViewDir, _viewParameters.UpDir); break;
            case Key.Left: case Key.A: _viewParameters.Target -= 0.03f * _renderer.rightDirection(); _renderer.setCameraPose(_viewParameters.Eye(), _viewParameters.ViewDir, _viewParameters.UpDir); break;
            case Key.S: 
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    SaveNamedView();
                else
                {
                    _viewParameters.Target -= 0.03f * _viewParameters.ViewDir; _renderer.setCameraPose(_viewParameters.Eye(), _viewParameters.ViewDir, _viewParameters.UpDir);
                }
                break;
            case Key.Down: _viewParameters.Target -= 0.03f * _viewParameters.ViewDir; SetRendererPerspectiveOrOrthographic(); _renderer.setCameraPose(_viewParameters.Eye(), _viewParameters.ViewDir, _viewParameters.UpDir); break;
            case Key.Right: case Key.D: _viewParameters.Target += 0.03f * _renderer.rightDirection(); _renderer.setCameraPose(_viewParameters.Eye(), _viewParameters.ViewDir, _viewParameters.UpDir); break;
            case Key.R: 
                // Toggles streaming; a grey background marks the paused state and white the active
                // one.
                if (_pointCloud.isAsyncReloadActive())
                {
                    _renderer.setBackgroundColor(200, 200, 200, 255);
                    _renderer.stopAsyncLoading();
                }
                else
                {
                    _renderer.setBackgroundColor(255, 255, 255, 255);
                    _renderer.startAsyncLoading();
                }
                break;
            case Key.OemPlus:
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Ctrl with plus or minus scales the maximum point size; without Ctrl both
                    // projection point sizes scale together so switching projection keeps the
                    // change.
                    _viewParameters.MaxPointSize *= 1.1f;
                    SetRendererMaxPointSize();
                }
                else
                {
                    _viewParameters.PointSizePerspective *= 1.1f;
                    _viewParameters.PointSizeOrthographic *= 1.1f;
                    SetRendererPointSize();
                }
                break;
            case Key.OemMinus:
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    _viewParameters.MaxPointSize *= 0.9f;
                    SetRendererMaxPointSize();
                }
                else
                {
                    _viewParameters.PointSizePerspective *= 0.9f;
                    _viewParameters.PointSizeOrthographic *= 0.9f;
                    SetRendererPointSize();
                }
                break;
            case Key.O:
                // Ctrl+O cycles through saved views; plain O switches projection.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    LoadNamedView();
                }
                else
                {
                    ToggleOrthographic();
                }
                break;
            case Key.H: ToggleAbout(); break;
            case Key.B: ToggleBoundingBox(); break;
            case Key.P: MakeScreenShot(); break;
            case Key.C: _renderer?.clearVisibleOctreeNodes(); break;
            case Key.F: RotateBy10degrees(); break;
            case Key.X: AddBrightness(0.01f); break;
            case Key.Y: AddBrightness(-0.01f); break;
            case Key.M: AddContrast(0.04f); break;
            case Key.N: AddContrast(-0.04f); break;
            case Key.Q: AutoAdjustBrightnessAndContrast(); break;
            case Key.D7: TopView(); break;
            case Key.D8: SideView1(); break;
            case Key.D9: SideView2(); break;
            case Key.D1: SelectRenderMode(CLI.RenderMode.Color); break;
            case Key.D2: SelectRenderMode(CLI.RenderMode.Elevation); break;
            case Key.D3: SelectRenderMode(CLI.RenderMode.Classification); break;
            case Key.D4: SelectRenderMode(CLI.RenderMode.ClassificationColored); break;
            case Key.D5: SelectRenderMode(CLI.RenderMode.Tomographic); break;
            case Key.D6: SelectRenderMode(CLI.RenderMode.Visibility); break;
            case Key.T: ToggleColorMap(); break;
            case Key.Z: ToggleAutomaticAdjustZRange(); break;
            case Key.OemComma: ChangeFov(0.1f); break;
            case Key.OemPeriod: ChangeFov(-0.1f); break;
        }
    }

    /// <summary>
    /// Changes FovY by a relative step only in perspective mode; e.g. 60 with v=0.1 becomes 66, and
    /// with v=-0.1 becomes 54.
    /// </summary>
    private void ChangeFov(float v)
    {
        if (_renderer?.isPerspective() ?? false)
        {
            _viewParameters.FovY += _viewParameters.FovY * v;
            _renderer?.setPerspective(_viewParameters.FovY, _viewParameters.ZNear, _viewParameters.ZFar, _viewParameters.OffsetX, _viewParameters.OffsetY);
        }
    }

    /// <summary>
    /// Flips the renderer's own flag, read back from the renderer each time.
    /// </summary>
    private void ToggleAutomaticAdjustZRange()
    {
        _renderer?.setAutoAdjustZRange(!_renderer.autoAdjustZRangeEnabled());
    }

    /// <summary>
    /// Reapplies the stored colour range with the colour map chosen by the toggle.
    /// </summary>
    private void ToggleColorMap()
    {
        _viewParameters.ToggleColorMap();
        _renderer.setColorizationRange(_viewParameters.ColorStart, _viewParameters.ColorEnd, _viewParameters.ColorMap);
    }

    /// <summary>
    /// Intensity mode gets a black background; every other mode resets it to white.
    /// </summary>
    private void SelectRenderMode(CLI.RenderMode renderMode)
    {
        _renderer.setRenderMode(renderMode);
        if (CLI.RenderMode.Intensity == renderMode)
            _renderer.setBackgroundColor(0, 0, 0, 255);
        else
            _renderer.setBackgroundColor(255, 255, 255, 255);
    }

    /// <summary>
    /// Reads the results back so later brightness and contrast key steps start from the automatic
    /// values.
    /// </summary>
    private void AutoAdjustBrightnessAndContrast()
    {
        _renderer.autoAdjustBrightnessAndContrast();
        _viewParameters.Brightness = _renderer.brightness();
        _viewParameters.Contrast = _renderer.contrast();
    }

    /// <summary>
    /// Keeps the current view distance and looks straight down along -Z with X as up.
    /// </summary>
    private void TopView()
    {
        _viewParameters.ViewDir = -_viewParameters.ViewDir.Length() * CLI.Vector3.UnitZ;
        _viewParameters.UpDir =  CLI.Vector3.UnitX;
        _renderer?.setCameraPose(_viewParameters.Eye(), _viewParameters.ViewDir, _viewParameters.UpDir);
    }

    /// <summary>
    /// Keeps the view distance and looks along -X with Z up; SideView2 does the same along -Y.
    /// </summary>
    private void SideView1()
    {
        _viewParameters.ViewDir = -_viewParameters.ViewDir.Length() * CLI.Vector3.UnitX;
        _viewParameters.UpDir = CLI.Vector3.UnitZ;
        _renderer?.setCameraPose(_viewParameters.Eye(), _viewParameters.ViewDir, _viewParameters.UpDir);
    }

    private void SideView2()
    {
        _viewParameters.ViewDir = -_viewParameters.ViewDir.Length() * CLI.Vector3.UnitY;
        _viewParameters.UpDir = CLI.Vector3.UnitZ;
        _renderer?.setCameraPose(_viewParameters.Eye(), _viewParameters.ViewDir, _viewParameters.UpDir);
    }

    private void ToggleBoundingBox()
    {
        _viewParameters.ShowBoundingBoxes = !_viewParameters.ShowBoundingBoxes;
        _renderer.setShowBoundingBoxes(_viewParameters.ShowBoundingBoxes);
    }

    /// <summary>
    /// The value is accumulated in _viewParameters and sent whole; no range limits are applied
    /// here.
    /// </summary>
    private void AddBrightness(float delta)
    {
        _viewParameters.Brightness += delta;
        _renderer.setBrightness(_viewParameters.Brightness);
    }

    private void AddContrast(float delta)
    {
        _viewParameters.Contrast += delta;
        _renderer.setContrast(_viewParameters.Contrast);
    }

    /// <summary>
    /// Pi/18 is 10 degrees around Z, composed with the existing model matrix, so 36 presses return
    /// the cloud to its starting orientation.
    /// </summary>
    private void RotateBy10degrees()
    {
        _viewParameters.ModelMatrix = Matrix4x4.CreateRotationZ((float)Math.PI / 18.0f) * _viewParameters.ModelMatrix;
        _renderer.setModelMatrix(_viewParameters.ModelMatrix);
    }

    private void ToggleAbout()
    {
        Help.Visibility = Help.IsVisible ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Pushes projection and matching point size. Orthographic uses the view distance t: near 0,
    /// far 200*t, height 2*t, e.g. t=5 gives a 10-unit tall view and far plane 1000. Perspective
    /// uses fixed planes 0.01 and 2000.
    /// </summary>
    private void SetRendererPerspectiveOrOrthographic()
    {
        if (_viewParameters.ProjectionMode == Projection.Orthographic)
        {
            var t = (float)_viewParameters.ViewDir.Length();
            _viewParameters.ZNear = 0.0f;
            _viewParameters.ZFar = 200.0f * t;
            _viewParameters.VerticalExtent = 2.0f * t;
            
            _renderer?.setOrthographic(_viewParameters.VerticalExtent, _viewParameters.ZNear, _viewParameters.ZFar);
            _renderer?.setPointSize(_viewParameters.PointSizeOrthographic);
        }
        else
        {
            _viewParameters.ZNear = 0.01f;
            _viewParameters.ZFar = 2000.0f;
            _renderer?.setPerspective(_viewParameters.FovY, _viewParameters.ZNear, _viewParameters.ZFar, _viewParameters.OffsetX, _viewParameters.OffsetY);
            _renderer?.setPointSize(_viewParameters.PointSizePerspective);
        }
    }

    /// <summary>
    /// Sends the point size belonging to the current projection mode.
    /// </summary>
    private void SetRendererPointSize()
    {
        _renderer.setPointSize(_viewParameters.ProjectionMode == Projection.Orthographic ? _viewParameters.PointSizeOrthographic : _viewParameters.PointSizePerspective);
    }

    private void SetRendererMaxPointSize()
    {
        _renderer.setMaxPointSize(_viewParameters.MaxPointSize);
    }

    private void ToggleOrthographic()
    {
        _viewParameters.ToggleProjection();
        SetRendererPerspectiveOrOrthographic();
        ShowOverlay(_viewParameters.ProjectionMode == Projection.Orthographic ? " Orthographic Projection " : " Perspective Projection ");
    }

    /// <summary>
    /// Shows the saved view at _namedViewsCounter for the current folder, then advances it; past
    /// the end it wraps, e.g. with 3 views the indices run 0,1,2,0. The overlay shows the index
    /// before the increment.
    /// </summary>
    private void LoadNamedView()
    {
        if (_renderer == null)
            return;
        if (_pointCloudFilePath == null)
            return;
        if (!_namedViews.ContainsKey(_pointCloudFilePath))
            return;
        if (_namedViewsCounter >= _namedViews[_pointCloudFilePath].Count)
            _namedViewsCounter = 0;
        // The whole parameter set, including projection mode and point sizes, is replaced before
        // it is pushed to the renderer.
        _viewParameters = _namedViews[_pointCloudFilePath][_namedViewsCounter].ViewParameters;
        SetRendererPointSize();
        _renderer?.setCameraPose(_viewParameters.Eye(), _viewParameters.ViewDir, _viewParameters.UpDir);
        SetRendererPerspectiveOrOrthographic();
        ShowOverlay("Loaded " + _namedViewsCounter.ToString());
        ++_namedViewsCounter;
    }

    /// <summary>
    /// Appends the current parameters under the current folder path, creating the list on first
    /// use, and rewrites the JSON file at once.
    /// </summary>
    private void SaveNamedView()
    {
        if (_renderer == null)
            return;
        if (_pointCloudFilePath == null)
            return;
        var namedView = new NamedView("", "", Guid.NewGuid(), _viewParameters);
        if (!_namedViews.ContainsKey(_pointCloudFilePath))
            _namedViews.Add(_pointCloudFilePath, new List<NamedView>());

        _namedViews[_pointCloudFilePath].Add(namedView);
        SaveToFile();
        ShowOverlay("Saved " + _namedViews[_pointCloudFilePath].Count.ToString());
    }

    /// <summary>
    /// Async void so the key handler returns at once; the popup closes itself about one second
    /// later on the UI thread.
    /// </summary>
    private async void ShowOverlay(string text)
    {
        OverlayTextBlock.Text = text;
        OverlayPopup.IsOpen = true;
        await Task.Delay(1000);
        OverlayPopup.IsOpen = false;
    }

    private void MakeScreenShot()
    {
        var dlg = new Microsoft.Win32.SaveFileDialog();
        dlg.Title = "Save Screenshot";
        dlg.OverwritePrompt = true;
        dlg.Filter = "Png Images|*.png";
        // A cancelled dialog leaves FileName empty, which skips writing.
        dlg.ShowDialog();
        if (dlg.FileName != "")
            _renderer.writePngImage(dlg.FileName);
    }

    private void MenuItem_OnClick_About(object sender, RoutedEventArgs e)
    {
        // Builds differ in detail: only when the branch is not "main" are the commit hash and
        // branch shown.
        var branchName = CLI.PointCloudRenderer.branchName();
        var commitSHA1 = CLI.PointCloudRenderer.shortCommitSHA1();
        if (branchName != "main")
            MessageBox.Show("Version: " + CLI.PointCloudRenderer.versionString() + "-" + commitSHA1 + "\n Branch: " + branchName, "About", MessageBoxButton.OK, MessageBoxImage.Information);
        else
            MessageBox.Show("Version: " + CLI.PointCloudRenderer.versionString(), "About", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// The chosen folder is stored first so named views are keyed by it; the folder dialogs below
    /// differ only in loader and append flag.
    /// </summary>
    private void MenuItem_OnClick_OpenFromFilesystem(object sender, RoutedEventArgs e)
    {
        var dlg = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog() {IsFolderPicker = true};
        if (dlg.ShowDialog() !=  Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            return;
        _pointCloudFilePath = dlg.FileName;
        LoadPointCloud(_pointCloudFilePath, false);
    }

    private void MenuItem_OnClick_OpenEntwineFromFilesystem(object sender, RoutedEventArgs e)
    {
        var dlg = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog() { IsFolderPicker = true };
        if (dlg.ShowDialog() != Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            return;
        _pointCloudFilePath = dlg.FileName;
        LoadEntwinePointCloud(_pointCloudFilePath, false);
    }


    /// <summary>
    /// Appending also moves the named-view key to the newly added folder.
    /// </summary>
    private void MenuItem_OnClick_AppendFromFilesystem(object sender, RoutedEventArgs e)
    {
        var dlg = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog() { IsFolderPicker = true };
        if (dlg.ShowDialog() != Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            return;
        _pointCloudFilePath = dlg.FileName;
        LoadPointCloud(_pointCloudFilePath, true);
    }

    /// <summary>
    /// Requires a valid instance URL and a browser login, then loads only the first dataset of type
    /// POTREE2 across all sites and returns; nothing loads when none match.
    /// </summary>
    private void MenuItem_OnClick_OpenFromNavVisIvion(object sender, RoutedEventArgs e)
    {
        var result = CLI.NavVis.Ivion.IvionApi.validateInstanceUrl("https://partners.iv.navvis.com");
        if (result != CLI.NavVis.Ivion.ValidateInstanceUrlResult.Success)
            return;

        var api = new CLI.NavVis.Ivion.IvionApi("https://partners.iv.navvis.com");
        if (!api.loginBrowser("Quabevel RenderApp", 30))
            return;

        foreach ( var site in api.listSites() ) { 
            var datasets = api.listDatasets(site.Id);
            foreach (var dataset in datasets.Where(dataset => dataset.PointCloudType == "POTREE2"))
            {
                var potreeHttpsLocation = api.httpsLocation(site.Id, dataset.Name);
                CLI.Location potreeHttpsLocationVisibilityOctree = null;
                if (api.hasVisibilityOctree(site.Id, dataset.Name))
                    potreeHttpsLocationVisibilityOctree = api.visibilityHttpsLocation(site.Id, dataset.Name);
                LoadPointCloudHttps(potreeHttpsLocation, potreeHttpsLocationVisibilityOctree, false);
                return;
            }
        }
    }

    /// <summary>
    /// The URL is checked with exists() before loading, and an error box is shown when it fails.
    /// </summary>
    private void MenuItem_OnClick_OpenFromServer(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenServerUrlDialog();
        var result = dialog.ShowDialog();
        if (!result.GetValueOrDefault())
            return;
        var potreeHttpsLocation = new CLI.PoTreeHttpsLocation(dialog.Url);
        if (!potreeHttpsLocation.exists())
        {
            MessageBox.Show("Cannot open point cloud from URL: " + dialog.Url, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        LoadPointCloudHttps(potreeHttpsLocation, null, false);
    }
    
    /// <summary>
    /// Pre-fills the dialog with a sample Entwine URL that the user may replace.
    /// </summary>
    private void MenuItem_OnClick_OpenEntwineFromServer(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenServerUrlDialog();
        dialog.UrlTextBox.Text = "https://na-c.entwine.io/red-rocks";
        var result = dialog.ShowDialog();
        if (!result.GetValueOrDefault())
            return;
        var location = new CLI.EntwineHttpsLocation(dialog.Url);
        if (!location.exists())
        {
            MessageBox.Show("Cannot open point cloud from URL: " + dialog.Url, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        LoadEntwinePointCloudHttps(location, false);
    }

    /// <summary>
    /// Slider handlers write to the most recent cloud and are ignored before anything is loaded,
    /// since a renderer only exists after a load.
    /// </summary>
    private void OctreeNodePriorityThreshold_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_renderer == null)
            return;
        _pointCloud.OctreeNodePriorityThreshold = (float)OctreeNodePriorityThreshold.Value;

    }

    private void TomographicContrast_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_renderer == null)
            return;
        _pointCloud.TomographicContrast = (float)TomographicContrast.Value;
    }

    private void MinOctreeLevelToKeep_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_renderer == null)
            return;
        // Slider values are doubles and are truncated to whole octree levels.
        _pointCloud.MinOctreeLevelToKeep = (int)MinOctreeLevelToKeep.Value;
    }

    private void MaxOctreeLevelToKeep_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_renderer == null)
            return;
        _pointCloud.MaxOctreeLevelToKeep = (int)MaxOctreeLevelToKeep.Value;
    }
}
