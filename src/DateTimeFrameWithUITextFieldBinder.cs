/*
 * Binds a UITextField to a date-time frame, either through a UIDatePicker as the input view or, in
 * Inline style, through typed digits on a number pad. Bind pushes every frame value into the
 * picker and field, then frame PropertyChanged events keep them in step. Picker changes and Done
 * write SelectedDate back under _blockTimeUpdate so the echo does not reset the picker. When
 * editing starts the field shows raw Text; when it ends, inline text is parsed, clamped to MinDate
 * and MaxDate, and the formatted DisplayText is shown.
 */
using System;
using System.ComponentModel;
using Foundation;
using UIKit;
using EnCore.Helpers;
using CoreGraphics;
using System.Text.RegularExpressions;

namespace EnCore
{
    public class DateTimeFrameWithUITextFieldBinder : BindingController<UITextField, IDateTimeFrame>
    {
        UIDatePicker _picker;

        /// <summary>
        /// Set while this binder itself writes SelectedDate, so the PropertyChanged it raises does
        /// not push the same value back into the picker.
        /// </summary>
        volatile bool _blockTimeUpdate;

        protected override void Bind()
        {
            // The picker is created once per binding and kept in _picker, because UpdateMode
            // switches InputView between it and the keyboard.
            View.InputView = _picker = new UIDatePicker();

            Frame.PropertyChanged += OnPropertyChanged;

            _picker.ValueChanged += OnValueChanged;

            View.EditingDidBegin += OnEditingDidBegin;
            View.EditingDidEnd += OnEditingDidEnd;
            View.EditingChanged += OnViewTextChanged;
            View.ShouldChangeCharacters = ShouldChange;

            // The range is set before the date, so the picker receives its bounds before the
            // initial value; the initial date is set without animation.
            UpdateMinDate();
            UpdateMaxDate();
            UpdateDate(false);
            UpdateText();
            UpdateInterval();
            UpdateTimeZone();
            UpdateMode();
            UpdateStyle();
            UpdateHint();
            if (Frame.DoneToolbarRequired)
                UpdateDoneToolbar();
        }

        bool ShouldChange(UITextField textField, NSRange range, string replacementString)
        {
            // Outside Inline style every typed edit is rejected, so values come only from the
            // picker. In Inline style only digits pass: an empty replacement (deletion) matches,
            // while "." is refused.
            if (Frame.Style != DateInputStyle.Inline)
                return false;
            return Regex.IsMatch(replacementString, @"^[0-9]*$");
        }

        void OnViewTextChanged(object sender, EventArgs e)
        {
            // Raw typed text is copied to the frame on every edit.
            Frame.Text = View.Text;
        }
        void OnValueChanged(object sender, EventArgs e)
        {

            // The picker's NSDate converts to a UTC DateTime, which is turned into local time
            // before it is stored.
            _blockTimeUpdate = true;

            Frame.SelectedDate = ((DateTime)_picker.Date).ToLocalTime();

            _blockTimeUpdate = false;
        }

        protected override void Unbind()
        {
            View.ShouldChangeCharacters = null;
            _picker.ValueChanged -= OnValueChanged;
            Frame.PropertyChanged -= OnPropertyChanged;

            View.EditingDidBegin -= OnEditingDidBegin;
            View.EditingDidEnd -= OnEditingDidEnd;
            View.EditingChanged -= OnViewTextChanged;
            View.InputView = null;
            // The toolbar is removed only if the frame still requires it.
            if (Frame.DoneToolbarRequired)
                DoneToolbarHelper.RemoveDoneToolbar(View);

            base.Unbind();
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This name is a string literal, unlike the nameof checks below.
            if (e.PropertyName == "DisplayText")
            {
                UpdateText();
            }
            if (e.PropertyName == nameof(IDateTimeFrame.SelectedDate))
            {
                UpdateDate(true);
            }
            if (e.PropertyName == nameof(IDateTimeFrame.MinDate))
            {
                UpdateMinDate();
            }
            if (e.PropertyName == nameof(IDateTimeFrame.MaxDate))
            {
                UpdateMaxDate();
            }
            if (e.PropertyName == nameof(IDateTimeFrame.MinuteInterval))
            {
                UpdateInterval();
            }
            if (e.PropertyName == nameof(IDateTimeFrame.TimeZone))
            {
                UpdateTimeZone();
            }
            if (e.PropertyName == nameof(IDateTimeFrame.Mode))
            {
                UpdateMode();
            }
            if (e.PropertyName == nameof(IDateTimeFrame.DisplayHint))
            {
                UpdateHint();
            }
            // A change of either the flag or the button title rebuilds or removes the toolbar.
            if (e.PropertyName == nameof(IDateTimeFrame.DoneToolbarRequired))
            {
                UpdateDoneToolbar();
            }

            if (e.PropertyName == nameof(IDateTimeFrame.DoneToolbarButtonName))
            {
                UpdateDoneToolbar();
            }
            if (e.PropertyName == nameof(IDateTimeFrame.Style))
            {
                UpdateStyle();
            }
        }

