using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace EnCore
{
    /// <summary>
    /// Edits a value of type T as text: Text is converted to Value when it can be, and Value
    /// shows as Text; DisplayText is the value through Format when one is given.
    /// </summary>
    public class ValueEditorFrame<T> : EditorFrame, ITextEditorFrame
    {
        private T _value;
        private string _text;
        private InputType _inputType;
        private EditorRequestType _returnKeyType;
        private int _maxLength;

        public Func<T, string> Format { get; set; }

        public T Value
        {
            get => _value;
            set
            {
                if (SetProperty(ref _value, value))
                    SetText(Convert.ToString(value));
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                // Text that is no T leaves Value as it was; both fields hold the new state before either is announced.
                var converter = TypeDescriptor.GetConverter(typeof(T));
                var oldValue = _value;
                if (converter.IsValid(value ?? string.Empty))
                    _value = (T)converter.ConvertFromString(value ?? string.Empty);
                SetText(value);
                if (!EqualityComparer<T>.Default.Equals(oldValue, _value))
                    RaisePropertyChanged(nameof(Value));
            }
        }

        public string DisplayText => Format != null ? Format(_value) : _text;

        public InputType InputType
        {
            get => _inputType;
            set => SetProperty(ref _inputType, value);
        }

        public EditorRequestType ReturnKeyType
        {
            get => _returnKeyType;
            set => SetProperty(ref _returnKeyType, value);
        }

        /// <summary>
        /// Zero or below means no limit.
        /// </summary>
        public int MaxLength
        {
            get => _maxLength;
            set => SetProperty(ref _maxLength, value);
        }

        private void SetText(string text)
        {
            if (SetProperty(ref _text, text, nameof(Text)))
                RaisePropertyChanged(nameof(DisplayText));
        }
    }
}
