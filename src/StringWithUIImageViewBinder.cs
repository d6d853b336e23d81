/*
 * Shows the image file whose path is the bound string and needs no unbinding. The load is posted
 * through the global queue back onto the main queue. A null string clears the image at once.
 */
using CoreFoundation;
using UIKit;
using Foundation;

namespace EnCore
{
    public class StringWithUIImageViewBinder : BindingController<UIImageView, string>
    {
        protected override bool NeedUnbind { get { return false; } }

        protected override void Bind()
        {
            if (Frame != null)
            {
                DispatchQueue.GetGlobalQueue(DispatchQueuePriority.Default).DispatchAsync(delegate
                {
                    DispatchQueue.MainQueue.DispatchAsync(() =>
                    {
                        // The load runs after Bind has returned, so the view is checked again
                        // here.
                        if (View == null)
                            return;
                        
                        View.Image = UIImage.FromFile(Frame);
                    });
                });
            }
            else
            {
                View.Image = null;
            }
        }
    }
}
