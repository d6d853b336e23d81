namespace EnCore
{
    /// <summary>
    /// Makes the views that only the app knows, such as its cells, by type and kind.
    /// </summary>
    public interface IViewFactory
    {
        object CreateView(string type, string kind);
    }
}
