namespace EnCore
{
    /// <summary>
    /// An image given by the path of its file.
    /// </summary>
    public interface IUriImageFrame : IFrame
    {
        string Uri { get; }
    }
}
