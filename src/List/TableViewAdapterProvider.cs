/*
 * Wraps a factory delegate as an ITableViewSourceProvider, and CreateSource hands the frame and
 * table view straight to it. The generic form first casts the frame to ListFrame<T>, so a frame of
 * another type throws InvalidCastException.
 */
using System;
using UIKit;

namespace EnCore.List
{
    public class TableViewAdapterProvider : ITableViewSourceProvider
    {
        private readonly Func<IListFrame, UITableView, UITableViewSource> _createAdapter;

        public TableViewAdapterProvider(Func<IListFrame, UITableView, UITableViewSource> createAdapter)
        {
            _createAdapter = createAdapter;
        }

        public UITableViewSource CreateSource(IListFrame frame, UITableView view)
        {
            return _createAdapter(frame, view);
        }
    }

    public class TableViewAdapterProvider<T> : ITableViewSourceProvider where T : class
    {
        private readonly Func<ListFrame<T>, UITableView, UITableViewSource> _createAdapter;

        /// <summary>
        /// A factory that takes IListFrame is stored as one that takes ListFrame&lt;T&gt;, which
        /// delegate contravariance allows.
        /// </summary>
        public TableViewAdapterProvider(Func<IListFrame, UITableView, UITableViewSource> createAdapter)
        {
            _createAdapter = createAdapter;
        }

        public TableViewAdapterProvider(Func<ListFrame<T>, UITableView, UITableViewSource> createAdapter)
        {
            _createAdapter = createAdapter;
        }

        public UITableViewSource CreateSource(IListFrame frame, UITableView view)
        {
            return _createAdapter((ListFrame<T>)frame, view);
        }
    }
}
