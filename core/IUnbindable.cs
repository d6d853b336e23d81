namespace EnCore
{
    /// <summary>
    /// A view that releases what it holds when its binding ends.
    /// </summary>
    public interface IUnbindable
    {
        void Unbind();
    }
}
