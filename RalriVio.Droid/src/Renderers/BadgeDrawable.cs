using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Color = Android.Graphics.Color;

namespace RalriVio.Droid.Renderers
{
    /// <summary>
    /// A toolbar icon showing a count (or short text) in a filled circle.
    /// </summary>
    public class BadgeDrawable : Drawable
    {
        public BadgeDrawable(Context context, string text, Color backgroundColor, Color textColor)
        {
            Text = text;
            BackgroundColor = backgroundColor;
            TextColor = textColor;
        }

        public string Text { get; }

        public Color BackgroundColor { get; }

        public Color TextColor { get; }

        /// <summary>
        /// Replaces the menu item's icon with a badge of the text; an empty text removes the badge.
        /// </summary>
        public static void SetBadgeText(Context context, IMenuItem menuItem, string text, Color backgroundColor, Color textColor)
        {
            if (menuItem == null)
            {
                return;
            }
            menuItem.SetIcon(string.IsNullOrEmpty(text) ? null : new BadgeDrawable(context, text, backgroundColor, textColor));
        }

        public override string ToString() => "badge " + Text;
    }
}
