using System;
using System.Globalization;
using System.Windows.Data;

namespace UIComponents
{
    /// <summary>
    /// IValueConverter that negates a bool both ways (e.g. the MainWindow's List toggle is the opposite of ShowAsTiles).
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a bool true, null included, converts to true.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same rule as Convert, so a non-bool written back also yields true.
            return !(value is bool b && b);
        }
    }
}
