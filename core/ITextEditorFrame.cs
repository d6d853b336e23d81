/*
 * Contract for an editable text frame that a text binder reads and writes.
 */
namespace EnCore
{
    /// <summary>
    /// A frame whose text the user edits.
    /// </summary>
    public interface ITextEditorFrame : ITextFrame
    {
        /// <summary>
        /// Hides the read-only Text of ITextFrame with a settable one, so edits can be written
        /// back.
        /// </summary>
        new string Text { get; set; }

        string DisplayHint { get; }

        bool Active { get; set; }

        InputType InputType { get; }

        EditorRequestType ReturnKeyType { get; }

        int MaxLength { get; }

        bool DoneToolbarRequired { get; }

        string DoneToolbarButtonName { get; }

        void RequestEditorAction(EditorRequestType requestType);
    }
}
