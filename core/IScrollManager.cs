namespace EnCore
{
    /// <summary>
    /// Scrolls a bound list; the list's binder registers itself on the frame.
    /// </summary>
    public interface IScrollManager
    {
        void ScrollToItem(object item, ScrollPosition position, bool animated);

        void ScrollToItem(int index, ScrollPosition position, bool animated);

        bool IsItemVisible(object item);

        bool IsScrolledToEnd();

        bool IsScrolledToStart();

        object[] GetVisibleItems();

        void ScrollToOffsetAnimated(int offset, float duration);

        float ScrollOffset { get; set; }

        float MaxScrollOffset { get; }
    }
}
