/*
 * Shows the frame's Value as a fraction of its MinValue to MaxValue range on a UIProgressView.
 * Bind sets the starting fraction without animation, then listens for changes to recompute it with
 * animation.
 */
using System.ComponentModel;
using UIKit;

namespace EnCore
{
    /// <summary>
    /// Binder which bind a <see cref="IProgressBarFrame"/> with a <see cref="UIProgressView"/> object
    /// </summary>
    public class ProgressBarFrameWithUIProgressViewBinder : BindingController<UIProgressView, IProgressBarFrame>
    {
        /// <inheritdoc />
        protected override void Bind()
        {
            // Set initial state
            View.SetProgress((float)(Frame.Value - Frame.MinValue) / (float)(Frame.MaxValue - Frame.MinValue), false);
            
            // Listen for changes
            Frame.PropertyChanged += OnFramePropertyChanged;
        }

        /// <inheritdoc />
        protected override void Unbind()
        {
            Frame.PropertyChanged -= OnFramePropertyChanged;
            base.Unbind();
        }

        private void OnFramePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A change to any of the three values shifts the fraction, so all three share one
                // recomputation.
                case nameof(Frame.Value):
                case nameof(Frame.MaxValue):
                case nameof(Frame.MinValue):
                    // Example: Value 30, MinValue 10, MaxValue 60 gives (30 - 10) / (60 - 10) =
                    // 0.4.
                    View.SetProgress((float)(Frame.Value - Frame.MinValue) / (float)(Frame.MaxValue - Frame.MinValue), true);
                    break;
            }
        }
    }
}
