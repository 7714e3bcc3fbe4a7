using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using DeviceStandIn;
using RalriVio.Tests.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace RalriVio.Tests
{
    /// <summary>
    /// Dashboards, customer and supplier reports, stock and account reports, on the device stand-in behind
    /// the licence gate, against the ERP stand-in seeded with each test's own rows and replies.
    /// </summary>
    [Collection("RalriVio core statics")]
    public class ReportJobsTests
    {
        /// <summary>
        /// Each text passed to See may take up to this long to appear, so a missing text costs a
        /// full 30 seconds before the test fails.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Fixed customer ids let seeded sale_customer rows and canned reply rows name the same
        /// customers, C001 Daw Mya and C002 U Ba.
        /// </summary>
        static readonly Guid Cust1 = Guid.Parse("22222222-0000-0000-0000-000000000001"), Cust2 = Guid.Parse("22222222-0000-0000-0000-000000000002");
        /// <summary>
        /// xUnit supplies this fixture. The tests use it for the server's request log (Log) and for
        /// the rows the server holds after a save (Rows).
        /// </summary>
        readonly ServerFixture servers;
        public ReportJobsTests(ServerFixture servers) { this.servers = servers; }

        // a second currency beside the session's MMK
        static object[] Currencies => new object[] { new { currid = "USD", curr_name = "US Dollar", dec_place = 2, rate = 2100m, sorting = 2 } };

        /// <summary>
        /// Default customer table. Cust1 is bound to the session branch through a single branchid
        /// and Cust2 through a branches array, so each test that uses it seeds both forms.
        /// </summary>
        static object[] Customers => new object[]
        {
            new { customerid = Cust1, customer_ref_id = "C001", name = "Daw Mya", branchid = AppSession.BranchId },
            new { customerid = Cust2, customer_ref_id = "C002", name = "U Ba", branches = new[] { AppSession.BranchId } }
        };

        /// <summary>
        /// Builds one sale voucher reply row. total_payment is total minus balance, invdate is
        /// fixed 100 days back, and duedate is dueInDays from now, so a negative value means
        /// already past due. For example, Voucher("SV-0001", "s", Cust1, "MMK", 1000, 100, -45)
        /// gives a payment of 900 and a due date 45 days ago.
        /// </summary>
        static object Voucher(string no, string type, Guid customer, string currid, decimal total, decimal balance, int dueInDays) => new
        {
            voucherid = Guid.NewGuid(), voucher_ref_id = no, invtype = type, customerid = customer, currid, total, total_payment = total - balance,
            total_balance = balance, invdate = DateTime.Today.AddDays(-100), duedate = DateTime.Now.AddDays(dueInDays), branchid = AppSession.BranchId
        };

        DeviceHost Login(object replies, object tables = null, params string[] formIds) =>
            AppSession.LoginBehindGate(servers, AppSession.Seed(formIds, tables ?? new Dictionary<string, object> { ["currency"] = Currencies, ["sale_customer"] = Customers }, replies));


        /// <summary>
        /// Sizes the shell and the page on it as a phone's screen does (411 x 731): the pages set their columns in
        /// OnSizeAllocated, which the device stand-in calls only with Platform.ScreenBounds set (tests leave it unset). A tablet is 1024 wide.
        /// </summary>
        static void LayOut(DeviceHost host, double width = 411, double height = 731)
        {
            // The first settle lets the last navigation finish, so the layout below reaches the
            // page that is current now. The second settle lets the relaid columns reach the screen
            // before anything is asserted.
            host.Screen.Settle(TimeSpan.FromSeconds(5));
            MainLoop.Invoke(() =>
            {
                var screen = new Rectangle(0, 0, width, height);
                Application.Current.MainPage.Layout(screen);
                // When there is no Shell or no current page, only the main page gets the size.
                Shell.Current?.CurrentPage?.Layout(screen);
            });
            host.Screen.Settle(TimeSpan.FromSeconds(2));
        }

        static void See(DeviceHost host, params string[] texts)
        {
            // Texts are awaited one after another, each with its own Wait. A failure message
            // carries the whole screen dump, so a mismatch can be read off the test output.
            foreach (var text in texts)
                Assert.True(host.Screen.WaitForText(text, Wait), "no \"" + text + "\" on\n" + host.Screen.Show());
        }

        /// <summary>The background colour of the list row that begins with this text.</summary>
        static Color RowColour(DeviceHost host, string text) => MainLoop.Invoke(() =>
        {
            // The screen is dumped on the main loop before Items is searched, as the other helpers
            // do before reading Items.
            host.Screen.Show();
            // The first list row whose text starts with the given text is used, so "SV-0001" must
            // not also be the prefix of an earlier row. First throws if no row matches.
            var row = (Element)host.Screen.Items.First(i => i.Kind.EndsWith(" item") && i.Text.StartsWith(text)).Element;
            // Breadth-first walk from the row through its logical children. The nearest element
            // that sets a background colour gives the row's colour, whether that is the row itself
            // or a frame inside it.
            var todo = new Queue<Element>(new[] { row });
            while (todo.Count > 0)
            {
                var e = todo.Dequeue();
                if (e is VisualElement v && v.BackgroundColor != Color.Default)
                    return v.BackgroundColor;
                foreach (var child in ((IElementController)e).LogicalChildren)
                    todo.Enqueue(child);
            }
            // No element in the row sets a colour, so callers comparing against White, Orange or
            // Red fail rather than pass by default.
            return Color.Default;
        });

        [Fact]
        public void SalesDashboardShowsServerFiguresAndOpensThePeriodsVouchers()
        {
            // "1,500" is TotalBalance and "700" is Receivable, both shown with thousands grouping.
            // Tapping Total Sales reads the ".../s" detail reply, whose two vouchers and Cust1's
            // name are then expected.
            using var host = Login(new Dictionary<string, object>
            {
                ["sale_voucher/GetMobileDashboard"] = new { NumberOfVouchers = 2, TotalBalance = 1500m, CreditVouchers = 3, Receivable = 700m, ReturnCount = 1, WarrantyCount = 1 },
                ["sale_voucher/GetNumberOfVoucherDetail/s"] = new[] { Voucher("SV-0001", "s", Cust1, "MMK", 1000, 0, 5), Voucher("SV-0002", "s", Cust2, "MMK", 500, 0, 5) }
            });
            See(host, "1,500", "700");
            AppSession.Do(host, "tap Total Sales");
            See(host, "SV-0001", "SV-0002", "Daw Mya");
        }

        [Fact]
        public void BranchCreditVouchersTotalPerCurrencyAndColourByDueDate()
        {
            // Three credit vouchers in two currencies, each with a due date chosen for one colour,
            // plus two open orders for the dashboard's order tile.
            using var host = Login(new Dictionary<string, object>
            {
                ["sale_voucher/GetMobileDashboard"] = new { NumberOfVouchers = 0, CreditVouchers = 3, Receivable = 700m, OrderCount = 2, TotalOrderQty = 7 },
                ["sale_voucher/GetCreditVoucherDetail"] = new[]
                {
                    Voucher("SV-0001", "s", Cust1, "MMK", 1000, 100, -45), Voucher("SV-0002", "s", Cust2, "MMK", 500, 40, 10),
                    Voucher("SV-0003", "s", Cust1, "USD", 20, 12.75m, -100)
                },
                ["sale_voucher/GetOrderVoucherDetail"] = new[] { Voucher("SO-0001", "o", Cust1, "MMK", 300, 300, 5), Voucher("SO-0002", "o", Cust2, "MMK", 670, 670, 5) }
            });
            AppSession.Do(host, "tap Credit Vouchers");
            LayOut(host);
            // Footers per currency: MMK balances 100 + 40 = 140, and the single USD voucher gives
            // 12.75.
            See(host, "group footer \"140\"", "group footer \"12.75\"");
            // Due dates 45 days past, 10 days ahead and 100 days past are expected to give orange,
            // white and red rows.
            Assert.Equal(Color.Orange, RowColour(host, "SV-0001"));
            Assert.Equal(Color.White, RowColour(host, "SV-0002"));
            Assert.Equal(Color.Red, RowColour(host, "SV-0003"));
            // the branch's open sale orders: their count and quantity on the dashboard, and their own list
            AppSession.Do(host, "back");
            // "2 | 7" comes from OrderCount and TotalOrderQty in the dashboard reply. "Saler
            // Order" is spelled as the screen spells it.
            See(host, "Saler Order | 2 | 7");
            AppSession.Do(host, "tap Saler Order");
            See(host, "== SaleCustomerDashboardDetailPage \"Saler Order\"", "SO-0001", "SO-0002", "U Ba");
        }
    
        /// <summary>
        /// Unsynced vouchers, receipts, expenses and transfers that earlier tests left in the device's database block
        /// the cash book and the stock ledger (Functions.IsUnsyncDataExistForCashbook), as on a phone; a new device has none.
        /// </summary>
        static void ForgetEarlierTestsVouchers() => RalriVio.DataAccess.DbAccess.ResetTransDataAsync().Wait();

        static void Menu(DeviceHost host, string title)
        {
            // Opens the flyout, taps the entry, then lays out the page it opened so its columns
            // are set before any assertion.
            AppSession.Do(host, "tap ☰", "tap " + title);
            LayOut(host);
        }

        static Dictionary<string, object> CustomerDashboard(Dictionary<string, object> more = null)
        {
            // Fixed figures the customer dashboard tiles show. Tests add their own detail routes
            // on top.
            var replies = new Dictionary<string, object>
            {
                ["sale_voucher/GetCustomerDashboard"] = new
                {
                    credit_amount = 1110m, credit_sale_count = 2, credit_sale_amount = 140m, credit_sale_return_count = 1, credit_sale_return_amount = 30m,
                    sale_overdue_count = 1, sale_overdue_amount = 100m, sale_order_count = 2, sale_order_qty = 7m, credit_note_count = 2, credit_note_amount = 25m
                }
            };
            // Extra replies overwrite any base route with the same key. A null argument adds
            // nothing.
            foreach (var reply in more ?? new Dictionary<string, object>())
                replies[reply.Key] = reply.Value;
            return replies;
        }

        [Fact]
        public void CustomerDashboardShowsTheCustomersFigures()
        {
            // a branch with no customers yet: a tile tapped with no customer chosen says so
            using (var none = Login(CustomerDashboard(), new Dictionary<string, object>(), "CustomerToolStripMenuItem"))
            {
                // Logged in with an empty tables dictionary, so the branch has no customers and
                // the dashboard opens with none selected.
                Menu(none, "Customer Dashboard");
                AppSession.Do(none, "tap Credit Sale Voucher");
                See(none, "No Customer Selected");
            }
            using var host = Login(CustomerDashboard(), null, "CustomerToolStripMenuItem");
            Menu(host, "Customer Dashboard");
            // "Balance | 1,110" is credit_amount. "2 | 140" is credit_sale_count and
            // credit_sale_amount.
            See(host, "== SaleCustomerDashboardPage", "Balance | 1,110", "Credit Sale Voucher | 2 | 140");
        }

        [Fact]
        public void CustomersCreditVouchersAndReturnsTotalPerCurrency()
        {
            // One reply holding sale, opening balance ("b") and return ("r") vouchers. The credit
            // sale list is expected to show the first three, and the return list the last.
            using var host = Login(CustomerDashboard(new Dictionary<string, object>
            {
                ["sale_voucher/GetCreditVouchersOfCustomer"] = new[]
                {
                    Voucher("SV-0001", "s", Cust1, "MMK", 1000, 100, -45), Voucher("OB-0001", "b", Cust1, "MMK", 40, 40, -200),
                    Voucher("SV-0003", "s", Cust1, "USD", 20, 12.75m, 3), Voucher("SR-0001", "r", Cust1, "MMK", 30, 30, 3)
                }
            }), null, "CustomerToolStripMenuItem");
            Menu(host, "Customer Dashboard");
            AppSession.Do(host, "tap Credit Sale Voucher");
            LayOut(host);
            // MMK footer: totals 1000 + 40 = 1,040 and balances 100 + 40 = 140. USD footer: 20 and
            // 12.75. The return SR-0001 is left out of both.
            See(host, "== SaleCustomerDashboardDetailPage \"Credit Sale Voucher\"", "group footer \"1,040 | 140\"", "group footer \"20 | 12.75\"");
            Assert.DoesNotContain("SR-0001", host.Screen.Show());
            // OB-0001 fell due 200 days ago and is expected in red.
            Assert.Equal(Color.Red, RowColour(host, "OB-0001"));
            AppSession.Do(host, "back", "tap Credit Sale Return Voucher");
            LayOut(host);
            // On the return list the 30 balance shows as -30.
            See(host, "SR-0001", "-30");
            // the Balance tile opens the credit sale list too (opening balances are its "b" vouchers)
            AppSession.Do(host, "back", "tap fNetAmount");
            See(host, "== SaleCustomerDashboardDetailPage \"Credit Sale Voucher\"", "OB-0001");
        }
    
        [Fact]
        public void CustomerLedgerShowsTheRunningBalanceInLedgerOrder()
        {
            // The ledger rows arrive shuffled (sortno 3, 1, 2). The expected order, Opening then
            // SV-0009 then CR-0002, is ascending both by sortno and by date, so this test does not
            // tell those two orders apart.
            using var host = Login(CustomerDashboard(new Dictionary<string, object>
            {
                ["report/Get_Customer_Ledger"] = new[]
                {
                    new { date = DateTime.Today.AddDays(-3), refid = "CR-0002", type = "Receive", description = "cash", debit = 0m, credit = 300m, balance = 1200m, sortno = 3 },
                    new { date = DateTime.Today.AddDays(-9), refid = "", type = "Opening", description = "Opening", debit = 0m, credit = 0m, balance = 500m, sortno = 1 },
                    new { date = DateTime.Today.AddDays(-5), refid = "SV-0009", type = "Sale", description = "invoice", debit = 1000m, credit = 0m, balance = 1500m, sortno = 2 }
                }
            }), null, "CustomerToolStripMenuItem");
            Menu(host, "Customer Dashboard");
            AppSession.Do(host, "tap Ledger", "tap Continue");
            // A tablet-wide layout, 1024 by 768, for the ledger's columns.
            LayOut(host, 1024, 768);
            See(host, "Sale Customer Ledger", "CR-0002");
            // List rows are the screen items whose kind ends in " item". Their order on screen is
            // the ledger order checked below.
            var rows = host.Screen.Items.Where(i => i.Kind.EndsWith(" item")).Select(i => i.Text).ToList();
            Assert.Equal(3, rows.Count);
            Assert.Contains("500", rows[0]);
            Assert.Contains("SV-0009", rows[1]);
            Assert.Contains("1,500", rows[1]);
            Assert.Contains("1,200", rows[2]);
        }

        [Fact]
        public void CustomersRemainingStockListsUndeliveredItems()
        {
            // Three remaining-stock rows with item ids that match the Stock() items, so names,
            // units and codes come from the seeded item table.
            using var host = Login(CustomerDashboard(new Dictionary<string, object>
            {
                ["item/GetRemainingStockCustomerByBranch"] = new[]
                {
                    new { itemid = Item1, voucher_ref_id = "SV-0001", name = "Rice 50kg", total_sale = 10m, stock_balance = 3m, date = DateTime.Today },
                    new { itemid = Item1, voucher_ref_id = "SV-0004", name = "Rice 50kg", total_sale = 2m, stock_balance = 1m, date = DateTime.Today },
                    new { itemid = Item2, voucher_ref_id = "SV-0002", name = "Oil 1L", total_sale = 6m, stock_balance = -6m, date = DateTime.Today }
                }
            }), Stock(), "CustomerToolStripMenuItem");
            Menu(host, "Customer Dashboard");
            AppSession.Do(host, "tap Delivery Order");
            LayOut(host);
            // per item, the rows' balances summed: owed to the customer (payable), then owed by the customer (receivable)
            See(host, "Stock Remaining", "Rice 50kg/bag | I001 | 4");
            // Rice's balances sum to 3 + 1 = 4 and show under payable as "Rice 50kg/bag | I001 |
            // 4". Oil's -6 is left out here and appears as 6 only under Receivable Stock.
            Assert.DoesNotContain("Oil 1L", host.Screen.Show());
            AppSession.Do(host, "tap Receivable Stock");
            See(host, "Oil 1L/btl | I002 | 6");
            Assert.DoesNotContain("Rice", host.Screen.Show());
        }

        static readonly Guid Item1 = Guid.Parse("33333333-0000-0000-0000-000000000001"), Item2 = Guid.Parse("33333333-0000-0000-0000-000000000002");
        static readonly Guid Group1 = Guid.Parse("33333333-0000-0000-0000-0000000000a1");
        static readonly Guid Sup1 = Guid.Parse("44444444-0000-0000-0000-000000000001");

        /// <summary>
        /// Tables for stock screens: the default currency and customers, one item group, two items
        /// with codes and units (which the screens join as "Rice 50kg/bag | I001"), and one
        /// supplier, all at the session branch.
        /// </summary>
        static Dictionary<string, object> Stock() => new Dictionary<string, object>
        {
            ["currency"] = Currencies, ["sale_customer"] = Customers,
            ["item_group"] = new object[] { new { groupid = Group1, group_name = "Grocery", branchid = AppSession.BranchId } },
            ["item"] = new object[]
            {
                new { itemid = Item1, item_code = "I001", item_name = "Rice 50kg", unit = "bag", groupid = Group1, item_type = 0, branchid = AppSession.BranchId },
                new { itemid = Item2, item_code = "I002", item_name = "Oil 1L", unit = "btl", groupid = Group1, item_type = 0, branchid = AppSession.BranchId }
            },
            ["purchase_supplier"] = new object[] { new { supplierid = Sup1, supplier_ref_id = "S001", name = "Golden Mill", branches = new[] { AppSession.BranchId } } }
        };

        /// <summary>
        /// Purchase voucher reply row for Sup1. Its amount goes into total_lineamount, not total,
        /// and its due date is fixed 10 days ago.
        /// </summary>
        static object PurchaseVoucher(string no, string type, string currid, decimal total, decimal balance) => new
        {
            voucherid = Guid.NewGuid(), voucher_ref_id = no, invtype = type, supplierid = Sup1, currid, total_lineamount = total, total_payment = total - balance,
            total_balance = balance, invdate = DateTime.Today.AddDays(-20), duedate = DateTime.Today.AddDays(-10), branchid = AppSession.BranchId
        };

        /// <summary>The supplier dashboard's figures and, if given, one route's reply; other routes answer from the seeded tables.</summary>
        static Dictionary<string, object> SupplierDashboard(string route = null, object rows = null)
        {
            // Fixed supplier tile figures. When a route is given, its reply is added even if rows
            // is null.
            var replies = new Dictionary<string, object>
            {
                ["purchase_voucher/GetSupplierDashboard"] = new { credit_amount = 900m, credit_purchase_count = 2, credit_purchase_amount = 800m, credit_purchase_return_count = 1, credit_purchase_return_amount = 50m, purchase_order_count = 2, purchase_order_qty = 9m }
            };
            if (route != null)
                replies[route] = rows;
            return replies;
        }

        [Fact]
        public void SupplierDashboardAndItsCreditPurchasesPerCurrency()
        {
            var tables = Stock();
            // A second supplier with a fresh id is added to the seeded table, so the supplier list
            // offers Silver Oil beside Golden Mill.
            tables["purchase_supplier"] = ((object[])tables["purchase_supplier"])
                .Append(new { supplierid = Guid.NewGuid(), supplier_ref_id = "S002", name = "Silver Oil", branches = new[] { AppSession.BranchId } }).ToArray();
            // Three purchases in two currencies and one return. The credit purchase list is
            // expected to leave the return out.
            var replies = SupplierDashboard("purchase_voucher/GetCreditVouchersOfSupplier", new[]
            {
                PurchaseVoucher("PV-0001", "p", "MMK", 700, 600), PurchaseVoucher("PV-0002", "p", "MMK", 300, 200),
                PurchaseVoucher("PV-0003", "p", "USD", 10, 7.25m), PurchaseVoucher("PR-0001", "r", "MMK", 50, 50)
            });
            // a balance of thousands, as the server sends it ("3980.0"), is shown grouped
            var figures = System.Text.Json.JsonSerializer.SerializeToNode(replies["purchase_voucher/GetSupplierDashboard"]);
            // Setting a decimal with one decimal place makes the node serialize as 3980.0. The
            // dashboard is expected to show it as "3,980".
            figures["credit_amount"] = 3980.0m;
            replies["purchase_voucher/GetSupplierDashboard"] = figures;
            using var host = Login(replies, tables, "SupplierToolStripMenuItem");
            Menu(host, "Supplier Dashboard");
            See(host, "Golden Mill", "Label \"3,980\"");
            AppSession.Do(host, "tap Credit Purchase Voucher");
            LayOut(host);
            // MMK footer: totals 700 + 300 = 1,000 and balances 600 + 200 = 800. USD footer: 10
            // and 7.25.
            See(host, "PV-0001", "group footer \"1,000 | 800\"", "group footer \"10 | 7.25\"", "Golden Mill");
            Assert.DoesNotContain("PR-0001", host.Screen.Show());
            // the dashboard opened from another supplier's detail page shows that supplier
            AppSession.Do(host, "back");
            Menu(host, "Supplier List");
            AppSession.Do(host, "tap Silver Oil");
            // The detail page title is expected with a leading space before the supplier's name.
            See(host, "== PurchaseSupplierDetailPage \" Silver Oil\"");
            AppSession.Do(host, "tap Frame");
            // The dashboard reached from this detail page names S002, Silver Oil rather than the
            // first supplier.
            See(host, "== SupplierDashboardPage", "S002, Silver Oil");
        }
    
        [Fact]
        public void ReceivablesTotalPerCurrencyAndOpenTheCustomersDashboard()
        {
            // Four receivable rows: three for customers in two currencies, and one whose
            // person_type is purchase_supplier.
            using var host = Login(CustomerDashboard(new Dictionary<string, object>
            {
                ["report/Get_Receivable_Customers"] = new object[]
                {
                    new { branchid = AppSession.BranchId, customerid = Cust1, currid = "MMK", total_balance = 300m, overdue_amount = 100m, person_type = "sale_customer" },
                    new { branchid = AppSession.BranchId, customerid = Cust2, currid = "MMK", total_balance = 1200m, overdue_amount = 0m, person_type = "sale_customer" },
                    new { branchid = AppSession.BranchId, customerid = Cust1, currid = "USD", total_balance = 9.5m, overdue_amount = 9.5m, person_type = "sale_customer" },
                    new { branchid = AppSession.BranchId, customerid = Sup1, currid = "MMK", total_balance = 77m, overdue_amount = 0m, person_type = "purchase_supplier" }
                }
            }), null, "RP_ReceivableCustomers", "CustomerToolStripMenuItem");
            Menu(host, "Account Receivable/Payable");
            // per currency, largest balance first, with the summed overdue and balance; the supplier's row is left out
            See(host, "C002,U Ba", "group footer \"100 | 1,500\"", "group footer \"9.5 | 9.5\"");
            // MMK: overdue 100 + 0 = 100 and balance 300 + 1200 = 1,500. USD: 9.5 and 9.5. The
            // supplier's 77 is not counted, which leaves three rows, and C002 comes first with the
            // largest balance, 1200.
            var rows = host.Screen.Items.Where(i => i.Kind.EndsWith(" item")).Select(i => i.Text).ToList();
            Assert.Equal(3, rows.Count);
            Assert.StartsWith("C002,U Ba", rows[0]);
            AppSession.Do(host, "tap C002,U Ba");
            // Tapping the row opens the customer dashboard for that customer, which shows the
            // fixed CustomerDashboard figures.
            See(host, "== SaleCustomerDashboardPage", "C002, U Ba", "Balance | 1,110");
        }

        [Fact]
        public void CashBookListsTheAccountsMovements()
        {
            using var host = Login(new Dictionary<string, object>
            {
                ["report/Get_CashBook"] = new object[]
                {
                    new { date = DateTime.Today, refid = "", type = "Opening", description = "", debit = 0m, credit = 0m, balance = 5000m, sortno = 1, accid = AppSession.AccountId },
                    new { date = DateTime.Today, refid = "CR-0001", type = "Receive", description = "Daw Mya", debit = 700m, credit = 0m, balance = 5700m, sortno = 2, accid = AppSession.AccountId },
                    new { date = DateTime.Today, refid = "EX-0001", type = "Expense", description = "Fuel", debit = 0m, credit = 200m, balance = 5500m, sortno = 3, accid = AppSession.AccountId }
                }
            }, null, "RP_CashBook");
            // Clears unsynced transactions left by earlier tests before the cash book is opened,
            // because they would block it.
            ForgetEarlierTestsVouchers();
            Menu(host, "Cashbook");
            // Each movement row is expected as its type, ref id and description, then the date,
            // then debit and credit. The date is not matched, so only the fragments around it are
            // checked.
            See(host, "== CashBookPage", "\"Opening | ", "\"Receive CR-0001 Daw Mya | ", " | 700 | 0\"", "\"Expense EX-0001 Fuel | ", " | 0 | 200\"");
        }

        [Fact]
        public void StockLedgerAndTheItemsHistory()
        {
            // Per-item ledger figures for both seeded items, plus the history of one item, which
            // is opened below by tapping it.
            using var host = Login(new Dictionary<string, object>
            {
                ["stock_ledger/calculate_all_item_of_abranch_items"] = new object[]
                {
                    new { itemid = Item1, opening = 10m, purchase = 5m, sale = 3m },
                    new { itemid = Item2, opening = 4m, purchase = 0m, sale = 1m }
                },
                ["report/Get_Item_History"] = new object[]
                {
                    new { transaction_id = 2, transaction_type = "Sale", refid = "SV-0001", date = DateTime.Today, description = "Daw Mya", qty = -3m, currid = "MMK" },
                    new { transaction_id = 1, transaction_type = "Purchase", refid = "PV-0001", date = DateTime.Today, description = "Golden Mill", qty = 5m, currid = "MMK" }
                }
            }, Stock(), "cmdMainLedger");
            // Clears unsynced transactions, as for the cash book, because they block the stock
            // ledger too.
            ForgetEarlierTestsVouchers();
            Menu(host, "Stock Ledger");
            See(host, "== StockLedgerListPage", "Rice 50kg", "Oil 1L");
            AppSession.Do(host, "tap Rice 50kg");
            LayOut(host);
            // The detail page is expected to list both history rows, the sale and the purchase.
            See(host, "== StockLedgerDetailPage", "SV-0001", "PV-0001");
        }

        [Fact]
        public void StockBalanceIsKeptForOfflineUse()
        {
            using var host = Login(new Dictionary<string, object>
            {
                ["item/GetItemBalanceByBranchWarehouseAndGroup"] = new object[]
                {
                    new { itemid = Item1, stock_balance = 12m }, new { itemid = Item2, stock_balance = 3m }
                }
            }, Stock(), "cmdItems");
            Menu(host, "Stock Balance");
            See(host, "== StockBalancePage", "Rice 50kg", "12", "Oil 1L");
            // Balances fetched from the server are also stored on the device. Ordered by item code
            // (I001, I002), they are 12 and 3.
            var kept = RalriVio.DataAccess.ItemBalance.GetAsync().Result;
            Assert.Equal(new[] { 12m, 3m }, kept.OrderBy(b => b.item_code).Select(b => b.stock_balance));
            // the server lost (as the network service reports it): another date shows the kept balances
            int Asked() => System.IO.File.ReadAllLines(servers.Log).Count(l => l.Contains("GetItemBalanceByBranchWarehouseAndGroup"));
            // Counts, before going offline, how many balance requests the server log already
            // holds.
            var asked = Asked();
            // Marks the app as cut off from the server. The finally block below sets the flag back
            // to null even if an assertion fails, so later tests in the collection do not inherit
            // it.
            RalriVio.Globals.Variables.IsConnectedWithServer = false;
            try
            {
                AppSession.Do(host, "type DatePicker " + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
                See(host, "Rice 50kg/bag | I001 | 12", "Oil 1L/btl | I002 | 3");
                // No new balance request was logged, so the shown figures came from the stored
                // balances.
                Assert.Equal(asked, Asked());
            }
            finally { RalriVio.Globals.Variables.IsConnectedWithServer = null; }
        }

        [Fact]
        public void StockBalanceDetailOfASerialItemTheServerListsNoCodesFor()
        {
            var tables = Stock();
            // The only item is marked serial.
            tables["item"] = new object[] { new { itemid = Item1, item_code = "I001", item_name = "Rice 50kg", unit = "bag", groupid = Group1, item_type = 0, serial = true, branchid = AppSession.BranchId } };
            // The product-code route answers with null. The detail page is expected to open and
            // show the item without any popup.
            using var host = Login(new Dictionary<string, object>
            {
                ["item/GetItemBalanceByBranchWarehouseAndGroup"] = new object[] { new { itemid = Item1, stock_balance = 12m } },
                ["report/Get_Product_Code_By_Item_Warehouse"] = null
            }, tables, "cmdItems");
            Menu(host, "Stock Balance");
            See(host, "== StockBalancePage", "Rice 50kg");
            AppSession.Do(host, "tap Rice 50kg");
            See(host, "== StockBalanceDetailPage", "I001");
            Assert.DoesNotContain("-- popup", host.Screen.Show());
        }

        [Fact]
        public void SaleTargetsAndTheirDetail()
        {
            var target = Guid.NewGuid();
            // Two active targets for the list, and a single-target reply for the detail of the
            // first one.
            using var host = Login(new Dictionary<string, object>
            {
                ["sale_target/GetByBranch"] = new object[]
                {
                    new { targetid = target, name = "December push", active = true, active_from = DateTime.Today.AddDays(-5), active_to = DateTime.Today.AddDays(20), items = new[] { Item1 } },
                    new { targetid = Guid.NewGuid(), name = "Rainy season", active = true, active_from = DateTime.Today.AddDays(-50), active_to = DateTime.Today.AddDays(50), items = new[] { Item2 } }
                },
                ["sale_target/Get"] = new { targetid = target, name = "December push", active = true, active_from = DateTime.Today.AddDays(-5), active_to = DateTime.Today.AddDays(20), items = new[] { Item1 } }
            }, Stock(), "lblCustomerAward");
            Menu(host, "Sale Target");
            See(host, "== SaleTargetListPage", "December push", "Rainy season");
            AppSession.Do(host, "tap December push");
            LayOut(host);
            // Opens the target's item tab, which is expected to list the target's item by its
            // seeded name.
            AppSession.Do(host, "tap fItem");
            See(host, "== SaleTargetDetailPage", "Rice 50kg");
        }

        [Fact]
        public void TodaysBirthdayCustomers()
        {
            // Cust1 was born exactly 30 years ago today. Cust2's birthday is tomorrow, so only
            // Cust1 counts.
            using var host = Login(new Dictionary<string, object>(), new Dictionary<string, object>
            {
                ["sale_customer"] = new object[]
                {
                    new { customerid = Cust1, customer_ref_id = "C001", name = "Daw Mya", dob = DateTime.Today.AddYears(-30), branches = new[] { AppSession.BranchId } },
                    new { customerid = Cust2, customer_ref_id = "C002", name = "U Ba", dob = DateTime.Today.AddYears(-40).AddDays(1), branches = new[] { AppSession.BranchId } }
                }
            }, "CustomerToolStripMenuItem");
            // the flyout header's gift badge: the login counted today's birthdays into it; its tap lists them
            AppSession.Do(host, "tap Menu");
            // The flyout header dump is expected to show a StackLayout reading "1" followed by a
            // numbered Image item for the gift box.
            Assert.Matches("StackLayout \"1\"\\s+\\d+ Image \"giftbox.png\"", host.Screen.Show());
            AppSession.Do(host, "tap giftbox.png");
            See(host, "== BirthdaySaleCustomerListPage", "Daw Mya");
            Assert.DoesNotContain("U Ba", host.Screen.Show());
        }
    
        [Fact]
        public void CustomersSaleOrdersAndConvertingOneToAnInvoice()
        {
            // Three open orders for U Ba. SO-0001 is built by Voucher, so it is dated 100 days
            // back. SO-0002 and SO-0003 are a day old and carry detail lines to convert.
            Guid order = Guid.NewGuid(), part = Guid.NewGuid();
            var tables = Stock();
            // U Ba is allowed credit with a large limit, so converting the orders into credit
            // invoices is within it.
            tables["sale_customer"] = new object[] { new { customerid = Cust2, customer_ref_id = "C002", name = "U Ba", allowcredit = true, creditlimit_amount = 100000m, branches = new[] { AppSession.BranchId } } };
            tables["sale_voucher"] = new object[]
            {
                Voucher("SO-0001", "o", Cust2, "MMK", 400, 400, 5),
                new
                {
                    voucherid = order, voucher_ref_id = "SO-0002", invtype = "o", customerid = Cust2, currid = "MMK", warehouseid = AppSession.WarehouseId, total_lineamount = 250m,
                    total = 250m, total_balance = 250m, invdate = DateTime.Now.AddDays(-1), branchid = AppSession.BranchId, dirtyat = DateTime.Now.AddDays(-1),
                    sale_vouchers_details = new object[]
                    {
                        new { voucherid = order, detailno = 1, itemid = Item1, item_name = "Rice 50kg", qty = 2m, price = 100m, lineamount = 200m, warehouseid = AppSession.WarehouseId },
                        new { voucherid = order, detailno = 2, itemid = Item2, item_name = "Oil 1L", qty = 5m, price = 10m, lineamount = 50m, warehouseid = AppSession.WarehouseId }
                    }
                },
                new
                {
                    voucherid = part, voucher_ref_id = "SO-0003", invtype = "o", customerid = Cust2, currid = "MMK", curr_rate = 1m, warehouseid = AppSession.WarehouseId, total_lineamount = 320m,
                    total = 320m, total_balance = 320m, invdate = DateTime.Now.AddDays(-1), branchid = AppSession.BranchId, dirtyat = DateTime.Now.AddDays(-1),
                    sale_vouchers_details = new object[]
                    {
                        new { voucherid = part, detailno = 1, itemid = Item1, item_name = "Rice 50kg", barcode = "885001", qty = 3m, price = 100m, lineamount = 300m, warehouseid = AppSession.WarehouseId },
                        new { voucherid = part, detailno = 2, itemid = Item2, item_name = "Oil 1L", qty = 2m, price = 10m, lineamount = 20m, warehouseid = AppSession.WarehouseId }
                    }
                }
            };
            using var host = Login(CustomerDashboard(), tables, "CustomerToolStripMenuItem", "MnuSaleToolStripMenuItem", "MnuSaleOrderToolStripMenuItem");
            Menu(host, "Customer Dashboard");
            AppSession.Do(host, "tap Saler Order");
            LayOut(host);
            // Footer: 400 + 250 + 320 = 970.
            See(host, "== SaleCustomerDashboardDetailPage \"Saler Order\"", "SO-0001", "SO-0002", "SO-0003", "group footer \"970\"");
            // an order older than its validity days is not converted
            AppSession.Do(host, "tap SO-0001");
            See(host, "Convert To Sale Voucher");
            AppSession.Do(host, "tap Convert To Sale Voucher");
            See(host, "Overdue Sale Order Warning");
            AppSession.Do(host, "tap Error Dialog Ok", "tap uncheck.png");
            // a recent one, whole, into a sale invoice: the entry page holds it as a temporary invoice until saved
            AppSession.Do(host, "tap SO-0002", "tap Convert To Sale Voucher", "tap Sale Voucher", "tap Yes", "tap Yes");
            // The whole of SO-0002 appears on the entry page: quantity 2 + 5 = 7 and amount 250.
            See(host, "== SaleVoucherEntryPage", "Customer : C002, U Ba", "Description (Qty: 7)", "Label \"250\"");
            AppSession.Do(host, "tap Save", "tap Yes");
            See(host, "ToolbarItem #tbiLock");
            // Exactly one server row keeps the order's voucher id. It is now an "s" invoice with
            // an SVC1- ref id, it records the order's ref in oinfo, and it carries both of the
            // order's lines unchanged.
            var saved = servers.Rows("sale_voucher").Single(v => (string)v["voucherid"] == order.ToString());
            Assert.Equal("s", (string)saved["invtype"]);
            Assert.StartsWith("SVC1-", (string)saved["voucher_ref_id"]);
            Assert.StartsWith("SO-0002, ", (string)saved["oinfo"]);
            Assert.Equal(250m, (decimal)saved["total"]);
            Assert.Equal(new[] { (Item1.ToString(), 2m, 200m), (Item2.ToString(), 5m, 50m) },
                saved["sale_vouchers_details"].AsArray().Select(d => ((string)d["itemid"], (decimal)d["qty"], (decimal)d["lineamount"])).OrderBy(d => d.Item1));

            // another, partly: the quantity typed on a line's row becomes the invoice line's quantity
            AppSession.Do(host, "back", "tap SO-0003", "tap Convert To Sale Voucher", "tap Sale Voucher", "tap Yes", "tap No");
            // Answering No to the second question leads here to a row per order line. Each row
            // shows the line's ordered and remaining quantity: 3 and 3 for rice, 2 and 2 for oil.
            See(host, "item \"Rice 50kg | 885001 | 3.0 | 3.0\"", "item \"Oil 1L | 2.0 | 2.0\"");
            // Types 1 into the first uncovered Entry, which is the rice row, and keeps oil at 2.
            AppSession.Do(host, "type " + host.Screen.Items.First(i => i.Kind == "Entry" && !i.Covered).Number + " 1", "tap Save");
            // Quantity 1 + 2 = 3 and amount 1 × 100 + 2 × 10 = 120.
            See(host, "== SaleVoucherEntryPage", "Description (Qty: 3)", "Label \"120\"");
            Assert.DoesNotContain("-- popup", host.Screen.Show());
            AppSession.Do(host, "tap Save", "tap Yes");
            See(host, "ToolbarItem #tbiLock");
            saved = servers.Rows("sale_voucher").Single(v => (string)v["voucherid"] == part.ToString());
            // The saved invoice keeps only the typed quantities: rice 1 for 100 and oil 2 for 20.
            Assert.Equal(120m, (decimal)saved["total"]);
            Assert.Equal(new[] { (Item1.ToString(), 1m, 100m), (Item2.ToString(), 2m, 20m) },
                saved["sale_vouchers_details"].AsArray().Select(d => ((string)d["itemid"], (decimal)d["qty"], (decimal)d["lineamount"])).OrderBy(d => d.Item1));
        }

        [Fact]
        public void CustomersUnusedCreditNotes()
        {
            // Two unused credit notes for U Ba.
            using var host = Login(CustomerDashboard(new Dictionary<string, object>
            {
                ["credit_note/GetByCustomerUnUsedByBranch"] = new object[]
                {
                    new { cnoteid = Guid.NewGuid(), cnote_ref_id = "CN-0001", customerid = Cust2, note = "damaged bag", total_amount = 15m, createdate = DateTime.Today },
                    new { cnoteid = Guid.NewGuid(), cnote_ref_id = "CN-0002", customerid = Cust2, note = "price fix", total_amount = 10m, createdate = DateTime.Today }
                }
            }), null, "CustomerToolStripMenuItem");
            Menu(host, "Customer Dashboard");
            AppSession.Do(host, "tap Credit Note");
            LayOut(host);
            // Each note row is expected as its ref id, then the date, then its amount. The date
            // part is not matched.
            See(host, "== SaleCustomerDashboardDetailPage \"Credit Note\"", "CN-0001 | ", " | 15\"", "CN-0002 | ", " | 10\"");
        }

        [Fact]
        public void CustomersActivities()
        {
            // Two activities, two and five hours ago. Their atype values are lower case, and the
            // screen is expected to show them capitalized.
            using var host = Login(CustomerDashboard(new Dictionary<string, object>
            {
                ["sale_customer_activity/GetByCustomerDate"] = new object[]
                {
                    new { aid = Guid.NewGuid(), adate = DateTime.Now.AddHours(-2), customerid = Cust2, atype = "visit", description = "Visited the shop", usedmedia = "", sendto = "" },
                    new { aid = Guid.NewGuid(), adate = DateTime.Now.AddHours(-5), customerid = Cust2, atype = "call", description = "Called about the order", usedmedia = "", sendto = "" }
                }
            }), null, "CustomerToolStripMenuItem");
            Menu(host, "Customer Dashboard");
            See(host, "Customer Activity | 2");
            AppSession.Do(host, "tap Customer Activity");
            LayOut(host, 1024, 768);
            See(host, "== SaleCustomerDashboardDetailPage \"Customer Activity\"", "Visit", "Visited the shop", "Call", "Called about the order");
            // by time of day: the earlier call first
            var rows = host.Screen.Items.Where(i => i.Kind.EndsWith(" item")).Select(i => i.Text).ToList();
            // The call is five hours old and is expected as the first row.
            Assert.Contains("Called about the order", rows[0]);
        }

        [Fact]
        public void SupplierLedger()
        {
            // Two ledger rows, given with sortno 2 before sortno 1.
            var replies = SupplierDashboard("report/Get_Supplier_Ledger", new object[]
            {
                new { date = DateTime.Today.AddDays(-2), refid = "CP-0001", type = "Payment", description = "paid", debit = 200m, credit = 0m, sortno = 2 },
                new { date = DateTime.Today.AddDays(-6), refid = "PV-0001", type = "Purchase", description = "invoice", debit = 0m, credit = 700m, sortno = 1 }
            });
            using var host = Login(replies, Stock());
            Menu(host, "Supplier Dashboard");
            AppSession.Do(host, "tap Supplier Ledger", "tap Continue");
            LayOut(host);
            See(host, "== SupplierDashboardDetailPage \"Supplier Ledger\"", "CP-0001");
            var rows = host.Screen.Items.Where(i => i.Kind.EndsWith(" item")).Select(i => i.Text).ToList();
            Assert.Equal(2, rows.Count);
            // PV-0001, with sortno 1 and the earlier date, is expected first.
            Assert.Contains("PV-0001", rows[0]);
        }

        [Fact]
        public void SuppliersRemainingStock()
        {
            // Remaining-stock reply for the supplier, one row per seeded item.
            using var host = Login(SupplierDashboard("item/GetRemainingStockSupplierByBranch", new object[]
            {
                new { itemid = Item1, voucher_ref_id = "PV-0001", name = "Rice 50kg", stock_balance = 8m, date = DateTime.Today },
                new { itemid = Item2, voucher_ref_id = "PV-0002", name = "Oil 1L", stock_balance = 2m, date = DateTime.Today }
            }), Stock());
            Menu(host, "Supplier Dashboard");
            AppSession.Do(host, "tap Delivery Order");
            LayOut(host);
            See(host, "== SupplierDashboardDetailPage", "Rice 50kg", "Oil 1L");
        }
    
        [Fact]
        public void CustomersWarranties()
        {
            using var host = Login(CustomerDashboard(new Dictionary<string, object>
            {
                ["warranty/GetByCustomerBranchDate"] = new object[]
                {
                    new { warrantyid = Guid.NewGuid(), warranty_ref_id = "WR-0002", warranty_no = "WR-0002", wdate = DateTime.Today, customerid = Cust2, branchid = AppSession.BranchId },
                    new { warrantyid = Guid.NewGuid(), warranty_ref_id = "WR-0001", warranty_no = "WR-0001", wdate = DateTime.Today.AddDays(-1), customerid = Cust2, branchid = AppSession.BranchId }
                }
            }), null, "CustomerToolStripMenuItem");
            Menu(host, "Customer Dashboard");
            See(host, "Warranty | 2");
            AppSession.Do(host, "tap fWarranty");
            LayOut(host);
            See(host, "== SaleCustomerDashboardDetailPage \"Warranty\"", "WR-0001", "WR-0002");
            var rows = host.Screen.Items.Where(i => i.Kind.EndsWith(" item")).Select(i => i.Text).ToList();
            Assert.Contains("WR-0001", rows[0]);
        }

        [Fact]
        public void DashboardsReturnTileListsThePeriodsReturns()
        {
            using var host = Login(new Dictionary<string, object>
            {
                ["sale_voucher/GetMobileDashboard"] = new { NumberOfVouchers = 0, ReturnCount = 2 },
                ["sale_voucher/GetNumberOfVoucherDetail/r"] = new[] { Voucher("SR-0001", "r", Cust1, "MMK", 30, 30, 5), Voucher("SR-0002", "r", Cust2, "MMK", 45, 45, 5) }
            });
            // Both returns, 30 and 45, come from the ".../r" detail route that this tile reads.
            AppSession.Do(host, "tap fSaleReturnVoucher");
            LayOut(host);
            // returns count against the balance
            See(host, "== SaleCustomerDashboardDetailPage \"Sale Return Voucher\"", "SR-0001", "SR-0002", "group footer \"75 | -75\"");
        }

        [Fact]
        public void SuppliersPurchaseOrdersAndConvertingOneToAnInvoice()
        {
            var order = Guid.NewGuid();
            var tables = Stock();
            // PO-0001 has detail lines to convert. PO-0002 is a header-only order built by
            // PurchaseVoucher.
            tables["purchase_voucher"] = new object[]
            {
                new
                {
                    voucherid = order, voucher_ref_id = "PO-0001", invtype = "o", supplierid = Sup1, currid = "MMK", warehouseid = AppSession.WarehouseId, total_lineamount = 500m,
                    total = 500m, total_balance = 500m, invdate = DateTime.Today.AddDays(-2), branchid = AppSession.BranchId, dirtyat = DateTime.Now.AddDays(-2),
                    purchase_vouchers_details = new object[]
                    {
                        new { voucherid = order, detailno = 1, itemid = Item1, item_name = "Rice 50kg", qty = 4m, price = 100m, lineamount = 400m, warehouseid = AppSession.WarehouseId },
                        new { voucherid = order, detailno = 2, itemid = Item2, item_name = "Oil 1L", qty = 5m, price = 20m, lineamount = 100m, warehouseid = AppSession.WarehouseId }
                    }
                },
                PurchaseVoucher("PO-0002", "o", "MMK", 120, 120)
            };
            using var host = Login(SupplierDashboard(), tables, "MnuPurchaseToolStripMenuItem");
            Menu(host, "Supplier Dashboard");
            AppSession.Do(host, "tap Purchase Order");
            LayOut(host);
            // The footer is matched only up to 620 (500 + 120), so whatever follows it in that
            // footer is not checked.
            See(host, "== SupplierDashboardDetailPage \"Purchase Order\"", "PO-0001", "PO-0002", "group footer \"620");
            // the whole order into an invoice: saved, then opened on the entry page and saved again there
            AppSession.Do(host, "tap PO-0001", "tap Convert To Purchase Voucher", "tap Yes", "tap Yes");
            // The converted invoice opens with a PVC1- ref id, the supplier, both lines with
            // amount, quantity and price, and a total of 500.
            See(host, "== PurchaseVoucherEntryPage \"PVC1-", "Supplier : S001, Golden Mill", "Rice 50kg/bag | 400 | 4 |  x  | 100 MMK", "Oil 1L/btl | 100 | 5 |  x  | 20 MMK", "Label \"500\"");
            AppSession.Do(host, "tap Save");
            // the invoice takes the order's place: the same voucher id, now a purchase
            var saved = servers.Rows("purchase_voucher").Single(v => (string)v["voucherid"] == order.ToString());
            // Same id, now "p", with a PVC1- ref id, a total of 500, and the order's two lines
            // unchanged.
            Assert.Equal("p", (string)saved["invtype"]);
            Assert.StartsWith("PVC1-", (string)saved["voucher_ref_id"]);
            Assert.Equal(500m, (decimal)saved["total"]);
            Assert.Equal(new[] { (Item1.ToString(), 4m, 400m), (Item2.ToString(), 5m, 100m) },
                saved["purchase_vouchers_details"].AsArray().Select(d => ((string)d["itemid"], (decimal)d["qty"], (decimal)d["lineamount"])).OrderBy(d => d.Item1));
            // The order that was not converted is still an "o" on the server.
            Assert.Equal("o", (string)servers.Rows("purchase_voucher").Single(v => (string)v["voucher_ref_id"] == "PO-0002")["invtype"]);
        }

        [Fact]
        public void ConsignmentLedgerClosingPerItem()
        {
            // Both customers are marked as consignment customers.
            var tables = Stock();
            tables["sale_customer"] = new object[]
            {
                new { customerid = Cust1, customer_ref_id = "C001", name = "Daw Mya", is_consign = true, branches = new[] { AppSession.BranchId } },
                new { customerid = Cust2, customer_ref_id = "C002", name = "U Ba", is_consign = true, branches = new[] { AppSession.BranchId } }
            };
            using var host = Login(CustomerDashboard(new Dictionary<string, object>
            {
                ["stock_ledger/GetSaleConsignLedgerByCustomer"] = new object[]
                {
                    new { itemid = Item2, itemname = "Oil 1L", opening = 2m, consign = 10m, sale = 4m, consign_return = 1m },
                    new { itemid = Item1, itemname = "Rice 50kg", opening = 5m, consign = 0m, sale = 2m, consign_return = 0m }
                }
            }), tables, "CustomerToolStripMenuItem");
            Menu(host, "Customer Dashboard");
            AppSession.Do(host, "tap Consign Ledger", "tap Continue");
            LayOut(host);
            See(host, "== SaleCustomerDashboardDetailPage \"Consign Ledger\"", "Rice 50kg");
            var rows = host.Screen.Items.Where(i => i.Kind.EndsWith(" item")).Select(i => i.Text).ToList();
            Assert.Equal(2, rows.Count);
            // by item name, closing = opening + consigned - sold - returned
            Assert.Contains("Oil 1L", rows[0]);
            // Oil: 2 + 10 - 4 - 1 = 7. Rice: 5 + 0 - 2 - 0 = 3. The reply already lists Oil first,
            // so reply order and name order agree here.
            Assert.Contains("| 10 | 4 | 1 | 7 |", rows[0]);
            Assert.Contains("| 0 | 2 | 0 | 3 |", rows[1]);
        }
    }
}
