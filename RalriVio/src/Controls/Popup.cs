/*
 * Popup page whose back button either cancels the pending AlertDialog task and closes the page, or
 * is swallowed when the popup is not cancelable.
 */
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;

namespace RalriVio.Controls
{
    public class Popup : PopupPage
    {
        private bool _cancelable;
        public Popup(bool cancelabel)
        {
            _cancelable = cancelabel;
        }

        protected override bool OnBackButtonPressed()
        {
            if (_cancelable)
            {
                // TrySetResult leaves an already completed task unchanged, so the page still
                // closes after the dialog has been answered.
                AlertDialog.tcs.TrySetResult(null);
                return base.OnBackButtonPressed();
            }
            // Returning true marks the press as handled, so the popup stays open.
            return true;
        }
    }
}
