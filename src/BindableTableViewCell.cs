/*
 * A base table cell that binds to a view model of type T and exposes its position in the section
 * and in the table. The non-generic IBindableCell calls cast the model to T and forward to the
 * typed BindItem and CalculateHeight that subclasses implement. IBindableCell.Update stores the
 * positions and then calls the virtual Update so subclasses can restyle, for example corners or
 * separators. On reuse, FrameBinder.Unbind runs for the cell before the base reset, and
 * IUnbindable.Unbind routes to UnbindItem.
 */
using System;
using UIKit;
using CoreGraphics;
using Foundation;

namespace EnCore
{
    public abstract class BindableTableViewCell<T> : UITableViewCell, IBindableCell, IUnbindable where T : class
    {
        public BindableTableViewCell()
        {
        }

        public BindableTableViewCell(CGRect frame) : base(frame)
        {
        }

        public BindableTableViewCell(nint handle) : base(handle)
        {
        }

        public BindableTableViewCell(UITableViewCellStyle style, NSString reuseIdentifier) : base(style, reuseIdentifier)
        {
        }

        public BindableTableViewCell(UITableViewCellStyle style, string reuseIdentifier) : base(style, reuseIdentifier)
        {
        }

        public BindableTableViewCell(NSCoder coder) : base(coder)
        {
        }

        protected BindableTableViewCell(NSObjectFlag t) : base(t)
        {
        }

        /// <summary>
        /// The cell's position within its section, as passed to IBindableCell.Update.
        /// </summary>
        protected ItemPositionEnum Position { get; private set; }

        protected bool FirstInTable { get; private set; }

        protected bool LastInTable { get; private set; }

        protected virtual void Update()
        {

        }

        public virtual void UnbindItem()
        {

        }

        /// <summary>
        /// Table position is reduced to two flags: Single sets both, First sets only FirstInTable,
        /// Last sets only LastInTable, and any other value clears both.
        /// </summary>
        void IBindableCell.Update(ItemPositionEnum sectionPosition, ItemPositionEnum tablePosition)
        {
            Position = sectionPosition;
            FirstInTable = tablePosition == ItemPositionEnum.Single || tablePosition == ItemPositionEnum.First;
            LastInTable = tablePosition == ItemPositionEnum.Single || tablePosition == ItemPositionEnum.Last;

            Update();
        }

        /// <summary>
        /// The cast to T throws InvalidCastException for a model of another type; a null model
        /// passes through because T is a class.
        /// </summary>
        void IBindableCell.BindItem(object viewModel)
        {
            BindItem((T)viewModel);
        }

        nfloat IBindableCell.CalculateHeight(object viewModel, nfloat width)
        {
            return CalculateHeight((T)viewModel, width);
        }

        protected abstract nfloat CalculateHeight(T viewModel, nfloat width);

        public abstract void BindItem(T viewModel);

        void IUnbindable.Unbind()
        {
            UnbindItem();
        }

        /// <summary>
        /// Bindings attached to this cell are released through FrameBinder before the base class
        /// resets the cell for reuse.
        /// </summary>
        public override void PrepareForReuse()
        {
            FrameBinder.Unbind(this);
            base.PrepareForReuse();
        }
    }
}
