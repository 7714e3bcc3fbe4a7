/*
 * Loads the detail page's data for the current Type code and switches the page layout to match it.
 * GetData first checks the server connection, then sets the date strip, question mark and footer
 * visibility from Type. A switch on Type then fetches one kind of record, fills the list bound to
 * that layout, and builds the header and body only on the first load. Some cases load one
 * customer's records and hide the customer column; others load by branch or route and show it.
 * After the switch, the customer name and, for ledgers, the currency name are looked up, and any
 * exception is shown in an error dialog.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
	public partial class SaleCustomerDashboardDetailPage : ContentPage
	{
        /// <summary>
        /// Entry point for loading the page. Each case clears its own list before fetching, so
        /// calling it again replaces the rows instead of appending to them.
        /// </summary>
        private async Task GetData()
        {
            // Any exception from the steps below ends up in the catch block. This includes
            // Guid.Parse on a malformed CustomerId and DateTime.Parse on an unparsable date
            // string. A list that was cleared before the failing call then stays empty.
            try
            {
                // When the check fails, the method returns before any list, title or visibility is
                // changed.
                if (!await Functions.IsConnectedWithServerAndShowAlert())
                {
                    return;
                }

                // A null Type skips all layout setup and loading, but the customer and currency
                // lookups after the switch still run.
                if (Type != null)
                {
                    // The date range strip is shown only for "a", "w", "l", "sd" and "cl". The "w"
                    // and "wd" cases can hide it again later, once their dates are parsed.
                    slDate.IsVisible = Type == "a" || Type == "w" || Type == "l" || Type == "sd" || Type == "cl";

                    // Seven Type codes turn on the question mark. Every other code, including
                    // "bds", "n" and "rd", turns it off.
                    ShowQuestionMark = (
                        Type == "s"
                        || Type == "r"
                        || Type == "os"
                        || Type == "o"
                        || Type == "sd"
                        || Type == "csd"
                        || Type == "od"
                    );

                    // The footer is only ever hidden here, never shown again, so it stays hidden
                    // if the same page later loads a different Type.
                    if (Type == "l" || Type == "cl" || Type == "do")
                    {
                        footerLayout.IsVisible = false;
                    }
                    switch (Type)
                    {
                        // These four codes share one voucher layout. "s", "r" and "os" filter a
                        // single credit-voucher fetch in memory, while "bds" uses its own fetch.
                        case "s":
                        case "r":
                        case "os":
                        case "bds":
                            // Returning here, rather than breaking, also skips the customer and
                            // currency lookups at the end of the method.
                            if (CustomerId == null) { return; }

                            // collectionView stays null until an Initialize method builds it, so
                            // the layout is created only on the first load. Voucher cases build
                            // only a body, with no header.
                            if (collectionView == null)
                            {
                                InitializeVoucherBody();
                            }

                            AllSaleVoucherList.Clear();
                            if (Type == "s" || Type == "r" || Type == "os")
                            {
                                // One fetch of the customer's credit vouchers for the current
                                // branch serves all three codes. Only the block matching Type adds
                                // rows, since Type holds a single value.
                                var vouchers = (await APIAccess.sale_voucher.GetCreditVouchersOfCustomer(Guid.Parse(CustomerId), Variables.CurrentUser.branchid))?.ToDerived<SaleVoucherSync>();
                                if (vouchers != null)
                                {
                                    if (Type == "s")
                                    {
                                        Title = AppResources.CreditSaleVoucher;

                                        // Vouchers with invtype "s" or "b" are kept here. The "os"
                                        // case below keeps the same types.
                                        AllSaleVoucherList.AddRange(vouchers.Where(d => d.invtype == "s" || d.invtype == "b"));
                                        // The row named overdue_rowd is sized to Auto for "s",
                                        // "os", "bds" and "csd", and is left as it was for the
                                        // other voucher codes.
                                        overdue_rowd.Height = GridLength.Auto;
                                    }

                                    if (Type == "r")
                                    {
                                        Title = AppResources.CreditSaleReturnVoucher;

                                        AllSaleVoucherList.AddRange(vouchers.Where(d => d.invtype == "r"));
                                    }

                                    if (Type == "os")
                                    {
                                        Title = AppResources.OverdueSaleVoucher;

                                        // The comparison is strict and uses local time. A voucher
                                        // due yesterday is included; one due later today is
                                        // excluded until its due time has passed.
                                        AllSaleVoucherList.AddRange(vouchers.Where(d => (d.invtype == "s" || d.invtype == "b") && d.duedate < DateTime.Now));
                                        overdue_rowd.Height = GridLength.Auto;
                                    }
                                }
                            }
                            else if (Type == "bds")
                            {
                                // Bad-debt vouchers are fetched by customer only, with no branch
                                // argument, unlike the credit fetch above.
                                var vouchers = (await APIAccess.sale_voucher.GetBadDebtVouchersOfCustomer(Guid.Parse(CustomerId)))?.ToDerived<SaleVoucherSync>();
                                if (vouchers != null)
                                {
                                    Title = AppResources.BadDebtInvoice;

                                    AllSaleVoucherList.AddRange(vouchers.Where(d => d.invtype == "s" || d.invtype == "b"));
                                    overdue_rowd.Height = GridLength.Auto;
                                }
                            }

                            // Every row here belongs to one customer, so the customer column is
                            // collapsed to zero width and its label hidden.
                            cus_cold.Width = 0;
                            IsVisibleCustomerLabel = false;
                            // AssignData is awaited only after AllSaleVoucherList holds the final
                            // filtered set.
                            await AssignData();
                            break;
                        case "o":
                            if (CustomerId == null) { return; }
                            Title = AppResources.SalerOrder;
                            if (collectionView == null)
                            {
                                InitializeVoucherBody();
                            }

                            AllSaleVoucherList.Clear();
                            // Order vouchers are added unfiltered, for this customer and the
                            // user's branch.
                            var ov = (await APIAccess.sale_voucher.GetOrderVouchersOfCustomer(Guid.Parse(CustomerId), Variables.CurrentUser.branchid))?.ToDerived<SaleVoucherSync>();
                            if (ov != null)
                            {
                                AllSaleVoucherList.AddRange(ov);
                            }

                            cus_cold.Width = 0;
                            IsVisibleCustomerLabel = false;
                            await AssignData();
                            break;
                        case "n":
                            if (CustomerId == null) { return; }
                            Title = AppResources.CreditNote;

                            if (collectionView == null)
                            {
                                InitializeCreditNoteHeader();
                                InitializeCreditNoteBody();
                            }

                            // ItemList is cleared and then replaced outright by the item set from
                            // DataManager, which the credit-note rows can use.
                            ItemList.Clear();
                            ItemList = await DataManager.GetItems();

                            CreditNoteList.Clear();

                            // Only unused credit notes for this customer and branch are requested.
                            var cno = await APIAccess.credit_note.GetByCustomerUnUsedByBranchAsync(Guid.Parse(CustomerId), Variables.CurrentUser.branchid);
                            var cnos = cno != null ? cno.ToDerived<Models.CreditNote>() : null;
                            if (cnos != null)
                            {
                                CreditNoteList.AddRange(cnos, NotifyCollectionChangedAction.Add);
                            }

                            // Count mirrors the number of credit notes after loading and is 0 when
                            // the fetch returned null.
                            Count = CreditNoteList.Count;
                            break;
                        case "w":
                            if (CustomerId == null) { return; }
                            Title = AppResources.Warranty;

                            if (collectionView == null)
                            {
                                InitializeWarrantyHeader();
                                InitializeWarrantyBody();
                            }

                            // The list is cleared before the date check, so missing dates leave an
                            // empty list and skip the rest of the method.
                            WarrantyList.Clear();

                            if (SelectedsDate == null || SelectedeDate == null)
                            {
                                return;
                            }

                            var ws = DateTime.Parse(SelectedsDate);
                            var we = DateTime.Parse(SelectedeDate);

                            if (ws == new DateTime(1753, 1, 1) && we == new DateTime(9999, 12, 31))
                            {
                                slDate.IsVisible = false;
                            }

                            // The labels are set before the end date is widened, so they show the
                            // end date as parsed.
                            lblsdate.Text = string.Format(Variables.DateFormat, ws);
                            lbledate.Text = string.Format(Variables.DateFormat, we);

                            // The end moves to 23:59:59 of its own day. An end date parsed as
                            // midnight would otherwise drop every record later on that day.
                            we = new DateTime(we.Year, we.Month, we.Day, 23, 59, 59);
                            var warranties = (await APIAccess.warranty.GetByCustomerBranchDateAsync(Guid.Parse(CustomerId), Variables.CurrentUser.branchid, ws, we))?.ToDerived<Models.Warranty>();
                            if (warranties != null)
                            {
                                // Child data is attached before the rows are added, so every row
                                // is complete when it enters WarrantyList. Rows are ordered by
                                // wdate.
                                await AssignChildDataInWarrantyList(warranties);
                                WarrantyList.AddRange(warranties.OrderBy(d => d.wdate), NotifyCollectionChangedAction.Add);
                            }

                            cus_cold.Width = 0;
                            IsVisibleCustomerLabel = false;
                            Count = WarrantyList.Count;
                            break;
                        case "a":
                            if (CustomerId == null) { return; }
                            Title = AppResources.CustomerActivity;

                            if (collectionView == null)
                            {
                                InitializeActivityHeader();
                                InitializeActivityBody();
                            }

                            SaleCustomerActivityList.Clear();

                            if (SelectedsDate == null || SelectedeDate == null)
                            {
                                return;
                            }

                            var sa = DateTime.Parse(SelectedsDate);
                            var ea = DateTime.Parse(SelectedeDate);

                            lblsdate.Text = string.Format(Variables.DateFormat, sa);
                            lbledate.Text = string.Format(Variables.DateFormat, ea);
                            ea = new DateTime(ea.Year, ea.Month, ea.Day, 23, 59, 59);

                            // Activities are fetched by customer and the widened date range,
                            // without a branch argument.
                            var activities = (await APIAccess.sale_customer_activity.GetByCustomerDate(Guid.Parse(CustomerId), sa, ea))?.ToDerived<SaleCustomerActivity>();

                            foreach (SaleCustomerActivity ca in activities)
                            {
                                // Action and media names come from the default lists in
                                // Model.variables, matched by id. An id with no match gets an
                                // empty string instead of null.
                                ca.action_name = Model.variables._default_sale_customer_activity.FirstOrDefault(a => a.id == ca.atype)?.name ?? "";
                                ca.media_name = Model.variables._default_sale_customer_activity_mediatype.FirstOrDefault(a => a.id == ca.usedmedia)?.name ?? "";
                            }

                            // Rows are added in ascending adate order.
                            SaleCustomerActivityList.AddRange(activities.OrderBy(d => d.adate), NotifyCollectionChangedAction.Add);

                            Count = SaleCustomerActivityList.Count;
                            break;
                        case "l":
                            if (CustomerId == null) { return; }
                            Title = AppResources.SaleCustomerLedger;

                            if (collectionView == null)
                            {
                                InitializeLedgerHeader();
                                InitializeLedgerBody();
                            }

                            LedgerList.Clear();

                            if (SelectedsDate == null || SelectedeDate == null)
                            {
                                return;
                            }
                            var sd = DateTime.Parse(SelectedsDate);
                            var ed = DateTime.Parse(SelectedeDate);
                            lblsdate.Text = string.Format(Variables.DateFormat, sd);
                            lbledate.Text = string.Format(Variables.DateFormat, ed);
                            ed = new DateTime(ed.Year, ed.Month, ed.Day, 23, 59, 59);
                            // A null CurrencyId falls back to Variables.DefaultCurrencyId for the
                            // query, but the currency name after the switch is only looked up when
                            // CurrencyId itself is set.
                            var ledgers = await APIAccess.report.Get_Customer_Ledger(Guid.Parse(CustomerId), sd, ed, (CurrencyId ?? Variables.DefaultCurrencyId), Variables.CurrentUser.branchid);
                            foreach (var ledger in ledgers)
                            {
                                // A null refid is replaced with an empty string before the rows
                                // are added.
                                ledger.refid = ledger.refid ?? "";
                            }
                            // Ledger rows are ordered by sortno. This case sets no Count.
                            LedgerList.AddRange(ledgers.OrderBy(l => l.sortno), NotifyCollectionChangedAction.Add);
                            break;
                        case "cl":
                            if (CustomerId == null) { return; }
                            Title = AppResources.ConsignLedger;

                            if (collectionView == null)
                            {
                                InitializeConsignmentHeader();
                                InitializeConsignmentBody();
                            }

                            SaleConsignLedgerList.Clear();

                            if (SelectedsDate == null || SelectedeDate == null)
                            {
                                return;
                            }

                            // The item dictionary is loaded before the consignment fetch so each
                            // ledger entry can be linked to its item.
                            Item_Dict = await DataManager.GetItemDictionary();
                            var som = DateTime.Parse(SelectedsDate);
                            var eom = DateTime.Parse(SelectedeDate);
                            lblsdate.Text = string.Format(Variables.DateFormat, som);
                            lbledate.Text = string.Format(Variables.DateFormat, eom);
                            eom = new DateTime(eom.Year, eom.Month, eom.Day, 23, 59, 59);
                            var consigns = (await APIAccess.stock_ledger.GetSaleConsignLedgerByCustomer(Guid.Parse(CustomerId), som, eom, Variables.CurrentUser.branchid)).ToDerived<SaleConsignLedger>();
                            foreach (SaleConsignLedger c in consigns)
                            {
                                // Entries whose itemid has no key in Item_Dict keep whatever item
                                // they already had.
                                if (Item_Dict.ContainsKey(c.itemid))
                                {
                                    c.item = Item_Dict[c.itemid];
                                }
                            }
                            // Rows are sorted by itemname once items have been attached.
                            SaleConsignLedgerList.AddRange(consigns.OrderBy(l => l.itemname), NotifyCollectionChangedAction.Add);

                            break;
						case "do":
							if (CustomerId == null) { return; }
							Title = AppResources.StockRemaining;
							// This case also removes the shell nav bar shadow and shows the
							// stock-remaining options strip; no other case changes either back.
							Shell.SetNavBarHasShadow(this, false);
							slStockRemainingOptions.IsVisible = true;
							
							if (collectionView == null)
							{
								InitializeDeliveryOrderHeader();
								InitializeDeliveryOrderBody();
							}
							
							AllDeliveryItemBalanceList.Clear();
							var deliveryOrderBalances = (await APIAccess.item.GetRemainingStockCustomer(Guid.Parse(CustomerId)))?.ToDerived<ItemBalanceRemaining>();
							
							// Break, unlike the early returns in other cases, lets the customer
							// and currency lookups after the switch still run when the fetch
							// returns null.
							if (deliveryOrderBalances == null)
							{
								break;
							}
							AllDeliveryItemBalanceList.AddRange(deliveryOrderBalances, NotifyCollectionChangedAction.Add);
							// The full balance list is filled first, and FilterDeliverOrderData
							// then runs against it.
							await FilterDeliverOrderData();
							break;
						// This case and the four that follow need no CustomerId. They load by
						// branch and route, so the customer column is shown and customers are
						// attached to each voucher.
						case "sd":
                            Title = AppResources.SaleVoucher;

                            if (collectionView == null)
                            {
                                InitializeVoucherBody();
                            }

                            AllSaleVoucherList.Clear();

                            if (SelectedsDate == null || SelectedeDate == null)
                            {
                                return;
                            }
                            var stdate = DateTime.Parse(SelectedsDate);
                            var endate = DateTime.Parse(SelectedeDate);
                            lblsdate.Text = string.Format(Variables.DateFormat, stdate);
                            lbledate.Text = string.Format(Variables.DateFormat, endate);
                            endate = new DateTime(endate.Year, endate.Month, endate.Day, 23, 59, 59);

                            // by_user_route is true when the user lacks read permission on
                            // "allowToSeeOtherSaleVouchers". routeid comes from
                            // GetRouteIdByVoucherPermission, and user_rowid identifies the current
                            // user.
                            var _queryParamS = new Model.Query2DateBranchParameter2()
                            {
                                startDate = stdate,
                                endDate = endate,
                                branchid = Variables.CurrentUser.branchid,
                                routeid = Functions.GetRouteIdByVoucherPermission(),
                                user_rowid = Variables.CurrentUser.rowid,
                                by_user_route = !Functions.IsAccessPermission("allowToSeeOtherSaleVouchers", PermissionStatus.Read),
                            };
                            // The "rd" case sends the same parameters with "r" instead of "s" as
                            // the first argument.
                            var sd_salevouchers = (await APIAccess.sale_voucher.GetNumberOfVoucherDetail("s", _queryParamS))?.ToDerived<SaleVoucherSync>();
                            if (sd_salevouchers != null)
                            {
                                // Customers are attached before the vouchers enter
                                // AllSaleVoucherList, so the visible customer column has values on
                                // the first AssignData.
                                await AssignCustomersInVoucherList(sd_salevouchers);
                                AllSaleVoucherList.AddRange(sd_salevouchers);
                            }
                            // A star width gives the customer column the remaining space,
                            // reversing the zero width set by the per-customer cases.
                            cus_cold.Width = new GridLength(1, GridUnitType.Star);
                            IsVisibleCustomerLabel = true;
                            await AssignData();
                            break;
                        case "rd":
                            Title = AppResources.SaleReturnVoucher;

                            if (collectionView == null)
                            {
                                InitializeVoucherBody();
                            }

                            AllSaleVoucherList.Clear();

                            if (SelectedsDate == null || SelectedeDate == null)
                            {
                                return;
                            }

                            // This case repeats the "sd" steps with its own title and the "r"
                            // argument. It does not set overdue_rowd.
                            var rstdate = DateTime.Parse(SelectedsDate);
                            var rendate = DateTime.Parse(SelectedeDate);
                            lblsdate.Text = string.Format(Variables.DateFormat, rstdate);
                            lbledate.Text = string.Format(Variables.DateFormat, rendate);
                            rendate = new DateTime(rendate.Year, rendate.Month, rendate.Day, 23, 59, 59);
                            var _queryParamR = new Model.Query2DateBranchParameter2()
                            {
                                startDate = rstdate,
                                endDate = rendate,
                                branchid = Variables.CurrentUser.branchid,
                                routeid = Functions.GetRouteIdByVoucherPermission(),
                                user_rowid = Variables.CurrentUser.rowid,
                                by_user_route = !Functions.IsAccessPermission("allowToSeeOtherSaleVouchers", PermissionStatus.Read),
                            };
                            var rd_salevouchers = (await APIAccess.sale_voucher.GetNumberOfVoucherDetail("r", _queryParamR))?.ToDerived<SaleVoucherSync>();
                            if (rd_salevouchers != null)
                            {
                                await AssignCustomersInVoucherList(rd_salevouchers);
                                AllSaleVoucherList.AddRange(rd_salevouchers);
                            }
                            cus_cold.Width = new GridLength(1, GridUnitType.Star);
                            IsVisibleCustomerLabel = true;
                            await AssignData();
                            break;
                        case "csd":
                            Title = AppResources.CreditVouchers;
                            if (collectionView == null)
                            {
                                InitializeVoucherBody();
                            }

                            AllSaleVoucherList.Clear();

                            // The same permission flag as in "sd" is computed here and passed
                            // positionally with the user rowid and route id. This case has no date
                            // range.
                            var _isordall = !Functions.IsAccessPermission("allowToSeeOtherSaleVouchers", PermissionStatus.Read);
                            var _routeid = Functions.GetRouteIdByVoucherPermission();
                            // Credit vouchers here are loaded for the branch, not one customer.
                            // overdue_rowd is set to Auto below, as in the credit cases above.
                            var csd_salevouchers = (await APIAccess.sale_voucher.GetCreditVoucherDetail(Variables.CurrentUser.branchid, _isordall, Variables.CurrentUser.rowid, _routeid))?.ToDerived<SaleVoucherSync>();
                           
                            if (csd_salevouchers != null)
                            {
                                await AssignCustomersInVoucherList(csd_salevouchers);
                                AllSaleVoucherList.AddRange(csd_salevouchers);
                            }

                            cus_cold.Width = new GridLength(1, GridUnitType.Star);
                            IsVisibleCustomerLabel = true;
                            overdue_rowd.Height = GridLength.Auto;
                            await AssignData();
                            break;

                         case "od":
							Title = AppResources.SalerOrder;
							
							if (collectionView == null)
							{
								InitializeVoucherBody();
							}
							
							AllSaleVoucherList.Clear();
							// Order vouchers are requested by branch and permitted route only,
							// with no date or user filter.
							var od_ordervouchers = (await APIAccess.sale_voucher.GetOrderVoucherDetail(Variables.CurrentUser.branchid, Functions.GetRouteIdByVoucherPermission()))?.ToDerived<SaleVoucherSync>();
							if (od_ordervouchers != null)
							{
								await AssignCustomersInVoucherList(od_ordervouchers);
								AllSaleVoucherList.AddRange(od_ordervouchers);
							}
							cus_cold.Width = new GridLength(1, GridUnitType.Star);
							IsVisibleCustomerLabel = true;
							await AssignData();
							break;
						case "wd":
							Title = AppResources.Warranty;
							if (collectionView == null)
							{
								InitializeWarrantyHeader();
								InitializeWarrantyBody();
							}

							WarrantyList.Clear();

							if (SelectedsDate == null || SelectedeDate == null)
							{
								return;
							}

							var wd_stdate = DateTime.Parse(SelectedsDate);
							var wd_endate = DateTime.Parse(SelectedeDate);

							if (wd_stdate == new DateTime(1753, 1, 1) && wd_endate == new DateTime(9999, 12, 31))
							{
								slDate.IsVisible = false;
							}

							lblsdate.Text = string.Format(Variables.DateFormat, wd_stdate);
							lbledate.Text = string.Format(Variables.DateFormat, wd_endate);

							wd_endate = new DateTime(wd_endate.Year, wd_endate.Month, wd_endate.Day, 23, 59, 59);
							// Warranties are fetched by the permitted route and branch rather than
							// by customer, so the customer column is shown.
							var wd_warranties = (await APIAccess.warranty.GetByRouteBranchDateAsync(Functions.GetRouteIdByVoucherPermission(), Variables.CurrentUser.branchid, wd_stdate, wd_endate))?.ToDerived<Models.Warranty>();
							if (wd_warranties != null)
							{
								await AssignChildDataInWarrantyList(wd_warranties);
								WarrantyList.AddRange(wd_warranties.OrderBy(d => d.wdate), NotifyCollectionChangedAction.Add);
							}

							cus_cold.Width = new GridLength(1, GridUnitType.Star);
							IsVisibleCustomerLabel = true;
							Count = WarrantyList.Count;
							break;

					}
                }

                // This lookup runs for any Type whenever CustomerId is set. slCustomer is only
                // shown, never hidden, so it stays as it was when the customer is not found.
                if (CustomerId != null)
                {
                    var customer = (await APIAccess.sale_customer.GetAsync(Guid.Parse(CustomerId)))?.ToDerived<Models.SaleCustomer>();
                    if (customer != null)
                    {
                        CustomerName = customer.name;
                        slCustomer.IsVisible = true;
                    }
                }
                // The currency strip is shown only for ledger loads with an explicit CurrencyId
                // and a currency that was found. Every other Type or a null CurrencyId hides it.
                if (CurrencyId != null && Type == "l")
                {
                    var currency = (await APIAccess.currency.GetByNaturalIDAsync(CurrencyId))?.ToDerived<Models.Currency>();
                    if (currency != null)
                    {
                        CurrencyName = currency.curr_name;
                        slCurrency.IsVisible = true;
                    }
                }
                else
                {
                    slCurrency.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown. Whatever was loaded before the failure
                // stays on the page.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
    }
}
