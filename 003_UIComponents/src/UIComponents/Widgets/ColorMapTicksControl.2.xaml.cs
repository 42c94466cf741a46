using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace UIComponents.Widgets
{
    public partial class ColorMapTicksControl : UserControl
    {
        public static readonly DependencyProperty MinDistanceProperty = DependencyProperty
            .Register("MinDistance", typeof(double), typeof(ColorMapTicksControl), new PropertyMetadata(-1.0, OnValuesUpdated));

        public static readonly DependencyProperty MaxDistanceProperty = DependencyProperty
            .Register("MaxDistance", typeof(double), typeof(ColorMapTicksControl), new PropertyMetadata(1.0, OnValuesUpdated));
        public double MinDistance
        {
            get { return (double)GetValue(MinDistanceProperty); }
            set { SetValue(MinDistanceProperty, value); }
        }

        public double MaxDistance
        {
            get { return (double)GetValue(MaxDistanceProperty); }
            set { SetValue(MaxDistanceProperty, value); }
        }

        public double LineHeight { get; set; } = 0;

        private static void OnValuesUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ticksControl = d as ColorMapTicksControl;
            ticksControl.UpdateTicksItems();
        }

        public ObservableCollection<TickModel> TicksItems { get; set; }

        private void UpdateHalfItems(double minVal, double maxVal)
        {
            double textBlockWidth = 30;
            if (maxVal - minVal >= 100)
                textBlockWidth = 40;
            var totalDistance = MaxDistance - MinDistance;
            var actualWidth = ActualWidth;
            var distanceDelta = textBlockWidth / actualWidth * totalDistance;
            int numOfTextBlocks = (int)((maxVal - minVal) / distanceDelta);
            var actualDistanceDelta = (maxVal - minVal) / numOfTextBlocks;
            for (int i = 1; i < numOfTextBlocks; i++)
            {
                var value = i * actualDistanceDelta + minVal;
                TicksItems.Add(new TickModel
                {
                    Value = value,
                    PixelValue = (value - MinDistance) / totalDistance * actualWidth,
                });
            }
            TicksItems.Add(new TickModel
            {
                Value = maxVal,
                PixelValue = (maxVal - MinDistance) / totalDistance * actualWidth,
            });
        }

        private void UpdateTicksItems()
        {
            TicksItems.Clear();
            TicksItems.Add(new TickModel
            {
                Value = MinDistance,
                PixelValue = 0
            });
            bool isSymmetric = (MinDistance <= 0 && MaxDistance >= 0);

            if (isSymmetric)
            {
                UpdateHalfItems(MinDistance, 0);
                UpdateHalfItems(0, MaxDistance);
            }
            else UpdateHalfItems(MinDistance, MaxDistance);
        }

        public class TickModel
        {
            public double Value { get; set; }
            public double PixelValue { get; set; }
        }

        private void ColorMapTicks_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateTicksItems();
        }
    }
}
