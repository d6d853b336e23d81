namespace EnCore
{
    /// <summary>
    /// The keyboard an editor asks for.
    /// </summary>
    public enum InputType
    {
        Default,
        Email,
        Number,
        Phone,
        TextPassword,
    }
}
