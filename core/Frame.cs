using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EnCore
{
    /// <summary>
    /// States a frame can be in; several can hold at once.
    /// </summary>
    [Flags]
    public enum FrameState
    {
        Default = 0,
        Hidden = 1,
        Disabled = 2,
        Loading = 4,
        Valid = 8,
    }

    /// <summary>
    /// A view-model that a view is bound to.
    /// </summary>
    public interface IFrame : INotifyPropertyChanged
    {
        FrameState State { get; set; }

        bool Selected { get; set; }

        /// <summary>
        /// The extension given to ExtendBy that is a T (or a FrameExtention&lt;T&gt;'s Instance);
        /// null when there is none.
        /// </summary>
        T As<T>() where T : class;

        void ExtendBy<T>(T extension) where T : class;

        bool IsVisible();

        bool IsVisible(FrameState state);

        bool IsEnabled();

        bool IsEnabled(FrameState state);
    }

    /// <summary>
    /// Wraps an object that is handed out as a T by <see cref="IFrame.As{T}"/>.
    /// </summary>
    public abstract class FrameExtention<T>
    {
        public abstract T Instance { get; }
    }

    /// <summary>
    /// Base of the frames: change notification, state, selection and extensions.
    /// </summary>
    public class Frame : IFrame
    {
        private readonly Dictionary<Type, object> _extensions = new Dictionary<Type, object>();
        private FrameState _state;
        private bool _selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public FrameState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        public T As<T>() where T : class
        {
            if (_extensions.TryGetValue(typeof(T), out var extension))
                return extension as T ?? (extension as FrameExtention<T>)?.Instance;
            return _extensions.Values.OfType<T>().FirstOrDefault()
                ?? _extensions.Values.OfType<FrameExtention<T>>().FirstOrDefault()?.Instance;
        }

        /// <summary>
        /// A second extension of the same type replaces the first.
        /// </summary>
        public void ExtendBy<T>(T extension) where T : class
        {
            _extensions[typeof(T)] = extension;
        }

        public bool IsVisible() => IsVisible(FrameState.Default);

        public bool IsVisible(FrameState state) => !_state.HasFlag(FrameState.Hidden) && _state.HasFlag(state);

        public bool IsEnabled() => IsEnabled(FrameState.Default);

        public bool IsEnabled(FrameState state) => !_state.HasFlag(FrameState.Disabled) && _state.HasFlag(state);

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged when it differs; false when it did not.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
