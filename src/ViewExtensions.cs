using Foundation;

namespace EnCore
{
    /// <summary>
    /// Binding calls on views (and bar items), through <see cref="FrameBinder"/>.
    /// </summary>
    public static class ViewExtensions
    {
        /// <summary>
        /// Creates and binds every registered binder that fits the view and the frame.
        /// </summary>
        public static void BindFrame(this NSObject view, object frame) => FrameBinder.Bind(view, frame);

        public static void Bind(this NSObject view, object frame) => BindFrame(view, frame);

        public static void Unbind(this NSObject view) => FrameBinder.Unbind(view);

        public static bool IsViewBinded(this NSObject view) => FrameBinder.IsViewBinded(view);

        public static object GetBindedFrame(this NSObject view) => FrameBinder.GetBindedFrame(view);
    }
}
