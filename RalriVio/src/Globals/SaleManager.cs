/*
 * Handles sale vouchers: line pricing, promotion and discount choice, voucher totals, stock and
 * credit checks, saving, temp saving and locking, signing, printing, and a legend popup. A detail
 * line goes through CalculateVoucherDetailDiscountsAndLineAmount: price type first, then
 * promotions, then demand discount, then line amount. CalculateVoucher then rolls the lines up
 * into totals and balance. A save runs SetVoucherIds and DoProcessWithoutInternetAccess (stamping,
 * totals, validation), then either posts to the server after DoProcessWithInternetAccess or
 * upserts into the local database. The save, temp-save, offset-return and lock paths all wait on
 * the shared Variables.semaphore around their writes, and SignAndPrint chains the print-limit
 * check, SaveVoucher, Sign and Print in that order.
 */
using APIAccess.Shared;
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Model;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using DemandAmount = RalriVio.Models.DemandAmount;
using DemandDiscount = RalriVio.Models.DemandDiscount;
using Item = RalriVio.Models.Item;
using PriceType = RalriVio.Models.PriceType;
using Promotion = RalriVio.Models.Promotion;
using Promotion2 = RalriVio.Models.Promotion2;
using SaleCashReceive = RalriVio.Models.SaleCashReceive;
using SaleCustomer = RalriVio.Models.SaleCustomer;
using SaleCustomerItemDiscount = RalriVio.Models.SaleCustomerItemDiscount;
using SaleVoucherCashReceive = RalriVio.Models.SaleVoucherCashReceive;
using SaleVoucherDetail = RalriVio.Models.SaleVoucherDetail;
using Currency = RalriVio.Models.Currency;

namespace RalriVio.Globals
{
    /// <summary>
    /// Holds only static methods and no fields of its own; shared settings come from
    /// Options.options, Variables and the data managers.
    /// </summary>
    public class SaleManager
    {
        /// <summary>
        /// Maps how far past due a date is to a colour band, measured against the time
        /// Functions.GetDateTime returns. A due date in the future or a missing one gives White. Up
        /// to 30 days gives Yellow, over 30 up to 60 Orange, over 60 up to 90 OrangeRed, and beyond
        /// 90 Red. Example: due 45 days ago gives diff_days 45, which is Orange. Exactly 30.0 days
        /// is still Yellow.
        /// </summary>
        public static async Task<Color> GetDueDateColor(DateTime? duedate)
        {
            Color due_date_color;

            DateTime now = await Functions.GetDateTime();

            // Returns early only for due dates strictly after now. A null due date does not return
            // here, but its diff_days is null, so every lifted comparison below is false and it
            // reaches the final else as White.
            if (!(!duedate.HasValue || duedate.Value <= now))
            {
                due_date_color = Color.White;
                return due_date_color;
            }

            double? diff_days = (now - duedate)?.TotalDays;

            // diff_days is zero only when the due date equals now exactly, because earlier dates
            // already returned.
            if (diff_days <= 0)
            {
                due_date_color = Color.White;
            }
            else if (diff_days <= 30)
            {
                due_date_color = Color.Yellow;
            }
            else if (diff_days > 30 && diff_days <= 60)
            {
                due_date_color = Color.Orange;
            }
            else if (diff_days > 60 && diff_days <= 90)
            {
                due_date_color = Color.OrangeRed;
            }
            else if (diff_days > 90)
            {
                due_date_color = Color.Red;
            }
            else
            {
                due_date_color = Color.White;
            }

            return due_date_color;
        }

        /// <summary>
        /// Turns a past time into a rough English phrase using fixed second thresholds against
        /// DateTime.Now; null or future times return null. A month counts as 30 days and a year as
        /// 365. Example: 100 minutes ago gives delta 6000 s, past the 90-minute check and under 24
        /// hours, so the result uses ts.Hours and reads "1 hours ago". Fifty days gives 50/30
        /// floored to 1, which reads "one month ago".
        /// </summary>
        public static string GetTimeAgo(DateTime? dateTime)
        {
            if (!dateTime.HasValue || dateTime.Value > DateTime.Now)
                return null;

            const int SECOND = 1;
            const int MINUTE = 60 * SECOND;
            const int HOUR = 60 * MINUTE;
            const int DAY = 24 * HOUR;
            const int MONTH = 30 * DAY;

            var ts = new TimeSpan(DateTime.Now.Ticks - dateTime.Value.Ticks);
            double delta = Math.Abs(ts.TotalSeconds);

            // Under one minute, ts.Seconds (the seconds component) equals the whole elapsed
            // seconds, because minutes and hours are zero.
            if (delta < 1 * MINUTE)
                return ts.Seconds == 1 ? "one second ago" : ts.Seconds + " seconds ago";

            if (delta < 2 * MINUTE)
                return "a minute ago";

            if (delta < 45 * MINUTE)
                return ts.Minutes + " minutes ago";

            if (delta < 90 * MINUTE)
                return "an hour ago";

            if (delta < 24 * HOUR)
                return ts.Hours + " hours ago";

            if (delta < 48 * HOUR)
                return "yesterday";

            if (delta < 30 * DAY)
                return ts.Days + " days ago";

            // The year branch starts at 360 days (12 × MONTH). Between 360 and 364 days, Days/365
            // floors to 0, and the years <= 1 test still reads "one year ago". In the month
            // branch, 30 to 59 days floor to 1, which gives "one month ago".
            if (delta < 12 * MONTH)
            {
                int months = Convert.ToInt32(Math.Floor((double)ts.Days / 30));
                return months <= 1 ? "one month ago" : months + " months ago";
            }
            else
            {
                int years = Convert.ToInt32(Math.Floor((double)ts.Days / 365));
                return years <= 1 ? "one year ago" : years + " years ago";
            }
        }

        //sale invoice
        public static int GetDetailNo(sale_voucher_detail[] svdetails)
        {
            // The next detail number is one above the highest existing detailno, not the count, so
            // numbers freed by deleted lines are not reused: detailnos 1, 2 and 5 give 6. An empty
            // array starts at 1. The array itself must not be null, because Length is read first.
            if (svdetails.Length == 0)
                return 1;

            return svdetails.Max(v => v.detailno) + 1;
        }

        public static string GetVoucherRouteNameByType(string invtype, bool is_remainingstock)
        {
            // "s" and "t" share the sale entry page, and is_remainingstock switches either one to
            // the proforma page. "r" and "o" have their own pages, and any other code falls back
            // to the sale entry page.
            switch (invtype)
            {
                case "s":
                case "t":
                    return is_remainingstock ? "ProformaSaleVoucherEntryPage" : "SaleVoucherEntryPage";
                case "r":
                    return "SaleReturnVoucherPage";
                case "o":
                    return "SaleOrderVoucherPage";
                default:
                    return "SaleVoucherEntryPage";
            }
        }

        public static string GetVoucherPrefixByType(string vtype, bool is_remainingstock)
        {
            // The prefix starts the voucher_ref_id built in DoProcessWithInternetAccess. It
            // follows the same mapping as the route: "s" and "t" give SP when is_remainingstock is
            // set and SV otherwise, "r" gives SR, "o" gives SO, and anything else gives SV.
            switch (vtype)
            {
                case "s":
                case "t":
                    return is_remainingstock ? "SP" : "SV";
                case "r":
                    return "SR";
                case "o":
                    return "SO";
                default:
                    return "SV";
            }
        }

        public static string GetVoucherPermissionIdByType(string vtype)
        {
            // Menu permission id read by IsAccessSVPermission. "t" has no case of its own and
            // would land on the sale menu id, but IsAccessSVPermission returns before asking for
            // it.
            switch (vtype)
            {
                case "s":
                    return "MnuSaleToolStripMenuItem";
                case "r":
                    return "MnuSaleReturnToolStripMenuItem";
                case "o":
                    return "MnuSaleOrderToolStripMenuItem";
                default:
                    return "MnuSaleToolStripMenuItem";
            }
        }

        public static Color GetColorByType(string vtype)
        {
            // OpenHelpPopup also uses these colours for its legend swatches: "r" is IndianRed, "o"
            // is Yellow, and every other code is Color.Default.
            switch (vtype)
            {
                case "r":
                    return Color.IndianRed;
                case "o":
                    return Color.Yellow;
                default:
                    return Color.Default;
            }
        }

        public static string GetPromotionString(sale_voucher_detail detail, PromotionLabel promotionLabel)
        {
            // Discount labels are built only when the line has a pro_type, and dis_plus is the
            // single argument to string.Format. With isshow the text is wrapped as " - (...)";
            // without it the value stands bare. Example for "p": " - (" + formatted dis_plus + "
            // %)" versus formatted dis_plus + " %". The amount case uses the decimal format of
            // promotionLabel.currid and appends that currency id. ToLower makes "P" and "p" the
            // same.
            if (detail.pro_type != null && promotionLabel.type == "dis")
            {
                switch (detail.pro_type.ToLower())
                {
                    case "p":
                        return string.Format(((!promotionLabel.isshow) ? "" : " - (") + Options.options.DcPercentDecFormat + " %" + (promotionLabel.isshow ? ")" : ""), detail.dis_plus);
                    case "p+":
                        return string.Format(((!promotionLabel.isshow) ? "" : " - (") + Options.options.DcPercentDecFormat + " % Plus" + (promotionLabel.isshow ? ")" : ""), detail.dis_plus);
                    case "a":
                        return string.Format(((!promotionLabel.isshow) ? "" : " - (") + Functions.GetDecFormat(promotionLabel.currid) + " " + promotionLabel.currid + (promotionLabel.isshow ? ")" : ""), detail.dis_plus);
                }
            }
            else if (promotionLabel.type == "foc")
            {
                if (!detail.foc)
                    return "";

                return " (foc)";
            }

            return null;
        }

        public static async Task<decimal> GetVoucherPreviousBalance(SaleVoucherSync saleVoucher)
        {
            try
            {
                // The footer's previous balance is zero when the footer style is "None" or no
                // connection is found, so offline prints show no previous balance. Any failure is
                // shown in an error dialog and reported as 0. A voucher without customerid is one
                // such failure: reading Value on an empty Guid? throws InvalidOperationException.
                if (Variables.PrinterSettings.invoice_footer_style == "None" || !Functions.LookupConnection())
                    return 0;

                return await APIAccess.sale_voucher.GetClosingBalanceByGivenDate(saleVoucher.customerid.Value, saleVoucher.currid, saleVoucher.invdate, saleVoucher.branchid);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return 0;
            }
        }

        public static async Task<decimal> GetTownshipDeliveryByCity(Guid? cityid, string invtype)
        {
            // Orders and returns never carry a township delivery fee, and neither does a voucher
            // without a city. The city's ts_pcode leads to a township delivery record. A blank
            // code, a missing record or a fee that is not positive all give 0.
            if (!cityid.HasValue || invtype == "o" || invtype == "r")
                return 0;

            var city = await ObjectDataManager.GetCity(cityid.Value);

            if (city != null && !string.IsNullOrWhiteSpace(city.ts_pcode))
            {
                var township_delivery = await ObjectDataManager.GetTownshipDelivery(city.ts_pcode);

                if (township_delivery != null && township_delivery.deli_fee > 0)
                {
                    return township_delivery.deli_fee;
                }
            }

            return 0;
        }


