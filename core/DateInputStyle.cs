namespace EnCore
{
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
}
