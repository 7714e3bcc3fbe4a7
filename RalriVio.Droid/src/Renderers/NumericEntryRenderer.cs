/*
 * Registers as the renderer for Entry. When the element is a NumericEntry, it replaces the native
 * background with one of three drawables and sets padding. Every entry, numeric or not, gets
 * select-all-on-focus when first attached.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using RalriVio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Entry), typeof(RalriVio.Droid.Renderers.NumericEntryRenderer))]
namespace RalriVio.Droid.Renderers
{
    public class NumericEntryRenderer : EntryRenderer
    {
        public NumericEntryRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control == null || e.NewElement == null)
                return;

            var customEntry = Element as NumericEntry;
            if (customEntry != null)
            {
                if (customEntry.IsSetBackgroundColor)
                    Control.Background = Android.App.Application.Context.GetDrawable(Resource.Drawable.Entry);
                else
                {
                    // && binds tighter than ||, so the entry counts as read-only when it is
                    // read-only with gray text, or whenever it is disabled.
                    var readOnlyEntry = customEntry.IsReadOnly && customEntry.TextColor == Xamarin.Forms.Color.Gray || !customEntry.IsEnabled;

                    if(readOnlyEntry)
                        Control.Background = Android.App.Application.Context.GetDrawable(Resource.Drawable.EntryReadOnly2);
                    else
                        Control.Background = Android.App.Application.Context.GetDrawable(Resource.Drawable.Entry2);
                }
                
                // SetPadding takes raw pixels, not device-independent units.
                Control.SetPadding(20, 20, 20, 15);
            }


            // Applied only on first attachment, not when the renderer moves to another element.
            if (e.OldElement == null)
            {
                var editText = Control;
                editText.SetSelectAllOnFocus(true);
            }
        }
    }
}
