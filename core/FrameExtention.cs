namespace EnCore
{
    /// <summary>
    /// Wraps an object that is handed out as a T by <see cref="IFrame.As{T}"/>.
    /// </summary>
    public abstract class FrameExtention<T>
    {
        public abstract T Instance { get; }
    }
}
