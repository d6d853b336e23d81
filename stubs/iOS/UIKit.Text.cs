// Stand-in for the iOS SDK (UIKit text input and fonts) on Linux: keeps state and calls back as UIKit does; renders nothing.
using System;
using System.Collections.Generic;
using Foundation;

namespace UIKit
{
    /// <summary>Kind of on-screen keyboard.</summary>
    public enum UIKeyboardType : long
    {
        Default = 0,
        NumberPad = 4,
        PhonePad = 5,
        EmailAddress = 7,
        DecimalPad = 8,
    }

    /// <summary>Label of the keyboard's return key.</summary>
    public enum UIReturnKeyType : long
    {
        Default = 0,
        Go = 1,
        Next = 4,
        Search = 6,
        Send = 7,
        Done = 9,
    }

    /// <summary>Asks whether a text field may change the characters in a range.</summary>
    public delegate bool UITextFieldChange(UITextField textField, NSRange range, string replacementString);

    /// <summary>Asks a yes-or-no question about a text field.</summary>
    public delegate bool UITextFieldCondition(UITextField textField);

    /// <summary>Asks whether a text view may change the text in a range.</summary>
    public delegate bool UITextViewChange(UITextView textView, NSRange range, string text);

    /// <summary>Asks a yes-or-no question about a text view.</summary>
    public delegate bool UITextViewCondition(UITextView textView);

    /// <summary>A one-line text field; InsertText stands for the user's typing.</summary>
    public class UITextField : UIControl
    {
        private string _text = "";

        public string Text
        {
            get => _text;
            set => _text = value ?? "";
        }

        public string Placeholder { get; set; }

        public UIKeyboardType KeyboardType { get; set; }

        public UIReturnKeyType ReturnKeyType { get; set; }

        public bool SecureTextEntry { get; set; }

        public UIView InputView { get; set; }

        public UIView InputAccessoryView { get; set; }

        public UITextFieldChange ShouldChangeCharacters { get; set; }

        public UITextFieldCondition ShouldReturn { get; set; }

        public override bool CanBecomeFirstResponder => Enabled;

        /// <summary>Begins editing: EditingDidBegin.</summary>
        public override bool BecomeFirstResponder()
        {
            if (IsFirstResponder)
                return true;
            if (!base.BecomeFirstResponder())
                return false;
            SendActionForControlEvents(UIControlEvent.EditingDidBegin);
            return true;
        }

        /// <summary>Ends editing: EditingDidEnd.</summary>
        public override bool ResignFirstResponder()
        {
            if (!IsFirstResponder)
                return true;
            base.ResignFirstResponder();
            SendActionForControlEvents(UIControlEvent.EditingDidEnd);
            return true;
        }

        /// <summary>User action: "\n" presses return (ShouldReturn); other text, if ShouldChangeCharacters allows, is appended and raises EditingChanged.</summary>
        public void InsertText(string text)
        {
            if (text == "\n")
            {
                ShouldReturn?.Invoke(this);
                return;
            }
            if (ShouldChangeCharacters != null && !ShouldChangeCharacters(this, new NSRange(Text.Length, 0), text))
                return;
            Text += text;
            SendActionForControlEvents(UIControlEvent.EditingChanged);
        }
    }

    /// <summary>A multi-line text view; InsertText stands for the user's typing.</summary>
    public class UITextView : UIScrollView
    {
        private string _text = "";

        public event EventHandler Changed, Started, Ended;

        public string Text
        {
            get => _text;
            set => _text = value ?? "";
        }

        public bool Editable { get; set; } = true;

        public UIKeyboardType KeyboardType { get; set; }

        public UIReturnKeyType ReturnKeyType { get; set; }

        public bool SecureTextEntry { get; set; }

        public UIView InputAccessoryView { get; set; }

        public UITextViewChange ShouldChangeText { get; set; }

        public UITextViewCondition ShouldBeginEditing { get; set; }

        public UITextViewCondition ShouldEndEditing { get; set; }

        public override bool CanBecomeFirstResponder => Editable;

