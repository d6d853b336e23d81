namespace EnCore
{
    /// <summary>
    /// A frame that shows a progress between MinValue and MaxValue; the Loading state means busy.
    /// </summary>
    public interface IProgressBarFrame : IFrame
    {
        double Value { get; }

        double MinValue { get; }

        double MaxValue { get; }
    }
}
