/*
 * Binds a text editor frame to a text field whose input view is a date picker, keeping the
 * picker's date and the frame's value in step. The picker follows the frame's DisplayText
 * notifications. Picker changes are written back as a DateTime when the frame is a
 * ValueEditorFrame<DateTime>, and otherwise as a short date string in Frame.Text. A tap near the
 * picker's vertical middle also commits the date and ends editing.
 */
using System;
using UIKit;
using Foundation;
using CoreGraphics;
using System.Runtime.InteropServices;

namespace EnCore
{
    internal class TextEditorFrameWithUITextFieldDatePickerBinder : BindingController<UITextField, ITextEditorFrame>
    {
        private UIDatePicker _picker;
        private UIGestureRecognizer _tap;

        /// <summary>
        /// Binding applies only when the input view is a UIDatePicker, so Bind can use the cast
        /// result without a null check.
        /// </summary>
        protected override bool CanBind
        {
            get { return View.InputView is UIDatePicker; }
        }

        protected override void Bind()
        {
            _picker = View.InputView as UIDatePicker;

            SubscribeOnPropertyChanged(Frame, "DisplayText", UpdatePickerValue);
            UpdatePickerValue();
            _picker.ValueChanged += UpdateFrameValue;
            _tap = new UITapGestureRecognizer(OnTapPicker);
            _picker.AddGestureRecognizer(_tap);
        }

        protected override void Unbind()
        {
            _picker.ValueChanged -= UpdateFrameValue;
            if (_tap != null)
            {
                _picker.RemoveGestureRecognizer(_tap);
            }    
            _tap = null;
            _picker = null;
            base.Unbind();
        }

        private void UpdatePickerValue()
        {
            DateTime date;

            if (Frame is ValueEditorFrame<DateTime> valueFrame)
                date = valueFrame.Value;
            else
                DateTime.TryParse(Frame.Text, null, System.Globalization.DateTimeStyles.AssumeLocal, out date);
            
            // Returns early when the picker already shows this moment (it gives UTC), so no
            // needless update is made.
            if ((DateTime)_picker.Date == date.ToUniversalTime())
                return;
            
            if (date == default(DateTime))
                date = DateTime.Now;
            _picker.Date = (NSDate)date;
        }

        private void UpdateFrameValue(object sender, EventArgs e)
        {
            // The picker's date converts to a UTC DateTime, so it is turned back to local time
            // before storing.
            var date = ((DateTime)_picker.Date).ToLocalTime();
                
            if (Frame is ValueEditorFrame<DateTime> valueFrame)
            {
                valueFrame.Value = date;
                return;
            }
                
            // ToShortDateString follows the current culture and drops the time part.
            Frame.Text = date.ToShortDateString();
        }

        private void OnTapPicker(UITapGestureRecognizer recogniser)
        {
            var point = recogniser.LocationInView(_picker);
            NFloat center = _picker.Frame.Size.Height / 2;
            NFloat height = 22;
            // Only taps within 22 points above or below the middle count. For a 216-point-high
            // picker the middle is 108, so a tap counts only when its Y is between 86 and 130,
            // exclusive.
            if (point.Y < (center + height) && point.Y > (center - height))
            {
                UpdateFrameValue(_picker, EventArgs.Empty);
                View.EndEditing(true);
            }
        }
    }
}
