using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace EnCore
{
    /// <summary>
    /// The keyboard an editor asks for.
    /// </summary>
    public enum InputType
    {
        Default,
        Email,
        Number,
        Phone,
        TextPassword,
    }

    /// <summary>
    /// What an editor asks of the app, from its return key or Done button.
    /// </summary>
    public enum EditorRequestType
    {
        Default,
        Next,
        Send,
        Search,
        Go,
        Done,
        Confirm,
    }

    /// <summary>
    /// What a date editor edits.
    /// </summary>
    public enum DateInputMode
    {
        DateTime,
        Date,
        Time,
        TimeShort,
        DateAndTime,
        TimeAndDuration,
    }

    /// <summary>
    /// How a date editor is shown; Default leaves it to the platform.
    /// </summary>
    public enum DateInputStyle
    {
        Default,
        Wheels,
        Inline,
        Compact,
        Calendar,
        Rounded,
    }

    /// <summary>
    /// A frame whose text the user edits.
    /// </summary>
    public interface ITextEditorFrame : ITextFrame
    {
        new string Text { get; set; }

        string DisplayHint { get; }

        bool Active { get; set; }

        InputType InputType { get; }

        EditorRequestType ReturnKeyType { get; }

        int MaxLength { get; }

        bool DoneToolbarRequired { get; }

        string DoneToolbarButtonName { get; }

        void RequestEditorAction(EditorRequestType requestType);
    }

    /// <summary>
    /// A frame that picks a date and time, or types one.
    /// </summary>
    public interface IDateTimeFrame : IFrame
    {
        DateTime? SelectedDate { get; set; }

        DateTime? MinDate { get; }

        DateTime? MaxDate { get; }

        int MinuteInterval { get; }

        TimeZoneInfo TimeZone { get; }

        DateInputMode Mode { get; }

        DateInputStyle Style { get; }

        string ReadFormat { get; }

        string Text { get; set; }

        string DisplayText { get; }

        string DisplayHint { get; }

        bool Active { get; set; }

        bool DoneToolbarRequired { get; }

        string DoneToolbarButtonName { get; }

        void RequestEditorAction(EditorRequestType requestType);
    }

    /// <summary>
    /// What editor frames share: the hint, the editing flag, the Done toolbar and the requests
    /// sent to the app. Editor frames start Valid.
    /// </summary>
    public abstract class EditorFrame : Frame
    {
        private string _displayHint;
        private bool _active;
        private bool _doneToolbarRequired;
        private string _doneToolbarButtonName;

        /// <summary>
        /// Raised by <see cref="RequestEditorAction"/>.
        /// </summary>
        public event Action<EditorRequestType> EditorActionRequested;

        protected EditorFrame()
        {
            State = FrameState.Valid;
        }

        public string DisplayHint
        {
            get => _displayHint;
            set => SetProperty(ref _displayHint, value);
        }

        public bool Active
        {
            get => _active;
            set => SetProperty(ref _active, value);
        }

        public bool DoneToolbarRequired
        {
            get => _doneToolbarRequired;
            set => SetProperty(ref _doneToolbarRequired, value);
        }

        public string DoneToolbarButtonName
        {
            get => _doneToolbarButtonName;
            set => SetProperty(ref _doneToolbarButtonName, value);
        }

        public void RequestEditorAction(EditorRequestType requestType) => EditorActionRequested?.Invoke(requestType);
    }

    /// <summary>
    /// Edits a value of type T as text: Text is converted to Value when it can be, and Value
    /// shows as Text; DisplayText is the value through Format when one is given.
    /// </summary>
    public class ValueEditorFrame<T> : EditorFrame, ITextEditorFrame
    {
        private T _value;
        private string _text;
        private InputType _inputType;
        private EditorRequestType _returnKeyType;
        private int _maxLength;

        public Func<T, string> Format { get; set; }

        public T Value
        {
            get => _value;
            set
            {
                if (SetProperty(ref _value, value))
                    SetText(Convert.ToString(value));
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                // Text that is no T leaves Value as it was; both fields hold the new state before either is announced.
                var converter = TypeDescriptor.GetConverter(typeof(T));
                var oldValue = _value;
                if (converter.IsValid(value ?? string.Empty))
                    _value = (T)converter.ConvertFromString(value ?? string.Empty);
                SetText(value);
                if (!EqualityComparer<T>.Default.Equals(oldValue, _value))
                    RaisePropertyChanged(nameof(Value));
            }
        }

        public string DisplayText => Format != null ? Format(_value) : _text;

        public InputType InputType
        {
            get => _inputType;
            set => SetProperty(ref _inputType, value);
        }

        public EditorRequestType ReturnKeyType
        {
            get => _returnKeyType;
            set => SetProperty(ref _returnKeyType, value);
        }

        /// <summary>
        /// Zero or below means no limit.
        /// </summary>
        public int MaxLength
        {
            get => _maxLength;
            set => SetProperty(ref _maxLength, value);
        }

        private void SetText(string text)
        {
            if (SetProperty(ref _text, text, nameof(Text)))
                RaisePropertyChanged(nameof(DisplayText));
        }
    }

    /// <summary>
    /// Plain <see cref="IDateTimeFrame"/>: picking or typing a date sets SelectedDate, and Text
    /// and DisplayText follow it in ReadFormat (the culture's general format when none).
    /// </summary>
    public class DateTimeFrame : EditorFrame, IDateTimeFrame
    {
        private DateTime? _selectedDate;
        private DateTime? _minDate;
        private DateTime? _maxDate;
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
                if (!SetProperty(ref _selectedDate, value))
                    return;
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
