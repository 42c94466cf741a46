/*
 * Keeps the Order value of the current folder's point clouds and subfolders in step with the view
 * model's search term, so that names containing the term earlier get a higher value. The
 * controller listens to the view model for SortTerm and CurrentFolder changes, and to the current
 * folder for replacement of its Items or Children collections. In each case it hands the
 * collections to two CollectionSorter instances. Each sorter watches its collection, scores added
 * items and resets removed ones to zero. Dispose detaches every handler and resets the orders.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace UIComponents
{
    internal partial class MainWindowVMSortController : IDisposable
    {
        /// <summary>
        /// The sorters must exist before RewireFolderEvents runs, because that method calls
        /// SetCollection on both of them.
        /// </summary>
        public MainWindowVMSortController(MainWindowViewModel mv)
        {
            _mv = mv;
            _mv.PropertyChanged += OnViewModelPropertyChanged;
            _pcSorter = new CollectionSorter<PointCloudModel>(_mv);
            _folderSorter = new CollectionSorter<ProjectFolderModel>(_mv);
            RewireFolderEvents();
        }

        private MainWindowViewModel _mv;
        private ProjectFolderModel _folder;
        private CollectionSorter<PointCloudModel> _pcSorter;
        private CollectionSorter<ProjectFolderModel> _folderSorter;

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two property names matter; any other view-model change is ignored.
            if (e.PropertyName == nameof(MainWindowViewModel.SortTerm)) OnSortTermChanged();
            else if (e.PropertyName == nameof(MainWindowViewModel.CurrentFolder)) OnCurrentFolderChanged();
        }

        private void OnSortTermChanged()
        {
            this._pcSorter.ResortItems();
            this._folderSorter.ResortItems();
        }

        /// <summary>
        /// Rewiring resets the old collections to Order 0 but does not score the new ones, so this
        /// explicit resort is what gives the new folder's items their values.
        /// </summary>
        private void OnCurrentFolderChanged()
        {
            RewireFolderEvents();
            this._pcSorter.ResortItems();
            this._folderSorter.ResortItems();
        }

        private void OnFolderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the sorter for the collection that was swapped is re-pointed; SetCollection
            // resets the old collection's orders and subscribes to the new one.
            if (e.PropertyName == nameof(ProjectFolderModel.Items)) this._pcSorter.SetCollection(this._mv.CurrentFolder?.Items);
            if (e.PropertyName == nameof(ProjectFolderModel.Children)) this._folderSorter.SetCollection(this._mv.CurrentFolder?.Children);
        }

        private void RewireFolderEvents()
        {
            // The handler is detached from the previous folder first, so a folder that is no
            // longer current stops driving the sorters; the null checks cover having no current
            // folder.
            if (this._folder != null) this._folder.PropertyChanged -= OnFolderPropertyChanged;
            this._folder = this._mv.CurrentFolder;
            if (this._folder != null) this._folder.PropertyChanged += OnFolderPropertyChanged;
            this._pcSorter.SetCollection(this._mv.CurrentFolder?.Items);
            this._folderSorter.SetCollection(this._mv.CurrentFolder?.Children);
        }

        public void Dispose()
        {
            if (this._mv != null) this._mv.PropertyChanged -= OnViewModelPropertyChanged;
            this._pcSorter.Dispose();
            this._folderSorter.Dispose();
            if (this._folder != null) this._folder.PropertyChanged -= OnFolderPropertyChanged;
        }

        private partial class CollectionSorter<T> : IDisposable where T : ISortableByName
        {
            /// <summary>
            /// The view model is kept only to read SortTerm at scoring time; the collection is
            /// supplied later through SetCollection.
            /// </summary>
            public CollectionSorter(MainWindowViewModel mv)
            {
                this._mv = mv;
            }

            private MainWindowViewModel _mv;
            private ObservableCollection<T> _items;

            /// <summary>
            /// Before switching, the old collection is unsubscribed and its items are reset to
            /// Order 0, so nothing left behind keeps a score. Passing null only detaches.
            /// </summary>
            public void SetCollection(ObservableCollection<T> newValue)
            {
                if (this._items != null)
                {
                    this._items.CollectionChanged -= OnItemsChanged;
                    ResetItems(this._items);
                }
                this._items = newValue;
                if (this._items != null) this._items.CollectionChanged += OnItemsChanged;
            }

            /// <summary>
            /// A Replace supplies both lists, so new items are scored and old ones reset. Clear
            /// raises a Reset that carries neither list, so nothing changes for it.
            /// </summary>
            private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                if (e.NewItems != null && e.NewItems.Count > 0)
                    ResortItems(e.NewItems.Cast<T>());
                if (e.OldItems != null && e.OldItems.Count > 0)
                    ResetItems(e.OldItems.Cast<T>());
            }

            public void ResortItems()
            {
                if (this._items != null) ResortItems(this._items);
            }

            private void ResortItems(IEnumerable<T> items)
            {
                // If the term is blank or whitespace, every item goes back to 0; otherwise each
                // item is scored by ComputeOrder.
                if (string.IsNullOrWhiteSpace(this._mv.SortTerm)) ResetItems(items);
                else
                    foreach (ISortableByName c in items)
                        c.Order = this.ComputeOrder(c.Name);
            }

            public void ResetItems(IEnumerable<T> items)
            {
                foreach (ISortableByName c in items) c.Order = 0;
            }

            private int ComputeOrder(string name)
            {
                // The match is ordinal and ignores case. For example, "lid" in "Solid" is found at
                // index 2, giving 20 - 2 = 18. A match at index 0 gives 20, a match at index 20 or
                // later gives 0, and no match gives -1, which ranks below matches and unscored
                // items.
                int i = name.IndexOf(_mv.SortTerm, StringComparison.OrdinalIgnoreCase);
                if (i == -1) return -1;
                else return Math.Max(0, 20 - i);
            }

            public void Dispose()
            {
                // Orders are reset while still subscribed; the reset only touches item properties
                // and raises no collection change.
                if (_items != null)
                {
                    ResetItems(_items);
                    _items.CollectionChanged -= OnItemsChanged;
                }
            }
        }
    }
}
