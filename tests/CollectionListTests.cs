using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;
using UIKit;
using Xunit;

namespace EnCore.iOS.Tests
{
    /// <summary>
    /// A ListFrame in a UICollectionView: cells and supplementary views, changes, selection and
    /// managed cells, and paging and IScrollManager on a source from the app's provider.
    /// </summary>
    public class CollectionListTests
    {
        /// <summary>
        /// Set by TestApp.Start; a test may replace its Create to make the cells itself.
        /// </summary>
        private readonly TestApp.ViewFactory _factory;
        private readonly UICollectionView _view = new UICollectionView(new CGRect(0, 0, 50, 600), new UICollectionViewFlowLayout());
        /// <summary>
        /// Every item gets type "cell", the id under which the constructor registers Cell.
        /// </summary>
        private readonly ListFrame<string> _frame = new ListFrame<string> { ItemTypeSelector = _ => "cell" };
        private readonly List<string> _clicks = new List<string>();

        public CollectionListTests()
        {
            _factory = TestApp.Start();
            _view.RegisterClassForCell(typeof(Cell), "cell");
            // Clicks are recorded in order, so tests can compare the whole sequence, repeats
            // included.
            _frame.ItemClicked += _clicks.Add;
        }

        /// <summary>
        /// Reads the item bound to each visible cell, so it reflects what the view shows rather
        /// than the data source.
        /// </summary>
        private string[] Items => _view.IndexPathsForVisibleItems.Select(p => CellAt(p.Row, p.Section).Item).ToArray();

        /// <summary>
        /// The data source is set before BindFrame, so the view is bound to a frame that already
        /// has its items.
        /// </summary>
        private void Show(params IEnumerable<string> items)
        {
            _frame.DataSource = items;
            _view.BindFrame(_frame);
        }

        private Cell CellAt(int item, int section = 0) => (Cell)_view.CellForItem(Path(item, section));

        private static NSIndexPath Path(int item, int section = 0) => NSIndexPath.FromItemSection(item, section);

        [Fact]
        public void BindFrame_ShowsEachItemInACellOfTheAppBoundToIt()
        {
            _frame.ItemTypeSelector = _ => "made";
            // Only the type "made" with kind "collectionviewcell" yields a cell; any other request
            // gets null from the factory.
            _factory.Create = (type, kind) => type == "made" && kind == "collectionviewcell" ? new Cell() : null;
            Show("a", "b", "c");

            Assert.Equal(new[] { "a", "b", "c" }, Items);
            Assert.Equal("b", CellAt(1).GetBindedFrame());
        }

        [Fact]
        public void Categories_BecomeSectionsWithBoundSupplementaryViews()
        {
            _view.RegisterClassForSupplementaryView(typeof(SectionView), UICollectionElementKindSectionKey.Header, "header");
            // The footer uses the same reuse id as the header but a different kind.
            _view.RegisterClassForSupplementaryView(typeof(SectionView), UICollectionElementKindSectionKey.Footer, "header");
            _frame.CategorySelector = s => s.Substring(0, 1);
            _frame.CategoryModelSelector = c => c.ToUpper();

            Show("a1", "a2", "b1");

            // Section a holds two items and b holds one, so the expected places are First/Last
            // within each section and First/Middle/Last across the whole list.
            Assert.Equal(new[] { "First First", "Last Middle", "Single Last" }, new[] { CellAt(0), CellAt(1), CellAt(0, 1) }.Select(c => c.Place));
            Assert.Equal(new[] { "A Header 0", "A Footer 0", "B Header 1", "B Footer 1" }, _view.Subviews.OfType<SectionView>().Select(v => v.Bound));
        }

        [Fact]
        public void Changes_UpdateTheItems_AndAReusedCellIsUnboundFirst()
        {
            var items = new ObservableCollection<string> { "a", "b", "c" };
            Show(items);
            var first = CellAt(0);

            items.RemoveAt(0);
            Assert.Equal(new[] { "b", "c" }, Items);
            Assert.Same(first, CellAt(0));
            // "-a+b" at the end means the reused cell was unbound from "a" before it was bound to
            // "b".
            Assert.EndsWith("-a+b", first.Log);
            items.Clear();
            Assert.Empty(Items);
            _frame.DataSource = new[] { "x" };
            // The old collection has been replaced as the data source, so adding to it must not
            // change the view.
            items.Add("old"); // no longer followed
            Assert.Equal(new[] { "x" }, Items);
        }

        [Theory]
        [InlineData("b3")]
        [InlineData("c1")]
        public void AfterASectionIsRemoved_ItemsAddToALaterOrANewSection(string added)
        {
            _frame.CategorySelector = s => s.Substring(0, 1);
            var items = new ObservableCollection<string> { "a1", "b1", "b2" };
            Show(items);

            // Removing a1 empties section a; "b3" should then join section b, and "c1" should
            // start a new section.
            items.RemoveAt(0);
            items.Add(added);

            Assert.Equal(new[] { "b1", "b2", added }, Items);
        }

        [Fact]
        public void AnItemOfANewCategoryInsertedWithinTheList_ReloadsTheViewAfterTheBatch()
        {
            _frame.CategorySelector = s => s.Substring(0, 1);
            var items = new ObservableCollection<string> { "a1", "b1" };
            Show(items);

            // "c1" brings a new category between two existing ones, not at the end of the list.
            items.Insert(1, "c1");

            Assert.Equal(new[] { "a1", "c1", "b1" }, Items);
        }

