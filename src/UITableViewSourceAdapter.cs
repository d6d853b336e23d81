using System;
using System.Collections.Generic;
using System.Linq;
using UIKit;
using Foundation;
using System.Collections.Specialized;
using CoreGraphics;
using System.Runtime.CompilerServices;

namespace EnCore
{
    /// <summary>
    /// Define an adapter for UITableViewSource
    /// </summary>
    public class UITableViewSourceAdapter : UITableViewSource
    {
        /// <summary>
        /// I'm unable to find reference doc on how to set this properly
        /// </summary>
        public const string DEFAULT_IDENTIFIER = "default";

        #region Private Fields

        /// <summary>
        /// Describe a section of the table
        /// Contains a list of items
        /// </summary>
        protected class Section
        {
            public string Category;
            public int Index;
            public readonly List<object> Items = new List<object>();
        }

        /// <summary>
        /// All sections accessible by their category
        /// </summary>
        private readonly Dictionary<string, Section> _sectionsByCategories = new Dictionary<string, Section>();

        /// <summary>
        /// All sections
        /// </summary>
        private readonly List<Section> _sections = new List<Section>();

        /// <summary>
        /// The binded frame
        /// </summary>
        private IListFrame _frame;

        /// <summary>
        /// The binded table view
        /// </summary>
        private UITableView _tableView;

        /// <summary>
        /// Cached cells for computing cells height
        /// </summary>
        private readonly Dictionary<string, CellInfo> _cachedCellsForCalculations = new Dictionary<string, CellInfo>();

        /// <summary>
        /// Cached info for computing the height of footer and header
        /// </summary>
        private readonly Dictionary<string, HeaderFooterInfo> _cachedHeaderFooterViewsForCalculation = new Dictionary<string, HeaderFooterInfo>();

        /// <summary>
        /// The original table separator color
        /// </summary>
        private UIColor _separatorColor;
        
