/*
 * Stores the values of a progress bar and raises PropertyChanged when any of them changes.
 */
namespace EnCore
{
    /// <summary>
    /// Plain <see cref="IProgressBarFrame"/>.
    /// </summary>
    public class ProgressBarFrame : Frame, IProgressBarFrame
    {
        private double _value;
        private double _minValue;
        /// <summary>
        /// Starts at 1, so a new bar spans 0 to 1 and a Value of 0.5 sits halfway.
        /// </summary>
        private double _maxValue = 1;

        public double Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public double MinValue
        {
            get => _minValue;
            set => SetProperty(ref _minValue, value);
        }

        public double MaxValue
        {
            get => _maxValue;
            set => SetProperty(ref _maxValue, value);
        }
    }
}
