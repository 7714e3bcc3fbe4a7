/*
 * Handles the stock adjustment popup on the warehouse transfer detail page: Cancel discards edits,
 * and Save validates, persists and copies the result into the transfer's detail list. Both work on
 * the shared stockAdjustment field. Cancel relies on tempStockAdjustment already holding a
 * snapshot of it. Save reads entryView for validation and WarehouseTransfer for the transfer id.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class WarehouseTransferDetailPage : ContentPage
    {
        private StockAdjustment stockAdjustment;
        /// <summary>
        /// Snapshot that Cancel restores into stockAdjustment, so that popup edits are discarded.
        /// </summary>
        private StockAdjustment tempStockAdjustment;
        private StockAdjustmentEntryView entryView;


        public async void Event_Click_CancelStockAdjustmentPopup(object sd, EventArgs er)
        {
            this.stockAdjustment = Functions.CloneObj(this.tempStockAdjustment);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }


        public async void Event_Click_SaveStockAdjustmentPopup(object sd, EventArgs er)
        {

            if (this.stockAdjustment != null)
            {
                // If any check below fails, the handler returns and the popup stays open.
                if (await this.entryView.IsProductCodesValid())
                {
                    if (await this.entryView.IsExpireValid())
                    {
                        if (await Functions.IsConnectedWithServer())
                        {
                            this.stockAdjustment.userid = Variables.CurrentUser?.userid;
                            this.stockAdjustment.stocktransferid = this.WarehouseTransfer.stocktransferid;
                            if (!this.stockAdjustment.dirty) { this.stockAdjustment.dirty = true; }

                            // Only records not yet on the server get a new reference id, built
                            // from the "AJ" prefix plus Variables.CounterId and checked against
                            // the stock_adjust_ref_id column.
                            if (!this.stockAdjustment.is_serverdata) //create
                            {
                                var stock_adjust_ref_id = "AJ" + Variables.CounterId;
                                var tableName = "stock_adjustment";
                                var tableColumnName = "stock_adjust_ref_id";

                                this.stockAdjustment.stock_adjust_ref_id = APIAccess.Shared.Helper.GenerateNewStringId(stock_adjust_ref_id, tableName, tableColumnName);
                            }

                            // A result above zero marks the record clean and server-held and
                            // updates its row. Otherwise the flags stay as they are, but the popup
                            // still closes.
                            if (await APIAccess.stock_adjustment.Save(this.stockAdjustment) > 0)
                            {
                                this.stockAdjustment.dirty = false;
                                this.stockAdjustment.is_serverdata = true;



                                // Only the first row with the same itemid is updated, and nothing
                                // changes when none matches.
                                var index = this.WarehouseTransferDetailList.FindIndex(d => d.itemid == this.stockAdjustment.itemid);
                                if (index >= 0)
                                {
                                    this.WarehouseTransferDetailList[index].stock_adjustment = Functions.CloneObj(this.stockAdjustment);
                                    this.WarehouseTransferDetailList[index].adj_qty = this.stockAdjustment.qty;
                                    // For example, a row qty of 10 with an adjustment qty of -2
                                    // gives received_qty 8.
                                    this.WarehouseTransferDetailList[index].received_qty = (this.WarehouseTransferDetailList[index].qty + this.WarehouseTransferDetailList[index].adj_qty);
                                }


                            }

                            /*****  Close Popup  *****/
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                        }
                    }
                }
            }
        }
        public enum scheck_type
        {
            issuer, receiver
        }
    }
}
