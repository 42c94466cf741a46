using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using UIComponents.AssignPointClouds;

namespace UIComponents.Dialogs
{
    // ViewModel for a single clip row in the manager.
    public partial class ClipManagerItemViewModel : ObservableObject
    {
        [ObservableProperty] private int _index;
        
        // Display name:
        // - For clip rows: clip name
        // - For the AllPoints row: the All Points label
        [ObservableProperty] private string _displayName;
        
        // IsActive:
        // - In single-selection mode: indicates the currently chosen clip (or All Points).
        // - In multi-selection mode: indicates whether this clip contributes to the visualization.
        [ObservableProperty] private bool _isActive;
        
        [ObservableProperty] private bool _isSelected;
        
        // Whether the name can be edited inline.
        [ObservableProperty] private bool _isNameEditable = true;
        
        // Identifies the special "All Points" row.
        [ObservableProperty] private bool _isAllPoints;

        // Provided by the container view to perform delete without tightly
        // coupling this VM to a specific window instance.
        public Action DeleteAction { get; set; }
    }
        
    // ViewModel for the Clip Manager dialog.
    // Exposes the clip list, the selection state and the commands of the dialog.
    public partial class ClipManagerViewModel : ObservableObject
    {
        public Action SaveCurrentAction { get; set; }
        public Action ResetCustomClipAction { get; set; }
        
        public ClipManagerViewModel()
        {
            _items = new ObservableCollection<ClipManagerItemViewModel>();
            _savedMultiSelectionStates = new Dictionary<ClipManagerItemViewModel, bool>();
        }
        
        /// <summary>
        /// Created on first access. The change handlers use _saveCurrentCommand?. so they do
        /// nothing before then.
        /// </summary>
        public IRelayCommand SaveCurrentCommand =>
            _saveCurrentCommand ??= new CommunityToolkit.Mvvm.Input.RelayCommand(SaveCurrent, CanExecuteSaveCurrent);

        /// <summary>
        /// The trimmed name is compared case-insensitively with every row, including All Points.
        /// For example, " clip a " is blocked when Clip A exists.
        /// </summary>
        private bool CanExecuteSaveCurrent()
        {
            if (IsAllPointsActive)
                return false;

            var name = NewClipName?.Trim();
            if (string.IsNullOrWhiteSpace(name))
                return false;

            // Block duplicate names
            return !Items.Any(i => string.Equals(i.DisplayName, name, StringComparison.OrdinalIgnoreCase));
        }

        private void SaveCurrent()
        {
            SaveCurrentAction?.Invoke();
            // Clearing the name re-evaluates CanExecute through OnNewClipNameChanged, disabling
            // Save until a new name is entered.
            NewClipName = string.Empty;
            CanSaveCurrent = false;
        }
        
        [RelayCommand]
        private void ResetCustomClip()
        {
            // Cleared first, because while CanSaveCurrent is true, OnSelectedItemChanged snaps the
            // selection back to the active item and would undo the reselection below.
            CanSaveCurrent = false;
            ResetCustomClipAction?.Invoke();

            // Always reselect the All Points item
            var allPointsItem = Items.FirstOrDefault(i => i.IsAllPoints);
            if (allPointsItem != null)
                SelectedItem = allPointsItem;
        }

        [RelayCommand]
        private void DeleteItem(ClipManagerItemViewModel currentItem)
        {
            if (currentItem == null)
                return;

            // Delegate the actual delete to the owner of the clip state.
            currentItem.DeleteAction?.Invoke();

            // Remove from list
            Items.Remove(currentItem);

            // Always reselect All Points after a delete
            var allPointsItem = Items.FirstOrDefault(i => i.IsAllPoints);
            // Without an All Points row, the selection and mode are left unchanged.
            if (allPointsItem == null)
                return;

            // Leaving multi mode snapshots the clip states first. The All Points selection below
            // then updates IsActive and IsAllPointsActive under single-mode rules.
            if (IsMultiSelectionMode)
                IsMultiSelectionMode = false;

            SelectedItem = allPointsItem;
        }

        // ------------------------------------------------------
        // Internal: set items from orchestrator and choose initial selection
        // ------------------------------------------------------
        public void SetItems(IEnumerable<ClipManagerItemViewModel> items)
        {
            Items.Clear();
            foreach (var item in items)
                Items.Add(item);

            if (IsMultiSelectionMode)
            {
                // Multi-selection mode:
                // Active pool is determined by the items' IsActive flags (upper subsystem).
                // Best UX: remove All Points from the active visual pool without marking its saved state.
                var allPointsItem = Items.FirstOrDefault(i => i.IsAllPoints);
                if (allPointsItem != null)
                    allPointsItem.IsActive = false;

                IsAllPointsActive = false;

                // Do not re-select/force anything here.
                return;
            }

            // Single-selection mode:
            // Try to preserve the current item
            var current = Items.FirstOrDefault(i => i.IsActive)
                          ?? Items.FirstOrDefault(i => i.IsAllPoints);

            // If SelectedItem is already the item we want to highlight,
            // OnSelectedItemChanged won't run, so we must force visual state here.
            if (ReferenceEquals(SelectedItem, current))
            {
                foreach (var i in Items)
                    i.IsActive = ReferenceEquals(i, current);
            }
            else
            {
                SelectedItem = current;
            }
        }

