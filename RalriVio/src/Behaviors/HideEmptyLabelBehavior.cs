/*
 * Keeps a HideEmptyLabel hidden when its control flag is off or its text is blank or a lone slash,
 * and shows a dash instead of blank text when IsShowDash is set. The handler is hooked on attach
 * and unhooked on detach. It re-evaluates only when Text or IsControlVisible changes, so a change
 * to IsShowDash takes effect only on the next such change.
 */
using RalriVio.Controls;
using Xamarin.Forms;

namespace RalriVio.Behaviors
{
    public class HideEmptyLabelBehavior : Behavior<Label>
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
            var label = sender as HideEmptyLabel;

            if (sender is HideEmptyLabel)
            {
                if (e.PropertyName == nameof(label.Text) || e.PropertyName == nameof(label.IsControlVisible))
                {
                    UpdateVisibility(label);
                }
            }
        }

        private void UpdateVisibility(HideEmptyLabel label)
        {
            if (label != null)
            {
                if (!label.IsControlVisible)
                {
                    label.IsVisible = false;
                    return;
                }

                // Replace empty Text with Dash if it's needed
                if (string.IsNullOrWhiteSpace(label.Text) && label.IsShowDash)
                {
                    // Setting Text raises PropertyChanged again and re-enters UpdateVisibility;
                    // that second pass sees "-", which is not blank, so it sets no further text.
                    label.Text = "-";
                }

                label.IsVisible = (!string.IsNullOrWhiteSpace(label.Text) && label.Text != "/") || label.IsShowDash;
            }
        }
    }
}