        /// <summary>
        /// Is <see cref="TableView"/> animating???
        /// </summary>
        public bool IsAnimating { get; private set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Define the animation used by the table when deleting row
        /// </summary>
        public static UITableViewRowAnimation DefaultRowDeleteAnimation { get; set; } = UITableViewRowAnimation.None;

        /// <summary>
        /// Define the animation used by the table when deleting sections
        /// </summary>
        public static UITableViewRowAnimation DefaultSectionDeleteAnimation { get; set; } = UITableViewRowAnimation.None;

        /// <summary>
        /// Define the animation used by the table when inserting rows
        /// </summary>
        public static UITableViewRowAnimation DefaultRowInsertAnimation { get; set; } = UITableViewRowAnimation.None;

        /// <summary>
        /// Define the animation used by the table when inserting sections
        /// </summary>
        public static UITableViewRowAnimation DefaultSectionInsertAnimation { get; set; } = UITableViewRowAnimation.None;

        /// <summary>
        /// When false, tableview do not animate selection, only triggers frame.ItemClick
        /// </summary>
        public virtual bool SelectionEnabled { get; set; }

        /// <summary>
        /// Return the binded table view
        /// </summary>
        public UITableView TableView => _tableView;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialiaze a new instance of the <see cref="UITableViewSourceAdapter"/> class
        /// </summary>
        public UITableViewSourceAdapter(IListFrame frame, UITableView tableView)
        {
            _frame = frame;
            _tableView = tableView;
            // The original separator color is captured before CollectSections may set it to clear,
            // so it can be restored once sections appear.
            _separatorColor = tableView.SeparatorColor;
            // Sections must exist before UIKit asks for counts, so they are built here rather than
            // lazily.
            CollectSections();
        }

        #endregion

        #region Event Implementation

        /// <summary>
        /// Called when user clicked on a cell
        /// </summary>
        private void OnCellClicked(UITapGestureRecognizer recognizer)
        {
            _frame.ItemClick(recognizer.View.GetBindedFrame());
        }

        /// <summary>
        /// Called when user long pressed on a cell
        /// </summary>
        private void OnCellLongClicked(UILongPressGestureRecognizer recognizer)
        {
            _frame.ItemLongClick(recognizer.View.GetBindedFrame());
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Refresh whole table using collected sections
        /// </summary>
        public void Refresh()
        {
            // Both section collections are cleared together because CollectSections fills them
            // side by side and assumes neither holds old sections.
            _sections.Clear();
            _sectionsByCategories.Clear();
            CollectSections();
            _tableView.ReloadData();
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Remove <see cref="TableView"/> EnCore Frame and Table View
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                _sections.Clear();
                _sectionsByCategories.Clear();
                _tableView.Source = null;
                _frame = null;
                _tableView = null;
            }
        }

        /// <summary>
        /// Return the height of the row associated with the given <paramref name="indexPath"/>
        /// </summary>
        public override nfloat GetHeightForRow(UITableView tableView, NSIndexPath indexPath)
        {
            // DequeueReusableCell can call back into this method; while the flag is set the
            // default row height is returned so no recursive measurement happens.
            if (_skipHeightCalculation)
                return tableView.RowHeight;

            object item = GetItemAtIndex(indexPath);
            string cellIdentifier = GetItemType(item);

            // Use cached cells for calculation
            IBindableCell cell;
            // One measuring cell is kept per cell identifier and reused for every item of that
            // type, so CalculateHeight must not rely on earlier binding state.
            if (!_cachedCellsForCalculations.TryGetValue(cellIdentifier, out CellInfo info))
            {
                // The flag is set only around the dequeue, which is the call that can re-enter the
                // height calculation.
                _skipHeightCalculation = true;
                UITableViewCell tableViewCell = tableView.DequeueReusableCell(cellIdentifier);
                _skipHeightCalculation = false;
                cell = tableViewCell as IBindableCell;
                _cachedCellsForCalculations[cellIdentifier] = new CellInfo { BindableCell = cell };
            }
            else
            {
                // Retrieve cell info item
                cell = info.BindableCell;
            }

            // If cell is not null, return cell height
            if (cell != null)
                return cell.CalculateHeight(item, tableView.Frame.Width);

            // Falls back to the table's fixed RowHeight when the dequeued cell does not implement
            // IBindableCell or none could be dequeued.
            return tableView.RowHeight;
        }

        /// <summary>
        /// Return a generated cell for the given index path
        /// </summary>
        public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
        {
            object item = GetItemAtIndex(indexPath);
            string cellIdentifier = GetItemType(item);
            
            // Try to reuse cell
            UITableViewCell cell = _tableView.DequeueReusableCell(cellIdentifier, indexPath);

            // Could not reuse cell, create new one
            if (cell == null)
                cell = (UITableViewCell)ViewFactory.CreateView(cellIdentifier, "tableviewcell");

            // Make sure cell is not bind, it case it is, unbind it
            if (cell.IsViewBinded())
                cell.Unbind();

            // Allow user to make his own stuff before binding
            BeforeCellBind(tableView, cell, indexPath);
            
            // Must add gesture if we have no selection mode and gestures are null
            if (!tableView.AllowsSelection && cell.GestureRecognizers == null)
            {
                // Taps are routed by gesture recognizers only when the table disallows selection,
                // since RowSelected is then never called; the null check keeps a reused cell from
                // getting a second pair.
                cell.GestureRecognizers = new UIGestureRecognizer[]
                {
                    new UITapGestureRecognizer(OnCellClicked),
                    new UILongPressGestureRecognizer(OnCellLongClicked)
                };
            }

            // Bind this !
            cell.Bind(item);

            // Update item position
            (cell as IBindableCell)?.Update(
                GetItemPosition(indexPath),
                GetTablePosition(indexPath)
            );

            return cell;
        }

        /// <summary>
        /// Called just before a cell is bind
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected virtual void BeforeCellBind(UITableView tableView, UITableViewCell cell, NSIndexPath indexPath) { }

        /// <summary>
        /// Return the view used as header for the section at <paramref name="section"/> index
        /// </summary>
        public override UIView GetViewForHeader(UITableView tableView, nint section)
        {
            // A single section with a null category counts as no sections, so a plain list gets no
            // header.
            if (!HaveSections) return null;

            // Avoid null exceptions for non existent sections
            List<Section> sections = _sections;
            if (sections.IsNullOrEmpty())
                return null;

            // Avoid index out of bound for sections
            Section sec = sections.ElementAtOrDefault((int)section);
            if (sec == null)
                return null;

            // Call protected abstract method to retrieve the view
            UIView view = GetOrCreateHeaderView(tableView, sec.Category, ConvertCategoryToHeaderReusableIdentifier(sec.Category));
            // Views that do not implement the bindable interface are returned as created, without
            // section data.
            if (!(view is IBindableSupplementaryView<UITableView, UITableViewSource> iSupplementaryView))
                return view;

            // Try customize returned view, if correct interface
            iSupplementaryView.BindSection(
                tableView,
                this,
                _frame.GetCategoryModel(sec.Category),
                sec.Index,
                UICollectionElementKindSection.Header
            );

            return view;
        }

        /// <summary>
        /// Return the view used as footer for the section at <paramref name="section"/> index
        /// </summary>
        public override UIView GetViewForFooter(UITableView tableView, nint section)
        {
            if (!HaveSections) return null;

            // Avoid null exceptions for non existent sections
            List<Section> sections = _sections;
            if (sections.IsNullOrEmpty())
                return null;

            // Avoid index out of bound for sections
            Section sec = sections.ElementAtOrDefault((int)section);
            if (sec == null)
                return null;

            // Call protected abstract method to retrieve the view
            UIView view = GetOrCreateFooterView(tableView, sec.Category, ConvertCategoryToFooterReusableIdentifier(sec.Category));
            // Views that do not implement the bindable interface are returned as created, without
            // section data.
            if (!(view is IBindableSupplementaryView<UITableView, UITableViewSource> iSupplementaryView))
                return view;

            // Try customize returned view, if correct interface
            iSupplementaryView.BindSection(
                tableView,
                this,
                _frame.GetCategoryModel(sec.Category),
                sec.Index,
                UICollectionElementKindSection.Footer
            );

            return view;
        }

        /// <summary>
        /// Called when given <paramref name="headerView"/> is displayed
        /// </summary>
        public override void WillDisplayHeaderView(UITableView tableView, UIView headerView, nint section)
        {
            (headerView as IBindableSupplementaryView<UITableView, UITableViewSource>)?.OnWillDisplay();
        }

        /// <summary>
        /// Called when given <paramref name="footerView"/> is displayed
        /// </summary>
        public override void WillDisplayFooterView(UITableView tableView, UIView footerView, nint section)
        {
            (footerView as IBindableSupplementaryView<UITableView, UITableViewSource>)?.OnWillDisplay();
        }

        /// <summary>
        /// Cache used when calculating headers height
        /// </summary>
        private class HeaderFooterInfo
        {
            public UIView View;
        }

        /// <summary>
        /// Cache used when calculating cells height
        /// </summary>
        private class CellInfo
        {
            public IBindableCell BindableCell;
        }

        /// <summary>
        /// Return the height of the section header at <paramref name="section"/> index
        /// </summary>
        public override nfloat GetHeightForHeader(UITableView tableView, nint section)
        {
            // Without real sections the header takes no space, matching GetViewForHeader returning
            // null.
            if (!HaveSections) return 0f;

            // Set while the measuring view is dequeued, which can re-enter this method.
            if (_skipHeightCalculation)
                return tableView.SectionHeaderHeight;

            string category = GetSectionCategory((int)section);
            if (category.IsNullOrEmpty())
                return 0f;

            string identifier = ConvertCategoryToHeaderReusableIdentifier(category);
            
            // Use cached views for sizing
            UIView view;
            IBindableSupplementaryView<UITableView, UITableViewSource> iSupplementaryView;
            // Headers and footers share this cache and both identifiers come from
            // GetCategoryStyle, so a category's header and footer share one measuring view.
            if (!_cachedHeaderFooterViewsForCalculation.TryGetValue(identifier, out HeaderFooterInfo info))
            {
                _skipHeightCalculation = true;
                view = GetOrCreateHeaderView(tableView, category, identifier);
                _skipHeightCalculation = false;
                iSupplementaryView = view as IBindableSupplementaryView<UITableView, UITableViewSource>;
                _cachedHeaderFooterViewsForCalculation[identifier] = new HeaderFooterInfo { View = view };
            }
            else
            {
                iSupplementaryView = info.View as IBindableSupplementaryView<UITableView, UITableViewSource>;
            }

            // Get height from bindable element if has been preloaded
            if (iSupplementaryView != null)
            {
                return iSupplementaryView.CalculateHeight(
                    tableView,
                    _frame.GetCategoryModel(category),
                    UICollectionElementKindSection.Header,
                    tableView.Frame.Width
                );
            }

            // Returned preloaded header view
            return tableView.SectionHeaderHeight;
        }

        /// <summary>
        /// Return the height of the section footer at <paramref name="section"/> index
        /// </summary>
        public override nfloat GetHeightForFooter(UITableView tableView, nint section)
        {
            // Without real sections the footer takes no space, matching GetViewForFooter returning
            // null.
            if (!HaveSections) return 0;

            if (_skipHeightCalculation)
                return tableView.SectionFooterHeight;

            string category = GetSectionCategory((int)section);
            if (category.IsNullOrEmpty())
                return 0f;

            string identifier = ConvertCategoryToFooterReusableIdentifier(category);

            // Use cached views for sizing
            UIView view;
            IBindableSupplementaryView<UITableView, UITableViewSource> iSupplementaryView;
            // Same cache as headers; a view first cached by the header is reused here for footer
            // sizing.
            if (!_cachedHeaderFooterViewsForCalculation.TryGetValue(identifier, out HeaderFooterInfo info))
            {
                _skipHeightCalculation = true;
                view = GetOrCreateFooterView(tableView, category, identifier);
                _skipHeightCalculation = false;
                iSupplementaryView = view as IBindableSupplementaryView<UITableView, UITableViewSource>;
                _cachedHeaderFooterViewsForCalculation[identifier] = new HeaderFooterInfo { View = view };
            }
            else
            {
                iSupplementaryView = info.View as IBindableSupplementaryView<UITableView, UITableViewSource>;
            }

            // Get height from bindable element if has been preloaded
            if(iSupplementaryView != null)
            {
                return iSupplementaryView.CalculateHeight(
                    tableView,
                    _frame.GetCategoryModel(category),
                    UICollectionElementKindSection.Footer,
                    tableView.Frame.Width
                );
            }

            // Returned preloaded footer view
            return tableView.SectionFooterHeight;
        }
        
        /// <summary>
        /// Return the view used as header for the given categorie and identifier
        /// </summary>
        protected virtual UIView GetOrCreateHeaderView(UITableView tableView, string cat, string style)
        {
            UIView view = tableView.DequeueReusableHeaderFooterView(style);
            if(view == null) 
                view = (UIView)ViewFactory.CreateView(style, "header");
            return view;
        }

        /// <summary>
        /// Return the view used as footer for the given categorie and identifier
        /// </summary>
        protected virtual UIView GetOrCreateFooterView(UITableView tableView, string cat, string style)
        {
            UIView view = tableView.DequeueReusableHeaderFooterView(style);
            if (view == null)
                view = (UIView)ViewFactory.CreateView(style, "footer");
            return view;
        }

        /// <summary>
        /// Return the header reusable identifier for the given <paramref name="category"/>
        /// </summary>
        protected virtual string ConvertCategoryToHeaderReusableIdentifier(string category)
        {
            return _frame.GetCategoryStyle(category);
        }
        
        /// <summary>
        /// Return the footer reusable identifier for the given <paramref name="category"/>
        /// </summary>
        protected virtual string ConvertCategoryToFooterReusableIdentifier(string category)
        {
            // May have trouble with iOS > heaser and footer view style with this code !
            return _frame.GetCategoryStyle(category);
        }

        /// <summary>
        /// Return the number of sections
        /// </summary>
        public override nint NumberOfSections(UITableView tableView)
        {
            return _sections.Count;
        }

        /// <summary>
        /// Return the total number of rows in the given section <paramref name="section"/>
        /// </summary>
        public override nint RowsInSection(UITableView tableview, nint section)
        {
            // Section index comes from UIKit and must be within the section count returned above.
            return _sections[(int)section].Items.Count;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Collect sections from frame datasource
        /// </summary>
        private void CollectSections()
        {
            // Handle null sections (with default nil value, a section whose key is null) 
            // -> this should never happen !

            // Collect sections
            for (int i = 0; i < _frame.ItemsCount; i++)
            {
                object item = _frame.GetItemAtIndex(i);

                // Must return non null categories for default source !
                string category = _frame.GetItemCategory(item);

                // Grab or create section
                Section sec = _sectionsByCategories.GetOrDefault(category ?? "NULL");
                // A null category is stored under the key "NULL", so it shares a section with any
                // category literally named "NULL".
                if (sec == null)
                {
                    // Create new section
                    sec = new Section { Index = _sections.Count, Category = category };

                    // Add section !
                    _sections.Add(sec);
                    _sectionsByCategories[category ?? "NULL"] = sec;
                }

                // Add item to section
                sec.Items.Add(item);
            }

            // Ensure separator color is clear when no sections are visible in table
            if (_tableView.SeparatorStyle != UITableViewCellSeparatorStyle.None)
            {
                // With no sections the separators are made clear so an empty table shows no lines;
                // the return skips restoring the original color.
                if(_sections.Count == 0)
                {
                    _tableView.SeparatorColor = UIColor.Clear;
                    return;
                }
                _tableView.SeparatorColor = _separatorColor;
            }
        }

        /// <summary>
        /// Return the flat index of the given index path
        /// </summary>
        public int GetItemIndex(NSIndexPath indexPath)
        {
            if(!HaveSections)
                return indexPath.Row;
            // Flat index is looked up in the frame, so when an item appears twice the first
            // occurrence is returned.
            return _frame.IndexOf(_sections[indexPath.Section].Items[indexPath.Row]);
        }

        /// <summary>
        /// Return the index path of the given item index
        /// </summary>
        public NSIndexPath GetIndexPathForItemIndex(int index)
        {
            // Without real sections, the flat index equals the row of section 0.
            if (!HaveSections)
                return NSIndexPath.FromRowSection(index, 0);

            // That's bad
            object item = _frame.DataSource.Cast<object>().ElementAt(index);

            for (int s = 0; s < _sections.Count; s++)
            {
                Section sec = _sections[s];
                for (int i = 0; i < sec.Items.Count; i++)
                {
                    // Items are matched by reference, so value-equal but distinct objects are not
                    // found.
                    if (item == sec.Items[i])
                        return NSIndexPath.FromRowSection(i, s);
                }
            }

            // An index path holding only -1 signals an item that is in no section.
            return NSIndexPath.Create(new int[] { -1 });
        }

        /// <summary>
        /// Return the item located at the given index
        /// </summary>
        public object GetItemAtIndex(NSIndexPath indexPath)
        {
            return _sections[indexPath.Section].Items[indexPath.Row];
        }

        /// <summary>
        /// Return the item located at the given index
        /// </summary>
        public object GetItemAtIndex(int index)
        {
            return _frame.GetItemAtIndex(index);
        }

        /// <summary>
        /// Return the category section at the given <paramref name="section"/>
        /// </summary>
        public string GetSectionCategory(int section)
        {
            if (_sections.Count == 0)
                return null;
            // Throws when the section is out of range while sections exist; only an empty list
            // yields null.
            return _sections[section].Category;
        }

        /// <summary>
        /// Return <c>true</c> when the table have some sections to deal with
        /// </summary>
        public bool HaveSections
        {
            get
            {
                // Internal sections list can not be null
                if (_sections == null)
                    return false;

                // No sections = no sections !
                if (_sections.Count == 0)
                    return false;

                // More than 1 sections, category is always !null
                if (_sections.Count > 1)
                    return true;

                // One section, return true if category !null...
                if (_sections.Count == 1 && _sections[0].Category != null)
                    return true;

                // Defaults should return false
                return false;
            }
        }

        /// <summary>
        /// Update table content when items collection have changed
        /// </summary>
        public void HandleCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // On reset, just refresh
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                // A reset gives no item lists, so the whole table is rebuilt.
                Refresh();
                return;
            }

            // Remove old items
            if (args.OldItems != null)
            {
                for (int i = 0; i < args.OldItems.Count; i++)
                {
                    object item = args.OldItems[i];

                    // Find item associated with its category
                    List<string> categoriesToRemove = new List<string>();
                    // Every section is scanned for the item, not only the one for its category.
                    foreach (Section sec in _sectionsByCategories.Values)
                    {
                        // Does item exist in the given category section
                        if (sec.Items.Contains(item))
                        {
                            // Get item index
                            int secItemIndex = sec.Items.IndexOf(item);

                            // Index is -1 when not found
                            if (secItemIndex != -1)
                            {
                                // Remove it
                                if (sec.Items.Remove(item))
                                {
                                    // Update table
                                    _tableView.DeleteRows(new NSIndexPath[] { NSIndexPath.FromRowSection(secItemIndex, sec.Index) }, DefaultRowDeleteAnimation);

                                    // Is section now empty ?
                                    if (sec.Items.Count == 0)
                                    {
                                        // Remove section from table, and renumber the later ones
                                        _sections.Remove(sec);
                                        _sections.Foreach(s => s.Index = _sections.IndexOf(s));

                                        // Remove from sections dictionary
                                        categoriesToRemove.Add(sec.Category ?? "NULL");

                                        // Remove section from table
                                        _tableView.DeleteSections(NSIndexSet.FromIndex(sec.Index), DefaultSectionDeleteAnimation);
                                    }
                                }
                            }
                        }
                    }

                    // Remove empty sections (removed from the fronted)
                    foreach (string key in categoriesToRemove)
                    {
                        // Keys are removed after the loop because the dictionary cannot change
                        // while it is enumerated.
                        _sectionsByCategories.Remove(key);
                    }
                }
            }

            // Add news items
            if (args.NewItems != null)
            {
                for (int i = 0; i < args.NewItems.Count; i++)
                {
                    // Example: NewStartingIndex 5 with two new items gives flat indexes 5 and 6.
                    int flatIndex = args.NewStartingIndex + i;
                    object item = args.NewItems[i];
                    string category = _frame.GetItemCategory(item);

                    // Insert position is inside the existing items but its category is new,
                    // that means the array is not ordered by category
                    // We need to refresh the table !
                    if (flatIndex < _sections.Sum(x => x.Items.Count) 
                        && !_sectionsByCategories.ContainsKey(category ?? "NULL"))
                    {
                        Refresh();
                        return;
                    }

                    // Try fetching the section, may require us to create it!
                    Section sec = _sectionsByCategories.GetOrAdd(category ?? "NULL", c =>
                    {
                        // Create section 
                        Section s = new Section { Category = category, Index = _sections.Count };

                        // Add it to the collection
                        _sections.Add(s);

                        // Update section
                        _tableView.InsertSections(NSIndexSet.FromIndex(s.Index), DefaultSectionInsertAnimation);

                        return s;
                    });

                    // Now that we have a section, we need to find the local index
                    // Items before it are counted over the sections in their order
                    int localIndex = _sections
                        .TakeWhile(x => x != sec)
                        .Sum(x => x.Items.Count);

                    // Actual local index is global index minus the sum of item count in previous sections
                    localIndex = flatIndex - localIndex;

                    // Add item to the ordered list
                    sec.Items.Insert(localIndex, item);

                    // Update table
                    _tableView.InsertRows(new NSIndexPath[] { NSIndexPath.FromRowSection(localIndex, sec.Index) }, DefaultRowInsertAnimation);
                }
            }
        }
        
