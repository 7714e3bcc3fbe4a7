/*
 * Hides a Label whose text holds a zero number and shows it when that number is positive. The
 * handler is hooked on attach and unhooked on detach, and it reacts only to Text changes. The
 * first number found in the text decides; when nothing parses, visibility is left as it was.
 */
using Xamarin.Forms;
using System.Text.RegularExpressions;
using RalriVio.Controls;

namespace RalriVio.Behaviors
{
    public class HideZeroLabelBehavior : Behavior<Label>
    {
        protected override void OnAttachedTo(Label label)
        {
            base.OnAttachedTo(label);
            label.PropertyChanged += Label_OnPropertyChanged;
        }

        protected override void OnDetachingFrom(Label label)
        {
            base.OnDetachingFrom(label);
            label.PropertyChanged -= Label_OnPropertyChanged;
        }

        private void Label_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Label.Text))
            {
                UpdateVisibility(sender as Label);
            }
        }

        private void UpdateVisibility(Label label)
        {
            if (label != null && label.Text != null)
            {
                // Examples: "Qty 0" matches "0" and is hidden; "1,250" matches only "1" and is
                // shown; "n/a" gives an empty match, TryParse fails and nothing changes.
                if (decimal.TryParse(Regex.Match(label.Text, @"(\d+(\.\d+)?)|(\.\d+)").Value, out decimal result))
                {
                    if (result > decimal.Zero)
                    {
                        label.IsVisible = true;
                    }
                    else
                    {
                        label.IsVisible = false;
                    }
                }
            }
        }
    }
}
