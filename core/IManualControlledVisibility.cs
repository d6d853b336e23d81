namespace EnCore
{
    /// <summary>
    /// Lets the app show or hide a frame's view itself.
    /// </summary>
    public interface IManualControlledVisibility
    {
        void ApplyVisualState(object view, bool visible);
    }
}