        /// <summary>
        /// Inline style drops the picker and shows a number pad; TimeShort is shown with a
        /// time picker.
        /// </summary>
        void UpdateMode()
        {
            if (Frame.Style == DateInputStyle.Inline)
            {
                View.InputView = null;
                View.KeyboardType = UIKeyboardType.NumberPad;
                return;
            }

            // Leaving Inline style puts the picker back as the input view.
            View.InputView = _picker;

            switch (Frame.Mode)
            {
                case DateInputMode.DateTime:
                    _picker.Mode = UIDatePickerMode.DateAndTime;
                    break;
                case DateInputMode.Date:
                    _picker.Mode = UIDatePickerMode.Date;
                    break;
                case DateInputMode.Time:
                    _picker.Mode = UIDatePickerMode.Time;
                    break;
                case DateInputMode.TimeShort:
                    _picker.Mode = UIDatePickerMode.Time;
                    break;
                default:
                    _picker.Mode = UIDatePickerMode.DateAndTime;
                    break;
            }


            // Resized after the mode change, because date, time and date-and-time modes need
            // different sizes.
            _picker.SizeToFit();
        }

        void UpdateStyle()
        {
            // A field that is already editing keeps its old input view, so it resigns and becomes
            // first responder again after the changes.
            var isFirstResponder = View.IsFirstResponder;
            if (isFirstResponder)
                View.ResignFirstResponder();

            View.ShouldChangeCharacters = ShouldChange;

            UpdateMode();

            // PreferredDatePickerStyle exists only from iOS 14; on older systems the picker keeps
            // its default look.
            if (UIDevice.CurrentDevice.CheckSystemVersion(14, 0))
            {
                switch (Frame.Style)
                {
                    case DateInputStyle.Wheels:
                        _picker.PreferredDatePickerStyle = UIDatePickerStyle.Wheels;
                        break;
                    case DateInputStyle.Calendar:
                        _picker.PreferredDatePickerStyle = UIDatePickerStyle.Inline;
                        break;
                    case DateInputStyle.Rounded:
                        _picker.PreferredDatePickerStyle = UIDatePickerStyle.Compact;
                        break;
                    default:
                        _picker.PreferredDatePickerStyle = UIDatePickerStyle.Automatic;
                        break;
                }
            }

            if (isFirstResponder)
                View.BecomeFirstResponder();
        }

        void UpdateText()
        {
            // While editing, the raw Text is shown; otherwise the formatted DisplayText is. Null
            // becomes an empty string.
            if (Frame.Active)
            {
                View.Text = Frame.Text ?? string.Empty;
                return;
            }

            View.Text = Frame.DisplayText ?? string.Empty;
        }

        void UpdateHint()
        {
            View.Placeholder = Frame.DisplayHint;
        }

        void UpdateTimeZone()
        {
            var tz = Frame.TimeZone;
            // With no time zone on the frame, the picker uses the device default; otherwise the
            // zone is looked up by the TimeZoneInfo Id.
            if (tz == null)
                _picker.TimeZone = NSTimeZone.DefaultTimeZone;
            else
                _picker.TimeZone = ConvertTimeZone(tz);
        }

        NSTimeZone ConvertTimeZone(TimeZoneInfo tz)
        {
            return new NSTimeZone(tz.Id);
        }

