/*
 * Base for collection cells that can veto selection, deselection and highlighting. The source
 * adapter asks these hooks for cells of this type, and each hook allows the action unless a
 * subclass overrides it.
 */
using System;
using CoreGraphics;
using UIKit;

namespace EnCore
{

	public abstract class ManagedCollectionViewCell : UICollectionViewCell
	{
		public ManagedCollectionViewCell()
		{
		}

		public ManagedCollectionViewCell(CGRect frame) : base(frame)
		{
		}

		public ManagedCollectionViewCell(IntPtr handle) : base(handle)
		{
		}

		protected internal virtual bool ShouldSelect()
		{
			return true;
		}

		protected internal virtual bool ShouldDeselect()
		{
			return true;
		}

		protected internal virtual bool ShouldHighlight()
		{
			return true;
		}
	}
}
