using CommunityToolkit.Mvvm.ComponentModel;

namespace UIComponents.Widgets
{
    // One step shown by the MultiStepProgressControl: its position and its progress in percent (0..100).
    public partial class MultiStepProgressItem : ObservableObject
    {
        /// <summary>
        /// Index and Progress are fixed, so a progress change arrives as a new item built by the
        /// control's rebuild.
        /// </summary>
        public MultiStepProgressItem(int index, int progress)
        {
            Index = index;
            Progress = progress;
        }

        public int Index { get; }
        public int Progress { get; }
        /// <summary>
        /// The control clamps progress, so at most 100 arrives and this is true only at exactly
        /// 100.
        /// </summary>
        public bool IsCompleted => Progress >= 100;

        // The last step draws no connector behind it.
        [ObservableProperty] private bool _isLast;
    }
}
