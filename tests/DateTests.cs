/*
 * Binds a DateTimeFrame to a UIDatePicker directly, or to a UITextField. The field either uses a
 * picker as its input view or, in the Inline style, takes typed digits. The tests check that each
 * frame setting reaches the picker and that picked or typed dates return to the frame as local
 * times clamped to MinDate and MaxDate. They also check that the Done toolbar confirms through
 * EditorActionRequested, which each frame from NewFrame reports into _requests.
 */
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;
using Xunit;

namespace EnCore.iOS.Tests
{
    /// <summary>
    /// A DateTimeFrame picked with a UIDatePicker, and typed or picked in a UITextField.
    /// </summary>
    public class DateTests
    {
        /// <summary>
        /// A fixed local noon, so the strings expected in ReadFormat can be written out.
        /// </summary>
        private static readonly DateTime _day = new DateTime(2020, 6, 1, 12, 0, 0, DateTimeKind.Local);
        private readonly List<EditorRequestType> _requests = new List<EditorRequestType>();

        public DateTests()
        {
            TestApp.Start();
        }

        private DateTimeFrame NewFrame(DateInputStyle style = DateInputStyle.Wheels)
        {
            var frame = new DateTimeFrame { SelectedDate = _day, Style = style, ReadFormat = "dd.MM.yyyy HH:mm" };
            frame.EditorActionRequested += _requests.Add;
            return frame;
        }

        private static T Bound<T>(T view, object frame) where T : NSObject
        {
            view.BindFrame(frame);
            return view;
        }

        /// <summary>
        /// NSDate converts to a UTC DateTime, so it is turned to local time before comparing with
        /// the frame's local dates.
        /// </summary>
        private static DateTime Local(NSDate date) => ((DateTime)date).ToLocalTime();

