/*
 * Shows a popup for editing one sale voucher detail's quantity and returns a task that completes
 * with the edited detail, or with null if the user closes the popup. OpenQtyPopup stores the
 * result of Functions.CloneObj(detail) in the page's SelectedDetail property, and the popup's
 * fields bind to that property. For serial or expiring items on the matching voucher types, the
 * ProductCodes or Expires collections are loaded, and the Done button checks them before their
 * contents are written back. IsTappedQtySave is shared page state that blocks repeated Done taps
 * while awaited checks are running.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleVoucherEntryPage : ContentPage
    {
        /// <summary>
        /// Builds the whole popup in code and pushes it without waiting for it. The returned task
        /// is resolved later, either by the close image or by Done.
        /// </summary>
        private Task<sale_voucher_detail> OpenQtyPopup(SaleVoucherDetail detail, ItemListVir item)
        {
            // The caller awaits this task instead of the popup. TrySetResult means that if a
            // second completion happens, it is ignored rather than throwing.
            TaskCompletionSource<sale_voucher_detail> tcs = new TaskCompletionSource<sale_voucher_detail>();
            SelectedDetail = Functions.CloneObj(detail);

            // When UPQSV is set and the item has a package size, the package text is filled in
            // before the popup opens. For example, a package of 12 gives "12 x 1", which is then
            // normalized, and qty is derived from it by SaleManager.CalculateQtyByQtyx.
            if (Options.options.UPQSV && item.package > 0)
            {
                SelectedDetail.qtyx = item.package.ToString() + " x 1";
                var (newqtyx, troughQty) = SaleManager.CalculateQtyByQtyx(SelectedDetail.qtyx);
                SelectedDetail.qtyx = newqtyx;
                SelectedDetail.qty = troughQty;

            }
            // filepath stays null when the item has no image URL, and the image view below is then
            // hidden.
            string filepath = null;
            if (item.imgurl != null)
                filepath = Functions.GetFilePathFromLocal(Variables.LocalItemImageUrlFolderName, System.IO.Path.GetFileName(item.imgurl));

            BoxView lineTop = new BoxView() { Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["Line"] };
            BoxView lineBottom = new BoxView() { Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["Line"] };

            // Cancel to close PopupPage
            Image closeImg = new Image() { Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["ModalCloseImage"] };
            TapGestureRecognizer closeImg_tap = new TapGestureRecognizer();
            // Closing pops the popup first and then completes the task with null, so the caller
            // can tell a cancel apart from a saved edit.
            closeImg_tap.Tapped += async (sd, er) =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                tcs.TrySetResult(null);
            };
            closeImg.GestureRecognizers.Add(closeImg_tap);

            StackLayout slTitle = new StackLayout()
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label() { Text = AppResources.EditQty,FontSize=18 ,Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["BoldTextStyle"]},
                    closeImg
                }
            };


            Image itemImage = new Image() { Source = filepath, Aspect = Aspect.AspectFit, HeightRequest = 200, IsVisible = !string.IsNullOrWhiteSpace(filepath) };

            Label packLabel = new Label() { Text = AppResources.Package, Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["TextStyle"] };
            Entry packEntry = new Entry() { HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 0, 10, 0) };
            // This binding names the page as its source explicitly, so it resolves through
            // SelectedDetail on this page.
            packEntry.SetBinding(Entry.TextProperty, new Binding($"{nameof(SelectedDetail)}.{nameof(SelectedDetail.qtyx)}", source: this));
            // Leaving the package field recomputes qtyx and qty. A blank field is skipped, so
            // clearing the text keeps the previous qty.
            packEntry.Unfocused += (sd, er) =>
            {
                if (string.IsNullOrWhiteSpace(SelectedDetail.qtyx)) return;
                var (newqtyx, troughQty) = SaleManager.CalculateQtyByQtyx(SelectedDetail.qtyx);
                SelectedDetail.qtyx = newqtyx;
                SelectedDetail.qty = troughQty;
            };
            StackLayout slQty1 = new StackLayout()
            {

                Children =
                {
                    packLabel,
                    packEntry
                },
                Spacing = 10
            };

            Label qtyLable = new Label() { Text = AppResources.Quantity, Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["TextStyle"] };
            ValidationNumericEntry neQty = new ValidationNumericEntry() { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, FormatString = Options.options.QtDecFormat };
            // This binding has no explicit source. It relies on the BindingContext being set to
            // this page on the Popup below.
            neQty.SetBinding(ValidationNumericEntry.NumberValueProperty, $"{nameof(SelectedDetail)}.{nameof(SelectedDetail.qty)}");

            // The rule rejects a negative qty. It is only evaluated when Done calls
            // neQty.Validate().
            neQty.Rules.Add(new ValidationRule()
            {
                Rule = (r) => SelectedDetail.qty >= 0,
                ErrMsg = AppResources.VoucherDetailQtyWarning
            });

            Button btnMinus = new Button() { Text = "-", BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["HfColor"], HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, WidthRequest = 40, HeightRequest = 40, FontSize = 16 };
            btnMinus.Clicked += (sd, er) =>
            {
                // Decrementing is refused below 1, so the button cannot take qty negative. For
                // example, 0.5 stays at 0.5 instead of becoming -0.5.
                if (SelectedDetail.qty < 1)
                    return;
                SelectedDetail.qty -= 1;
            };



            Button btnPlus = new Button() { Text = "+", BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["HfColor"], HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, WidthRequest = 40, HeightRequest = 40, FontSize = 16 };
            btnPlus.Clicked += (sd, er) =>
            {
                // There is no upper limit here. Any check against stock happens elsewhere.
                SelectedDetail.qty += 1;
            };
            StackLayout slQtyEntry = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                     btnMinus,//decrease the qty by 1
                     neQty,
                     btnPlus //increase the qty by 1
                }
            };
            StackLayout slQty = new StackLayout()
            {
                Children =
                {
                    qtyLable,
                    slQtyEntry
                },
                Padding = 0,
                Spacing = 10
            };

            Grid gridQty = new Grid() { ColumnSpacing = 0, Padding = 0 };
            // With UPQSV, the package entry sits in column 0 and the quantity controls in column
            // 1. Otherwise only the quantity controls are shown.
            if (Options.options.UPQSV)
            {
                gridQty.Children.Add(slQty1, 0, 0);
                gridQty.Children.Add(slQty, 1, 0);
            }
            else
            {
                gridQty.Children.Add(slQty, 0, 0);
            }


            StackLayout slBodyContent = new StackLayout()
            {
                Children =
                {
                    itemImage,
                    gridQty
                },
                Padding = 10,
                Spacing = 10
            };

            // Add product code or expire content depending on the item
            if (!VoucherObj.is_remainingstock && (VoucherObj.invtype == "s" || VoucherObj.invtype == "r" || VoucherObj.invtype == "t") && item != null)
            {
                // A serial item takes precedence over an expiring one. The editable collection is
                // refilled from CloneObj of the detail's current list, so edits in the popup don't
                // go straight into SelectedDetail.
                if (item.serial)
                {
                    ProductCodes.ReplaceRange(Functions.CloneObj(SelectedDetail.sale_vouchers_detail_product_codess));
                    slBodyContent.Children.Add(InitializeProCodeView());
                }
                else if (item.expire)
                {
                    Expires.ReplaceRange(Functions.CloneObj(SelectedDetail.sale_vouchers_detail_expires));
                    slBodyContent.Children.Add(InitializeExpireView());
                }
            }

            // Scroll view for Body Content
            ScrollView svBody = new ScrollView() { Content = slBodyContent, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            // Done Button
            MyButton btn_done = new MyButton() { Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["SaveButton"], HorizontalOptions = LayoutOptions.EndAndExpand };
            btn_done.Clicked += async (sd, er) =>
            {

                // The flag is set only after qty validation passes. It is reset on every failure
                // path and after a successful save, so the next tap works again.
                if (IsTappedQtySave)
                    return;

                // Validate qty entry
                if (!neQty.Validate())
                    return;

                IsTappedQtySave = true;

                // Validate Product Code
                if (SelectedDetail.qty != 0 && !VoucherObj.is_remainingstock && item != null)
                {
                    // Product codes and expiry entries are validated only for a non-zero qty on a
                    // voucher that is not remaining stock. A qty of 0 is saved without them.
                    if (item.serial)
                    {
                        if (!await IsProductCodesValid(SelectedDetail.qty, item))
                        {
                            IsTappedQtySave = false;
                            return;
                        }

                        // Only after validation succeeds are the edited codes stored on
                        // SelectedDetail, again through CloneObj.
                        SelectedDetail.sale_vouchers_detail_product_codess = Functions.CloneObj(ProductCodes.ToArray());

                    }
                    // Validate Expire
                    else if (item.expire)
                    {
                        if (!await IsExpireValid(SelectedDetail.qty, item))
                        {
                            IsTappedQtySave = false;
                            return;
                        }
                        // Expiry entries are written back the same way once IsExpireValid passes.
                        SelectedDetail.sale_vouchers_detail_expires = Functions.CloneObj(Expires.ToArray()); ;
                    }
                }

                // The caller receives a new sale_voucher_detail filled from SelectedDetail by
                // Model.functions.CopyObject. The popup is popped before the task completes.
                sale_voucher_detail return_object = new sale_voucher_detail();
                Model.functions.CopyObject(SelectedDetail, return_object);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                tcs.TrySetResult(return_object);
                IsTappedQtySave = false;
            };

            StackLayout slButton = new StackLayout()
            {
                Children =
                {
                    btn_done
                },
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = 10
            };

            // Content Frame
            Frame modalFrame = new Frame()
            {
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 400,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            modalFrame.Content = new StackLayout()
            {
                Children =
                {
                    slTitle,
                    lineTop,
                    svBody,
                    lineBottom,
                    slButton
                }
            };

            // Background taps are disabled, so the close image and Done are the intended ways out.
            // BindingContext = this is what lets neQty's relative binding resolve.
            Popup modal = new Popup(false)
            {
                Content = modalFrame,
                Padding = new Thickness(10),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };

            // Data loading waits until the popup appears, using the same voucher-type and item
            // checks that were used to add the code or expiry views.
            modal.Appearing += async (sd, er) =>
            {
                if (!VoucherObj.is_remainingstock && (VoucherObj.invtype == "s" || VoucherObj.invtype == "r" || VoucherObj.invtype == "t") && item != null)
                {
                    if (item.serial)
                        await GetProductCodeData(SelectedDetail.itemid.Value, SelectedDetail.warehouseid);
                    else if (item.expire)
                        await GetExpireDateData(SelectedDetail.itemid.Value, SelectedDetail.warehouseid);
                }

                bool isConnected = false;
                // The stock balance is fetched only when MsSsb is on, the item_type is 0 or 3, and
                // Functions.IsConnectedWithServer reports a connection. Any resulting view is
                // appended to the end of the body while the popup is already visible.
                if (Options.options.MsSsb && item != null && (item.item_type == 0 || item.item_type == 3))
                    isConnected = await Functions.IsConnectedWithServer();

                if (isConnected)
                {
                    var stacklayout = await InitializeStockBalance();
                    if (stacklayout != null)
                        slBodyContent?.Children.Add(stacklayout);
                }
            };

            modal.Disappearing += (sd, er) =>
            {
            };

            // PushAsync is not awaited, so the method returns tcs.Task right away while the popup
            // opens.
            PopupNavigation.Instance.PushAsync(modal, false);
            return tcs.Task;
        }

        #region Product Code
        /// <summary>
        /// Creates a blank product-code row tied to the current voucher. detailno falls back to 1
        /// when SelectedDetail is null.
        /// </summary>
        private sale_voucher_detail_product_code GetNewObjProductCode() => new sale_voucher_detail_product_code { voucherid = VoucherObj.voucherid, detailno = SelectedDetail?.detailno ?? 1, product_code = "" };

        // Product code duplicate validation
        private async Task<bool> IsProductCodesValid(decimal qty, ItemListVir item)
        {

            //check if it is sale order or not serial item
            if (VoucherObj.invtype == "o" || (item != null && !item.serial) || SelectedDetail.foc)
                return true;

            // SaleManager.IsValidProductCode checks the current code rows against qty. When it
            // fails, the user is warned and saving stops.
            if (!SaleManager.IsValidProductCode(ProductCodes.ToArray(), qty))
            {
                // The wording follows qty. 1 gives "quantity." and 3 gives "quantities."; 1.5 also
                // gives "quantities." because it is greater than 1.
                await AlertDialog.ShowWarningDialog("Please fill product code for " + qty.ToString() + (qty > 1 ? " quantities." : " quantity."));
                return false;
            }

            // Find Duplicate Item
            if (ProductCodes.GroupBy(d => d.product_code).Any(res => res.Count() > 1))
            {
                // Duplicates are found by grouping on the exact product_code string. Codes that
                // differ only by case or surrounding spaces are counted as distinct.
                await AlertDialog.ShowInformationDialog("Duplicate product codes exist.");
                return false;
            }
            return true;
        }

        #endregion

    }
}
