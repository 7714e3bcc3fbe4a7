/*
 * Event handlers for the payment-detail popup. They keep Payment's receivable, receive and balance
 * in step as the discount, payment type and received amount change. They also send the save,
 * sign-and-print, offset and QR-scan actions to the sale manager and helper functions. Two busy
 * flags, IsTapped and IsTappedContinue, stop async handlers from running again on repeated taps.
 * Successful saves report back through ActionSave with a tag of "save", "print" or "offset". The
 * offset popup is built in code and bound to this page, so its balance label follows the page's
 * CurrentBalance.
 */
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using System.Text.Json;
using RalriVio.Controls;
using RalriVio.Globals;

namespace RalriVio.Views
{
    public partial class PaymentDetailPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Builds and pushes the offset popup. IsOpenedCreditVouchersPopup is cleared as soon as
        /// PushAsync returns, so it only blocks a second open while the first push is still in
        /// progress, not while the popup stays on screen.
        /// </summary>
        private async Task OpenCreditVoucherPopup()
        {
            if (IsOpenedCreditVouchersPopup)
                return;

            IsOpenedCreditVouchersPopup = true;

            // Horizontal rules: one sits below the title and one above the footer, whatever their
            // names say.
            var separateColumnBetweenCode = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var separateColumnBetweenName = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            var closeImage = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var tgr = new TapGestureRecognizer();
            // Pops the topmost popup, which is this offset popup because it was pushed last.
            tgr.Tapped += async (sd, er) => await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            closeImage.GestureRecognizers.Add(tgr);

            StackLayout titleLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label {Text = AppResources.ChooseInvoiceToOffset,FontSize=18,Style=(Style)Application.Current.Resources["BoldTextStyle"] },
                    closeImage
                }
            };

            var offsetLbl = new Label { Text = AppResources.OffsetAmount + " : ", Style = (Style)Application.Current.Resources["TextStyle"] };
            // A snapshot of receive_amount formatted with SpDecFormat when the popup is built;
            // unlike the balance label below, it is not bound and will not refresh.
            var offsetAmount = new Label
            {
                Text = string.Format(Globals.Options.options.SpDecFormat, SaleCashReceive.receive_amount),
                Style = (Style)Application.Current.Resources["TextStyle"]
            };

            var balanceUpdateLbl = new Label { Text = AppResources.BalanceUpdate + " : ", Style = (Style)Application.Current.Resources["TextStyle"] };
            var balanceUpdateAmount = new Label { Style = (Style)Application.Current.Resources["TextStyle"] };

            // Bound to this page's CurrentBalance with the same decimal format, so the label
            // updates whenever the page reports a change to that property.
            balanceUpdateAmount.SetBinding(Label.TextProperty, new Binding
            {
                Source = this,
                Path = "CurrentBalance",
                StringFormat = Globals.Options.options.SpDecFormat
            });

           
           // Two rows of label and value: the label column sizes to its text and the value column
           // takes the remaining width.
           var headerGrid = new Grid();
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            headerGrid.Children.Add(offsetLbl, 0, 0);
            headerGrid.Children.Add(offsetAmount, 1, 0);

            headerGrid.Children.Add(balanceUpdateLbl, 0, 1);
            headerGrid.Children.Add(balanceUpdateAmount, 1, 1);

            StackLayout header = InitializeHeader();
            StackLayout body = InitializeBody();

            StackLayout popupBody = new StackLayout
            {
                Padding = 10,

                Children =
                {
                    headerGrid,
                    header,
                    body 
                }
            };

            MyButton btnSave = new MyButton
            {
                Style = (Style)Application.Current.Resources["SaveButton"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Validation runs in a fixed order: system date, then the offset fields, then the
            // voucher requirements. Each step runs only if the one before it passed, so any
            // failure leaves isValidVoucher false and returns before saving. IsTapped is shared
            // with this page's Save and SignPrint handlers, so only one of them can run at a time.
            btnSave.Clicked += async (sd, er) =>
            {
                if (IsTapped)
                    return;

                IsTapped = true;

                try
                {
                    var isValidSystemDate = await Globals.Functions.IsValidSystemDateTimeAndShowAlert();

                    var isValidField = false;
                    if (isValidSystemDate)
                        isValidField = await CheckValidationForOffset();

                    var isValidVoucher = false;
                    if (isValidField)
                        isValidVoucher = await CheckValidationAndAssignRequirementsForVoucher();

                    if (!isValidVoucher)
                        return;

                    // A false result leaves both popups open and sends no ActionSave notification.
                    var isSaved = await Globals.SaleManager.SaveOffsetReturnVoucher(Voucher,
                        SaleCashReceive, SaleVoucherCashReceiveList);

                    if (isSaved)
                    {
                        ActionSave?.Invoke(Voucher, "offset");

                        // The count check avoids calling PopAllAsync on an empty stack. When
                        // popups are present, PopAllAsync closes the offset popup together with
                        // any popup beneath it.
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is shown as an error dialog; the finally block still clears
                    // IsTapped so the buttons work again.
                    await Controls.AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    IsTapped = false;
                }
            };

            MyButton btnSave_Print = new MyButton
            {
                Style = (Style)Application.Current.Resources["SaveButton"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = AppResources.SignPrint
            };

            // Here the system date check comes before the busy flag is set and sits outside the
            // try block, so an error from it is not caught by the dialog below.
            btnSave_Print.Clicked += async (sd, er) =>
            {
                var isValidSystemDate = await Globals.Functions.IsValidSystemDateTimeAndShowAlert();

                if (!isValidSystemDate)
                    return;

                if (IsTapped)
                    return;

                IsTapped = true;

                try
                {
                    var isValidField = await CheckValidationForOffset();

                    var isValidVoucher = false;
                    if (isValidField)
                        isValidVoucher = await CheckValidationAndAssignRequirementsForVoucher();

                    if (!isValidVoucher)
                        return;

                    // This uses the sign-and-print variant of the offset save and reports "print"
                    // to ActionSave instead of "offset".
                    var isSaveAndPrinted = await Globals.SaleManager.SignAndPrintOffsetReturnVoucher(Voucher,
                        SaleCashReceive, SaleVoucherCashReceiveList);

                    if (isSaveAndPrinted)
                    {
                        ActionSave?.Invoke(Voucher, "print");

                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
                    }

                }
                catch (Exception ex)
                {
                    await Controls.AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    IsTapped = false;
                }
            };

            // EndAndExpand pushes the button row to the bottom of the popup, and FillAndExpand on
            // each button splits the width between them.
            StackLayout footer = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    btnSave,btnSave_Print
                }
            };

            var popupContent = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        titleLayout,
                        separateColumnBetweenName,
                        popupBody,
                        separateColumnBetweenCode,
                        footer
                    }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // BindingContext is this page, so bindings inside the popup resolve against the page's
            // properties. Because background taps do not close it, the popup closes only through
            // the close image or a successful save.
            var popupPage = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = popupContent,
                Padding = new Thickness(20),
                BindingContext = this,
                CloseWhenBackgroundIsClicked=false
            };

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage, false);

            IsOpenedCreditVouchersPopup = false;
        }

        /// <summary>
        /// The amount field drives the totals only while discount_percent is zero; otherwise the
        /// percent handler owns the calculation and this handler only refreshes the UI. Receive is
        /// cleared before receivable is recomputed from discount_amount. With full payment
        /// selected, receive is then reset to the new receivable, and balance is recomputed last so
        /// it sees both values.
        /// </summary>
        private void Discount_NumberValueChanged(object sender, decimal e)
        {
            //discount_amount | discount_percent
            if (Payment.discount_percent == decimal.Zero)
            {
                Payment.receive = decimal.Zero;
                Payment.receivable = CalculateReceivable(Payment.discount_amount);

                if (rdFullPayment.IsChecked)
                    Payment.receive = Payment.receivable;

                Payment.balance = CalculateBalance();
            }

            UpdateUIElementByPaymentAndPermission();
        }

        private void Discount_Focused(object sender, FocusEventArgs e)
        {
            //หากเปลี่ยนช่องกรอกส่วนลดในกรณีที่เลือกรับเงินเต็มจำนวนอยู่ ให้ถือว่าเป็นการแก้ไขส่วนลดเองแล้ว
            if (rdFullPayment.IsChecked)
                IsManualDiscount = true;
        }

        /// <summary>
        /// Percent edits go entirely through CalcBalanceByDiscountPercent.
        /// </summary>
        private void DiscountPercent_NumberValueChanged(object sender, decimal e)
        {
            CalcBalanceByDiscountPercent();
        }

        private void DiscountPercent_Unfocused(object sender, FocusEventArgs e)
        {
            // The 100 percent cap is applied only when the field loses focus. While the user is
            // typing, a value such as 150 still reaches CalcBalanceByDiscountPercent; on leaving
            // the field it is set to 100 and the totals are recalculated.
            if (Payment.discount_percent > 100)
            {
                Payment.discount_percent = 100;
                CalcBalanceByDiscountPercent();
            }
        }

        private void DiscountPercent_Focused(object sender, FocusEventArgs e)
        {
            //หากเปลี่ยนช่องกรอกส่วนลดในกรณีที่เลือกรับเงินเต็มจำนวนอยู่ ให้ถือว่าเป็นการแก้ไขส่วนลดเองแล้ว
            if (rdFullPayment.IsChecked)
                IsManualDiscount = true;
        }

        /// <summary>
        /// Order matters: balance is recomputed first, so both the UI refresh and the save-button
        /// check see the new value.
        /// </summary>
        private void Payment_NumberValueChanged(object sender, decimal e)
        {
            Payment.balance = CalculateBalance();
            UpdateUIElementByPaymentAndPermission();
            CheckEnableSaveBtn();
        }

        /// <summary>
        /// Server connectivity is checked first, with a warning dialog rather than the alert
        /// helper. The camera permission is requested only when it is not already granted, and the
        /// scanner starts only when permission is held.
        /// </summary>
        private async void SmartPay_Clicked(object sender, EventArgs args)
        {
            var isConnected = await Functions.IsConnectedWithServer();

            if (!isConnected)
            {
                await AlertDialog.ShowWarningDialog(AppResources.RequireInternet);
                return;
            }

            // The check and the request both go through generic helpers keyed on the
            // Xamarin.Essentials Camera permission type.
            var permission = await Functions.CheckPermissionStatus<Xamarin.Essentials.Permissions.Camera>();

            //checkpermission
            if (permission == false)
            {
                //เริ่มขอ permission
                var camera_permission = await Functions.RequestPermission<Xamarin.Essentials.Permissions.Camera>();
                if (!camera_permission)
                    return;
            }

            InitializeQRCodeScanner();
        }

        /// <summary>
        /// IsTappedContinue is separate from IsTapped, so this handler does not block, or get
        /// blocked by, the save buttons.
        /// </summary>
        private async void Continue_Clicked(object sender, EventArgs e)
        {
            if (IsTappedContinue)
                return;

            IsTappedContinue = true;

            try
            {
                // This helper shows its own alert when offline, so the handler simply returns.
                var isConnected = await Functions.IsConnectedWithServerAndShowAlert();
                if (!isConnected)
                    return;

                await DoOffsetProcess();
            }
            catch (Exception ex)
            {
                await Controls.AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsTappedContinue = false;
            }
        }

        /// <summary>
        /// The receive field must pass validation before the busy flag is set.
        /// IsValidToConvertTempToSale gives three outcomes. Null closes the popups and leaves the
        /// voucher entry flow. False stops without a message. True assigns the voucher requirements
        /// and hands the voucher to ActionSave with "save"; no sale-manager save is called here.
        /// </summary>
        private async void Save_Clicked(object sender, EventArgs args)
        {
            if (IsTapped || !eReceive.Validate())
                return;

            IsTapped = true;

            try
            {
                var result = await Globals.SaleManager.IsValidToConvertTempToSale(Voucher);

                if (result == null)
                {
                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();

                    // More than one page on the Shell stack means the entry page can be removed in
                    // place; otherwise the app navigates to the voucher list route.
                    if (Shell.Current.Navigation.NavigationStack.Count > 1)
                    {
                        Functions.RemovePageFromNavigationStack(typeof(SaleVoucherEntryPage));
                        return;
                    }

                    await Shell.Current.GoToAsync("//SaleVoucherListPage");
                    return;
                }

                // The cast is safe here because the null case has already returned.
                if (!(bool)result)
                    return;

                var assignRequirment = await CheckValidationAndAssignRequirementsForVoucher();
                if (!assignRequirment)
                    return;

                ActionSave?.Invoke(Voucher, "save");
            }
            catch (Exception ex)
            {
                await Controls.AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsTapped = false;
            }
        }

        /// <summary>
        /// Same guard as Save_Clicked. After the requirements are assigned, signing and printing
        /// use the MsSps and MsCs options. The SMS is sent only when MsSms is on and SignAndPrint
        /// completed without throwing.
        /// </summary>
        private async void SignPrint_Clicked(object sender, EventArgs args)
        {
            if (IsTapped || !eReceive.Validate())
                return;

            IsTapped = true;

            try
            {
                var assignRequirment = await CheckValidationAndAssignRequirementsForVoucher();
                if (!assignRequirment)
                    return;

                await Globals.SaleManager.SignAndPrint(Voucher, Globals.Options.options.MsSps,Globals.Options.options.MsCs);

                ActionSave?.Invoke(Voucher, "print");

                if (Globals.Options.options.MsSms)
                    SendSmsToCustomer();
            }
            catch (Exception ex)
            {
                await Controls.AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsTapped = false;
            }
        }

        /// <summary>
        /// Pops the topmost popup, which is this page when no other popup sits above it.
        /// </summary>
        private async void Close_Clicked(object sender, EventArgs args)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// A quick fill that copies the whole receivable into receive. It is ignored when there is
        /// no Payment or the voucher is already paid.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (Payment == null || isPaid)
                return;

            Payment.receive = Payment.receivable;
        }

        /// <summary>
        /// Changing the picker can change whether saving is allowed, so the save button is
        /// re-evaluated.
        /// </summary>
        private void PopupPicker_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            CheckEnableSaveBtn();
        }

        private async void CloseImage_Tapped(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Choosing offset clears both discounts and refreshes the layout for the pay type. Unless
        /// the voucher is already paid, receivable is recomputed with a zero discount and receive
        /// is set to that full amount.
        /// </summary>
        private void OffsetRadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                Payment.discount_percent = decimal.Zero;
                Payment.discount_amount = decimal.Zero;

                UpdateUIElementBySelectedPayType();

                if (Payment == null || isPaid)
                    return;

                Payment.receive = decimal.Zero;
                Payment.receivable = CalculateReceivable(Payment.discount_amount);
                Payment.receive = Payment.receivable;
                Payment.balance = CalculateBalance();
            }
        }

        /// <summary>
        /// Same as offset, except receive is left at zero so the user enters the amount; balance is
        /// computed from that zero receive.
        /// </summary>
        private void CustomRadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                Payment.discount_percent = decimal.Zero;
                Payment.discount_amount = decimal.Zero;

                UpdateUIElementBySelectedPayType();

                if (Payment == null || isPaid)
                    return;

                Payment.receive = decimal.Zero;
                Payment.receivable = CalculateReceivable(Payment.discount_amount);

                Payment.balance = CalculateBalance();
            }
        }

        /// <summary>
        /// Choosing full payment clears both discounts and receive. For invtype "s" or "t",
        /// CalcDiscountOnPayment applies its own discount first. receivable is not recomputed in
        /// this handler, so receive takes whatever value receivable holds after that step.
        /// </summary>
        private void FullRadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                Payment.discount_percent = decimal.Zero;
                Payment.discount_amount = decimal.Zero;
                Payment.receive = decimal.Zero;

                if (Voucher.invtype == "s" || Voucher.invtype == "t")
                    CalcDiscountOnPayment();

                // Marks the discount entry valid again, so a validation state left over from an
                // earlier manual discount does not stay shown.
                neDiscountAmount.IsValid = true;

                UpdateUIElementBySelectedPayType();

                if (Payment == null || isPaid)
                    return;

                Payment.receive = Payment.receivable;
            }
        }
    }
}
