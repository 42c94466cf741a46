/*
 * Shows a panorama in a WPF window through a native PanoRenderer, copying its color output into a
 * WriteableBitmap on each frame where the renderer reports that it needs a redraw. A panorama can
 * come from a command-line path, a file dialog or a remote image service. LoadPanorama builds the
 * renderer once and afterwards only swaps its loader. The camera stays at the origin: mouse drags
 * rotate ViewDir and UpDir, the wheel changes the vertical field of view, and keys reset the
 * camera, pick a render mode, toggle z-range adjustment or export a screenshot or the point data.
 * LoadPanorama reads the bitmap's size, so a resize must have created the bitmap before a panorama
 * loads.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CLI;
using CLI.NavVis.Ivion;

namespace PanoApp;

public partial class MainWindow : Window

{
    /// <summary>
    /// Layout of one exported point as the renderer writes it into the pinned chunk buffer: three
    /// floats plus four color bytes, 16 bytes per point with 4-byte packing.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    struct ExportPoint
    {
        public float x, y, z;
        public byte r, g, b, a;
    }

    /// <summary>
    /// Recreated on every resize at the window's pixel size, and it is also the target of
    /// DrawImage.
    /// </summary>
    private WriteableBitmap _writableBitmap;

    private PanoRenderer _renderer;
    
    /// <summary>
    /// Drag anchor: after each rotation step the start is moved to the end, so every mouse event
    /// passes only the movement since the previous event.
    /// </summary>
    float _xStart, _yStart;
    float _xEnd, _yEnd;
    Boolean isRotateActive = false;

    /// <summary>
    /// Stays zero until ResetCamera runs, and every setPerspective call passes these values
    /// unchanged.
    /// </summary>
    float _fovY = 0f, _zNear = 0, _zFar = 0;
    float _offsetX = 0, _offsetY = 0;
    
    /// <summary>
    /// Camera orientation kept here because Rotate builds each new pose from the last ViewDir.
    /// </summary>
    public Vector3 ViewDir;
    public Vector3 UpDir;

    public MainWindow()
    {
        InitializeComponent();
        
        // Nearest-neighbor scaling and aliased edges keep the rendered pixels from being smoothed.
        RenderOptions.SetBitmapScalingMode(ImageView, BitmapScalingMode.NearestNeighbor);
        RenderOptions.SetEdgeMode(ImageView, EdgeMode.Aliased);
        CompositionTarget.Rendering += CompositionTarget_Rendering;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        string[] args = Environment.GetCommandLineArgs();
        // Accepts exactly one argument after the executable path, and only if it names an existing
        // file.
        if (args.Length != 2)
            return;

        if (!File.Exists(args[1]))
            return;
        
        var loader = new PanoramaLoader(args[1]);
        LoadPanorama(loader);        
    }

    private void CompositionTarget_Rendering(object? sender, EventArgs e)
    {
        // Runs once per WPF frame but redraws only when the renderer asks for it, so an idle view
        // costs no render call.
        if (_renderer != null && _renderer.needsRedraw())
        {
           DrawImage();
        }
    }

    private void ResetCamera()
    {
        // The default pose looks along +Y with +Z as up. Before a renderer exists, only the fields
        // are set.
        ViewDir = new Vector3(0.0, 1.0, 0.0);
        UpDir = new Vector3(0.0, 0.0, 1.0);

        _fovY = 90.0f;
        _zNear = 0.01f;
        _zFar = 2000.0f;
        _offsetX = 0f;
        _offsetY = 0f;
        
        _renderer?.setCameraPose(new Vector3(0.0, 0.0, 0.0), ViewDir, UpDir);
        
        _renderer?.setPerspective(_fovY, _zNear, _zFar, _offsetX, _offsetY);

    }

    private void DrawImage()
    {
        if (_renderer == null) return;
        
        _renderer.render();
        
        try
        {
            // Lock gives the native copy a stable back buffer. Unlock sits in finally, so the
            // bitmap is not left locked if the copy throws.
            _writableBitmap.Lock();
            _renderer.getColorImage(
                _writableBitmap.BackBuffer,
                _writableBitmap.BackBufferStride,
                _writableBitmap.PixelHeight
            );

            _writableBitmap.AddDirtyRect(
                new Int32Rect(0, 0, _writableBitmap.PixelWidth, _writableBitmap.PixelHeight)
            );
        }
        finally
        {
            _writableBitmap.Unlock();
        }

    }

    private void MainWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (ImageView == null)
            return;
        
        if (ActualWidth <= 0 || ActualHeight <= 0)
            return;

        // A size change replaces the whole bitmap at the window's size at 96 DPI in BGRA. With
        // Stretch.None, one rendered pixel maps to one screen pixel.
        _writableBitmap = new WriteableBitmap(
            (int)ActualWidth, (int)ActualHeight, 96, 96, PixelFormats.Bgra32, null
        );

        ImageView.Source = _writableBitmap;
        ImageView.Stretch = Stretch.None;
        ImageView.Width = _writableBitmap.Width;
        ImageView.Height = _writableBitmap.Height;
        
        _renderer?.setViewport(_writableBitmap.PixelWidth, _writableBitmap.PixelHeight);
        
        // Passes the perspective again so that it applies to the new viewport.
        ResetRenderer();
    }

    private void LoadPanorama(PanoramaLoader panoramaLoader)
    {
        if (_renderer == null)
        {
            // Only the first load creates the renderer, with auto z-range off and a white
            // background. Later loads keep these settings and the render mode, and swap only the
            // loader.
            _renderer = new PanoRenderer(panoramaLoader);
            _renderer.setAutoAdjustZRange(false);
            _renderer.setViewport(_writableBitmap.PixelWidth, _writableBitmap.PixelHeight);
            _renderer.setBackgroundColor(0xff, 0xff, 0xff, 0xff);
        }
        else
        {
            _renderer.setPanoramaLoader(panoramaLoader);
        }

        // The camera is reset before async loading starts, so every new panorama opens with the
        // default view.
        ResetCamera();
        _renderer.startAsyncLoading();
        
        Preview.Source = panoramaLoader.previewImage();
    
        Title = $"Quabevel Pano Renderer  {panoramaLoader.Name} ({panoramaLoader.Width}x{panoramaLoader.Height})";
    }

    private void ImageView_OnMouseMove(object sender, MouseEventArgs e)
    {
        // A drag starts on the first move with the left button down and ends on the first move
        // after the button is up. Button events themselves are not used.
        if(!isRotateActive && e.LeftButton == MouseButtonState.Pressed)
        {
            isRotateActive = true; 
            _xStart = (float)e.GetPosition(ImageView).X; 
            _yStart = (float)e.GetPosition(ImageView).Y; 

        }

        if(isRotateActive && e.LeftButton != MouseButtonState.Pressed) {
            isRotateActive = false; 
        }


        if(!isRotateActive)
            return;

        _xEnd = (float)e.GetPosition(ImageView).X; 
        _yEnd = (float)e.GetPosition(ImageView).Y; 
        float deltax =  _xEnd - _xStart;
        float deltay =  _yEnd - _yStart;

        // Skips zero-length moves, so no pose update happens without motion.
        if(deltax == 0 && deltay == 0)
            return;

        Update(deltax, deltay);
        _xStart = _xEnd; 
        _yStart = _yEnd;  

    }

    private void ImageView_OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Each wheel notch changes the field of view by 5 degrees in the direction of the wheel's
        // sign, clamped to 5–175. Example: 90 with a positive delta gives 95, and 175 stays 175.
        _fovY = Math.Clamp(_fovY + Math.Sign(e.Delta) * 5, 5f, 175f);
        _renderer?.setPerspective(_fovY, _zNear, _zFar, _offsetX, _offsetY);
    }

    void Update(float deltaX, float deltaY)
    {
        if (_renderer == null)
            return;

        if(isRotateActive)
            Rotate(deltaX, deltaY); 
        else
            return; 
    }

    void Rotate(float dx, float dy)
    {
        // compute a conversion factor [pixel to radians]
        double PXTORAD = Math.PI*0.5 /_writableBitmap.PixelHeight;
        double xangle = dx*PXTORAD;
        double yangle = dy*PXTORAD;
            
            
        var rotXAxis = _renderer.rightDirection(); 
        var upAxis = _renderer.upDirection();
            
        // Vertical motion pitches the view around the renderer's current right axis, and the new
        // up vector comes from the renderer's up direction, not the stored UpDir.
        ViewDir = Vector3.RotateAxisAngle(ViewDir, rotXAxis, yangle); 
        UpDir = Vector3.RotateAxisAngle(upAxis, rotXAxis, yangle); 
     
        // Horizontal motion then yaws both vectors around world +Z, so left-right drags turn about
        // the vertical axis whatever the pitch.
        ViewDir = Vector3.RotateAxisAngle(ViewDir, new Vector3(0,0,1), xangle); 
        UpDir = Vector3.RotateAxisAngle(UpDir, new Vector3(0,0,1), xangle); 

        TextCamCoords.Text = $"View: {ViewDir.X}, {ViewDir.Y}, {ViewDir.Z}; Up: {UpDir.X}, {UpDir.Y}, {UpDir.Z}";
        _renderer.setCameraPose(new Vector3(0.0, 0.0, 0.0), ViewDir, UpDir);

    }

        
    
    private void MainWindow_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (_renderer == null)
            return;

        switch (e.Key)
        {
            case Key.Space:
                ResetCamera();
                break;
            case Key.P:
                MakeScreenShot();
                break;
            case Key.S:
                SavePoints();
                break;
            case Key.D1:
                SelectRenderMode(RenderMode.color);
                break;
            case Key.D2:
                SelectRenderMode(RenderMode.depth);
                break;
            case Key.D3:
                SelectRenderMode(RenderMode.all_data);
                break;
            case Key.D4:
                SelectRenderMode(RenderMode.chroma_key);
                break;
            case Key.Z:
                ToggleAutomaticAdjustZRange();
                break;
        }
    }

    private void SavePoints()
    {
        // Create a SaveFileDialog
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        
        // Set the dialog title
        saveFileDialog.Title = "Save Points";
        
        // Prompt user before overwriting existing file
        saveFileDialog.OverwritePrompt = true;  
        // Set the filter to specify file types
        saveFileDialog.Filter = "XYZ|*.xyz";
    
        // Show the dialog
        saveFileDialog.ShowDialog();
        // An empty file name means the dialog was cancelled.
        if(saveFileDialog.FileName == "")
            return; 

        // CultureInfo for dot number format '.' in export file
        // save current culture
        var currentCultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
        // set new culture
        System.Threading.Thread.CurrentThread.CurrentCulture =
            System.Globalization.CultureInfo.GetCultureInfo("en-US"); 


        int chunkSize = 1000000;
        
        // Allocate memory for the chunk
        ExportPoint[] chunkData = new ExportPoint[chunkSize];
        // The array is pinned so the renderer can fill it through a raw pointer without the
        // garbage collector moving it. Each pass fills at most chunkSize points.
        GCHandle chunkHandle = GCHandle.Alloc(chunkData, GCHandleType.Pinned);
        IntPtr chunkPtr = chunkHandle.AddrOfPinnedObject();
        
        try
        {
            using (var writer = new StreamWriter(saveFileDialog.FileName))
            {
                int numPoints;
                // Chunks are pulled until the renderer returns zero or a negative count.
                while ((numPoints = _renderer.getNextPointChunk(chunkPtr, chunkSize)) > 0)
                {
                    for (int i = 0; i < numPoints; i++)
                    {
                        var p = chunkData[i];
                        // Drops points whose x is above 1000. Because the test is negated, a NaN x
                        // is still written.
                        if (!(p.x > 1000.0f))
                        {
                            writer.WriteLine($"{p.x}, {p.y}, {p.z}, {p.r}, {p.g}, {p.b}, {p.a}"); 
                        }
                    }
                }
            }
        }
        finally
        {
            chunkHandle.Free();
            // Rewinds the chunk cursor, so the next export starts from the first point again, even
            // after a failure.
            _renderer.resetPointChunkPosition();
            System.Threading.Thread.CurrentThread.CurrentCulture = currentCultureInfo; 
        }
    }
    
    private void ToggleAutomaticAdjustZRange()
    {
        // Flips the renderer's own flag. The first load turns it off.
        _renderer?.setAutoAdjustZRange(!_renderer.autoAdjustZRangeEnabled());
    }

    private void SelectRenderMode(RenderMode renderMode)
    {
        _renderer.setRenderMode(renderMode); 
        // The background is black only for linear_depth and white for every other mode.
        if (renderMode == RenderMode.linear_depth)
        {
            _renderer.setBackgroundColor(0x00, 0x00, 0x00, 0xff);
        }
        else
        {
            _renderer.setBackgroundColor(0xff, 0xff, 0xff, 0xff);
        }
    }

    private void ResetRenderer()
    { 
        _renderer?.setPerspective(_fovY, _zNear, _zFar, _offsetX, _offsetY);
    }

    private void MakeScreenShot()
    {
        var saveFileDialog = new SaveFileDialog();
        saveFileDialog.Title = "Save Screenshot";
        saveFileDialog.OverwritePrompt = true;  
        saveFileDialog.Filter = "Png Images|*.png";

        saveFileDialog.ShowDialog();

        // Writes the PNG only if a name was chosen. The renderer produces the image file itself.
        if(saveFileDialog.FileName != "")
            _renderer.writePngImage(saveFileDialog.FileName); 
    }

    private void MenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        var dlg = new CommonOpenFileDialog()
        {

            IsFolderPicker = false
        };

        dlg.Title = "Select a panorama file";
        // Only JSON panorama descriptions are offered. A cancelled dialog leaves the current
        // panorama as it is.
        dlg.Filters.Add(new CommonFileDialogFilter("Panorama", "*.json"));
        if (dlg.ShowDialog() != CommonFileDialogResult.Ok)
            return;

        LoadPanorama(new PanoramaLoader(dlg.FileName));
    }

    private void MenuItemOpenNavVis_OnClick(object sender, RoutedEventArgs e)
    {
        if (IvionApi.validateInstanceUrl("https://partners.iv.navvis.com") != ValidateInstanceUrlResult.Success)
        {
            return;
        }
        
        var ivionApi = new IvionApi("https://partners.iv.navvis.com");
        
        // Stops quietly if browser login fails.
        if (!ivionApi.loginBrowser("Quabevel RenderApp", 30))
            return;

   
        
        foreach (Site site in ivionApi.listSites())
        {
            // Searches each site for a dataset whose point cloud type is POTREE2, then tries the
            // images of that site in order. The first image that loads without throwing ends the
            // search, and exceptions move on to the next image.
            foreach (var dataset in ivionApi.listDatasets(site.Id).Where((dataset) => { return dataset.PointCloudType == "POTREE2"; }))
            {
                foreach (var image in ivionApi.listImages(site.Id))
                {
                    var panoramaLoader = ivionApi.panoramaLoader(site.Id, image.Id);
                    try
                    {
                        LoadPanorama(panoramaLoader);
                        return;
                    }
                    catch (Exception)
                    {
                    } 
                }
            }
        }
        
    }
}
