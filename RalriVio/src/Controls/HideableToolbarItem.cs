/*
 * A toolbar item that carries two bindable values, a visibility flag and a parent page; neither
 * property registers a change callback, so setting them only stores the value for bindings to
 * read.
 */
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class HideableToolbarItem : ToolbarItem
    {
        /// <summary>
        /// Defaults to true, so the item counts as visible until something sets it false.
        /// </summary>
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create("IsVisible", typeof(bool), typeof(HideableToolbarItem), true);

        /// <summary>
        /// No default is given, so FormParent reads null until it is set or bound.
        /// </summary>
        public static readonly BindableProperty FormParentProperty =
            BindableProperty.Create("FormParent", typeof(ContentPage), typeof(HideableToolbarItem));

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set
            {
                SetValue(IsVisibleProperty, value);
            }
        }

        public ContentPage FormParent
        {
            get { return (ContentPage)GetValue(FormParentProperty); }
            set
            {
                SetValue(FormParentProperty, value);
            }
        }
    }
}
