/*
 * Starts the activity indicator's animation while the frame's Exists is true and stops it when
 * Exists is false.
 */
using EnCore;
using UIKit;


namespace EnCore
{
    public class IndicatorFrameWithUIActivityIndicatorBinder : BindingController<UIActivityIndicatorView, IndicatorFrame>
    {
        protected override void Bind()
        {
            SubscribeOnPropertyChanged(Frame, nameof(Frame.Exists), OnExistsChanged);

            // Called once directly, so the indicator matches the current value before any change
            // arrives.
            OnExistsChanged();
        }

        void OnExistsChanged()
        {
            if (Frame.Exists)
            {
                View.StartAnimating();
            }
            else
            {
                View.StopAnimating();
            }
        }
    }
}