        /// <summary>
        /// Tap 0 is refused by Selectable and tap 2 by Highlightable, so neither clicks. With
        /// multiple selection, the fifth tap deselects b without a click and the sixth selects it
        /// again, which leaves b after d: [3, 1].
        /// </summary>
        [Theory]
        [InlineData(false, "b d b b", new[] { 1 })]
        [InlineData(true, "b d b", new[] { 3, 1 })]
        public void TapItem_SelectsAndClicks_UnlessAManagedCellRefuses(bool multiple, string clicks, int[] selected)
        {
            _view.AllowsMultipleSelection = multiple;
            Show("a", "b", "c", "d");
            CellAt(0).Selectable = false;
            CellAt(2).Highlightable = false;

            foreach (var item in new[] { 0, 1, 2, 3, 1, 1 })
                _view.TapItem(Path(item));

            Assert.Equal(clicks, string.Join(" ", _clicks));
            Assert.Equal(selected, _frame.SelectedItemsIndexes);
            // The two sets are sorted before comparing because the view's index paths carry no
            // selection order.
            Assert.Equal(selected.Order(), _view.GetIndexPathsForSelectedItems().Select(p => p.Item).Order());
        }

        [Fact]
        public void WithSelectionOff_CellGesturesClickAndLongClickOnce()
        {
            var longClicks = new List<string>();
            _frame.ItemLongClicked += longClicks.Add;
            _view.AllowsSelection = false;
            Show("a", "b");
            // Reloading reuses the cells; a second pair of gestures would make one tap click
            // twice.
            _view.ReloadData(); // reused cells keep one pair of gestures

            _view.TapItem(Path(1));
            CellAt(0).GestureRecognizers.OfType<UILongPressGestureRecognizer>().Single().Recognize();

            Assert.Equal(new[] { "b" }, _clicks);
            Assert.Equal(new[] { "a" }, longClicks);
        }

        [Fact]
        public void ScrollManager_OfTheProvidersSource_EndsAtTheBottomEdge_WherePagingAsksOnce()
        {
            var page = new TaskCompletionSource<bool>();
            var requests = 0;
            var provider = new Provider();
            _frame.ExtendBy<ICollectionViewSourceProvider>(provider);
            // The callback counts requests and returns a task that is still pending, so the page
            // stays loading until the test completes it.
            _frame.ExtendBy(new VirtuallyScrollableFrame(() => { requests++; return page.Task; }));
            Show(Enumerable.Range(0, 10).Select(i => "item" + i));
            var scroll = _frame.As<IScrollManager>();
            // With a 1000-high content in a 600-high view, the bottom edge is at offset 1000 - 600
            // = 400.
            _view.ContentSize = new CGSize(50, 1000);

            Assert.Same(provider.Source, _view.Source);
            Assert.Equal(10, scroll.GetVisibleItems().Length);
            scroll.ScrollToItem("item5", ScrollPosition.Top, false);
            Assert.Equal(300, scroll.ScrollOffset);
            Assert.Equal(_frame.DataSource.Skip(5), scroll.GetVisibleItems().Cast<string>());
            foreach (var y in new[] { 399, 400, 450 })
            {
                scroll.ScrollOffset = y;
                // 399 is short of the end, while 400 and 450 are at it. Reaching the end twice
                // while the page is still loading must ask only once.
                Assert.Equal(y >= 400, scroll.IsScrolledToEnd());
            }
            Assert.Equal(1, requests);

            page.SetResult(true); // the loaded page is reported on another thread
            // Waits up to 1000 ms for LoadingNextPage to clear, because the completion is reported
            // on another thread.
            Assert.True(SpinWait.SpinUntil(() => !((UICollectionViewSourceAdapter)_view.Source).LoadingNextPage, 1000));
            scroll.ScrollOffset = 460;
            // Offset 460 reaches the end again after the load has finished, so a second page is
            // asked for.
            Assert.Equal(2, requests);
        }

        private class Provider : ICollectionViewSourceProvider
        {
            public UICollectionViewSource Source;

            /// <summary>
            /// The created source is kept so the test can check that the view uses it.
            /// </summary>
            public UICollectionViewSource CreateSource(IListFrame frame, UICollectionView view) => Source = new UICollectionViewSourceAdapter(frame, view);
        }

        /// <summary>
        /// Log records each bind as "+item" and each unbind as "-item". Place holds the last
        /// position update, and Selectable and Highlightable feed the selection overrides.
        /// </summary>
        private class Cell : ManagedCollectionViewCell, IBindableCell, IUnbindable
        {
            public string Item, Place, Log = "";
            public bool Selectable = true, Highlightable = true;

            public void BindItem(object item)
            {
                Item = (string)item;
                Log += "+" + item;
            }

            public void Update(ItemPositionEnum sectionPosition, ItemPositionEnum tablePosition) => Place = $"{TableListTests.Names[(int)sectionPosition]} {TableListTests.Names[(int)tablePosition]}";

            public nfloat CalculateHeight(object item, nfloat width) => 50;

            public void Unbind() => Log += "-" + Item;

            protected override bool ShouldSelect() => Selectable;

            protected override bool ShouldHighlight() => Highlightable;
        }

        private class SectionView : UICollectionReusableView, IBindableSupplementaryView<UICollectionView, UICollectionViewSource>
        {
            public string Bound;

            /// <summary>
            /// The result joins model, kind and section index, such as "A Header 0", so one string
            /// shows what was bound.
            /// </summary>
            public void BindSection(UICollectionView view, UICollectionViewSource source, object model, int index, UICollectionElementKindSection kind) => Bound = $"{model} {kind} {index}";

            public void OnWillDisplay() { }

            public nfloat CalculateHeight(UICollectionView view, object model, UICollectionElementKindSection kind, nfloat width) => 20;
        }
    }
}
