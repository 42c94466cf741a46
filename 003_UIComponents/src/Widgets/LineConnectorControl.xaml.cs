/*
 * Computes the four corner points of a stepped connector line. The line joins a point on an anchor
 * element to the position of a value on a linear scale along the opposite edge of this control. It
 * leaves one edge level with the anchor and turns at a center line placed at CenterRatio of the
 * width or height. From there it runs across to the value's position and continues to the far
 * edge. The points are recomputed when the anchor, the scale bounds or the value change, and when
 * the control is resized. Each point raises PropertyChanged so bindings pick up the new geometry.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIComponents.Widgets
{
    /// <summary>
    /// Interaction logic for LineConnectorControl.xaml
    /// </summary>
    public partial class LineConnectorControl : UserControl, INotifyPropertyChanged
    {
        #region Static dependency properties
        /// <summary>
        /// Only Anchor and the three scale properties have change callbacks. Direction,
        /// AnchorOffset and CenterRatio are plain properties that take effect on the next
        /// recomputation, and the stroke properties never move the points.
        /// </summary>
        public static readonly DependencyProperty AnchorProperty =
            DependencyProperty.Register("Anchor", typeof(FrameworkElement), typeof(LineConnectorControl), 
                new PropertyMetadata(null, new PropertyChangedCallback(CoordinatesUpdated)));

        public static readonly DependencyProperty RightMinProperty =
            DependencyProperty.Register("RightMin", typeof(double), typeof(LineConnectorControl),
                new PropertyMetadata(0d, new PropertyChangedCallback(CoordinatesUpdated)));

        public static readonly DependencyProperty RightMaxProperty =
            DependencyProperty.Register("RightMax", typeof(double), typeof(LineConnectorControl),
                new PropertyMetadata(0d, new PropertyChangedCallback(CoordinatesUpdated)));

        public static readonly DependencyProperty RightValueProperty =
            DependencyProperty.Register("RightValue", typeof(double), typeof(LineConnectorControl),
                new PropertyMetadata(0d, new PropertyChangedCallback(CoordinatesUpdated)));

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(LineConnectorControl), 
                new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(LineConnectorControl), 
                new PropertyMetadata(0.5d));
        #endregion

        private Point _startPoint;
        private Point _centerUpperPoint;
        private Point _centerLowerPoint;
        private Point _endPoint;

        #region Public properties
        /// <summary>
        /// The setters are private because the points are outputs of UpdateCoordinates. Each
        /// assignment raises PropertyChanged, since these are plain properties without
        /// dependency-property notification.
        /// </summary>
        public Point StartPoint
        {
            get => _startPoint;
            private set
            {
                _startPoint = value;
                NotifyPropertyChanged("StartPoint");
            }
        }

        public Point CenterUpperPoint
        {
            get => _centerUpperPoint;
            private set
            {
                _centerUpperPoint = value;
                NotifyPropertyChanged("CenterUpperPoint");
            }
        }

        public Point CenterLowerPoint
        {
            get => _centerLowerPoint;
            private set
            {
                _centerLowerPoint = value;
                NotifyPropertyChanged("CenterLowerPoint");
            }
        }

        public Point EndPoint
        {
            get => _endPoint;
            private set
            {
                _endPoint = value;
                NotifyPropertyChanged("EndPoint");
            }
        }

        /// <summary>
        /// Added to the anchor's translated coordinate, shifting where the line starts relative to
        /// the anchor's top-left corner.
        /// </summary>
        public double AnchorOffset { get; set; }
        /// <summary>
        /// The fraction of the width (horizontal directions) or height (vertical directions) at
        /// which the line turns; 0.5 puts the bend midway.
        /// </summary>
        public double CenterRatio { get; set; }
        public LineConnectorDirection Direction { get; set; }
        public FrameworkElement Anchor
        {
            get
            {
                return (FrameworkElement)GetValue(AnchorProperty);
            }
            set
            {
                SetValue(AnchorProperty, value);
            }
        }

        public double RightMin
        {
            get
            {
                return (double)GetValue(RightMinProperty);
            }
            set
            {
                SetValue(RightMinProperty, value);
            }
        }

        public double RightMax
        {
            get
            {
                return (double)GetValue(RightMaxProperty);
            }
            set
            {
                SetValue(RightMaxProperty, value);
            }
        }

        public double RightValue
        {
            get
            {
                return (double)GetValue(RightValueProperty);
            }
            set
            {
                SetValue(RightValueProperty, value);
            }
        }

        public Brush Stroke
        {
            get
            {
                return (Brush)GetValue(StrokeProperty);
            }
            set
            {
                SetValue(StrokeProperty, value);
            }
        }

        public double StrokeThickness
        {
            get
            {
                return (double)GetValue(StrokeThicknessProperty);
            }
            set
            {
                SetValue(StrokeThicknessProperty, value);
            }
        }
        #endregion

        public LineConnectorControl()
        {
            InitializeComponent();
        }

        #region Event handlers
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Helper functions
        private static void CoordinatesUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LineConnectorControl).UpdateCoordinates();
        }

        private void UpdateCoordinates()
        {
            // Before layout the size is zero and there is nothing to connect. In that case, or
            // without an anchor, the previous points are kept.
            if (ActualWidth == 0 || ActualHeight == 0 || Anchor == null)
                return;

            if (Direction == LineConnectorDirection.LeftToRight || Direction == LineConnectorDirection.RightToLeft)
            {
                // The anchor's top-left corner is translated into this control's coordinates, so
                // the anchor can sit anywhere in the shared visual tree.
                double relativeY = Anchor.TranslatePoint(new Point(0, 0), this).Y + AnchorOffset;
                double dH = ActualHeight;
                // Maps RightValue onto the height with a one-pixel inset, with larger values
                // higher up: RightMin lands at dH - 1 and RightMax at 1. Example: with dH 102, a
                // scale from 0 to 100 and value 25, the result is 102 - 0.25 * 100 - 1 = 76.
                double anchorY = dH - (RightValue - RightMin) / (RightMax - RightMin) * (dH - 2) - 1;
                double dW = ActualWidth;
                double centerX = CenterRatio * dW;

                CenterUpperPoint = new Point(centerX, relativeY);
                CenterLowerPoint = new Point(centerX, anchorY);

                // Direction only decides which side the line starts from. The bend points are the
                // same for both horizontal directions.
                if (Direction == LineConnectorDirection.LeftToRight)
                {
                    StartPoint = new Point(0, relativeY);
                    EndPoint = new Point(dW, anchorY);
                }
                else
                {
                    StartPoint = new Point(dW, relativeY);
                    EndPoint = new Point(0, anchorY);
                }
            }
            else
            {
                double relativeX = Anchor.TranslatePoint(new Point(0, 0), this).X + AnchorOffset;
                double dW = ActualWidth;
                double dH = ActualHeight;
                // This is the horizontal counterpart of the vertical mapping, but without the
                // flip: RightMin lands at x = 1 and RightMax at dW - 1. With dW 202, value 25 on a
                // 0 to 100 scale gives 0.25 * 200 + 1 = 51.
                double anchorX = (RightValue - RightMin) / (RightMax - RightMin) * (dW - 2) + 1;
                double centerY = CenterRatio * dH;

                CenterUpperPoint = new Point(relativeX, centerY);
                CenterLowerPoint = new Point(anchorX, centerY);

                // Any direction other than TopToBottom that reaches this branch starts at the
                // bottom edge and ends at the top.
                if (Direction == LineConnectorDirection.TopToBottom)
                {
                    StartPoint = new Point(relativeX, 0);
                    EndPoint = new Point(anchorX, dH);
                }
                else
                {
                    StartPoint = new Point(relativeX, dH);
                    EndPoint = new Point(anchorX, 0);
                }
            }
        }

        public void NotifyPropertyChanged(String propName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
        #endregion

        /// <summary>
        /// A resize moves both the anchor's relative position and the pixel extent of the scale, so
        /// the points are recomputed.
        /// </summary>
        private void LineConnectorControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCoordinates();
        }
    }
}