        void UpdateInterval()
        {
            _picker.MinuteInterval = Frame.MinuteInterval;
        }

        void UpdateDate(bool animated)
        {
            // Skipped while the picker itself is the source of the change, so a user's scroll is
            // not reset.
            if (_blockTimeUpdate)
                return;

            // A null SelectedDate shows the current time in the picker.
            _picker.SetDate(ToNSDate(Frame.SelectedDate?.ToUniversalTime(), NSDate.Now), animated);
        }

        void UpdateMinDate()
        {
            // Missing bounds become DistantPast and DistantFuture, leaving that side unlimited.
            _picker.MinimumDate = ToNSDate(Frame.MinDate?.ToUniversalTime(), NSDate.DistantPast);
        }

        void UpdateMaxDate()
        {
            _picker.MaximumDate = ToNSDate(Frame.MaxDate?.ToUniversalTime(), NSDate.DistantFuture);
        }

        NSDate ToNSDate(DateTime? date, NSDate defaultValue)
        {
            if (date.HasValue)
            {
                // Foundation counts seconds from the start of 2001; subtraction ignores
                // DateTimeKind, so the UTC value is measured directly. One day after the reference
                // gives 86400 seconds.
                var reference = new DateTime(2001, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified);
                return NSDate.FromTimeIntervalSinceReferenceDate((date.Value - reference).TotalSeconds);
            }

            return defaultValue;
        }

        void OnEditingDidBegin(object sender, EventArgs e)
        {
            Frame.Active = true;
            UpdateText();
        }

        void OnEditingDidEnd(object sender, EventArgs e)
        {
            // The typed text is parsed before UpdateText, so the field then shows the display text
            // for the parsed result.
            Frame.Active = false;

            OnLostFocus();

            UpdateText();
        }

        void OnLostFocus()
        {
            // Only Inline style has typed text to parse; picker styles already wrote SelectedDate.
            if (Frame.Style != DateInputStyle.Inline)
                return;
            var format = Frame.ReadFormat;

            if (format.IsNullOrEmpty())
            {
                // With no ReadFormat, Date uses day-month-year, Time uses hours and minutes, and
                // all other modes, TimeShort included, use the combined format.
                switch (Frame.Mode)
                {
                    case DateInputMode.Date:
                        format = "dd.MM.yyyy";
                        break;
                    case DateInputMode.Time:
                        format = "HH:mm";
                        break;
                    default:
                        format = "dd.MM.yyyy HH:mm";
                        break;
                }
            }

            // The exact invariant-culture format is tried first, then a culture-dependent general
            // parse.
            if (DateTime.TryParseExact(View.Text, format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var date) ||
                DateTime.TryParse(View.Text, out date))
            {
                // MaxDate is checked before MinDate, so if MinDate is later than MaxDate the value
                // ends up at MinDate.
                if (Frame.MaxDate.HasValue && date > Frame.MaxDate)
                {
                    date = Frame.MaxDate.Value;
                }

                if (Frame.MinDate.HasValue && date < Frame.MinDate)
                {
                    date = Frame.MinDate.Value;
                }

                Frame.SelectedDate = date;
            }
            else
            {
                // Unparsable text clears both the selected date and the typed text.
                Frame.SelectedDate = null;
                Frame.Text = null;
            }
        }

        void UpdateDoneToolbar()
        {
            if (Frame.DoneToolbarRequired)
                DoneToolbarHelper.AddDoneToolbar(View, OnDone, Frame.DoneToolbarButtonName);
            else
                DoneToolbarHelper.RemoveDoneToolbar(View);
        }

        void OnDone()
        {
            if (Frame.Style == DateInputStyle.Inline)
            {
                OnLostFocus();
            }
            else
            {
                // Commits the picker's current value even if it never raised ValueChanged, using
                // the same echo guard as OnValueChanged.
                _blockTimeUpdate = true;

                Frame.SelectedDate = ((DateTime)_picker.Date).ToLocalTime();

                _blockTimeUpdate = false;
            }

            // The confirm request is sent after the date is stored.
            Frame.RequestEditorAction(EditorRequestType.Confirm);
        }

    }

}
