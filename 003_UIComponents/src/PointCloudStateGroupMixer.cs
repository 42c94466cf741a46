/*
 * Offers two WPF helpers for point cloud lists: a one-way converter that folds a ModelState into a
 * group number, and an attached property that switches a CollectionViewSource between date-first
 * and name-first sorting. The attached property does its work in its change callback, so setting
 * it in XAML or code rearranges the sort descriptions at once.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace UIComponents
{
    /// <summary>
    /// IValueConverter to group multiple states into 2 groups
    /// </summary>
    public class PointCloudStateGroupMixer : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value of any other type, including null, throws instead of falling back to a
            // group.
            if (!(value is PointCloudModel.ModelState)) throw new ArgumentException("This converter is intended for ModelState only");
            PointCloudModel.ModelState state = (PointCloudModel.ModelState)value;
            // The groups are 0 for in-progress or cancelled states, 1 for Error and Unsupported, 2
            // for Available, and 3 for everything else. Each is returned as a boxed int.
            switch (state)
            {
                case PointCloudModel.ModelState.Canceled:
                case PointCloudModel.ModelState.Cancelling:
                case PointCloudModel.ModelState.Pending:
                case PointCloudModel.ModelState.Processing:
                case PointCloudModel.ModelState.Stalled:
                    return 0;
                case PointCloudModel.ModelState.Error:
                case PointCloudModel.ModelState.Unsupported:
                    return 1;
                case PointCloudModel.ModelState.Available:
                    return 2;
                default:
                    return 3;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public static class PointCloudViewSortHelper
    {
        static void OnSortByDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Objects that are not a CollectionViewSource are ignored.
            if (!(d is CollectionViewSource cvs)) return;
            bool sortByDate = (bool)e.NewValue;
            // Other sort descriptions keep their place ahead of Date and Name; only the order of
            // these two changes. For example, with a description on State, true gives State, Date
            // descending, Name ascending, and false gives State, Name ascending, Date descending.
            var list = cvs.SortDescriptions.Where(s => s.PropertyName != nameof(PointCloudModel.Date) && s.PropertyName != nameof(PointCloudModel.Name)).ToList();
            if (sortByDate)
            {
                list.Add(new SortDescription(nameof(PointCloudModel.Date), ListSortDirection.Descending));
                list.Add(new SortDescription(nameof(PointCloudModel.Name), ListSortDirection.Ascending));
            }
            else
            {
                list.Add(new SortDescription(nameof(PointCloudModel.Name), ListSortDirection.Ascending));
                list.Add(new SortDescription(nameof(PointCloudModel.Date), ListSortDirection.Descending));
            }
            // The collection is cleared and rebuilt because the two keys move relative to each
            // other, not just added.
            cvs.SortDescriptions.Clear();
            foreach (var sortDescription in list)
                cvs.SortDescriptions.Add(sortDescription);
        }

        // Using a DependencyProperty as the backing store for SortByDate.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SortByDateProperty =
            DependencyProperty.RegisterAttached("SortByDate", typeof(bool?), typeof(PointCloudViewSortHelper), new PropertyMetadata(null, OnSortByDateChanged));

        /// <summary>
        /// The property is registered as bool? with a null default, so the first set to either true
        /// or false counts as a change and runs the callback.
        /// </summary>
        public static void SetSortByDate(DependencyObject obj, bool value)
        {
            obj.SetValue(SortByDateProperty, value);
        }
        /// <summary>
        /// An unset value (null) reads as false.
        /// </summary>
        public static bool GetSortByDate(DependencyObject obj) => (bool?)obj.GetValue(SortByDateProperty) == true;
    }
}
