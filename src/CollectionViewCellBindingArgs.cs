/*
 * Carries one item and its cell details to code binding a collection view cell with a typed item.
 * The internal constructor copies every field from the non-generic args and casts Item to T, so an
 * item of another type throws.
 */
#nullable enable
using System.Linq.Expressions;
using UIKit;

namespace EnCore
{
	public struct CollectionViewCellBindingArgs<T>
	{
		public T              Item;
		public string         CellType;
		public UICollectionViewCell Cell;
		public ItemPositionEnum PositionInSection;
		public string         Category;

		internal CollectionViewCellBindingArgs(CollectionViewCellBindingArgs source) {
			Item               = (T)source.Item;
			CellType           = source.CellType;
			Cell               = source.Cell;
			PositionInSection  = source.PositionInSection;
			Category           = source.Category;
		}
	}
}
