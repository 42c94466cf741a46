using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using UIComponents.AssignPointClouds;

namespace UIComponents.Dialogs
{
    // ViewModel for the "potential other matches" confirmation dialog.
    // Wraps a collection of SourceMatch so the dialog can be bound to real state.
    public partial class ConfirmOtherMatchesViewModel : ObservableObject
    {
        public ConfirmOtherMatchesViewModel(IReadOnlyList<SourceMatch> matches)
        {
            // Adding or removing here leaves the caller's list unchanged.
            Matches = new ObservableCollection<SourceMatch>(matches);
            
            // Subscribe to per-match IsSelected changes to keep OK enabled state in sync.
            foreach (var m in Matches)
                m.PropertyChanged += Match_PropertyChanged;

            // Also re-evaluate if items are removed/added (defensive)
            Matches.CollectionChanged += (_, __) => RefreshSelectionState();
            
            // Sets HasSelection from items already selected on entry, since no change event has
            // fired yet.
            RefreshSelectionState();
        }

        // Proxy collection that is bound to the dialog ListBox.
        public ObservableCollection<SourceMatch> Matches { get; }

        private void Match_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes skip the rescan.
            if (e.PropertyName == nameof(SourceMatch.IsSelected))
                RefreshSelectionState();
        }

        private void RefreshSelectionState()
        {
            // An empty collection gives false, so nothing selected means no selection.
            HasSelection = Matches.Any(m => m.IsSelected);
        }
        
        [ObservableProperty] private bool _hasSelection;
    }
}