        public static int? GetPriceId(decimal qty, string item_currid, int? customer_priceid, List<PriceType> priceTypes)
        {
            // Sorting by qty descending makes the first price type whose threshold is met the
            // highest tier reached. Example: tiers at 0, 10 and 50 with qty 12 leave 10 and 0
            // after FindAll, and the 10 tier is first. ToList builds a new list, so the caller's
            // list keeps its order.
            priceTypes = priceTypes.OrderByDescending(d => d.qty).ToList();

            // Without an item currency, a customer price id wins outright; only when the customer
            // has none does the quantity tier decide.
            if (string.IsNullOrWhiteSpace(item_currid))
            {
                if (!customer_priceid.HasValue)
                {
                    var plist = priceTypes.FindAll(d => qty >= d.qty);
                    if (plist.Count > 0)
                        return plist.FirstOrDefault()?.priceid;
                }
                else
                    return customer_priceid;
            }
            else
            {
                // With an item currency, only price types in that currency count. The customer
                // price id wins only if it is one of them; otherwise the quantity tier within that
                // currency decides. The result is null when no threshold is met or no price type
                // has the currency.
                var plist = priceTypes.FindAll(d => d.currid == item_currid);
                if (plist.Count > 0)
                {
                    if (plist.Find(d => d.priceid == customer_priceid) != null)
                        return customer_priceid;

                    var tlist = plist.FindAll(d => qty >= d.qty);
                    if (tlist.Count > 0)
                        return tlist.FirstOrDefault()?.priceid;
                }
            }

            return null;
        }

