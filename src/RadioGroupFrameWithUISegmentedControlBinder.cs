/*
 * Keeps a UISegmentedControl and a radio group frame in sync in both directions. Frame Items
 * become segments and SelectedItemIndex becomes the selected segment. A user tap writes the chosen
 * segment index back to the frame.
 */
using System;
using System.ComponentModel;
using UIKit;

namespace EnCore
{
    /// <summary>
    /// Binder which bind a <see cref="IRadioGroupFrame"/> with a <see cref="UISegmentedControl"/> object
    /// </summary>
    public class RadioGroupFrameWithUISegmentedControlBinder : BindingController<UISegmentedControl, IRadioGroupFrame> 
    {
        protected override void Bind()
        {
            // Segments are built before the selection is applied, so the selected index refers to
            // an existing segment.
            UpdateItems();
            Frame.PropertyChanged += OnFramePropertyChanged;

            UpdateSelectedSegment();
            View.ValueChanged += OnViewValueChanged;
        }

        protected override void Unbind()
        {
            Frame.PropertyChanged -= OnFramePropertyChanged;
            View.ValueChanged -= OnViewValueChanged;
            base.Unbind();
        }

        private void OnFramePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(Frame.Items))
            {
                // Rebuilding the segments clears the selection, so the frame's is applied again.
                UpdateItems();
                UpdateSelectedSegment();
            }

            if(args.PropertyName == nameof(Frame.SelectedItemIndex))
            {
                UpdateSelectedSegment();
            }
        }

        private void UpdateItems()
        {
            // The control is emptied and refilled in Items order, so segment i shows Items[i];
            // ["A","B","C"] gives segments 0, 1 and 2.
            View.RemoveAllSegments();

            int index = 0;
            foreach (string item in Frame.Items)
            {
                View.InsertSegment(item, index, false);
                index += 1;
            }
        }

        private void UpdateSelectedSegment()
        {
            // When view and frame already agree, nothing is written, so a frame notification
            // caused by OnViewValueChanged does not set the segment again.
            if (View.SelectedSegment == Frame.SelectedItemIndex)
                return;

            // Any negative index, such as -5, is normalized to -1, which UIKit uses for no
            // selected segment.
            if (Frame.SelectedItemIndex < 0)
            {
                Frame.SelectedItemIndex = -1;
            }

            View.SelectedSegment = Frame.SelectedItemIndex;
        }

        private void OnViewValueChanged(object sender, EventArgs e)
        {
            // SelectedSegment is an nint, so it is cast to fit the frame's int index.
            Frame.SelectedItemIndex = (int)View.SelectedSegment;
        }
    } 
}
