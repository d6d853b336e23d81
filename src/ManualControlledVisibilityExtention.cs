/*
 * A frame extension whose IManualControlledVisibility instance is itself; calls made through that
 * interface go to the settable ApplyVisualState delegate.
 */
using System;
using EnCore;
using UIKit;

namespace EnCore
{

    public class ManualControlledVisibilityExtention : FrameExtention<IManualControlledVisibility>, IManualControlledVisibility
    {
        public Action<UIView, bool> ApplyVisualState { get; set; }

        public override IManualControlledVisibility Instance { get => this; }

        void IManualControlledVisibility.ApplyVisualState(object view, bool visible)
        {
            // Views that are not UIView are ignored, so the delegate only ever receives a UIView.
            if (view is not UIView uiview)
                return;
            ApplyVisualState(uiview, visible);
        }
    }
}
