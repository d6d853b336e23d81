/*
 * Holds the state of a date editor: the chosen date, its limits, step, zone, mode and style, each
 * raising PropertyChanged through SetProperty when it changes. Setting SelectedDate rewrites Text
 * from DisplayText, so a view that shows Text sees the formatted date; the other properties are
 * stored as given.
 */
using System;

namespace EnCore
{
    /// <summary>
    /// Plain <see cref="IDateTimeFrame"/>: picking or typing a date sets SelectedDate, and Text
    /// and DisplayText follow it in ReadFormat (the culture's general format when none).
    /// </summary>
    public class DateTimeFrame : EditorFrame, IDateTimeFrame
    {
        private DateTime? _selectedDate;
        private DateTime? _minDate;
        private DateTime? _maxDate;
        /// <summary>
        /// Starts at 1, so minutes step one at a time until the app sets another interval.
        /// </summary>
        private int _minuteInterval = 1;
        private TimeZoneInfo _timeZone;
        private DateInputMode _mode;
        private DateInputStyle _style;
        private string _readFormat;
        private string _text;

        public DateTime? SelectedDate
        {
            get => _selectedDate;
            set
            {
                // An unchanged date returns here, leaving Text as the user typed it.
                if (!SetProperty(ref _selectedDate, value))
                    return;
                // Text raises its own change first, then DisplayText is announced here, since
                // DisplayText has no field of its own to notify from. A null date makes both null.
                Text = DisplayText;
                RaisePropertyChanged(nameof(DisplayText));
            }
        }

        public string DisplayText => _selectedDate?.ToString(string.IsNullOrEmpty(_readFormat) ? "g" : _readFormat);

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        public DateTime? MinDate
        {
            get => _minDate;
            set => SetProperty(ref _minDate, value);
        }

        public DateTime? MaxDate
        {
            get => _maxDate;
            set => SetProperty(ref _maxDate, value);
        }

        public int MinuteInterval
        {
            get => _minuteInterval;
            set => SetProperty(ref _minuteInterval, value);
        }

        public TimeZoneInfo TimeZone
        {
            get => _timeZone;
            set => SetProperty(ref _timeZone, value);
        }

        public DateInputMode Mode
        {
            get => _mode;
            set => SetProperty(ref _mode, value);
        }

        public DateInputStyle Style
        {
            get => _style;
            set => SetProperty(ref _style, value);
        }

        public string ReadFormat
        {
            get => _readFormat;
            set => SetProperty(ref _readFormat, value);
        }
    }
}
