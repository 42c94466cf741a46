/*
 * Renders a color-scale bar as a one-pixel-thick bitmap shown in ColorMapImage. Nearly every
 * dependency property registers OnColorMapChanged, and SizeChanged is also handled, so a change of
 * map, distance bounds, thresholds, orientation or symmetry rebuilds the bitmap through
 * UpdateColorMap. UpdateColorMap chooses a single row or column, asks GeneratePixelData for BGRA
 * bytes, and writes them into a WriteableBitmap at the control's DPI. GeneratePixelData either
 * passes everything to ColorMapImageGenerator.Generate or, when IsSymmetric is set, builds a
 * shorter strip and mirrors it onto both ends.
 */
using CLI;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace UIComponents.Widgets
{
    public partial class ColorMapControl : UserControl
    {
        /// <summary>
        /// AffectsRender asks WPF to redraw, and OnColorMapChanged rebuilds the bitmap itself,
        /// because the image source has to be replaced for the new values to show.
        /// </summary>
        public static readonly DependencyProperty ColorMapProperty = DependencyProperty
           .Register("ColorMap", typeof(ColorMap), typeof(ColorMapControl), new FrameworkPropertyMetadata(ColorMap.Heat,
           FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));
        public static readonly DependencyProperty MinDistanceProperty = DependencyProperty
           .Register("MinDistance", typeof(float), typeof(ColorMapControl), new FrameworkPropertyMetadata(-1.0f,
           FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));
        public static readonly DependencyProperty MaxDistanceProperty = DependencyProperty
           .Register("MaxDistance", typeof(float), typeof(ColorMapControl), new FrameworkPropertyMetadata(1.0f,
           FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));
        /// <summary>
        /// The defaults put the pass/fail bounds at two thirds and the warn bounds at one third of
        /// the default distance range of -1 to 1.
        /// </summary>
        public static readonly DependencyProperty MinDistancePassFailProperty = DependencyProperty
            .Register("MinDistancePassFail", typeof(float), typeof(ColorMapControl), new FrameworkPropertyMetadata(-0.6666667f,
            FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));
        public static readonly DependencyProperty MaxDistancePassFailProperty = DependencyProperty
            .Register("MaxDistancePassFail", typeof(float), typeof(ColorMapControl), new FrameworkPropertyMetadata(0.6666667f,
            FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));
        public static readonly DependencyProperty MinDistanceWarnProperty = DependencyProperty        
            .Register("MinDistanceWarn", typeof(float), typeof(ColorMapControl), new FrameworkPropertyMetadata(-0.33333334f,
            FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));   
        public static readonly DependencyProperty MaxDistanceWarnProperty = DependencyProperty        
            .Register("MaxDistanceWarn", typeof(float), typeof(ColorMapControl), new FrameworkPropertyMetadata(0.33333334f,
            FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));
        /// <summary>
        /// Ticks registers no change callback, so assigning a new collection shows only after
        /// another property or a size change triggers a rebuild.
        /// </summary>
        public static readonly DependencyProperty TicksProperty = DependencyProperty
            .Register("Ticks", typeof(DoubleCollection), typeof(ColorMapControl), 
            new PropertyMetadata(new DoubleCollection { }));
        public static readonly DependencyProperty OrientationProperty = DependencyProperty
            .Register("Orientation", typeof(Orientation), typeof(ColorMapControl), 
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));
        public static readonly DependencyProperty IsSymmetricProperty = DependencyProperty
            .Register("IsSymmetric", typeof(bool), typeof(ColorMapControl), 
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));

        public ColorMap ColorMap
        {
            get { return (ColorMap)GetValue(ColorMapProperty); }
            set { SetValue(ColorMapProperty, value); }
        }

        public float MinDistance
        {
            get { return (float)GetValue(MinDistanceProperty); }
            set { SetValue(MinDistanceProperty, value); }
        }

        public float MaxDistance
        {
            get { return (float)GetValue(MaxDistanceProperty); }
            set { SetValue(MaxDistanceProperty, value); }
        }

        public float MinDistancePassFail
        {
            get { return (float)GetValue(MinDistancePassFailProperty); }
            set { SetValue(MinDistancePassFailProperty, value); }
        }

        public float MaxDistancePassFail
        {
            get { return (float)GetValue(MaxDistancePassFailProperty); }
            set { SetValue(MaxDistancePassFailProperty, value); }
        }

        public float MinDistanceWarn
        {
            get { return (float)GetValue(MinDistanceWarnProperty); }
            set { SetValue(MinDistanceWarnProperty, value); }
        }

        public float MaxDistanceWarn
        {
            get { return (float)GetValue(MaxDistanceWarnProperty); }
            set { SetValue(MaxDistanceWarnProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public DoubleCollection Ticks
        {
            get { return (DoubleCollection)GetValue(TicksProperty); }
            set { SetValue(TicksProperty, value); }
        }

        public bool IsSymmetric
        {
            get { return (bool)GetValue(IsSymmetricProperty);}
            set { SetValue(IsSymmetricProperty, value); }
        }

        public ColorMapControl()
        {
            SizeChanged += OnSizeChanged;
            InitializeComponent();
        }

        /// <summary>
        /// Resizing rebuilds because the bitmap length follows the image's size.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateColorMap();
        }

        private static void OnColorMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ColorMapControl)d;
            control.UpdateColorMap();
        }

        private void UpdateColorMap()
        {
            // Reads the declared Width and Height of ColorMapImage, not the control's actual size.
            // If either is zero or negative, the method returns and the previous Source stays.
            var width = (int)ColorMapImage.Width;
            var height = (int)ColorMapImage.Height;
            if (width <= 0 || height <= 0) return;
            int pixelWidth = width;
            int pixelHeight = 1;
            // pixelWidthCp is the length of the gradient passed to the generator, while pixelWidth
            // and pixelHeight are the bitmap's shape. For example, a 200x20 horizontal image gives
            // a 200x1 bitmap and 200 generated pixels, and a vertical one gives 1x20 and 20
            // pixels.
            int pixelWidthCp = width;
            var flip = Orientation == Orientation.Vertical;
            var ticks = Ticks.Select(d => (float)d).ToArray();

            if (flip)
            {
                pixelWidthCp = height;
                pixelWidth = 1;
                pixelHeight = height;
            }

            var pixelData = GeneratePixelData(pixelWidthCp, flip, ticks);
            // Null comes only from the symmetric path when its half-strip rounds to zero pixels,
            // and the old image is kept.
            if (pixelData is null) return;

            var dpiInfo = VisualTreeHelper.GetDpi(this);
            var bitmap = new WriteableBitmap(
                pixelWidth,
                pixelHeight,
                dpiInfo.PixelsPerInchX,
                dpiInfo.PixelsPerInchY,
                PixelFormats.Bgra32,
                null);

            // Bgra32 uses 4 bytes per pixel, so the stride is pixelWidth * 4. For a vertical bar
            // that is 4 bytes per row, and the same one-dimensional byte array fills the column
            // top to bottom.
            bitmap.WritePixels(new Int32Rect(0, 0, pixelWidth, pixelHeight), pixelData, pixelWidth * 4, 0);
            ColorMapImage.Source = bitmap;
        }

        private byte[] GeneratePixelData(int pixelWidth, bool flip, float[] ticks)
        {
            if (!IsSymmetric)
                return ColorMapImageGenerator.Generate(ColorMap, pixelWidth, MinDistance, MaxDistance,
                    MinDistancePassFail, MaxDistancePassFail, MinDistanceWarn, MaxDistanceWarn, flip, ticks);

            // scale - value between 0 and 0.5, which determines symmetrity zone
            double scale = Math.Min((MaxDistance - MinDistance) / (2 * MaxDistance), 0.5);
            // For example, MinDistance -1 and MaxDistance 1 give 2 / 2 = 1, capped to 0.5, so each
            // half fills half the bar. With MinDistance 0.5 and MaxDistance 1, the scale is 0.5 /
            // 2 = 0.25, so each end gets a quarter of the bar.
            int localPixelWidth = (int)(scale * pixelWidth);
            if (localPixelWidth <= 0) return null;

            // The half-strip is always generated with flip false, whatever the Orientation.
            var pixelData = ColorMapImageGenerator.Generate(ColorMap, localPixelWidth, MinDistance, MaxDistance,
                MinDistancePassFail, MaxDistancePassFail, MinDistanceWarn, MaxDistanceWarn, false, ticks);

            // The new array starts zero-filled, so pixels between the two copies stay all-zero
            // BGRA. For example, with pixelWidth 200 and localPixelWidth 50, pixels 50 to 149 stay
            // zero.
            var pixelDataSymmetric = new byte[pixelWidth * 4];
            // The loop relies on Generate returning exactly localPixelWidth pixels. More would
            // write past the left copy's source range.
            for (int i = 0; i < pixelData.Length / 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    // The left end gets the strip reversed, so pixel 0 holds the strip's last
                    // pixel. The right end, starting at pixelWidth - localPixelWidth, gets it in
                    // order, and the bar reads the same from both sides toward the middle.
                    pixelDataSymmetric[i * 4 + j] = pixelData[(localPixelWidth - i - 1) * 4 + j];
                    pixelDataSymmetric[(i + pixelWidth - localPixelWidth) * 4 + j] = pixelData[i * 4 + j];
                }
            }
            return pixelDataSymmetric;
        }
    }
}
