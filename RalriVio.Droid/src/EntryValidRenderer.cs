/*
 * Android renderer for the EntryValid control that swaps the native view's background drawable and
 * padding to match the entry's state. OnElementChanged applies select-all-on-focus once, when the
 * renderer first gets an element, then draws the background. OnElementPropertyChanged redraws it
 * whenever validity, read-only, enabled or clear-button visibility changes. SetBackground picks
 * among three drawables and sets the right padding.
 */
using Android.Content.Res;
using Android.Graphics.Drawables;
using RalriVio.Controls;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(EntryValid), typeof(RalriVio.Droid.EntryValidRenderer))]
namespace RalriVio.Droid
{
    public class EntryValidRenderer: EntryRenderer
    {
        public EntryValidRenderer(Android.Content.Context context) : base(context)
        {
            
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // A null Control or NewElement means there is no native view or the element is being
            // detached, so there is nothing to style.
            if (Control == null || e.NewElement == null)
                return;
            if (!(Element is EntryValid elementView))
            {
                return;
            }

            // Only on first attach (no OldElement), so re-pointing this renderer at another
            // element does not reapply select-all.
            if (e.OldElement == null)
            {
                Control.SetSelectAllOnFocus(elementView.IsSelectAllOnFocus);
            }
            
            SetBackground();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == EntryValid.IsValidProperty.PropertyName ||
                e.PropertyName == InputView.IsReadOnlyProperty.PropertyName ||
                e.PropertyName == VisualElement.IsEnabledProperty.PropertyName||
                e.PropertyName == ClearEntry.IsClearBtnVisibleProperty.PropertyName)
            {
                SetBackground();
            }
        }

        private void SetBackground()
        {
            var elementView = (EntryValid)Element;
            if (elementView == null)
            {
                return;
            }
            var isValid = elementView.IsValid;
            // Counts as not editable when disabled, or when read-only and the text color is
            // exactly Color.Gray; read-only with any other color keeps the normal valid drawable.
            var NotEditable = (elementView.IsReadOnly && elementView.TextColor == Color.Gray) || !(elementView.IsEnabled);
            if (isValid)
            {
                if (NotEditable)
                {
                    Control.Background = Android.App.Application.Context.GetDrawable(Resource.Drawable.valid_readonly);
                }
                else
                {
                    Control.Background = Android.App.Application.Context.GetDrawable(Resource.Drawable.isvalid);
                }
            }
            else
            {
                // An invalid entry gets this drawable whether or not it is editable.
                Control.Background = Android.App.Application.Context.GetDrawable(Resource.Drawable.isnotvalid);
            }

            if (elementView.IsClearBtnVisible)
            {
                // SetPadding takes left, top, right, bottom in raw pixels; the wider right side
                // (60 instead of 20) leaves room for the clear button.
                Control.SetPadding(20, 20, 60, 15);
            }
            else
            {
                Control.SetPadding(20, 20, 20, 15);
            }
        }
    }
}
