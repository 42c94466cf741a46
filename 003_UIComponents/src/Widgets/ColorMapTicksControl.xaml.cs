/*
 * Builds the list of tick marks for a value axis that runs from MinDistance at the left edge to
 * MaxDistance at the right edge of the control's current width. Each tick holds a value and its
 * horizontal pixel offset. The list is rebuilt from scratch whenever either bound changes or the
 * control is resized. When the range crosses zero it is split in two, so zero gets its own tick
 * and each side is spaced on its own.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;


namespace UIComponents.Widgets
{
    /// <summary>
    /// Interaction logic for ColorMapTicksControl.xaml
    /// </summary>
    public partial class ColorMapTicksControl : UserControl
    {
        #region Dependency properties declaration
        /// <summary>
        /// Both bounds share one callback, so setting either one rebuilds every tick. The defaults
        /// of -1 and 1 give a range that spans zero.
        /// </summary>
        public static readonly DependencyProperty MinDistanceProperty =
            DependencyProperty.Register("MinDistance", typeof(double), typeof(ColorMapTicksControl), new PropertyMetadata(-1d, OnValuesUpdated));

        public static readonly DependencyProperty MaxDistanceProperty =
            DependencyProperty.Register("MaxDistance", typeof(double), typeof(ColorMapTicksControl), new PropertyMetadata(1d, OnValuesUpdated));
        #endregion

        #region Public properties
        // Dimension to display values over
        public double MinDistance
        {
            get
            {
                return (double)GetValue(MinDistanceProperty);
            }
            set
            {
                SetValue(MinDistanceProperty, value);
            }
        }

        public double MaxDistance
        {
            get
            {
                return (double)GetValue(MaxDistanceProperty);
            }
            set
            {
                SetValue(MaxDistanceProperty, value);
            }
        }

        public double LineHeight
        {
            get; set;
        }

        public class TickModel
        {
            public double Value { get; set; }
            public double PixelValue { get; set; }
        }

        // A collection object to store Slider Tick Items
        public ObservableCollection<TickModel> TicksItems { get; set; }
        #endregion

        public ColorMapTicksControl()
        {
            // This is created before InitializeComponent because a bound set while that runs
            // triggers UpdateTicksItems, which writes to this collection.
            TicksItems = new ObservableCollection<TickModel>();
            InitializeComponent();
        }

        #region Event handlers

        private static void OnValuesUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (d as ColorMapTicksControl);
            control.UpdateTicksItems();
        }
        #endregion

        #region Helper functions
        /// <summary>
        /// Appends ticks for the interval from minVal to maxVal, leaving out minVal, which was
        /// already added by the caller or by the previous half. The pixel spacing tickDelta is
        /// converted into value units over the whole range. The interval is cut into the largest
        /// whole number of such steps, and those steps are then stretched to divide it exactly.
        /// Example: for the range -50 to 150 at 400 pixels, the half from 0 to 150 gets tickDelta
        /// 40, which is 20 units, giving 7 steps of about 21.43.
        /// </summary>
        private void UpdateHalfItems(double minVal, double maxVal)
        {
            double tickDelta = 30;
            // The wider spacing is chosen by the value span of this half, not by its width in
            // pixels.
            if (maxVal - minVal >= 100)
                tickDelta = 40;

            // Calculate the tick width in ticks and the resulting number of 
            // tick marks.
            double totalWidth = MaxDistance - MinDistance;
            double totalPixels = ActualWidth;
            double maxTickWidthInTicks = tickDelta / totalPixels * totalWidth;
            // Truncation keeps the spacing at or above tickDelta. If the half is narrower than one
            // spacing, this is zero, the loop adds nothing, and only the end tick is added.
            int numberOfTicks = (int)((maxVal - minVal) / maxTickWidthInTicks);
            double tickWidthInTicks = (maxVal - minVal) / numberOfTicks;

            for (int tick = 1; tick < numberOfTicks; tick++)
            {
                var val = tick * tickWidthInTicks + minVal;

                TicksItems.Add(new TickModel()
                {
                    Value = val,
                    PixelValue = (val - MinDistance) / totalWidth * totalPixels
                });
            }

            // The end tick is added outside the loop so the interval ends at exactly maxVal. In
            // the split case this is the zero tick, which in the example above lands at pixel 100.
            TicksItems.Add(new TickModel()
            {
                Value = maxVal,
                PixelValue = (maxVal - MinDistance) / totalWidth * totalPixels
            });
        }

        
        // Update Slider Items data based on Slider min/max
        private void UpdateTicksItems()
        {
            // The minimum is pinned to pixel 0 here because UpdateHalfItems never emits its own
            // start value.
            TicksItems.Clear();

            TicksItems.Add(new TickModel()
            {
                Value = MinDistance,
                PixelValue = 0
            });

            // A range that ends exactly at zero does not count as spanning it, because zero is
            // then already a bound.
            bool spansZero = MinDistance < 0 && MaxDistance > 0;

            if (spansZero)
            {
                this.UpdateHalfItems(MinDistance, 0);
                this.UpdateHalfItems(0, MaxDistance);
            }
            else
                this.UpdateHalfItems(MinDistance, MaxDistance);
        }
        #endregion

        private void ColorMapTicks_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateTicksItems();
        }
    }
}
