/*
 * Builds two modal popups for a purchase voucher: one edits the discount as an amount or a
 * percentage, the other edits the freight charge. Each popup method first checks a shared set of
 * three "tapped" flags, then sets its own flag. It copies the voucher's stored values into
 * bindable properties of this view and builds the layout in code. It pushes a popup page whose
 * BindingContext is this view, so the entries edit those properties. Continue writes the values
 * back to the voucher, runs PurchaseManager.CalculateVoucher, and raises OnDataChanged with
 * "VoucherObjChange". The close image pops the popup without writing anything back.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms; using BoxView = Xamarin.Forms.BoxView; using Image = Xamarin.Forms.Image; using Button = Xamarin.Forms.Button; using TapGestureRecognizer = Xamarin.Forms.TapGestureRecognizer; using EventHandler = System.EventHandler; using Color = Xamarin.Forms.Color; using Frame = Xamarin.Forms.Frame; using Application = Xamarin.Forms.Application; using Keyboard = Xamarin.Forms.Keyboard; using Label = Xamarin.Forms.Label; using View = Xamarin.Forms.View; using Size = Xamarin.Forms.Size; using Device = Xamarin.Forms.Device;


namespace RalriVio.Views
{
    public partial class PurchaseVoucherDetailView : ContentView
    {       
        /// <summary>
        /// Shows the discount editor. The percent entry drives the amount entry. The amount can be
        /// typed directly only while the percent is zero.
        /// </summary>
        async Task OpenDiscountPopup()
        {
            // Any popup flag already set means another popup is being opened, so a repeated tap
            // does nothing. The flag for this popup is cleared only after PushAsync has completed.
            if (IsTappedDiscount || IsTappedFreightCharge || IsTappedTax)
                return;

            IsTappedDiscount = true;

            var leftLine = new BoxView
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"],
            };

            var rightLine = new BoxView
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"],
            };

            var txtclose = new Xamarin.Forms.Image
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["ModalCloseImage"],
            };

            // Closing through the image skips writing back to the voucher. Edits are discarded
            // because the next open reloads both properties from the voucher.
            var tapCloseRecognizer = new TapGestureRecognizer();
            tapCloseRecognizer.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            txtclose.GestureRecognizers.Add(tapCloseRecognizer);

            var titleLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = {
					new Label { Text = AppResources.Discount, FontSize = 18, Style = (Style)Xamarin.Forms.Application.Current.Resources["BoldTextStyle"] },
                    txtclose
                }
            };           

            #region DiscountAmount
            // eDiscountAmt is a field rather than a local, so other members of the class can reach
            // the current amount entry. It is replaced on every open.
            eDiscountAmt = new Controls.NumericEntry
            {
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FormatString = Functions.GetDecFormat(PurchaseVoucher.currid),
                Margin = new Thickness(0,0, 30, 0)
            };

            // The amount's read-only state follows IsReadonlyDiscountAmount, which is set further
            // down from the starting percent.
            eDiscountAmt.SetBinding(Controls.NumericEntry.NumberValueProperty, "DiscountAmt", BindingMode.TwoWay);
            eDiscountAmt.SetBinding(Entry.IsReadOnlyProperty, "IsReadonlyDiscountAmount");

            // The view properties are loaded from the voucher before the popup page is created.
            // When BindingContext = this flows down, the entries show the stored values.
            DiscountAmt = PurchaseVoucher.discount_amount;

            eDiscountAmt.NumberValueChanged += (sd, er) =>
            {
                // Only edits made while the amount entry has focus clear the percent. A
                // DiscountAmt change made from code while the user is elsewhere leaves the percent
                // as it is.
                if (eDiscountAmt.IsFocused)
                    DiscountPercent = decimal.Zero;
            };


            var eDiscountPercent = new Controls.NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FormatString = Options.options.DcPercentDecFormat,
                WidthRequest = 70
            };

            eDiscountPercent.SetBinding(Controls.NumericEntry.NumberValueProperty, "DiscountPercent", BindingMode.TwoWay);

            DiscountPercent = PurchaseVoucher.discount_percent;

            // A saved percent above zero locks the amount entry. For example, a percent of 5 makes
            // it read-only, and a percent of 0 leaves it editable.
            IsReadonlyDiscountAmount = DiscountPercent > decimal.Zero;

            // This handler is attached on every open and detached in Disappearing, so a closed
            // popup's entry stops calling it.
            eDiscountPercent.NumberValueChanged += EDiscountPercent_NumberValueChanged;

            var minusButton = new Button
            {
                Text = "-",
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                FontSize = 16
            };

            minusButton.Clicked += (sd, er) =>
            {
                // Stepping down stops below one, so the button never takes the percent negative.
                // For example, 0.5 stays 0.5.
                if (DiscountPercent < decimal.One)
                    return;

                DiscountPercent -= decimal.One;
            };

            var plusButton = new Button
            {
                Text = "+",
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                FontSize = 16
            };

            plusButton.Clicked += (sd, er) =>
            {
                // Each tap adds one whole percent. A value of exactly 100 ends the stepping.
                if (DiscountPercent == 100)
                    return;

                DiscountPercent = DiscountPercent + decimal.One;
            };

            var labelpercent = new Label { Text = "%", Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], VerticalTextAlignment = TextAlignment.Center };

            var discountLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Children = { eDiscountAmt, minusButton, eDiscountPercent, labelpercent , plusButton } 
            };
           
            #endregion

            var continueButton = new MyButton { Style = (Style)Xamarin.Forms.Application.Current.Resources["ContinueButton"], HorizontalOptions = LayoutOptions.EndAndExpand };
            continueButton.Clicked += async (sd, er) =>
            {
                // The amount is rounded to the voucher currency's decimal places with midpoint
                // away from zero. For example, with 2 places 12.345 becomes 12.35. The percent is
                // stored as entered.
                PurchaseVoucher.discount_amount = System.Math.Round(DiscountAmt, Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
                PurchaseVoucher.discount_percent = DiscountPercent;
                // The voucher is recalculated before listeners are notified, so OnDataChanged
                // handlers receive the updated totals.
                PurchaseManager.CalculateVoucher(PurchaseVoucher);
                OnDataChanged?.Invoke("VoucherObjChange", PurchaseVoucher);
                await PopupNavigation.Instance.PopAsync(true);
            };

            var continueLayout = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { continueButton }
            };
           
            var poFrame = new Frame
            {
                Content = new StackLayout
                {
                    Children = { titleLayout, leftLine, discountLayout, rightLine, continueLayout }
                },
                BackgroundColor = Xamarin.Forms.Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 350,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center
            };
                       
            // Background taps are ignored, so the popup closes only through the close image or
            // Continue.
            var popup = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Content = poFrame,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            popup.Appearing += (sd, er) =>
            {
                // Focus starts on the percent entry, which leaves the amount entry unfocused. Its
                // change handler therefore will not zero the percent.
                eDiscountPercent.Focus();
            };
            popup.Disappearing += (sd, er) =>
            {
                eDiscountPercent.NumberValueChanged -= EDiscountPercent_NumberValueChanged;
            };

            await PopupNavigation.Instance.PushAsync(popup, false);

            IsTappedDiscount = false;
        }

      

        /// <summary>
        /// Shows the freight charge editor. Users without read permission on
        /// "allowToChangeFreightCharge" get an information dialog instead.
        /// </summary>
        async Task OpenFreightChargePopup()
        {
            // The permission check runs before the flag check and sets no flag, so a denied user
            // is only shown the warning.
            if (!Functions.IsAccessPermission("allowToChangeFreightCharge", PermissionStatus.Read))
            {
                await AlertDialog.ShowInformationDialog(AppResources.SaleFreightChargeWarning);
                return;
            }

            if (IsTappedDiscount || IsTappedFreightCharge || IsTappedTax)
                return;

            IsTappedFreightCharge = true;

            var leftLine = new BoxView
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"],
            };

            var rightLine = new BoxView
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"],
            };

            var txtclose = new Xamarin.Forms.Image
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["ModalCloseImage"],
            };

            var tapCloseRecognizer = new TapGestureRecognizer();
            tapCloseRecognizer.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            txtclose.GestureRecognizers.Add(tapCloseRecognizer);

            var titleLayout = new StackLayout
            {
                Padding = 10,
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                Children = {
                    new Label { Text = AppResources.FreightCharge, FontSize = 18 , Style = (Style)Xamarin.Forms.Application.Current.Resources["BoldTextStyle"] },
                    txtclose
                }
            };
            
            var eFreightCharge = new ValidationNumericEntry
            {
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FormatString = Functions.GetDecFormat(PurchaseVoucher.currid),
            };

            eFreightCharge.SetBinding(ValidationNumericEntry.NumberValueProperty, "FreightCharge", BindingMode.TwoWay);
            // The rule reads the bound FreightCharge property rather than its argument. A negative
            // charge fails validation.
            eFreightCharge.Rules.Add(new ValidationRule { Rule = r => FreightCharge >= decimal.Zero, ErrMsg = AppResources.VoucherFreightChargeWarning });

            // Loaded from the voucher on every open, so an abandoned edit does not carry over to
            // the next one.
            FreightCharge = PurchaseVoucher.transport_fee;

            var freightChargeLayout = new StackLayout
            {
                Padding = 10,
                Children = { eFreightCharge }
            };
            
            var continueButton = new MyButton { Style = (Style)Xamarin.Forms.Application.Current.Resources["ContinueButton"], HorizontalOptions = LayoutOptions.EndAndExpand };
            continueButton.Clicked += async (sd, er) =>
            {
                // Failed validation keeps the popup open and leaves the voucher untouched.
                if (!eFreightCharge.Validate())
                    return;

                // The charge is copied without rounding, unlike the discount amount.
                PurchaseVoucher.transport_fee = FreightCharge;
                PurchaseManager.CalculateVoucher(PurchaseVoucher);
                OnDataChanged?.Invoke("VoucherObjChange", PurchaseVoucher);
                await PopupNavigation.Instance.PopAsync(true);
            };

            var continueLayout = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.EndAndExpand,
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                Children = { continueButton }
            };

            var poFrame = new Frame
            {
                Content = new StackLayout
                {
                    Children = { titleLayout, leftLine, freightChargeLayout, rightLine, continueLayout }
                },
                BackgroundColor = Xamarin.Forms.Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 350,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center
            };

            // Unlike the discount popup, this page adds 20 units of padding around the frame.
            var popup = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Content = poFrame,
                Padding = new Thickness(20),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            popup.Appearing += (sd, er) =>
            {
                // There is no Disappearing handler here, because this popup attaches no event
                // handler that needs removing.
                eFreightCharge.FocusTextBox();
            };

            await PopupNavigation.Instance.PushAsync(popup, false);

            // Cleared after the push completes, so the flag guards only the time spent building
            // and pushing the popup.
            IsTappedFreightCharge = false;
        }
    }
}