        [Fact]
        public void APickerFollowsTheFrameWithinItsLimitsAndSetsThePickedDate()
        {
            var frame = NewFrame();
            // With no date selected the picker shows the current time, checked against a window of
            // a second on each side.
            frame.SelectedDate = null;
            var before = DateTime.Now;
            var picker = Bound(new UIDatePicker { MinuteInterval = 5, Mode = UIDatePickerMode.Time }, frame);
            Assert.InRange(Local(picker.Date), before.AddSeconds(-1), DateTime.Now.AddSeconds(1));
            // Without limits the picker spans DistantPast to DistantFuture. The frame's own minute
            // interval of 1, time zone and mode overwrite the 5 and Time set on the picker before
            // binding.
            Assert.Equal((NSDate.DistantPast, NSDate.DistantFuture), (picker.MinimumDate, picker.MaximumDate));
            Assert.Equal((1, NSTimeZone.DefaultTimeZone.Name), ((int)picker.MinuteInterval, picker.TimeZone.Name));
            Assert.Equal((UIDatePickerStyle.Wheels, UIDatePickerMode.DateAndTime), (picker.PreferredDatePickerStyle, picker.Mode));

            frame.MinDate = _day.AddDays(-1);
            frame.MaxDate = _day.AddDays(1);
            // A date two days ahead lies past MaxDate, so the picker shows MaxDate instead.
            frame.SelectedDate = _day.AddDays(2);
            frame.MinuteInterval = 15;
            frame.TimeZone = TimeZoneInfo.CreateCustomTimeZone("Europe/Berlin", TimeSpan.FromHours(1), "Berlin", "Berlin");
            frame.Style = DateInputStyle.Compact;
            frame.Mode = DateInputMode.Time;
            Assert.Equal((_day.AddDays(-1), _day.AddDays(1), _day.AddDays(1)), (Local(picker.MinimumDate), Local(picker.MaximumDate), Local(picker.Date)));
            Assert.Equal((15, "Europe/Berlin"), ((int)picker.MinuteInterval, picker.TimeZone.Name));
            Assert.Equal((UIDatePickerStyle.Compact, UIDatePickerMode.Time), (picker.PreferredDatePickerStyle, picker.Mode));
            // TimeAndDuration maps to UIKit's countdown mode.
            frame.Mode = DateInputMode.TimeAndDuration;
            Assert.Equal(UIDatePickerMode.CountDownTimer, picker.Mode);

            picker.Date = (NSDate)_day.AddHours(2);
            // One send with both flags puts the picked date into the frame and marks it active,
            // and EditingDidEnd then clears Active.
            picker.SendActionForControlEvents(UIControlEvent.ValueChanged | UIControlEvent.EditingDidBegin);
            Assert.Equal((_day.AddHours(2), true), (frame.SelectedDate, frame.Active));
            picker.SendActionForControlEvents(UIControlEvent.EditingDidEnd);
            Assert.False(frame.Active);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DatesCrossToNSDateAsUtcSecondsAndComeBackLocalUnechoed(bool inField)
        {
            var frame = NewFrame();
            var view = Bound(inField ? new UITextField() : (UIView)new UIDatePicker(), frame);
            var picker = (view as UITextField)?.InputView as UIDatePicker ?? (UIDatePicker)view;

            frame.SelectedDate = new DateTime(2001, 1, 2, 0, 0, 0, DateTimeKind.Local);
            // NSDate counts seconds from its reference instant, UTC midnight starting 2001. Local
            // midnight one day later therefore lies 86400 s minus the local UTC offset after it,
            // so at UTC+1 that is 82800.
            Assert.Equal(86400 - TimeZoneInfo.Local.GetUtcOffset(frame.SelectedDate.Value).TotalSeconds, picker.Date.SecondsSinceReferenceDate);
            // The extra 0.000000012 s is below DateTime's 100 ns tick, so the frame drops it. The
            // picker still holds its exact value afterwards, showing the frame did not write its
            // rounded date back.
            picker.Date = NSDate.FromTimeIntervalSinceReferenceDate(3600.000000012);
            picker.SendActionForControlEvents(UIControlEvent.ValueChanged);

            Assert.Equal(3600.000000012, picker.Date.SecondsSinceReferenceDate);
            Assert.Equal(new DateTime(2001, 1, 1, 1, 0, 0, DateTimeKind.Utc).ToLocalTime(), frame.SelectedDate);
            Assert.Equal(DateTimeKind.Local, frame.SelectedDate.Value.Kind);
        }

        [Fact]
        public void AFieldPicksShowsTextWhileEditingAndConfirmsOnDone()
        {
            var frame = NewFrame();
            frame.Mode = DateInputMode.Date;
            frame.DisplayHint = "When";
            frame.DoneToolbarRequired = true;
            frame.Text = "draft";
            var field = Bound(new UITextField(), frame);
            var picker = (UIDatePicker)field.InputView;
            // Outside editing the field shows SelectedDate in ReadFormat, with DisplayHint as
            // placeholder.
            Assert.Equal(("01.06.2020 12:00", "When", UIDatePickerMode.Date), (field.Text, field.Placeholder, picker.Mode));

            field.BecomeFirstResponder();
            // While editing, the field shows the frame's Text, and typed characters are not taken
            // in.
            field.InsertText("1");
            Assert.Equal("draft", field.Text);
            field.ResignFirstResponder();
            // After editing, a picked value reformats the field at once.
            picker.Date = (NSDate)_day.AddDays(1);
            picker.SendActionForControlEvents(UIControlEvent.ValueChanged);
            Assert.Equal("02.06.2020 12:00", field.Text);

            // The date changes without a ValueChanged, so only the Done button, the first toolbar
            // item, takes it into the frame and raises one Confirm request.
            picker.Date = (NSDate)_day.AddDays(2);
            ((UIToolbar)field.InputAccessoryView).Items[0].Click();
            Assert.Equal(("03.06.2020 12:00", _day.AddDays(2)), (field.Text, frame.SelectedDate));
            Assert.Equal(new[] { EditorRequestType.Confirm }, _requests);
            frame.Mode = DateInputMode.TimeShort;
            Assert.Equal(UIDatePickerMode.Time, picker.Mode);
        }

        /// <summary>
        /// Typed text is read by ReadFormat when given, otherwise by defaults for the mode, which
        /// also accept the yyyy-MM-dd form. A year of 2030 is clamped to MaxDate, 2000 to MinDate,
        /// and an impossible date clears SelectedDate. Time mode sets no limits and takes today's
        /// date.
        /// </summary>
        [Theory]
        [InlineData(DateInputMode.Date, null, "15.03.2020", "2020-03-15 00:00")]
        [InlineData(DateInputMode.Time, null, "09:30", "today 09:30")]
        [InlineData(DateInputMode.DateTime, null, "15.03.2020 09:30", "2020-03-15 09:30")]
        [InlineData(DateInputMode.Date, "ddMMyyyy", "15032020", "2020-03-15 00:00")]
        [InlineData(DateInputMode.Date, null, "2020-03-15", "2020-03-15 00:00")]
        [InlineData(DateInputMode.Date, null, "15.03.2030", "2020-12-31 00:00")]
        [InlineData(DateInputMode.Date, null, "15.03.2000", "2020-01-01 00:00")]
        [InlineData(DateInputMode.Date, null, "99.99.2020", null)]
        public void LeavingAnInlineFieldReadsTheTypedDateClampedOrClearsIt(DateInputMode mode, string format, string typed, string expected)
        {
            var frame = NewFrame(DateInputStyle.Inline);
            frame.ReadFormat = format;
            frame.Mode = mode;
            if (mode != DateInputMode.Time)
            {
                frame.MinDate = new DateTime(2020, 1, 1);
                frame.MaxDate = new DateTime(2020, 12, 31);
            }
            var field = Bound(new UITextField(), frame);
            // The Inline style uses no picker and asks for a number pad.
            Assert.Equal((null, UIKeyboardType.NumberPad), (field.InputView, field.KeyboardType));

            field.BecomeFirstResponder();
            field.Text = typed;
            field.ResignFirstResponder();

            expected = expected?.Replace("today", DateTime.Today.ToString("yyyy-MM-dd"));
            Assert.Equal(expected, frame.SelectedDate?.ToString("yyyy-MM-dd HH:mm"));
            // After leaving, the field shows the frame's DisplayText, or nothing when it is null.
            Assert.Equal(frame.DisplayText ?? "", field.Text);
        }

        [Fact]
        public void AnInlineFieldTakesDigitsOnlyAndForgetsTextItCannotRead()
        {
            var frame = NewFrame(DateInputStyle.Inline);
            frame.SelectedDate = null;
            var field = Bound(new UITextField(), frame);
            field.BecomeFirstResponder();

            // An insertion holding any non-digit is dropped whole, so "1." and "a" are rejected
            // and only "15" arrives.
            field.InsertText("1.");
            field.InsertText("15");
            field.InsertText("a");
            Assert.Equal("15", frame.Text);
            field.ResignFirstResponder();

            // "15" cannot be read as a date, so leaving clears the text and SelectedDate stays
            // null.
            Assert.Equal((null, null, ""), (frame.SelectedDate, frame.Text, field.Text));
        }
    }
}
