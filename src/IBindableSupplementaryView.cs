using UIKit;

namespace EnCore
{
    /// <summary>
    /// A section's header or footer view that binds the section's category model.
    /// </summary>
    public interface IBindableSupplementaryView<TContainer, TSource>
    {
        void BindSection(TContainer containerView, TSource source, object model, int index, UICollectionElementKindSection kind);

        void OnWillDisplay();

        nfloat CalculateHeight(TContainer containerView, object model, UICollectionElementKindSection kind, nfloat width);
    }
}
