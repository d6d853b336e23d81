/*
 * Checks the rules every binder relies on. These are how State flags map to IsVisible and
 * IsEnabled, and how As finds extensions. They also cover how binding a view again or unbinding it
 * cuts the view off from a frame, and how ValueEditorFrame keeps its last parsed value when typed
 * text does not parse.
 */
using UIKit;
using Xunit;

namespace EnCore.iOS.Tests
{
    /// <summary>
    /// The frame rules and the binding rules that every binder rests on.
    /// </summary>
    public class CoreTests
    {
        public CoreTests()
        {
            TestApp.Start();
        }

        /// <summary>
        /// The last row shows that IsVisible(Loading) needs the Loading flag and no Hidden flag, so
        /// Hidden | Loading gives false.
        /// </summary>
        [Theory]
        [InlineData(FrameState.Default, true, true, false)]
        [InlineData(FrameState.Hidden, false, true, false)]
        [InlineData(FrameState.Disabled, true, false, false)]
        [InlineData(FrameState.Loading, true, true, true)]
        [InlineData(FrameState.Hidden | FrameState.Loading, false, true, false)]
        public void VisibleAndEnabledFollowTheState(FrameState state, bool visible, bool enabled, bool visibleLoading)
        {
            var frame = new Frame { State = state };
            Assert.Equal(visible, frame.IsVisible());
            Assert.Equal(enabled, frame.IsEnabled());
            Assert.Equal(visibleLoading, frame.IsVisible(FrameState.Loading));
        }

        [Fact]
        public void AsFindsExtensionsAndTheirInstancesAndASecondExtensionReplacesTheFirst()
        {
            var frame = new Frame();
            Assert.Null(frame.As<IManualControlledVisibility>());

            var first = new ManualControlledVisibilityExtention();
            frame.ExtendBy(first);
            Assert.Same(first, frame.As<IManualControlledVisibility>());

            var second = new ManualControlledVisibilityExtention();
            // A second extension of the same kind replaces the first, and As finds it by its
            // concrete class as well as by its interface.
            frame.ExtendBy(second);
            Assert.Same(second, frame.As<ManualControlledVisibilityExtention>());
        }

        [Fact]
        public void BindingAgainUnbindsFirstAndUnbindStopsFollowing()
        {
            var first = new ValueEditorFrame<string> { Text = "one" };
            var second = new ValueEditorFrame<string> { Text = "two" };
            var label = new UILabel();

            label.BindFrame(first);
            // Binding again unbinds the first frame, so its later text change never reaches the
            // label.
            label.BindFrame(second);
            first.Text = "changed";
            Assert.Equal("two", label.Text);
            Assert.Same(second, label.GetBindedFrame());

            // After Unbind the label keeps its last text "two" and no longer follows the frame.
            label.Unbind();
            second.Text = "changed";
            Assert.Equal("two", label.Text);
            Assert.False(label.IsViewBinded());
        }

        [Fact]
        public void TextThatIsNoValueLeavesTheValue()
        {
            var frame = new ValueEditorFrame<int> { Text = "12" };
            Assert.Equal(12, frame.Value);
            // "12x" does not parse as an int, so Value stays 12 while DisplayText shows what was
            // typed.
            frame.Text = "12x";
            Assert.Equal(12, frame.Value);
            Assert.Equal("12x", frame.DisplayText);
        }
    }
}
