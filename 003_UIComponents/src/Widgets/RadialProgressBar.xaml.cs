using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace UIComponents
{
    /// <summary>
    /// Interaktionslogik für RadialProgressBar.xaml
    /// </summary>
    public partial class RadialProgressBar : UserControl
    {
        // Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
                                        typeof(double),
                                        typeof(RadialProgressBar),
                                        new PropertyMetadata(0.0, ValueChangedCallback));

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        // Using a DependencyProperty as the backing store for ProgressBrush.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ProgressBrushProperty =
            DependencyProperty.Register("ProgressBrush",
                                        typeof(Brush),
                                        typeof(RadialProgressBar),
                                        new PropertyMetadata(Brushes.Black));

        public Brush ProgressBrush { get => (Brush)GetValue(ProgressBrushProperty); set => SetValue(ProgressBrushProperty, value); }

        // Using a DependencyProperty as the backing store for BackgroundBrush.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BackgroundBrushProperty =
            DependencyProperty.Register("BackgroundBrush",
                                        typeof(Brush),
                                        typeof(RadialProgressBar),
                                        new PropertyMetadata(Brushes.Black));

        public Brush BackgroundBrush { get => (Brush)GetValue(BackgroundBrushProperty); set => SetValue(BackgroundBrushProperty, value); }

        // Using a DependencyProperty as the backing store for Thickness.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ProgressThicknessProperty =
            DependencyProperty.Register("ProgressThickness",
                                        typeof(double),
                                        typeof(RadialProgressBar),
                                        new PropertyMetadata((double)1, ValueChangedCallback));

        public double ProgressThickness { get => (double)GetValue(ProgressThicknessProperty); set => SetValue(ProgressThicknessProperty, value); }

        private static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadialProgressBar)d).OnValueChanged();
        }

        private void OnValueChanged()
        {
            double width = ActualWidth > 0 ? ActualWidth : Width;
            double height = ActualHeight > 0 ? ActualHeight : Height;
            if (double.IsNaN(width) || double.IsNaN(height) || width <= 0 || height <= 0)
            {
                return;
            }

            double t = Math.Max(0, ProgressThickness);
            double percentage = Math.Max(0, Math.Min(100, Value));

            Point center = new Point(width / 2d, height / 2d);
            Point start = new Point(Math.Max(0, center.X - t * 0.5),
                                    Math.Max(0, center.Y - t * 0.5));

            double angle = percentage / 100 * 2 * Math.PI;

            // if we wanted to plot a unit circle, we would use x=cos(angle) and y=sin(angle)
            // but, we want a circle with a radius of "start", so we write x=cos(angle)*start+center. Z
            // and y=sin(angle)*start+center
            // The startangle of the circle is -1/2 PI, which makes the start at the top, instead of 
            // at zero degrees. To adjust for this, we can make the angle variable be offset by -1/2 PI.
            // so x=cos(angle-PI*0.5)*start+center and y=sin(angle-PI*0.5)*start+center.
            // This is the same as sin(angle-PI*0.5)=-cos(angle) and cos(angle-PI*5)=sin(angle)

            PathStart.StartPoint = new Point(
                    System.Math.Cos(-                    System.Math.PI * 0.5) * start.X + center.X,
                    System.Math.Sin(-                    System.Math.PI * 0.5) * start.Y + center.Y
                    );

            Arc.Point = new Point(
                System.Math.Cos(angle                - System.Math.PI * 0.5) * start.X + center.X,
                System.Math.Sin(angle                - System.Math.PI * 0.5) * start.Y + center.Y
                );

            Arc.Size = new Size(start.X, start.Y);
            Arc.IsLargeArc = percentage > 50;

            BgCircle.Width = 2 * start.X;
            BgCircle.Height = 2 * start.Y;
            BgCircle.StrokeThickness = t;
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

        private void RadialProgressBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnValueChanged();
        }
    }
}
