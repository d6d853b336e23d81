using System;

namespace EnCore
{
    /// <summary>
    /// What editor frames share: the hint, the editing flag, the Done toolbar and the requests
    /// sent to the app. Editor frames start Valid.
    /// </summary>
    public abstract class EditorFrame : Frame
    {
        private string _displayHint;
        private bool _active;
        private bool _doneToolbarRequired;
        private string _doneToolbarButtonName;

        /// <summary>
        /// Raised by <see cref="RequestEditorAction"/>.
        /// </summary>
        public event Action<EditorRequestType> EditorActionRequested;

        protected EditorFrame()
        {
            State = FrameState.Valid;
        }

        public string DisplayHint
        {
            get => _displayHint;
            set => SetProperty(ref _displayHint, value);
        }

        public bool Active
        {
            get => _active;
            set => SetProperty(ref _active, value);
        }

        public bool DoneToolbarRequired
        {
            get => _doneToolbarRequired;
            set => SetProperty(ref _doneToolbarRequired, value);
        }

        public string DoneToolbarButtonName
        {
            get => _doneToolbarButtonName;
            set => SetProperty(ref _doneToolbarButtonName, value);
        }

        public void RequestEditorAction(EditorRequestType requestType) => EditorActionRequested?.Invoke(requestType);
    }
}
