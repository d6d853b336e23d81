namespace EnCore
{
    /// <summary>
    /// Busy indicator: shown spinning while it Exists.
    /// </summary>
    public class IndicatorFrame : Frame
    {
        private bool _exists;

        public bool Exists
        {
            get => _exists;
            set => SetProperty(ref _exists, value);
        }
    }
}
