/*
 * Binds a command frame to a bar button item. Clicks run the frame's command only while it is
 * enabled by default. Changes to the frame's State show or hide the button by restoring or
 * clearing its tint, and toggle whether it is enabled.
 */
using EnCore;
using UIKit;
using System;

namespace EnCore
{

	/// <summary>
	/// Allows to extend <see cref="ICommandFrame"/> by target action functionality.
	/// </summary>
	public class CommandFrameWithUIBarButtonBinder : BindingController<UIBarButtonItem, ICommandFrame>
	{
		private UIColor _lastTintColor;


		/// <inheritdoc/>
		protected override void Bind() {
			_lastTintColor = View.TintColor;

			View.Clicked += OnBarButtonClicked;

			SubscribeOnPropertyChanged(Frame, "State", OnStateChanged);
			// Runs once at bind time so the button matches the current state before any change
			// arrives.
			OnStateChanged();
		}

		private void OnStateChanged() {
			if (Frame.IsVisible(FrameState.Default)) {
				View.TintColor = _lastTintColor;
				View.Enabled = Frame.IsEnabled(FrameState.Default);
			}
			else {
				// The tint is saved before it is cleared, so a later visible state restores it;
				// the null check keeps an already cleared tint from overwriting the saved colour.
				if (View.TintColor != null)
					_lastTintColor = View.TintColor;
				View.TintColor = null;
				View.Enabled = false;
			}
		}

		private void OnBarButtonClicked(object sender, EventArgs e) {
			if (!Frame.IsEnabled(FrameState.Default))
				return;

			Frame.Execute();
		}

		/// <inheritdoc/>
		protected override void Unbind() {
			View.Clicked -= OnBarButtonClicked;
			base.Unbind();
		}
	}
}
