/*
 * Binds an IListFrame to a UITableView so that the table shows the frame's items, mirrors its
 * SelectedItemsIndexes as row selection and can be scrolled through IScrollManager. Bind installs
 * a table source, subscribes to the frame's property changes and to the data source's collection
 * changes, syncs selection once, and then registers this binder on the frame as its
 * IScrollManager. When DataSource is replaced, the collection subscription moves to the new
 * source, the adapter refreshes and selection is reapplied. The fields _adapter and
 * _lastDataSource hold that shared state, and Unbind disposes the adapter and detaches both
 * subscriptions.
 */
using System;
using System.Linq;
using Foundation;
using ObjCRuntime;
using UIKit;
using EnCore.List;

namespace EnCore
{
    public class ListFrameWithUITableViewBinder : BindingController<UITableView, IListFrame>, IScrollManager
    {
        /// <summary>
        /// Binding happens only while the table has no source, so a table already driven by another
        /// source is left alone.
        /// </summary>
        protected override bool CanBind => View.Source == null;

        protected override void Bind()
        {
            var tableViewSourceProvider = Frame.As<ITableViewSourceProvider>();

            if (tableViewSourceProvider == null)
            {
                View.Source = _adapter = new UITableViewSourceAdapter(Frame, View);
            }
            else
            {
                // A provider may return a source that is not a UITableViewSourceAdapter; _adapter
                // is then null, so collection forwarding, Refresh and every scroll method that
                // checks _adapter do nothing.
                _adapter = (View.Source = tableViewSourceProvider.CreateSource(Frame, View)) as UITableViewSourceAdapter;
            }

            SubscribeOnDataSourceCollectionChanged();
            Frame.PropertyChanged += OnFramePropertyChanged;

            // Selection is synced here because rows for the current SelectedItemsIndexes must be
            // selected before any property change arrives.
            UpdateSelectedItemsIndexes();
            Frame.ExtendBy<IScrollManager>(this);
        }

        protected override void Unbind()
        {
            if (View.Source is UITableViewSourceAdapter listAdapter)
            {
                listAdapter.Dispose();
            }

            View.Source = null;

            // Detaching keeps a data source that outlives this binding from calling back into it.
            if (_lastDataSource != null)
            {
                _lastDataSource.CollectionChanged -= OnDataSourceCollectionChanged;
                _lastDataSource = null;
            }

            Frame.PropertyChanged -= OnFramePropertyChanged;

            base.Unbind();
        }

