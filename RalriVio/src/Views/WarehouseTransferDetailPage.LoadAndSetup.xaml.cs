/*
 * Loads and prepares a warehouse-transfer detail page whose layout and rules depend on Type: "in",
 * "out", "sdo" or "sdr". On first appearance it builds the header and body and loads the item,
 * warehouse and customer lists. It then sets up the controls for the type and either creates a new
 * transfer, with default warehouses and an optional customer with its remaining stock, or loads an
 * existing one by StockTransferId along with its lines and stock adjustments. The toolbar back
 * command and the hardware back button both ask ConfirmWarehouseTransferSave first, then return to
 * the scan page or remove this page. InitializeCommand and ExecuteLoadRequestItemsCommand each
 * ignore a call made while their busy flag is set.
 */
using AzureBlobHelper;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class WarehouseTransferDetailPage : ContentPage
    {
        /// <summary>
        /// OnAppearing is async void, so every failure must be caught here. The steps run in a set
        /// order: GetRequiredData fills the lists that later steps read, and
        /// InitializeUIDependOnType sets PermissionId before the save-permission check uses it.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // IsInitialized is set only after the whole sequence succeeds. If any step throws, it
            // stays false and the next appearance runs the full load again.
            if (IsInitialized)
                return;

            try
            {
                InitializeDetailHeader();
                InitializeDetailBody();

                // This must finish before the steps below, because they read WarehouseList,
                // SaleCustomerList and Item_Dict.
                await GetRequiredData();

                // With a blank Type, no title, labels or PermissionId are set, and the
                // new-document branches below match no type.
                if (!string.IsNullOrWhiteSpace(Type))
                    InitializeUIDependOnType();

                // A blank StockTransferId means a new, unsaved document. Otherwise the stored
                // transfer is fetched by GetData.
                if (string.IsNullOrWhiteSpace(StockTransferId))
                {
                    WarehouseTransfer = await GetNewObj();
                    await InitializeFromToDependOnType();

                    // Save is shown only for a new document that was not opened from a scan, and
                    // only when the user has Add permission for the PermissionId set above.
                    IsShowSave = !IsFromScan && Functions.IsAccessPermission(PermissionId, PermissionStatus.Add);

                    // Guid.Parse throws on text that is not a Guid. The catch below then shows the
                    // error and IsInitialized stays false. For sdo the customer is the destination
                    // and the lines are prefilled from that customer's remaining stock. For sdr
                    // the customer is the source.
                    if (!string.IsNullOrWhiteSpace(CustomerId))
                    {
                        if (Type == "sdo")
                        {
                            WarehouseTransfer.to_warehouseid = Guid.Parse(CustomerId);
                            await AssignCustomerInSaleDeliveryType(WarehouseTransfer.to_warehouseid);

                            await GetRemainingStockByCustomer(WarehouseTransfer.to_warehouseid);
                        }
                        else if (Type == "sdr")
                        {
                            WarehouseTransfer.from_warehouseid = Guid.Parse(CustomerId);
                            await AssignCustomerInSaleDeliveryType(WarehouseTransfer.from_warehouseid);
                        }
                    }
                }
                else
                    await GetData();

                // This runs on both the new and the loaded path. GetData also calls it at its end.
                UpdateSignUI();

                IsInitialized = true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Navigation happens only when ConfirmWarehouseTransferSave returns true. A document
        /// opened from a scan goes back to the absolute ScanQrPage Shell route; any other removes
        /// this page type from the navigation stack.
        /// </summary>
        async Task ExecuteBackCommand()
        {
            if (!await ConfirmWarehouseTransferSave())
                return;

            if (IsFromScan)
                await Shell.Current.GoToAsync("//ScanQrPage");
            else
                Functions.RemovePageFromNavigationStack(typeof(WarehouseTransferDetailPage));
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the press is handled, so the page is never popped
        /// automatically. The confirmation and navigation run later on the main thread because this
        /// override cannot await. The lambda becomes async void, so its errors are caught inside
        /// it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (await ConfirmWarehouseTransferSave())
                    {
                        if (IsFromScan)
                            await Shell.Current.GoToAsync("//ScanQrPage");
                        else
                            Functions.RemovePageFromNavigationStack(typeof(WarehouseTransferDetailPage));
                    }
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
            });
            return true;
        }

        /// <summary>
        /// Builds an unsaved transfer: a new Guid key, a reference id from DataAccess for the
        /// current Type, empty strings, a zero-length detail array and is_serverdata false. sttype
        /// starts as "A".
        /// </summary>
        async Task<WarehouseTransfer> GetNewObj()
        {
            WarehouseTransfer wt = new WarehouseTransfer()
            {
                stocktransferid = Guid.NewGuid(),
                stocktransfer_ref_id = await DataAccess.WarehouseTransfer.GetNewWarehouseTransferId(Type),
                branchid = Variables.CurrentUser.branchid,
                carno = "",
                containerno = "",
                detail = new warehouse_transfer_detail[0],
                stocktransferdate = DateTime.Now,
                remark = "",
                refid = "",
                url_attach = "",
                sttype = "A",
                is_serverdata = false,
            };

            // Type maps to sttype as follows: in or out gives A, sdo gives B, sdr gives D. Only
            // sdo and sdr get receiveddate, set equal to stocktransferdate, so they start out
            // received. For in and out, receiveddate is not assigned here.
            if (!string.IsNullOrWhiteSpace(Type))
            {
                if (Type == "in" || Type == "out")
                {
                    wt.sttype = "A";
                }
                else if (Type == "sdo")
                {
                    wt.sttype = "B";
                    wt.receiveddate = wt.stocktransferdate;
                }
                else if (Type == "sdr")
                {
                    wt.sttype = "D";
                    wt.receiveddate = wt.stocktransferdate;
                }
            }
            return wt;
        }

        /// <summary>
        /// Builds an unsaved adjustment for one item in the user's default warehouse, with the
        /// first entry of _stock_adjustment_type and empty expire and product-code arrays.
        /// default_warehouseid.Value throws InvalidOperationException when the user has no default
        /// warehouse. The display name comes from Functions.GenerateItemName.
        /// </summary>
        async Task<StockAdjustment> GetNewStockAdjustmentObj(Item item)
        {
            StockAdjustment stockadjustment = new StockAdjustment()
            {
                stock_adjust_id = Guid.NewGuid(),
                stock_adjust_ref_id = await DataAccess.StockAdjustment.GetNewAdjustmentId(),
                branchid = Variables.CurrentUser.branchid,
                adjust_type = Model.variables._stock_adjustment_type.First(),
                stock_adjust_date = DateTime.Now,
                note = "",
                warehouseid = Variables.CurrentUser.default_warehouseid.Value,
                warehouse = await Globals.ObjectDataManager.GetWarehouse(Variables.CurrentUser.default_warehouseid.Value),
                stock_adjustment_expires = new stock_adjustment_expire[] { },
                stock_adjustment_product_codes = new stock_adjustment_product_code[] { },

                itemid = item.itemid,
                item = item,
                itemname = Functions.GenerateItemName(item.item_name, item.unit, item.color, item.size)
            };

            return stockadjustment;
        }

        /// <summary>
        /// Fetches the transfer by StockTransferId and derives the page model. If the API returns
        /// null, WarehouseTransfer becomes null and nothing is filled in, but the UI updates and
        /// CalculateListNo below still run. On error the loading overlay is hidden before the error
        /// dialog, so it is not left open.
        /// </summary>
        async Task GetData()
        {
            try
            {
                await AlertDialog.ShowLoading(AppResources.Loading);

                Model.warehouse_transfer wt = await APIAccess.warehouse_transfer.Get(Guid.Parse(StockTransferId));
                WarehouseTransfer = wt?.ToDerived<Model.warehouse_transfer, WarehouseTransfer>();
                if (WarehouseTransfer != null)
                {
                    // The receive checkbox is ticked exactly when the stored transfer has a
                    // receiveddate.
                    cbReceive.IsChecked = WarehouseTransfer.receiveddate != null;

                    // This is the opposite of GetNewObj's false; it marks the document as already
                    // stored on the server.
                    WarehouseTransfer.is_serverdata = true;

                    DownloadSignFromBlob();

                    // For in, out and sdo the source is a warehouse found in
                    // DataManager.Warehouses; for sdr the source is a customer. This whole block,
                    // including the sdr customer lookup, runs only when DataManager.Warehouses is
                    // non-null.
                    if (DataManager.Warehouses != null)
                    {
                        if ((Type == "in" || Type == "out" || Type == "sdo"))
                        {
                            if (DataManager.Warehouses != null)
                                WarehouseTransfer.from_warehouse = DataManager.Warehouses.Find(w => w.warehouseid == WarehouseTransfer.from_warehouseid);
                        }
                        else if (Type == "sdr")
                        {
                            await AssignCustomerInSaleDeliveryType(WarehouseTransfer.from_warehouseid);
                        }
                    }

                    // For in, out and sdr the destination is a warehouse; for sdo it is a
                    // customer, and that lookup runs whether or not Warehouses is loaded.
                    if ((Type == "in" || Type == "out" || Type == "sdr"))
                    {
                        if (DataManager.Warehouses != null)
                            WarehouseTransfer.to_warehouse = DataManager.Warehouses.Find(w => w.warehouseid == WarehouseTransfer.to_warehouseid);
                    }
                    else if (Type == "sdo")
                    {
                        await AssignCustomerInSaleDeliveryType(WarehouseTransfer.to_warehouseid);
                    }

                    // The image source is set only for a non-blank url_attach. A blank value
                    // leaves ImgSource as it was.
                    if (!string.IsNullOrWhiteSpace(WarehouseTransfer.url_attach))
                    {
                        ImgSource = WarehouseTransfer.url_attach;
                    }

                    // The list is rebuilt from the stored detail array. Each line's item is then
                    // taken from Item_Dict, and the API is used only when the id is missing there
                    // or maps to null.
                    WarehouseTransferDetailList.Clear();
                    WarehouseTransferDetailList.AddRange(WarehouseTransfer.detail.ToDerived<warehouse_transfer_detail, WarehouseTransferDetail>(), NotifyCollectionChangedAction.Add);
                    foreach (WarehouseTransferDetail wtd in WarehouseTransferDetailList)
                    {
                        if (wtd.itemid != null)
                        {
                            if (Item_Dict.ContainsKey(wtd.itemid.Value))
                            {
                                wtd.item = Item_Dict[wtd.itemid.Value];
                            }

                            if (wtd.item == null)
                            {
                                Model.item i = await APIAccess.item.GetAsync(wtd.itemid.Value);
                                // If the API also returns null, the line's item stays null.
                                wtd.item = i?.ToDerived<Model.item, Item>();
                            }
                        }

                        // Only a line that has an itemid is looked up; a line with a null itemid
                        // has no adjustment and its received quantity equals qty.
                        Model.stock_adjustment stockadjustment = wtd.itemid != null ? await APIAccess.stock_adjustment.Get(WarehouseTransfer.stocktransferid, wtd.itemid.Value) : null;
                        if (stockadjustment != null)
                        {
                            wtd.stock_adjustment = stockadjustment.ToDerived<Model.stock_adjustment, StockAdjustment>();

                            // The adjustment's warehouse and item objects are resolved through
                            // Globals.ObjectDataManager, not taken from the API record.
                            wtd.stock_adjustment.warehouse = await Globals.ObjectDataManager.GetWarehouse(stockadjustment.warehouseid);

                            if (wtd.stock_adjustment.itemid.HasValue)
                                wtd.stock_adjustment.item = await Globals.ObjectDataManager.GetItem(stockadjustment.itemid.Value);

                            // Received quantity is the sent quantity plus the signed adjustment.
                            // For example, qty 10 with adjustment qty -2 gives adj_qty -2 and
                            // received_qty 8.
                            wtd.adj_qty = wtd.stock_adjustment?.qty ?? 0;
                            wtd.received_qty = wtd.qty + wtd.adj_qty;

                            // The adjustment is marked as stored, like its parent transfer.
                            wtd.stock_adjustment.is_serverdata = true;
                        }
                        else
                        {
                            wtd.received_qty = wtd.qty;
                        }
                    }

                    // The attachment image is visible exactly when url_attach is non-blank.
                    IsVisibleAttachImage = !string.IsNullOrWhiteSpace(WarehouseTransfer.url_attach);
                }

                // These calls run even when no transfer was found.
                UpdateSignUI();
                UpdateProgressOrDeliveredUI();
                UpdateLockUnlockDelete();

                CalculateListNo();
                await AlertDialog.HideLoading();
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Has no catch of its own, so a failure here propagates to OnAppearing. Items are sorted
        /// by item_name, and the item, group and subgroup dictionaries are replaced as a whole.
        /// </summary>
        async Task GetRequiredData()
        {
            DataItemList.Clear();
            var items = await DataManager.GetItems();
            DataItemList.AddRange(items.OrderBy(d => d.item_name));
            Item_Dict = await DataManager.GetItemDictionary();
            Item_Group_Dict = await DataManager.GetItemGroupDictionary();
            Item_SubGroup_Dict = await DataManager.GetItemSubGroupDictionary();

            WarehouseList.Clear();
            var warehouses = await DataManager.GetWarehousesByBranchAndPermission();
            // The user's default warehouse is excluded and the rest are sorted by name. As a
            // result, InitializeFromToDependOnType picks the alphabetically first other warehouse
            // as the counterpart.
            WarehouseList.AddRange(warehouses.FindAll(d => d.warehouseid != Variables.CurrentUser.default_warehouseid).OrderBy(d => d.name));

            SaleCustomerList.Clear();
            var customers = await DataManager.GetSaleCustomers(false);
            SaleCustomerList.AddRange(customers);
        }

        /// <summary>
        /// Replaces the detail lines with one line per item the customer still holds. When there is
        /// no server connection it returns before clearing, so existing lines stay. A null or empty
        /// API result leaves the list empty.
        /// </summary>
        async Task GetRemainingStockByCustomer(Guid customerid)
        {
            try
            {
                if (!await Functions.IsConnectedWithServer())
                    return;

                WarehouseTransferDetailList.Clear();
                var tempList = (await APIAccess.item.GetRemainingStockCustomer(customerid))?.ToDerived<Model.item_balance_remaining, ItemBalanceRemaining>();

                if (tempList != null && tempList.Count > 0)
                {
                    List<WarehouseTransferDetail> templist = new List<WarehouseTransferDetail>();
                    foreach (var item in tempList)
                    {
                        // Balances below 1 (for example 0 or 0.5) are skipped, as are items
                        // missing from Item_Dict or mapped to null.
                        if (item.stock_balance >= 1)
                        {
                            if (Item_Dict.ContainsKey(item.itemid))
                            {
                                var _item = Item_Dict[item.itemid];
                                if (_item != null)
                                {
                                    // Each line takes its quantity from stock_balance and keeps
                                    // the voucher_ref_id. detailno is one more than the highest so
                                    // far, so three accepted items get 1, 2 and 3.
                                    WarehouseTransferDetail wtd = new WarehouseTransferDetail()
                                    {
                                        stocktransferid = WarehouseTransfer.stocktransferid,
                                        voucher_ref_id = item.voucher_ref_id,
                                        itemid = _item.itemid,
                                        item_name = _item.item_name,
                                        item_code = _item.item_code,
                                        barcode = _item.barcode,
                                        color = _item.color,
                                        size = _item.size,
                                        qty = item.stock_balance,
                                        item = _item,
                                        remark = "",
                                        detailno = templist.Count > 0 ? templist.Max(v => v.detailno) + 1 : 1
                                    };
                                    templist.Add(wtd);
                                }
                            }
                        }
                    }
                    // The lines are added in a single AddRange with the Add action, then
                    // CalculateListNo renumbers them.
                    WarehouseTransferDetailList.AddRange(templist, NotifyCollectionChangedAction.Add);
                    CalculateListNo();
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Looks for the customer in SaleCustomerList first. If it is not there,
        /// SaleManager.CheckAndLoadCustomerData is asked to load that id and
        /// DataManager.Other_Sale_Customers is searched. sale_customer stays null if the customer
        /// is found in neither.
        /// </summary>
        async Task AssignCustomerInSaleDeliveryType(Guid customerid)
        {
            WarehouseTransfer.sale_customer = SaleCustomerList.Find(c => c.customerid == customerid);

            if (WarehouseTransfer.sale_customer == null)
            {
                await SaleManager.CheckAndLoadCustomerData(new List<Guid> { customerid });
                WarehouseTransfer.sale_customer = DataManager.Other_Sale_Customers.Find(c => c.customerid == customerid);
            }
        }

        /// <summary>
        /// isBusy drops any call made while another is still running. The finally block clears it
        /// even when the action throws. A non-string or unknown parameter does nothing.
        /// </summary>
        async Task InitializeCommand(object parameter)
        {
            if (isBusy)
                return;

            isBusy = true;

            try
            {
                switch (parameter as string)
                {
                    case "print":
                        await Print();
                        break;
                    case "preview":
                        await InitComponentForPreview();
                        break;
                    case "lock":
                        await LockUnlockData(true);
                        break;
                    case "unlock":
                        await LockUnlockData(false);
                        break;
                    case "delete":
                        await Delete();
                        break;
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

        /// <summary>
        /// IsBusyRequestItems blocks overlapping loads. The finally block resets it even on the
        /// early return when offline. Errors are only logged under the "PurchaseVoucherViewModel"
        /// tag, never shown to the user.
        /// </summary>
        async Task ExecuteLoadRequestItemsCommand()
        {
            if (IsBusyRequestItems)
                return;

            IsBusyRequestItems = true;

            try
            {
                if (!await Functions.IsConnectedWithServer())
                    return;

                // The list is cleared before the fetch, so a failed fetch leaves it empty.
                DataPurchaseRequestItemList.Clear();

                // Request items for the user's branch are linked to their item, group and subgroup
                // through the dictionaries. Any id missing from a dictionary leaves that link
                // unset.
                var items = (await APIAccess.purchase_request.GetPurchaseRequestItems(Variables.CurrentUser.branchid)).ToDerived<Model.purchase_request_item, PurchaseRequestItem>();
                foreach (PurchaseRequestItem item in items)
                {
                    if (item.itemid != null)
                    {
                        if (Item_Dict.ContainsKey(item.itemid.Value))
                        {
                            item.item = Item_Dict[item.itemid.Value];
                            if (item.item != null)
                            {
                                if (item.item.groupid != null)
                                {
                                    if (Item_Group_Dict.ContainsKey(item.item.groupid.Value))
                                    {
                                        item.item.item_group = Item_Group_Dict[item.item.groupid.Value];
                                    }
                                }
                                if (item.item.subgroupid != null)
                                {
                                    if (Item_SubGroup_Dict.ContainsKey(item.item.subgroupid.Value))
                                    {
                                        item.item.item_subgroup = Item_SubGroup_Dict[item.item.subgroupid.Value];
                                    }
                                }
                            }
                        }
                    }
                    
                }

                // ReplaceRange swaps in the whole result in one call.
                DataPurchaseRequestItemList.ReplaceRange(items);
            }
            catch (Exception ex)
            {
                Logger.Log("ExecuteLoadRequestItemsCommand error => " + ex.Message, "PurchaseVoucherViewModel");
            }
            finally
            {
                IsBusyRequestItems = false;
            }
        }

        /// <summary>
        /// Sets the title, labels, section visibility, column widths and PermissionId for each
        /// Type. Both sdo and sdr use the "cmdSaleDeliveryOrderList" permission. Only out, sdo and
        /// sdr zero the stock-in quantity columns, so in keeps them. Only sdo gives the voucher
        /// column a star width.
        /// </summary>
        void InitializeUIDependOnType()
        {
            if (Type == "in")
            {
                Title = AppResources.WarehouseInDetail;
                lblNo.Text = AppResources.WarehouseInNo;
                lblDate.Text = AppResources.TransferDate;
                slWarehouseIn.IsVisible = true;
                eWarehouseOut.IsVisible = true;
                eWarehouseIn.IsVisible = true;
                IsVisibleStockIssuerSign = false;
                IsVisibleAddItemLayout = false;
                IsVisibleVnoLabel = false;
                IsVisibleAddRequestItem = false;

                // For in, the date pickers are greyed. The date section itself is disabled further
                // below.
                dpTransferDate.TextColor = tpTransferDate.TextColor = Color.Gray;

                vno_cold.Width = 0;

                PermissionId = "StockTransferIn";
            }
            else if (Type == "out")
            {
                Title = AppResources.WarehouseOutDetail;
                lblNo.Text = AppResources.WarehouseOutNo;
                lblDate.Text = AppResources.TransferDate;
                slWarehouseIn.IsVisible = true;
                ppWarehouseIn.IsVisible = true;
                eWarehouseOut.IsVisible = true;
                IsVisibleStockIssuerSign = true;
                IsVisibleAddItemLayout = true;
                IsVisibleVnoLabel = false;
                IsVisibleAddRequestItem = true;
                
                vno_cold.Width = 0;
                stockin_qty_cold.Width = 0;
                stockin_multi_qty_cold.Width = 0;

                PermissionId = "StockTransferOut";
            }
            else if (Type == "sdo")
            {
                Title = AppResources.SaleDeliveryOrderDetail;
                lblNo.Text = AppResources.DeliveryNo;
                lblDate.Text = AppResources.DeliveryDate;
                slSaleCustomer.IsVisible = true;
                eWarehouseOut.IsVisible = true;
                IsVisibleStockIssuerSign = true;
                IsVisibleAddItemLayout = true;
                IsVisibleVnoLabel = true;
                IsVisibleAddRequestItem = false;
                
                vno_cold.Width = new GridLength(1, GridUnitType.Star);

                stockin_qty_cold.Width = 0;
                stockin_multi_qty_cold.Width = 0;

                PermissionId = "cmdSaleDeliveryOrderList";
            }
            else if (Type == "sdr")
            {
                Title = AppResources.SaleDeliveryReturnDetail;
                lblNo.Text = AppResources.DeliveryReturnNo;
                lblDate.Text = AppResources.DeliveryReturnDate;

                slSaleCustomer.IsVisible = true;

                slWarehouseIn.IsVisible = true;
                eWarehouseIn.IsVisible = true;

                slWarehouseOut.IsVisible = false;
                IsVisibleStockIssuerSign = false;
                IsVisibleAddItemLayout = true;
                IsVisibleVnoLabel = false;
                IsVisibleAddRequestItem = false;
                
                vno_cold.Width = 0;
                stockin_qty_cold.Width = 0;
                stockin_multi_qty_cold.Width = 0;

                // Only sdr sets IsFiterableConsignCustomer on ppCustomer, and it also hides the
                // warehouse-out section.
                ppCustomer.IsFiterableConsignCustomer = true;

                PermissionId = "cmdSaleDeliveryOrderList";
            }

            // The transfer date is editable for out, sdo and sdr; the received date section is
            // shown only for in.
            slTransferDate.IsEnabled = Type == "out" || Type == "sdo" || Type == "sdr";
            slReceivedDate.IsVisible = Type == "in";

            // An sdo opened from a scan becomes read-only: the upper, add and detail-list layouts
            // are disabled, and the signature and attachment parts too when they exist.
            if (Type == "sdo")
            {
                if (IsFromScan)
                {
                    UpperLayout.IsEnabled = slAddLayout.IsEnabled = slDetailList.IsEnabled = false;
                    if (slSignatureLayout != null)
                        slSignatureLayout.IsEnabled = false;
                    if (attachFrame != null)
                        attachFrame.IsEnableLayout = false;
                }
            }
        }

        /// <summary>
        /// Used only for new documents, after GetRequiredData has filled WarehouseList. For in, the
        /// source is the first entry of WarehouseList and the destination is the user's default
        /// warehouse; out reverses these. For sdo the default warehouse is the source and the
        /// customer is set later. For sdr it is the destination and the customer is the source. An
        /// empty WarehouseList leaves that side unset, and default_warehouseid.Value throws when
        /// the user has no default warehouse.
        /// </summary>
        async Task InitializeFromToDependOnType()
        {
            if (Type == "in")
            {
                if (WarehouseList.Count > 0)
                {
                    WarehouseTransfer.from_warehouse = WarehouseList.FirstOrDefault();
                    WarehouseTransfer.from_warehouseid = WarehouseTransfer.from_warehouse.warehouseid;
                }

                WarehouseTransfer.to_warehouseid = Variables.CurrentUser.default_warehouseid.Value;
                WarehouseTransfer.to_warehouse = await Globals.ObjectDataManager.GetWarehouse(WarehouseTransfer.to_warehouseid);
            }
            else if (Type == "out")
            {
                WarehouseTransfer.from_warehouseid = Variables.CurrentUser.default_warehouseid.Value;
                WarehouseTransfer.from_warehouse = await Globals.ObjectDataManager.GetWarehouse(WarehouseTransfer.from_warehouseid);

                if (WarehouseList.Count > 0)
                {
                    WarehouseTransfer.to_warehouse = WarehouseList.FirstOrDefault();
                    WarehouseTransfer.to_warehouseid = WarehouseTransfer.to_warehouse.warehouseid;
                }
            }
            else if (Type == "sdo")
            {
                WarehouseTransfer.from_warehouseid = Variables.CurrentUser.default_warehouseid.Value;
                WarehouseTransfer.from_warehouse = await Globals.ObjectDataManager.GetWarehouse(WarehouseTransfer.from_warehouseid);
            }
            else if (Type == "sdr")
            {
                WarehouseTransfer.to_warehouseid = Variables.CurrentUser.default_warehouseid.Value;
                WarehouseTransfer.to_warehouse = await Globals.ObjectDataManager.GetWarehouse(WarehouseTransfer.to_warehouseid);
            }
        }
    }
}
