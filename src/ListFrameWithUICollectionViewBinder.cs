/*
 * Connects a list frame to a UICollectionView and serves as the frame's scroll manager. Bind
 * installs a source adapter, either the default one or one built by the frame's provider. It then
 * follows the frame's DataSource and that collection's change events, and registers itself through
 * ExtendBy. A DataSource property change moves the collection subscription to the new source and
 * reloads through the adapter's Refresh. Item-level changes go to the adapter's
 * HandleCollectionChanged. Scroll queries turn flat item indexes into index paths through the
 * adapter. Unbind disposes the source and drops both subscriptions.
 */
using System;
using CoreGraphics;
using EnCore;
using Foundation;
using System.Linq;
using System.Collections.Specialized;
using UIKit;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EnCore
{

	/// <summary>
	/// Allows to extend <see cref="IListFrame"/> by <see cref="IScrollManager"/>.
	/// </summary>
	public class ListFrameWithUICollectionViewBinder : BindingController<UICollectionView, IListFrame>, IScrollManager
	{
		private INotifyCollectionChanged _lastDataSource;
		private volatile bool _refreshScheduled;
		private UICollectionViewSourceAdapter? _adapter;


		/// <inheritdoc/>
		protected override void Bind() {
			var scrollViewSourceProvider = Frame.As<ICollectionViewSourceProvider>();

			if (scrollViewSourceProvider == null)
				View.Source = _adapter = new UICollectionViewSourceAdapter(Frame, View);
			else
				_adapter = (View.Source = scrollViewSourceProvider.CreateSource(Frame, View)) as UICollectionViewSourceAdapter;

			SubscribeOnDataSourceCollectionChanged();

			Frame.PropertyChanged += OnFramePropertyChanged;
			Frame.ExtendBy<IScrollManager>(this);

			// This subscribes a second time right after the call above; the unsubscribe at the
			// start of SubscribeOnDataSourceCollectionChanged keeps the handler attached only
			// once.
			OnDataSourceChanged();
		}

		/// <inheritdoc/>
		protected override void Unbind() {
			(View.Source as IDisposable)?.Dispose();
			View.Source = null;

			if (_lastDataSource != null) {
				_lastDataSource.CollectionChanged -= OnDataSourceCollectionChanged;
				_lastDataSource = null;
			}

			Frame.PropertyChanged -= OnFramePropertyChanged;

			base.Unbind();
		}

		private void OnFramePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args) {
			if (args.PropertyName == nameof(IDataSourceProvider.DataSource))
				OnDataSourceChanged();
		}

		private void SubscribeOnDataSourceCollectionChanged() {
			// Detaching from the previous collection first means only the current DataSource
			// reports item changes. A DataSource that does not implement INotifyCollectionChanged
			// leaves _lastDataSource null and unsubscribed.
			if (_lastDataSource != null) {
				_lastDataSource.CollectionChanged -= OnDataSourceCollectionChanged;
			}

			_lastDataSource = Frame.DataSource as INotifyCollectionChanged;

			if (_lastDataSource == null) {
				return;
			}

			_lastDataSource.CollectionChanged += OnDataSourceCollectionChanged;
		}

		private void OnDataSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) {
			_adapter?.HandleCollectionChanged(args);
		}

		private void OnDataSourceChanged() {
			SubscribeOnDataSourceCollectionChanged();
			ReloadViewData();
		}

		private void ReloadViewData() {
			_refreshScheduled = false;

			if (View == null)
				return;

			// Reads the adapter from View.Source rather than _adapter. A source of another type
			// leaves nothing to refresh.
			var adapter = View.Source as UICollectionViewSourceAdapter;

			if (adapter == null)
				return;

			adapter.Refresh();
		}

		/// <summary>
		/// Each position is set on both axes, e.g. Top becomes Top | Left, so one value serves
		/// vertical and horizontal layouts.
		/// </summary>
		private UICollectionViewScrollPosition Convert(ScrollPosition position) {
			switch (position) {
				case ScrollPosition.None: return UICollectionViewScrollPosition.None;
				case ScrollPosition.CenteredVertically: return UICollectionViewScrollPosition.CenteredVertically | UICollectionViewScrollPosition.CenteredHorizontally;
				case ScrollPosition.Bottom: return UICollectionViewScrollPosition.Bottom | UICollectionViewScrollPosition.Right;
				case ScrollPosition.Top: return UICollectionViewScrollPosition.Top | UICollectionViewScrollPosition.Left;
				default: return UICollectionViewScrollPosition.None;
			}
		}

		void IScrollManager.ScrollToItem(object item, ScrollPosition position, bool animated) {
			if (_adapter == null)
				return;

			// Frame.IndexOf gives the flat index; -1 means the item is not in the list, and
			// nothing scrolls.
			var index = Frame.IndexOf(item);

			if (index == -1) {
				return;
			}

			View.ScrollToItem(_adapter.GetIndexPathForItemIndex(index), Convert(position), animated);
		}

		void IScrollManager.ScrollToItem(int index, ScrollPosition position, bool animated) {
			if (_adapter == null)
				return;

			View.ScrollToItem(_adapter.GetIndexPathForItemIndex(index), Convert(position), animated);
		}

		bool IScrollManager.IsItemVisible(object item) {
			var adapter = _adapter;

			if (adapter == null)
				return false;

			var itemIndex = Frame.IndexOf(item);

			if (itemIndex == -1) {
				return false;
			}

			// Visible paths are matched by value through Compare, where 0 means the same section
			// and row.
			var indexPath = adapter.GetIndexPathForItemIndex(itemIndex);

			foreach (var index in View.IndexPathsForVisibleItems) {
				if (index.Compare(indexPath) == 0) {
					return true;
				}
			}

			return false;
		}

		bool IScrollManager.IsScrolledToEnd() {
			var contentSize = View.ContentSize;
			// At the end once the bottom edge of the visible area, less the bottom inset, reaches
			// the content height, as in the adapter's Scrolled.
			return View.ContentOffset.Y + View.Bounds.Height - View.ContentInset.Bottom >= contentSize.Height;
		}

		bool IScrollManager.IsScrolledToStart() {
			// True only when the offset is exactly (0, 0) on both axes.
			return View.ContentOffset == new CGPoint(0, 0);
		}

		object[] IScrollManager.GetVisibleItems() {
			var adapter = _adapter;

			if (adapter == null)
				return new object[] { };

			return View.IndexPathsForVisibleItems.Select(x => adapter.GetItemAtIndex(x)).ToArray();
		}

		void IScrollManager.ScrollToOffsetAnimated(int offset, float duration) {
			View.SetContentOffset(new CGPoint(0, offset), animated: true);
		}

		float IScrollManager.ScrollOffset {
			get { return (float)View.ContentOffset.Y; }
			set { View.ContentOffset = new CGPoint(0, value); }
		}

		float IScrollManager.MaxScrollOffset {
			// For example, content 1200 tall in an 800-point view gives 400; content shorter than
			// the view gives a negative value.
			get { return (float)(View.ContentSize.Height - View.Bounds.Height); }
		}
	}
}