        public static async Task<bool> CheckStockBalance(Guid itemid, Guid current_warehouse_branchid, decimal qty, SaleVoucherSync saleVoucher, Dictionary<Guid, ItemSync> item_dict)
        {
            try
            {
                // Only plain sale vouchers are checked, and only when ATSOS is on for normal sales
                // or ATPOS for proforma ones; every other voucher passes. The loop climbs the
                // item's parent chain. Each parent's stock is turned into units of the original
                // item by multiplying by every parent_require_qty met so far, and the converted
                // balances add up in stock_list. Example: qty 10, child stock 2, parent stock 3
                // with parent_require_qty 4. The child's 2 is short of 10, so the loop moves to
                // the parent: 3 × 4 = 12, and 12 + 2 = 14 ≥ 10 gives true.
                if (saleVoucher.invtype == "s")
                {
                    if ((Options.options.ATSOS && !saleVoucher.is_remainingstock) || (Options.options.ATPOS && saleVoucher.is_remainingstock))
                    {
                        DateTime endDate = DateTime.Now;
                        // Pushing the cutoff to 23:59:59 of today makes the balance include
                        // everything dated today.
                        endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);

                        decimal stock_balance = 0;
                        List<decimal> stock_list = new List<decimal>();
                        List<decimal> parent_require_qty_list = new List<decimal>();
                        List<item_warehouse_balance_payable> itemWarehouseBalances;

                        while (true)
                        {
                            // Balances are fetched for the user's branch and default warehouse;
                            // current_warehouse_branchid only changes which rows
                            // CalculateStockBalanceByOption adds up. An empty result stops the
                            // check with a dialog instead of treating the stock as zero.
                            itemWarehouseBalances = (await APIAccess.item.GetItemWarehouseBalancePayableByBranch(itemid, Variables.CurrentUser.branchid, Variables.CurrentUser.default_warehouseid, endDate)).ToList();

                            if (itemWarehouseBalances.Count == 0)
                            {
                                await AlertDialog.ShowInformationDialog("No warehouse found in current branch!");
                                return false;
                            }

                            stock_balance = CalculateStockBalanceByOption(current_warehouse_branchid, itemWarehouseBalances);

                            // Aggregate multiplies the require quantities collected so far, so a
                            // grandparent reached through factors 4 and 6 has its stock counted
                            // ×24.
                            if (parent_require_qty_list.Count > 0)
                                stock_balance *= parent_require_qty_list.Aggregate(1M, (rqty, next) => rqty * next);

                            if (stock_balance + stock_list.Sum(d => d) >= qty)
                                return true;

                            ItemSync item = null;
                            if (item_dict.ContainsKey(itemid))
                                item = item_dict[itemid];

                            // The climb ends when the current item is missing from item_dict or
                            // has no parent. Breaking out means even the whole chain could not
                            // cover qty.
                            if (item == null)
                                break;

                            if (item.parent_itemid == null)
                                break;

                            // Move to the parent and record this level's converted balance and
                            // require quantity before querying again.
                            itemid = item.parent_itemid.Value;
                            stock_list.Add(stock_balance);
                            parent_require_qty_list.Add(item.parent_require_qty);
                            continue;
                        }

                        await AlertDialog.ShowInformationDialog("Insufficient stock balance!");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
        }

        public static decimal CalculateStockBalanceByOption(Guid current_warehouse_branchid, List<item_warehouse_balance_payable> item_Warehouse_Balances)
        {
            decimal stock_balance = 0;

            // The SBOIS option picks the formula. A, B, D and E add up every per-warehouse row,
            // while the row with a null warehouseid carries the order, payable and receivable
            // figures. A uses the plain sum, B subtracts order_qty, D adds receivable and
            // subtracts payable, and E does both. Example for E: warehouses 60 + 40, order 10,
            // receivable 5, payable 20 give 100 − 10 + 5 − 20 = 75. Any option value outside A to
            // E returns 0.
            if (Options.options.SBOIS == "A" || Options.options.SBOIS == "B" || Options.options.SBOIS == "D" || Options.options.SBOIS == "E")
            {
                var sbal = new List<item_warehouse_balance_payable>();

                //get all warehouse balance
                sbal = item_Warehouse_Balances.FindAll(d => d.warehouseid != null);

                //if the sale voucher is from another branch then exclude default warehouse balance
                if (Variables.CurrentUser.branchid != current_warehouse_branchid)
                    sbal = sbal.FindAll(d => d.warehouseid != Variables.CurrentUser.default_warehouseid);

                //calculate all stock balance of warehouses
                stock_balance = sbal.Sum(d => d.stock_balance);

                //get order qty
                item_warehouse_balance_payable itemWarehouse = item_Warehouse_Balances.Find(d => d.warehouseid == null);

                // Get Payable, Receivable, Order
                decimal order_qty = itemWarehouse?.order_qty ?? 0;
                decimal payable = itemWarehouse?.payable ?? 0;
                decimal receivable = itemWarehouse?.receivable ?? 0;

                if (Options.options.SBOIS == "B")
                    stock_balance -= order_qty;
                else if (Options.options.SBOIS == "D")
                    stock_balance = stock_balance + receivable - payable;
                else if (Options.options.SBOIS == "E")
                    stock_balance = stock_balance - order_qty + receivable - payable;
            }
            else if (Options.options.SBOIS == "C")
            {
                // Under C only the user's default warehouse row counts, and a missing row leaves
                // the balance at 0.
                item_warehouse_balance_payable itemWarehouseBalance = item_Warehouse_Balances.Find(d => d.warehouseid == Variables.CurrentUser.default_warehouseid);
                if (itemWarehouseBalance != null)
                    stock_balance = itemWarehouseBalance.stock_balance;
            }

            return stock_balance;
        }

        public static (string, decimal) CalculateQtyByQtyx(string qtyx)
        {
            // A pack expression such as "2x 3*4" splits on lowercase x, * and spaces, and the
            // pieces multiply: 2 × 3 × 4 = 24, with qtyx rebuilt as "2 x 3 x 4". A piece that does
            // not parse becomes 0 through TryParse, which makes qty 0 while "0" still shows in the
            // rebuilt text. The input must not be null.
            char[] chars = new char[] { 'x', '*', ' ' };
            string[] qtyxs = qtyx.Split(chars, StringSplitOptions.RemoveEmptyEntries);
            decimal qty = 1;
            qtyx = "";

            if (qtyxs.Length > 0)
            {
                foreach (var item in qtyxs)
                {
                    decimal.TryParse(item, out var pack);

                    qty *= pack;

                    if (string.IsNullOrWhiteSpace(qtyx))
                        qtyx = pack.ToString();
                    else
                        qtyx = string.Join(" x ", qtyx, pack);
                }
            }
            else
            {
                // Input made only of separators, or empty input, returns ("", 0).
                qty = 0;
            }

            return (qtyx, qty);
        }

        public static async Task<SaleVoucherDetail> CalculateVoucherDetailDiscountsAndLineAmount(SaleVoucherDetail vdetail, ItemListVir tappeditem, SaleCustomer saleCustomer,
            List<PriceType> priceTypeList, DemandAmount[] demandAmountList, DemandDiscount[] demandDiscountList, List<Promotion2> promotion2List, decimal detail_discount, decimal voucher_curr_rate, int voucher_currency_dec_place)
        {
            // The price tier depends on the current qty, so this calculation has to be repeated
            // whenever qty changes.
            int? priceid = SaleManager.GetPriceId(vdetail.qty, vdetail.item.currid, saleCustomer.priceid, priceTypeList);

            PriceType price_type = priceTypeList.Find(d => d.priceid == priceid);

            // CalculateVoucherDetailPrice sets rate and dec_place before the promotion step, and
            // the demand-amount part of that step divides by this rate, so this order must stay.
            vdetail = await CalculateVoucherDetailPrice(vdetail, price_type);

            SaleManager.Calculate_Promotion2_DemandAmount_ItemPromotion(promotion2List, vdetail, tappeditem, saleCustomer, price_type, demandAmountList);

            // The demand discount is added on top of the caller's detail discount rather than
            // replacing it: 5 + 3 gives 8.
            vdetail.discount = detail_discount + SaleManager.CalculateDemandDiscount(tappeditem.itemid, vdetail.qty, demandDiscountList, price_type, saleCustomer.nodemanddis);

            // The line amount is expressed in the voucher currency: the detail rate divided by the
            // voucher rate is the factor passed to Calculate_Line_Amount. The result is rounded to
            // the voucher currency's decimals away from zero, so 2.345 becomes 2.35 at two places.
            vdetail.lineamount = Math.Round(functions.Calculate_Line_Amount(vdetail.qty, vdetail.price, vdetail.discount,
                        vdetail.pro_type, vdetail.dis_plus, vdetail.discount_amount, (vdetail.rate / voucher_curr_rate)), voucher_currency_dec_place, MidpointRounding.AwayFromZero);

            return vdetail;
        }

        public static async Task<SaleVoucherDetail> CalculateVoucherDetailPrice(SaleVoucherDetail detail, PriceType priceType)
        {
            // With no price type the detail comes back unchanged. Otherwise the price type sets
            // the currency and price id. dec_place and rate are refreshed only when the currency
            // is found, and the price is rounded with whatever dec_place the detail then has. The
            // detail is changed in place and also returned.
            if (priceType == null)
                return detail;

            detail.currid = priceType.currid;
            detail.priceid = priceType.priceid;
            if (!string.IsNullOrWhiteSpace(detail.currid))
            {
                var currency = await ObjectDataManager.GetCurrency(detail.currid);
                if (currency != null)
                {
                    detail.dec_place = currency.dec_place;
                    detail.rate = currency.rate;
                }
            }
            // itemid must have a value, because the cast from Guid? throws otherwise.
            detail.price = Math.Round(DataManager.GetPriceByItemPriceType((Guid)detail.itemid, priceType.priceid), detail.dec_place, MidpointRounding.AwayFromZero);

            return detail;
        }

        /// <summary>
        /// Percent discount on the line total: 2000 × (5 / 100) = 100.
        /// </summary>
        public static decimal CalculateVoucherDisAmount(SaleVoucherSync voucher, decimal dis_per) => voucher.total_lineamount * (dis_per / 100);

        /// <summary>
        /// Tax is taken on the line total after the voucher discount. tax_inclusive is passed on so
        /// Calculate_SaleTaxAmount can treat the inclusive case.
        /// </summary>
        public static decimal CalculateVoucherTaxAmount(SaleVoucherSync voucher, decimal tax_per) => functions.Calculate_SaleTaxAmount(voucher.tax_inclusive, (voucher.total_lineamount - voucher.discount_amount), tax_per);

        public static void CalculateVoucher(SaleVoucherSync saleVoucher, int decplace)
        {
            // Recomputes the derived totals in place, each rounded to decplace away from zero.
            // Rounding happens step by step, so total is built from parts that are already
            // rounded.
            if (saleVoucher.sale_vouchers_details != null && saleVoucher.sale_vouchers_details.Length > 0)
                saleVoucher.total_lineamount = Math.Round(saleVoucher.sale_vouchers_details.Sum(vd => vd.lineamount), decplace, MidpointRounding.AwayFromZero);
            else
                saleVoucher.total_lineamount = 0;

            // A zero discount_percent leaves discount_amount as it is, so a fixed amount entered
            // elsewhere survives the recalculation; a positive percent overwrites it.
            if (saleVoucher.discount_percent > 0)
                saleVoucher.discount_amount = Math.Round(CalculateVoucherDisAmount(saleVoucher, saleVoucher.discount_percent), decplace, MidpointRounding.AwayFromZero);

            saleVoucher.tax_amount = Math.Round(CalculateVoucherTaxAmount(saleVoucher, saleVoucher.tax_per), decplace, MidpointRounding.AwayFromZero);
            // Inclusive tax is already inside the line amounts, so only exclusive tax is added to
            // the total.
            var varfortax = saleVoucher.tax_inclusive ? 0 : saleVoucher.tax_amount;
            saleVoucher.total = Math.Round((((saleVoucher.total_lineamount + saleVoucher.adjustment) - (saleVoucher.discount_amount + saleVoucher.ichange_amount + saleVoucher.point_amount)) + (varfortax + saleVoucher.transport_fee + saleVoucher.service)), decplace, MidpointRounding.AwayFromZero);

            // Payment counts cash received plus payment discounts, minus change given: receive
            // 1000, discount 0, change 35 give 965, which leaves total_balance at 0. A positive
            // total_balance is what IsValidSaleVoucherCredit treats as a credit sale.
            if (saleVoucher.sale_vouchers_cashreceives != null && saleVoucher.sale_vouchers_cashreceives.Length > 0)
                saleVoucher.total_payment = Math.Round(saleVoucher.sale_vouchers_cashreceives.Sum(v => v.receive) + saleVoucher.sale_vouchers_cashreceives.Sum(v => v.discount) - saleVoucher.sale_vouchers_cashreceives.Sum(v => v.change_given), decplace, MidpointRounding.AwayFromZero);
            else
                saleVoucher.total_payment = 0;

            saleVoucher.total_balance = Math.Round((saleVoucher.total - saleVoucher.total_payment), decplace, MidpointRounding.AwayFromZero);
        }

        public static void Calculate_Promotion2_DemandAmount_ItemPromotion(List<Promotion2> promotion2List, SaleVoucherDetail vdetail, Item item, SaleCustomer saleCustomer, PriceType priceType, DemandAmount[] demandAmountList)
        {
            // Any earlier promotion on the line is cleared so each recalculation starts fresh. The
            // three sources run in a fixed order: promotion2, then demand amount, then item
            // promotion. applied_protypes carries what earlier steps claimed, so a later step
            // cannot take a promotion group already claimed.
            vdetail.dis_plus = 0;
            vdetail.pro_type = null;

            string[] applied_protypes = new string[0];

            // Calculate promotion2
            applied_protypes = CalculatePromotion2(promotion2List, vdetail, saleCustomer.custype, applied_protypes);

            // Calculate demand amount
            applied_protypes = CalculateDemandAmount(vdetail, demandAmountList, priceType?.priceid, saleCustomer.nodemanddis, applied_protypes);

            // Calculate item promotion
            CalculateItemDiscount(vdetail, item, saleCustomer.noipromotion, applied_protypes);
        }

        public static decimal CalculateDemandDiscount(Guid itemid, decimal qty, DemandDiscount[] demandDiscountList, PriceType priceType, bool no_demand_discount)
        {
            // No demand discount applies for customers flagged nodemanddis or when no price type
            // was resolved. Candidates are those for any price or for this price, tried from the
            // largest discount down, and the first one whose entry for this item has its qty met
            // wins. Example: discount 10 needing 20 units and discount 5 needing 5 units, with qty
            // 8, gives 5. Only the first entry for the item in each demand discount is checked.
            if (no_demand_discount || priceType == null)
                return 0;

            foreach (var demandDiscount in demandDiscountList.Where(dd => (dd.priceid == null || dd.priceid == priceType.priceid)).OrderByDescending(dd => dd.discount))
            {
                demand_discount_item demandDiscountItem = demandDiscount.demand_discount_items.FirstOrDefault(ddi => ddi.itemid == itemid);

                if (demandDiscountItem != null && qty >= demandDiscountItem.qty)
                    return demandDiscount.discount;
            }

            return 0;
        }

        public static string[] CalculateDemandAmount(SaleVoucherDetail vdetail, DemandAmount[] demandAmountList, int? priceid, bool no_demand_discount, string[] applied_protypes)
        {
            // Skipped for nodemanddis customers, when there is no price id, and once a
            // PromotionGroup1 type has been applied. Items from every applicable demand amount are
            // merged and sorted by qty descending, so the highest threshold the line reaches wins.
            if (no_demand_discount || priceid == null || Variables.PromotionGroup1.Intersect(applied_protypes).Any())
                return applied_protypes;

            var demand_amount_itemsOrderByQty = demandAmountList.Where(da => da.priceid == null || da.priceid == priceid)
                                    .SelectMany(fda => fda.demand_amount_items)
                                    .OrderByDescending(o => o.qty);

            decimal dvalue = 0;
            foreach (var demandamitem in demand_amount_itemsOrderByQty)
            {
                if (demandamitem != null && demandamitem.itemid == vdetail.itemid && vdetail.qty >= demandamitem.qty)
                {
                    dvalue = demandamitem.discount;
                    break;
                }
            }

            if (dvalue > 0)
            {
                // The discount is divided by the detail's currency rate and rounded to its
                // decimals: 100 at rate 2 gives 50. Only a positive discount is applied. The rate
                // must not be zero, because decimal division by zero throws DivideByZeroException.
                vdetail.dis_plus = Math.Round((dvalue / vdetail.rate), vdetail.dec_place, MidpointRounding.AwayFromZero);

                vdetail.pro_type = "A";

                // "A" is recorded so the item-promotion step that follows sees what was claimed.
                applied_protypes = applied_protypes.Add("A");
            }

            return applied_protypes;
        }

        public static string[] CalculatePromotion2(List<Promotion2> promotion2List, SaleVoucherDetail vdetail, string custype, string[] applied_protypes)
        {
            // Promotion items for the customer's type come highest buyqty first. Every item for
            // this product whose buyqty is met goes to CheckPromoAlreadyApplyOrNotAndAssign, which
            // keeps only the first claim per group, so the largest tier reached wins. Example: two
            // tiers of the same type at buyqty 10 and 5, with qty 12. Both match; the 10 tier is
            // assigned, and the 5 tier is only recorded.
            var promotion2ItemArr = GetPromotion2ItemByCustomerType(promotion2List, custype);

            if (promotion2ItemArr.Any())
            {
                foreach (var promotion2Item in promotion2ItemArr)
                {
                    if (promotion2Item.buyitemid == vdetail.itemid
                        && !string.IsNullOrWhiteSpace(promotion2Item.pro_type) && vdetail.qty >= promotion2Item.buyqty)
                    {
                        applied_protypes = CheckPromoAlreadyApplyOrNotAndAssign(vdetail, promotion2Item.pro_type, promotion2Item.pro_value, applied_protypes);
                    }
                }
            }

            return applied_protypes;
        }

        public static string[] CalculateItemDiscount(SaleVoucherDetail vdetail, Item item, bool noipromotion, string[] applied_protypes)
        {
            // has_pro gates item promotions. noipromotion on the customer suppresses them.
            if (noipromotion || !item.has_pro)
                return applied_protypes;

            // The item promotion runs last, so it takes effect only in a group that nothing
            // earlier has claimed.
            applied_protypes = CheckPromoAlreadyApplyOrNotAndAssign(vdetail, item.pro_type, item.pro_value, applied_protypes);
            return applied_protypes;
        }

        public static string[] CheckPromoAlreadyApplyOrNotAndAssign(SaleVoucherDetail vdetail, string pro_type, decimal pro_value, string[] applied_protypes)
        {
            // A PromotionGroup1 type sets both pro_type and its value, provided no group-1 type is
            // applied yet. A PromotionGroup2 type sets only pro_type, and only when no group-2
            // type is applied and the line has neither a pro_type nor a dis_plus, so it never
            // displaces a promotion that carries a value.
            if (Variables.PromotionGroup1.Contains(pro_type) && !Variables.PromotionGroup1.Intersect(applied_protypes).Any())
            {
                vdetail.pro_type = pro_type;
                vdetail.dis_plus = pro_value;
            }
            else if (Variables.PromotionGroup2.Contains(pro_type) && !Variables.PromotionGroup2.Intersect(applied_protypes).Any() && string.IsNullOrWhiteSpace(vdetail.pro_type) && vdetail.dis_plus == 0)
            {
                vdetail.pro_type = pro_type;
            }

            // The type is recorded whether or not it was assigned, so a losing type still counts
            // as applied in later checks.
            applied_protypes = applied_protypes.Add(pro_type);

            return applied_protypes;
        }

        public static promotion2_item[] GetPromotion2ItemByCustomerType(List<Promotion2> promotion2List, string custype)
        {
            // Promotions whose custypes include the customer type are flattened into their items
            // and sorted by buyqty descending; CalculatePromotion2 relies on that order for tier
            // priority.
            var promoItemArr = promotion2List.FindAll(d => d.custypes.Contains(custype))
                                        .SelectMany(d => d.items)
                                        .OrderByDescending(d => d.buyqty)
                                        .ToArray();
            return promoItemArr;
        }


        public static bool IsValidProductCode(sale_voucher_detail_product_code[] product_codes, decimal qty)
        {
            // Valid only when codes exist, none is blank, and there is exactly one per unit. Qty 3
            // needs three codes, and a fractional qty such as 2.5 can never match.
            if (product_codes != null && !product_codes.Any(pc => string.IsNullOrWhiteSpace(pc.product_code)))
                return product_codes.Length == qty;
            return false;
        }

        public static bool IsValidExpiryDate(sale_voucher_detail_expire[] expires, decimal qty)
        {
            // The expiry rows must split the line exactly: qty 10 with rows of 4 and 6 passes, 4
            // and 5 fails. A null array fails.
            if (expires != null)
                return expires.Sum(d => d.qty) == qty;

            return false;
        }

        public static string GenerateErrorStringForPcAndEx(ItemSync item, string error_string, string type)
        {
            // Builds one message across items. The first call gives "Please fill " + type + " for
            // " + the item name; later calls append ", " and the next name. The caller adds the
            // final ".".
            return error_string + ((string.IsNullOrWhiteSpace(error_string)) ? "Please fill " + type + " for " : ", ") + Functions.GenerateItemName(item.item_name, item.unit, item.color, item.size);
        }

        public static async Task<bool> IsValidDetailProductCodesAndExpire(SaleVoucherSync saleVoucher)
        {
            // Proforma vouchers, orders and vouchers without lines skip the check. Inside, foc
            // lines, lines without a known item, and items tracked by neither serial nor expiry
            // are passed over. A serial item is checked only for product codes, even when it also
            // tracks expiry.
            if (!saleVoucher.is_remainingstock && saleVoucher.sale_vouchers_details != null && saleVoucher.sale_vouchers_details.Length >= 1 && saleVoucher.invtype != "o")
            {
                var item_dict = await DataManager.GetItemDictionary();
                string pcodeError = "", eDateError = "";

                foreach (var d in saleVoucher.sale_vouchers_details)
                {
                    if (d.foc) continue;

                    if (!d.itemid.HasValue)
                        continue;

                    if (!item_dict.ContainsKey(d.itemid.Value))
                        continue;

                    var item = item_dict[d.itemid.Value];

                    if (item == null)
                        continue;

                    if (!item.serial && !item.expire)
                        continue;

                    if (item.serial)
                    {
                        if (!IsValidProductCode(d.sale_vouchers_detail_product_codess, d.qty))
                        {
                            pcodeError = SaleManager.GenerateErrorStringForPcAndEx(item, pcodeError, "product code");
                        }
                    }
                    else if (item.expire)
                    {
                        if (!IsValidExpiryDate(d.sale_vouchers_detail_expires, d.qty))
                        {
                            eDateError = SaleManager.GenerateErrorStringForPcAndEx(item, eDateError, "expire date");
                        }
                    }
                }

                // Product code problems are reported first and stop the save; expiry problems show
                // only once the codes are in order.
                if (!string.IsNullOrWhiteSpace(pcodeError))
                {
                    await AlertDialog.ShowWarningDialog(pcodeError + ".");
                    return false;
                }
                if (!string.IsNullOrWhiteSpace(eDateError))
                {
                    await AlertDialog.ShowWarningDialog(eDateError + ".");
                    return false;
                }
            }

            return true;
        }

        public static async Task<bool> IsValidSaleVoucherCredit(SaleVoucherSync saleVoucher)
        {
            try
            {
                // Vouchers without a customer, or with nothing left unpaid, pass. Otherwise a
                // blacklisted customer blocks every type, and for "s" and "t" the customer must
                // allow credit. AtSdc then skips the count, amount and overdue checks below. Any
                // exception shows a dialog and fails the check.
                if (saleVoucher.sale_customer == null)
                    return true;

                if (saleVoucher.total_balance > 0)
                {

                    if (saleVoucher.sale_customer.is_black)
                    {
                        await AlertDialog.ShowWarningDialog(saleVoucher.sale_customer.name + " is in black list.");
                        return false;
                    }
                    if (saleVoucher.invtype == "s" || saleVoucher.invtype == "t")
                    {
                        if (!saleVoucher.sale_customer.allowcredit)
                        {
                            await AlertDialog.ShowWarningDialog("Doesn't allow to create credit invoice with " + saleVoucher.sale_customer?.name + ".");
                            return false;
                        }
                    }

                    if (saleVoucher.invtype == "s" || saleVoucher.invtype == "t")
                    {
                        if (saleVoucher.sale_customer != null && saleVoucher.sale_customer.allowcredit)
                        {
                            if (Options.options.AtSdc) return true;

                            var serverCustomerBalance = new Models.SaleCustomerBalance();
                            // The balance stored on the voucher is used when present; otherwise it
                            // is loaded by customer id through DataAccess.
                            if (saleVoucher.sale_customer_balance == null)
                            {
                                serverCustomerBalance = await DataAccess.SaleCustomerBalance.GetAsync(saleVoucher.customerid.Value);
                            }
                            else
                            {
                                serverCustomerBalance = saleVoucher.sale_customer_balance;
                            }

                            decimal localCredit_voucher_count = await DataAccess.SaleVoucher.GetCreditVoucherCountByCustomerBranch(saleVoucher.customerid, saleVoucher.branchid);

                            // The count check adds the server's credit vouchers to the local ones
                            // and trips only when the sum is strictly above a positive limit.
                            // Example: limit 3, with server 2 + local 2 = 4, is blocked; a sum of
                            // 3 would pass. A limit of 0 turns the check off.
                            decimal required_credit_voucher_count = (serverCustomerBalance?.credit_voucher_count ?? 0) + localCredit_voucher_count;

                            if (saleVoucher.sale_customer.creditlimit_invoicecount > 0 && required_credit_voucher_count > saleVoucher.sale_customer.creditlimit_invoicecount)
                            {
                                await AlertDialog.ShowWarningDialog("Credit limit invoice count of " + saleVoucher.sale_customer.name + " is overdue. Invoice could not create.");
                                return false;
                            }

                            if (saleVoucher.sale_customer.creditlimit_amount > 0)
                            {
                                decimal localCredit_amount = await DataAccess.SaleVoucher.GetCreditVoucherBalanceByCustomerBranch(saleVoucher.customerid, saleVoucher.branchid);

                                // The amount check includes this voucher's unpaid balance: server
                                // 500 + local 200 + this 400 = 1100 against a limit of 1000 is
                                // blocked. A limit of 0 turns the check off.
                                decimal total_credit_amount = (serverCustomerBalance?.credit_amount ?? 0) + localCredit_amount + saleVoucher.total_balance;

                                if (total_credit_amount > saleVoucher.sale_customer.creditlimit_amount)
                                {
                                    await AlertDialog.ShowWarningDialog("Credit limit amount of " + saleVoucher.sale_customer.name + " is overdue. Invoice could not create.");
                                    return false;
                                }
                            }

                            // Overdue vouchers are gathered from the local store and, when the
                            // server responds, from the server as well.
                            List<SaleVoucherSync> local_CreditVouchers = await DataAccess.SaleVoucher.GetCreditVoucherByCustomerBranch(saleVoucher.customerid, saleVoucher.branchid);
                            List<SaleVoucherSync> server_CreditVouchers = new List<SaleVoucherSync>();

                            if (await Functions.IsConnectedWithServer())
                            {
                                var temp_server_CreditVouchers = await APIAccess.sale_voucher.GetCreditVouchersOfCustomer(saleVoucher.customerid.Value, saleVoucher.branchid);
                                server_CreditVouchers = temp_server_CreditVouchers?.ToDerived<sale_voucher, SaleVoucherSync>();
                            }

                            var actualDateTime = await Functions.GetDateTime();

                            // A credit "s" voucher is overdue once its due date is before now. A
                            // null duedate makes TotalDays null, so the test is false.
                            List<SaleVoucherSync> overDueCreditVouchers = local_CreditVouchers.FindAll(cv => cv.invtype == "s" && (actualDateTime - cv.duedate)?.TotalDays > 0);

                            List<SaleVoucherSync> serverOverDueCreditVouchers = server_CreditVouchers.FindAll(cv => cv.invtype == "s" && (actualDateTime - cv.duedate)?.TotalDays > 0);

                            if (overDueCreditVouchers.Count > 0 || serverOverDueCreditVouchers.Count > 0)
                            {
                                await AlertDialog.ShowWarningDialog(saleVoucher.sale_customer?.name + "'s credit invoices are overdue.");
                                return false;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }

            return true;
        }

        public static async Task<bool> IsValidExchangeReturnVoucher(SaleVoucherSync saleVoucher)
        {
            // Returns flagged is_ichange must carry no cash receive rows; the cash receive array
            // must not be null.
            if (saleVoucher.invtype == "r" && saleVoucher.is_ichange)
            {
                if (saleVoucher.sale_vouchers_cashreceives.Length > 0)
                {
                    await AlertDialog.ShowWarningDialog("It should not include payment for exchange sale return.");
                    return false;
                }
            }

            return true;
        }

        public static async Task<bool> IsValidToSaveVoucher(SaleVoucherSync saleVoucher)
        {
            // Blocks only when there are no detail lines and the line total is also zero.
            if (saleVoucher.sale_vouchers_details.Length == 0 && saleVoucher.total_lineamount == 0)
            {
                await AlertDialog.ShowWarningDialog("Please select at least one item to save.");
                return false;
            }

            return true;
        }

        public static async Task<bool> IsValidToPrint(SaleVoucherSync saleVoucher)
        {
            try
            {
                // The limit applies only when the user level sets a positive sale_printcount: a
                // limit of 2 with printed_count 2 is blocked. Zero, or no user level, means no
                // limit.
                if (Variables.CurrentUser.userLevel != null && Variables.CurrentUser.userLevel.sale_printcount > 0)
                {
                    if (Variables.CurrentUser.userLevel.sale_printcount <= saleVoucher.printed_count)
                    {
                        await AlertDialog.ShowWarningDialog("Maximum print count limit reached.");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }

            return true;
        }

        public static async Task<bool?> IsValidToConvertTempToSale(SaleVoucherSync saleVoucher)
        {
            // Three outcomes: true lets the conversion go on, false means the user declined, and
            // null means the overdue temp voucher was deleted. Only "t" vouchers dated at or
            // before now are judged, and one older than temp_validity_day days needs confirmation.
            DateTime actualDateTime = await Functions.GetDateTime();

            if (saleVoucher.invtype == "t" && saleVoucher.invdate <= actualDateTime)
            {
                if ((actualDateTime - saleVoucher.invdate).TotalDays > Model.variables.temp_validity_day)
                {
                    await AlertDialog.ShowWarningDialog(AppResources.OverdueTempInvoiceWarning);

                    if (!await AlertDialog.ShowConfirmationDialog(AppResources.OverdueTempInvoiceConfirmation))
                    {
                        return false;
                    }

                    // The voucher is deleted only if it is stored locally, and the sale voucher
                    // list is flagged to reload.
                    if (await DataAccess.SaleVoucher.GetAsync(saleVoucher.voucherid) != null)
                    {
                        await DataAccess.SaleVoucher.DeleteAsync(saleVoucher.voucherid);

                        ShouldRefresh.IsShouldRefreshDataInSaleVoucherList = true;
                    }
                    return null;
                }
            }

            return true;
        }

        public static async Task<bool> DoProcessWithoutInternetAccess(SaleVoucherSync saleVoucher)
        {
            // Stamps the user and marks the voucher dirty. Totals are then recomputed with the
            // voucher currency's decimals (0 when the currency is unknown) before validating,
            // because the save and credit checks read total_lineamount and total_balance. These
            // changes stay on the object even when a check fails.
            saleVoucher.userid = Variables.CurrentUser.userid;
            if (!saleVoucher.dirty)
                saleVoucher.dirty = true;

            var currency = await ObjectDataManager.GetCurrency(saleVoucher.currid);
            CalculateVoucher(saleVoucher, currency?.dec_place ?? 0);

            // The checks run in sequence: the first failing one shows its dialog and stops the
            // rest.
            if (!await IsValidToSaveVoucher(saleVoucher)) return false;
            if (!await IsValidSaleVoucherCredit(saleVoucher)) return false;
            if (!await IsValidDetailProductCodesAndExpire(saleVoucher)) return false;
            if (!await IsValidExchangeReturnVoucher(saleVoucher)) return false;

            // A temp voucher saved through this path becomes a sale.
            if (saleVoucher.invtype == "t")
                saleVoucher.invtype = "s";

            if (saleVoucher.invtype == "s" || saleVoucher.invtype == "r")
            {
                // A due date is set only on new vouchers of credit customers: the invoice date at
                // midnight plus creditlimit_day days, or cleared when that is 0. Vouchers already
                // from the server keep theirs.
                if (!saleVoucher.is_serverdata && saleVoucher.sale_customer != null && saleVoucher.sale_customer.allowcredit)
                {
                    if (saleVoucher.sale_customer.creditlimit_day > 0)
                        saleVoucher.duedate = saleVoucher.invdate.Date.AddDays(saleVoucher.sale_customer.creditlimit_day);
                    else
                        saleVoucher.duedate = null;
                }
            }

            if (!saleVoucher.is_serverdata)
            {
                // create_by takes the lowercase text of the user's rowid, and only on vouchers not
                // yet on the server.
                saleVoucher.create_by = Variables.CurrentUser.rowid.ToString().ToLower();
            }

            return true;
        }

        public static async Task<bool> DoProcessWithInternetAccess(SaleVoucherSync saleVoucher)
        {
            try
            {
                // With cloud storage, a locally saved PDF is uploaded under the voucher id, and
                // its URL plus the blob query string is stored. An attachment replaces the
                // previous blob: the old URL is deleted and the new file is uploaded under a fresh
                // GUID name. The local copy is removed only after an upload URL comes back.
                if (Variables.IsCloudStorageUse)
                {
                    //Pdf
                    if (!string.IsNullOrWhiteSpace(saleVoucher.offline_url_v_pdf))
                    {
                        var pdfstream = Functions.GetFileStreamFromLocalByPath(saleVoucher.offline_url_v_pdf);

                        if (pdfstream != null)
                        {
                            string pdfurl = await Functions.UploadToBlob(pdfstream, Variables.AppId, AzureBlobHelper.BlobStorage.MediaType.pdf, "v", saleVoucher.voucherid.ToString() + ".pdf");

                            if (!string.IsNullOrWhiteSpace(pdfurl))
                            {
                                saleVoucher.url_v_pdf = pdfurl + Variables.BlobQueryString;
                            }
                        }
                    }
                    //Attachment
                    var attachStream = Functions.GetAttachmentFromLocal(saleVoucher.voucherid.ToString(), "attach_" + saleVoucher.voucherid.ToString() + ".jpeg");
                    if (attachStream != null)
                    {
                        if (!string.IsNullOrWhiteSpace(saleVoucher.url_attach))
                            await AzureBlobHelper.BlobStorage.DeleteFileAsync(saleVoucher.url_attach);

                        saleVoucher.url_attach = await Functions.UploadToBlob(attachStream, Variables.AppId, AzureBlobHelper.BlobStorage.MediaType.photo, "i", Guid.NewGuid().ToString() + ".jpeg");

                        if (!string.IsNullOrWhiteSpace(saleVoucher.url_attach))
                            Functions.DeleteAttachmentFromLocal(saleVoucher.voucherid.ToString(), "attach_" + saleVoucher.voucherid.ToString() + ".jpeg");
                    }
                }

                // New vouchers get a reference id made from the type prefix and the counter id;
                // server vouchers keep theirs. Any exception shows a dialog and stops the save.
                if (!saleVoucher.is_serverdata)
                {
                    string newRefId = SaleManager.GetVoucherPrefixByType(saleVoucher.invtype, saleVoucher.is_remainingstock) + Variables.CounterId;
                    saleVoucher.voucher_ref_id = APIAccess.Shared.Helper.GenerateNewStringId(newRefId, "sale_voucher", "voucher_ref_id");
                }

                return true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
        }

        public static async Task SuccessVoucherSave(SaleVoucherSync saleVoucher)
        {
            try
            {
                // After a server save, the server's dirtyat and voucher_ref_id replace the local
                // values, so the next save sends what the server holds; the voucher is then marked
                // clean and server data. Failures only show a dialog, and callers still go on as
                // if the save had finished.
                var lastCheckVoucher_DirtyAt = APIAccess.sale_voucher.GetDirtyAt(saleVoucher.voucherid);

                if (lastCheckVoucher_DirtyAt != null)
                    saleVoucher.dirtyat = lastCheckVoucher_DirtyAt.Value;

                var lastCheckVoucherRefId = await APIAccess.sale_voucher.GetVoucherRefIDAsync(saleVoucher.voucherid);

                if (!string.IsNullOrWhiteSpace(lastCheckVoucherRefId))
                    saleVoucher.voucher_ref_id = lastCheckVoucherRefId;

                saleVoucher.dirty = false;
                saleVoucher.is_serverdata = true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        public static async Task ConflictVoucherSave()
        {
            // Tells the user the data is stale and sets Variables.IsConflictVoucher for other code
            // to read.
            await AlertDialog.ShowInformationDialog("Current invoice data is not updated.", AppResources.UpdateInvoice);
            Variables.IsConflictVoucher = true;
        }

        public static void SetVoucherIds(SaleVoucherSync saleVoucher)
        {
            // Copies the voucher id onto every detail, and the voucher id and detail number onto
            // each detail's expiry rows, so they stay linked when stored. Product code rows are
            // not touched here. Each detail's expiry array must not be null.
            foreach (var detail in saleVoucher.sale_vouchers_details)
            {
                detail.voucherid = saleVoucher.voucherid;

                foreach (var dexpires in detail.sale_vouchers_detail_expires)
                {
                    dexpires.voucherid = detail.voucherid;
                    dexpires.detailno = detail.detailno;
                }
            }
        }

        public static async Task<bool> SaveVoucher(SaleVoucherSync saleVoucher)
        {
            // A null voucher fails at once. Otherwise the flow is: link ids, run offline
            // preparation and validation, then save to the server when it answers, or to the local
            // store when it does not.
            if (saleVoucher == null)
                return false;

            try
            {
                // The wait sits inside the try, so the finally releases the semaphore on every
                // return below.
                await Variables.semaphore.WaitAsync();

                SetVoucherIds(saleVoucher);

                if (!await SaleManager.DoProcessWithoutInternetAccess(saleVoucher)) return false;

                // The local copy is looked up before the server call to know whether a leftover
                // offline copy has to be removed afterwards.
                var resultVoucher = await DataAccess.SaleVoucher.GetAsync(saleVoucher.voucherid);

                // A DateTime from the server means it is reachable; otherwise the voucher goes to
                // the local store.
                if (await Functions.CheckNetworkAvailableByServerDateTime() is DateTime actualDateTime)
                {
                    // A device clock too far from the server's time stops the save.
                    if (!await Functions.CheckDiffOfServerAndDeviceDateTime(actualDateTime))
                        return false;

                    if (!await SaleManager.DoProcessWithInternetAccess(saleVoucher))
                        return false;

                    // The server reports a positive result on success, -2 on an edit conflict, and
                    // anything else on failure.
                    int i = await APIAccess.sale_voucher.SaveFromDesktop(saleVoucher);

                    if (i > 0)
                    {
                        await SaleManager.SuccessVoucherSave(saleVoucher);

                        // Once the server holds the voucher, the offline copy is deleted so it is
                        // not synced again.
                        if (resultVoucher != null)
                            await DataAccess.SaleVoucher.DeleteAsync(saleVoucher.voucherid);
                    }
                    else
                    {
                        if (i == -2)
                        {
                            await SaleManager.ConflictVoucherSave();

                            // On a conflict the local copy is dropped too, and the save reports
                            // false.
                            if (resultVoucher != null)
                                await DataAccess.SaleVoucher.DeleteAsync(saleVoucher.voucherid);
                        }
                        else
                        {
                            DependencyService.Get<IToast>().LongAlert(AppResources.SaveUnsuccess);
                        }

                        return false;
                    }
                }
                else
                {
                    // Offline, the dirty voucher is inserted or updated locally for a later sync.
                    if (resultVoucher == null)
                        await DataAccess.SaleVoucher.InsertAsync(saleVoucher);
                    else
                        await DataAccess.SaleVoucher.UpdateAsync(saleVoucher);
                }


                // Any temp copy of the voucher is removed after a successful save, online or
                // offline.
                await DataAccess.SaleVoucher.DeleteTempVoucherAsync(saleVoucher.voucherid);

                ShouldRefresh.IsShouldRefreshDataInSaleVoucherList = true;

                DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);

                return true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
            finally
            {
                Variables.semaphore.Release();
            }
        }

        public static async Task<bool> SaveTempVoucher(SaleVoucherSync saleVoucher, bool isConvertToSaleVoucher = false)
        {
            // Saves only to the local store as a "t" voucher. With isConvertToSaleVoucher set, the
            // product-code and expiry check is skipped and create_by is stamped again even on
            // server vouchers.
            if (saleVoucher == null)
                return false;

            try
            {
                SetVoucherIds(saleVoucher);

                if (!saleVoucher.dirty)
                    saleVoucher.dirty = true;
                saleVoucher.userid = Variables.CurrentUser.userid;

                // The semaphore is taken after stamping, and the finally releases it on every
                // exit.
                await Variables.semaphore.WaitAsync();

                var currency = await ObjectDataManager.GetCurrency(saleVoucher.currid);
                CalculateVoucher(saleVoucher, currency?.dec_place ?? 0);
                if (!isConvertToSaleVoucher && !await IsValidDetailProductCodesAndExpire(saleVoucher)) return false;

                // The voucher type is forced to "t" here; DoProcessWithoutInternetAccess turns it
                // back into "s" on a real save.
                saleVoucher.invtype = "t";

                if (!saleVoucher.is_serverdata && saleVoucher.sale_customer != null && saleVoucher.sale_customer.allowcredit)
                {
                    if (saleVoucher.sale_customer.creditlimit_day > 0)
                        saleVoucher.duedate = saleVoucher.invdate.Date.AddDays(saleVoucher.sale_customer.creditlimit_day);
                    else
                        saleVoucher.duedate = null;
                }

                if (!saleVoucher.is_serverdata || isConvertToSaleVoucher)
                {
                    saleVoucher.create_by = Variables.CurrentUser.rowid.ToString().ToLower();
                }

                if (await DataAccess.SaleVoucher.GetAsync(saleVoucher.voucherid) != null)
                    await DataAccess.SaleVoucher.UpdateAsync(saleVoucher);
                else
                    await DataAccess.SaleVoucher.InsertAsync(saleVoucher);

                ShouldRefresh.IsShouldRefreshDataInSaleVoucherList = true;

                DependencyService.Get<IToast>().LongAlert(AppResources.TempSaveSuccess);

                return true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
            finally
            {
                Variables.semaphore.Release();
            }
        }

        public static async Task<bool> SaveOffsetReturnVoucher(SaleVoucherSync saleVoucher, SaleCashReceive saleCashReceive, List<SaleVoucherCashReceive> saleVoucherCashReceiveList)
        {
            // Saves a return voucher and the cash receive that offsets it in one server call.
            // There is no offline fallback, so an unreachable server ends in the error dialog. The
            // semaphore and loading dialog are taken before the try, and the finally undoes both.
            await Variables.semaphore.WaitAsync();

            await AlertDialog.ShowLoading(AppResources.Loading);

            try
            {
                SetVoucherIds(saleVoucher);

                if (!await SaleManager.DoProcessWithoutInternetAccess(saleVoucher)) return false;

                if (!await SaleManager.DoProcessWithInternetAccess(saleVoucher))
                    return false;

                Functions.SetCreditPaymentRequireData(saleCashReceive);

                // The cash receive gets its own reference id with the "CR" prefix and the counter
                // id.
                string newRefId = "CR" + Variables.CounterId;
                saleCashReceive.cash_receive_ref_id = APIAccess.Shared.Helper.GenerateNewStringId(newRefId, "sale_cash_receive", "cash_receive_ref_id");

                // voucher_payments are made distinct by voucherid, so only the first allocation
                // for each voucher is sent.
                var post_sale_voucher_payment = new post_sale_voucher_payment
                {
                    payment = new PostSalePayment
                    {
                        payments = new SaleCashReceive[] { saleCashReceive },
                        voucher_payments = saleVoucherCashReceiveList.DistinctBy(d => d.voucherid).ToArray()
                    },
                    voucher = saleVoucher
                };

                var resultVoucher = await DataAccess.SaleVoucher.GetAsync(saleVoucher.voucherid);

                var result = await APIAccess.sale_cash_receive.SaveVoucherAndPayment(post_sale_voucher_payment);

                if (result > 0)
                {
                    await SaleManager.SuccessVoucherSave(saleVoucher);

                    if (resultVoucher != null)
                        await DataAccess.SaleVoucher.DeleteAsync(saleVoucher.voucherid);

                    DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);

                    return true;
                }
                else
                {
                    // A conflict is reported as true here after the user is told, so
                    // SignAndPrintOffsetReturnVoucher goes on to sign and print.
                    if (result == -2)
                    {
                        await SaleManager.ConflictVoucherSave();

                        if (resultVoucher != null)
                            await DataAccess.SaleVoucher.DeleteAsync(saleVoucher.voucherid);

                        return true;
                    }
                    else
                    {
                        DependencyService.Get<IToast>().LongAlert(AppResources.SaveUnsuccess);

                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
            finally
            {
                await AlertDialog.HideLoading();

                Variables.semaphore.Release();
            }
        }

        public static async Task<bool> SignAndPrint(SaleVoucherSync saleVoucher, bool isShowSalePersonSign, bool isShowCustomerSign)
        {
            // The print limit is checked before saving, so nothing is saved when printing would be
            // refused. Saving, signing and printing follow, and the first failure stops the chain.
            try
            {
                if (!await IsValidToPrint(saleVoucher))
                    return false;

                if (!await SaveVoucher(saleVoucher))
                    return false;

                if (!await Sign(saleVoucher.voucherid, isShowSalePersonSign, isShowCustomerSign))
                    return false;

                if (!await Print(saleVoucher))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToast>().LongAlert(ex.Message);
                return false;
            }
        }

        public static async Task<bool> SignAndPrintOffsetReturnVoucher(SaleVoucherSync saleVoucher, SaleCashReceive saleCashReceive, List<SaleVoucherCashReceive> saleVoucherCashReceiveList)
        {
            try
            {
                // Same chain as SignAndPrint, but the voucher is saved together with its
                // offsetting payment, and the signature choices come from MsSps and MsCs.
                if (!await IsValidToPrint(saleVoucher))
                    return false;

                if (!await SaveOffsetReturnVoucher(saleVoucher, saleCashReceive, saleVoucherCashReceiveList))
                    return false;

                if (!await Sign(saleVoucher.voucherid, Options.options.MsSps, Options.options.MsCs))
                    return false;

                if (!await Print(saleVoucher))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToast>().LongAlert(ex.Message);
                return false;
            }
        }

        public static async Task<bool> Print(SaleVoucherSync saleVoucher, string printImagePath = null)
        {
            // The printer option is checked before the loading dialog opens. After a successful
            // print, printed_count goes up. A locked voucher only has its PDF URL updated; an
            // unlocked one becomes locked by printing, then its PDF is uploaded and the whole
            // voucher saved to the server or locally. The method returns true once printing
            // succeeded, whatever the save outcome.
            if (!await Functions.CheckPrinterOption())
                return false;

            try
            {
                await AlertDialog.ShowLoading("Printing...");

                if (await DoPrintProcess(saleVoucher, printImagePath))
                {
                    saleVoucher.printed_count++;

                    //If voucher already locked
                    if (saleVoucher.@lock)
                    {
                        AlertDialog.UpadateLoadingText("Uploading print url...");

                        await UpdatePDFUrlInVoucherLockState(saleVoucher);
                    }
                    //If voucher not locked
                    else
                    {
                        //for upload url
                        saleVoucher.@lock = true;

                        //Upload url for voucher
                        AlertDialog.UpadateLoadingText("Uploading print url...");

                        await UploadUrlForVoucherPDF(saleVoucher);

                        //Save
                        AlertDialog.UpadateLoadingText("Saving voucher...");

                        if (await Functions.IsConnectedWithServer())
                        {
                            // A failed server save is not reported here; dirtyat is refreshed only
                            // on success.
                            if (await APIAccess.sale_voucher.SaveFromDesktop(saleVoucher) > 0)
                            {
                                var serverdata_voucher_DirtyAt = APIAccess.sale_voucher.GetDirtyAt(saleVoucher.voucherid);

                                if (serverdata_voucher_DirtyAt != null)
                                    saleVoucher.dirtyat = serverdata_voucher_DirtyAt.Value;
                            }
                        }
                        else
                        {
                            if (await DataAccess.SaleVoucher.GetAsync(saleVoucher.voucherid) == null)
                                await DataAccess.SaleVoucher.InsertAsync(saleVoucher);
                            else
                                await DataAccess.SaleVoucher.UpdateAsync(saleVoucher);
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Xamarin.Forms.DependencyService.Get<IToast>().LongAlert(ex.Message);
                return false;
            }
            finally
            {
                await AlertDialog.HideLoading();
            }
        }

        public static async Task<bool> Sign(Guid voucherid, bool isShowSalePersonSign, bool isShowCustomerSign)
        {
            // Without cloud storage no signature is asked for. A popup collects the sale person's
            // signature (voucherid.png) and the customer's (cus_voucherid.png), each as requested;
            // with neither requested the method returns true at once. The result comes from tcs,
            // which completes only when the popup raises SignAction, so the call waits until then.
            var tcs = new TaskCompletionSource<bool>();

            if (!Variables.IsCloudStorageUse)
                return true;

            var signatures = new List<Signature>();

            if (isShowSalePersonSign)
                signatures.Add(new Signature { filename = voucherid.ToString() + ".png", title = AppResources.SalePersonSign, IsOnlyShowSignImage = false });

            if (isShowCustomerSign)
                signatures.Add(new Signature { filename = "cus_" + voucherid.ToString() + ".png", title = AppResources.CustomerSign, IsOnlyShowSignImage = false });

            if (signatures.Count < 1)
                return true;

            var page = new Controls.PopupSignaturePad(signatures);

            // The completion handler is attached when the popup appears and cleared when it
            // disappears.
            page.Appearing += (sd, er) =>
            {
                page.SignAction += () => tcs.TrySetResult(true);
            };

            page.Disappearing += (sd, er) =>
            {
                page.SignAction = null;
            };

            await PopupNavigation.Instance.PushAsync(page, false);

            return await tcs.Task;
        }

        private static async Task<bool> DoPrintProcess(SaleVoucherSync saleVoucher, string printImagePath = null)
        {
            try
            {
                // previous_balance feeds the print image generated below; a caller-supplied image
                // path skips generation. copy_count copies are printed, and the print counts as
                // successful if any one of them succeeds: three copies returning false, true,
                // false count as success. A copy_count of 0 prints nothing and reports failure.
                decimal previous_balance = await SaleManager.GetVoucherPreviousBalance(saleVoucher);

                string path = printImagePath ?? await PdfHelper.InitPrintImage(saleVoucher, previous_balance);

                if (string.IsNullOrWhiteSpace(path))
                    return false;

                bool printSuccess = false;
                for (int i = 0; i < Variables.PrinterSettings.copy_count; i++)
                {
                    bool print = await Functions.Print(path);
                    printSuccess |= print;
                }

                if (!printSuccess)
                {
                    Functions.ShowToastForAndroidNotPrint(AppResources.NotPrintVoucher);
                    return false;
                }

                return true;
            }
            catch
            {
                Xamarin.Forms.DependencyService.Get<IToast>().LongAlert(AppResources.NotPrintVoucher);
                return false;
            }
        }

        private static async Task UpdatePDFUrlInVoucherLockState(SaleVoucherSync saleVoucher)
        {
            try
            {
                // Only the PDF URL is sent for a locked voucher while online; offline, the whole
                // voucher is upserted locally. Errors show a dialog and are not passed on.
                await UploadUrlForVoucherPDF(saleVoucher);

                if (await Functions.IsConnectedWithServer())
                {
                    if (await APIAccess.sale_voucher.UpdateUrlPdf(saleVoucher) > 0)
                    {
                        var serverdata_voucher_DirtyAt = APIAccess.sale_voucher.GetDirtyAt(saleVoucher.voucherid);

                        if (serverdata_voucher_DirtyAt != null)
                            saleVoucher.dirtyat = serverdata_voucher_DirtyAt.Value;

                        DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);
                    }
                    else
                        DependencyService.Get<IToast>().LongAlert(AppResources.SaveUnsuccess);

                }
                else
                {
                    if (await DataAccess.SaleVoucher.GetAsync(saleVoucher.voucherid) == null)
                        await DataAccess.SaleVoucher.InsertAsync(saleVoucher);
                    else
                        await DataAccess.SaleVoucher.UpdateAsync(saleVoucher);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        private static async Task UploadUrlForVoucherPDF(SaleVoucherSync saleVoucher)
        {
            // The local PDF path is always recorded. With cloud storage, the file named after the
            // voucher id is uploaded, and url_v_pdf is set only when an upload URL comes back.
            string pdfname = saleVoucher.voucherid.ToString() + ".pdf";
            saleVoucher.offline_url_v_pdf = Functions.GetFilePathFromLocal(pdfname);

            if (Variables.IsCloudStorageUse)
            {
                var file = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(pdfname), pdfname);
                if (file != null)
                {
                    string url = await Functions.UploadToBlob(file, Variables.AppId, AzureBlobHelper.BlobStorage.MediaType.pdf, "v", pdfname);
                    if (!string.IsNullOrWhiteSpace(url))
                    {
                        saleVoucher.url_v_pdf = url + Variables.BlobQueryString;
                    }
                }
            }
        }

        public static async Task<bool> LockUnlockVoucher(SaleVoucherSync saleVoucher, bool isVoucherDataChange)
        {
            // When other voucher data changed, a full SaveVoucher runs instead. SaveVoucher waits
            // on the same semaphore, so every call to it here happens without holding the
            // semaphore.
            if (saleVoucher == null)
                return false;

            try
            {
                if (isVoucherDataChange)
                {
                    return await SaveVoucher(saleVoucher);
                }

                saleVoucher.userid = Variables.CurrentUser.userid;
                if (!saleVoucher.dirty)
                    saleVoucher.dirty = true;

                var resultVoucher = await DataAccess.SaleVoucher.GetAsync(saleVoucher.voucherid);

                if (await Functions.CheckNetworkAvailableByServerDateTime() is DateTime actualDateTime)
                {
                    if (!await Functions.CheckDiffOfServerAndDeviceDateTime(actualDateTime))
                        return false;

                    // For server vouchers only the lock flag is sent, together with dirtyat. A -2
                    // result is handled as a conflict, and the semaphore taken just below is
                    // released in each outcome before returning.
                    if (saleVoucher.is_serverdata)
                    {
                        await Variables.semaphore.WaitAsync();

                        var i = await APIAccess.sale_voucher.UpdateLock(saleVoucher.voucherid, saleVoucher.@lock, saleVoucher.dirtyat);

                        if (i > 0)
                        {
                            await SaleManager.SuccessVoucherSave(saleVoucher);

                            if (resultVoucher != null)
                                await DataAccess.SaleVoucher.DeleteAsync(saleVoucher.voucherid);

                            Variables.semaphore.Release();
                        }
                        else
                        {
                            if (i == -2)
                            {
                                await SaleManager.ConflictVoucherSave();

                                if (resultVoucher != null)
                                    await DataAccess.SaleVoucher.DeleteAsync(saleVoucher.voucherid);

                                Variables.semaphore.Release();
                            }
                            else
                            {
                                DependencyService.Get<IToast>().LongAlert(AppResources.SaveUnsuccess);
                                Variables.semaphore.Release();
                            }

                            return false;
                        }
                    }
                    else
                    {
                        return await SaveVoucher(saleVoucher);
                    }
                }
                else
                {
                    // Offline with a local copy, only the lock state is updated in the local
                    // store.
                    if (resultVoucher == null)
                        return await SaveVoucher(saleVoucher);
                    else
                        await DataAccess.SaleVoucher.LockUnlockAsync(saleVoucher);
                }

                ShouldRefresh.IsShouldRefreshDataInSaleVoucherList = true;

                DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);

                return true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
        }

        public static bool IsAccessSVPermission(string invtype, DateTime? date, PermissionStatus status)
        {
            // Temp vouchers need no permission; other types check the menu permission for their
            // type against the given status and date.
            if (invtype == "t")
                return true;

            return Functions.IsAccessPermission(GetVoucherPermissionIdByType(invtype), status, date);
        }

        public static async Task<sale_voucher_detail[]> ConvertModelToMobileVoucherDetail(sale_voucher_detail[] model_SaleVoucher_Details, bool IsOrderConfirm = false)
        {
            // Each model detail is copied into a new SaleVoucherDetail. The item is attached from
            // cached dictionaries, and through the line's price type so are the currency's id,
            // decimals and rate. A null input gives an empty array. When the price type is known
            // but its currency is not, these fields come from a fresh Currency object rather than
            // staying as copied.
            sale_voucher_detail[] mobile_SaleVoucherDetails = new sale_voucher_detail[0];

            if (model_SaleVoucher_Details == null)
                return mobile_SaleVoucherDetails;

            var item_dict = await DataManager.GetItemDictionary();

            var pricetype_dict = await DataManager.GetPriceTypeDictionary();

            var currency_dict = await DataManager.GetCurrencyDictionary();

            foreach (var detail in model_SaleVoucher_Details)
            {
                var mobile_detail = new SaleVoucherDetail();
                var voucher_currency = new Currency();
                functions.CopyObject(detail, mobile_detail);

                if (mobile_detail.itemid != null)
                {
                    if (item_dict.ContainsKey(mobile_detail.itemid.Value))
                        mobile_detail.item = item_dict[mobile_detail.itemid.Value];
                }

                if (mobile_detail.priceid != null)
                {

                    if (pricetype_dict.ContainsKey(mobile_detail.priceid.Value))
                    {
                        PriceType itype = pricetype_dict[mobile_detail.priceid.Value];

                        if (itype?.currid != null)
                        {
                            if (currency_dict.ContainsKey(itype.currid))
                                voucher_currency = currency_dict[itype.currid];
                        }

                        mobile_detail.currid = voucher_currency?.currid;
                        mobile_detail.dec_place = voucher_currency?.dec_place ?? 0;
                        mobile_detail.rate = voucher_currency?.rate ?? 1;
                    }
                }

                // When confirming an order, the ordered quantity is kept in order_qty and
                // available_qty starts at 0.
                if (IsOrderConfirm)
                {
                    mobile_detail.order_qty = mobile_detail.qty;
                    mobile_detail.available_qty = 0;
                }

                mobile_SaleVoucherDetails = mobile_SaleVoucherDetails.Add(mobile_detail);
            }

            return mobile_SaleVoucherDetails;
        }

        public static async Task CalculateExpireDatesOnFocItem(SaleVoucherSync saleVoucher, Dictionary<Guid, ItemSync> item_dict)
        {
            // Only foc lines have their expiry rows recalculated here.
            foreach (var detail in saleVoucher.sale_vouchers_details)
            {
                if (detail != null && detail.foc)
                {
                    await CalculateExpireDates(saleVoucher, detail, item_dict);
                }
            }
        }

        public static async Task CalculateExpireDates(SaleVoucherSync saleVoucher, sale_voucher_detail detail, Dictionary<Guid, ItemSync> item_dict)
        {
            if (detail != null)
            {
                if (detail.itemid != null)
                {
                    ItemSync item = null;
                    if (item_dict.ContainsKey(detail.itemid.Value))
                        item = item_dict[detail.itemid.Value];

                    // Runs only for items that track expiry. Non-foc lines are always reallocated;
                    // foc lines only when their expiry rows no longer add up to the line qty. The
                    // server's expiry balances for the item and warehouse are reduced by what
                    // other lines of the same item in this voucher already use. qty is then taken
                    // batch by batch in the order the server returned them.
                    if (item != null && item.expire)
                    {
                        if (detail.sale_vouchers_detail_expires.Sum(ditemexp => ditemexp.qty) != detail.qty && detail.foc || !detail.foc)
                        {
                            decimal _qty = detail.qty;
                            var exps = new List<sale_voucher_detail_expire>();

                            var server_iebs = await APIAccess.report.Get_Item_Expire_By_Item_Warehouse(detail.itemid.Value, detail.warehouseid, DateTime.Now);
                            var used_valnotec = new List<Model.report.item_expire_balance>();

                            // Only detail lines with an empty voucherid that already have expiry
                            // rows contribute. A row counts when it has its own voucherid, belongs
                            // to a different detail line, or sits on a foc line.
                            foreach (var d in saleVoucher.sale_vouchers_details)
                            {
                                if (d.itemid.Equals(detail.itemid))
                                {
                                    if (d.voucherid.Equals(Guid.Empty) && d.sale_vouchers_detail_expires.Length > 0)
                                    {
                                        foreach (var ued in d.sale_vouchers_detail_expires)
                                        {
                                            if (ued.expire != null)
                                            {
                                                if (!ued.voucherid.Equals(Guid.Empty) || detail.detailno != d.detailno || d.foc)
                                                {
                                                    var newitem = new Model.report.item_expire_balance
                                                    {
                                                        expire = ued.expire.Value,
                                                        balance = ued.qty
                                                    };

                                                    used_valnotec.Add(newitem);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            if (used_valnotec.Count > 0)
                            {
                                foreach (var ued in used_valnotec)
                                {
                                    var sebs = server_iebs.FirstOrDefault(fc => fc.expire == ued.expire);

                                    if (sebs != null)
                                    {
                                        sebs.balance -= ued.balance;
                                    }
                                }
                            }

                            // Allocation example: qty 10 over balances 4, 0 and 20 takes 4 from
                            // the first, skips the empty batch, and takes 6 from the third, giving
                            // expireline 1 and 2. If the balances run out, the rows add up to less
                            // than qty.
                            foreach (var seibs in server_iebs)
                            {
                                if (_qty <= 0) break;

                                if (seibs.balance <= 0) continue;

                                var exp = new sale_voucher_detail_expire()
                                {
                                    detailno = detail.detailno,
                                    expireline = exps.Count > 0 ? exps.Max(p => p.expireline) + 1 : 1,
                                    expire = seibs.expire,
                                };

                                if (seibs.balance >= _qty)
                                {
                                    exp.qty = _qty;
                                    exps.Add(exp);
                                    _qty -= _qty;
                                }
                                else
                                {
                                    exp.qty = seibs.balance;
                                    exps.Add(exp);
                                    _qty -= seibs.balance;
                                }
                            }

                            // The line's earlier expiry rows are replaced entirely.
                            detail.sale_vouchers_detail_expires = exps.ToArray();
                        }
                    }
                }
            }
        }

        public static async Task CalculatePromotionAndVoucherTotals(SaleVoucherSync mobile_SaleVoucher, Item[] items, Promotion[] promotions, promotion2_item[] promotion2Items)
        {
            // Totals are computed before the foc promotion step and again after it, since that
            // step can change the lines. Only "s", "o" and "t" vouchers get foc promotions. A
            // non-null voucher currid must be a key of the currency dictionary, because the
            // indexer throws KeyNotFoundException otherwise.
            var currency_dict = await DataManager.GetCurrencyDictionary();

            var voucher_currency = mobile_SaleVoucher.currid != null ? currency_dict[mobile_SaleVoucher.currid] : null;

            SaleManager.CalculateVoucher(mobile_SaleVoucher, voucher_currency?.dec_place ?? 0);

            if (mobile_SaleVoucher.invtype == "s" || mobile_SaleVoucher.invtype == "o" || mobile_SaleVoucher.invtype == "t")
            {
                functions.Calculate_Foc_Promotion(mobile_SaleVoucher, items, promotions, promotion2Items, mobile_SaleVoucher.sale_customer.nopromotion, mobile_SaleVoucher.sale_customer.noipromotion, Options.options.ATSFM);

                var foc_items = mobile_SaleVoucher.sale_vouchers_details.Where(d => d.foc).ToArray();

                if (foc_items.Length > 0)
                {
                    var item_dict = await DataManager.GetItemDictionary();

                    var pricetype_dict = await DataManager.GetPriceTypeDictionary();

                    foreach (var detail in foc_items)
                    {
                        // Each foc line is rebuilt as a SaleVoucherDetail with item and currency
                        // data, then put back at the position with the same itemid and detailno.
                        SaleVoucherDetail mobile_detail = detail.CastObj<SaleVoucherDetail>();

                        if (mobile_detail.itemid != null)
                        {
                            if (item_dict.TryGetValue(mobile_detail.itemid.Value, out ItemSync item))
                                mobile_detail.item = item;
                        }

                        if (mobile_detail.priceid != null)
                        {
                            if (pricetype_dict.TryGetValue(mobile_detail.priceid.Value, out PriceType prlist))
                            {
                                if (currency_dict.TryGetValue(prlist.currid, out Currency cc))
                                {
                                    mobile_detail.currid = cc?.currid;
                                    mobile_detail.dec_place = cc?.dec_place ?? 0;
                                    mobile_detail.rate = cc?.rate ?? 1;
                                }
                            }
                        }

                        int index = mobile_SaleVoucher.sale_vouchers_details.FindIndex(d => d.itemid == mobile_detail.itemid && d.detailno == mobile_detail.detailno);
                        if (index > -1)
                        {
                            mobile_SaleVoucher.sale_vouchers_details[index] = mobile_detail;
                        }
                    }

                    // Expiry rows for foc lines need server balances, so they are filled only when
                    // connected.
                    if (await Functions.IsConnectedWithServer())
                        await SaleManager.CalculateExpireDatesOnFocItem(mobile_SaleVoucher, item_dict);
                }

                SaleManager.CalculateVoucher(mobile_SaleVoucher, voucher_currency?.dec_place ?? 0);
            }
        }

        public static async Task CheckAndLoadCustomerData(List<Guid> customerids)
        {
            // Customers found neither in the local database nor already in Other_Sale_Customers
            // are fetched by id from the server and appended to that cache. The id dictionary is
            // then rebuilt from the whole cache.
            var localCustomers = await DataManager.GetSaleCustomers();
            var customerids_in_localdb = localCustomers.Select(c => c.customerid);
            var ex_other_customerids = DataManager.Other_Sale_Customers.Select(s => s.customerid);

            var customeridArr = customerids.FindAll(
                    v => !customerids_in_localdb.Contains(v)
                    && !ex_other_customerids.Contains(v)
                );

            if (customeridArr.Count > 0)
            {
                var other_customers = (await APIAccess.sale_customer.GetByIdArray(customeridArr))?.ToDerived<sale_customer, SaleCustomerSync>();

                if (other_customers != null)
                {
                    DataManager.Other_Sale_Customers.AddRange(other_customers);

                    if (DataManager.Other_Sale_Customers.Count > 0)
                        DataManager.Other_Sale_Customer_Dict = DataManager.Other_Sale_Customers.ToDictionary(d => d.customerid, d => d);
                }
            }
        }

        public static decimal GetDetailDiscount(Guid itemid, Dictionary<Guid, IEnumerable<SaleCustomerItemDiscount>> prepared_discounts)
        {
            // The largest customer item discount for the item is used, and a value above 100
            // counts as 0. Examples: 5 and 12 give 12; 150 gives 0; no entry or an empty list
            // gives 0.
            decimal discount = 0;

            if (prepared_discounts.TryGetValue(itemid, out IEnumerable<SaleCustomerItemDiscount> scids))
            {
                discount = scids.Any() ? scids.Max(d => d.discount) : 0;

                discount = discount <= 100 ? discount : 0;
            }

            return discount;
        }

        public static async Task OpenHelpPopup(string voucher_opt)
        {
            // Builds a legend popup in code. voucher_opt "s" labels the order and return rows as
            // sale and adds temp, proforma, delivered and bad-debt rows; "p" labels the two rows
            // as purchase; any other value leaves both labels empty. The swatches use the colours
            // GetColorByType returns. Background taps do not close the popup, so the close image
            // is the way out.
            var page = new Rg.Plugins.Popup.Pages.PopupPage();
            page.Padding = new Thickness(20);
            page.CloseWhenBackgroundIsClicked = false;

            var close_image = new Image { Style = (Style)Xamarin.Forms.Application.Current.Resources["ModalCloseImage"] };

            close_image.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    // Closes the popup by popping the top page off the popup stack.
                    await PopupNavigation.Instance.PopAsync();
                })
            });

            #region TitleStack Layout

            var titleStack = new StackLayout { Padding = 10, Orientation = StackOrientation.Horizontal };
            titleStack.Children.Add(new Label { Text = "Help", FontSize = 18, Style = (Style)Xamarin.Forms.Application.Current.Resources["BoldTextStyle"] });
            titleStack.Children.Add(close_image);

            var hline_top = new BoxView { Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"] };

            #endregion

            #region Help Icon Layout

            //Sale Order
            var sq_icon = new Frame { Padding = 0, WidthRequest = 25, HeightRequest = 25, BackgroundColor = SaleManager.GetColorByType("o"), VerticalOptions = LayoutOptions.Center };
            var sq_name = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.CharacterWrap, VerticalTextAlignment = TextAlignment.End };

            if (voucher_opt == "s")
            {
                sq_name.Text = "Sale order(SO)";
            }
            else if (voucher_opt == "p")
            {
                sq_name.Text = "Purchase order(PO)";
            }

            var sq_stack = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 0, 0, 15), Spacing = 15 };
            sq_stack.Children.Add(sq_icon);
            sq_stack.Children.Add(sq_name);

            //Sale Return
            var sr_icon = new Frame { Padding = 0, WidthRequest = 25, HeightRequest = 25, BackgroundColor = SaleManager.GetColorByType("r"), VerticalOptions = LayoutOptions.Center };
            var sr_name = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.CharacterWrap, VerticalTextAlignment = TextAlignment.End };

            if (voucher_opt == "s")
            {
                sr_name.Text = "Sale return(SR)";
            }
            else if (voucher_opt == "p")
            {
                sr_name.Text = "Purchase return(PR)";
            }

            var sr_stack = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 0, 0, 15), Spacing = 15 };
            sr_stack.Children.Add(sr_icon);
            sr_stack.Children.Add(sr_name);

            //Lock Invoice
            var lock_icon = new Label { Text = Variables.LockIcon, FontSize = 20, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, -5) };
            var lock_name = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], Text = "Locked invoice", LineBreakMode = LineBreakMode.CharacterWrap, VerticalTextAlignment = TextAlignment.End };

            var lock_stack = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 0, 0, 15), Spacing = 15 };
            lock_stack.Children.Add(lock_icon);
            lock_stack.Children.Add(lock_name);


            //Temp Invoice
            var temp_icon = new Label { Text = Variables.TempVoucherIcon, FontSize = 20, TextColor = Color.DarkViolet, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, -5) };
            var temp_name = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], Text = "Temporary sale invoice", LineBreakMode = LineBreakMode.CharacterWrap, VerticalTextAlignment = TextAlignment.End };

            var temp_stack = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 0, 0, 15), Spacing = 15 };
            temp_stack.Children.Add(temp_icon);
            temp_stack.Children.Add(temp_name);

            //StockRemainingIcon
            var sp_icon = new Label { Text = Variables.StockRemainingIcon, FontSize = 20, VerticalOptions = LayoutOptions.Center };
            var sp_name = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], Text = "Proforma sale invoice", LineBreakMode = LineBreakMode.CharacterWrap, VerticalTextAlignment = TextAlignment.End };

            var sp_stack = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 0, 0, 15), Spacing = 15 };
            sp_stack.Children.Add(sp_icon);
            sp_stack.Children.Add(sp_name);


            //Sale Invoice Delivery
            var pc_icon = new Image { Source = "package_check.png", WidthRequest = 20, HeightRequest = 20 };
            var pc_name = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], Text = "Sale invoice is already delivered.", LineBreakMode = LineBreakMode.CharacterWrap, VerticalTextAlignment = TextAlignment.End };

