/*
 * Draws a ring-shaped progress indicator by recomputing arc geometry from the control's size, a
 * 0–100 Value and a stroke thickness. Changes to Value or ProgressThickness, the load handlers and
 * resizing all route into one redraw method. That method starts the arc at the top, computes its
 * end point from the percentage and sizes the background circle to the same radii.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIComponents
{
    /// <summary>
    /// Interaction logic for RadialProgressBar.xaml
    /// </summary>
    public partial class RadialProgressBar : UserControl
    {
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty ProgressBrushProperty;
        public static readonly DependencyProperty BackgroundBrushProperty;
        public static readonly DependencyProperty ProgressThicknessProperty;

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Brush ProgressBrush
        {
            get { return (Brush)GetValue(ProgressBrushProperty); }
            set { SetValue(ProgressBrushProperty, value); }
        }

        public Brush BackgroundBrush
        {
            get { return (Brush)GetValue(BackgroundBrushProperty); }
            set { SetValue(BackgroundBrushProperty, value); }
        }

        public double ProgressThickness
        {
            get { return (double)GetValue(ProgressThicknessProperty); }
            set { SetValue(ProgressThicknessProperty, value); }
        }

        /// <summary>
        /// Value defaults to 0 and thickness to 1, and both brushes default to black; the brushes
        /// have no change callback, so they never trigger a redraw.
        /// </summary>
        static RadialProgressBar()
        {
            ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RadialProgressBar), 
                new PropertyMetadata(0.0, new PropertyChangedCallback(ValueChangedCallback)));
            ProgressBrushProperty = DependencyProperty.Register("ProgressBrush", typeof(Brush), typeof(RadialProgressBar),
                new PropertyMetadata(Brushes.Black));
            BackgroundBrushProperty = DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(RadialProgressBar),
                new PropertyMetadata(Brushes.Black));
            ProgressThicknessProperty = DependencyProperty.Register("ProgressThickness", typeof(double), typeof(RadialProgressBar),
                new PropertyMetadata(1.0, new PropertyChangedCallback(ValueChangedCallback)));
        }

        /// <summary>
        /// Value and ProgressThickness share this callback, so a thickness change redraws just as a
        /// value change does.
        /// </summary>
        private static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadialProgressBar)d).OnValueChanged();
        }

        private void OnValueChanged()
        {
            // Before layout ActualWidth is 0, so the explicit Width is used; if that is unset it
            // is NaN and drawing is skipped until a later load or resize.
            var width = ActualWidth > 0 ? ActualWidth : Width;
            var height = ActualHeight > 0 ? ActualHeight : Height;
            if (double.IsNaN(width) || double.IsNaN(height) || width <= 0 || height <= 0)
                return;

            var strokeWidth = Math.Max(0, ProgressThickness);
            // Value is treated as a percentage and clamped, so 150 draws as 100 and -5 as 0.
            var percentage = Math.Max(0, Math.Min(100, Value));
            var center = new Point(width / 2, height / 2);

            // Each radius is inset by half the stroke so the stroke stays inside the bounds; for
            // 100×60 with thickness 10, center is (50,30) and radii are (45,25), an ellipse.
            var radius = new Point(Math.Max(0, center.X - (strokeWidth * 0.5)), Math.Max(0, center.Y - (strokeWidth * 0.5)));
            double angle = (Math.Min(percentage, 99.999) / 100.0) * 2 * Math.PI; // a full circle would end where it starts and draw nothing
            // An angle of -π/2 puts the start point at the top, because screen y grows downward.
            PathStart.StartPoint = new Point(Math.Cos(-Math.PI / 2.0) * radius.X + center.X,
                Math.Sin(-Math.PI / 2.0) * radius.Y + center.Y);
            // For 25%, angle is π/2, so cos(0)=1 places the end point at the center's right edge.
            Arc.Point = new Point(Math.Cos(angle - Math.PI / 2.0) * radius.X + center.X,
                Math.Sin(angle - Math.PI / 2.0) * radius.Y + center.Y);
            Arc.Size = new Size(radius.X, radius.Y);
            // Above half, the large-arc flag is needed, since without it the shorter of the two
            // arcs between the points would be drawn.
            Arc.IsLargeArc = percentage > 50;

            // The background circle uses the same radii and stroke, so it lies directly under the
            // arc.
            BgCircle.Width = 2 * radius.X;
            BgCircle.Height = 2 * radius.Y;
            BgCircle.StrokeThickness = strokeWidth;
        }

        public RadialProgressBar()
        {
            InitializeComponent();
        }

        public void OnLoaded(object sender, RoutedEventArgs unused)
        {
            OnValueChanged();
        }

        private void RadialProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
            OnValueChanged();
        }

        /// <summary>
        /// The geometry depends on the actual size, so any resize needs a recompute.
        /// </summary>
        private void RadialProgressBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnValueChanged();
        }
    }
}
