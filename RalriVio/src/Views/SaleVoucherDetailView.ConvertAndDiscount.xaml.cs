/*
 * Builds two code-made popups for the sale voucher detail view: one asks which kind of document to
 * convert the voucher into, and the other edits the voucher discount. Both take their look from
 * application resource styles and are shown with Rg.Plugins.Popup's PopupNavigation. The convert
 * popup hands its choice back through a TaskCompletionSource that its tap handlers complete. The
 * discount popup binds its entries to this view's DiscountAmt, DiscountPercent and
 * IsReadonlyDiscountAmount properties. Only its OK button copies those values into Data,
 * recalculates the voucher through SaleManager and raises OnDataChanged.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleVoucherDetailView : ContentView
    {
        private async Task<string> OpenConvertToVoucherPopup()
        {
            // A call made while the popup is already being opened returns null. The caller cannot
            // tell this apart from the user closing the popup.
            if (IsOpenedChooseConvertVoucherPopup) return null;

            // The flag is cleared once PushAsync completes, so it only blocks re-entry while the
            // popup is being pushed.
            IsOpenedChooseConvertVoucherPopup = true;

            // The method's result comes from this source: null from the close image, or a code
            // string from one of the two frames. TrySetResult is used so that a second tap after
            // the source is completed does not throw.
            var tcs = new TaskCompletionSource<string>();

            var titleBoxView = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"]
            };

            var closeImage = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"]
            };

            var tapCloseImageGesture = new TapGestureRecognizer();
            tapCloseImageGesture.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                // The popup is popped before the result is set, so the caller resumes only after
                // the popup is gone.
                tcs.TrySetResult(null);
            };
            closeImage.GestureRecognizers.Add(tapCloseImageGesture);

            var titleLayout = new StackLayout()
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Text = AppResources.ChooseOrderConvertTo,
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                        FontSize = 18
                    },
                    closeImage,
                }
            };

            #region Sale Voucher

            var image1 = new Image
            {
                Source = "sale_voucher.png",
                WidthRequest = 40,
                HeightRequest = 40
            };

            var label1 = new Label
            {
                Text = AppResources.SaleVoucher,
                Style = (Style)Application.Current.Resources["TextStyle"],
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            var grid1 = new Grid
            {
                Padding = 10,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Auto }
                },
                Children =
                {
                    { image1, 0, 0 },
                    { label1, 0, 1 }
                }
            };

            var frame1 = new Frame
            {
                Style = (Style)Application.Current.Resources["DashFrame"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = grid1
            };

            var tapGridSaleVoucherGesture1 = new TapGestureRecognizer();
            tapGridSaleVoucherGesture1.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                // "sale_invoice" is the code string the caller receives for the sale voucher
                // choice.
                tcs.TrySetResult("sale_invoice");
            };
            frame1.GestureRecognizers.Add(tapGridSaleVoucherGesture1);

            #endregion

            #region Proforma Sale Invoice

            var image2 = new Image
            {
                Source = "sale_voucher.png",
                WidthRequest = 40,
                HeightRequest = 40
            };

            var label2 = new Label
            {
                Text = AppResources.ProformaSaleInvoice,
                Style = (Style)Application.Current.Resources["TextStyle"],
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            var grid2 = new Grid
            {
                Padding = 10,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children =
                {
                    { image2, 0, 0 },
                    { label2, 0, 1 }
                }
            };

            var frame2 = new Frame
            {
                Style = (Style)Application.Current.Resources["DashFrame"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = grid2
            };

            var tapGridProformaInvoiceGesture1 = new TapGestureRecognizer();
            tapGridProformaInvoiceGesture1.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                // "proforma_invoice" is the code string returned for the proforma invoice choice.
                tcs.TrySetResult("proforma_invoice");
            };
            frame2.GestureRecognizers.Add(tapGridProformaInvoiceGesture1);

            #endregion

            // The two equal star columns place the two choice frames side by side, each taking
            // half of the width left inside the padding.
            Grid content = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 10,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star } },
                Children = { { frame1, 0, 0 }, { frame2, 1, 0 } }
            };

            var layout = new StackLayout
            {
                Children =
                {
                    content
                }
            };

            // The card is 300 wide and centred. It stacks the title row, a divider line and the
            // two choices.
            var frame = new Frame
            {
                Content = new StackLayout { Children = { titleLayout, titleBoxView, content } },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 300,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            // With background taps disabled, the popup is closed from here only by the close image
            // or a choice. Each of these pops the popup and completes tcs.
            var popupLayout = new Popup(false)
            {
                Content = frame,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            // PushAsync completes once the popup is shown, not when it closes. The awaited tcs
            // task below is what waits for the user.
            await PopupNavigation.Instance.PushAsync(popupLayout, false);

            IsOpenedChooseConvertVoucherPopup = false;

            return await tcs.Task;
        }

        private async Task OpenDiscountPopup()
        {
            // Without the discount-change permission, a warning is shown and no popup opens.
            if (!Functions.IsAccessPermission("allowToChangeSaleDiscount", Models.PermissionStatus.Read))
            {
                await AlertDialog.ShowWarningDialog(AppResources.SaleDiscountWarning);
                return;
            }

            // Returns silently if any adjustment popup is flagged as opening, so only one of them
            // can be pushed at a time.
            if (IsTappedAdjustment || IsTappedDiscount || IsTappedFreightCharge || IsTappedServiceCharge || IsTappedTax || IsTappedPoint || IsTappedExchange) return;
            IsTappedDiscount = true;

            var titleBoxView = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"]
            };

            var contentBoxView = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"]
            };

            var closeImage = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"]
            };

            var tapCloseImageGesture = new TapGestureRecognizer();
            tapCloseImageGesture.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            closeImage.GestureRecognizers.Add(tapCloseImageGesture);

            var titleLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Text = AppResources.Discount,
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                        FontSize = 18
                    },
                    closeImage,
                }
            };

            // The amount entry is kept in a field. Its number format follows the decimal format of
            // the voucher's currency, Data.currid.
            eDiscountAmt = new NumericEntry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FormatString = Functions.GetDecFormat(Data.currid),
                Margin = new Thickness(0, 0, 30, 0)
            };
            // The two-way binding keeps the entry and DiscountAmt in step. Read-only state follows
            // IsReadonlyDiscountAmount, which is set below from the percent.
            eDiscountAmt.SetBinding(NumericEntry.NumberValueProperty, "DiscountAmt", BindingMode.TwoWay);
            eDiscountAmt.SetBinding(NumericEntry.IsReadOnlyProperty, "IsReadonlyDiscountAmount");
            // The current discount is copied into view properties, so edits leave Data untouched
            // unless OK is pressed.
            DiscountAmt = Data.discount_amount;
            eDiscountAmt.NumberValueChanged += (sd, er) =>
            {
                // Only a change typed while the amount entry has focus resets the percent to zero.
                // Changes that reach the entry any other way, without focus, leave the percent as
                // it is.
                if (eDiscountAmt.IsFocused) DiscountPercent = 0;
            };

            var eDiscountPercent = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FormatString = Options.options.DcPercentDecFormat,
                WidthRequest = 70
            };
            eDiscountPercent.SetBinding(NumericEntry.NumberValueProperty, "DiscountPercent", BindingMode.TwoWay);
            DiscountPercent = Data.discount_percent;
            // With a positive percent, the amount is treated as derived and locked. For example, a
            // stored percent of 10 opens with the amount read-only, while 0 leaves it editable.
            IsReadonlyDiscountAmount = DiscountPercent > 0;
            // This handler is a named method on the view rather than a lambda. That lets it be
            // detached when the popup disappears, so repeated openings do not stack handlers on
            // stale entries.
            eDiscountPercent.NumberValueChanged += EDiscountPercent_NumberValueChanged;

            var subButton = new Button
            {
                Text = "-",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                FontSize = 16
            };
            subButton.Clicked += (sd, er) =>
            {
                // Values below 1 are left unchanged, which keeps the step from going negative. For
                // example, 3 becomes 2, but 0.5 stays 0.5.
                if (DiscountPercent < 1) return;
                DiscountPercent -= 1;
            };

            var addButton = new Button
            {
                Text = "+",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                FontSize = 16
            };
            addButton.Clicked += (sd, er) =>
            {
                // Only an exact 100 stops the step. For example, 99 becomes 100, while 99.5 would
                // become 100.5.
                if (DiscountPercent == 100) return;
                DiscountPercent += 1;
            };

            var percentAmtLabel2 = new Label
            {
                Text = "%",
                Style = (Style)Application.Current.Resources["TextStyle"],
                VerticalTextAlignment = TextAlignment.Center
            };

            var innerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Children = { eDiscountAmt, subButton, eDiscountPercent, percentAmtLabel2, addButton }
            };

            var okButton = new MyButton
            {
                Style = (Style)Application.Current.Resources["ContinueButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            okButton.Clicked += async (sd, er) =>
            {
                // The amount is rounded to the voucher currency's decimal places, with midpoints
                // going away from zero. For example, 12.345 at 2 places becomes 12.35.
                Data.discount_amount = Math.Round(DiscountAmt, Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
                Data.discount_percent = DiscountPercent;
                // The voucher totals are recalculated from the new discount before the listener is
                // told that the voucher object changed.
                SaleManager.CalculateVoucher(Data, Voucher_CurrDecplace);
                OnDataChanged?.Invoke("VoucherObjChange", Data);
                await PopupNavigation.Instance.PopAsync(true);
            };

            var okLayout = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { okButton }
            };

            var layout = new Frame
            {
                Content = new StackLayout
                {
                    Children = { titleLayout, titleBoxView, innerLayout, contentBoxView, okLayout },
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            // A plain PopupPage is used here, with this view as binding context so the entries'
            // bindings resolve against its properties.
            var popupLayout = new PopupPage
            {
                Content = layout,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            popupLayout.Appearing += (sd, er) =>
            {
                // Focusing the percent entry on appear makes the percent the first field the user
                // edits.
                eDiscountPercent.Focus();
            };
            popupLayout.Disappearing += (sd, er) =>
            {
                // The named handler is detached here, balancing the subscription made when the
                // popup was built.
                eDiscountPercent.NumberValueChanged -= EDiscountPercent_NumberValueChanged;
            };

            await PopupNavigation.Instance.PushAsync(popupLayout, false);
            // Like the convert flag, IsTappedDiscount is cleared once the push completes, not when
            // the popup closes.
            IsTappedDiscount = false;
        }
    }
}
