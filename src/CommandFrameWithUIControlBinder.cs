using EnCore;
using UIKit;
using System;

namespace EnCore
{

	/// <summary>
	/// Allows to extend <see cref="ICommandFrame"/> by handling '<see cref="UIControl.TouchUpInside"/>' event.
	/// </summary>
	public class CommandFrameWithUIControlBinder : BindingController<UIControl, ICommandFrame>
	{
		/// <inheritdoc/>
		protected override void Bind() {
			// Only TouchUpInside runs the command; the control's enabled state is not synced here.
			View.TouchUpInside += OnViewClick;
		}

		/// <inheritdoc/>
		protected override void Unbind() {
			View.TouchUpInside -= OnViewClick;
			base.Unbind();
		}

		private void OnViewClick(object sender, EventArgs args) {
			// A disabled frame swallows the touch without executing.
			if (!Frame.IsEnabled(FrameState.Default))
				return;

			Frame.Execute();
		}
	}
}
