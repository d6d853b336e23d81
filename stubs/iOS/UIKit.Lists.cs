// Stand-in for the iOS SDK (UIKit scroll, table and collection views) on Linux: keeps state and calls back as UIKit does; renders nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit
{
    /// <summary>A scrolling view; setting ContentOffset tells the owning list's source.</summary>
    public class UIScrollView : UIView
    {
        private CGPoint _contentOffset;

        public UIScrollView() { }

        public UIScrollView(CGRect frame) : base(frame) { }

        public CGPoint ContentOffset
        {
            get => _contentOffset;
            set
            {
                _contentOffset = value;
                DidScroll();
            }
        }

        public CGSize ContentSize { get; set; }

        public UIEdgeInsets ContentInset { get; set; }

        public override CGRect Bounds
        {
            get => new CGRect(ContentOffset, Frame.Size);
            set
            {
                Frame = new CGRect(Frame.Location, value.Size);
                ContentOffset = value.Location;
            }
        }

        public void SetContentOffset(CGPoint contentOffset, bool animated) => ContentOffset = contentOffset;

        internal virtual void DidScroll() { }

        /// <summary>Whether a span of the content meets the visible area, ContentOffset.Y to ContentOffset.Y + Bounds.Height.</summary>
        internal bool Shows(nfloat top, nfloat height) => top < ContentOffset.Y + Bounds.Height && top + height > ContentOffset.Y;

        /// <summary>Scrolls to show a span at the top (1), middle (2), bottom (3) or just into view (0), within the content.</summary>
        internal void ScrollToSpan(nfloat top, nfloat height, int position)
        {
            nfloat view = Bounds.Height, offset = ContentOffset.Y;
            var y = position switch
            {
                1 => top,
                2 => top - (view - height) / 2,
                3 => top + height - view,
                _ => top < offset ? top : top + height > offset + view ? top + height - view : offset,
            };
            var min = -ContentInset.Top;
            ContentOffset = new CGPoint(ContentOffset.X, nfloat.Clamp(y, min, nfloat.Max(min, ContentSize.Height + ContentInset.Bottom - view)));
        }
    }

    /// <summary>Views registered for reuse by identifier, and those waiting to be reused.</summary>
    internal sealed class ReusePool
    {
        private readonly Dictionary<string, Type> _classes = new Dictionary<string, Type>();
        private readonly Dictionary<string, Queue<UIView>> _waiting = new Dictionary<string, Queue<UIView>>();

        public void Register(Type type, string key)
        {
            if (type == null)
                _classes.Remove(key);
            else
                _classes[key] = type;
        }

        public void Recycle(UIView view)
        {
            if (view.ReuseKey == null)
                return;
            if (!_waiting.TryGetValue(view.ReuseKey, out var queue))
                _waiting[view.ReuseKey] = queue = new Queue<UIView>();
            queue.Enqueue(view);
        }

        /// <summary>A waiting view (prepared for reuse), else a new one of the registered class, else null.</summary>
        public UIView Dequeue(string key)
        {
            ArgumentNullException.ThrowIfNull(key);
            if (_waiting.TryGetValue(key, out var queue) && queue.Count > 0)
            {
                var reused = queue.Dequeue();
                reused.Reuse();
                return reused;
            }
            if (!_classes.TryGetValue(key, out var type))
                return null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var view = (UIView)(type.GetConstructor(flags, new[] { typeof(NativeHandle) })?.Invoke(new object[] { default(NativeHandle) })
                ?? type.GetConstructor(flags, new[] { typeof(IntPtr) })?.Invoke(new object[] { IntPtr.Zero })
                ?? Activator.CreateInstance(type, true));
            view.ReuseKey = key;
            return view;
        }
    }

    /// <summary>What a table and a collection view share: counts as last asked, shown views, reuse pools, selection and update checks.</summary>
    internal sealed class ListState
    {
        public readonly ReusePool Cells = new ReusePool(), Extras = new ReusePool();
        public readonly Dictionary<NSIndexPath, UIView> Visible = new Dictionary<NSIndexPath, UIView>();
        public readonly List<UIView> VisibleExtras = new List<UIView>();
        public readonly List<NSIndexPath> Selected = new List<NSIndexPath>();
        public List<int> Counts = new List<int>();
        private bool _needsLoad;

        public NSIndexPath[] AllPaths => Counts.SelectMany((count, s) => Enumerable.Range(0, count).Select(r => NSIndexPath.FromRowSection(r, s))).ToArray();

        public NSIndexPath[] SelectedPaths => Selected.Count == 0 ? null : Selected.OrderBy(p => p.Section).ThenBy(p => p.Row).ToArray();

        public static NSIndexPath Check(NSIndexPath path) => path?.Indexes.Length == 2 ? path
            : throw new ArgumentException("Invalid index path: index paths passed to a table or collection view must contain exactly two indices specifying the section and row.");

        /// <summary>Throws unless the path names a row that exists.</summary>
        public NSIndexPath CheckExists(NSIndexPath path)
        {
            Check(path);
            if (path.Section < 0 || path.Section >= Counts.Count || path.Row < 0 || path.Row >= Counts[path.Section])
                throw new ArgumentOutOfRangeException(nameof(path), $"Index path {path} is beyond the bounds ({Counts.Count} sections).");
            return path;
        }

        public void Select(NSIndexPath path, bool multiple)
        {
            Check(path);
            if (!multiple)
                Selected.Clear();
            if (!Selected.Contains(path))
                Selected.Add(path);
        }

        /// <summary>
        /// A new source is asked at the next layout pass, which runs on the main queue, or sooner
        /// when the list is laid out, updated, queried for its cells or tapped.
        /// </summary>
        public void ScheduleLoad(Action load)
        {
            if (_needsLoad)
                return;
            _needsLoad = true;
            MainLoop.Post(() => Loaded(load));
        }

        /// <summary>This list, after the pending load if there is one.</summary>
        public ListState Loaded(Action load)
        {
            if (_needsLoad)
                load();
            return this;
        }

        /// <summary>Starts a load: sends the shown views back to their pools and out of the list view.</summary>
        public void BeginLoad()
        {
            _needsLoad = false;
            foreach (var view in Visible.Values)
            {
                Cells.Recycle(view);
                view.RemoveFromSuperview();
            }
            foreach (var view in VisibleExtras)
            {
                Extras.Recycle(view);
                view.RemoveFromSuperview();
            }
            Visible.Clear();
            VisibleExtras.Clear();
        }

        /// <summary>Fires the tap recognizers of a cell, as a tap does when selection is off.</summary>
        public static void Tap(UIView cell)
        {
            foreach (var recognizer in cell?.GestureRecognizers?.OfType<UITapGestureRecognizer>() ?? Enumerable.Empty<UITapGestureRecognizer>())
                recognizer.Recognize();
        }

        /// <summary>
        /// Inserts or deletes rows (paths) or sections, as UIKit checks them: each must be within the
        /// counts as last asked, and after load the counts must be the old ones plus the inserted
        /// and minus the deleted. Selected paths move with the rows. A list whose source has not been
        /// asked yet is just loaded.
        /// </summary>
        public void Update(bool insert, NSIndexPath[] paths, NSIndexSet sections, Action load)
        {
            if (_needsLoad)
            {
                load();
                return;
            }
            var expected = new List<int>(Counts);
            var verb = insert ? "insert" : "delete";
            foreach (var path in (paths ?? Array.Empty<NSIndexPath>()).Select(Check).OrderBy(p => insert ? p.Section : -p.Section).ThenBy(p => insert ? p.Row : -p.Row))
            {
                int s = path.Section, r = path.Row;
                if (s < 0 || s >= expected.Count || r < 0 || r > expected[s] - (insert ? 0 : 1))
                    throw new InvalidOperationException($"Attempt to {verb} row {r} in section {s}, but there are {expected.Count} sections and {(s >= 0 && s < expected.Count ? expected[s] : 0)} rows in that section.");
                expected[s] += insert ? 1 : -1;
                MoveSelection(p => p.Section != s || p.Row < r ? p : !insert && p.Row == r ? null : NSIndexPath.FromRowSection(p.Row + (insert ? 1 : -1), s));
            }
            foreach (var s in (sections?.Indexes ?? Array.Empty<int>()).OrderBy(i => insert ? i : -i))
            {
                if (s < 0 || s > expected.Count - (insert ? 0 : 1))
                    throw new InvalidOperationException($"Attempt to {verb} section {s}, but there are {expected.Count} sections.");
                if (insert)
                    expected.Insert(s, -1);
                else
                    expected.RemoveAt(s);
                MoveSelection(p => p.Section < s ? p : !insert && p.Section == s ? null : NSIndexPath.FromRowSection(p.Row, p.Section + (insert ? 1 : -1)));
            }
            load();
            if (Counts.Count != expected.Count || expected.Where((count, s) => count >= 0 && count != Counts[s]).Any())
                throw new InvalidOperationException($"Invalid update: the counts after the update ({string.Join(", ", Counts)}) must equal those before it plus the inserted and minus the deleted ({string.Join(", ", expected)}; -1: any).");
        }

        private void MoveSelection(Func<NSIndexPath, NSIndexPath> move)
        {
            var moved = Selected.Select(move).Where(p => p != null).ToList();
            Selected.Clear();
            Selected.AddRange(moved);
        }
    }

    /// <summary>Style of a table cell.</summary>
    public enum UITableViewCellStyle : long
    {
    }

    /// <summary>Accessory shown at a cell's end.</summary>
    public enum UITableViewCellAccessory : long
    {
        None = 0,
        DetailDisclosureButton = 2,
    }

    /// <summary>Style of the lines between cells.</summary>
    public enum UITableViewCellSeparatorStyle : long
    {
        None = 0,
        SingleLine = 1,
    }

    /// <summary>Animation of inserted or deleted rows.</summary>
    public enum UITableViewRowAnimation : long
    {
        None = 5,
    }

    /// <summary>Where a row ends up when scrolled to.</summary>
    public enum UITableViewScrollPosition : long
    {
        None = 0,
    }

    /// <summary>Kind of a section's supplementary view.</summary>
    public enum UICollectionElementKindSection
    {
        Header,
        Footer,
    }

    /// <summary>The kinds of a flow layout's section header and footer.</summary>
    public static class UICollectionElementKindSectionKey
    {
        public static NSString Header { get; } = new NSString("UICollectionElementKindSectionHeader");

        public static NSString Footer { get; } = new NSString("UICollectionElementKindSectionFooter");
    }

    /// <summary>Called when an animated update has finished.</summary>
    public delegate void UICompletionHandler(bool finished);

    /// <summary>A row of a table.</summary>
    public class UITableViewCell : UIView
    {
        public UITableViewCell() { }

        public UITableViewCell(CGRect frame) : base(frame) { }

        public UITableViewCell(NativeHandle handle) : base(handle) { }

        public UITableViewCell(UITableViewCellStyle style, NSString reuseIdentifier)
        {
            ReuseKey = reuseIdentifier?.ToString();
        }

        public UITableViewCell(UITableViewCellStyle style, string reuseIdentifier) : this(style, (NSString)reuseIdentifier) { }

        public UITableViewCell(NSCoder coder) { }

        protected UITableViewCell(NSObjectFlag t) : base(t) { }

        public UITableViewCellAccessory Accessory { get; set; }

        /// <summary>Called when the table hands the cell out again from its reuse pool.</summary>
        public virtual void PrepareForReuse() { }

        internal override void Reuse() => PrepareForReuse();
    }

    /// <summary>A reusable section header or footer of a table.</summary>
    public class UITableViewHeaderFooterView : UIView
    {
        public UITableViewHeaderFooterView(NativeHandle handle) : base(handle) { }

        public virtual void PrepareForReuse() { }

        internal override void Reuse() => PrepareForReuse();
    }

    /// <summary>Data source and delegate of a table, with UIKit's defaults.</summary>
    public abstract class UITableViewSource : NSObject
    {
        public virtual nint NumberOfSections(UITableView tableView) => 1;

        public abstract nint RowsInSection(UITableView tableview, nint section);

        public abstract UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath);

        public virtual nfloat GetHeightForRow(UITableView tableView, NSIndexPath indexPath) => tableView.RowHeight;

        public virtual nfloat GetHeightForHeader(UITableView tableView, nint section) => tableView.SectionHeaderHeight;

        public virtual nfloat GetHeightForFooter(UITableView tableView, nint section) => tableView.SectionFooterHeight;

        public virtual UIView GetViewForHeader(UITableView tableView, nint section) => null;

        public virtual UIView GetViewForFooter(UITableView tableView, nint section) => null;

        public virtual void WillDisplayHeaderView(UITableView tableView, UIView headerView, nint section) { }

        public virtual void WillDisplayFooterView(UITableView tableView, UIView footerView, nint section) { }

        public virtual NSIndexPath WillDeselectRow(UITableView tableView, NSIndexPath indexPath) => indexPath;

        public virtual void RowSelected(UITableView tableView, NSIndexPath indexPath) { }

        public virtual void AccessoryButtonTapped(UITableView tableView, NSIndexPath indexPath) { }

        public virtual void Scrolled(UIScrollView scrollView) { }

        public virtual void DecelerationStarted(UIScrollView scrollView) { }

        public virtual void DecelerationEnded(UIScrollView scrollView) { }

        public virtual void DraggingEnded(UIScrollView scrollView, bool willDecelerate) { }
    }

    /// <summary>
    /// A table: asks its Source for sections, rows, heights, cells and header/footer views (a new
    /// Source at the next layout pass); the visible rows are those the heights place in the
    /// visible area. TapRow and TapAccessoryButton stand for the user's taps.
    /// </summary>
    public class UITableView : UIScrollView
    {
        private readonly ListState _list = new ListState();
        private readonly List<nfloat[]> _heights = new List<nfloat[]>();
        private UITableViewSource _source;

        public UITableView(CGRect frame) : base(frame) { }

        public UITableViewSource Source
        {
            get => _source;
            set
            {
                _source = value;
                _list.ScheduleLoad(Load);
            }
        }

        public bool AllowsSelection { get; set; } = true;

        public bool AllowsMultipleSelection { get; set; }

        public nfloat RowHeight { get; set; } = 44;

        public nfloat SectionHeaderHeight { get; set; } = 28;

        public nfloat SectionFooterHeight { get; set; } = 28;

        public UIColor SeparatorColor { get; set; } = UIColor.FromRGB(200, 199, 204);

        public UITableViewCellSeparatorStyle SeparatorStyle { get; set; } = UITableViewCellSeparatorStyle.SingleLine;

        public UIView TableFooterView { get; set; }

        public NSIndexPath IndexPathForSelectedRow => _list.SelectedPaths?[0];

        /// <summary>Null when no row is selected.</summary>
        public NSIndexPath[] IndexPathsForSelectedRows => _list.SelectedPaths;

        public NSIndexPath[] IndexPathsForVisibleRows => _list.Loaded(Load).AllPaths.Where(p => Shows(RowTop(p), _heights[p.Section][p.Row + 1])).ToArray();

        public void RegisterClassForCellReuse(Type cellType, string reuseIdentifier) => _list.Cells.Register(cellType, reuseIdentifier);

        public void RegisterClassForHeaderFooterViewReuse(Type aClass, string reuseIdentifier) => _list.Extras.Register(aClass, reuseIdentifier);

        public UITableViewCell DequeueReusableCell(string identifier) => (UITableViewCell)_list.Cells.Dequeue(identifier);

        public UITableViewCell DequeueReusableCell(string reuseIdentifier, NSIndexPath indexPath) => DequeueReusableCell(reuseIdentifier);

        public UITableViewHeaderFooterView DequeueReusableHeaderFooterView(string reuseIdentifier) => (UITableViewHeaderFooterView)_list.Extras.Dequeue(reuseIdentifier);

        public UITableViewCell CellAt(NSIndexPath indexPath) => _list.Loaded(Load).Visible.GetValueOrDefault(ListState.Check(indexPath)) as UITableViewCell;

        /// <summary>Clears the selection and asks the source for everything again.</summary>
        public void ReloadData()
        {
            _list.Selected.Clear();
            Load();
        }

        public void InsertRows(NSIndexPath[] atIndexPaths, UITableViewRowAnimation withRowAnimation) => _list.Update(true, atIndexPaths, null, Load);

        public void DeleteRows(NSIndexPath[] atIndexPaths, UITableViewRowAnimation withRowAnimation) => _list.Update(false, atIndexPaths, null, Load);

        public void InsertSections(NSIndexSet sections, UITableViewRowAnimation withRowAnimation) => _list.Update(true, null, sections, Load);

        public void DeleteSections(NSIndexSet sections, UITableViewRowAnimation withRowAnimation) => _list.Update(false, null, sections, Load);

        /// <summary>Selects without calling the source, as UIKit does for code; a null path clears the selection.</summary>
        public void SelectRow(NSIndexPath indexPath, bool animated, UITableViewScrollPosition scrollPosition)
        {
            if (indexPath == null)
            {
                _list.Selected.Clear();
                return;
            }
            _list.Select(indexPath, AllowsMultipleSelection);
            if (scrollPosition != UITableViewScrollPosition.None)
                ScrollToRow(indexPath, scrollPosition, animated);
        }

        public void DeselectRow(NSIndexPath indexPath, bool animated) => _list.Selected.Remove(ListState.Check(indexPath));

        /// <summary>Sets ContentOffset from the row's place, computed from the heights the source gave.</summary>
        public void ScrollToRow(NSIndexPath indexPath, UITableViewScrollPosition atScrollPosition, bool animated)
        {
            _list.Loaded(Load).CheckExists(indexPath);
            ScrollToSpan(RowTop(indexPath), _heights[indexPath.Section][indexPath.Row + 1], (int)atScrollPosition);
        }

        /// <summary>
        /// User action: a tap on the row. With selection off it fires the cell's tap recognizers;
        /// otherwise a selected row of a multiple selection is deselected (WillDeselectRow, whose null
        /// cancels), else the single selection's other row is deselected so, then the row is
        /// selected, RowSelected.
        /// </summary>
        public void TapRow(NSIndexPath indexPath)
        {
            _list.Loaded(Load).CheckExists(indexPath);
            if (!AllowsSelection)
            {
                ListState.Tap(CellAt(indexPath));
                return;
            }
            if (AllowsMultipleSelection && _list.Selected.Contains(indexPath))
            {
                TapDeselect(indexPath);
                return;
            }
            if (!AllowsMultipleSelection)
            {
                foreach (var previous in _list.Selected.Where(p => !p.Equals(indexPath)).ToArray())
                    TapDeselect(previous);
            }
            _list.Select(indexPath, AllowsMultipleSelection);
            Source.RowSelected(this, indexPath);
        }

        /// <summary>User action: a tap on the row's accessory button.</summary>
        public void TapAccessoryButton(NSIndexPath indexPath) => Source.AccessoryButtonTapped(this, _list.Loaded(Load).CheckExists(indexPath));

        public override void LayoutIfNeeded() => _list.Loaded(Load);

        internal override void DidScroll() => Source?.Scrolled(this);

        private void TapDeselect(NSIndexPath indexPath)
        {
            var deselected = Source.WillDeselectRow(this, indexPath);
            if (deselected != null)
                DeselectRow(deselected, false);
        }

        private static nfloat Sum(IEnumerable<nfloat> values) => values.Aggregate((nfloat)0, (a, b) => a + b);

        /// <summary>Top of the row: the heights of the sections before it and of its section's header and rows before it.</summary>
        private nfloat RowTop(NSIndexPath path) => Sum(_heights.Take(path.Section).SelectMany(h => h)) + Sum(_heights[path.Section].Take(path.Row + 1));

        /// <summary>Recycles the shown views, then asks counts, all heights, then each section's header, cells and footer.</summary>
        private void Load()
        {
            _list.BeginLoad();
            var source = Source;
            var sections = source == null ? 0 : (int)source.NumberOfSections(this);
            _list.Counts = Enumerable.Range(0, sections).Select(s => (int)source.RowsInSection(this, s)).ToList();
            _heights.Clear();
            for (var s = 0; s < sections; s++)
            {
                var heights = new List<nfloat> { source.GetHeightForHeader(this, s) };
                for (var r = 0; r < _list.Counts[s]; r++)
                    heights.Add(source.GetHeightForRow(this, NSIndexPath.FromRowSection(r, s)));
                heights.Add(source.GetHeightForFooter(this, s));
                _heights.Add(heights.ToArray());
            }
            for (var s = 0; s < sections; s++)
            {
                if (source.GetViewForHeader(this, s) is UIView header)
                {
                    ShowExtra(header);
                    source.WillDisplayHeaderView(this, header, s);
                }
                for (var r = 0; r < _list.Counts[s]; r++)
                {
                    var path = NSIndexPath.FromRowSection(r, s);
                    var cell = source.GetCell(this, path) ?? throw new InvalidOperationException($"UITableView dataSource returned a nil cell for row {r} in section {s}.");
                    _list.Visible[path] = cell;
                    AddSubview(cell);
                }
                if (source.GetViewForFooter(this, s) is UIView footer)
                {
                    ShowExtra(footer);
                    source.WillDisplayFooterView(this, footer, s);
                }
            }
            ContentSize = new CGSize(Frame.Width, Sum(_heights.SelectMany(h => h)) + (TableFooterView?.Frame.Height ?? 0));
        }

        private void ShowExtra(UIView view)
        {
            _list.VisibleExtras.Add(view);
            AddSubview(view);
        }
    }

    /// <summary>Where an item ends up when scrolled to.</summary>
    [Flags]
    public enum UICollectionViewScrollPosition : ulong
    {
        None = 0,
        Top = 1 << 0,
        CenteredVertically = 1 << 1,
        Bottom = 1 << 2,
        Left = 1 << 3,
        CenteredHorizontally = 1 << 4,
        Right = 1 << 5,
    }

    /// <summary>Lays out a collection view.</summary>
    public class UICollectionViewLayout : NSObject { }

    /// <summary>Lays items out in lines, top to bottom, with UIKit's default sizes.</summary>
    public class UICollectionViewFlowLayout : UICollectionViewLayout
    {
        internal CGSize ItemSize { get; } = new CGSize(50, 50);

        internal nfloat MinimumLineSpacing { get; } = 10;
    }

    /// <summary>A reusable view of a collection view.</summary>
    public class UICollectionReusableView : UIView
    {
        public UICollectionReusableView() { }

        public UICollectionReusableView(CGRect frame) : base(frame) { }

        public UICollectionReusableView(NativeHandle handle) : base(handle) { }
    }

    /// <summary>An item of a collection view.</summary>
    public class UICollectionViewCell : UICollectionReusableView
    {
        public UICollectionViewCell() { }

        public UICollectionViewCell(CGRect frame) : base(frame) { }

        public UICollectionViewCell(NativeHandle handle) : base(handle) { }
    }

    /// <summary>Data source and delegate of a collection view, with UIKit's defaults.</summary>
    public class UICollectionViewSource : NSObject
    {
        public virtual nint NumberOfSections(UICollectionView collectionView) => 1;

        public virtual nint GetItemsCount(UICollectionView collectionView, nint section) => 0;

        public virtual UICollectionViewCell GetCell(UICollectionView collectionView, NSIndexPath indexPath) => null;

        public virtual UICollectionReusableView GetViewForSupplementaryElement(UICollectionView collectionView, NSString elementKind, NSIndexPath indexPath) => null;

        public virtual bool ShouldHighlightItem(UICollectionView collectionView, NSIndexPath indexPath) => true;

        public virtual bool ShouldSelectItem(UICollectionView collectionView, NSIndexPath indexPath) => true;

        public virtual bool ShouldDeselectItem(UICollectionView collectionView, NSIndexPath indexPath) => true;

        public virtual void ItemSelected(UICollectionView collectionView, NSIndexPath indexPath) { }

        public virtual void ItemDeselected(UICollectionView collectionView, NSIndexPath indexPath) { }

        public virtual void Scrolled(UIScrollView scrollView) { }
    }

    /// <summary>
    /// A collection view: asks its Source like a table, and each registered supplementary kind per
    /// section, but no sizes: the flow layout places the items, and the visible items are those it
    /// places in the visible area. TapItem stands for the user's tap.
    /// </summary>
    public class UICollectionView : UIScrollView
    {
        private readonly ListState _list = new ListState();
        private readonly List<string> _kinds = new List<string>();
        private readonly UICollectionViewFlowLayout _layout;
        private UICollectionViewSource _source;
        private bool _inBatch;

        public UICollectionView(CGRect frame, UICollectionViewLayout layout) : base(frame)
        {
            _layout = layout as UICollectionViewFlowLayout ?? new UICollectionViewFlowLayout();
        }

        public UICollectionViewSource Source
        {
            get => _source;
            set
            {
                _source = value;
                _list.ScheduleLoad(Load);
            }
        }

        public bool AllowsSelection { get; set; } = true;

        public bool AllowsMultipleSelection { get; set; }

        public NSIndexPath[] IndexPathsForVisibleItems => _list.Loaded(Load).AllPaths.Where(p => Shows(ItemTop(p), ItemSize.Height)).ToArray();

        public void RegisterClassForCell(Type cellType, string reuseIdentifier) => _list.Cells.Register(cellType, reuseIdentifier);

        public void RegisterClassForSupplementaryView(Type viewType, NSString kind, string reuseIdentifier)
        {
            if (!_kinds.Contains(kind.ToString()))
                _kinds.Add(kind.ToString());
            _list.Extras.Register(viewType, kind + "/" + reuseIdentifier);
        }

        public UICollectionReusableView DequeueReusableCell(string reuseIdentifier, NSIndexPath indexPath) => (UICollectionReusableView)_list.Cells.Dequeue(reuseIdentifier);

        public UICollectionReusableView DequeueReusableSupplementaryView(NSString kind, string identifier, NSIndexPath indexPath) => (UICollectionReusableView)_list.Extras.Dequeue(kind + "/" + identifier);

        public UICollectionViewCell CellForItem(NSIndexPath indexPath) => _list.Loaded(Load).Visible.GetValueOrDefault(ListState.Check(indexPath)) as UICollectionViewCell;

        /// <summary>Null when no item is selected.</summary>
        public NSIndexPath[] GetIndexPathsForSelectedItems() => _list.SelectedPaths;

        /// <summary>Throws inside PerformBatchUpdates, where UIKit takes inserts and deletes only.</summary>
        public void ReloadData()
        {
            if (_inBatch)
                throw new InvalidOperationException("ReloadData must not be called inside PerformBatchUpdates.");
            _list.Selected.Clear();
            Load();
        }

        /// <summary>Runs the updates (each one applied and checked as it comes), then the completion.</summary>
        public void PerformBatchUpdates(Action updates, UICompletionHandler completed)
        {
            _inBatch = true;
            try
            {
                updates?.Invoke();
            }
            finally
            {
                _inBatch = false;
            }
            completed?.Invoke(true);
        }

        public void InsertItems(NSIndexPath[] indexPaths) => _list.Update(true, indexPaths, null, Load);

        public void DeleteItems(NSIndexPath[] indexPaths) => _list.Update(false, indexPaths, null, Load);

        public void InsertSections(NSIndexSet sections) => _list.Update(true, null, sections, Load);

        public void DeleteSections(NSIndexSet sections) => _list.Update(false, null, sections, Load);

        /// <summary>Sets ContentOffset from the item's line in the flow layout.</summary>
        public void ScrollToItem(NSIndexPath indexPath, UICollectionViewScrollPosition scrollPosition, bool animated)
        {
            _list.Loaded(Load).CheckExists(indexPath);
            var position = scrollPosition.HasFlag(UICollectionViewScrollPosition.Top) ? 1
                : scrollPosition.HasFlag(UICollectionViewScrollPosition.CenteredVertically) ? 2
                : scrollPosition.HasFlag(UICollectionViewScrollPosition.Bottom) ? 3 : 0;
            ScrollToSpan(ItemTop(indexPath), ItemSize.Height, position);
        }

        /// <summary>
        /// User action: a tap on the item. With selection off it fires the cell's tap recognizers;
        /// otherwise ShouldHighlightItem, then a selected item of a multiple selection goes through
        /// ShouldDeselectItem, is deselected, ItemDeselected; else ShouldSelectItem, the single
        /// selection's other item is deselected (ItemDeselected), the item is selected, ItemSelected.
        /// </summary>
        public void TapItem(NSIndexPath indexPath)
        {
            _list.Loaded(Load).CheckExists(indexPath);
            if (!AllowsSelection)
            {
                ListState.Tap(CellForItem(indexPath));
                return;
            }
            if (!Source.ShouldHighlightItem(this, indexPath))
                return;
            if (AllowsMultipleSelection && _list.Selected.Contains(indexPath))
            {
                if (Source.ShouldDeselectItem(this, indexPath))
                {
                    _list.Selected.Remove(indexPath);
                    Source.ItemDeselected(this, indexPath);
                }
                return;
            }
            if (!Source.ShouldSelectItem(this, indexPath))
                return;
            if (!AllowsMultipleSelection)
            {
                foreach (var previous in _list.Selected.Where(p => !p.Equals(indexPath)).ToArray())
                {
                    _list.Selected.Remove(previous);
                    Source.ItemDeselected(this, previous);
                }
            }
            _list.Select(indexPath, AllowsMultipleSelection);
            Source.ItemSelected(this, indexPath);
        }

        public override void LayoutIfNeeded() => _list.Loaded(Load);

        internal override void DidScroll() => Source?.Scrolled(this);

        private CGSize ItemSize => _layout.ItemSize;

        /// <summary>Height of a line with its spacing, and items per line.</summary>
        private (nfloat Height, int PerLine) Metrics()
        {
            var size = ItemSize;
            return (size.Height + _layout.MinimumLineSpacing, size.Width > 0 ? Math.Max(1, (int)(Frame.Width / size.Width)) : 1);
        }

        /// <summary>Top of the item's line: the lines of the sections before it and of its section's items before it.</summary>
        private nfloat ItemTop(NSIndexPath path)
        {
            var (height, perLine) = Metrics();
            return (_list.Counts.Take(path.Section).Sum(count => (count + perLine - 1) / perLine) + path.Item / perLine) * height;
        }

        /// <summary>Recycles the shown views, then asks counts, then per section its supplementary views and cells.</summary>
        private void Load()
        {
            _list.BeginLoad();
            var source = Source;
            var sections = source == null ? 0 : (int)source.NumberOfSections(this);
            _list.Counts = Enumerable.Range(0, sections).Select(s => (int)source.GetItemsCount(this, s)).ToList();
            for (var s = 0; s < sections; s++)
            {
                foreach (var kind in _kinds.ToArray())
                {
                    if (source.GetViewForSupplementaryElement(this, new NSString(kind), NSIndexPath.FromItemSection(0, s)) is UICollectionReusableView view)
                    {
                        _list.VisibleExtras.Add(view);
                        AddSubview(view);
                    }
                }
                for (var i = 0; i < _list.Counts[s]; i++)
                {
                    var path = NSIndexPath.FromItemSection(i, s);
                    var cell = source.GetCell(this, path) ?? throw new InvalidOperationException($"UICollectionView dataSource returned a nil cell for item {i} in section {s}.");
                    _list.Visible[path] = cell;
                    AddSubview(cell);
                }
            }
            var (height, perLine) = Metrics();
            var lines = _list.Counts.Sum(count => (count + perLine - 1) / perLine);
            ContentSize = new CGSize(Frame.Width, lines == 0 ? 0 : lines * height - (height - ItemSize.Height));
        }
    }
}
