/*
 * A reusable UITableViewHeaderFooterView that follows the same binding contract as the plain-view
 * header. The public BindSection stores the binding context and then calls the subclass's
 * BindSection to fill the view. Before each reuse, PrepareForReuse calls UnbindSection and then
 * the base reset, so a subclass can release what the previous binding attached. Heights default to
 * the table's section header or footer height.
 */
using System;
using UIKit;
using Foundation;
using CoreGraphics;

namespace EnCore
{
    public abstract class BindableHeaderFooterView : UITableViewHeaderFooterView, IBindableSupplementaryView<UITableView, UITableViewSource>
    {
        public UITableView ContainerView { get; internal set; }
        public UITableViewSource Source { get; internal set; }

        public object ViewModel { get; internal set; }

        public UICollectionElementKindSection Kind { get; internal set; }

        public int Index { get; internal set; }

        protected abstract void BindSection();

        /// <summary>
        /// This is the only constructor declared, so every subclass must chain to the handle
        /// constructor.
        /// </summary>
        protected internal BindableHeaderFooterView(nint handle) : base(handle) { }

        /// <summary>
        /// The context is stored first, so the abstract hook can read ContainerView, Source,
        /// ViewModel, Index and Kind.
        /// </summary>
        public void BindSection(UITableView tableView, UITableViewSource source, object model, int index, UICollectionElementKindSection kind)
        {
            ContainerView = tableView;
            Source = source;
            ViewModel = model;
            Index = index;
            Kind = kind;
            BindSection();
        }

        public virtual void OnWillDisplay() { }
        /// <summary>
        /// Empty by default; override to detach whatever BindSection attached.
        /// </summary>
        protected virtual void UnbindSection() { }

        /// <summary>
        /// Sealed so a subclass cannot skip the unbind step; it overrides UnbindSection, which runs
        /// before the base reset.
        /// </summary>
        public sealed override void PrepareForReuse()
        {
            UnbindSection();
            base.PrepareForReuse();
        }

        public virtual nfloat CalculateHeightAsHeader(UITableView tableView, object model, nfloat width) 
        { 
            return tableView.SectionHeaderHeight; 
        }
        public virtual nfloat CalculateHeightAsFooter(UITableView tableView, object model, nfloat width) 
        { 
            return tableView.SectionFooterHeight; 
        }
        /// <summary>
        /// Header uses the header calculation; every other kind, including Footer, uses the footer
        /// calculation.
        /// </summary>
        public nfloat CalculateHeight(UITableView tableView, object model, UICollectionElementKindSection kind, nfloat width)
        {
            if(kind == UICollectionElementKindSection.Header)
                return CalculateHeightAsHeader(tableView, model, width);
            return CalculateHeightAsFooter(tableView, model, width);
        }
    }
}
