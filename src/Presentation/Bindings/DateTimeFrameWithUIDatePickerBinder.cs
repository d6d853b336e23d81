/*
 * Keeps a UIDatePicker and a date-time frame in step in both directions. Bind subscribes to both
 * sides, then pushes the minimum, maximum, date, interval, time zone, mode and style to the
 * picker, with the bounds set before the date. Each frame property change updates the matching
 * picker setting, and each picker value change writes SelectedDate back as local time. Editing
 * begin and end set Frame.Active.
 */
using System;
using System.ComponentModel;
using UIKit;
using Foundation;

namespace EnCore.Presentation.Bindings
{
    public class DateTimeFrameWithUIDatePickerBinder : BindingController<UIDatePicker, IDateTimeFrame>
    {
        // WORKAROUND: Blocks time update on property while the view updates the model.
        private volatile bool _blockTimeUpdate;

        #region BindingController Members

        protected override void Bind()
        {
            Frame.PropertyChanged += OnPropertyChanged;
            View.ValueChanged += OnValueChanged;
            View.EditingDidBegin += OnEditingDidBegin;
            View.EditingDidEnd += OnEditingDidEnd;

            UpdateMinDate();
            UpdateMaxDate();
            // The first date is set without animation, while later frame changes animate through
            // OnPropertyChanged.
            UpdateDate(false);
            UpdateInterval();
            UpdateTimeZone();
            UpdateMode();
            UpdateStyle();
        }

        void OnValueChanged(object sender, EventArgs e)
        {
            // While the frame is written, the SelectedDate change it raises skips UpdateDate, so
            // the same date is not pushed back into the picker.
            _blockTimeUpdate = true;

            // The picker's date is turned into local time before it is stored in the frame.
            Frame.SelectedDate = ((DateTime)View.Date).ToLocalTime();

            _blockTimeUpdate = false;
        }

        protected override void Unbind()
        {
            Frame.PropertyChanged -= OnPropertyChanged;
            View.ValueChanged -= OnValueChanged;
            View.EditingDidBegin -= OnEditingDidBegin;
            View.EditingDidEnd -= OnEditingDidEnd;
            base.Unbind();
        }

        #endregion

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedDate")
            {
                UpdateDate(true);
            }
            if (e.PropertyName == "MinDate")
            {
                UpdateMinDate();
            }
            if (e.PropertyName == "MaxDate")
            {
                UpdateMaxDate();
            }
            if (e.PropertyName == "MinuteInterval")
            {
                UpdateInterval();
            }
            if (e.PropertyName == "TimeZone")
            {
                UpdateTimeZone();
            }
            if (e.PropertyName == "Mode")
            {
                UpdateMode();
            }
            if (e.PropertyName == "Style")
            {
                UpdateStyle();
            }
        }

        void UpdateMode()
        {
            switch (Frame.Mode)
            {
                case DateInputMode.Date:
                    View.Mode = UIDatePickerMode.Date;
                    break;
                case DateInputMode.Time:
                    View.Mode = UIDatePickerMode.Time;
                    break;
                case DateInputMode.DateAndTime:
                    View.Mode = UIDatePickerMode.DateAndTime;
                    break;
                case DateInputMode.TimeAndDuration:
                    // TimeAndDuration picks a duration with the count-down timer.
                    View.Mode = UIDatePickerMode.CountDownTimer;
                    break;
                // Any other mode value falls back to DateAndTime.
                default:
                    View.Mode = UIDatePickerMode.DateAndTime;
                    break;
            }
        }

        void UpdateStyle()
        {
            // PreferredDatePickerStyle exists from iOS 14, so older systems keep the picker's own
            // style.
            if (UIDevice.CurrentDevice.CheckSystemVersion(14, 0))
            {
                switch (Frame.Style)
                {
                    case DateInputStyle.Compact:
                        View.PreferredDatePickerStyle = UIDatePickerStyle.Compact;
                        break;
                    case DateInputStyle.Inline:
                        View.PreferredDatePickerStyle = UIDatePickerStyle.Inline;
                        break;
                    case DateInputStyle.Wheels:
                        View.PreferredDatePickerStyle = UIDatePickerStyle.Wheels;
                        break;
                    default:
                        View.PreferredDatePickerStyle = UIDatePickerStyle.Automatic;
                        break;
                }
            }
        }

        void UpdateTimeZone()
        {
            var timeZone = Frame.TimeZone;

            // A null frame time zone makes the picker use the default time zone.
            if (timeZone == null)
            {
                View.TimeZone = NSTimeZone.DefaultTimeZone;
            }
            else
            {
                View.TimeZone = ConvertTimeZone(timeZone);
            }
        }

        NSTimeZone ConvertTimeZone(TimeZoneInfo tz)
        {
            // The .NET Id is used directly as the NSTimeZone name, so it needs to be a name
            // NSTimeZone knows, such as the IANA id Europe/Paris.
            return new NSTimeZone(tz.Id);
        }

        void UpdateInterval()
        {
            View.MinuteInterval = Frame.MinuteInterval;
        }

        void UpdateDate(bool animated)
        {
            if (_blockTimeUpdate)
                return;

            // With no selected date the picker shows the current time, and the frame's value stays
            // null.
            View.SetDate(ToNSDate(Frame.SelectedDate?.ToUniversalTime(), NSDate.Now), animated);
        }

        void UpdateMinDate()
        {
            // A missing MinDate leaves the picker unbounded below through the distant past, and
            // UpdateMaxDate uses the distant future in the same way.
            View.MinimumDate = ToNSDate(Frame.MinDate?.ToUniversalTime(), NSDate.DistantPast);
        }

        void UpdateMaxDate()
        {
            View.MaximumDate = ToNSDate(Frame.MaxDate?.ToUniversalTime(), NSDate.DistantFuture);
        }

        NSDate ToNSDate(DateTime? date, NSDate defaultValue)
        {
            if (date == null)
            {
                return defaultValue;
            }
            // NSDate counts seconds from its reference date, which is the moment start names when
            // read as UTC, and the input is already UTC; for example, a date one day after start
            // gives 86400 seconds.
            DateTime start = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);
            TimeSpan diff = date.Value - start;
            return NSDate.FromTimeIntervalSinceReferenceDate(diff.TotalSeconds);
        }

        void OnEditingDidBegin(object sender, EventArgs e)
        {
            // Frame.Active is true only between the picker's editing begin and end events.
            Frame.Active = true;
        }

        void OnEditingDidEnd(object sender, EventArgs e)
        {
            Frame.Active = false;
        }
    }
}
