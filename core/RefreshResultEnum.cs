namespace EnCore
{
    /// <summary>
    /// How a refresh ended.
    /// </summary>
    public enum RefreshResultEnum
    {
        Success,
        Failed,
    }
}
