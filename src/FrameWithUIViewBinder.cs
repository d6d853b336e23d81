/*
 * Shows or hides a UIView to match the frame's visibility and reapplies it on each "State" change.
 * When the frame carries an IManualControlledVisibility extension, that extension applies the
 * visual state instead of Hidden being set directly.
 */
using EnCore;
using UIKit;
using Foundation;
using System.ComponentModel;

namespace EnCore
{
    public class FrameWithUIViewBinder : BindingController<UIView, IFrame>
    {
        protected override void Bind()
        {
            Frame.PropertyChanged += OnFramePropertyChanged;
            UpdateVisibility();
        }

        void OnFramePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "State")
            {
                UpdateVisibility();
            }
        }

        protected override void Unbind()
        {
            Frame.PropertyChanged -= OnFramePropertyChanged;
            base.Unbind();
        }

        void UpdateVisibility()
        {
            var view = View;

            // Nothing is done when no view is attached.
            if (view == null)
                return;

            var controlledVisibility = Frame.As<IManualControlledVisibility>();

            if (controlledVisibility == null)
            {
                view.Hidden = !Frame.IsVisible();
            }
            else
            {
                // The extension gets the view and the visibility flag and decides how to present
                // them.
                controlledVisibility.ApplyVisualState(view, Frame.IsVisible());
            }

        }
    }
}
