namespace EnCore
{
    /// <summary>
    /// What an editor asks of the app, from its return key or Done button.
    /// </summary>
    public enum EditorRequestType
    {
        Default,
        Next,
        Send,
        Search,
        Go,
        Done,
        Confirm,
    }
}
