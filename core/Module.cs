namespace EnCore
{
    /// <summary>
    /// A set of registrations that an app or a platform makes at start.
    /// </summary>
    public abstract class Module
    {
        public abstract void Load();
    }
}