        /// <summary>
        /// Return the position of the item in the list
        /// </summary>
        public ItemPositionEnum GetItemPosition(NSIndexPath indexPath)
        {
            Section sec = _sections[indexPath.Section];

            // Single takes priority so a one-item section is never reported as First or Last.
            if (sec.Items.Count == 1)
                return ItemPositionEnum.Single;

            if (indexPath.Row == 0)
                return ItemPositionEnum.First;

            if (indexPath.Row == sec.Items.Count - 1)
                return ItemPositionEnum.Last;

            return ItemPositionEnum.Middle;
        }

        /// <summary>
        /// Return the position of the item in the table
        /// </summary>
        public ItemPositionEnum GetTablePosition(NSIndexPath indexPath)
        {
            Section sec = _sections[indexPath.Section];

            // Position across the whole table, so First is only row 0 of section 0 and Last only
            // the final row of the final section.
            if (sec.Items.Count == 1 && _sections.Count == 1)
                return ItemPositionEnum.Single;

            if (indexPath.Row == 0 && indexPath.Section == 0)
                return ItemPositionEnum.First;

            if (indexPath.Row == sec.Items.Count - 1 && indexPath.Section == _sections.Count - 1)
                return ItemPositionEnum.Last;

            return ItemPositionEnum.Middle;
        }