        private void OnFramePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IListFrame.DataSource))
            {
                OnDataSourceChanged();
            }
            if (args.PropertyName == nameof(IListFrame.SelectedItemsIndexes))
            {
                UpdateSelectedItemsIndexes();
            }
        }

        /// <summary>
        /// While _refreshScheduled is set, selection sync is skipped; ReloadViewData clears the
        /// flag before it calls back here.
        /// </summary>
        private void UpdateSelectedItemsIndexes ()
        {
            if (_refreshScheduled)
            {
                return;
            }

            if (!View.AllowsSelection)
            {
                return;
            }

            UpdateSingleRowSelection();
            UpdateMultipleRowsSelection();
        }

        /// <summary>
        /// In single-selection mode only the first entry of SelectedItemsIndexes counts. A null or
        /// empty array clears the table's selected row.
        /// </summary>
        private void UpdateSingleRowSelection ()
        {
            if (View.AllowsMultipleSelection)
            {
                return;
            }

            if (Frame.SelectedItemsIndexes == null
                || Frame.SelectedItemsIndexes.Length == 0)
            {
                if (View.IndexPathForSelectedRow != null)
                {
                    View.DeselectRow(View.IndexPathForSelectedRow, false);
                }
                return;
            }

            if (!(View.Source is UITableViewSourceAdapter adapter))
            {
                return;
            }

            // An index outside 0..ItemsCount-1 resets the frame to an empty selection and leaves
            // the table as it is. For example, [3] with ItemsCount 2 becomes [].
            if (Frame.SelectedItemsIndexes[0] < 0
                || Frame.SelectedItemsIndexes[0] >= Frame.ItemsCount)
            {
                Frame.SelectedItemsIndexes = new int [0];
                return;
            }

            var newIndexPath = adapter.GetIndexPathForItemIndex(Frame.SelectedItemsIndexes[0]);
            // The adapter can map an item index to no row; any current selection is then cleared.
            if (newIndexPath == null)
            {
                if (View.IndexPathForSelectedRow != null)
                {
                    View.DeselectRow(View.IndexPathForSelectedRow, false);
                }
                return;
            }

            // The old row is deselected only when it differs from the target, and the target is
            // then selected without scrolling.
            if (View.IndexPathForSelectedRow != null
                && !newIndexPath.Equals(View.IndexPathForSelectedRow))
            {
                View.DeselectRow(View.IndexPathForSelectedRow, false);
            }
            View.SelectRow(newIndexPath, false, UITableViewScrollPosition.None);
        }

        /// <summary>
        /// Applies only the difference between the table's selected rows and the frame's indexes.
        /// For example, if rows for items 1 and 2 are selected and the frame holds [2, 5], row 1 is
        /// deselected, row 2 is kept and row 5 is selected.
        /// </summary>
        private void UpdateMultipleRowsSelection()
        {
            if (!View.AllowsMultipleSelection)
            {
                return;
            }

            NSIndexPath[] selectedIndexPaths = View.IndexPathsForSelectedRows ?? new NSIndexPath[0];

            if (Frame.SelectedItemsIndexes == null
                || Frame.SelectedItemsIndexes.Length == 0)
            {
                foreach (NSIndexPath indexPath in selectedIndexPaths)
                {
                    View.DeselectRow(indexPath, false);
                }
                return;
            }

            var adapter = View.Source as UITableViewSourceAdapter;

            if (adapter == null)
            {
                return;
            }

            var newIndexPaths = new System.Collections.Generic.List<NSIndexPath>();
            for (int i = 0; i < Frame.SelectedItemsIndexes.Length; i++)
            {
                newIndexPaths.Add(adapter.GetIndexPathForItemIndex(Frame.SelectedItemsIndexes[i]));
            }

            for (int i = 0; i < selectedIndexPaths.Length; i++)
            {
                NSIndexPath indexPath = selectedIndexPaths[i];
                // Each matched path is removed from newIndexPaths, so what remains after this loop
                // is only the rows that still need selecting.
                NSIndexPath newIndexPath = newIndexPaths.FirstOrDefault(x => x.Equals(indexPath));
                if (newIndexPath == null)
                {
                    View.DeselectRow(indexPath, false);
                }// otherwise it's already selected
                else
                {
                    newIndexPaths.Remove (newIndexPath);
                }
            }

            foreach (NSIndexPath indexPath in newIndexPaths)
            {
                View.SelectRow(indexPath, false, UITableViewScrollPosition.None);
            }
        }

        System.Collections.Specialized.INotifyCollectionChanged _lastDataSource;

        /// <summary>
        /// The old subscription is removed first, so only one source forwards changes. A DataSource
        /// that does not implement INotifyCollectionChanged leaves _lastDataSource null, and no
        /// changes are forwarded.
        /// </summary>
        void SubscribeOnDataSourceCollectionChanged()
        {
            if (_lastDataSource != null)
            {
                _lastDataSource.CollectionChanged -= OnDataSourceCollectionChanged;
            }

            _lastDataSource = Frame.DataSource as System.Collections.Specialized.INotifyCollectionChanged;

            if (_lastDataSource == null)
            {
                return;
            }

            _lastDataSource.CollectionChanged += OnDataSourceCollectionChanged;
        }

        void OnDataSourceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            _adapter?.HandleCollectionChanged(args);
        }

        void OnDataSourceChanged()
        {
            SubscribeOnDataSourceCollectionChanged();
            ReloadViewData();
        }

        private volatile bool _refreshScheduled;

        /// <summary>
        /// The flag is cleared first so the UpdateSelectedItemsIndexes call at the end is not
        /// skipped, and the frame's selection is reapplied after the adapter's Refresh.
        /// </summary>
        private void ReloadViewData()
        {
            _refreshScheduled = false;
            if (View == null)
            {
                return;
            }

            if (_adapter == null)
            {
                return;
            }

            _adapter.Refresh();

            UpdateSelectedItemsIndexes();
        }

        private UITableViewSourceAdapter _adapter;

        /// <summary>
        /// Frame.IndexOf returning -1 means the item is not in the list, and nothing scrolls. The
        /// frame's ScrollPosition is cast to UITableViewScrollPosition by numeric value.
        /// </summary>
        void IScrollManager.ScrollToItem(object item, ScrollPosition position, bool animated)
        {
            if (_adapter == null)
            {
                return;
            }

            int index = Frame.IndexOf(item);
            if (index == -1)
            {
                return;
            }
            View.ScrollToRow(_adapter.GetIndexPathForItemIndex(index), (UITableViewScrollPosition)position, animated);
        }

        /// <summary>
        /// The index goes straight to the adapter for mapping, with no lookup in the frame.
        /// </summary>
        void IScrollManager.ScrollToItem(int index, ScrollPosition position, bool animated)
        {
            if (_adapter == null)
            {
                return;
            }

            View.ScrollToRow(_adapter.GetIndexPathForItemIndex(index), (UITableViewScrollPosition)position, animated);
        }

        /// <summary>
        /// The item is visible when its mapped path compares equal, with Compare returning 0, to
        /// any of the table's visible row paths.
        /// </summary>
        bool IScrollManager.IsItemVisible(object item)
        {
            UITableViewSourceAdapter adapter = _adapter;

            if (adapter == null)
            {
                return false;
            }

            int index = Frame.IndexOf (item);

            if (index == -1)
            {
                return false;
            }

            NSIndexPath indexInTable = adapter.GetIndexPathForItemIndex(index);
            NSIndexPath[] visibleRows = View.IndexPathsForVisibleRows;

            foreach (NSIndexPath visibleRow in visibleRows)
            {
                if (visibleRow.Compare(indexInTable) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        bool IScrollManager.IsScrolledToEnd()
        {
            var contentSize = View.ContentSize;
            // At the end once the bottom edge of the visible area reaches the content height, as in
            // the adapter's Scrolled.
            return View.ContentOffset.Y + View.Bounds.Height - View.ContentInset.Bottom >= contentSize.Height;
        }

        /// <summary>
        /// Only an exact offset of (0, 0) counts as the start, checked on both axes.
        /// </summary>
        bool IScrollManager.IsScrolledToStart()
        {
            return View.ContentOffset == new CoreGraphics.CGPoint(0f, 0f);
        }

        /// <summary>
        /// Each visible row path is mapped back to its item through the adapter, in the order the
        /// table reports them.
        /// </summary>
        object[] IScrollManager.GetVisibleItems()
        {
            UITableViewSourceAdapter adapter = _adapter;

            if (adapter == null)
            {
                return new object [0];
            }

            NSIndexPath [] visibleRows = View.IndexPathsForVisibleRows;
            return visibleRows.Select(x => adapter.GetItemAtIndex (x)).ToArray();
        }

        /// <summary>
        /// Scrolls vertically to the offset with UIKit's default animation and always resets the
        /// horizontal offset to 0.
        /// </summary>
        void IScrollManager.ScrollToOffsetAnimated(int offset, float duration)
        {
            View.SetContentOffset(new CoreGraphics.CGPoint(0f, offset), animated: true);
        }

        /// <summary>
        /// Only the vertical offset is exposed, and setting it also resets the horizontal offset to
        /// 0.
        /// </summary>
        float IScrollManager.ScrollOffset
        {
            get
            {
                return (float)View.ContentOffset.Y;
            }
            set
            {
                View.ContentOffset = new CoreGraphics.CGPoint(0f, value);
            }
        }

        /// <summary>
        /// Content height minus view height, with insets left out. For example, 1000 minus 600
        /// gives 400, and the result is negative when the content is shorter than the view.
        /// </summary>
        float IScrollManager.MaxScrollOffset => (float)(View.ContentSize.Height - View.Bounds.Height);
    }
}
