/*
 * Keeps a UIActivityIndicatorView spinning only while the frame reports itself visible in the
 * Loading state. Bind applies the current state once and then re-evaluates it each time the frame
 * announces a State change. Unbind removes that handler before the base cleanup runs.
 */
using System.ComponentModel;
using UIKit;

namespace EnCore
{
    /// <summary>
    /// Binder which bind a <see cref="IProgressBarFrame"/> with a <see cref="UIActivityIndicatorView"/> object
    /// </summary>
    public class ProgressBarFrameWithUIActivityIndicatorViewBinder : BindingController<UIActivityIndicatorView, IProgressBarFrame> 
    {
        /// <inheritdoc />
        protected override void Bind()
        {
            // Initial value
            UpdateAnimation();

            // Observe changes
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
            // Other property notifications are ignored, so the spinner is re-checked only on State
            // changes.
            if(args.PropertyName == nameof(Frame.State))
            {
                UpdateAnimation();
            }
        }

        private void UpdateAnimation()
        {
            // Both checks compare with IsAnimating, so start or stop is called only on a real
            // change; repeated notifications that leave visibility unchanged leave the view
            // untouched.
            if (Frame.IsVisible(FrameState.Loading) && !View.IsAnimating)
            {
                View.StartAnimating();
            }

            if (!Frame.IsVisible(FrameState.Loading) && View.IsAnimating)
            {
                View.StopAnimating();
            }
        }
    }
}
