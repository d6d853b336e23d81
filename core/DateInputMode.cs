namespace EnCore
{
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
}
