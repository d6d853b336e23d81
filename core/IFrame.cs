using System.ComponentModel;

namespace EnCore
{
    /// <summary>
    /// A view-model that a view is bound to.
    /// </summary>
    public interface IFrame : INotifyPropertyChanged
    {
        FrameState State { get; set; }

        bool Selected { get; set; }

        /// <summary>
        /// The extension given to ExtendBy that is a T (or a FrameExtention&lt;T&gt;'s Instance);
        /// null when there is none.
        /// </summary>
        T As<T>() where T : class;

        void ExtendBy<T>(T extension) where T : class;

        bool IsVisible();

        bool IsVisible(FrameState state);

        bool IsEnabled();

        bool IsEnabled(FrameState state);
    }
}
