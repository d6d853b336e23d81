/*
 * Feeds a UICollectionView from a list frame by grouping the frame's items into sections by
 * category, in first-seen order. The section list and a category map hold the same Section
 * objects, and a null category is keyed as "NULL". Cells and supplementary views are dequeued or
 * made by the view factory, then bound to items through FrameBinder. Selection updates the frame's
 * list of selected flat indexes, and scrolling to the bottom requests the next page. Collection
 * changes are applied item by item inside a batch update, or by a full Refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using CoreGraphics;
using EnCore;
using Foundation;
using UIKit;

namespace EnCore
{

	public class UICollectionViewSourceAdapter : UICollectionViewSource
	{
		private IListFrame? _frame;
		private List<Section>? _sections;
		/// <summary>
		/// Maps each category to its section, with null keyed as "NULL". It shares its Section
		/// objects with _sections, so a changed item's section can be found by category.
		/// </summary>
		private readonly Dictionary<string, Section> _sectionsByCategories = new Dictionary<string, Section>();

		/// <summary>
		/// Indicates that collection view performing infinite scrolling by
		/// calling <see cref="VirtuallyScrollableFrame.RequestNextPage"/>.
		/// </summary>
		public bool LoadingNextPage { get; private set; }

		/// <summary>
		/// Set together with LoadingNextPage while a page request is outstanding, and cleared by
		/// the same completion.
		/// </summary>
		public bool ForceScrollDown { get; private set; }

		public UICollectionView CollectionView { get; }

		/// <summary>
		/// Being raised by <see cref="Scrolled"/> callback.
		/// </summary>
		public event Action? WasScrolled;

		/// <inheritdoc/>
		public override void ItemDeselected(UICollectionView collectionView, NSIndexPath indexPath) {
			var index = GetItemIndex(indexPath);
			// Filters the deselected flat index out of the selection and assigns the result back
			// as a new array.
			_frame.SelectedItemsIndexes = _frame.SelectedItemsIndexes.Where(x => x != index).ToArray();
		}

		/// <inheritdoc/>
		public override void ItemSelected(UICollectionView collectionView, NSIndexPath indexPath) {
			var index = GetItemIndex(indexPath);
			// The index is added only if missing, so selecting again leaves no duplicates; the
			// click is then reported with the item.
			if (!_frame.SelectedItemsIndexes.Contains(index))
				_frame.SelectedItemsIndexes = _frame.SelectedItemsIndexes.AppendItem(index).ToArray();
			_frame.ItemClick(_frame.GetItemAtIndex(index));
		}

		/// <inheritdoc/>
		public override bool ShouldDeselectItem(UICollectionView collectionView, NSIndexPath indexPath) {
			// A cell of another type, or none, as for a row not on screen, allows the action.
			if (collectionView.CellForItem(indexPath) is not ManagedCollectionViewCell managedCell)
				return true;

			return managedCell.ShouldDeselect();
		}

		/// <inheritdoc/>
		public override bool ShouldHighlightItem(UICollectionView collectionView, NSIndexPath indexPath) {
			if (collectionView.CellForItem(indexPath) is not ManagedCollectionViewCell managedCell)
				return true;

			return managedCell.ShouldHighlight();
		}

		/// <inheritdoc/>
		public override bool ShouldSelectItem(UICollectionView collectionView, NSIndexPath indexPath) {
			if (collectionView.CellForItem(indexPath) is not ManagedCollectionViewCell managedCell)
				return true;

			return managedCell.ShouldSelect();
		}

		/// <inheritdoc/>
		public override void Scrolled(UIScrollView scrollView) {
			WasScrolled?.Invoke();

			// Scrolled fires many times during a scroll; this keeps a second page request from
			// starting while one is outstanding.
			if (LoadingNextPage)
				return;

			var virtualScrollable = _frame.AsVirtuallyScrollable();

			if (virtualScrollable is not { Enabled: true })
				return;

			// This is the bottom of the visible area less the bottom inset. For example, offset
			// 600 + height 800 - inset 0 = 1400 reaches a content height of 1400, so a page is
			// requested.
			var offset       = scrollView.ContentOffset.Y + scrollView.Bounds.Height - scrollView.ContentInset.Bottom;
			var contentSize  = scrollView.ContentSize.Height;

			if (offset < contentSize)
				return;


			LoadingNextPage = true;
			ForceScrollDown = true;

			// Declared before it is assigned so the lambda can remove itself from NextPageLoaded,
			// leaving one handler per request. The flags reset whether or not new rows arrived.
			Action<bool> complete = null;

			complete = hasNewRows => {
				virtualScrollable.NextPageLoaded -= complete;
				ForceScrollDown = false;
				LoadingNextPage = false;
			};

			virtualScrollable.NextPageLoaded += complete;
			virtualScrollable.RequestNextPage();
		}

		/// <summary>
		/// Creates new instance of <see cref="UICollectionViewSourceAdapter"/>.
		/// </summary>
		public UICollectionViewSourceAdapter(IListFrame frame, UICollectionView collectionView) {
			_frame          = frame;
			CollectionView  = collectionView;
			_sections       = new List<Section>();

			CollectSections();
		}

		/// <summary>
		/// Recollect sections.
		/// </summary>
		public void Refresh() {
			// Both section stores are cleared together so they stay in step before regrouping.
			// ReloadData followed by LayoutIfNeeded makes the view lay out the new sections at
			// once.
			_sections.Clear();
			_sectionsByCategories.Clear();
			CollectSections();
			CollectionView.ReloadData();
			CollectionView.LayoutIfNeeded();
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);

			if (disposing) {
				_sections.Clear();
				_sectionsByCategories.Clear();
				_frame = null;
			}
		}

		public override nint NumberOfSections(UICollectionView collectionView) {
			return _sections.Count;
		}

		public override nint GetItemsCount(UICollectionView collectionView, nint section) {
			// UIKit's section number indexes _sections directly, which relies on NumberOfSections
			// reporting _sections.Count.
			return _sections[(int)section].Items.Count;
		}

		public override UICollectionViewCell GetCell(UICollectionView collectionView, NSIndexPath indexPath) {
			// The path resolves to the section's item, then to its flat index, and the item's type
			// names the reuse identifier.
			var index   = GetItemIndex(indexPath);
			var item    = _frame.GetItemAtIndex(index);
			var type    = GetItemType(item);

			var cell    = (UICollectionViewCell)collectionView.DequeueReusableCell(type, indexPath);

			if (cell == null) {
				cell = (UICollectionViewCell)ViewFactory.CreateView(type, "collectionviewcell");
			}

			// A reused cell may still be bound to its previous item, so it is unbound before it is
			// bound to the new one.
			if (FrameBinder.IsViewBinded(cell)) {
				FrameBinder.Unbind(cell);
			}

			BeforeCellBind(collectionView, cell, indexPath);

			// With selection off, taps and long presses come from recognizers instead. Adding them
			// only when the cell has none keeps a reused cell from gaining duplicates.
			if (collectionView.AllowsSelection == false && cell.GestureRecognizers == null) {
				cell.GestureRecognizers = new UIGestureRecognizer[] {
					new UITapGestureRecognizer(OnCellClicked),
					new UILongPressGestureRecognizer(OnCellLongClicked)
				};
			}

			// The cell is bound first; the position update after it gives the cell its place in
			// its section and in the whole list.
			FrameBinder.Bind(cell, item);

			(cell as IBindableCell)?.Update(GetItemPosition(indexPath), GetTablePosition(indexPath));

			return cell;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected virtual void BeforeCellBind(UICollectionView collectionView, UICollectionViewCell cell, NSIndexPath indexPath) {
		}

		private void CollectSections() {
			// Groups items in one pass, appending a section at each new category. For example,
			// categories A, B, A give section A with 2 items and section B with 1.
			for (var i = 0; i < _frame.ItemsCount; i++) {
				var item       = _frame.GetItemAtIndex(i);
				var category   = _frame.GetItemCategory(item);
				var section    = _sectionsByCategories.GetOrDefault(category ?? "NULL");

				if (section == null) {
					section         = new Section() { Index = _sections.Count, Category = category };
					_sections.Add(section);
					_sectionsByCategories[category ?? "NULL"] = section;
				}

				section.Items.Add(item);
			}
		}

		public override UICollectionReusableView GetViewForSupplementaryElement(UICollectionView collectionView, NSString elementKind, NSIndexPath indexPath) {
			var sections = _sections;
			if (sections.IsNullOrEmpty())
				return null;

			var sectionIndex = indexPath.Section;
			// A section index out of range gives null through ElementAtOrDefault instead of
			// throwing.
			var section = sections.ElementAtOrDefault(sectionIndex);
			if (section == null)
				return null;

			var sectionCategory = GetSectionCategory(sectionIndex);
			var categoryStyle   = _frame.GetCategoryStyle(sectionCategory);
			// The category style is both the reuse identifier and the factory key. Any element
			// kind other than the header key is bound as a footer.
			var view            = collectionView.DequeueReusableSupplementaryView(elementKind, categoryStyle, indexPath);

			if (view == null) {
				view = (UICollectionReusableView)ViewFactory.CreateView(categoryStyle, "collectionviewsupplementary");
			}

			(view as IBindableSupplementaryView<UICollectionView, UICollectionViewSource>)
			?.BindSection(collectionView, this, _frame.GetCategoryModel(section.Category), section.Index, elementKind.Equals(UICollectionElementKindSectionKey.Header) ? UICollectionElementKindSection.Header : UICollectionElementKindSection.Footer);

			return view;
		}

		protected int GetItemIndex(NSIndexPath indexPath) {
			// The flat index comes from looking up the section's item object in the frame, not
			// from counting rows.
			return _frame.IndexOf(_sections[indexPath.Section].Items[indexPath.Row]);
		}

		public NSIndexPath GetIndexPathForItemIndex(int index) {
			// With no sections, meaning one uncategorised group, the flat index is the row in
			// section 0. Otherwise the DataSource item at that index is found by reference across
			// the sections. NSIndexPath.Create(-1) is returned when it is absent.
			if (HaveSections == false) {
				return NSIndexPath.FromRowSection(index, 0);
			}

			var item = _frame.DataSource.Cast<object>().ElementAt(index);

			for (var i = 0; i < _sections.Count; i++) {
				var x = _sections[i];
				for (var j = 0; j < x.Items.Count; j++) {
					if (item == x.Items[j]) {
						return NSIndexPath.FromRowSection(j, i);
					}
				}
			}

			return NSIndexPath.Create(-1);
		}

		public object GetItemAtIndex(NSIndexPath indexPath) {
			return _sections[indexPath.Section].Items[indexPath.Row];
		}

		/// <summary>
		/// For example, in a section of 4 items, rows 0, 1, 2 and 3 give Top, Middle, Middle and
		/// Bottom; a lone item gives Single.
		/// </summary>
		public ItemPositionEnum GetItemPosition(NSIndexPath indexPath) {
			var section = _sections[indexPath.Section];

			if (section.Items.Count == 1) {
				return ItemPositionEnum.Single;
			}

			if (indexPath.Row == 0) {
				return ItemPositionEnum.Top;
			}

			if (indexPath.Row == section.Items.Count - 1) {
				return ItemPositionEnum.Bottom;
			}

			return ItemPositionEnum.Middle;
		}

		/// <summary>
		/// Works like GetItemPosition but across the whole list: Top only for row 0 of section 0,
		/// and Bottom only for the last row of the last section.
		/// </summary>
		public ItemPositionEnum GetTablePosition(NSIndexPath indexPath) {
			var section = _sections[indexPath.Section];

			if (section.Items.Count == 1 && _sections.Count == 1) {
				return ItemPositionEnum.Single;
			}

			if (indexPath.Row == 0 && indexPath.Section == 0) {
				return ItemPositionEnum.Top;
			}

			if (indexPath.Row == section.Items.Count - 1 && indexPath.Section == _sections.Count - 1) {
				return ItemPositionEnum.Bottom;
			}

			return ItemPositionEnum.Middle;
		}

		public string GetItemType(object item) {
			return _frame.GetItemType(item);
		}

		private void OnCellClicked(UITapGestureRecognizer recognizer) {
			// The frame bound to the tapped cell is passed as the clicked item.
			var frame = FrameBinder.GetBindedFrame(recognizer.View);
			_frame.ItemClick(frame);
		}

		private void OnCellLongClicked(UILongPressGestureRecognizer recognizer) {
			var frame = FrameBinder.GetBindedFrame(recognizer.View);
			_frame.ItemLongClick(frame);
		}

		public string GetSectionCategory(int section) {
			if (_sections.Count == 0) {
				return null;
			}

			return _sections[section].Category;
		}

		public bool HaveSections {
			get {
				if (_sections == null) return false;
				if (_sections.Count == 0) return false;
				// A single section counts as sections only when it has a category; one
				// null-category group is treated as a flat list.
				return _sections.Count > 1 || (_sections.Count == 1 && _sections[0].Category != null);
			}
		}

		public void HandleCollectionChanged(NotifyCollectionChangedEventArgs args) {
			// A Reset, or no sections yet, leaves nothing to update item by item, so everything is
			// rebuilt.
			if (args.Action == NotifyCollectionChangedAction.Reset || _sections.IsNullOrEmpty()) {
				Refresh();
				return;
			}


			// A rebuild waits until the batch has ended: UIKit takes no ReloadData inside it.
			var refresh = false;
			CollectionView.PerformBatchUpdates(() => {
				if (args.OldItems != null) {
					for (var i = 0; i < args.OldItems.Count; i++) {
						var item = args.OldItems[i];
						var categoriesToDelete = new List<string>();

						// Each removed item is looked up in every section. A section left empty is
						// deleted and the remaining indexes are recomputed. Its map key is removed
						// after the loop, because the map cannot change while it is being
						// enumerated.
						foreach (var x in _sectionsByCategories.Values) {
							if (x.Items.Contains(item)) {
								var index = x.Items.IndexOf(item);

								if (index != -1) {
									if (x.Items.Remove(item)) {
										CollectionView.DeleteItems(
											new NSIndexPath[]{
												NSIndexPath.FromRowSection(index, x.Index)
											}
										);

										if (x.Items.Count == 0) {
											_sections.Remove(x);
											_sections.Foreach(s => s.Index = _sections.IndexOf(s));
											// The key is the section's own category, which the
											// frame may report differently for the changed item.
											categoriesToDelete.Add(x.Category ?? "NULL");
											CollectionView.DeleteSections(NSIndexSet.FromIndex(x.Index));
										}
									}
								}
							}
						}

						foreach (var cat in categoriesToDelete) {
							_sectionsByCategories.Remove(cat);
						}

					}
				}

				if (args.NewItems != null) {
					for (var i = 0; i < args.NewItems.Count; i++) {
						var newIndex    = args.NewStartingIndex + i;
						var newItem     = args.NewItems[i];
						var category    = _frame.GetItemCategory(newItem);

						// An insert that falls inside the existing items with an unseen category
						// cannot be placed by appending a section. The batch therefore stops, and
						// a full Refresh runs after it.
						if (newIndex < _sections.Sum(x => x.Items.Count)) {
							if (_sectionsByCategories.ContainsKey(category ?? "NULL") == false) {
								refresh = true;
								return;
							}
						}

						// Otherwise an unseen category gets a new section appended at the end and
						// inserted in the view before its first item.
						var section = _sectionsByCategories.GetOrAdd(
							category ?? "NULL",
							c => {
								var newSection = new Section { Category = category, Index = _sections.Count };
								_sections.Add(newSection);
								CollectionView.InsertSections(NSIndexSet.FromIndex(newSection.Index));
								return newSection;
							});

						// Counted over the sections in their order; e.g. index 7 after sections holding
						// 3 and 2 items gives local row 2.
						var localIndex = newIndex - _sections.TakeWhile(x => x != section).Sum(x => x.Items.Count);
						section.Items.Insert(localIndex, newItem);
						CollectionView.InsertItems(
							new NSIndexPath[]{
									NSIndexPath.FromRowSection(localIndex, section.Index)
							}
						);
					}
				}
			}, null);

			if (refresh)
				Refresh();
		}

		/// <summary>
		/// Index mirrors the section's position in _sections and is recomputed when a section is
		/// removed.
		/// </summary>
		private class Section
		{
			public string Category;
			public int Index;
			public readonly List<object> Items = new List<object>();
		}

		private IViewFactory ViewFactory {
			// Resolved from the service locator on each access.
			get { return Service<IViewFactory>.GetInstance(); }
		}

	}
}
