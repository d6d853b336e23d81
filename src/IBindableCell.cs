namespace EnCore
{
    /// <summary>
    /// A list cell that binds an item, learns its position and measures its height.
    /// </summary>
    public interface IBindableCell
    {
        void BindItem(object viewModel);

        void Update(ItemPositionEnum sectionPosition, ItemPositionEnum tablePosition);

        nfloat CalculateHeight(object viewModel, nfloat width);
    }
}
