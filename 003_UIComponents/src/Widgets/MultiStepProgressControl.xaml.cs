/*
 * Backs a multi-step progress display by mirroring an arbitrary Steps sequence into StepItems.
 * StepItems is a list of MultiStepProgressItem values, each holding the step's index and a
 * progress value clamped to 0 to 100, with the final one flagged as last. When Steps raises
 * collection-change notifications, the control listens and rebuilds StepItems completely on every
 * change. A change that arrives from another thread is moved onto the UI thread first. Only one
 * source collection is listened to at a time: a new Steps value and each Loaded event first drop
 * the previous subscription, and Unloaded drops it as well.
 */
using ConverterCommunicationModels;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Specialized;

namespace UIComponents.Widgets
{
    /// <summary>
    /// Interaction logic for MultiStepProgressControl.xaml
    /// </summary>
    public partial class MultiStepProgressControl : UserControl
    {
        #region Static dependency properties
        /// <summary>
        /// Only Steps has a change callback. The layout and brush properties below never trigger a
        /// rebuild of StepItems.
        /// </summary>
        public static readonly DependencyProperty StepsProperty =
            DependencyProperty.Register("Steps", typeof(IEnumerable), typeof(MultiStepProgressControl), new PropertyMetadata(null, StepsChanged));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(MultiStepProgressControl), new PropertyMetadata(Orientation.Horizontal));

        public static readonly DependencyProperty StepSizeProperty =
            DependencyProperty.Register("StepSize", typeof(double), typeof(MultiStepProgressControl), new PropertyMetadata(24.0));

        public static readonly DependencyProperty StepSpacingProperty =
            DependencyProperty.Register("StepSpacing", typeof(double), typeof(MultiStepProgressControl), new PropertyMetadata(7.0));

        public static readonly DependencyProperty ProgressThicknessProperty =
            DependencyProperty.Register("ProgressThickness", typeof(double), typeof(MultiStepProgressControl), new PropertyMetadata(3.0));

