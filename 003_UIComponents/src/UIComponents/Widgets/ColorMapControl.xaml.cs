using CLI;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace UIComponents.Widgets
{
    /// <summary>
    /// Interaction logic for ColorMapControl.xaml
    /// </summary>
    public partial class ColorMapControl : UserControl
    {
        #region Static dependency properties
        public static readonly DependencyProperty ColorMapProperty =
            DependencyProperty.Register("ColorMap", typeof(ColorMap), typeof(ColorMapControl),
                new FrameworkPropertyMetadata(default(ColorMap), FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));

        public static readonly DependencyProperty MinDistanceProperty =
            DependencyProperty.Register("MinDistance", typeof(float), typeof(ColorMapControl),
                new FrameworkPropertyMetadata(-1f, FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));

        public static readonly DependencyProperty MaxDistanceProperty =
            DependencyProperty.Register("MaxDistance", typeof(float), typeof(ColorMapControl),
                new FrameworkPropertyMetadata(1f, FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));

        public static readonly DependencyProperty MinDistancePassFailProperty =
            DependencyProperty.Register("MinDistancePassFail", typeof(float), typeof(ColorMapControl),
                new FrameworkPropertyMetadata(-0.6666667f, FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));

        public static readonly DependencyProperty MaxDistancePassFailProperty =
            DependencyProperty.Register("MaxDistancePassFail", typeof(float), typeof(ColorMapControl),
                new FrameworkPropertyMetadata(0.6666667f, FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));

        public static readonly DependencyProperty MinDistanceWarnProperty =
            DependencyProperty.Register("MinDistanceWarn", typeof(float), typeof(ColorMapControl),
                new FrameworkPropertyMetadata(-0.33333334f, FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));

        public static readonly DependencyProperty MaxDistanceWarnProperty =
            DependencyProperty.Register("MaxDistanceWarn", typeof(float), typeof(ColorMapControl),
                new FrameworkPropertyMetadata(0.33333334f, FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));

        public static readonly DependencyProperty TicksProperty =
            DependencyProperty.Register("Ticks", typeof(DoubleCollection), typeof(ColorMapControl),
                new PropertyMetadata(new DoubleCollection()));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ColorMapControl),
                new PropertyMetadata(Orientation.Horizontal));

        public static readonly DependencyProperty IsSymmetricProperty =
            DependencyProperty.Register("IsSymmetric", typeof(bool), typeof(ColorMapControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnColorMapChanged));
        #endregion

        #region Public properties
        public ColorMap ColorMap
        {
            get => (ColorMap)GetValue(ColorMapProperty);
            set => SetValue(ColorMapProperty, value);
        }

        public float MinDistance
        {
            get => (float)GetValue(MinDistanceProperty);
            set => SetValue(MinDistanceProperty, value);
        }

        public float MaxDistance
        {
            get => (float)GetValue(MaxDistanceProperty);
            set => SetValue(MaxDistanceProperty, value);
        }

        public float MinDistancePassFail
        {
            get => (float)GetValue(MinDistancePassFailProperty);
            set => SetValue(MinDistancePassFailProperty, value);
        }

        public float MaxDistancePassFail
        {
            get => (float)GetValue(MaxDistancePassFailProperty);
            set => SetValue(MaxDistancePassFailProperty, value);
        }

        public float MinDistanceWarn
        {
            get => (float)GetValue(MinDistanceWarnProperty);
            set => SetValue(MinDistanceWarnProperty, value);
        }

        public float MaxDistanceWarn
        {
            get => (float)GetValue(MaxDistanceWarnProperty);
            set => SetValue(MaxDistanceWarnProperty, value);
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public DoubleCollection Ticks
        {
            get => (DoubleCollection)GetValue(TicksProperty);
            set => SetValue(TicksProperty, value);
        }

        public bool IsSymmetric
        {
            get => (bool)GetValue(IsSymmetricProperty);
            set => SetValue(IsSymmetricProperty, value);
        }

        #endregion

        #region Constructor
        public ColorMapControl()
        {
            SizeChanged += OnSizeChanged;
            InitializeComponent();
        }
        #endregion

        #region Event handlers
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateColorMap();
        }

        private static void OnColorMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ColorMapControl)d;
            control.UpdateColorMap();
        }
        #endregion

        #region Helper functions
        private void UpdateColorMap()
        {
            int width = (int)ColorMapImage.Width;
            int height = (int)ColorMapImage.Height;

            if (width <= 0 || height <= 0)
                return;

            int pixelWidth = width;
            int pixelHeight = 1;
            int orientedWidth = width;

            bool flip = Orientation == Orientation.Vertical;
            var ticks = Ticks.Select(d => (float)d).ToArray();

            if (flip)
            {
                orientedWidth = height;
                pixelWidth = 1;
                pixelHeight = height;
            }

            var pixelData = GeneratePixelData(orientedWidth, flip, ticks);

            if (pixelData == null)
                return;

            var dpi = VisualTreeHelper.GetDpi(this);
            var bitmap = new WriteableBitmap(pixelWidth, pixelHeight, dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Bgra32, null);
            bitmap.WritePixels(new Int32Rect(0, 0, pixelWidth, pixelHeight), pixelData, pixelWidth * 4, 0);
            ColorMapImage.Source = bitmap;
        }

        private byte[] GeneratePixelData(int pixelWidth, bool flip, float[] ticks)
        {
            if (!IsSymmetric)
                return ColorMapImageGenerator.Generate(ColorMap, pixelWidth, MinDistance, MaxDistance, MinDistancePassFail, MaxDistancePassFail, MinDistanceWarn, MaxDistanceWarn, flip, ticks);

            double quadrantRatio = Math.Min((MaxDistance - MinDistance) / (2d * MaxDistance), 0.5);
            int quadrantPixelWidth = (int)(quadrantRatio * pixelWidth);

            if (quadrantPixelWidth <= 0)
                return null;

            var halfData = ColorMapImageGenerator.Generate(ColorMap, quadrantPixelWidth, MinDistance, MaxDistance, MinDistancePassFail, MaxDistancePassFail, MinDistanceWarn, MaxDistanceWarn, false, ticks);
            byte[] fullData = new byte[pixelWidth * 4];

            for (int i = 0; i < halfData.Length / 4; i++)
            {
                for (int b = 0; b < 4; b++)
                {
                    fullData[i * 4 + b] = halfData[(quadrantPixelWidth - i - 1) * 4 + b];
                    fullData[(i + pixelWidth - quadrantPixelWidth - 1) * 4 + b] = halfData[i * 4 + b];
                }
            }

            return fullData;
        }
        #endregion
    }
}
