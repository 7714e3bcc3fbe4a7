/*
 * Builds and shows a modal popup in which the user edits the sale's adjustment amount. A numeric
 * entry is bound two-way to AdjustmentAmt on this view and is seeded from Data.adjustment. A
 * validation rule keeps the amount, converted by the currency rate, within plus or minus the
 * current user level's sale_adjustment limit. The Apply button hands off to btnAdjConfirm_Clicked.
 * Any exception raised while building or pushing the popup is shown in an error dialog.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.Globals;
using RalriVio.Resources;
using Model;
using RalriVio.Controls;

namespace RalriVio.Views
{
    public partial class SaleVoucherDetailView : ContentView
    {
        private async Task pickAdjustment()
        {
            try
            {

                // The popup opens only when none of the other picker flags is set, so a tap during
                // another picker's setup does nothing.
                if (!IsTappedAdjustment && !IsTappedDiscount && !IsTappedFreightCharge && !IsTappedServiceCharge && !IsTappedTax && !IsTappedPoint && !IsTappedExchange)
                {
                    // The flag is set before any await so that a repeated tap while the popup is
                    // being built and pushed is ignored.
                    IsTappedAdjustment = true;
                    var sep2 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
                    // Two separate line instances are created because one divider sits above the
                    // entry row and one below it.
                    var sep = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
                    var btnCancel = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
                    var btnCancelTap = new TapGestureRecognizer();
                    btnCancelTap.Tapped += async (sd, er) =>
                    {
                        // The close image pops the topmost popup with animation.
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                    };
                    btnCancel.GestureRecognizers.Add(btnCancelTap);

                    var h2 = new StackLayout
                    {
                        Padding = 10,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label {Text = AppResources.Adjustment, FontSize = 18, Style=(Style)Application.Current.Resources["BoldTextStyle"] },
                            btnCancel
                        }
                    };

                    // The entry is also stored in eAdjustmentAmt so other members can reach it.
                    // Its display format uses the decimal format for the current currency.
                    ValidationNumericEntry txtAdjustmentAmt = eAdjustmentAmt = new ValidationNumericEntry
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        FormatString = Functions.GetDecFormat(Data.currid)
                    };
                    // The path AdjustmentAmt resolves against this view, because the popup page's
                    // BindingContext is set to this.
                    txtAdjustmentAmt.SetBinding(ValidationNumericEntry.NumberValueProperty, nameof(AdjustmentAmt), BindingMode.TwoWay);
                    txtAdjustmentAmt.Rules.Add(new ValidationRule
                    {
                        Rule = (t) =>
                        {
                            int percn = -1;
                            // The amount is converted by curr_rate before the limit check. For
                            // example, 50 at rate 2 gives 100, which passes a limit of 100, while
                            // -60 gives -120 and fails. If userLevel is null, both lifted
                            // comparisons are false, so the rule fails.
                            decimal adj = AdjustmentAmt * Data.curr_rate;
                            if (adj >= percn * Variables.CurrentUser.userLevel?.sale_adjustment && adj <= Variables.CurrentUser.userLevel?.sale_adjustment)
                                return true;
                            else
                                return false;
                        },
                        ErrMsg = AppResources.AdjustmentWarning + " -" + Variables.CurrentUser.userLevel?.sale_adjustment + " " + AppResources.AdjustmentWarning1 + " " + Variables.CurrentUser.userLevel?.sale_adjustment + " " + AppResources.AdjustmentWarning2
                    });
                    // Number changes are also written straight to AdjustmentAmt, alongside the
                    // binding.
                    txtAdjustmentAmt.NumberValueChanged += (sd, er) =>
                    {
                        AdjustmentAmt = er;
                    };
                    // The existing adjustment is loaded after the binding is set up, so the entry
                    // opens showing the current value.
                    AdjustmentAmt = Data.adjustment;

                    var h3 = new StackLayout
                    {
                        Padding = 10,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            txtAdjustmentAmt
                        }
                    };

                    var btnApply = new MyButton { Style = (Style)Application.Current.Resources["ContinueButton"], HorizontalOptions = LayoutOptions.EndAndExpand };
                    btnApply.Clicked += btnAdjConfirm_Clicked;

                    var h4 = new StackLayout
                    {
                        Padding = 10,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            btnApply
                        }
                    };
                    var frmd2 = new Frame
                    {
                        Content = new StackLayout
                        {
                            Children =
                            {
                                h2,sep,h3,sep2,h4
                            }
                        },
                        BackgroundColor = Color.White,
                        Padding = 0,
                        CornerRadius = 5,
                        WidthRequest = 350,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center
                    };

                    // Tapping the dimmed background does not close the popup, so the close image
                    // is the visible way out.
                    var page = new Rg.Plugins.Popup.Pages.PopupPage
                    {
                        Content = frmd2,
                        BindingContext = this,
                        CloseWhenBackgroundIsClicked = false
                    };
                    page.Appearing += (s, e) =>
                    {
                        // Each time the popup appears, a page view is recorded under the
                        // Adjustment resource name.
                        Functions.TrackPage(nameof(AppResources.Adjustment));
                    };

                    // PushAsync finishes once the popup is shown, not when it closes. The flag
                    // below is therefore cleared while the popup is still open.
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page, false);

                    IsTappedAdjustment = false;
                }

            }
            catch (Exception ex)
            {
                // Only the exception's message is shown to the user.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
    }
}