        public static readonly DependencyProperty CompletedBrushProperty =
            DependencyProperty.Register("CompletedBrush", typeof(Brush), typeof(MultiStepProgressControl), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(38, 166, 91))));

        public static readonly DependencyProperty ProgressBrushProperty =
            DependencyProperty.Register("ProgressBrush", typeof(Brush), typeof(MultiStepProgressControl), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(42, 112, 219))));

        public static readonly DependencyProperty PendingStrokeBrushProperty =
            DependencyProperty.Register("PendingStrokeBrush", typeof(Brush), typeof(MultiStepProgressControl), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(174, 179, 186))));

        public static readonly DependencyProperty ConnectorBrushProperty =
            DependencyProperty.Register("ConnectorBrush", typeof(Brush), typeof(MultiStepProgressControl), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(213, 216, 220))));

        public static readonly DependencyProperty CheckMarkWidthProperty =
            DependencyProperty.Register("CheckMarkWidth", typeof(double), typeof(MultiStepProgressControl), new PropertyMetadata(10.0));

        public static readonly DependencyProperty CheckMarkHeightProperty =
            DependencyProperty.Register("CheckMarkHeight", typeof(double), typeof(MultiStepProgressControl), new PropertyMetadata(8.0));

        public static readonly DependencyProperty ShowConnectorLinesProperty =
            DependencyProperty.Register("ShowConnectorLines", typeof(bool), typeof(MultiStepProgressControl), new PropertyMetadata(false));
        #endregion

        /// <summary>
        /// Records the collection currently subscribed to. This is kept apart from Steps because,
        /// by the time StepsChanged runs, Steps already holds the new value, while the handler must
        /// be removed from the old one.
        /// </summary>
        private INotifyCollectionChanged _stepsCollection;

        #region Public properties
        /// <summary>
        /// This is get-only and created once, so anything bound to it keeps the same instance.
        /// Rebuilds clear and refill it instead of replacing it.
        /// </summary>
        public ObservableCollection<MultiStepProgressItem> StepItems { get; }

        public IEnumerable Steps
        {
            get
            {
                return (IEnumerable)GetValue(StepsProperty);
            }
            set
            {
                SetValue(StepsProperty, value);
            }
        }

        public Orientation Orientation
        {
            get
            {
                return (Orientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }

        public double StepSize
        {
            get
            {
                return (double)GetValue(StepSizeProperty);
            }
            set
            {
                SetValue(StepSizeProperty, value);
            }
        }

        public double StepSpacing
        {
            get
            {
                return (double)GetValue(StepSpacingProperty);
            }
            set
            {
                SetValue(StepSpacingProperty, value);
            }
        }

        public double ProgressThickness
        {
            get
            {
                return (double)GetValue(ProgressThicknessProperty);
            }
            set
            {
                SetValue(ProgressThicknessProperty, value);
            }
        }

        public Brush CompletedBrush
        {
            get
            {
                return (Brush)GetValue(CompletedBrushProperty);
            }
            set
            {
                SetValue(CompletedBrushProperty, value);
            }
        }

        public Brush ProgressBrush
        {
            get
            {
                return (Brush)GetValue(ProgressBrushProperty);
            }
            set
            {
                SetValue(ProgressBrushProperty, value);
            }
        }

        public Brush PendingStrokeBrush
        {
            get
            {
                return (Brush)GetValue(PendingStrokeBrushProperty);
            }
            set
            {
                SetValue(PendingStrokeBrushProperty, value);
            }
        }

        public Brush ConnectorBrush
        {
            get
            {
                return (Brush)GetValue(ConnectorBrushProperty);
            }
            set
            {
                SetValue(ConnectorBrushProperty, value);
            }
        }

        public double CheckMarkWidth
        {
            get
            {
                return (double)GetValue(CheckMarkWidthProperty);
            }
            set
            {
                SetValue(CheckMarkWidthProperty, value);
            }
        }

        public double CheckMarkHeight
        {
            get
            {
                return (double)GetValue(CheckMarkHeightProperty);
            }
            set
            {
                SetValue(CheckMarkHeightProperty, value);
            }
        }

        public bool ShowConnectorLines
        {
            get
            {
                return (bool)GetValue(ShowConnectorLinesProperty);
            }
            set
            {
                SetValue(ShowConnectorLinesProperty, value);
            }
        }
        #endregion

        #region Constructor
        public MultiStepProgressControl()
        {
            // This is created before InitializeComponent because a Steps value set while that runs
            // calls RebuildStepItems, which writes to this list.
            StepItems = new ObservableCollection<MultiStepProgressItem>();
            InitializeComponent();
            // Makes StepItems match whatever Steps holds after initialization, which is empty when
            // Steps is unset.
            RebuildStepItems();
            // the steps (a point cloud's task jobs) outlive the window: follow them only while shown
            Loaded += (s, e) => { UnsubscribeFromSteps(); SubscribeToSteps(Steps as INotifyCollectionChanged); RebuildStepItems(); };
            Unloaded += (s, e) => UnsubscribeFromSteps();
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// The old value is unsubscribed before the new one is subscribed, so at most one
        /// collection carries this handler. A Steps value that is not INotifyCollectionChanged,
        /// such as an array, is read once and never followed.
        /// </summary>
        private static void StepsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MultiStepProgressControl)d;
            control.UnsubscribeFromSteps();
            control.SubscribeToSteps(e.NewValue as INotifyCollectionChanged);
            control.RebuildStepItems();
        }

        /// <summary>
        /// UnsubscribeFromSteps must run first. Otherwise the field is overwritten while the old
        /// collection still holds the handler.
        /// </summary>
        private void SubscribeToSteps(INotifyCollectionChanged collection)
        {
            _stepsCollection = collection;

            if (_stepsCollection != null)
            {
                _stepsCollection.CollectionChanged += StepsCollectionChanged;
            }
        }

        private void UnsubscribeFromSteps()
        {
            if (_stepsCollection != null)
            {
                _stepsCollection.CollectionChanged -= StepsCollectionChanged;
                _stepsCollection = null;
            }
        }

        /// <summary>
        /// The change details are ignored: any add, remove, move or reset leads to a full rebuild.
        /// Dispatcher.Invoke blocks the raising thread until the rebuild finishes on the control's
        /// thread, so StepItems is only modified there.
        /// </summary>
        private void StepsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                RebuildStepItems();
            }
            else
            {
                Dispatcher.Invoke(RebuildStepItems);
            }
        }

        private void RebuildStepItems()
        {

            // Cleared before the null check so that removing Steps leaves an empty list instead of
            // stale steps.
            StepItems.Clear();

            if (Steps == null)
                return;

            // Indices are reassigned from 0 on every rebuild, following the enumeration order of
            // Steps.
            int stepIndex = 0;
            foreach (var item in Steps)
            {
                StepItems.Add(new MultiStepProgressItem(stepIndex, ToProgressValue(item)));
                stepIndex++;
            }

            // IsLast is set in a second pass because a plain IEnumerable gives no count up front.
            // With one step, that step is flagged last; with none, the loop does nothing.
            for (int i = 0; i < StepItems.Count; i++)
            {
                StepItems[i].IsLast = i == StepItems.Count - 1;
            }
        }

        /// <summary>
        /// Clamps the result to the range 0 to 100. A TaskJobInfo contributes its Progress, and a
        /// missing Progress counts as 0. Any other item goes through Convert.ToInt32, so 150
        /// becomes 100, -5 becomes 0, the string "42" becomes 42, a double is rounded to the
        /// nearest integer, and a null item gives 0. Anything that cannot be converted, such as
        /// non-numeric text or a value outside the int range, throws inside the try and also gives
        /// 0.
        /// </summary>
        private static int ToProgressValue(object item)
        {
            if (item is TaskJobInfo taskJobInfo)
                return Math.Max(0, Math.Min(100, taskJobInfo.Progress ?? 0));

            try
            {
                return Math.Max(0, Math.Min(100, Convert.ToInt32(item)));
            }
            catch
            {
                return 0;
            }
        }
        #endregion
    }
}
