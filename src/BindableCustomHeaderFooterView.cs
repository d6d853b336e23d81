/*
 * A plain UIView used as a table section header or footer, bound through the supplementary-view
 * contract. A caller invokes the public BindSection, which stores the table, source, model, index
 * and kind and then runs the subclass's parameterless BindSection to fill the view. Height queries
 * go through CalculateHeight, which picks the header or footer calculation by kind. Both
 * calculations return the table's section header or footer height unless a subclass overrides
 * them.
 */
using System;
using CoreGraphics;
using Foundation;
using UIKit;

namespace EnCore
{
    public abstract class BindableCustomHeaderFooterView : UIView, IBindableSupplementaryView<UITableView, UITableViewSource>
    {
        public UITableView ContainerView { get; internal set; }
        public UITableViewSource Source { get; internal set; }

        public object ViewModel { get; internal set; }

        public UICollectionElementKindSection Kind { get; internal set; }

        public int Index { get; internal set; }

        /// <summary>
        /// Subclasses fill the view here, reading the context properties that the public overload
        /// has just set.
        /// </summary>
        protected abstract void BindSection();

        protected internal BindableCustomHeaderFooterView(nint handle) : base(handle) { }

        protected BindableCustomHeaderFooterView() : base() { }

        protected BindableCustomHeaderFooterView(CGRect frame) : base(frame) { }

        /// <summary>
        /// Every property is assigned before the hook runs, so the hook never sees values left from
        /// an earlier binding.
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
        public virtual nfloat CalculateHeightAsHeader(UITableView tableView, object model, nfloat width) 
        { 
            return tableView.SectionHeaderHeight; 
        }
        public virtual nfloat CalculateHeightAsFooter(UITableView tableView, object model, nfloat width) 
        { 
            return tableView.SectionFooterHeight; 
        }
        /// <summary>
        /// Only Header selects the header calculation; any other kind, Footer included, falls
        /// through to the footer one.
        /// </summary>
        public nfloat CalculateHeight(UITableView tableView, object model, UICollectionElementKindSection kind, nfloat width)
        {
            if (kind == UICollectionElementKindSection.Header)
                return CalculateHeightAsHeader(tableView, model, width);
            return CalculateHeightAsFooter(tableView, model, width);
        }
    }
}
