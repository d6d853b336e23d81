/*
 * Checks binding value frames to UIKit text views: formatted display, editing that switches
 * between raw and formatted text as the view becomes or leaves first responder, keyboard and
 * return-key settings, length limits, done toolbars, search bars, and date pickers used as a
 * field's input view. Each test instance starts the app module in its constructor and records
 * every editor action request that its frames raise in _requests, so assertions can check which
 * requests were sent and in what order. Bound binds a view and returns it so it can be used
 * inline.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using UIKit;
using WebKit;
using Xunit;

namespace EnCore.iOS.Tests
{
    /// <summary>
    /// Showing text in labels, buttons, text and web views, and editing it in text
    /// fields, text views, search bars and a text field with a date picker.
    /// </summary>
    public class TextTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this list starts empty in every test.
        /// </summary>
        private readonly List<EditorRequestType> _requests = new List<EditorRequestType>();

        public TextTests()
        {
            TestApp.Start();
        }

        /// <summary>
        /// Every frame made here reports its action requests into _requests.
        /// </summary>
        private ValueEditorFrame<T> NewEditor<T>(T value, Func<T, string> format = null)
        {
            var frame = new ValueEditorFrame<T> { Value = value, Format = format };
            frame.EditorActionRequested += _requests.Add;
            return frame;
        }

        /// <summary>
        /// Shows "5 kg" while inactive and "5" while being edited, which lets tests tell the two
        /// modes apart.
        /// </summary>
        private ValueEditorFrame<int> NewWeight() => NewEditor(5, v => $"{v} kg");

        private static T Bound<T>(T view, object frame) where T : NSObject
        {
            view.BindFrame(frame);
            return view;
        }

        /// <summary>
        /// Expects the done toolbar to be a UIToolbar whose first item is the button.
        /// </summary>
        private static UIBarButtonItem DoneButton(UIView accessory) => ((UIToolbar)accessory).Items[0];

        /// <summary>
        /// Converting an NSDate to DateTime gives UTC, so it is turned into local time before being
        /// compared with the frame's local dates.
        /// </summary>
        private static DateTime Local(NSDate date) => ((DateTime)date).ToLocalTime();

        private static WKWebView NewWebView() => new WKWebView(new CGRect(), new WKWebViewConfiguration());

        [Fact]
        public void TextFramesAndStringsShowInLabelsButtonsTextViewsAndWebViews()
        {
            // The format wraps the value in angle brackets, so "<b>b</b>" shows as "<<b>b</b>>" in
            // the text views, while the web view loads the raw value without formatting.
            var frame = NewEditor("a", v => $"<{v}>");
            var label = Bound(new UILabel(), frame);
            var button = Bound(new UIButton(), frame);
            var textView = Bound(new UITextView(), frame);
            var web = Bound(NewWebView(), frame);
            var titled = new UIButton();
            titled.SetTitle("kept", UIControlState.Normal);
            // A frame whose value is null leaves the button's existing title, "kept", in place.
            titled.BindFrame(NewEditor<string>(null));
            var font = UIFont.SystemFontOfSize(31);
            // Binding a plain string to a label that has attributed text replaces the characters
            // but keeps the font attribute at index 0.
            var styled = Bound(new UILabel { AttributedText = new NSMutableAttributedString("old", new UIStringAttributes { Font = font }) }, "new");
            var stringWeb = Bound(NewWebView(), "<p>page</p>");

            frame.Value = "<b>b</b>";
            // Lets any main-thread work queued by the value change run before the views are read.
            TestApp.RunMainLoop();

            Assert.Equal(("<<b>b</b>>", "<<b>b</b>>", "<<b>b</b>>"), (label.Text, button.Title(UIControlState.Normal), textView.Text));
            Assert.Equal(("<b>b</b>", "kept"), (web.LoadedHtml, titled.Title(UIControlState.Normal)));
            Assert.Same(font, styled.AttributedText.GetAttribute(UIStringAttributeKey.Font, 0, out _));
            Assert.Equal(("new", "plain", "<p>page</p>"), (styled.AttributedText.Value, Bound(new UILabel(), "plain").Text, stringWeb.LoadedHtml));
        }

        [Fact]
        public void AnHtmlFrameShowsInTheLabelsFontKeepingBoldWithItalic()
        {
            var frame = new HtmlFormatedTextFrame { DisplayText = "old" };
            var label = Bound(new UILabel { Font = UIFont.FromName("Georgia", 21) }, frame);

            // The tags become font traits in the label's own family and size: "<b><i>x</i></b>y"
            // shows as "xy", with x in Georgia 21 bold italic and y in plain Georgia.
            frame.DisplayText = "<b><i>x</i></b>y";

            var bold = (UIFont)label.AttributedText.GetAttribute(UIStringAttributeKey.Font, 0, out _);
            var plain = (UIFont)label.AttributedText.GetAttribute(UIStringAttributeKey.Font, 1, out _);
            Assert.Equal("xy", label.AttributedText.Value);
            Assert.Equal(UIFontDescriptorSymbolicTraits.Bold | UIFontDescriptorSymbolicTraits.Italic, bold.FontDescriptor.SymbolicTraits);
            Assert.Equal((0, "Georgia", "Georgia", 21.0), ((int)plain.FontDescriptor.SymbolicTraits, bold.FamilyName, plain.FamilyName, (double)bold.PointSize));
        }

        [Fact]
        public void ATextFieldEditsTheFrameShowingTextWhileActive()
        {
            var frame = NewWeight();
            frame.DisplayHint = "Weight";
            var field = Bound(new UITextField(), frame);
            var label = Bound(new UILabel(), frame);
            // While inactive, the field shows the formatted value and uses DisplayHint as its
            // placeholder.
            Assert.Equal(("5 kg", "Weight"), (field.Text, field.Placeholder));

            // Becoming first responder shows the raw "5". Inserting "0" gives "50", which is
            // parsed to 50, and the other bound label shows "50 kg" at once.
            field.BecomeFirstResponder();
            Assert.Equal("5", field.Text);
            field.InsertText("0");
            Assert.Equal((50, "50 kg"), (frame.Value, label.Text));
            field.ResignFirstResponder();

            // Resigning shows the formatted text again and clears Active.
            Assert.Equal(("50 kg", false), (field.Text, frame.Active));
        }

        [Theory]
        [InlineData(InputType.Default, UIKeyboardType.Default, false, EditorRequestType.Default, UIReturnKeyType.Default, false)]
        [InlineData(InputType.Email, UIKeyboardType.EmailAddress, false, EditorRequestType.Next, UIReturnKeyType.Next, true)]
        [InlineData(InputType.Number, UIKeyboardType.DecimalPad, false, EditorRequestType.Send, UIReturnKeyType.Send, true)]
        [InlineData(InputType.Phone, UIKeyboardType.PhonePad, false, EditorRequestType.Search, UIReturnKeyType.Search, true)]
        [InlineData(InputType.TextPassword, UIKeyboardType.Default, true, EditorRequestType.Go, UIReturnKeyType.Go, true)]
        [InlineData(InputType.Email, UIKeyboardType.EmailAddress, false, EditorRequestType.Done, UIReturnKeyType.Done, true)]
        public void KeyboardAndReturnKeyFollowTheFrame(InputType input, UIKeyboardType keyboard, bool secure,
            EditorRequestType request, UIReturnKeyType key, bool handled)
        {
            // The frame starts with other settings before binding, so each row checks that later
            // changes reach the bound field and not only the initial values.
            var frame = NewEditor("");
            frame.InputType = InputType.TextPassword;
            frame.ReturnKeyType = EditorRequestType.Confirm;
            var field = Bound(new UITextField(), frame);

            frame.InputType = input;
            frame.ReturnKeyType = request;

            // TextPassword keeps the default keyboard but turns on secure entry, and Number gets
            // the DecimalPad.
            Assert.Equal((keyboard, secure, key), (field.KeyboardType, field.SecureTextEntry, field.ReturnKeyType));
            // Each return press raises the frame's request, even for Default, but ShouldReturn
            // reports it handled only for the other types.
            Assert.Equal(handled, field.ShouldReturn(field));
            Assert.Equal(new[] { request }, _requests);
        }

        [Fact]
        public void MaxLengthCountsTheRangeAfterTheFieldsOwnHandler()
        {
            var asked = new List<string>();
            var frame = NewEditor("ab");
            frame.MaxLength = 3;
            // The field's own handler logs every call and rejects "!".
            var field = Bound(new UITextField { ShouldChangeCharacters = (f, range, text) => { asked.Add(text); return text != "!"; } }, frame);

            // "ab" plus "cd" would be 4 characters, over the limit of 3, and "!" is rejected by
            // the field's own handler, so only "c" is added. "cd" still shows up in asked, so the
            // own handler runs before the length check.
            field.InsertText("cd");
            field.InsertText("!");
            field.InsertText("c");

            Assert.Equal("abc", frame.Text);
            // Replacing range (1, 2) of "abc" gives 3 − 2 + 2 = 3 characters for "yz", which is
            // allowed, but 4 for "xyz", which is rejected.
            Assert.True(field.ShouldChangeCharacters(field, new NSRange(1, 2), "yz"));
            Assert.False(field.ShouldChangeCharacters(field, new NSRange(1, 2), "xyz"));
            Assert.Equal(new[] { "cd", "!", "c", "yz", "xyz" }, asked);
        }

        [Fact]
        public void UnbindingGivesBackTheEarlierHandlers()
        {
            UITextFieldChange change = (f, range, text) => true;
            UITextViewCondition begin = v => true;
            var field = Bound(new UITextField { ShouldChangeCharacters = change }, NewEditor(""));
            var textView = Bound(new UITextView { ShouldBeginEditing = begin }, NewEditor(""));

            field.Unbind();
            textView.Unbind();

            // Unbinding restores the delegates set before binding, including null for
            // ShouldEndEditing, which had none.
            Assert.Equal(new Delegate[] { change, begin, null },
                new Delegate[] { field.ShouldChangeCharacters, textView.ShouldBeginEditing, textView.ShouldEndEditing });
        }

        [Fact]
        public void TheDoneToolbarFollowsTheFrame()
        {
            var frame = NewEditor("");
            frame.ReturnKeyType = EditorRequestType.Send;
            frame.DoneToolbarRequired = true;
            var field = Bound(new UITextField(), frame);
            // The default title is "Done", and clicking sends the frame's current ReturnKeyType,
            // here Send.
            Assert.Equal("Done", DoneButton(field.InputAccessoryView).Title);
            DoneButton(field.InputAccessoryView).Click();

            // Changing the name and the return type updates the existing toolbar, so the second
            // click sends Go.
            frame.DoneToolbarButtonName = "OK";
            Assert.Equal("OK", DoneButton(field.InputAccessoryView).Title);
            frame.ReturnKeyType = EditorRequestType.Go;
            DoneButton(field.InputAccessoryView).Click();
            Assert.Equal(new[] { EditorRequestType.Send, EditorRequestType.Go }, _requests);

            // Clearing the flag removes the accessory view, and unbinding removes it even while
            // the flag is set.
            frame.DoneToolbarRequired = false;
            Assert.Null(field.InputAccessoryView);
            frame.DoneToolbarRequired = true;
            field.Unbind();
            Assert.Null(field.InputAccessoryView);
        }

        [Fact]
        public void ATextViewEditsWithALimitAndADoneToolbar()
        {
            var frame = NewEditor("ab");
            frame.MaxLength = 3;
            frame.InputType = InputType.TextPassword;
            frame.ReturnKeyType = EditorRequestType.Send;
            frame.DoneToolbarRequired = true;
            var textView = Bound(new UITextView(), frame);
            Assert.Equal(("ab", true, UIReturnKeyType.Send), (textView.Text, textView.SecureTextEntry, textView.ReturnKeyType));

            textView.BecomeFirstResponder();
            Assert.Equal(("ab", true), (textView.Text, frame.Active));
            // "cd" would exceed the limit and is dropped, and "c" fits. The newline adds no text
            // but raises the return request, and the done button raises a second Send.
            textView.InsertText("cd");
            textView.InsertText("c");
            textView.InsertText("\n");
            DoneButton(textView.InputAccessoryView).Click();
            textView.ResignFirstResponder();

            Assert.Equal(("abc", "abc", false), (frame.Text, textView.Text, frame.Active));
            Assert.Equal(new[] { EditorRequestType.Send, EditorRequestType.Send }, _requests);
        }

        [Fact]
        public void ASearchBarEditsSearchesCancelsAndEndsOnATapOutside()
        {
            var frame = NewWeight();
            // Binding puts a tap recognizer on the bar's superview, so the bar needs a parent
            // before BindFrame.
            var root = new UIView();
            var bar = new UISearchBar();
            root.AddSubview(bar);
            bar.BindFrame(frame);
            Assert.Equal("5 kg", bar.Text);

            bar.BecomeFirstResponder();
            Assert.Equal("5", bar.Text);
            bar.InsertText("0");
            Assert.Equal(50, frame.Value);
            // The search button raises Search, and the tap on the root ends editing, so the
            // formatted "50 kg" returns.
            bar.ClickSearchButton();
            root.GestureRecognizers[0].Recognize();
            Assert.Equal(("50 kg", false), (bar.Text, frame.Active));

            // Cancel clears the frame's text without raising a request, and the bar's inner text
            // field stays bound to the same frame.
            bar.ClickCancelButton();
            Assert.Equal(new[] { EditorRequestType.Search }, _requests);
            Assert.Equal(("", frame), (frame.Text, bar.SearchTextField.GetBindedFrame()));
        }

        [Fact]
        public void AFieldsDatePickerFollowsTheValueAndATapOnItsRowCommits()
        {
            var picked = new DateTime(2021, 1, 2, 3, 4, 0, DateTimeKind.Local);
            var frame = NewEditor(picked.AddDays(-1));
            var picker = new UIDatePicker { Frame = new CGRect(0, 0, 320, 216) };
            var field = Bound(new UITextField { InputView = picker }, frame);
            // On binding, the picker shows the frame's date.
            Assert.Equal(frame.Value, Local(picker.Date));

            picker.Date = (NSDate)picked;
            // Setting Date in code fires no control events, so ValueChanged is sent by hand to act
            // like a user change, which writes the date into the frame.
            picker.SendActionForControlEvents(UIControlEvent.ValueChanged);
            Assert.Equal(picked, frame.Value);

            // While editing, a tap at y 10 misses the selected row and changes nothing, and one at
            // y 120 lands on the row, committing the new date and ending editing.
            field.BecomeFirstResponder();
            picker.Date = (NSDate)picked.AddDays(1);
            picker.GestureRecognizers[0].Recognize(new CGPoint(10, 10));
            Assert.Equal(picked, frame.Value);
            picker.GestureRecognizers[0].Recognize(new CGPoint(10, 120));
            Assert.Equal((picked.AddDays(1), false), (frame.Value, frame.Active));
        }

        [Fact]
        public void AFieldsDatePickerReadsAndWritesTextFramesAsDates()
        {
            var frame = NewEditor("2020-05-06");
            var picker = new UIDatePicker();
            Bound(new UITextField { InputView = picker }, frame);
            // The text "2020-05-06" is parsed as a date for the picker.
            Assert.Equal(new DateTime(2020, 5, 6), Local(picker.Date));

            picker.Date = NSDate.FromTimeIntervalSinceReferenceDate(1e9);
            picker.SendActionForControlEvents(UIControlEvent.ValueChanged);
            // A date picked in the picker is written back as its local short date string.
            Assert.Equal(Local(picker.Date).ToShortDateString(), frame.Text);

            var before = DateTime.Now;
            // Text that does not parse as a date makes the picker show the current time, checked
            // against times taken just before and after.
            frame.Text = "soon";
            Assert.InRange(Local(picker.Date), before.AddSeconds(-1), DateTime.Now.AddSeconds(1));
        }
    }
}
