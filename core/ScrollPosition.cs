namespace EnCore
{
    /// <summary>
    /// Where a list scrolls an item to.
    /// </summary>
    public enum ScrollPosition
    {
        None = 0,
        Top = 1,
        CenteredVertically = 2,
        Bottom = 3,
    }
}
