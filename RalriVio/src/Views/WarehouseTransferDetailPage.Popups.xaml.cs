/*
 * Builds the warehouse-transfer detail page's popups in code: the detail line editor, the stock
 * adjustment editor, signature capture, print preview, plus helpers for signature downloads and
 * the unsaved-attachment prompt. Each popup is pushed through PopupNavigation, and several use
 * boolean flags on the page to block a second open while one is being pushed. The detail editor
 * binds to the page itself, so Qty, Remark, ProductCodes and Expires act as working state. That
 * state is copied back into SelectedDetail and WarehouseTransferDetailList only when Save passes
 * validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Dynamic;
using RalriVio.Models;
using RalriVio.Globals;
using Plugin.Messaging;
using RalriVio.Helpers;
using RalriVio.Controls;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Model;
using RalriVio.Resources;
using static RalriVio.Controls.AlertDialog;
using APIAccess;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Connections.Client;

namespace RalriVio.Views
{
    public partial class WarehouseTransferDetailPage : ContentPage
    {
        /// <summary>
        /// Edits SelectedDetail in a popup whose BindingContext is this page. The quantity and
        /// remark controls bind to the page's Qty and Remark properties, not to the detail object,
        /// so the detail stays unchanged until Save succeeds.
        /// </summary>
        private async Task OpenWarehouseTransferDetailPopup()
        {
            // Reset the shared working collections first so that codes or expiry rows left from a
            // previously edited detail never carry over into this one.
            ProductCodes = new warehouse_transfer_detail_product_code[0];
            Expires = new warehouse_transfer_detail_expire[0];
            Item_Product_Codes = new List<string>();
            Item_Expire_Balances = new List<Model.report.item_expire_balance>();

            BoxView line1 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            BoxView line2 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            Image imgClose = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            TapGestureRecognizer g = new TapGestureRecognizer();
            g.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            imgClose.GestureRecognizers.Add(g);

            StackLayout slHeader = new StackLayout
            {
                Padding = (Thickness)10,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label{Text=AppResources.Edit, FontSize=18, Style = (Style)Application.Current.Resources["BoldTextStyle"]},
                    imgClose
                }
            };

            #region item info / qty
            Controls.ItemInfoView itemInfo = new Controls.ItemInfoView { Item = SelectedDetail.item };

            Label lblQtyTitle = new Label { Text = AppResources.Quantity, Style = (Style)Application.Current.Resources["TextStyle"] };
            NumericEntry ne = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FormatString = Options.options.QtDecFormat
            };
            // The binding is set before Qty is assigned, so the entry shows the detail's current
            // quantity once the popup binds to the page.
            ne.SetBinding(NumericEntry.NumberValueProperty, new Binding("Qty", BindingMode.TwoWay));
            Qty = SelectedDetail.qty;

            Button btnMinus = new Button
            {
                Text = "-",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                FontSize = 16
            };
            btnMinus.Clicked += (sd, er) =>
            {
                // The stepper stops at zero. With Qty 1, a tap gives 0; with Qty 0 or 0.5 the
                // check returns and the value stays as it is.
                if (Qty < 1)
                    return;

                Qty--;
            };
            Button btnPlus = new Button
            {
                Text = "+",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                FontSize = 16
            };
            btnPlus.Clicked += (sd, er) =>
            {
                // The plus button has no upper limit. Stock limits are checked only on save
                // through CheckStockBalance.
                Qty++;
            };

            StackLayout slQtyControl = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { btnMinus, ne, btnPlus }
            };

            StackLayout itemQtyStackLayout = new StackLayout()
            {
                Children = { lblQtyTitle, slQtyControl }
            };
            #endregion

            #region remark
            Label lblRemarkTitle = new Label { Text = AppResources.Remark, Style = (Style)Application.Current.Resources["TextStyle"] };
            Entry entryRemark = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            // BindingMode.Default on Entry.Text is two-way, so typed text updates the page's
            // Remark property.
            entryRemark.SetBinding(Entry.TextProperty, new Binding("Remark", BindingMode.Default));
            Remark = SelectedDetail.remark;

            StackLayout slRemark = new StackLayout
            {
                Children = { lblRemarkTitle, entryRemark }
            };
            #endregion

            StackLayout slBody = new StackLayout
            {
                Padding = (Thickness)10,
                Spacing = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    itemInfo,
                    itemQtyStackLayout,
                    slRemark
                }
            };

            if (SelectedDetail.item != null)
            {
                // Serial takes precedence. An item flagged both serial and expire gets only the
                // product-code section here. The editors work on clones, so the detail's own
                // arrays are not touched until save.
                if (SelectedDetail.item.serial)
                {
                    ProductCodes = SelectedDetail.product_codes.CloneObj();
                    slBody.Children.Add(InitializeProCodeView());
                }
                else if (SelectedDetail.item.expire)
                {
                    Expires = SelectedDetail.expires.CloneObj();
                    slBody.Children.Add(InitializeExpireView());
                }
            }

            ScrollView svBody = new ScrollView
            {
                Content = slBody,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            MyButton saveButton = new MyButton
            {
                Style = (Style)Application.Current.Resources["SaveButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            saveButton.Clicked += async (sd, er) =>
            {
                // A zero quantity means delete. The row is found by stocktransferid plus detailno,
                // removed, and the list is renumbered. No validation runs on this path.
                if (Qty == 0)
                {
                    var foundIndex = WarehouseTransferDetailList.FindIndex(w => w.stocktransferid == SelectedDetail.stocktransferid && w.detailno == SelectedDetail.detailno);

                    if (foundIndex >= 0)
                    {
                        WarehouseTransferDetailList.RemoveAt(foundIndex);
                        CalculateListNo();
                    }
                }
                else
                {
                    // The && chain short-circuits. Expiry is checked only if product codes pass,
                    // and stock balance only if both pass. itemid.Value throws if the detail has
                    // no item id.
                    bool isValid = await IsProductCodesValid(Qty) && await IsExpireValid(Qty) && await CheckStockBalance(SelectedDetail.itemid.Value, Qty);

                    // On a failed check the handler returns before PopAsync, so the popup stays
                    // open for correction.
                    if (!isValid)
                        return;

                    SelectedDetail.qty = Qty;
                    SelectedDetail.remark = Remark;

                    if (SelectedDetail.item != null)
                    {
                        // These are two independent ifs, unlike the else-if used when opening. An
                        // item flagged both serial and expire has both its codes and its expiry
                        // rows copied back.
                        if (SelectedDetail.item.serial)
                        {
                            SelectedDetail.product_codes = ProductCodes.CloneObj();
                        }
                        if (SelectedDetail.item.expire)
                        {
                            SelectedDetail.expires = Expires.CloneObj();
                        }
                    }

                    // The list entry is looked up again by the same key and replaced with
                    // SelectedDetail. If nothing matches, the detail is left out of the list, yet
                    // it is still renumbered and the popup still closes.
                    var rownum = WarehouseTransferDetailList.FindIndex(w => w.stocktransferid == SelectedDetail.stocktransferid && w.detailno == SelectedDetail.detailno);
                    if (rownum >= 0)
                        WarehouseTransferDetailList[rownum] = SelectedDetail;

                    CalculateListNo();
                }

                await PopupNavigation.Instance.PopAsync(true);
            };

            StackLayout slButtonContainer = new StackLayout
            {
                Padding = (Thickness)10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Children = { saveButton }
            };

            Frame fPopup = new Frame();
            fPopup.Content = new StackLayout
            {
                Children = { slHeader, line1, svBody, line2, slButtonContainer }
            };
            fPopup.BackgroundColor = Color.White;
            fPopup.Padding = (Thickness)0;
            fPopup.CornerRadius = 5;
            fPopup.VerticalOptions = fPopup.HorizontalOptions = LayoutOptions.Center;

            PopupPage popupPage = new PopupPage
            {
                Content = fPopup,
                Padding = new Thickness(10),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false,
            };

            // Data that needs awaits is loaded when the popup appears, not before the push. The
            // extra sections are appended to slBody, which is already on screen.
            popupPage.Appearing += async (sd, er) =>
            {
                if (SelectedDetail.item != null)
                {
                    if (SelectedDetail.itemid.HasValue)
                    {
                        if (SelectedDetail.item.serial)
                        {
                            // Codes are looked up in the source warehouse when Type is "out" and
                            // in the destination warehouse otherwise.
                            await GetProductCodeData(SelectedDetail.itemid.Value, (Type == "out") ? WarehouseTransfer.from_warehouseid : WarehouseTransfer.to_warehouseid);
                        }
                        else if (SelectedDetail.item.expire)
                        {
                            await GetExpireDateData(SelectedDetail.itemid.Value, (Type == "out") ? WarehouseTransfer.from_warehouseid : WarehouseTransfer.to_warehouseid);
                        }

                        //stock balance
                        var isStockItem = Options.options.MsSsb
                            && (SelectedDetail.item.item_type == (int)Variables.ItemType.Stock || SelectedDetail.item.item_type == (int)Variables.ItemType.WeightScale)
                            && await Functions.IsConnectedWithServer();

                        // The stock balance section is added only when the MsSsb option is on, the
                        // item is a Stock or WeightScale type, and the server is reachable.
                        // Because of short-circuiting, the connection check runs only when the
                        // first two conditions hold. A null layout adds nothing.
                        if (isStockItem)
                        {
                            StackLayout stockBalanceStackLayout = await InitializeStockBalance();

                            if (stockBalanceStackLayout != null)
                                slBody?.Children.Add(stockBalanceStackLayout);
                        }
                    }
                }
            };

            await PopupNavigation.Instance.PushAsync(popupPage, true);
        }

        /// <summary>
        /// Opens an editor that works directly on the given StockAdjustment. Closing through the X
        /// rolls back qty, stock_adjust_date and warehouseid from a clone taken at open time; any
        /// other field the entry view changes is not rolled back.
        /// </summary>
        private async Task OpenStockAdjustmentPopup(StockAdjustment stockAdjustment, bool isnew)
        {
            // Guards against a second popup being pushed while this one is being opened, for
            // example from rapid repeated taps.
            if (IsOpenedStockAdjustmentPopup)
                return;

            IsOpenedStockAdjustmentPopup = true;
            var tempStockAdjustment = stockAdjustment.CloneObj();

            BoxView line1 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            BoxView line2 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            Image imgClose = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            TapGestureRecognizer g = new TapGestureRecognizer();
            g.Tapped += (sd, er) =>
            {
                stockAdjustment.qty = tempStockAdjustment.qty;
                stockAdjustment.stock_adjust_date = tempStockAdjustment.stock_adjust_date;
                stockAdjustment.warehouseid = tempStockAdjustment.warehouseid;
                tempStockAdjustment = null;
                IsOpenedStockAdjustmentPopup = false;
                // PopAsync is not awaited here, so the handler returns before the close animation
                // finishes.
                PopupNavigation.Instance.PopAsync(true);
            };
            imgClose.GestureRecognizers.Add(g);

            StackLayout slHeader = new StackLayout
            {
                Padding = (Thickness)10,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label{Text=AppResources.WarehoustTransferAdjustment, FontSize=18, Style = (Style)Application.Current.Resources["BoldTextStyle"]},
                    imgClose
                }
            };

            StockAdjustmentEntryView stockAdjustmentEntryView = new StockAdjustmentEntryView
            {
                StockAdjustment = stockAdjustment,
                From = "wt",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            MyButton saveButton = new MyButton
            {
                Style = (Style)Application.Current.Resources["SaveButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // The shared save handler has no parameters for these values. Storing the adjustment
            // and view in page fields is how Event_Click_SaveStockAdjustmentPopup reaches them.
            this.stockAdjustment = stockAdjustment;
            this.entryView = stockAdjustmentEntryView;
            saveButton.Clicked += Event_Click_SaveStockAdjustmentPopup;

            StackLayout slButtonContainer = new StackLayout
            {
                Padding = (Thickness)10,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Children = { saveButton }
            };

            // A new adjustment needs Add permission. An existing one must be non-null and
            // unlocked, and needs Edit permission checked against its date. The same result
            // enables or disables both the save button and the entry layout.
            if (isnew)
                saveButton.IsEnabled = stockAdjustmentEntryView.IsEnabledMainLayout = Functions.IsAccessPermission("cmdStockAdjustment", PermissionStatus.Add);
            else
                saveButton.IsEnabled = stockAdjustmentEntryView.IsEnabledMainLayout = stockAdjustment != null
                    && !stockAdjustment.@lock
                    && Functions.IsAccessPermission("cmdStockAdjustment", PermissionStatus.Edit, stockAdjustment.stock_adjust_date);

            Frame fPopup = new Frame();
            fPopup.Content = new StackLayout
            {
                Children = { slHeader, line1, stockAdjustmentEntryView, line2, slButtonContainer }
            };
            fPopup.BackgroundColor = Color.White;
            fPopup.VerticalOptions = LayoutOptions.FillAndExpand;
            fPopup.HorizontalOptions = LayoutOptions.FillAndExpand;
            fPopup.Padding = (Thickness)0;
            fPopup.CornerRadius = 5;

            PopupPage popupPage = new PopupPage
            {
                Content = fPopup,
                Padding = new Thickness(10),
                CloseWhenBackgroundIsClicked = false,
            };

            await PopupNavigation.Instance.PushAsync(popupPage, true);

            // The flag is cleared once PushAsync completes, so the guard covers only the push
            // itself, not the whole time the popup is open.
            IsOpenedStockAdjustmentPopup = false;
        }

        /// <summary>
        /// Opens the signature pad for either the issuer or the receiver. On signing, it saves
        /// through Save(type) and refreshes the signature UI only when the save reports success.
        /// </summary>
        private async Task InitComponentForSignaturePad(scheck_type type)
        {
            if (IsOpenedSignaturePopup)
                return;

            IsOpenedSignaturePopup = true;

            var imgSignaturePadDataSource = new List<Signature>
            {
                new Signature
                {
                    // Produces scheck_i_<id>.png for the issuer and scheck_r_<id>.png for the
                    // receiver. These match the names DownloadSignFromBlob checks locally.
                    filename=((type==scheck_type.issuer? "scheck_i_" : "scheck_r_") + WarehouseTransfer.stocktransferid + ".png"),
                    title = type==scheck_type.issuer? AppResources.StockIssuer : AppResources.StockReceiver,
                    IsOnlyShowSignImage = true
                }
            };
            var page = new PopupSignaturePad(imgSignaturePadDataSource);

            // SignAction is attached on Appearing and set to null on Disappearing. Each appearance
            // therefore starts from a cleared delegate, and repeated appear/disappear cycles never
            // stack several save handlers.
            page.Appearing += (sd, er) =>
                {
                    page.SignAction += async () =>
                    {
                        var isSaved = await Save(type);
                        if (isSaved)
                            UpdateSignUI();
                    };
                };

            page.Disappearing += (sd, er) =>
            {
                page.SignAction = null;
            };

            await PopupNavigation.Instance.PushAsync(page, true);

            IsOpenedSignaturePopup = false;
        }

        /// <summary>
        /// Renders the transfer header, detail rows and stock adjustments to an image and shows it
        /// in a print preview popup. IsTappedPreview blocks reentry while this runs and is reset on
        /// every exit path.
        /// </summary>
        private async Task InitComponentForPreview()
        {
            try
            {
                if (IsTappedPreview)
                    return;

                IsTappedPreview = true;

                await AlertDialog.ShowLoading(AppResources.Loading + "...");
                string imgPath = await PdfHelper.InitPrintImageForWarehouseTransfer(WarehouseTransfer, WarehouseTransferDetailList.ToArray(), StockAdjustmentList);
                await AlertDialog.HideLoading();

                // A null path means no image was produced. The flag is reset so the user can tap
                // preview again, and no popup is shown.
                if (imgPath is null)
                {
                    IsTappedPreview = false;
                    return;
                }

                PopupPrintPreview popupPrintPreview = new PopupPrintPreview(imgPath);
                await PopupNavigation.Instance.PushAsync(popupPrintPreview, true);

                IsTappedPreview = false;

            }
            catch (Exception ex)
            {
                // Hiding the loader here covers exceptions thrown before HideLoading was reached,
                // so the spinner does not stay on screen.
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
                IsTappedPreview = false;
            }
        }

        /// <summary>
        /// For each signature, downloads the blob only when no local file path is found for that
        /// name and the transfer has a non-blank URL for it. Existing local files are never
        /// overwritten.
        /// </summary>
        private void DownloadSignFromBlob()
        {
            var filename_issuer = "scheck_i_" + WarehouseTransfer.stocktransferid + ".png";
            var filename_receiver = "scheck_r_" + WarehouseTransfer.stocktransferid + ".png";

            if (string.IsNullOrWhiteSpace(Functions.GetFilePathFromLocal(filename_issuer)) && !string.IsNullOrWhiteSpace(WarehouseTransfer.scheck_i_url))
            {
                Functions.DownloadFromBlob(WarehouseTransfer.scheck_i_url, filename_issuer);
            }

            if (string.IsNullOrWhiteSpace(Functions.GetFilePathFromLocal(filename_receiver)) && !string.IsNullOrWhiteSpace(WarehouseTransfer.scheck_r_url))
            {
                Functions.DownloadFromBlob(WarehouseTransfer.scheck_r_url, filename_receiver);
            }
        }

        /// <summary>
        /// Handles a pending attachment change before the caller continues. It returns true at once
        /// when nothing changed or the transfer is server data. Otherwise it asks the user whether
        /// to save.
        /// </summary>
        public async Task<bool> ConfirmWarehouseTransferSave()
        {
            try
            {
                if (!IsAttachmentDataChange)
                    return true;

                if (WarehouseTransfer.is_serverdata)
                    return true;

                if (await ShowConfirmationDialog("Do you want to save data?"))
                {
                    var isSaved = await Save();
                    // The change flag is cleared only when the save succeeds. The method still
                    // returns false after a save attempt, whatever the result.
                    IsAttachmentDataChange = IsAttachmentDataChange && !isSaved;
                    return false;
                }
                else
                {
                    // When the user declines, the uploaded attachment blob is deleted if a URL is
                    // set. The flag is cleared and true is returned.
                    if (!string.IsNullOrWhiteSpace(WarehouseTransfer.url_attach))
                        await AzureBlobHelper.BlobStorage.DeleteFileAsync(WarehouseTransfer.url_attach);

                    IsAttachmentDataChange = false;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including from the blob delete or the save, is shown to the user
                // and reported as false.
                await ShowErrorDialog(ex.Message);
                return false;
            }
        }
    }
}
