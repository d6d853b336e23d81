namespace EnCore
{
    /// <summary>
    /// Marks a frame that is an item of a list, so it is left to the list's selection.
    /// </summary>
    public interface IItemVM
    {
    }
}
