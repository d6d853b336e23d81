using System.ComponentModel;
using CoreFoundation;
using UIKit;

namespace EnCore
{
    /// <summary>
    /// Loads the image named by the frame's Uri as a local file path through UIImage.FromFile.
    /// </summary>
    public class UriImageFrameWithUIImageViewBinder : BindingController<UIImageView, IUriImageFrame>
    {
        #region BindingController Members

        protected override void Bind()
        {
            Frame.PropertyChanged += OnFramePropertyChanged;
            UpdateSource();
        }

        protected override void Unbind()
        {
            Frame.PropertyChanged -= OnFramePropertyChanged;
            base.Unbind();
        }

        private void OnFramePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Uri")
            {
                UpdateSource();
            }
        }

        private void UpdateSource()
        {
            if (Frame.Uri != null)
            {
                // The hop through the global queue only defers the work; the image is still loaded
                // on the main queue, because UIKit views must be touched there.
                DispatchQueue.GetGlobalQueue(DispatchQueuePriority.Default).DispatchAsync(() =>
                {
                    DispatchQueue.MainQueue.DispatchAsync(
                        () =>
                        {
                            // The binding may have been released, or the Uri cleared, before the
                            // queued block runs; either ends the update quietly.
                            if (View == null || Frame.Uri == null)
                            {
                                return;
                            }

                            View.Image = UIImage.FromFile(Frame.Uri);
                        });
                });
            }
            else
            {
                // A null Uri clears the image at once on the calling thread; a pending load then
                // finds the Uri cleared and leaves the image cleared.
                View.Image = null;
            }
        }

        #endregion
    }
}
