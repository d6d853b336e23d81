/*
 * Contract a date binder reads from: only SelectedDate, Text and Active can be written back
 * through it, so a view reports the picked date, typed text and focus while limits, mode and style
 * stay the frame's.
 */
using System;

namespace EnCore
{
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
}
