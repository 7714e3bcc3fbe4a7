/*
 * Lets a user enter, scan, pick and delete product codes for the selected warehouse transfer
 * detail, and creates blank product-code and expiry rows for it. InitializeProCodeView builds a
 * list bound to the page's ProductCodes array. Each row's scan icon opens
 * InitializeProCodeScanner, and its edit icon calls ResyncItemProductCodes and then
 * OpenProductCodePopup; both write the chosen code into that row's Entry. GetProductCodeData loads
 * All_Item_Product_Codes from the server, and ResyncItemProductCodes narrows it to
 * Item_Product_Codes. The IsTapped… flags guard the add, delete and picker actions against
 * re-entry.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using APIAccess;
using ZXing.Net.Mobile.Forms;

namespace RalriVio.Views
{
    public partial class WarehouseTransferDetailPage : ContentPage
    {
        #region Private Functions...
        /// <summary>
        /// Builds a blank product-code row for the current transfer; when no detail is selected,
        /// detail number 1 is used.
        /// </summary>
        private warehouse_transfer_detail_product_code GetNewObjProductCode()
        {
            return new warehouse_transfer_detail_product_code()
            {
                stocktransferid = WarehouseTransfer.stocktransferid,
                detailno = SelectedDetail == null ? 1 : SelectedDetail.detailno,
                product_code = null,
            };
        }
        /// <summary>
        /// Returns false after showing a dialog when the entered codes don't fit qty or contain
        /// duplicates. Rows for an item that isn't serial are accepted without checks, but a null
        /// item still goes through them.
        /// </summary>
        private async Task<bool> IsProductCodesValid(decimal qty)
        {
            if (SelectedDetail.item != null && !SelectedDetail.item.serial)
                return true;

            // For qty 2 the warning reads "Please fill product code for 2 quantities." (the number
            // is formatted with QtDecFormat); for qty 1 it reads "quantity."
            if (!IsValidProductCode(this.ProductCodes, qty))
            {
                string qtText = string.Format(Options.options.QtDecFormat, qty);
                await AlertDialog.ShowWarningDialog("Please fill product code for " + qtText + (qty > 1 ? " quantities." : " quantity."));
                return false;
            }
            else if (ProductCodes.GroupBy(d => d.product_code).Any(res => res.Count() > 1))
            {
                await AlertDialog.ShowInformationDialog("Duplicate product codes exist.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the product-code section: a header, one editable row per ProductCodes entry, and
        /// an add button. The list binds without an explicit source, so ProductCodes and
        /// ProductCodeListHeight are resolved from the inherited BindingContext.
        /// </summary>
        private StackLayout InitializeProCodeView()
        {
            var lbl = new Label { Text = AppResources.ProductCodes, Style = (Style)Application.Current.Resources["TextStyle"] };
            var boxView = new BoxView { Color = Color.Black, Style = (Style)Application.Current.Resources["LinkLine"] };
            var lbl_stack = new StackLayout { Children = { lbl, boxView }, HorizontalOptions = LayoutOptions.StartAndExpand, Spacing = 10 };

            var collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                ItemTemplate = new DataTemplate(() =>
                {
                    var eProCode = new Entry()
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    // Entry.Text binds two-way by default, so typing, scanning or picking a code
                    // writes straight back into the row object's product_code.
                    eProCode.SetBinding(Entry.TextProperty, "product_code");

                    #region Image Actions...
                    var iconField = new IconView() { Foreground = Color.Black, WidthRequest = 40, HeightRequest = 40, Source = "scanner.png", VerticalOptions = LayoutOptions.StartAndExpand };
                    var iconFieldTap = new TapGestureRecognizer();
                    // The scanner opens only once camera permission is granted or obtained by
                    // asking; a refusal simply ends the tap.
                    iconFieldTap.Tapped += async (sd, er) =>
                    {
                        if(!await Functions.CheckPermissionStatus<Xamarin.Essentials.Permissions.Camera>())
                        {
                            if (!await Functions.RequestPermission<Xamarin.Essentials.Permissions.Camera>())
                                return;
                        }

                        InitializeProCodeScanner(eProCode);
                    };
                    iconField.GestureRecognizers.Add(iconFieldTap);

                    var openedImage = new Image { VerticalOptions = LayoutOptions.StartAndExpand, WidthRequest = 40, HeightRequest = 40, Source = "edit_options.png" };
                    var openedImageTap = new TapGestureRecognizer();
                    // Before the picker opens, the code list is recomputed so that codes already
                    // used by this item's other details, and the codes on this screen, are left
                    // out.
                    openedImageTap.Tapped += async(sd, er) =>
                    {
                        if(SelectedDetail.itemid != null)
                        {
                            // The current ProductCodes array is passed in so that codes already
                            // entered on this screen are excluded from the choices.
                            ResyncItemProductCodes((Guid)SelectedDetail.itemid, SelectedDetail.detailno, ProductCodes);
                        }

                        if (Item_Product_Codes == null || Item_Product_Codes.Count < 1)
                        {
                            await AlertDialog.ShowInformationDialog("No product code exists.");
                            return;
                        }
                        await OpenProductCodePopup(eProCode);
                    };
                    openedImage.GestureRecognizers.Add(openedImageTap);
                    #endregion

                    #region Buttons Actions..
                    var lvButton = new MyButton()
                    {
                        WidthRequest = 40,
                        HeightRequest = 40,
                        BackgroundColor = Color.Red,
                        ImageSource = ImageSource.FromFile("delete.png"),
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Command = new Command(OnProCodeDelButtonCommand),
                        Margin = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? new Thickness(0, 0, 0, 5) : 0
                    };
                    // Binding the command parameter to "." hands the whole row object to
                    // OnProCodeDelButtonCommand.
                    lvButton.SetBinding(Button.CommandParameterProperty, ".");
                    #endregion

                    var grid = new Grid()
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 10,
                        ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = 40 },
                        new ColumnDefinition { Width = 40 },
                        new ColumnDefinition { Width = 40 }
                    }
                    };
                    grid.Children.Add(eProCode, 0, 0);
                    grid.Children.Add(iconField, 1, 0);
                    grid.Children.Add(openedImage, 2, 0);
                    grid.Children.Add(lvButton, 3, 0);
                    return new StackLayout() { Children = { grid }, Padding = new Thickness(0, 15, 0, 0) };
                })
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "ProductCodes");
            collectionView.SetBinding(VisualElement.HeightRequestProperty, "ProductCodeListHeight");

            MyButton addBtn = new MyButton { Style = (Style)Application.Current.Resources["CustomButton"], Text = AppResources.AddProductCode, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 10, 0, 0) };
            addBtn.Clicked += (sd, er) =>
            {
                // The flag is cleared again at the end of this synchronous handler, so it only
                // stops a nested re-entry while the row is being added.
                if (IsTappedAddBtn) return;
                IsTappedAddBtn = true;

                // The result of Add is assigned back to ProductCodes, so the property setter runs
                // and the bound list refreshes.
                ProductCodes = ProductCodes.Add(GetNewObjProductCode());

                IsTappedAddBtn = false;
            };

            StackLayout stack = new StackLayout { Children = { lbl_stack, collectionView, addBtn }, Padding = new Thickness(0, 10, 0, 0), Spacing = 0 };
            return stack;
        }

        /// <summary>
        /// Shows a full-screen camera popup; the first decoded barcode is written into the given
        /// Entry and the popup is closed.
        /// </summary>
        private async void InitializeProCodeScanner(Entry entry)
        {
            var zxing = new ZXingScannerView
            {
                IsScanning = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // Scan results arrive off the UI thread and can repeat, so they are marshalled to the
            // main thread. Turning IsScanning off on the first result means later results are
            // ignored, so the entry is set once and the popup is popped only once.
            zxing.OnScanResult += (result) => Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                if (!zxing.IsScanning) return;
                zxing.IsScanning = false;
                entry.Text = result.Text;
                await PopupNavigation.Instance.PopAsync();
            });
            ZXing.Net.Mobile.Forms.ZXingDefaultOverlay scanOverLay = new ZXing.Net.Mobile.Forms.ZXingDefaultOverlay();

            var zxingMaster = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                Children =
                {
                    zxing,
                    scanOverLay
                }
            };

            var unLockPopUpButton_close = new MyButton() { Style = (Style)Application.Current.Resources["CancelButton"] };
            // Cancelling pops the popup without touching the entry.
            unLockPopUpButton_close.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };
            StackLayout unLockPopUpButton_stack = new StackLayout { Children = { unLockPopUpButton_close }, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Padding = new Thickness(10, 5, 10, 10) };

            var stack = new StackLayout { Children = { zxingMaster, unLockPopUpButton_stack }, BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            var popupPage = new Rg.Plugins.Popup.Pages.PopupPage { Content = stack };
            await PopupNavigation.Instance.PushAsync(popupPage);
        }

        /// <summary>
        /// Opens a single-selection list of Item_Product_Codes. Picking a code writes it into the
        /// entry and closes the popup. IsTappedSerialCodeIcon stays set until the popup disappears,
        /// which blocks a second picker from opening meanwhile.
        /// </summary>
        private async Task OpenProductCodePopup(Entry entry)
        {
            if (IsTappedSerialCodeIcon) return;

            IsTappedSerialCodeIcon = true;

            CollectionView collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    var label = new Label { Style = (Style)Application.Current.Resources["TextStyle"] };
                    label.SetBinding(Label.TextProperty, ".");
                    StackLayout stack = new StackLayout { Padding = 10, Spacing = 0, Children = { label } };
                    return stack;
                })
            };
            // These bindings name this page as their source, so they don't rely on the popup's
            // BindingContext.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Item_Product_Codes", source: this));
            collectionView.SetBinding(VisualElement.HeightRequestProperty, new Binding("ProCodeExpireListHeight", source: this));
            collectionView.SelectionChanged += async (sd, er) =>
            {
                if (er.CurrentSelection == null || er.CurrentSelection.Count < 1)
                    return;
                // The list items are strings; any selection that isn't a string is refused with a
                // warning.
                string item = er.CurrentSelection.First() as string;
                if (item == null)
                {
                    await AlertDialog.ShowWarningDialog("Selected item can't be null.");
                    return;
                }
                entry.Text = item;
                await PopupNavigation.Instance.PopAsync();
            };

            StackLayout stack = new StackLayout { Padding = 10, Children = { collectionView } };

            MyButton closeBtn = new MyButton { Style = (Style)Application.Current.Resources["CancelButton"], HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 10, 10) };
            closeBtn.Clicked += async (sd, er) =>
            {

                await PopupNavigation.Instance.PopAsync();
            };

            Frame frame = new Frame { Content = new StackLayout { Children = { stack, closeBtn } }, BackgroundColor = Color.White, Margin = new Thickness(10), Padding = 0, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, WidthRequest = 400 };
            var popupPage = new Rg.Plugins.Popup.Pages.PopupPage { Content = frame };
            // Resetting the flag on Disappearing covers every way the popup closes: a selection,
            // the close button or a dismissal.
            popupPage.Disappearing += (sd, er) =>
            {
                IsTappedSerialCodeIcon = false;
            }; ;
            await PopupNavigation.Instance.PushAsync(popupPage);
        }

        /// <summary>
        /// Removes one occurrence of the tapped code instead of every row that holds the same
        /// value.
        /// </summary>
        private void OnProCodeDelButtonCommand(object obj)
        {
            if (IsTappedProCodeRowDelete) return;

            IsTappedProCodeRowDelete = true;

            warehouse_transfer_detail_product_code deletedRow = obj as warehouse_transfer_detail_product_code;
            if (deletedRow == null)
            {
                IsTappedProCodeRowDelete = false;
                return;
            }

            // Collects every row with the same detail number and code, then drops one of them. The
            // array is rebuilt from rows of that detail with a different code, and the remaining
            // duplicates are appended. For example, [A, B, B] with B deleted gives selected_rows
            // [B]; the array becomes [A] and then [A, B].
            List<warehouse_transfer_detail_product_code> selected_rows = ProductCodes.Where(pc => pc.detailno == deletedRow.detailno && pc.product_code == deletedRow.product_code).ToList();
            if (selected_rows.Count > 0)
            {
                selected_rows.RemoveAt(0);
                ProductCodes = ProductCodes.Where(pc => pc.detailno == deletedRow.detailno && pc.product_code != deletedRow.product_code).ToArray();
                ProductCodes = ProductCodes.Add(selected_rows.ToArray());
            }

            IsTappedProCodeRowDelete = false;
        }

        private void CalculateProductCodeLvHeight()
        {
            // Each row is given 65 units of height, so three codes give a list height of 195.
            ProductCodeListHeight = 65 * ProductCodes.Length;
        }

        /// <summary>
        /// Loads every product code for the item in the given warehouse into
        /// All_Item_Product_Codes. Without a server connection it returns early and leaves the
        /// previous list in place; any exception is shown in an error dialog instead of being
        /// thrown.
        /// </summary>
        private async Task GetProductCodeData(Guid itemid, Guid warehouseid)
        {
            try
            {
                if (!await Functions.IsConnectedWithServer()) return;

                var productCodes = await APIAccess.report.Get_Product_Code_By_Item_Warehouse(itemid, warehouseid);
                All_Item_Product_Codes = (productCodes == null) ? null : productCodes.ToList();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Sets Item_Product_Codes to the codes the user may still choose for this detail. Codes
        /// used by other details of the same item, plus the codes passed in, are excluded.
        /// </summary>
        private void ResyncItemProductCodes(Guid itemid, int detailno, warehouse_transfer_detail_product_code[] custom_product_codes)
        {
            List<string> alreadySelected_product_codes = new List<string>();
            // The exclusion list is built only when the page has transfer details; otherwise even
            // the passed-in codes are not excluded.
            if(WarehouseTransferDetailList != null && WarehouseTransferDetailList.Count > 0)
            {
                var already_selected_trans_detail_product_codes = WarehouseTransferDetailList.Where(d => d.itemid == itemid && d.detailno != detailno);
                if (already_selected_trans_detail_product_codes.Any())
                {
                    alreadySelected_product_codes.AddRange(already_selected_trans_detail_product_codes.SelectMany(d => d.product_codes.Select(pc => pc.product_code)));
                }
                alreadySelected_product_codes.AddRange(custom_product_codes.Select(d => d.product_code));
            }

            // When nothing is excluded, Item_Product_Codes refers to the same list as
            // All_Item_Product_Codes. If All_Item_Product_Codes is null, the result is null in
            // both branches.
            Item_Product_Codes = alreadySelected_product_codes.Count > 0 ? All_Item_Product_Codes?.FindAll(d => !alreadySelected_product_codes.Contains(d)) : All_Item_Product_Codes;
        }

        #region New Expire Function..
        /// <summary>
        /// New expiry rows start with today's date and quantity 1.
        /// </summary>
        private warehouse_transfer_detail_expire GetNewObjExpireDate()
        {
            int exl = (Expires == null || Expires.Length == 0) ? 1 : Expires.Max(p => p.expireline) + 1;
            return new warehouse_transfer_detail_expire
            {
                stocktransferid = WarehouseTransfer.stocktransferid,
                detailno = SelectedDetail == null ? 1 : SelectedDetail.detailno,
                expire = DateTime.Today,
                qty = 1,
                expireline = exl,
            };
        }
        #endregion
        #endregion
    }
}
