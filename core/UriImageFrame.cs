/*
 * Holds the address of an image as a string, set through SetProperty.
 */
namespace EnCore
{
    /// <summary>
    /// Plain <see cref="IUriImageFrame"/>.
    /// </summary>
    public class UriImageFrame : Frame, IUriImageFrame
    {
        private string _uri;

        public string Uri
        {
            get => _uri;
            set => SetProperty(ref _uri, value);
        }
    }
}
