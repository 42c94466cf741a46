/*
 * Lets the user tick which of the given SourceMatch entries to assign. The dialog closes with
 * DialogResult true when they assign and false when they cancel, and the ticked entries are
 * exposed through SelectedMatches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using UIComponents.AssignPointClouds;

namespace UIComponents.Dialogs
{
    public partial class ConfirmOtherMatchesDialog : Window
    {
        private readonly ConfirmOtherMatchesViewModel _viewModel;

        public ConfirmOtherMatchesDialog(IReadOnlyList<SourceMatch> matches)
        {
            _viewModel = new ConfirmOtherMatchesViewModel(matches);
            DataContext = _viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// The list is rebuilt from the IsSelected flags each time this is read, so read it after
        /// ShowDialog returns.
        /// </summary>
        public IReadOnlyList<SourceMatch> SelectedMatches => _viewModel.Matches.Where(m => m.IsSelected).ToList();

        private void AssignSelected_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, and ShowDialog returns this value.
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
