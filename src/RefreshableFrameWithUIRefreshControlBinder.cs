/*
 * Links a pull-to-refresh control to a RefreshableFrame. A user pull starts the frame's refresh,
 * and the frame's OnRefreshed event ends the control's refreshing state.
 */
using System;
using UIKit;

namespace EnCore
{
    /// <inheritdoc />
    public class RefreshableFrameWithUIRefreshControlBinder : BindingController<UIRefreshControl, RefreshableFrame>
    {
        /// <inheritdoc />
        protected override void Bind()
        {
            View.ValueChanged += ViewRefresh;
            Frame.OnRefreshed += FrameOnRefreshed;
            View.Enabled = true;
        }

        private void FrameOnRefreshed(RefreshResultEnum result)
        {
            // The result is ignored, so the spinner stops whatever outcome the refresh reports.
            View.EndRefreshing();
        }

        private void ViewRefresh(object sender, EventArgs e)
        {
            Frame.StartRefresh();
        }

        /// <inheritdoc />
        protected override void Unbind()
        {
            View.ValueChanged -= ViewRefresh;
            Frame.OnRefreshed -= FrameOnRefreshed;
            base.Unbind();
        }
    }
}
