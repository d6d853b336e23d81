namespace EnCore
{
    /// <summary>
    /// Where an item stands in its section or list.
    /// </summary>
    public enum ItemPositionEnum
    {
        Single,
        First,
        Middle,
        Last,
        Top = First,
        Bottom = Last,
    }
}
