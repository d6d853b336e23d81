/*
 * Fills a stack view with one bound cell per item of a list frame's data source. The stack is
 * rebuilt whenever the source is replaced, and also on any change the source reports when it is an
 * observable collection. Bind picks the cell adapter, subscribes to data-source replacement and
 * runs the first fill. Each fill unbinds and removes every existing cell, then creates, binds and
 * appends one cell per item in source order. Unbind detaches from the collection and clears the
 * cells before the base unbinding runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using UIKit;
using Foundation;

namespace EnCore
{
    public class ListFrameWithUIStackViewBinder : BindingController<UIStackView, IListFrame>
    {
		/// <summary>
		/// Cells currently in the stack, in the order they were added; ClearCells unbinds each and
		/// empties the list.
		/// </summary>
		private readonly List<CellInfo> _bindedViews = new List<CellInfo>();
        private IListFrameToStackViewAdapter _adapter;
        private INotifyCollectionChanged _observableCollection;

		protected override void Bind()
        {
            // The frame may supply its own adapter, or a default one is used. _adapter must be set
            // before the first fill below, which calls it for every cell.
            _adapter = Frame.As<IListFrameToStackViewAdapter>() ?? new DefaultListFrameToStackViewAdapter();

			SubscribeOnDataSourceChanged(Frame, OnDataSourceChanged);
		    OnDataSourceChanged();
		}

        private void OnDataSourceChanged()
        {
			// The old collection is detached first so a replaced source stops triggering rebuilds;
			// only the current source is ever observed.
			if (_observableCollection != null)
				_observableCollection.CollectionChanged -= OnCollectionChanged;			
			var newSource = Frame.DataSource;
			if ((_observableCollection = newSource as INotifyCollectionChanged) != null)
				_observableCollection.CollectionChanged += OnCollectionChanged;
			ReInflateStack(newSource);
		}

		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Every change action, even a single insert, rebuilds the whole stack from the current
			// source.
			ReInflateStack(Frame.DataSource);
		}

		private void ReInflateStack(IEnumerable source) 
		{
			// Old cells are unbound and removed before any new one is added, so the stack never
			// holds cells from two fills.
			ClearCells();
			var total = source.Cast<object>().Count();
			foreach (var item in source) {
				BindAndAddCell(item, Frame.GetItemType(item), total);
			}
            // Layout is forced at once so the stack's size reflects the new cells before this
            // method returns.
            View.UpdateConstraints();
            View.LayoutIfNeeded();
        }	
		
		private void ClearCells()
        {
		    if (!_bindedViews.IsNullOrEmpty())
            {
                for (var i = _bindedViews.Count - 1; i >= 0; i--)
                {
                    CleanCell(_bindedViews[i]);
                }
                _bindedViews.Clear();
			}
		}

		private void BindAndAddCell(object item, string type, int count) 
		{
			var view = _adapter.CreateCellForType(type);
			var info = new CellInfo() {Cell = view, CellType = type};			
			// An item still bound to another view is unbound first, so it ends up bound only to
			// this new cell.
			if (FrameBinder.IsViewBinded(item))
				FrameBinder.Unbind(item);
			FrameBinder.Bind(view, item);
			View.AddArrangedSubview(info.Cell);
			_bindedViews.Add(info);
		}

		private void CleanCell(CellInfo info) 
		{
			FrameBinder.Unbind(info.Cell);
			info.Cell.RemoveFromSuperview();
		}

		protected override void Unbind() 
		{
			if (_observableCollection != null) 
				_observableCollection.CollectionChanged -= OnCollectionChanged;

			ClearCells();            
			base.Unbind ();
		}

		private class CellInfo
        {
            public UIView Cell;
			public string CellType;
        }
    }
}