        /// <summary>
        /// Return the datatemplate id for the given <paramref name="item"/>
        /// </summary>
        public string GetItemType(object item)
        {
            return _frame.GetItemType(item);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Retrieve the view factory
        /// </summary>
        private IViewFactory ViewFactory => Service<IViewFactory>.GetInstance();

        /// <summary>
        /// Cached value for GetHeightFor...
        /// </summary>
        private volatile bool _skipHeightCalculation;

        /// <summary>
        /// The list frame is currently loading next page
        /// </summary>
        public bool LoadingNextPage { get; private set; }

        /// <summary>
        /// Cell should stick to bounds
        /// </summary>
        public bool ForceScrollDown { get; private set; }

        /// <inheritdoc />
        public override void AccessoryButtonTapped(UITableView tableView, NSIndexPath indexPath)
        {
            var cell = tableView.CellAt(indexPath);

            // Only the detail-disclosure accessory triggers a click; other accessories are ignored
            // here.
            if (cell.Accessory == UITableViewCellAccessory.DetailDisclosureButton)
            {
                _frame.ItemClick(GetItemAtIndex(indexPath));

                var idx = GetItemIndex(indexPath);
                if (_frame != null)
                {
                    // The accessory tap must not leave the row selected, so it is deselected and
                    // dropped from the frame's selection.
                    tableView.DeselectRow(indexPath, false);
                    _frame.SelectedItemsIndexes = _frame.SelectedItemsIndexes.Where(x => x != idx).ToArray();
                }

            }
        }
        
        /// <inheritdoc />
        public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
        {
            if (_frame == null)
                return;

            // When selection is disabled, just trigger click and deselect
            if (!SelectionEnabled)
            {
                // The item is briefly set as the selection so ItemClick handlers can read it, then
                // the selection is cleared.
                var idx = GetItemIndex(indexPath);
                _frame.SelectedItemsIndexes = new[] { idx };
                _frame.ItemClick(_frame.GetItemAtIndex(idx));
                tableView.DeselectRow(indexPath, false);
                _frame.SelectedItemsIndexes = null;
                return;
            }

            var flatIndex = GetItemIndex(indexPath);
            if (tableView.AllowsMultipleSelection)
            {

                // Multiple selection appends the index; single selection replaces the whole set.
                _frame.SelectedItemsIndexes = _frame.SelectedItemsIndexes.AppendItem(flatIndex).ToArray();
            }
            else
            {
                _frame.SelectedItemsIndexes = new[] { flatIndex };
            }

            _frame.ItemClick(_frame.GetItemAtIndex(flatIndex));
        }

        /// <inheritdoc />
        public override NSIndexPath WillDeselectRow(UITableView tableView, NSIndexPath indexPath)
        {
            // The row is deselected and removed from the frame's selection; returning the path
            // lets UIKit go on with the deselection.
            tableView.DeselectRow(indexPath, false);

            var itemIndex = GetItemIndex(indexPath);
            _frame.SelectedItemsIndexes = _frame.SelectedItemsIndexes.Where(x => x != itemIndex).ToArray();
            return indexPath;
        }

        /// <inheritdoc />
        public override void DecelerationEnded(UIScrollView scrollView)
        {
            IsAnimating = false;
        }

        /// <inheritdoc />
        public override void DecelerationStarted(UIScrollView scrollView)
        {
            IsAnimating = true;
        }

        /// <inheritdoc />
        public override void DraggingEnded(UIScrollView scrollView, bool willDecelerate)
        {
            // Runs once per page load: the flag is cleared first so later drags do not scroll
            // again.
            if (ForceScrollDown)
            {
                ForceScrollDown = false;
                
                var tableView = scrollView as UITableView;
                if (tableView.TableFooterView == null) // only scroll down if we have a footer
                    return;

                if (IsAnimating)
                    return;

                // Bottom edge of the visible area in content coordinates. Example: offset 900,
                // height 600, bottom inset 50 gives 1450.
                nfloat currentScrollPosition = scrollView.ContentOffset.Y + scrollView.Bounds.Height - scrollView.ContentInset.Bottom;
                nfloat availableScrollPosition = scrollView.ContentSize.Height;

                // Only scroll to bottom when the remaining distance is smaller than the footer height
                if (currentScrollPosition <= availableScrollPosition
                    && (availableScrollPosition - currentScrollPosition) < tableView.TableFooterView.Bounds.Height)
                {
                    // Scrolls so the end of the content meets the bottom of the view, showing the
                    // footer fully.
                    scrollView.SetContentOffset(new CGPoint(scrollView.ContentOffset.X, scrollView.ContentSize.Height - scrollView.Bounds.Height), true);
                }
            }
        }

        /// <inheritdoc />
        public override void Scrolled(UIScrollView scrollView)
        {
            // Do not load more than 1 page at a time
            if (LoadingNextPage)
                return;

            var frame = _frame.AsVirtuallyScrollable();

            if (frame == null || !frame.Enabled)
                return;

            nfloat currentScrollPosition = scrollView.ContentOffset.Y + scrollView.Bounds.Height - scrollView.ContentInset.Bottom;
            nfloat availableScrollPosition = scrollView.ContentSize.Height;

            // Loads only once the visible bottom reaches the content height; Scrolled fires often,
            // so the flag above limits it to one request.
            if (currentScrollPosition < availableScrollPosition) // We are not bottom
                return;

            LoadingNextPage = true;
            ForceScrollDown = true;

            Action<bool> complete = null;
            // The handler removes itself on first call, so each request resets the flags once and
            // does not pile up handlers.
            complete = hasNewRows =>
            {
                frame.NextPageLoaded -= complete;
                ForceScrollDown = false;
                LoadingNextPage = false;
            };
            // Subscribed before the request so a page that finishes loading synchronously still
            // resets the flags.
            frame.NextPageLoaded += complete;
            frame.RequestNextPage();
        }

        #endregion
    }
}
