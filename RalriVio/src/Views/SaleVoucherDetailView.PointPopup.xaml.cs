/*
 * Builds the popups and layout behaviour behind the sale voucher detail view: a points-redemption
 * popup, a printed-view preview, an item edit popup, row deletion, and title, type and editability
 * updates. Each popup is guarded by an IsTapped flag. The flag is checked and set on entry and
 * cleared once PushAsync returns, so repeated taps during the push open nothing. Voucher edits
 * write into Data, recalculate through SaleManager, then raise OnDataChanged with
 * "VoucherObjChange" and Data. SaleVoucherDetailList is the working list of detail rows, and
 * DoProcessAfterDetailListChanges copies it back into Data before totals and promotions are
 * recomputed.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ColumnDefinition = Xamarin.Forms.ColumnDefinition;
using Frame = Xamarin.Forms.Frame;
using Image = Xamarin.Forms.Image;
using Label = Xamarin.Forms.Label;
using RowDefinition = Xamarin.Forms.RowDefinition;
using Size = Xamarin.Forms.Size;
using StackLayout = Xamarin.Forms.StackLayout;
using StackOrientation = Xamarin.Forms.StackOrientation;

namespace RalriVio.Views
{
    public partial class SaleVoucherDetailView : ContentView
    {
        /// <summary>
        /// Groups the two target names, sale_invoice and proforma_invoice, as string constants.
        /// </summary>
        public class selected_convert_to
        {
            public const string sale_invoice = "sale_invoice";
            public const string proforma_invoice = "proforma_invoice";
        }

        #region Methods

        /// <summary>
        /// Builds the points popup in code. The user enters a point amount that may not exceed the
        /// customer's point balance, and Done writes it into Data.point_amount and recalculates the
        /// voucher.
        /// </summary>
        private async Task OpenPointPopup()
        {
            // The permission check runs before the tap guard, so a denied user gets the warning on
            // every tap and IsTappedPoint is never set.
            if (!Functions.IsAccessPermission("allowToUseSalePoint"))
            {
                await AlertDialog.ShowWarningDialog(AppResources.SalePointWarning);
                return;
            }
            // Any other adjustment popup in progress blocks this one, so only one of these popups
            // is being opened at a time.
            if (IsTappedAdjustment || IsTappedDiscount || IsTappedFreightCharge || IsTappedServiceCharge || IsTappedTax || IsTappedPoint || IsTappedExchange) 
                return;
            IsTappedPoint = true;
            // The balance is read once here and captured by the validation rule below. When no
            // balance record comes back, the balance is 0, so any positive entry fails validation.
            var pointBalance = ((await DataAccess.SaleCustomerBalance.GetAsync((Guid)Data.customerid)) is Models.SaleCustomerBalance customerBalance) ? customerBalance.point : 0;
            var dividerLine1 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var dividerLine2 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            var modalCloseImg = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var modalCloseTapControl = new TapGestureRecognizer();
            // Closing only pops the popup; Data.point_amount stays as it was, so the entry is
            // discarded even though PointAmt may already hold the typed value.
            modalCloseTapControl.Tapped += async (sd, er) => { await PopupNavigation.Instance.PopAsync(); };
            modalCloseImg.GestureRecognizers.Add(modalCloseTapControl);

            var translucentHeaderStackLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label { Text = AppResources.Point, FontSize=18, Style = (Style)Application.Current.Resources["BoldTextStyle"]},
                    modalCloseImg
                }
            };
            var lblPointBalance = new Label { Style = (Style)Application.Current.Resources["TextStyle"], Text = AppResources.PointBalance };
            FlexLayout.SetGrow(lblPointBalance, 0.5f);

            // Shows the balance read-only, for reference next to the editable amount.
            var nePointBalance = new NumericEntry
            {
                Text = pointBalance.ToString(),
                FontSize = 16,
                IsReadOnly = true,
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.End,
            };
            FlexLayout.SetGrow(nePointBalance, 1);
            FlexLayout flPointBalanceFlex = new FlexLayout()
            {
                Margin = new Thickness(0, -5, 0, 0),
                Direction = FlexDirection.Row,
                Children = { lblPointBalance, nePointBalance }
            };

            var lblPoint = new Label { Style = (Style)Application.Current.Resources["TextStyle"], Text = AppResources.Point  };
            FlexLayout.SetGrow(lblPoint, 0.5f);

            var nePoint = new ValidationNumericEntry
            { 
                ErrorText = AppResources.PointWarningMessage,
                FormatString = Functions.GetDecFormat(Data.currid)
            };
            // The path "PointAmt" resolves against the popup's BindingContext, which is this view,
            // so the entry reads and writes this view's PointAmt property.
            nePoint.SetBinding(ValidationNumericEntry.NumberValueProperty, "PointAmt");
            nePoint.Rules.Add(new ValidationRule
            {
                Rule = (t) =>
                {
                    // The argument t is ignored and the bound PointAmt is compared instead.
                    // Example: balance 120 and an entry of 150 give false, so ErrorText shows and
                    // Done does nothing.
                    return PointAmt <= pointBalance;
                }
            });
            FlexLayout.SetGrow(nePoint, 1);
            // Seeds the bound value from the voucher, so reopening shows the amount already
            // applied.
            PointAmt = Data.point_amount;
            FlexLayout flPointFlex = new FlexLayout()
            {
                Margin = new Thickness(0, -5, 0, 0),
                Direction = FlexDirection.Row,
                Children = { lblPoint, nePoint }
            };

            var contentStackLayout = new StackLayout
            {
                Padding = 10,
                Spacing = 15,
                Children = {
                    flPointBalanceFlex,
                    flPointFlex
                }
            };
            var btnDone = new MyButton
            {
                Style = (Style)Application.Current.Resources["ContinueButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            btnDone.Clicked += async (object sd, EventArgs er) =>
            {
                // Invalid input keeps the popup open and leaves Data untouched.
                if (!nePoint.Validate()) return;
                Data.point_amount = PointAmt;
                // Totals are recomputed before the event fires, so listeners receive the updated
                // voucher.
                SaleManager.CalculateVoucher(Data, Voucher_CurrDecplace);
                OnDataChanged?.Invoke("VoucherObjChange", Data);
                await PopupNavigation.Instance.PopAsync();
            };

            var footerStackLayout = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { btnDone }
            };

            Frame frameContent = new Frame
            {
                Content = new StackLayout
                {
                    Children = {
                        translucentHeaderStackLayout,
                        dividerLine1,
                        contentStackLayout,
                        dividerLine2,
                        footerStackLayout
                    }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 400,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            var openPointPopup = new PopupPage
            {
                Content = frameContent,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false,
            };
            openPointPopup.Appearing += delegate
            {
                // Focuses the amount entry each time the popup appears, so the user can type at
                // once.
                nePoint.FocusTextBox();
            };
            await PopupNavigation.Instance.PushAsync(openPointPopup, false);
            // Cleared when the push completes, not when the popup closes.
            IsTappedPoint = false;
        }

        /// <summary>
        /// Opens the voucher's PDF preview when a URL exists; otherwise it offers to sign and print
        /// first. IsTappedPrintedView guards against re-entry.
        /// </summary>
        private async Task InitComponentForPrintedView()
        {
            try
            {
                if (IsTappedPrintedView) return;
                IsTappedPrintedView = true;

                // Every early exit resets IsTappedPrintedView, because a flag left true would make
                // the check above ignore all later taps.
                if (!await Functions.IsInternetAvailableAndShowAlert())
                {
                    IsTappedPrintedView = false;
                    return;
                }

                // With no PDF URL yet, a Yes answer calls SignAndPrint with the option values;
                // either way no preview opens on this tap.
                if (string.IsNullOrWhiteSpace(Data.url_v_pdf))
                {
                    if (await Application.Current.MainPage.DisplayAlert(Variables.AppName, AppResources.PrintedViewWarning, AppResources.Yes, AppResources.Cancel))
                    {
                        await SaleManager.SignAndPrint(Data, Options.options.MsSps, Options.options.MsCs);
                    }
                    IsTappedPrintedView = false;
                    return;
                }

                var page = new PopupPrintPreview(null, Data.url_v_pdf);
                page.Appearing += async (object sd, EventArgs er) =>
                {
                    // Clearing the delegate before += drops handlers added on earlier Appearing
                    // events, so one print request runs the print once even after the page
                    // reappears.
                    page.PrintedView_PrintAction = null;

                    //for printing
                    page.PrintedView_PrintAction += async (string printImagePath) =>
                    {
                        if (!await SaleManager.IsValidToPrint(Data)) return;

                        // Sets the shared Variables.IsShowCopyInPrint flag before printing.
                        // AssignTitle afterwards rebuilds the title from the current lock state.
                        Variables.IsShowCopyInPrint = true;
                        await SaleManager.Print(Data, printImagePath);
                        AssignTitle();
                    };

                    await Task.Delay(100);
                };
                await PopupNavigation.Instance.PushAsync(page, false);
                IsTappedPrintedView = false;
            }
            catch (Exception ex)
            {
                // Failures reset the guard and show the exception message instead of propagating.
                IsTappedPrintedView = false;
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Removes the tapped detail row and reprocesses the voucher.
        /// </summary>
        private async Task OnDelButtonCommand(object parameter)
        {
            if (IsTappedRowDelete) return;
            IsTappedRowDelete = true;
            // Marks a delete in progress so the row tap that follows is swallowed by
            // SwipeItemView_Tapped instead of opening the editor.
            IsDeletingRow = true;
            if (!(parameter is Models.SaleVoucherDetail deletedRow)) return;

            // Rows are matched by detailno, not by reference; a row not found changes nothing.
            var index = SaleVoucherDetailList.FindIndex(d => d.detailno == deletedRow.detailno);
            if (index >= 0)
            {
                SaleVoucherDetailList.RemoveAt(index);
                await DoProcessAfterDetailListChanges();
            }
            IsTappedRowDelete = false;
        }

        private async Task DoProcessAfterDetailListChanges()
        {
            // Rebuilds the detail array from the working list, so Data holds exactly the list's
            // rows in the list's order.
            Data.sale_vouchers_details = new sale_voucher_detail[0];
            Data.sale_vouchers_details = Data.sale_vouchers_details.Add(SaleVoucherDetailList.ToArray());
            // Promotions and totals are recomputed from the item, promotion and customer-type
            // promotion data before listeners are told.
            await SaleManager.CalculatePromotionAndVoucherTotals(Data, GetItemData(), GetPromotionData(), GetPromotion2DataByCusType());
            OnDataChanged?.Invoke("VoucherObjChange", Data);
        }


        private void AssignTitle()
        {
            if (Data is null) return;
            // Example: a locked voucher on a tablet shows LockIcon + "VoucherType : ref", while a
            // phone shows LockIcon + ref only.
            VoucherId = (Data.@lock ? Variables.LockIcon : "") + (Variables.isPhone ? Data.voucher_ref_id : $"{VoucherType} : {Data.voucher_ref_id}");
        }

        private void AssignEditable()
        {
            // Editable only when not locked, not delivered under either flag and without a
            // bad-debt date. The user also needs write permission for a new voucher or update
            // permission for an existing one, checked against invtype and invdate.
            IsEditable = !Data.@lock && !Data.isdelivered && !Data.isdelivered2 && !Data.baddebt_date.HasValue &&
                         SaleManager.IsAccessSVPermission(Data.invtype, Data.invdate, IsNewVoucher ? PermissionStatus.Write : PermissionStatus.Update);
        }
        private void AssignExchangeData(Guid? exc_voucherid, decimal exc_amount)
        {
            Data.ichange_vid = exc_voucherid;
            Data.ichange_amount = exc_amount;
            // The exchange voucher and amount change the totals, so the voucher is recalculated
            // before the change is announced.
            SaleManager.CalculateVoucher(Data, Voucher_CurrDecplace);
            OnDataChanged?.Invoke("VoucherObjChange", Data);
        }

        /// <summary>
        /// "r" and "o" show the coloured strip only in popup mode; "s" and "t" hide it. Any other
        /// code leaves the strip and VoucherType as they were, but the visibility lines below still
        /// run.
        /// </summary>
        private void ChangeVoucherType(string type)
        {
            if (type == "r")
            {
                if (IsPopup)
                {
                    boxview.IsVisible = true;
                    boxview.Color = SaleManager.GetColorByType(type);
                }
                VoucherType = AppResources.SRVoucherID;
            }
            else if (type == "o")
            {
                if (IsPopup)
                {
                    boxview.IsVisible = true;
                    boxview.Color = SaleManager.GetColorByType(type);
                }
                VoucherType = AppResources.SaleOrderVoucherId;
            }
            else if (type == "s")
            {
                boxview.IsVisible = false;
                VoucherType = AppResources.SaleVoucherID;
            }
            else if (type == "t")
            {
                boxview.IsVisible = false;
                VoucherType = AppResources.TempVoucherNo;
            }

            if (tempVoucherIcon != null) tempVoucherIcon.IsVisible = type == "t";
            // The status frame shows for temporary vouchers, and also for any voucher that is
            // delivered or has remaining stock.
            if (fVoucherStatus != null) fVoucherStatus.IsVisible = type == "t" || Data.isdelivered || Data.isdelivered2 || Data.is_remainingstock;
            IsVisibleSReturnElement = type == "r";
        }

        #endregion

        #region Event Handlers
        private void EDiscountPercent_NumberValueChanged(object sender, decimal e)
        {
            // Skips while the amount entry has focus, so a percent update made while an amount is
            // being typed doesn't overwrite that amount.
            if (eDiscountAmt.IsFocused) return;
            // A positive percent makes the amount read-only, since the amount is then derived from
            // it.
            IsReadonlyDiscountAmount = DiscountPercent > 0;
            // Example: with Voucher_CurrDecplace 2, a computed 12.345 becomes 12.35, because
            // AwayFromZero rounds the midpoint up in magnitude.
            DiscountAmt = Math.Round(SaleManager.CalculateVoucherDisAmount(Data, DiscountPercent), Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Phones collapse cold and give multi_cold the full width with an auto-height rowd;
            // tablets do the reverse. The mobile and tablet label flags are switched to match.
            if (Variables.isPhone)
            {
                cold.Width = 0;
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                rowd.Height = GridLength.Auto;
                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;
            }
            else
            {
                cold.Width = new GridLength(1, GridUnitType.Star);
                multi_cold.Width = 0;
                rowd.Height = 0;
                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }

            // Any open swipe view is closed after a resize.
            if (CloseSwipeView != null)
                CloseSwipeView();
        }

        private async Task SwipeItemView_Tapped(object obj)
        {
            // Opens the edit popup for a tapped row, working on clones.
            if (IsTappedListRow || !IsEditable) return;
            // Consumes the flag set by a delete, so the tap that came with it doesn't open the
            // editor.
            if (IsDeletingRow)
            {
                IsDeletingRow = false;
                return;
            }
            if (!(obj is Models.SaleVoucherDetail detailObj)) return;
            // Free-of-charge rows open only when Options.options.ATSFM is set.
            if (detailObj.foc && !Options.options.ATSFM) return;
            IsTappedListRow = true;
            // Cloning keeps list rows unchanged until OnFinishedEditing replaces them; cancelling
            // leaves the list as it was.
            var svSync = Functions.CloneObj<SaleVoucherSync>(Data);
            var voucherDetail = Functions.CloneObj<Models.SaleVoucherDetail>(detailObj);
            // Collects the product codes already used by other rows of the same item and hands
            // them to the edit view.
            var details = SaleVoucherDetailList.Where(d => d.itemid == detailObj.itemid && d.detailno != detailObj.detailno).SelectMany(d => d.sale_vouchers_detail_product_codess.Select(pc => pc.product_code)).ToArray();
            var editView = new SaleVoucherDetailEditView(svSync, voucherDetail, Voucher_CurrDecplace, details, GetDemandDiscountData(), GetDemandAmountData(), GetPromotion2Data());
            
            editView.OnFinishedEditing += async (SelectedDetail) =>
            {                
                // A null result means no change; the popup just closes.
                if (SelectedDetail is null)
                {
                    await PopupNavigation.Instance.PopAsync();
                    return;
                }
                if (itemDetailPopup == null)
                {
                    await PopupNavigation.Instance.PopAsync();
                    return;
                }
                var index = SaleVoucherDetailList.IndexOf(d => d.detailno == SelectedDetail.detailno);
                // A quantity of 0 removes the row; otherwise the edited clone replaces the
                // original at the same index.
                if (index >= 0)
                    if (SelectedDetail.qty == 0) SaleVoucherDetailList.RemoveAt(index);
                    else SaleVoucherDetailList[index] = SelectedDetail;
                await DoProcessAfterDetailListChanges();
                await PopupNavigation.Instance.PopAsync();
            };

            // Stored in a field so the null check in OnFinishedEditing can see it.
            this.itemDetailPopup = new PopupPage { Content = editView, HasKeyboardOffset = false, BindingContext = this, CloseWhenBackgroundIsClicked = false };
            itemDetailPopup.Appearing += async (sd, er) =>
            {
                await editView.OnViewAppearing();
            };
            await PopupNavigation.Instance.PushAsync(itemDetailPopup, false);
            IsTappedListRow = false;
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (!Variables.isPhone)
            {
                // Runs on every layout pass, so on tablets it overrides the strip that
                // ChangeVoucherType shows in popup mode.
                boxview.IsVisible = false;
            }
            // Stores the current width for the row templates and refreshes the title before the
            // children are laid out.
            DataTemplateWidth = width;
            AssignTitle();
            base.LayoutChildren(x, y, width, height);
        }
        #endregion
    }
}