            var pc_stack = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 0, 0, 15), Spacing = 15 };
            pc_stack.Children.Add(pc_icon);
            pc_stack.Children.Add(pc_name);


            //Bad Debt Invoice
            var bd_icon = new Image { Source = "bad_debt.png", WidthRequest = 30, HeightRequest = 30 };
            var bd_name = new Label { Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"], Text = "Bad debt invoice", LineBreakMode = LineBreakMode.CharacterWrap, VerticalTextAlignment = TextAlignment.End };

            var bd_stack = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 0, 0, 15), Spacing = 15 };
            bd_stack.Children.Add(bd_icon);
            bd_stack.Children.Add(bd_name);

            //HelpIconStackLayout Main
            var helpiconstack = new StackLayout { Padding = 15 };
            helpiconstack.Children.Add(sq_stack);
            helpiconstack.Children.Add(sr_stack);
            helpiconstack.Children.Add(lock_stack);

            if (voucher_opt == "s")
            {
                //Show for only sale type
                helpiconstack.Children.Add(temp_stack);
                helpiconstack.Children.Add(sp_stack);
                helpiconstack.Children.Add(pc_stack);
                helpiconstack.Children.Add(bd_stack);
            }

            var helpiconscroll = new ScrollView { Content = helpiconstack };

            #endregion

            var mainstack = new StackLayout();
            mainstack.Children.Add(titleStack);
            mainstack.Children.Add(hline_top);
            mainstack.Children.Add(helpiconscroll);

            page.Content = new Frame
            {
                Padding = 0,
                BackgroundColor = Color.White,
                CornerRadius = 5,
                WidthRequest = 370,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = mainstack
            };

            await PopupNavigation.Instance.PushAsync(page, false);
        }

    }
}
