/*
 * Lets a plain view run a command frame when tapped, through a tap recognizer that executes the
 * frame only while it is enabled by default. CanBind declines views that are UIControl and frames
 * that are IItemVM.
 */
using UIKit;

namespace EnCore
{
	/// <summary>
	/// Allows to extend <see cref="ICommandFrame"/> by tap gesture recognizer.
	/// </summary>
	public class CommandFrameWithUIViewBinder : BindingController<UIView, ICommandFrame>
	{
		private UITapGestureRecognizer _onTap;

		/// <inheritdoc/>
		protected override bool CanBind {
			get { return !(View is UIControl) && !(Frame is IItemVM); }
		}

		/// <inheritdoc/>
		protected override void Bind() {
			_onTap = new UITapGestureRecognizer(OnTapped);
			View.AddGestureRecognizer(_onTap);
		}

		private void OnTapped(UITapGestureRecognizer obj) {
			if (!Frame.IsEnabled(FrameState.Default))
				return;

			Frame.Execute();
		}

		/// <inheritdoc/>
		protected override void Unbind() {
			// Removes the recognizer kept in _onTap, so Bind must have run first.
			base.Unbind();
			View.RemoveGestureRecognizer(_onTap);
		}
	}
}
