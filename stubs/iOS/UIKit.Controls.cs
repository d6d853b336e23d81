// Stand-in for the iOS SDK (UIKit controls) on Linux: keeps state and calls back as UIKit does; renders nothing.
using System;
using System.Collections.Generic;
using Foundation;

namespace UIKit
{
    /// <summary>Events a control sends.</summary>
    [Flags]
    public enum UIControlEvent : ulong
    {
        TouchUpInside = 1 << 6,
        ValueChanged = 1 << 12,
        EditingDidBegin = 1 << 16,
        EditingChanged = 1 << 17,
        EditingDidEnd = 1 << 18,
    }

    /// <summary>States a control's look depends on.</summary>
    [Flags]
    public enum UIControlState : ulong
    {
        Normal = 0,
    }

    /// <summary>A control: enabled and selected state, and events raised by SendActionForControlEvents.</summary>
    public class UIControl : UIView
    {
        public event EventHandler TouchUpInside, ValueChanged, EditingDidBegin, EditingChanged, EditingDidEnd;

        public bool Enabled { get; set; } = true;

        public bool Selected { get; set; }

        public void SendActionForControlEvents(UIControlEvent events)
        {
            if (events.HasFlag(UIControlEvent.TouchUpInside))
                TouchUpInside?.Invoke(this, EventArgs.Empty);
            if (events.HasFlag(UIControlEvent.ValueChanged))
                ValueChanged?.Invoke(this, EventArgs.Empty);
            if (events.HasFlag(UIControlEvent.EditingDidBegin))
                EditingDidBegin?.Invoke(this, EventArgs.Empty);
            if (events.HasFlag(UIControlEvent.EditingChanged))
                EditingChanged?.Invoke(this, EventArgs.Empty);
            if (events.HasFlag(UIControlEvent.EditingDidEnd))
                EditingDidEnd?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A button with a title per state; a state without one shows the Normal title.</summary>
    public class UIButton : UIControl
    {
        private readonly Dictionary<UIControlState, string> _titles = new Dictionary<UIControlState, string>();

        public void SetTitle(string title, UIControlState forState) => _titles[forState] = title;

        public string Title(UIControlState state) => _titles.GetValueOrDefault(state) ?? _titles.GetValueOrDefault(UIControlState.Normal);
    }

    /// <summary>Look of a bar button.</summary>
    public enum UIBarButtonItemStyle : long
    {
        Plain = 0,
        Done = 2,
    }

    /// <summary>A button on a bar; Click stands for the user's tap.</summary>
    public class UIBarButtonItem : NSObject
    {
        public UIBarButtonItem(string title, UIBarButtonItemStyle style, EventHandler handler)
        {
            Title = title;
            Clicked += handler;
        }

        public event EventHandler Clicked;

        public string Title { get; set; }

        public UIColor TintColor { get; set; }

        public bool Enabled { get; set; } = true;

        /// <summary>User action: a tap, which a disabled button ignores.</summary>
        public void Click()
        {
            if (Enabled)
                Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>What a date picker picks.</summary>
    public enum UIDatePickerMode : long
    {
        Time = 0,
        Date = 1,
        DateAndTime = 2,
        CountDownTimer = 3,
    }

    /// <summary>Look of a date picker.</summary>
    public enum UIDatePickerStyle : long
    {
        Automatic = 0,
        Wheels = 1,
        Compact = 2,
        Inline = 3,
    }

    /// <summary>A date picker; its date stays within the minimum and maximum dates.</summary>
    public class UIDatePicker : UIControl
    {
        private NSDate _date = NSDate.Now, _minimumDate, _maximumDate;

        public NSDate Date
        {
            get => _date;
            set => _date = Clamp(value ?? throw new ArgumentNullException(nameof(value)));
        }

        public NSDate MinimumDate
        {
            get => _minimumDate;
            set
            {
                _minimumDate = value;
                _date = Clamp(_date);
            }
        }

        public NSDate MaximumDate
        {
            get => _maximumDate;
            set
            {
                _maximumDate = value;
                _date = Clamp(_date);
            }
        }

        public nint MinuteInterval { get; set; } = 1;

        public NSTimeZone TimeZone { get; set; }

        public UIDatePickerMode Mode { get; set; } = UIDatePickerMode.DateAndTime;

        public UIDatePickerStyle PreferredDatePickerStyle { get; set; }

        public void SetDate(NSDate date, bool animated) => Date = date;

        private NSDate Clamp(NSDate date)
        {
            if (_minimumDate != null && date.SecondsSinceReferenceDate < _minimumDate.SecondsSinceReferenceDate)
                return _minimumDate;
            if (_maximumDate != null && date.SecondsSinceReferenceDate > _maximumDate.SecondsSinceReferenceDate)
                return _maximumDate;
            return date;
        }
    }

    /// <summary>A row of segments, at most one selected (-1 for none).</summary>
    public class UISegmentedControl : UIControl
    {
        private readonly List<string> _titles = new List<string>();

        public nint NumberOfSegments => _titles.Count;

        public nint SelectedSegment { get; set; } = -1;

        public void InsertSegment(string title, nint pos, bool animated) => _titles.Insert(Math.Clamp((int)pos, 0, _titles.Count), title);

        public void RemoveAllSegments()
        {
            _titles.Clear();
            SelectedSegment = -1;
        }

        public string TitleAt(nint segment) => _titles[(int)segment];
    }

    /// <summary>A pull-to-refresh control.</summary>
    public class UIRefreshControl : UIControl
    {
        public bool Refreshing { get; private set; }

        public void BeginRefreshing() => Refreshing = true;

        public void EndRefreshing() => Refreshing = false;
    }
}
