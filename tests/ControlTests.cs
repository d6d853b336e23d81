/*
 * Binds presentation frames to UIKit controls through BindFrame and checks both directions. Frame
 * state and values drive the view, and simulated touches, taps, value changes and refreshes reach
 * the frame or its command. xUnit builds a fresh instance for each test method, so the constructor
 * starts the test app before every test and _executed begins at zero. All commands made by
 * NewCommand add to that one counter, so a test asserts the total runs across every command it
 * created.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EnCore.Presentation;
using UIKit;
using Xunit;

namespace EnCore.iOS.Tests
{
    /// <summary>
    /// Commands, visibility and state, progress, choice, refresh, images, unbindable
    /// views and the picker model.
    /// </summary>
    public class ControlTests
    {
        /// <summary>
        /// Number of times any command from NewCommand has run in the current test.
        /// </summary>
        private int _executed;

        public ControlTests()
        {
            TestApp.Start();
        }

        /// <summary>
        /// Each command built here increments _executed when run, so a run shows without keeping a
        /// reference to the command.
        /// </summary>
        private CommandFrame NewCommand() => new CommandFrame(() => _executed++);

        [Fact]
        public void AControlsTouchRunsTheCommandUnlessTheFrameIsDisabled()
        {
            var command = NewCommand();
            var button = new UIButton();
            button.BindFrame(command);

            // The first touch runs the command, making the count 1. After the frame is disabled
            // the same touch is ignored, so the count stays 1 and the control is disabled.
            button.SendActionForControlEvents(UIControlEvent.TouchUpInside);
            command.State = FrameState.Disabled;
            button.SendActionForControlEvents(UIControlEvent.TouchUpInside);

            Assert.Equal(1, _executed);
            Assert.False(button.Enabled);
            // A control gets its touches through control events, so binding adds no gesture
            // recognizer to it, unlike the plain view in the tap test.
            Assert.Null(button.GestureRecognizers);
        }

        [Fact]
        public void ABarButtonRunsTheCommandAndAHiddenOneLosesItsTintUntilShown()
        {
            var command = NewCommand();
            var tint = UIColor.FromRGB(10, 20, 30);
            // The tint is set before binding so the test can later check that exactly this object
            // comes back after hiding.
            var barButton = new UIBarButtonItem("Go", UIBarButtonItemStyle.Plain, null) { TintColor = tint };
            barButton.BindFrame(command);

            barButton.Click();
            Assert.Equal(1, _executed);

            // Hidden clears the tint and disables the item, and a click while hidden does not run
            // the command.
            command.State = FrameState.Hidden;
            Assert.Null(barButton.TintColor);
            Assert.False(barButton.Enabled);
            barButton.Click();
            Assert.Equal(1, _executed);

            // Passing through a second hidden state before Default checks that the tint saved at
            // the first hiding is not replaced by the cleared null, so the very same object is
            // restored.
            command.State = FrameState.Hidden | FrameState.Disabled;
            command.State = FrameState.Default;
            Assert.Same(tint, barButton.TintColor);
            Assert.True(barButton.Enabled);
        }

        [Fact]
        public void ATapOnAPlainViewRunsTheCommandButNotForItemViewModels()
        {
            var view = new UIView();
            view.BindFrame(NewCommand());
            // A plain view has no control events, so binding adds a tap recognizer, and firing it
            // runs the command once.
            view.GestureRecognizers[0].Recognize();
            Assert.Equal(1, _executed);

            var itemView = new UIView();
            // The same binding for a frame that also implements IItemVM adds no recognizer at all.
            itemView.BindFrame(new ItemCommand());
            Assert.Null(itemView.GestureRecognizers);
        }

        /// <summary>
        /// A command with an empty action whose only role is to carry the IItemVM interface.
        /// </summary>
        private class ItemCommand : CommandFrame, IItemVM
        {
            public ItemCommand() : base(() => { })
            {
            }
        }

        [Fact]
        public void VisibilityHidesTheViewOrGoesToTheManualExtension()
        {
            var frame = NewCommand();
            var view = new UIView();
            view.BindFrame(frame);
            frame.State = FrameState.Hidden;
            Assert.True(view.Hidden);
            frame.State = FrameState.Default;
            Assert.False(view.Hidden);

            var applied = new List<bool>();
            var manual = NewCommand();
            // With this extension the binder hands visibility to ApplyVisualState instead of
            // setting Hidden. It reports true at binding and false when the state becomes Hidden,
            // while the view's own Hidden stays false.
            manual.ExtendBy(new ManualControlledVisibilityExtention { ApplyVisualState = (v, visible) => applied.Add(visible) });
            var manualView = new UIView();
            manualView.BindFrame(manual);
            manual.State = FrameState.Hidden;
            Assert.Equal(new[] { true, false }, applied);
            Assert.False(manualView.Hidden);
        }

        [Fact]
        public void AControlFollowsSelectedAndEnabled()
        {
            var frame = NewCommand();
            var button = new UIButton();
            button.BindFrame(frame);
            frame.Selected = true;
            Assert.True(button.Selected);
            frame.State = FrameState.Disabled;
            Assert.False(button.Enabled);
        }

        [Fact]
        public void ProgressShowsTheRatioAndTheSpinnerFollowsLoading()
        {
            // The bar shows (Value − MinValue) / (MaxValue − MinValue). That is (15 − 10) / (30 −
            // 10) = 0.25 here, and (25 − 10) / 20 = 0.75 after the change below.
            var frame = new ProgressBarFrame { MinValue = 10, MaxValue = 30, Value = 15 };
            var progress = new UIProgressView();
            var spinner = new UIActivityIndicatorView();
            progress.BindFrame(frame);
            spinner.BindFrame(frame);
            Assert.Equal(0.25f, progress.Progress);
            Assert.False(spinner.IsAnimating);

            frame.Value = 25;
            frame.State = FrameState.Loading;
            Assert.Equal(0.75f, progress.Progress);
            Assert.True(spinner.IsAnimating);
            // Loading alone animates the spinner, but Loading combined with Hidden stops it,
            // matching IsVisible(FrameState.Loading) in the core tests.
            frame.State = FrameState.Loading | FrameState.Hidden;
            Assert.False(spinner.IsAnimating);
        }

        [Fact]
        public void AnIndicatorSpinsWhileItExists()
        {
            var frame = new IndicatorFrame { Exists = true };
            var spinner = new UIActivityIndicatorView();
            spinner.BindFrame(frame);
            Assert.True(spinner.IsAnimating);
            frame.Exists = false;
            Assert.False(spinner.IsAnimating);
        }

        [Fact]
        public void ARadioGroupsItemsBecomeSegmentsAndTheSelectionGoesBothWays()
        {
            var frame = new RadioGroupFrame { Items = new List<string> { "a", "b", "c" }, SelectedItemIndex = 1 };
            var segments = new UISegmentedControl();
            segments.BindFrame(frame);
            Assert.Equal(3, (int)segments.NumberOfSegments);
            Assert.Equal("c", segments.TitleAt(2));
            Assert.Equal(1, (int)segments.SelectedSegment);

            // Setting SelectedSegment in code does not fire UIKit's action, so the test sends
            // ValueChanged itself to push index 2 into the frame.
            segments.SelectedSegment = 2;
            segments.SendActionForControlEvents(UIControlEvent.ValueChanged);
            Assert.Equal(2, frame.SelectedItemIndex);
            // Replacing the items keeps the selected index 2.
            frame.Items = new List<string> { "x", "y", "z" };
            Assert.Equal(2, (int)segments.SelectedSegment);

            // An out-of-range index becomes -1, meaning no selection, in both the control and the
            // frame.
            frame.SelectedItemIndex = -5;
            Assert.Equal(-1, (int)segments.SelectedSegment);
            Assert.Equal(-1, frame.SelectedItemIndex);
        }

        [Fact]
        public void PullingToRefreshRunsTheRefreshAndItsEndStopsTheSpinner()
        {
            var refreshes = 0;
            var frame = new RefreshableFrame(() => { refreshes++; return Task.FromResult(RefreshResultEnum.Success); });
            var control = new UIRefreshControl();
            control.BindFrame(frame);

            // BeginRefreshing plus ValueChanged imitates a user pull. The delegate returns an
            // already completed task, so when the call returns the refresh has run once and the
            // spinner has ended.
            control.BeginRefreshing();
            control.SendActionForControlEvents(UIControlEvent.ValueChanged);

            Assert.Equal(1, refreshes);
            Assert.False(control.Refreshing);
        }

        [Fact]
        public void AnImageLoadsFromItsPathOnceTheMainLoopRunsAndNullClearsItEvenWhileLoading()
        {
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            var frame = new UriImageFrame { Uri = path };
            var imageView = new UIImageView();
            var pathView = new UIImageView();

            imageView.BindFrame(frame);
            pathView.BindFrame(path);
            // Loading is deferred, so nothing appears until the main loop runs.
            Assert.Null(imageView.Image);
            TestApp.RunMainLoop(0.3);
            Assert.NotNull(imageView.Image);
            Assert.NotNull(pathView.Image);

            frame.Uri = null;
            // Binding null to the path-bound view, like setting the frame's Uri to null, clears
            // the image at once.
            pathView.BindFrame(null);
            Assert.Null(imageView.Image);
            Assert.Null(pathView.Image);

            // A path followed by null before the main loop runs checks that the pending load does
            // not put an image back once it finishes.
            frame.Uri = path;
            frame.Uri = null;
            TestApp.RunMainLoop(0.3);
            Assert.Null(imageView.Image);
            File.Delete(path);
        }

        /// <summary>
        /// Counts how often the binder calls the view's own Unbind.
        /// </summary>
        private class UnbindableView : UIView, IUnbindable
        {
            public int Unbinds;

            public void Unbind() => Unbinds++;
        }

        [Fact]
        public void AnUnbindableViewIsUnboundWithItsBinding()
        {
            var view = new UnbindableView();
            view.BindFrame(NewCommand());
            // Unbinding also calls IUnbindable.Unbind on the view exactly once.
            FrameBinder.Unbind(view);
            Assert.Equal(1, view.Unbinds);
        }

        [Fact]
        public void ThePickerModelGivesItsListsAndRecordsTheRowSelected()
        {
            // Each list is one picker component: the first has rows "a" and "b", the second has
            // row "x".
            var model = new DefaultPickerModel(new List<string> { "a", "b" }, new List<string> { "x" });
            var picker = new UIPickerView();
            Assert.Equal(2, (int)model.GetComponentCount(picker));
            Assert.Equal(1, (int)model.GetRowsInComponent(picker, 1));
            // GetTitle takes the row, then the component. Row 1 of component 0 is "b", and row 5,
            // past the list, gives an empty title.
            Assert.Equal("b", model.GetTitle(picker, 1, 0));
            Assert.Equal(string.Empty, model.GetTitle(picker, 5, 0));

            // Row 1 of component 0 selects "b". Row 3 does not exist in that component, so the
            // second call leaves the selection as it was.
            model.Selected(picker, 1, 0);
            model.Selected(picker, 3, 0);
            Assert.Equal("b", model.SelectedItem);
            Assert.Equal(1, model.SelectedItemIndex);
        }
    }
}