        // ------------------------------------------------------
        // Properties: Items, selection, editing flags
        // ------------------------------------------------------
        [ObservableProperty] private ObservableCollection<ClipManagerItemViewModel> _items;

        [ObservableProperty] private ClipManagerItemViewModel _selectedItem;

        [ObservableProperty] private string _newClipName;

        [ObservableProperty] private bool _isMultiSelectionMode;

        [ObservableProperty] private bool _canSaveCurrent;
        
        [ObservableProperty] private bool _isAllPointsActive;

        /// <summary>
        /// Keyed by item instance. Items replaced through SetItems have no saved state and keep
        /// their own IsActive.
        /// </summary>
        private Dictionary<ClipManagerItemViewModel, bool> _savedMultiSelectionStates;
        
        partial void OnSelectedItemChanged(ClipManagerItemViewModel value)
        {
            // Captured so corrections are posted to run after the current change finishes instead
            // of re-entering this handler. Without a context, nothing is restored.
            var dispatcher = SynchronizationContext.Current;

            if (CanSaveCurrent)
            {
                // Do not allow changing away from the current editable item if its valid
                var activeItem = Items.FirstOrDefault(i => i.IsActive);
                if (!ReferenceEquals(value, activeItem) && activeItem != null)
                {
                    dispatcher?.Post(_ => SelectedItem = activeItem, null);
                }
                // The IsActive sync below is skipped too, so the editable item stays active.
                return;
            }

            if (value == null && !IsMultiSelectionMode)
            {
                // Single mode: if selection is cleared, restore the active one
                var activeItem = Items.FirstOrDefault(i => i.IsActive);
                if (activeItem != null)
                {
                    dispatcher?.Post(_ =>
                    {
                        // Checked again because another selection may have been made before the
                        // post runs.
                        if (SelectedItem == null)
                            SelectedItem = activeItem;
                    }, null);
                }
            }
            else if (!IsMultiSelectionMode && value != null)
            {
                // Single mode: keep IsActive in sync with selection
                foreach (var i in Items)
                    i.IsActive = ReferenceEquals(i, value);
                
                IsAllPointsActive = value.IsAllPoints;
            }
        }

        partial void OnNewClipNameChanged(string value)
        {
            _saveCurrentCommand?.NotifyCanExecuteChanged();
        }

        // Enter / leave multi-selection mode
        partial void OnIsMultiSelectionModeChanged(bool value)
        {
            if (value)
            {
                // Enter multi-select: restore per-item IsActive from saved multi states.
                // Do NOT touch SelectedItem here, only adjust checkboxes.
                foreach (var item in Items)
                {
                    if (item.IsAllPoints)
                    {
                        item.IsActive = false;
                        continue;
                    }

                    // Clips without a snapshot keep their current IsActive.
                    if (_savedMultiSelectionStates.TryGetValue(item, out var savedState))
                    {
                        item.IsActive = savedState;
                    }
                }
                
                IsAllPointsActive = false;
            }
            else
            {
                // Leave multi-select: clear saved state
                _savedMultiSelectionStates.Clear();

                // Snapshot the current clips' selected states so we can restore them in multi mode
                foreach (var item in Items)
                {
                    // All Points is never snapshotted, since it is always inactive in multi mode.
                    if (!item.IsAllPoints)
                        _savedMultiSelectionStates[item] = item.IsActive;
                }

                // Restore single-selection state for the remembered item:
                // Find the first selected one; if none, use All Points
                var current = SelectedItem;
                // A selected item that is not active does not count as the current one.
                if (current == null || !current.IsActive)
                    current = Items.FirstOrDefault(i => i.IsActive) ?? Items.FirstOrDefault(i => i.IsAllPoints);
                
                // Assigning the same item would not raise OnSelectedItemChanged, so the else
                // branch syncs the visual state directly.
                if (!ReferenceEquals(SelectedItem, current))
                {
                    SelectedItem = current;
                }
                else
                {
                    foreach (var i in Items)
                        i.IsActive = ReferenceEquals(i, current);
                    IsAllPointsActive = current?.IsAllPoints ?? false;
                }
            }
        }
        
        partial void OnCanSaveCurrentChanged(bool value)
        {
            _saveCurrentCommand?.NotifyCanExecuteChanged();
        }
        
        partial void OnIsAllPointsActiveChanged(bool value)
        {
            // Only the custom clip can be saved -> changing this must disable
            _saveCurrentCommand?.NotifyCanExecuteChanged();
        }
        
        private IRelayCommand _saveCurrentCommand;
    }
}
