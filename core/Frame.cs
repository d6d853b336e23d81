/*
 * Base class that stores frame values and raises PropertyChanged on each change through
 * SetProperty, keeps a FrameState flag set with visibility and enabled tests, and holds extension
 * objects keyed by type for As to find.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EnCore
{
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
            // An extension stored under exactly T is tried first, either as a T itself or as a
            // FrameExtention<T> wrapper; otherwise every stored value is searched, plain T before
            // wrappers.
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
            // Keyed by the static type argument, so an object extended as its base type sits under
            // that key and is reached for other types only by the fallback search in As.
            _extensions[typeof(T)] = extension;
        }

        public bool IsVisible() => IsVisible(FrameState.Default);

        /// <summary>
        /// HasFlag of Default (0) always holds, so IsVisible() checks only Hidden; for Hidden|Valid
        /// asked with Valid, Hidden wins and the result is false.
        /// </summary>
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
