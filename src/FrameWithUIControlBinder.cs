/*
 * Mirrors a frame's selection and enabled state onto a UIControl and reapplies both whenever the
 * frame reports "State" or "Selected".
 */
using EnCore;
using UIKit;
using Foundation;
using System.ComponentModel;

namespace EnCore
{
    public class FrameWithUIControlBinder : BindingController<UIControl, IFrame>
    {
        /// <summary>
        /// The current state is applied first; the handler then keeps it in sync.
        /// </summary>
        protected override void Bind()
        {
            UpdateEnablingState();
            Frame.PropertyChanged += OnFramePropertyChanged;
        }

        void OnFramePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "State")
            {
                UpdateEnablingState();
            }

            if(args.PropertyName == "Selected")
            {
                UpdateEnablingState();
            }
        }

        protected override void Unbind()
        {
            Frame.PropertyChanged -= OnFramePropertyChanged;
            base.Unbind();
        }

        /// <summary>
        /// Both properties are reset together, whichever of the two events fired.
        /// </summary>
        void UpdateEnablingState()
        {
            View.Selected = Frame.Selected;
            View.Enabled = Frame.IsEnabled();
        }
    }

}
