using System;
using System.Collections.Generic;

namespace EnCore
{
    /// <summary>
    /// Marks a frame that is an item of a list, so it is left to the list's selection.
    /// </summary>
    public interface IItemVM
    {
    }

    /// <summary>
    /// A frame that runs an action.
    /// </summary>
    public interface ICommandFrame : IFrame
    {
        void Execute();
    }

    /// <summary>
    /// Runs the action it is given.
    /// </summary>
    public class CommandFrame : Frame, ICommandFrame
    {
        private readonly Action _action;

        public CommandFrame(Action action)
        {
            _action = action;
        }

        public void Execute() => _action();
    }

    /// <summary>
    /// A frame that shows text.
    /// </summary>
    public interface ITextFrame : IFrame
    {
        string Text { get; }

        string DisplayText { get; }
    }

    /// <summary>
    /// A frame whose DisplayText is HTML.
    /// </summary>
    public class HtmlFormatedTextFrame : Frame
    {
        private string _displayText;

        public string DisplayText
        {
            get => _displayText;
            set => SetProperty(ref _displayText, value);
        }
    }

    /// <summary>
    /// A frame that shows a progress between MinValue and MaxValue; the Loading state means busy.
    /// </summary>
    public interface IProgressBarFrame : IFrame
    {
        double Value { get; }

        double MinValue { get; }

        double MaxValue { get; }
    }

    /// <summary>
    /// Plain <see cref="IProgressBarFrame"/>.
    /// </summary>
    public class ProgressBarFrame : Frame, IProgressBarFrame
    {
        private double _value;
        private double _minValue;
        private double _maxValue = 1;

        public double Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public double MinValue
        {
            get => _minValue;
            set => SetProperty(ref _minValue, value);
        }

        public double MaxValue
        {
            get => _maxValue;
            set => SetProperty(ref _maxValue, value);
        }
    }

    /// <summary>
    /// A choice of one of Items; a negative index means none.
    /// </summary>
    public interface IRadioGroupFrame : IFrame
    {
        IList<string> Items { get; }

        int SelectedItemIndex { get; set; }
    }

    /// <summary>
    /// Plain <see cref="IRadioGroupFrame"/>.
    /// </summary>
    public class RadioGroupFrame : Frame, IRadioGroupFrame
    {
        private IList<string> _items = new List<string>();
        private int _selectedItemIndex = -1;

        public IList<string> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public int SelectedItemIndex
        {
            get => _selectedItemIndex;
            set => SetProperty(ref _selectedItemIndex, value);
        }
    }

    /// <summary>
    /// An image given by the path of its file.
    /// </summary>
    public interface IUriImageFrame : IFrame
    {
        string Uri { get; }
    }

    /// <summary>
    /// Plain <see cref="IUriImageFrame"/>.
    /// </summary>
    public class UriImageFrame : Frame, IUriImageFrame
    {
        private string _uri;

        public string Uri
        {
            get => _uri;
            set => SetProperty(ref _uri, value);
        }
    }

    /// <summary>
    /// Busy indicator: shown spinning while it Exists.
    /// </summary>
    public class IndicatorFrame : Frame
    {
        private bool _exists;

        public bool Exists
        {
            get => _exists;
            set => SetProperty(ref _exists, value);
        }
    }

    /// <summary>
    /// How a refresh ended.
    /// </summary>
    public enum RefreshResultEnum
    {
        Success,
        Failed,
    }

    /// <summary>
    /// Runs the app's refresh when asked and tells when it has ended.
    /// </summary>
    public class RefreshableFrame : Frame
    {
        private readonly Func<System.Threading.Tasks.Task<RefreshResultEnum>> _refresh;

        public event Action<RefreshResultEnum> OnRefreshed;

        public RefreshableFrame(Func<System.Threading.Tasks.Task<RefreshResultEnum>> refresh)
        {
            _refresh = refresh;
        }

        public async System.Threading.Tasks.Task StartRefresh()
        {
            var result = await _refresh();
            OnRefreshed?.Invoke(result);
        }
    }

    /// <summary>
    /// Lets the app show or hide a frame's view itself.
    /// </summary>
    public interface IManualControlledVisibility
    {
        void ApplyVisualState(object view, bool visible);
    }

    /// <summary>
    /// A view that releases what it holds when its binding ends.
    /// </summary>
    public interface IUnbindable
    {
        void Unbind();
    }

    /// <summary>
    /// Makes the views that only the app knows, such as its cells, by type and kind.
    /// </summary>
    public interface IViewFactory
    {
        object CreateView(string type, string kind);
    }
}
