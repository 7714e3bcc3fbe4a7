/*
 * Builds the expiry-date editor for a transfer line and the popup that picks a stored expiry
 * balance, and handles the page's taps, checkboxes and save actions. Item_Expire_Balances, filled
 * by GetExpireDateData, feeds the popup, so it must be loaded before the edit icon is tapped, or
 * the user gets an information dialog instead. Choosing a balance writes a date and quantity
 * straight into that row's picker and entry. The Expires rows are what IsExpireValid later checks
 * against a line quantity. Boolean IsTapped flags and isBusy stop repeated taps from running a
 * handler twice while it is still working.
 */
using APIAccess;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using static Model.report;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class WarehouseTransferDetailPage : ContentPage
    {
        #region Methods
        /// <summary>
        /// Returns the expiry section: a heading with an underline, a list bound to Expires with
        /// one editable row per expiry, and a button that appends a new row.
        /// </summary>
        StackLayout InitializeExpireView()
        {
            var lblExpireDates = new Label { Text = AppResources.ExpireDates, Style = (Style)Application.Current.Resources["TextStyle"] };
            var ExpireDatesLine = new BoxView { Color = Color.Black, Style = (Style)Application.Current.Resources["LinkLine"] };

            var stkExpireDate = new StackLayout
            {
                Children = { lblExpireDates, ExpireDatesLine },
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Spacing = 10
            };

            var ExpireListView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                ItemTemplate = new DataTemplate(() =>
                {

                    var dpExpireDate = new DatePicker
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Format = variables._default_date_format
                    };
                    // DatePicker.Date binds two-way by default, so picking a date updates the row
                    // object's expire value.
                    dpExpireDate.SetBinding(DatePicker.DateProperty, "expire");
                    var neExpireQty = new NumericEntry()
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
                    };
                    neExpireQty.SetBinding(NumericEntry.NumberValueProperty, "qty");

                    Image icon = new Image
                    {
                        WidthRequest = 40,
                        HeightRequest = 40,
                        Source = "edit_options.png",
                        VerticalOptions = LayoutOptions.StartAndExpand
                    };

                    var iconTap = new TapGestureRecognizer();
                    // The row's own picker and entry are passed in, so a choice made in the popup
                    // lands in this row only.
                    iconTap.Tapped += async (sd, er) =>
                    {
                        if (Item_Expire_Balances == null || Item_Expire_Balances.Count < 1)
                        {
                            await AlertDialog.ShowInformationDialog("No expiry date exists.");
                            return;
                        }

                        await OpenExpireDatePopup(dpExpireDate, neExpireQty);
                    };
                    icon.GestureRecognizers.Add(iconTap);

                    var btnDeleteExpireDate = new MyButton
                    {
                        WidthRequest = 40,
                        HeightRequest = 40,
                        BackgroundColor = Color.Red,
                        ImageSource = ImageSource.FromFile("delete.png"),
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Command = new Command(OnExpireDelButtonCommand),
                        Margin = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? new Thickness(0, 0, 0, 5) : 0
                    };
                    // The parameter is the row object itself, which OnExpireDelButtonCommand casts
                    // back to warehouse_transfer_detail_expire.
                    btnDeleteExpireDate.SetBinding(Button.CommandParameterProperty, ".");

                    // The two 40-unit columns hold the edit icon and delete button; the two star
                    // columns split the remaining width equally between date and quantity.
                    var grd = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 10,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition{ Width = new GridLength(40)},
                            new ColumnDefinition{ Width = new GridLength(40)}
                        }
                    };

                    grd.Children.Add(dpExpireDate, 0, 0);
                    grd.Children.Add(neExpireQty, 1, 0);
                    grd.Children.Add(icon, 2, 0);
                    grd.Children.Add(btnDeleteExpireDate, 3, 0);

                    return new StackLayout
                    {
                        Children = {
                            grd,
                        },
                        Padding = new Thickness(0, 15, 0, 0),
                    };
                })
            };
            ExpireListView.SetBinding(CollectionView.ItemsSourceProperty, "Expires");
            ExpireListView.SetBinding(CollectionView.HeightRequestProperty, "ExpireListHeight");

            var btnAddExpireDate = new MyButton
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                Text = AppResources.AddExpireDate,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 10, 0, 0)
            };

            // IsTappedAddBtn keeps a second click from adding another row while this handler is
            // running.
            btnAddExpireDate.Clicked += (sd, er) =>
             {
                 if (IsTappedAddBtn)
                 {
                     return;
                 }

                 IsTappedAddBtn = true;

                 // The result is assigned back to Expires, which is the list's bound ItemsSource.
                 Expires = Expires.Add(GetNewObjExpireDate());

                 IsTappedAddBtn = false;
             };

            return new StackLayout
            {
                Children = {
                    stkExpireDate,
                    ExpireListView,
                    btnAddExpireDate
               },
                Spacing = 0,
                Padding = new Thickness(0, 10, 0, 0)
            };
        }
        /// <summary>
        /// Sizes the list at 65 units per row, for example 3 rows give a height of 195.
        /// </summary>
        void CalculateExpireListHeight()
        {
            ExpireListHeight = 65 * Expires.Length;
        }
        /// <summary>
        /// Shows a modal list of the item's expiry balances; selecting one fills the given picker
        /// and entry and closes the popup.
        /// </summary>
        async Task OpenExpireDatePopup(DatePicker dpExpireDate, NumericEntry qtyEntry)
        {
            if (IsTappedExpireDateIcon)
            {
                return;
            }

            // The flag is not cleared at the end of this method but in the Disappearing handler,
            // so it stays set for as long as the popup is open.
            IsTappedExpireDateIcon = true;

            var collectionView = new CollectionView()
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    var label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"]
                    };
                    label.SetBinding(Label.TextProperty, "expire", stringFormat: Variables.DateFormat);

                    var label2 = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"]
                    };
                    // Shows the balance in parentheses after the date, formatted with the app's
                    // quantity decimal format.
                    label2.SetBinding(Label.TextProperty, "balance", stringFormat: " ( " + Options.options.QtDecFormat + " )");

                    var stack = new StackLayout
                    {
                        Padding = 10,
                        Spacing = 0,
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            label,
                            label2
                        }
                    };
                    return stack;
                })
            };
            // Both bindings use the page as their source, so they work no matter what binding
            // context the popup has.
            collectionView.SetBinding(CollectionView.ItemsSourceProperty, new Binding("Item_Expire_Balances", source: this));
            collectionView.SetBinding(CollectionView.HeightRequestProperty, new Binding("ProCodeExpireListHeight", source: this));

            collectionView.SelectionChanged += async (sd, er) =>
            {
                // An empty selection returns early; the popup stays open until a real row is
                // picked or Cancel is tapped.
                if (er.CurrentSelection == null || er.CurrentSelection.Count() < 1)
                {
                    return;
                }

                var view = er.CurrentSelection.First() as item_expire_balance;

                if (view == null)
                {
                    await AlertDialog.ShowWarningDialog("Selected item can't be null.");
                    return;
                }

                decimal selectedQty = 0;

                // For balances above 1 the quantity is whatever the line still lacks, capped at
                // the balance. Example: Qty 10, Expires total 7 including this row's 2, so the
                // other rows hold 5 and 5 remain; a balance of 3 gives 3, a balance of 8 gives 5.
                if (view.balance > 1)
                {
                    selectedQty = Qty - (Expires.Sum(d => d.qty) - qtyEntry.NumberValue);
                    selectedQty = selectedQty <= view.balance ? selectedQty : view.balance;
                }
                else
                {
                    // A balance of 1 or less is used as it is, with no reference to the line
                    // quantity.
                    selectedQty = view.balance;
                }

                dpExpireDate.Date = view.expire.CloneObj();
                qtyEntry.NumberValue = selectedQty.CloneObj();

                // Closing the popup raises Disappearing, which clears IsTappedExpireDateIcon.
                await PopupNavigation.Instance.PopAsync();
            };

            var stack = new StackLayout
            {
                Padding = 10,
                Children = {
                    collectionView
                }
            };

            var btn = new MyButton
            {
                Style = (Style)Application.Current.Resources["CancelButton"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 10)
            };
            btn.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };

            var frame = new Frame
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(10),
                Padding = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 400,
                Content = new StackLayout
                {
                    Children = {
                        stack,
                        btn
                    }
                }
            };

            var popup = new PopupPage
            {
                Content = frame
            };

            // Whether the popup is closed by a selection or by Cancel, this releases the guard so
            // the icon works again.
            popup.Disappearing += (sd, er) =>
            {
                IsTappedExpireDateIcon = false;
            };

            await PopupNavigation.Instance.PushAsync(popup, true);
        }
        /// <summary>
        /// Loads expiry balances for one item in one warehouse and sizes the popup list to match.
        /// </summary>
        async Task GetExpireDateData(Guid itemid, Guid warehouseid)
        {
            try
            {
                if (!await Functions.IsConnectedWithServer())
                {
                    // With no server connection it returns silently and keeps whatever balances
                    // were loaded before.
                    return;
                }

                var rowObj = await APIAccess.report.Get_Item_Expire_By_Item_Warehouse(itemid, warehouseid);

                // A null response sets the list to null, which the icon tap then treats as having
                // no expiry dates.
                Item_Expire_Balances = rowObj != null ? rowObj.ToList() : null;

                // 45 units per balance row, for example 4 balances give 180; a null list gives 0.
                ProCodeExpireListHeight = 45 * (Item_Expire_Balances?.Count ?? 0);

            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown, so the caller carries on with the
                // balances it already had.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
        /// <summary>
        /// Handles the row delete button; obj is the row object bound as CommandParameter.
        /// </summary>
        void OnExpireDelButtonCommand(object obj)
        {
            if (IsTappedExpireRowDelete)
            {
                return;
            }

            IsTappedExpireRowDelete = true;

            var deletedRow = obj as warehouse_transfer_detail_expire;

            // Anything that is not an expiry row clears the guard and leaves Expires unchanged.
            if (deletedRow == null)
            {
                IsTappedExpireRowDelete = false;
                return;
            }

            Expires = Expires.Where(pc => pc.detailno == deletedRow.detailno && pc.expireline != deletedRow.expireline).ToArray();

            IsTappedExpireRowDelete = false;
        }
        /// <summary>
        /// Returns true at once for lines whose item does not track expiry; otherwise it checks
        /// Expires against qty and warns when they do not cover it.
        /// </summary>
        async Task<bool> IsExpireValid(decimal qty)
        {
            // A null item skips this shortcut and still goes through the expiry check.
            if (SelectedDetail.item != null && !SelectedDetail.item.expire)
            {
                return true;
            }

            if (!IsValidExpiryDate(Expires, qty))
            {
                var dec = string.Format(Options.options.QtDecFormat, qty);
                // Example: qty 3 gives "Please fill expiry date for 3 quantities.", in the
                // quantity decimal format; a qty of 1 or less uses the singular.
                await AlertDialog.ShowWarningDialog("Please fill expiry date for " + dec + (qty > 1 ? " quantities." : " quantity."));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Toggles the tapped request row's selected mark instead of keeping a CollectionView
        /// selection.
        /// </summary>
        void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
            {
                return;
            }

            var data = args.CurrentSelection.First() as PurchaseRequestItem;

            if (data == null)
            {
                return;
            }

            if (IsTappedRequestItemListRow)
            {
                return;
            }

            IsTappedRequestItemListRow = true;

            // Rows are matched on both prdid and detailno, so the same product on two detail lines
            // toggles only the tapped one.
            var index = DataPurchaseRequestItemList.FindIndex(d => d.prdid == data.prdid && d.detailno == data.detailno);

            if (index >= 0)
            {
                DataPurchaseRequestItemList[index].isselectedrow = !DataPurchaseRequestItemList[index].isselectedrow;
            }

            // Clearing the selection lets the same row be tapped again; it raises SelectionChanged
            // with an empty selection, which the check at the top returns on.
            PurchaseRequest_CollectionView.SelectedItem = null;

            IsTappedRequestItemListRow = false;
        }
        /// <summary>
        /// After validation, the signature pad opens only if no receiver signature is recorded yet
        /// (flag 0 or blank URL) and cloud storage is in use.
        /// </summary>
        async void StockReceiver_Tapped(object sender, EventArgs e)
        {
            if (await IsValidProductCodesAndExpire())
            {
                if (WarehouseTransfer.scheck_r == 0 || string.IsNullOrWhiteSpace(WarehouseTransfer.scheck_r_url))
                {
                    if (Variables.IsCloudStorageUse && Options.options.ValnotecHM == "Cloud")
                    {
                        await InitComponentForSignaturePad(scheck_type.receiver);
                    }
                }
            }
        }
        /// <summary>
        /// Same as the receiver handler, but it checks the issuer's signature fields and opens the
        /// issuer pad.
        /// </summary>
        async void StockIssuer_Tapped(object sender, EventArgs e)
        {
            if (await IsValidProductCodesAndExpire())
            {
                if (WarehouseTransfer.scheck_i == 0 || string.IsNullOrWhiteSpace(WarehouseTransfer.scheck_i_url))
                {
                    if (Variables.IsCloudStorageUse && Options.options.ValnotecHM == "Cloud")
                    {
                        await InitComponentForSignaturePad(scheck_type.issuer);
                    }
                }
            }
        }
        /// <summary>
        /// Checking the box enables the receive date and time pickers and sets the date to now if
        /// none is set. Unchecking greys them out and clears the date.
        /// </summary>
        void ReceiveCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                dpReceiveDate.IsEnabled = tpReceiveDate.IsEnabled = true;
                dpReceiveDate.TextColor = tpReceiveDate.TextColor = Color.Black;

                if (WarehouseTransfer.receiveddate == null)
                {
                    WarehouseTransfer.receiveddate = DateTime.Now;
                }
            }
            else
            {
                dpReceiveDate.IsEnabled = tpReceiveDate.IsEnabled = false;
                dpReceiveDate.TextColor = tpReceiveDate.TextColor = Color.Gray;
                WarehouseTransfer.receiveddate = null;
            }
        }
        /// <summary>
        /// For sdo transfers the chosen customer's id becomes the destination warehouse id, and
        /// that customer's remaining stock is loaded.
        /// </summary>
        async void ppCustomer_SelectedCustomerChanged(object sender, EventArgs e)
        {
            if (Type == "sdo" && WarehouseTransfer.sale_customer != null)
            {
                WarehouseTransfer.to_warehouseid = WarehouseTransfer.sale_customer.customerid;
                await GetRemainingStockByCustomer(WarehouseTransfer.to_warehouseid);
            }
        }
        /// <summary>
        /// Recolors every request row from its isselectedrow value, not only the row whose box
        /// changed.
        /// </summary>
        void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            foreach (var item in DataPurchaseRequestItemList)
            {
                if (item.isselectedrow)
                {
                    item.backgroundcolor = Color.FromHex("#bff3a5");
                }
                else
                {
                    item.backgroundcolor = Color.White;
                }
            }
        }
        void lblReceiveDate_Tapped(object sender, EventArgs e)
        {
            // Changing IsChecked raises the checkbox's CheckedChanged event, as a direct tap on
            // the box would.
            cbReceive.IsChecked = !cbReceive.IsChecked;
        }
        /// <summary>
        /// Lets the user pick an item and adds it as a new detail line with quantity 1 if stock
        /// allows.
        /// </summary>
        async void Plus_Tapped(object sender, EventArgs e)
        {
            if (IsTappedItem)
            {
                return;
            }

            try
            {
                IsTappedItem = true;

                // The guard is released as soon as the chooser appears, so it only blocks double
                // taps until the dialog is on screen.
                ItemChooseDialog.DialogAppearing += () => IsTappedItem = false;

                var data = await ItemChooseDialog.ChooseItemData(DataItemList);

                if (data != null)
                {
                    WarehouseTransferDetail detail = new WarehouseTransferDetail
                    {
                        stocktransferid = WarehouseTransfer.stocktransferid,
                        itemid = data.itemid,
                        item_name = data.item_name,
                        item_price = data.price,
                        item_code = data.item_code,
                        barcode = data.barcode,
                        color = data.color,
                        size = data.size,
                        qty = 1,
                        item = data,
                        remark = "",
                        detailno = WarehouseTransferDetailList.Count > 0 ? WarehouseTransferDetailList.Max(v => v.detailno) + 1 : 1
                    };

                    // If the balance is not enough, the return skips adding the line; the finally
                    // block still clears IsTappedItem.
                    var isBalanceEnough = await CheckStockBalance(detail.itemid.Value, detail.qty);

                    if (!isBalanceEnough)
                    {
                        return;
                    }

                    WarehouseTransferDetailList.Add(detail);

                    CalculateListNo();
                }

                ItemChooseDialog.DialogAppearing = null;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsTappedItem = false;
            }
        }
        /// <summary>
        /// Highlights the tapped row in the Primary color while its editor is open, then restores
        /// white.
        /// </summary>
        async Task SwipeItemView_Tapped(object obj, Grid layout)
        {
            if (IsTappedListRow || IsTappedDelete)
            {
                return;
            }

            SelectedDetail = obj as WarehouseTransferDetail;

            if (SelectedDetail == null)
            {
                return;
            }

            IsTappedListRow = true;

            layout.BackgroundColor = (Color)Application.Current.Resources["Primary"];

            // For "in" transfers a line with no stock adjustment gets a new one built from its
            // item; otherwise its existing adjustment is opened. The bool passed differs between
            // the two cases.
            if (Type == "in")
            {
                if (SelectedDetail.stock_adjustment == null)
                {
                    StockAdjustment obj2 = await GetNewStockAdjustmentObj(SelectedDetail.item);
                    await OpenStockAdjustmentPopup(obj2, true);
                }
                else
                {
                    await OpenStockAdjustmentPopup(SelectedDetail.stock_adjustment, false);
                }
            }
            else if (Type == "out" || Type == "sdo" || Type == "sdr")
            {
                // Types other than in, out, sdo and sdr open nothing, and the row is reset at
                // once.
                await OpenWarehouseTransferDetailPopup();
            }

            IsTappedListRow = false;

            layout.BackgroundColor = Color.White;
        }

        /// <summary>
        /// isBusy blocks overlapping saves; any error from Save is shown in a dialog, and the flag
        /// is cleared in every case.
        /// </summary>
        async void Save_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
            {
                return;
            }

            isBusy = true;

            try
            {
                await Save();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                isBusy = false;
            }
        }

        /// <summary>
        /// When no issuer signature is recorded, this opens the signature pad if cloud storage is
        /// in use and does not save; it saves only when the issuer signature already exists.
        /// </summary>
        async void Issue_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
            {
                return;
            }

            isBusy = true;

            try
            {
                if (WarehouseTransfer.scheck_i == 0 || string.IsNullOrWhiteSpace(WarehouseTransfer.scheck_i_url))
                {
                    if (Variables.IsCloudStorageUse && Options.options.ValnotecHM == "Cloud")
                    {
                        await InitComponentForSignaturePad(scheck_type.issuer);
                    }
                }
                else
                {
                    await Save();
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                isBusy = false;
            }
        }

        #endregion
    }
}
