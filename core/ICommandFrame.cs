namespace EnCore
{
    /// <summary>
    /// A frame that runs an action.
    /// </summary>
    public interface ICommandFrame : IFrame
    {
        void Execute();
    }
}
