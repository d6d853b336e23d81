// Stand-in for the iOS SDK (UIKit views) on Linux: keeps state and calls back as UIKit does; renders nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit
{
    /// <summary>An object that can take input; one responder at a time is the first responder.</summary>
    public class UIResponder : NSObject
    {
        private static UIResponder _firstResponder;

        public UIResponder() { }

        public UIResponder(NativeHandle handle) : base(handle) { }

        protected UIResponder(NSObjectFlag t) : base(t) { }

        internal static UIResponder FirstResponder => _firstResponder;

        public virtual bool CanBecomeFirstResponder => false;

        public virtual bool IsFirstResponder => _firstResponder == this;

        /// <summary>Resigns the current first responder first; fails when it refuses or this one cannot become it.</summary>
        public virtual bool BecomeFirstResponder()
        {
            if (IsFirstResponder)
                return true;
            if (!CanBecomeFirstResponder || (_firstResponder != null && !_firstResponder.ResignFirstResponder()))
                return false;
            _firstResponder = this;
            return true;
        }

        public virtual bool ResignFirstResponder()
        {
            if (_firstResponder == this)
                _firstResponder = null;
            return true;
        }
    }

    /// <summary>A view: frame, visibility, subviews and gesture recognizers.</summary>
    public class UIView : UIResponder
    {
        private readonly List<UIView> _subviews = new List<UIView>();
        private readonly List<UIGestureRecognizer> _recognizers = new List<UIGestureRecognizer>();

        public UIView() { }

        public UIView(CGRect frame)
        {
            Frame = frame;
        }

        public UIView(NativeHandle handle) : base(handle) { }

        protected UIView(NSObjectFlag t) : base(t) { }

        /// <summary>Key of the reuse pool the view came from.</summary>
        internal string ReuseKey;

        public virtual CGRect Frame { get; set; }

        public virtual CGRect Bounds
        {
            get => new CGRect(CGPoint.Empty, Frame.Size);
            set => Frame = new CGRect(Frame.Location, value.Size);
        }

        public bool Hidden { get; set; }

        public UIView Superview { get; private set; }

        public UIView[] Subviews => _subviews.ToArray();

        /// <summary>Null when the view has none.</summary>
        public UIGestureRecognizer[] GestureRecognizers
        {
            get => _recognizers.Count == 0 ? null : _recognizers.ToArray();
            set
            {
                foreach (var recognizer in _recognizers.ToArray())
                    RemoveGestureRecognizer(recognizer);
                foreach (var recognizer in value ?? Array.Empty<UIGestureRecognizer>())
                    AddGestureRecognizer(recognizer);
            }
        }

        public void AddSubview(UIView view)
        {
            view.RemoveFromSuperview();
            _subviews.Add(view);
            view.Superview = this;
        }

        public void RemoveFromSuperview()
        {
            var superview = Superview;
            if (superview == null)
                return;
            superview._subviews.Remove(this);
            Superview = null;
            superview.SubviewRemoved(this);
        }

        public void AddGestureRecognizer(UIGestureRecognizer gestureRecognizer)
        {
            gestureRecognizer.View?.RemoveGestureRecognizer(gestureRecognizer);
            _recognizers.Add(gestureRecognizer);
            gestureRecognizer.View = this;
        }

        public void RemoveGestureRecognizer(UIGestureRecognizer gestureRecognizer)
        {
            if (_recognizers.Remove(gestureRecognizer))
                gestureRecognizer.View = null;
        }

        /// <summary>Resigns the first responder when it is this view or one inside it.</summary>
        public bool EndEditing(bool force)
        {
            var first = FirstResponder as UIView;
            for (var view = first; view != null; view = view.Superview)
            {
                if (view == this)
                    return first.ResignFirstResponder();
            }
            return true;
        }

        public virtual void UpdateConstraints() { }

        public virtual void LayoutIfNeeded() { }

        public virtual void SizeToFit() { }

        internal virtual void SubviewRemoved(UIView view) { }

        /// <summary>Called when the view leaves a reuse pool.</summary>
        internal virtual void Reuse() { }
    }

    /// <summary>A colour; equal by its components.</summary>
    public class UIColor : NSObject
    {
        private readonly (float Red, float Green, float Blue, float Alpha) _rgba;

        private UIColor(float red, float green, float blue, float alpha)
        {
            _rgba = (red, green, blue, alpha);
        }

        public static UIColor Clear { get; } = new UIColor(0, 0, 0, 0);

        /// <summary>From 0-255 components, opaque.</summary>
        public static UIColor FromRGB(int red, int green, int blue) => new UIColor(red / 255f, green / 255f, blue / 255f, 1);

        public override bool Equals(object obj) => obj is UIColor other && other._rgba == _rgba;

        public override int GetHashCode() => _rgba.GetHashCode();
    }

    /// <summary>The device; reports a fixed system version.</summary>
    public class UIDevice : NSObject
    {
        public static UIDevice CurrentDevice { get; } = new UIDevice();

        public bool CheckSystemVersion(int major, int minor) => new Version(major, minor) <= new Version(17, 0);
    }

    /// <summary>Insets of the top and bottom edges.</summary>
    public record struct UIEdgeInsets
    {
        public nfloat Top { get; set; }

        public nfloat Bottom { get; set; }
    }

    /// <summary>Recognizes a gesture on its view and calls its targets; Recognize stands for the user's gesture.</summary>
    public class UIGestureRecognizer : NSObject
    {
        private readonly List<Action> _targets = new List<Action>();
        private CGPoint _location;

        public UIView View { get; internal set; }

        public bool CancelsTouchesInView { get; set; } = true;

        public void AddTarget(Action target) => _targets.Add(target ?? throw new ArgumentNullException(nameof(target)));

        public CGPoint LocationInView(UIView view) => _location;

        /// <summary>User action: the gesture happens at the last location.</summary>
        public void Recognize() => Recognize(_location);

        /// <summary>User action: the gesture is recognized at the location, and every target is called.</summary>
        public void Recognize(CGPoint location)
        {
            _location = location;
            foreach (var target in _targets.ToArray())
                target();
        }
    }

    /// <summary>Recognizes a tap.</summary>
    public class UITapGestureRecognizer : UIGestureRecognizer
    {
        public UITapGestureRecognizer() { }

        public UITapGestureRecognizer(Action<UITapGestureRecognizer> action)
        {
            AddTarget(() => action(this));
        }
    }

    /// <summary>Recognizes a long press.</summary>
    public class UILongPressGestureRecognizer : UIGestureRecognizer
    {
        public UILongPressGestureRecognizer(Action<UILongPressGestureRecognizer> action)
        {
            AddTarget(() => action(this));
        }
    }

    /// <summary>An image from a file; nothing of it is kept, as nothing is drawn.</summary>
    public class UIImage : NSObject
    {
        private UIImage() { }

        /// <summary>Null when the file is missing.</summary>
        public static UIImage FromFile(string filename)
        {
            ArgumentNullException.ThrowIfNull(filename);
            return File.Exists(filename) ? new UIImage() : null;
        }
    }

    /// <summary>Shows an image.</summary>
    public class UIImageView : UIView
    {
        public UIImage Image { get; set; }
    }

    /// <summary>Shows text; Text and AttributedText are two views of one value.</summary>
    public class UILabel : UIView
    {
        public string Text
        {
            get => AttributedText?.Value;
            set => AttributedText = value == null ? null : new NSAttributedString(value);
        }

        public NSAttributedString AttributedText { get; set; }

        public UIFont Font { get; set; } = UIFont.SystemFontOfSize(17);
    }

    /// <summary>Lays out its arranged subviews in a stack.</summary>
    public class UIStackView : UIView
    {
        private readonly List<UIView> _arranged = new List<UIView>();

        public UIView[] ArrangedSubviews => _arranged.ToArray();

        public void AddArrangedSubview(UIView view)
        {
            AddSubview(view);
            _arranged.Remove(view);
            _arranged.Add(view);
        }

        internal override void SubviewRemoved(UIView view) => _arranged.Remove(view);
    }

    /// <summary>A spinner.</summary>
    public class UIActivityIndicatorView : UIView
    {
        public bool IsAnimating { get; private set; }

        public void StartAnimating() => IsAnimating = true;

        public void StopAnimating() => IsAnimating = false;
    }

    /// <summary>A progress bar; progress is kept between 0 and 1.</summary>
    public class UIProgressView : UIView
    {
        private float _progress;

        public float Progress
        {
            get => _progress;
            set => _progress = Math.Clamp(value, 0f, 1f);
        }

        public void SetProgress(float progress, bool animated) => Progress = progress;
    }

    /// <summary>A spinning-wheel picker.</summary>
    public class UIPickerView : UIView { }

    /// <summary>Data and delegate of a picker view.</summary>
    public class UIPickerViewModel : NSObject
    {
        public virtual nint GetComponentCount(UIPickerView pickerView) => 0;

        public virtual nint GetRowsInComponent(UIPickerView pickerView, nint component) => 0;

        public virtual string GetTitle(UIPickerView pickerView, nint row, nint component) => null;

        public virtual void Selected(UIPickerView pickerView, nint row, nint component) { }
    }

    /// <summary>A bar of buttons.</summary>
    public class UIToolbar : UIView
    {
        public UIBarButtonItem[] Items { get; set; }
    }

    /// <summary>Event data of a failed web load.</summary>
    public class UIWebErrorArgs : EventArgs
    {
        public UIWebErrorArgs(NSError error)
        {
            Error = error;
        }

        public NSError Error { get; set; }
    }
}