        /// <summary>Asks ShouldBeginEditing (false keeps it from editing), then Started.</summary>
        public override bool BecomeFirstResponder()
        {
            if (IsFirstResponder)
                return true;
            if (!CanBecomeFirstResponder || (ShouldBeginEditing != null && !ShouldBeginEditing(this)) || !base.BecomeFirstResponder())
                return false;
            Started?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>Asks ShouldEndEditing (false keeps it editing), then Ended.</summary>
        public override bool ResignFirstResponder()
        {
            if (!IsFirstResponder)
                return true;
            if (ShouldEndEditing != null && !ShouldEndEditing(this))
                return false;
            base.ResignFirstResponder();
            Ended?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>User action: if ShouldChangeText allows, appends the text and raises Changed.</summary>
        public void InsertText(string text)
        {
            if (ShouldChangeText != null && !ShouldChangeText(this, new NSRange(Text.Length, 0), text))
                return;
            Text += text;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Event data of a search bar's text change; the text is the bar's own.</summary>
    public class UISearchBarTextChangedEventArgs : EventArgs { }

    /// <summary>A search bar: an inner text field among its subviews does the editing; Click* stand for the user's taps.</summary>
    public class UISearchBar : UIView
    {
        private readonly UITextField _field = new UITextField();

        public UISearchBar()
        {
            AddSubview(_field);
            _field.EditingDidBegin += (sender, e) => OnEditingStarted?.Invoke(this, e);
            _field.EditingDidEnd += (sender, e) => OnEditingStopped?.Invoke(this, e);
            _field.EditingChanged += (sender, e) => TextChanged?.Invoke(this, new UISearchBarTextChangedEventArgs());
        }

        public event EventHandler<UISearchBarTextChangedEventArgs> TextChanged;

        public event EventHandler OnEditingStarted, OnEditingStopped, SearchButtonClicked, CancelButtonClicked;

        public string Text
        {
            get => _field.Text;
            set => _field.Text = value;
        }

        public string Placeholder
        {
            get => _field.Placeholder;
            set => _field.Placeholder = value;
        }

        public UIKeyboardType KeyboardType
        {
            get => _field.KeyboardType;
            set => _field.KeyboardType = value;
        }

        public UIReturnKeyType ReturnKeyType
        {
            get => _field.ReturnKeyType;
            set => _field.ReturnKeyType = value;
        }

        public bool SecureTextEntry
        {
            get => _field.SecureTextEntry;
            set => _field.SecureTextEntry = value;
        }

        public UITextField SearchTextField => _field;

        public override bool IsFirstResponder => _field.IsFirstResponder;

        public override bool BecomeFirstResponder() => _field.BecomeFirstResponder();

        public override bool ResignFirstResponder() => _field.ResignFirstResponder();

        /// <summary>User action: types into the inner field, which raises TextChanged when the text changes.</summary>
        public void InsertText(string text) => _field.InsertText(text);

        /// <summary>User action: a tap on the search button.</summary>
        public void ClickSearchButton() => SearchButtonClicked?.Invoke(this, EventArgs.Empty);

        /// <summary>User action: a tap on the cancel button.</summary>
        public void ClickCancelButton() => CancelButtonClicked?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Symbolic traits of a font.</summary>
    [Flags]
    public enum UIFontDescriptorSymbolicTraits : uint
    {
        Italic = 1 << 0,
        Bold = 1 << 1,
    }

    /// <summary>Describes a font: family and traits.</summary>
    public class UIFontDescriptor : NSObject
    {
        internal UIFontDescriptor(string family, UIFontDescriptorSymbolicTraits traits)
        {
            Family = family;
            SymbolicTraits = traits;
        }

        public string Family { get; }

        public UIFontDescriptorSymbolicTraits SymbolicTraits { get; }

        /// <summary>The new family, without traits.</summary>
        public UIFontDescriptor CreateWithFamily(string newFamily) => new UIFontDescriptor(newFamily, 0);

        /// <summary>The same family with this whole trait set, replacing the old one.</summary>
        public UIFontDescriptor CreateWithTraits(UIFontDescriptorSymbolicTraits symbolicTraits) => new UIFontDescriptor(Family, symbolicTraits);
    }

    /// <summary>A font: descriptor and point size.</summary>
    public class UIFont : NSObject
    {
        private UIFont(UIFontDescriptor descriptor, nfloat size)
        {
            FontDescriptor = descriptor;
            PointSize = size;
        }

        public UIFontDescriptor FontDescriptor { get; }

        public nfloat PointSize { get; }

        public string FamilyName => FontDescriptor.Family;

        /// <summary>"Family-Style" names: Bold and Italic (or Oblique) in the style give those traits.</summary>
        public static UIFont FromName(string name, nfloat size)
        {
            var parts = name.Split('-', 2);
            var style = parts.Length > 1 ? parts[1] : "";
            var traits = (style.Contains("Bold") ? UIFontDescriptorSymbolicTraits.Bold : 0)
                | (style.Contains("Italic") || style.Contains("Oblique") ? UIFontDescriptorSymbolicTraits.Italic : 0);
            return new UIFont(new UIFontDescriptor(parts[0], traits), size);
        }

        public static UIFont SystemFontOfSize(nfloat size) => new UIFont(new UIFontDescriptor("Helvetica", 0), size);

        public static UIFont FromDescriptor(UIFontDescriptor descriptor, nfloat pointSize) => new UIFont(descriptor, pointSize);
    }

    /// <summary>Text attributes, as a typed set.</summary>
    public class UIStringAttributes
    {
        public UIFont Font { get; set; }

        internal Dictionary<NSString, NSObject> Dictionary => Font == null ? new Dictionary<NSString, NSObject>() : new Dictionary<NSString, NSObject> { [UIStringAttributeKey.Font] = Font };
    }

    /// <summary>Keys of text attributes.</summary>
    public static class UIStringAttributeKey
    {
        public static NSString Font { get; } = new NSString("NSFont");
    }
}
