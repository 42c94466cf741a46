using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIComponents.Widgets
{
    public partial class LineConnectorControl : UserControl, INotifyPropertyChanged
    {
        private Point _startPoint;
        public Point StartPoint
        {
            get { return _startPoint; }
            private set
            {
                _startPoint = value;
                NotifyPropertyChanged("StartPoint");
            }
        }

        private Point _centerUpperPoint;
        public Point CenterUpperPoint
        {
            get { return _centerUpperPoint; }
            private set
            {
                _centerUpperPoint = value;
                NotifyPropertyChanged("CenterUpperPoint");
            }
        }

        private Point _centerLowerPoint;
        public Point CenterLowerPoint
        {
            get { return _centerLowerPoint; }
            private set
            {
                _centerLowerPoint = value;
                NotifyPropertyChanged("CenterLowerPoint");
            }
        }

        private Point _endPoint;
        public Point EndPoint
        {
            get { return _endPoint; }
            private set
            {
                _endPoint = value;
                NotifyPropertyChanged("EndPoint");
            }
        }

        public static readonly DependencyProperty AnchorProperty = DependencyProperty.Register("Anchor", typeof(FrameworkElement),
            typeof(LineConnectorControl), new PropertyMetadata(null, CoordinatesUpdated));

        public double AnchorOffset { get; set; }
        public double CenterRatio { get; set; }
        public LineConnectorDirection Direction { get; set; }

        public FrameworkElement Anchor
        {
            get { return (FrameworkElement)GetValue(AnchorProperty); }
            set { SetValue(AnchorProperty, value); }
        }

        public static readonly DependencyProperty RightMinProperty = DependencyProperty.Register("RightMin", typeof(double),
            typeof(LineConnectorControl), new PropertyMetadata(0.0, CoordinatesUpdated));

        public double RightMin
        {
            get { return (double)GetValue(RightMinProperty); }
            set { SetValue(RightMinProperty, value); }
        }

        public static readonly DependencyProperty RightMaxProperty = DependencyProperty.Register("RightMax", typeof(double),
            typeof(LineConnectorControl), new PropertyMetadata(0.0, CoordinatesUpdated));

        public double RightMax
        {
            get { return (double)GetValue(RightMaxProperty); }
            set { SetValue(RightMaxProperty, value); }
        }

        public static readonly DependencyProperty RightValueProperty = DependencyProperty.Register("RightValue", typeof(double),
            typeof(LineConnectorControl), new PropertyMetadata(0.0, CoordinatesUpdated));

        public double RightValue
        {
            get { return (double)GetValue(RightValueProperty); }
            set { SetValue(RightValueProperty, value); }
        }

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush),
            typeof(LineConnectorControl), new PropertyMetadata(Brushes.Black));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness",
            typeof(double), typeof(LineConnectorControl), new PropertyMetadata(.5));

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        private static void CoordinatesUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var lineConnector = d as LineConnectorControl;
            lineConnector.UpdateCoordinates();
        }

        private void UpdateCoordinates()
        {
            if (ActualWidth == 0 || ActualHeight == 0 || Anchor == null) return;

            if (Direction == LineConnectorDirection.LeftToRight || Direction == LineConnectorDirection.RightToLeft)
            {
                var leftY = Anchor.TranslatePoint(new Point(0, 0), this).Y + AnchorOffset;
                var height = ActualHeight;
                var rightY = height - (RightValue - RightMin) / (RightMax - RightMin) * (height - 2) - 1;
                var width = ActualWidth;
                double centerX = CenterRatio * width;

                CenterUpperPoint = new Point(centerX, leftY);
                CenterLowerPoint = new Point(centerX, rightY);

                if(Direction == LineConnectorDirection.LeftToRight)
                {
                    StartPoint = new Point(0, leftY);
                    EndPoint = new Point(width, rightY);
                }
                else
                {
                    StartPoint = new Point(width, leftY);
                    EndPoint = new Point(0, rightY);
                }
            }
            else
            {
                var leftX = Anchor.TranslatePoint(new Point(0, 0), this).X + AnchorOffset;
                var width = ActualWidth;
                var rightX = (RightValue - RightMin) / (RightMax - RightMin) * (width - 2) + 1;
                var height = ActualHeight;
                double centerY = CenterRatio * height;

                CenterUpperPoint = new Point(leftX, centerY);
                CenterLowerPoint = new Point(rightX, centerY);

                if (Direction == LineConnectorDirection.TopToBottom)
                {
                    StartPoint = new Point(leftX, 0);
                    EndPoint = new Point(rightX, height);
                }
                else
                {
                    StartPoint = new Point(leftX, height);
                    EndPoint = new Point(rightX, 0);
                }
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        private void LineConnectorControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCoordinates();
        }
    }
}
