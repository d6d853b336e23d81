/*
 * Binds a ListFrame of strings to a UITableView and to a UIStackView. Table cells come from reuse
 * registration or the test app's view factory, and CategorySelector groups items into sections.
 * Taps, accessory buttons and scrolling go through the table's source, which is the default
 * adapter or one from an ITableViewSourceProvider extension. SelectedItemsIndexes count items
 * across all sections, so they are mapped to a section and row. The stack tests check that the
 * stack rebuilds its arranged views on each change and stops following a replaced data source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CoreGraphics;
using EnCore.List;
using Foundation;
using UIKit;
using Xunit;

namespace EnCore.iOS.Tests
{
    /// <summary>
    /// A ListFrame in a UITableView: cells and sections, changes, selection both ways (through a
    /// source from the app's provider), the accessory button, paging and IScrollManager.
    /// </summary>
    public class TableListTests
    {
        /// <summary>
        /// Returned by TestApp.Start. Tests set its Create to supply a view for a given item type
        /// and kind, or null to fall back.
        /// </summary>
        private readonly TestApp.ViewFactory _factory;
        /// <summary>
        /// A 320 by 600 frame gives the table a viewport, so visible rows and scroll offsets can be
        /// computed.
        /// </summary>
        private readonly UITableView _table = new UITableView(new CGRect(0, 0, 320, 600));
        /// <summary>
        /// Every item gets the type "cell", the reuse identifier registered in the constructor.
        /// </summary>
        private readonly ListFrame<string> _frame = new ListFrame<string> { ItemTypeSelector = _ => "cell" };
        private readonly List<string> _clicks = new List<string>();

        // By value: ItemPositionEnum's ToString may say Top for First.
        internal static readonly string[] Names = { "Single", "First", "Middle", "Last" };

        public TableListTests()
        {
            _factory = TestApp.Start();
            _table.RegisterClassForCellReuse(typeof(Cell), "cell");
            _frame.ItemClicked += _clicks.Add;
        }

        /// <summary>
        /// The items of the visible cells, section by section.
        /// </summary>
        private string[] Rows => _table.IndexPathsForVisibleRows.Select(p => CellAt(p.Row, p.Section).Item).ToArray();

        // Binds, then loads the table as UIKit's first layout pass does.
        private void Show(params IEnumerable<string> items)
        {
            _frame.DataSource = items;
            _table.BindFrame(_frame);
            _table.ReloadData();
        }

        /// <summary>
        /// UIKit returns null, not an empty array, when no row is selected.
        /// </summary>
        private int[] SelectedRows => (_table.IndexPathsForSelectedRows ?? new NSIndexPath[0]).Select(p => p.Row).ToArray();

        private Cell CellAt(int row, int section = 0) => (Cell)_table.CellAt(Row(row, section));

        private static NSIndexPath Row(int row, int section = 0) => NSIndexPath.FromRowSection(row, section);

        [Fact]
        public void BindFrame_ShowsEachItemInACellOfTheAppBoundToIt()
        {
            _frame.ItemTypeSelector = _ => "made";
            // The factory answers only for type "made" in the table-cell kind, and the cell it
            // makes is bound to its item, so row 1 carries "b".
            _factory.Create = (type, kind) => type == "made" && kind == "tableviewcell" ? new Cell() : null;
            Show("a", "b", "c");

            Assert.Equal(new[] { "a", "b", "c" }, Rows);
            Assert.Equal("b", CellAt(1).GetBindedFrame());
        }

        [Fact]
        public void Categories_BecomeSectionsWithBoundSizedHeaders()
        {
            _table.RegisterClassForHeaderFooterViewReuse(typeof(Header), "plain");
            _factory.Create = (type, kind) => type == "custom" ? new CustomHeader() : null;
            // Items are grouped by first letter, and each section's header gets the upper-cased
            // letter as its model. Section "a" uses the registered Header, while "b" gets a
            // CustomHeader from the factory.
            _frame.CategorySelector = s => s.Substring(0, 1);
            _frame.CategoryModelSelector = c => c.ToUpper();
            _frame.CategoryStyleSelector = c => c == "a" ? "plain" : "custom";
            Show("a1", "a2", "b1");

            // Place joins the position within the section and within the table. "a1" is first in
            // both, "a2" is last in its section and in the middle of the table, and "b1" is alone
            // in its section and last in the table.
            Assert.Equal(new[] { "First First", "Last Middle", "Single Last" }, new[] { CellAt(0), CellAt(1), CellAt(0, 1) }.Select(c => c.Place));
            Assert.Equal(new[] { "Header A 0", "Footer A 0" }, _table.Subviews.OfType<Header>().Select(h => h.Kind + " " + h.ViewModel + " " + h.Index));
            Assert.Equal(new[] { "Header B 1", "Footer B 1" }, _table.Subviews.OfType<CustomHeader>().Select(h => h.Kind + " " + h.ViewModel + " " + h.Index));
            // Section "a" adds header 30, two rows of 40 and a footer of 28, which Header does not
            // override. Section "b" adds header 20, one row of 40 and footer 5, making 203 in all.
            Assert.Equal(30 + 40 + 40 + 28 + 20 + 40 + 5, (double)_table.ContentSize.Height);
            // Index 2 counts across sections, so it is "b1", row 0 of section 1.
            _frame.SelectedItemsIndexes = new[] { 2 };
            Assert.Equal(Row(0, 1), _table.IndexPathForSelectedRow);
        }

        [Fact]
        public void Changes_UpdateTheRows_AndAReusedCellIsUnboundFirst()
        {
            var items = new ObservableCollection<string> { "a", "b", "c" };
            Show(items);
            var first = CellAt(0);

            // Removing the first item moves the same cell to "b". Its log ending in "-a+b" shows
            // it was unbound from "a" before being bound to "b".
            items.RemoveAt(0);
            Assert.Equal(new[] { "b", "c" }, Rows);
            Assert.Same(first, CellAt(0));
            Assert.EndsWith("-a+b", first.Log);
            items.Clear();
            Assert.Empty(Rows);
            // A new data source stops the frame from following the old collection, so the later
            // Add does not show.
            _frame.DataSource = new[] { "x" };
            items.Add("old"); // no longer followed
            Assert.Equal(new[] { "x" }, Rows);
        }

        [Theory]
        [InlineData("b3")]
        [InlineData("c1")]
        public void AfterASectionIsRemoved_ItemsAddToALaterOrANewSection(string added)
        {
            _frame.CategorySelector = s => s.Substring(0, 1);
            var items = new ObservableCollection<string> { "a1", "b1", "b2" };
            Show(items);

            items.RemoveAt(0);
            items.Add(added);

            Assert.Equal(new[] { "b1", "b2", added }, Rows);
        }

        /// <summary>
        /// Taps go to rows 1, 3 and 1. Single selection clicks each time and ends on row 1.
        /// Multiple selection clicks b and d, but the third tap deselects row 1 without a click,
        /// leaving 3. With selection off every tap clicks and nothing stays selected. Setting
        /// indexes 5 and 1 then selects only 5, unless multiple selection is on, where the rows
        /// read 1, 5.
        /// </summary>
        [Theory]
        [InlineData(true, false, "b d b", new[] { 1 }, new[] { 5 })]
        [InlineData(true, true, "b d", new[] { 3 }, new[] { 1, 5 })]
        [InlineData(false, false, "b d b", new int[0], new[] { 5 })]
        public void Selection_GoesBothWays_OnTheProvidersSource(bool selectionEnabled, bool multiple, string clicks, int[] tapped, int[] rows)
        {
            _table.AllowsMultipleSelection = multiple;
            // The provider builds the table's source, here the stock adapter with SelectionEnabled
            // set per case.
            _frame.ExtendBy<ITableViewSourceProvider>(new TableViewAdapterProvider((f, v) => new UITableViewSourceAdapter(f, v) { SelectionEnabled = selectionEnabled }));
            Show("a", "b", "c", "d", "e", "f");

            foreach (var row in new[] { 1, 3, 1 })
                _table.TapRow(Row(row));
            Assert.Equal(clicks, string.Join(" ", _clicks));
            Assert.Equal(tapped, _frame.SelectedItemsIndexes);
            Assert.Equal(tapped, SelectedRows);

            _frame.SelectedItemsIndexes = new[] { 5, 1 };
            Assert.Equal(rows, SelectedRows);
            _frame.SelectedItemsIndexes = null;
            Assert.Empty(SelectedRows);
        }

        [Fact]
        public void WithSelectionOff_CellGesturesClickAndLongClickOnce()
        {
            var longClicks = new List<string>();
            _frame.ItemLongClicked += longClicks.Add;
            _table.AllowsSelection = false;
            Show("a", "b");
            _table.ReloadData(); // reused cells keep one pair of gestures

            _table.TapRow(Row(1));
            // A long press on row 0 reports "a" as a long click and adds no click.
            CellAt(0).GestureRecognizers.OfType<UILongPressGestureRecognizer>().Single().Recognize();

            Assert.Equal(new[] { "b" }, _clicks);
            Assert.Equal(new[] { "a" }, longClicks);
        }

        [Fact]
        public void DetailDisclosureButton_ClicksAndDeselects()
        {
            Show("a", "b");
            // Cell.BindItem gives only "b" a detail disclosure button.
            _frame.SelectedItemsIndexes = new[] { 1 };

            // Row 0 has no accessory, so only row 1 clicks, and that click also clears the
            // selection in both the frame and the table.
            _table.TapAccessoryButton(Row(0));
            _table.TapAccessoryButton(Row(1));

            Assert.Equal(new[] { "b" }, _clicks);
            Assert.Empty(_frame.SelectedItemsIndexes);
            Assert.Empty(SelectedRows);
        }

        [Fact]
        public void ScrollManager_EndsAtTheBottomEdge_WherePagingAsksForOnePageAtATime()
        {
            var page = new TaskCompletionSource<bool>();
            var requests = 0;
            // Each page request is counted and stays pending until page completes.
            _frame.ExtendBy(new VirtuallyScrollableFrame(() => { requests++; return page.Task; }));
            Show(Enumerable.Range(0, 10).Select(i => "item" + i));
            var scroll = _frame.As<IScrollManager>();
            // Ten rows of 40 fill only 400 points, so the content height is set to 1000 to allow
            // scrolling. The end then lies at 1000 − 600 = 400.
            _table.ContentSize = new CGSize(320, 1000);

            // At offset 0 all ten 40-point rows fit in the 600-point viewport.
            Assert.Equal(_frame.DataSource, scroll.GetVisibleItems().Cast<string>());
            // Scrolling item5 to the top puts the offset at 5 × 40 = 200, leaving item0 to item4
            // above the viewport.
            scroll.ScrollToItem("item5", ScrollPosition.Top, false);
            Assert.Equal(200, scroll.ScrollOffset);
            Assert.Equal(_frame.DataSource.Skip(5), scroll.GetVisibleItems().Cast<string>());
            Assert.False(scroll.IsItemVisible("item4"));
            foreach (var y in new[] { 399, 400, 450 })
            {
                scroll.ScrollOffset = y;
                Assert.Equal(y >= 400, scroll.IsScrolledToEnd());
            }
            // Reaching the end asks for the next page once, and while that page is pending,
            // further scrolling asks nothing.
            Assert.Equal(1, requests);

            page.SetResult(true); // the loaded page is reported on another thread
            // The test waits up to a second for the adapter to clear LoadingNextPage, after which
            // scrolling to the end asks again.
            Assert.True(SpinWait.SpinUntil(() => !((UITableViewSourceAdapter)_table.Source).LoadingNextPage, 1000));
            scroll.ScrollOffset = 460;
            Assert.Equal(2, requests);
        }

        [Fact]
        public void ScrollManager_OnAnotherSourceFromTheProvider_DoesNotScroll()
        {
            // The provider returns a source that is not the stock adapter, and the scroll manager
            // then leaves the offset at 0.
            _frame.ExtendBy<ITableViewSourceProvider>(new TableViewAdapterProvider((f, v) => new OtherSource()));
            Show("a", "b");
            var scroll = _frame.As<IScrollManager>();

            scroll.ScrollToItem(1, ScrollPosition.Top, false);

            Assert.Equal(0, scroll.ScrollOffset);
        }

        private class OtherSource : UITableViewSource
        {
            public override nint RowsInSection(UITableView tableview, nint section) => 0;

            public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath) => null;
        }

        /// <summary>
        /// Logs each bind as "+item" and each unbind as "-item", and reports a fixed row height of
        /// 40.
        /// </summary>
        private class Cell : BindableTableViewCell<string>
        {
            public string Item, Log = "";

            /// <summary>
            /// Names is indexed by Position's numeric value, followed by where the cell sits in the
            /// whole table.
            /// </summary>
            public string Place => $"{Names[(int)Position]} {(FirstInTable ? "First" : LastInTable ? "Last" : "Middle")}";

            public override void BindItem(string item)
            {
                Item = item;
                Log += "+" + item;
                Accessory = item == "b" ? UITableViewCellAccessory.DetailDisclosureButton : UITableViewCellAccessory.None;
            }

            public override void UnbindItem() => Log += "-" + Item;

            protected override nfloat CalculateHeight(string item, nfloat width) => 40;
        }

        private class Header : BindableHeaderFooterView
        {
            /// <summary>
            /// The table creates reused header views through this handle constructor.
            /// </summary>
            public Header(IntPtr handle) : base(handle) { }

            protected override void BindSection() { }

            public override nfloat CalculateHeightAsHeader(UITableView view, object model, nfloat width) => 30;
        }

        /// <summary>
        /// Made by the factory rather than by reuse registration, with a header of 20 and a footer
        /// of 5.
        /// </summary>
        private class CustomHeader : BindableCustomHeaderFooterView
        {
            protected override void BindSection() { }

            public override nfloat CalculateHeightAsHeader(UITableView view, object model, nfloat width) => 20;

            public override nfloat CalculateHeightAsFooter(UITableView view, object model, nfloat width) => 5;
        }
    }

    /// <summary>
    /// A ListFrame in a UIStackView: one arranged view per item, rebuilt on every change.
    /// </summary>
    public class StackListTests
    {
        private readonly TestApp.ViewFactory _factory;
        private readonly UIStackView _stack = new UIStackView();
        private readonly ListFrame<string> _frame = new ListFrame<string>();

        public StackListTests()
        {
            _factory = TestApp.Start();
            // With no ItemTypeSelector, the factory is asked for type "String" in the "cell" kind
            // and answers with a label.
            _factory.Create = (type, kind) => type == "String" && kind == "cell" ? new UILabel() : null;
        }

        private string[] Texts => _stack.ArrangedSubviews.Select(v => ((UILabel)v).Text).ToArray();

        [Fact]
        public void BindFrame_ArrangesAViewFactoryCellBoundToEachItem()
        {
            _frame.DataSource = new[] { "a", "b" };

            _stack.BindFrame(_frame);

            Assert.Equal(new[] { "a", "b" }, Texts);
        }

        [Fact]
        public void Changes_RebuildTheStackWithTheFramesAdapter_DroppingOldCells()
        {
            // The stack adapter extension makes the cells here, since the factory returns null for
            // everything.
            _frame.ExtendBy<IListFrameToStackViewAdapter>(new LabelAdapter());
            _factory.Create = (type, kind) => null;
            var items = new ObservableCollection<string> { "a", "b" };
            _frame.DataSource = items;
            _stack.BindFrame(_frame);
            var old = _stack.ArrangedSubviews[0];

            // Removing an item rebuilds the stack, and the old first label is unbound and taken
            // out of the view hierarchy.
            items.RemoveAt(0);
            Assert.Equal(new[] { "b" }, Texts);
            Assert.False(old.IsViewBinded());
            Assert.Null(old.Superview);

            // After the data source is replaced, adds to the old collection leave the single
            // arranged cell untouched.
            _frame.DataSource = new[] { "x" };
            var cell = _stack.ArrangedSubviews.Single();
            items.Add("c");
            Assert.Same(cell, _stack.ArrangedSubviews.Single());
        }

        /// <summary>
        /// Makes a bare label for every type.
        /// </summary>
        private class LabelAdapter : IListFrameToStackViewAdapter
        {
            public UIView CreateCellForType(string type) => new UILabel();
        }
    }
}
