/*
 * Builds and shows three modal popups for editing a sale voucher's freight charge, service charge
 * and tax. Each popup is put together in code from a header with a close image, an input row and a
 * save button, all inside a framed PopupPage. The page's BindingContext is this view, so the
 * entries edit this view's FreightCharge, ServiceCharge, TaxAmt and TaxPercent properties. Those
 * properties are seeded from Data and copied back only on save. Saving then calls
 * SaleManager.CalculateVoucher, raises OnDataChanged with "VoucherObjChange" and pops the page.
 * Freight and tax check a permission first, and the shared IsTapped flags turn repeated taps into
 * no-ops while a popup is being built and pushed.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Plugin.Messaging;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleVoucherDetailView : ContentView
    {
        /// <summary>
        /// Opens the freight charge editor. It returns early without a popup when the permission is
        /// denied or another charge popup is already being opened.
        /// </summary>
        private async Task OpenFreightChargePopup()
        {
            // The permission is checked at read level. When it is denied, the user sees the
            // warning dialog and no flag is touched, so later taps are not blocked.
            if (!Functions.IsAccessPermission("allowToChangeFreightCharge", PermissionStatus.Read))
            {
                await AlertDialog.ShowInformationDialog(AppResources.SaleFreightChargeWarning);
                return;
            }

            // Re-entry guard over all seven flags. A popup already being opened, whether from this
            // file or elsewhere in the class, makes this call a no-op.
            if (IsTappedAdjustment || IsTappedDiscount || IsTappedFreightCharge || IsTappedServiceCharge || IsTappedTax ||
                IsTappedPoint || IsTappedExchange)
            {
                return;
            }

            // The flag is set before any control is built and cleared only after PushAsync
            // returns. A second tap during construction therefore hits the guard above.
            IsTappedFreightCharge = true;

            BoxView Line1 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
            BoxView Line2 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };

            var closeImage = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };

            var closeTap = new TapGestureRecognizer();
            closeTap.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };
            closeImage.GestureRecognizers.Add(closeTap);

            var header = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = 10,
                Children =
                {
                    new Label { Text = AppResources.FreightCharge, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] },
                    closeImage
                }
            };

            // The entry shows the amount in the decimal format of the voucher's currency, obtained
            // from Data.currid.
            var eFreightCharge = new ValidationNumericEntry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FormatString = Functions.GetDecFormat(Data.currid)
            };
            // The path "FreightCharge" resolves against the page's BindingContext, which is this
            // view. Typing updates the view property, not Data, so closing with the close image
            // discards the edit.
            eFreightCharge.SetBinding(ValidationNumericEntry.NumberValueProperty, "FreightCharge", BindingMode.TwoWay);
            // The rule ignores its argument and reads the bound property. It therefore depends on
            // the two-way binding having already pushed the typed value. For example, -5 fails and
            // 0 passes.
            eFreightCharge.Rules.Add(new ValidationRule
            {
                Rule = (r) => { return FreightCharge >= 0; },
                ErrMsg = AppResources.VoucherFreightChargeWarning
            });
            // Seeded after the binding is created. The entry shows this value once the page's
            // BindingContext flows down to it.
            FreightCharge = Data.transport_fee;

            var content = new StackLayout() { Padding = 10, Children = { eFreightCharge } };

            var btnSave = new MyButton()
            {
                Style = (Style)Application.Current.Resources["ContinueButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            btnSave.Clicked += async (sd, er) =>
            {
                // A failed validation leaves the popup open so the user can correct the value.
                if (!eFreightCharge.Validate())
                {
                    return;
                }

                // The steps run in order: write to Data, recalculate, notify, close. Listeners
                // therefore receive Data with the new fee already folded into the voucher
                // calculation.
                Data.transport_fee = FreightCharge;

                SaleManager.CalculateVoucher(Data, Voucher_CurrDecplace);
                OnDataChanged?.Invoke("VoucherObjChange", Data);
                await PopupNavigation.Instance.PopAsync();
            };
            var footer = new StackLayout()
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    btnSave,
                }
            };

            var fra = new Frame()
            {
                Content = new StackLayout { Children = { header, Line1, content, Line2, footer } },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            // CloseWhenBackgroundIsClicked is false, so the close image and a successful save are
            // the only ways this popup is dismissed.
            var page = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = fra,
                Padding = new Thickness(20),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            // Focus is requested on Appearing because the entry cannot take focus before the page
            // is on screen.
            page.Appearing += (sd, er) =>
            {
                eFreightCharge.FocusTextBox();
            };

            // Pushed without animation. Clearing the flag after this await lets the next tap open
            // a popup again.
            await PopupNavigation.Instance.PushAsync(page, false);
            IsTappedFreightCharge = false;
        }

        /// <summary>
        /// Edits the service charge the same way as the freight charge, but with no permission
        /// check before the re-entry guard.
        /// </summary>
        private async Task OpenServiceChargePopup()
        {
            if (IsTappedAdjustment || IsTappedDiscount || IsTappedFreightCharge || IsTappedServiceCharge || IsTappedTax ||
                IsTappedPoint || IsTappedExchange)
            {
                return;
            }

            // Set before building the controls so that repeated taps are ignored until the push
            // completes.
            IsTappedServiceCharge = true;

            BoxView Line1 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
            BoxView Line2 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };

            var closeImage = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };

            var closeTap = new TapGestureRecognizer();
            closeTap.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };
            closeImage.GestureRecognizers.Add(closeTap);

            var header = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Children =
                {
                    new Label { Text = AppResources.ServiceCharge, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] },
                    closeImage
                }
            };

            var eServiceCharge = new ValidationNumericEntry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FormatString = Functions.GetDecFormat(Data.currid)
            };
            // Bound to this view's ServiceCharge. Data.service changes only when the user saves.
            eServiceCharge.SetBinding(ValidationNumericEntry.NumberValueProperty, "ServiceCharge", BindingMode.TwoWay);
            // The seed comes before the rule is added. This order does not affect the result,
            // because the rule is only evaluated when Validate is called on save.
            ServiceCharge = Data.service;
            // Negative service charges are rejected. Zero is allowed.
            eServiceCharge.Rules.Add(new ValidationRule
            {
                Rule = (r) => { return ServiceCharge >= 0; },
                ErrMsg = AppResources.VoucherFreightChargeWarning
            });

            var content = new StackLayout() { Padding = 10, Children = { eServiceCharge } };
            var btnSave = new MyButton()
            {
                Style = (Style)Application.Current.Resources["ContinueButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            btnSave.Clicked += async (sd, er) =>
            {
                // The value stays unsaved and the popup stays open until the rule passes.
                if (!eServiceCharge.Validate())
                {
                    return;
                }

                // Written into Data before CalculateVoucher so the recalculated totals include it.
                Data.service = ServiceCharge;

                SaleManager.CalculateVoucher(Data, Voucher_CurrDecplace);
                OnDataChanged?.Invoke("VoucherObjChange", Data);
                await PopupNavigation.Instance.PopAsync();
            };
            var footer = new StackLayout()
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    btnSave,
                }
            };

            var fra = new Frame()
            {
                Content = new StackLayout { Children = { header, Line1, content, Line2, footer } },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            var page = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = fra,
                Padding = new Thickness(20),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            page.Appearing += (sd, er) =>
            {
                eServiceCharge.FocusTextBox();
            };

            // The guard flag is released as soon as the page has been pushed.
            await PopupNavigation.Instance.PushAsync(page, false);
            IsTappedServiceCharge = false;
        }

        /// <summary>
        /// Opens the tax editor. The amount is read-only and derived from a percentage that the
        /// user types or steps with the minus and plus buttons.
        /// </summary>
        private async Task OpenTaxPopup()
        {
            // Same permission pattern as freight: a denied permission shows the tax warning and
            // returns before the re-entry guard.
            if (!Functions.IsAccessPermission("allowToChangeSaleTax", PermissionStatus.Read))
            {
                await AlertDialog.ShowInformationDialog(AppResources.SaleTaxWarning);
                return;
            }

            if (IsTappedAdjustment || IsTappedDiscount || IsTappedFreightCharge || IsTappedServiceCharge || IsTappedTax ||
                IsTappedPoint || IsTappedExchange)
            {
                return;
            }

            IsTappedTax = true;

            BoxView Line1 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
            BoxView Line2 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };

            var closeImage = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };

            var closeTap = new TapGestureRecognizer();
            closeTap.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };
            closeImage.GestureRecognizers.Add(closeTap);

            var header = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Children =
                {
                    new Label { Text = AppResources.Tax, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] },
                    closeImage
                }
            };

            // The amount entry is read-only. Its right margin leaves room between it and the minus
            // button in the horizontal row.
            var eTaxAmt = new NumericEntry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FormatString = Functions.GetDecFormat(Data.currid),
                IsReadOnly = true,
                Margin = new Thickness(0, 0, 30, 0)
            };
            eTaxAmt.SetBinding(NumericEntry.NumberValueProperty, "TaxAmt", BindingMode.TwoWay);
            // Starts from the stored tax amount instead of a fresh calculation, so the saved
            // figure is shown unchanged until the percentage changes.
            TaxAmt = Data.tax_amount;

            // The percentage uses the app-wide percent decimal format rather than the currency
            // format used for the amount.
            var eTaxPercent = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FormatString = Options.options.DcPercentDecFormat,
                WidthRequest = 70
            };
            eTaxPercent.SetBinding(NumericEntry.NumberValueProperty, "TaxPercent", BindingMode.TwoWay);

            TaxPercent = Data.tax_per;
            // Every change to the percentage recomputes the amount, whether the user typed it or
            // pressed a button.
            eTaxPercent.NumberValueChanged += (sd, er) =>
            {
                // The result is rounded half away from zero to the voucher's currency decimals.
                // For example, 12.345 with 2 places becomes 12.35, and -12.345 becomes -12.35.
                TaxAmt = Math.Round(SaleManager.CalculateVoucherTaxAmount(Data, TaxPercent), Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
            };

            var btnMinus = new Button
            {
                Text = "-",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                FontSize = 16,
            };
            btnMinus.Clicked += (sd, er) =>
            {
                // Values below 1 are left alone, so one decrement never takes the percentage below
                // zero. For example, 0.5 stays 0.5 and 3 becomes 2.
                if (TaxPercent < 1)
                {
                    return;
                }
                TaxPercent -= 1;
            };

            var btnPlus = new Button
            {
                Text = "+",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                FontSize = 16,
            };
            btnPlus.Clicked += (sd, er) =>
            {
                // Increments stop once the percentage equals exactly 100. For example, 99 becomes
                // 100, and further taps change nothing.
                if (TaxPercent == 100)
                {
                    return;
                }
                TaxPercent += 1;
            };

            var lblPercent = new Label
            {
                Text = "%",
                Style = (Style)Application.Current.Resources["TextStyle"],
                VerticalTextAlignment = TextAlignment.Center
            };

            // Row layout from left to right: amount, minus button, percent entry, "%" label, plus
            // button.
            var content = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Children =
                { eTaxAmt, btnMinus, eTaxPercent, lblPercent, btnPlus }
            };

            var btnSave = new MyButton()
            {
                Style = (Style)Application.Current.Resources["ContinueButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // Unlike the other two popups, the tax save has no validation step. It stores whatever
            // amount and percentage are current.
            btnSave.Clicked += async (sd, er) =>
            {
                // Rounded again with the same rule used when the amount was derived, so an
                // unchanged seed is also stored at the currency's precision.
                Data.tax_amount = Math.Round(TaxAmt, Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
                Data.tax_per = TaxPercent;

                // Recalculation runs after both tax fields are written, so the voucher totals use
                // the new amount and percentage together.
                SaleManager.CalculateVoucher(Data, Voucher_CurrDecplace);
                OnDataChanged?.Invoke("VoucherObjChange", Data);

                await PopupNavigation.Instance.PopAsync();
            };
            var footer = new StackLayout()
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    btnSave,
                }
            };

            var fra = new Frame()
            {
                Content = new StackLayout { Children = { header, Line1, content, Line2, footer } },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            // This page sets no padding, unlike the freight and service popups, which use a
            // padding of 20.
            var page = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = fra,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            // Focus goes to the percent entry because the amount entry is read-only.
            page.Appearing += (sd, er) =>
            {
                eTaxPercent.Focus();
            };

            await PopupNavigation.Instance.PushAsync(page, false);
            // Released once the push returns, the same as the other popups.
            IsTappedTax = false;
        }
    }
}
