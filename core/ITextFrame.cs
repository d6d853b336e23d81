namespace EnCore
{
    /// <summary>
    /// A frame that shows text.
    /// </summary>
    public interface ITextFrame : IFrame
    {
        string Text { get; }

        string DisplayText { get; }
    }
}
