using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace EnCore
{
    /// <summary>
    /// Base of every binder: keeps one view and one frame in step. The view is held weakly, so a
    /// binder never keeps a view alive; binders check <see cref="View"/> for null after a queue hop.
    /// </summary>
    public abstract class BindingController<TView, TFrame> : IBindingController
    {
        private WeakReference _view;
        private readonly List<Action> _unsubscribers = new List<Action>();
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();

        public TView View => _view?.Target is TView view ? view : default;

        public TFrame Frame { get; private set; }

        object IBindingController.Frame => Frame;

        protected abstract void Bind();

        /// <summary>
        /// Drops what SubscribeOnPropertyChanged and SubscribeOnDataSourceChanged subscribed; the
        /// view stays set.
        /// </summary>
        protected virtual void Unbind()
        {
            _unsubscribers.ForEach(unsubscribe => unsubscribe());
            _unsubscribers.Clear();
            _tokenSource.Cancel();
        }

        /// <summary>
        /// Cancelled when the binder's work is started anew (<see cref="RecreateToken"/>) or the
        /// binding ends, so work begun for an older state can tell it is stale.
        /// </summary>
        protected CancellationToken Token => _tokenSource.Token;

        protected void RecreateToken()
        {
            _tokenSource.Cancel();
            _tokenSource = new CancellationTokenSource();
        }

        protected virtual bool CanBind => true;

        protected virtual bool NeedUnbind => true;

        /// <summary>
        /// Calls the handler whenever the source raises PropertyChanged for the property named.
        /// </summary>
        protected void SubscribeOnPropertyChanged(INotifyPropertyChanged source, string propertyName, Action handler)
        {
            PropertyChangedEventHandler onChanged = (sender, args) =>
            {
                if (args.PropertyName == propertyName)
                    handler();
            };
            source.PropertyChanged += onChanged;
            _unsubscribers.Add(() => source.PropertyChanged -= onChanged);
        }

        protected void SubscribeOnDataSourceChanged(IDataSourceProvider source, Action handler)
        {
            SubscribeOnPropertyChanged(source, nameof(IDataSourceProvider.DataSource), handler);
        }

        bool IBindingController.TryBind(object view, object frame)
        {
            _view = new WeakReference(view);
            Frame = (TFrame)frame;
            if (!CanBind)
                return false;
            Bind();
            return true;
        }

        void IBindingController.Unbind()
        {
            if (NeedUnbind)
                Unbind();
        }
    }
}
