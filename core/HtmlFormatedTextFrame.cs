namespace EnCore
{
    /// <summary>
    /// A frame whose DisplayText is HTML.
    /// </summary>
    public class HtmlFormatedTextFrame : Frame
    {
        private string _displayText;

        public string DisplayText
        {
            get => _displayText;
            set => SetProperty(ref _displayText, value);
        }
    }
}
