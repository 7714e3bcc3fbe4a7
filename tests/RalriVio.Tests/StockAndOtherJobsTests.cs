/*
 * Drives the app on a scripted device host through item, stock, scheme, expense, transfer, task,
 * chat, newsfeed, settings and offline-sync screens, then checks both the screen dump and the rows
 * the server fixture recorded. Each test builds seed tables from anonymous objects, often through
 * a JsonNode so columns can be added, and passes them to AppSession.Seed with a list of names and
 * canned route replies. It then logs in behind the licence gate and issues "tap", "type", "back"
 * and "answer" commands. Offline cases save through SaveWithoutNetwork, and a sync started from
 * the item list prompt or the logout prompt uploads what the phone kept. Waits return false on
 * timeout, so each is wrapped in Assert.True with the screen or AppSession.Why as the failure
 * text, and xUnit runs the tests of this collection one at a time over shared static app state.
 */
using System;
using System.IO;
using System.Linq;
using DeviceStandIn;
using RalriVio.Tests.Infrastructure;
using Xunit;

namespace RalriVio.Tests
{
    /// <summary>
    /// Jobs (items, stock, promotions, expenses, accounts, tasks, chat, newsfeed, sync) on the device
    /// stand-in, behind the licence gate, against the server stand-ins seeded here.
    /// </summary>
    [Collection("RalriVio core statics")]
    public class StockAndOtherJobsTests
    {
        /// <summary>
        /// Fixed ids let assertions compare server rows with Soap.ToString() or Rice.ToString(),
        /// and let Catalogue, Schemes, the transfer seed and the blob names in
        /// ItemImagesInBlobStorage all point at the same two items.
        /// </summary>
        static readonly Guid Soap = Guid.Parse("22222222-0000-0000-0000-000000000001"), Rice = Guid.Parse("22222222-0000-0000-0000-000000000002");
        /// <summary>
        /// The fixture is shared across tests: Rows(table) reads what reached the server, and
        /// ErpUrl is where ServerSave posts directly. It is also handed to AppSession for login and
        /// for the Why failure text.
        /// </summary>
        readonly ServerFixture servers;

        /// <summary>
        /// xUnit builds a new instance for each test, so only the reference is stored here; the
        /// server rows it exposes persist between tests, which is why each assertion counts only
        /// the rows its own test expects.
        /// </summary>
        public StockAndOtherJobsTests(ServerFixture servers)
        {
            this.servers = servers;
        }

        /// <summary>Two items with their prices in the branch and a price type (in the seed's currency).</summary>
        static object Catalogue()
        {
            // Read at call time so every seeded row carries the branch the session logs into.
            var b = AppSession.BranchId;
            // Serialized by System.Text.Json, so property names become table and column names.
            // Both price rows point at price type 1, and the list renders name/unit with the price
            // and currency, for example Soap, pcs, 1500 and MMK shown as "Soap/pcs | 1,500 MMK".
            return new
            {
                price_type = new[] { new { priceid = 1, price_name = "Retail", currid = "MMK", show_in_pos = true, branchid = b } },
                item = new[]
                {
                    new { itemid = Soap, item_name = "Soap", item_code = "S-01", unit = "pcs", branchid = b },
                    new { itemid = Rice, item_name = "Rice", item_code = "R-01", unit = "bag", branchid = b },
                },
                item_price = new[]
                {
                    new { rowid = Guid.NewGuid(), itemid = Soap, priceid = 1, price = 1500m, branchid = b },
                    new { rowid = Guid.NewGuid(), itemid = Rice, priceid = 1, price = 42000m, branchid = b },
                },
            };
        }

        /// <summary>
        /// Only Rice gets a group, so choosing Grains must hide Soap, while the search "ri" also
        /// leaves Rice alone because no Soap field shown here contains those letters.
        /// </summary>
        [Fact]
        public void ItemListShowsPricesFiltersAndOpensDetails()
        {
            // Rice in the item group Grains
            var tables = System.Text.Json.JsonSerializer.SerializeToNode(Catalogue());
            // A JsonNode is used because the anonymous item type has no groupid or description;
            // index 1 is Rice, following the order in Catalogue.
            var grains = Guid.NewGuid();
            // Stored as a string so it matches the form the group row's Guid takes when
            // serialized.
            tables["item"][1]["groupid"] = grains.ToString();
            tables["item"][1]["description"] = "Long grain";
            tables["item_group"] = System.Text.Json.JsonSerializer.SerializeToNode(new[] { new { groupid = grains, group_name = "Grains", branchid = AppSession.BranchId } });
            // The using disposes the host when the test ends; "cmdItems" is the name this test
            // passes so the Item List entry is available.
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(new[] { "cmdItems" }, tables));
            AppSession.Do(host, "tap Menu", "tap Item List");
            Assert.True(host.Screen.WaitForText("Soap/pcs | 1,500 MMK", AppSession.Wait), AppSession.Why(host, servers));
            Assert.Contains("Rice/bag | 42,000 MMK", host.Screen.Show());

            // the group filter, then all groups again
            AppSession.Do(host, "tap pmpGroup", "tap Grains");
            // The test waits for Soap to vanish rather than for Rice to appear, because Rice is
            // already on screen and its presence alone would not prove the filter ran.
            Assert.True(host.Screen.WaitFor(s => !s.Contains("Soap/pcs"), AppSession.Wait), host.Screen.Show());
            Assert.Contains("Rice/bag | 42,000 MMK", host.Screen.Show());
            // The "- All -" entry clears the group filter, and Soap's row coming back proves it.
            AppSession.Do(host, "tap pmpGroup", "tap - All -");
            Assert.True(host.Screen.WaitForText("Soap/pcs | 1,500 MMK", AppSession.Wait), host.Screen.Show());

            // Typing into sbSearch filters by text; "ri" matches Rice but none of Soap's name,
            // code or unit.
            AppSession.Do(host, "type sbSearch ri");
            Assert.True(host.Screen.WaitFor(s => !s.Contains("Soap/pcs"), AppSession.Wait), host.Screen.Show());
            Assert.Contains("Rice/bag | 42,000 MMK", host.Screen.Show());

            // A row is tapped by its full display text, the same string the list assertion
            // matched.
            AppSession.Do(host, "tap Rice/bag | 42,000 MMK");
            Assert.True(host.Screen.WaitForText("== ItemDetailPage", AppSession.Wait), host.Screen.Show());
            // The screen dump quotes view values, so the quotes keep "R-01" from matching inside
            // other text.
            Assert.Contains("\"R-01\"", host.Screen.Show());
            Assert.Contains("\"bag\"", host.Screen.Show());
            // the item's name, its price in the chosen price type and its description
            foreach (var text in new[] { "Label \"Rice\"", "Label \"42,000 MMK\"", "Label \"Long grain\"" })
                Assert.True(host.Screen.WaitForText(text, AppSession.Wait), host.Screen.Show());
        }

        /// <summary>
        /// Walks an online stock adjustment from entry to the server and back into the list.
        /// </summary>
        [Fact]
        public void StockAdjustmentSavedOnlineReachesServerAndList()
        {
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(new[] { "cmdStockAdjustment" }, Catalogue()));
            // "type 15 -3" writes -3 into the view numbered 15 in the screen dump, the quantity
            // field on this page; the Lock toolbar item appearing after Save is the sign the
            // record was saved.
            AppSession.Do(host, "tap Menu", "tap Stock Adjustment", "tap Add", "tap slItemGesture", "tap Soap/pcs | S-01", "type 15 -3", "tap Save");
            Assert.True(host.Screen.WaitForText("ToolbarItem \"Lock\"", AppSession.Wait), AppSession.Why(host, servers));

            // Assert.Single fails if the save produced no row or a duplicate, so one Save must
            // send exactly one adjustment.
            var row = Assert.Single(servers.Rows("stock_adjustment"));
            Assert.Equal(Soap.ToString(), (string)row["itemid"]);
            Assert.Equal(-3m, (decimal)row["qty"]);
            // No warehouse is picked in the script, so the row must carry the session's warehouse.
            Assert.Equal(AppSession.WarehouseId.ToString(), (string)row["warehouseid"]);

            AppSession.Do(host, "back");
            // After "back" the list must show the reference id the server row holds, which ties
            // the list entry to the uploaded record.
            Assert.True(host.Screen.WaitForText("CollectionView item \"" + (string)row["stock_adjust_ref_id"], AppSession.Wait), host.Screen.Show());
        }

        /// <summary>
        /// Checks that a reduction on an expiry-tracked item records which lot it came from.
        /// </summary>
        [Fact]
        public void NegativeAdjustmentTakesItsQuantityFromTheChosenExpiryLot()
        {
            // Soap is expiry tracked, with a lot of 10 in the store
            var tables = System.Text.Json.JsonSerializer.SerializeToNode(Catalogue());
            // Index 0 is Soap in Catalogue's order; turning expire on is what makes the page offer
            // "Add Expire Date".
            tables["item"][0]["expire"] = true;
            // The canned reply for the lot lookup route returns one lot six months ahead with a
            // balance of 10, which the picker shows as "( 10 )".
            var replies = new System.Collections.Generic.Dictionary<string, object> { ["report/Get_Item_Expire_By_Item_Warehouse"] = new[] { new { expire = DateTime.Today.AddMonths(6), balance = 10m } } };
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(new[] { "cmdStockAdjustment" }, tables, replies));
            // The quantity typed is -3 and the lot is chosen by its balance text before Save.
            AppSession.Do(host, "tap Menu", "tap Stock Adjustment", "tap Add", "tap slItemGesture", "tap Soap/pcs | S-01", "type 15 -3", "tap Add Expire Date", "tap edit_options.png", "tap ( 10 )", "tap Save");
            Assert.True(host.Screen.WaitForText("ToolbarItem \"Lock\"", AppSession.Wait), AppSession.Why(host, servers));

            // The inner Single demands one adjustment on the server, the outer one exactly one
            // expiry line under it.
            var expire = Assert.Single(Assert.Single(servers.Rows("stock_adjustment"))["stock_adjustment_expires"].AsArray());
            // The lot line holds 3, the size of the -3 reduction, not the signed value, together
            // with the lot's date from the reply.
            Assert.Equal((DateTime.Today.AddMonths(6), 3m), ((DateTime)expire["expire"], (decimal)expire["qty"]));
        }


        /// <summary>With the phone's network off (airplane mode), the commands save a record: it is kept on the phone. The network comes back after.</summary>
        static void SaveWithoutNetwork(DeviceHost host, params string[] commands)
        {
            // The network is cut only for the commands below, so the save must take the offline
            // path and keep the record on the phone.
            AppSession.Do(host, "network off");
            try
            {
                AppSession.Do(host, commands);
                // The Lock toolbar item means the local save finished; the caller asserts
                // separately that nothing reached the server.
                Assert.True(host.Screen.WaitForText("ToolbarItem \"Lock\"", AppSession.Wait), host.Screen.Show());
            }
            finally
            {
                // In finally, so the network comes back even when the save or its wait fails, and
                // later commands and tests see an online phone; the raw Execute is used here
                // rather than AppSession.Do.
                host.Screen.Execute("network on");
            }
        }

        /// <summary>What the office adds on the server meanwhile (a POST to the ERP stand-in, as the desktop does).</summary>
        void ServerSave(string route, object row)
        {
            // Writes a row straight to the server without the app, so the phone only learns of it
            // through a sync.
            using var http = new System.Net.Http.HttpClient();
            var body = new System.Net.Http.StringContent(System.Text.Json.JsonSerializer.Serialize(row), System.Text.Encoding.UTF8, "application/json");
            // Blocks on .Result and requires a success status, so a rejected seed row fails the
            // test here rather than later in the sync counts.
            Assert.True(http.PostAsync(servers.ErpUrl + "/api/" + route, body).Result.IsSuccessStatusCode);
        }

        /// <summary>
        /// Covers the server-requested sync: two records saved offline go up, and the masters come
        /// back including rows the office added meanwhile.
        /// </summary>
        [Fact]
        public void PleaseSyncUploadsOfflineRecordsAndReloadsMasters()
        {
            // The reply for GetPleaseSync is a time a day ahead, and the app reacts to it later by
            // offering the sync from the item list.
            var replies = new System.Collections.Generic.Dictionary<string, object> { ["program_option/GetPleaseSync"] = DateTime.Now.AddDays(1) };
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(new[] { "cmdStockAdjustment", "cmdItems", "TaskList" }, Catalogue(), replies));

            // saved while the phone has no network: kept on the phone only
            SaveWithoutNetwork(host, "tap Menu", "tap Stock Adjustment", "tap Add", "tap slItemGesture", "tap Rice/bag | R-01", "type 15 4", "tap Save");
            // The first save leaves the Lock page open, so "back" comes first.
            SaveWithoutNetwork(host, "back", "tap Menu", "tap Task", "tap Add", "type veDescription Count the shelves", "tap Save");
            // Both stay empty because both saves happened with the network off.
            Assert.Empty(servers.Rows("stock_adjustment"));
            Assert.Empty(servers.Rows("task"));
            // meanwhile the office adds an item and a task on the server
            ServerSave("item/Save", new { itemid = Guid.NewGuid(), item_name = "Tea", item_code = "T-01", unit = "box", branchid = AppSession.BranchId });
            // The task numbers follow a "C1-" + yyMMdd + five-digit counter form; the office takes
            // counter 00001 so the phone's task must get the next one.
            var today = DateTime.Now.ToString("yyMMdd");
            ServerSave("task/Save", new { taskid = Guid.NewGuid(), manualid = "C1-" + today + "00001", description = "Price the tea" });

            // the server asks for a sync: opening the item list leads to the sync popup
            AppSession.Do(host, "back", "tap Menu", "tap Item List");
            // Opening the item list after the sync request shows the Go To Offline Data button,
            // which leads to the sync popup.
            Assert.True(host.Screen.WaitForText("MyButton \"Go To Offline Data\"", AppSession.Wait), AppSession.Why(host, servers));
            AppSession.Do(host, "tap Go To Offline Data");
            Assert.True(host.Screen.WaitForText("-- popup DataSyncPage", AppSession.Wait), host.Screen.Show());
            // The Close button appears only once the sync has run, so the counts below are final.
            Assert.True(host.Screen.WaitForText("MyButton \"Close\"", AppSession.Wait), AppSession.Why(host, servers));
            // each of the 35 rows is named, and no row's spinner still turns
            var rows = host.Screen.Items.Where(i => !i.Covered && i.Kind == "SyncFrame").Select(i => i.Text).ToList();
            Assert.Equal(35, rows.Count);
            // Each row is a capitalized name with an optional " | n/m to sync" or " | n to sync"
            // suffix, so a blank or half-drawn row fails.
            Assert.All(rows, r => Assert.Matches(@"^[A-Z][A-Za-z0-9 ]+( \| [0-9/]+ to sync)?$", r));
            // "1/1" reads as one of one record uploaded, the offline adjustment; the refused case
            // below shows "0/1".
            Assert.Contains("Stock Adjustment | 1/1 to sync", rows);
            Assert.Contains("Task | 1/1 to sync", rows);
            // Three items come back: the two seeded ones plus Tea from ServerSave.
            Assert.Contains("Item | 3 to sync", rows);
            // A visible ActivityIndicator would mean some row had not finished.
            Assert.DoesNotContain(host.Screen.Items, i => !i.Covered && i.Kind == "ActivityIndicator");
            AppSession.Do(host, "tap Close");
            // The rows are read only after the popup closes.
            Assert.True(host.Screen.WaitFor(s => !s.Contains("-- popup DataSyncPage"), AppSession.Wait), host.Screen.Show());

            // Exactly one adjustment now sits on the server: the offline Rice adjustment with
            // quantity 4.
            var row = Assert.Single(servers.Rows("stock_adjustment"));
            Assert.Equal(Rice.ToString(), (string)row["itemid"]);
            Assert.Equal(4m, (decimal)row["qty"]);
            // the task takes the server's next number
            Assert.Equal("C1-" + today + "00002", (string)servers.Rows("task").Single(t => (string)t["description"] == "Count the shelves")["manualid"]);
            // the adjustment list no longer shows the uploaded adjustment, and the reloaded items offer the new one
            AppSession.Do(host, "tap Menu", "tap Stock Adjustment");
            // Waits until no list row begins with "AJC1-", the reference the offline adjustment
            // carried, since uploaded adjustments leave the local list.
            Assert.True(host.Screen.WaitFor(s => !s.Contains("CollectionView item \"AJC1-"), AppSession.Wait), host.Screen.Show());
            AppSession.Do(host, "tap Add", "tap slItemGesture");
            // Tea is offered in the item picker only if the masters were reloaded during the sync.
            Assert.True(host.Screen.WaitForText("Tea/box | T-01", AppSession.Wait), host.Screen.Show());
        }

        [Fact]
        public void ChatOpensTheMessagingAppLoggedInAsTheUser()
        {
            // The "version" reply carries the app id APP1 that the chat URL must contain, and
            // turns cloud storage on.
            var replies = new System.Collections.Generic.Dictionary<string, object>
            {
                ["version"] = new { App = new { appid = "APP1", bname = "Acme Trading", cloudstorage_use = true }, Version = new { app_mobile = 1.0m } }
            };
            // OpenLoginPage rather than LoginBehindGate, because the business has to be picked on
            // the login page for its settings to be read.
            using var host = AppSession.OpenLoginPage(servers, AppSession.Seed(new[] { "allowToChat" }, null, replies));
            // the business is (re)chosen, so the app takes this server's settings (cloud storage in use)
            if (host.Screen.Show().Contains("\"Click Set Up Business\""))
                AppSession.RegisterBusiness(host, servers);
            else
                AppSession.Do(host, "tap slServerIp", "tap Acme");
            // The user id and password come from AppSession, the same account the other tests log
            // in with.
            AppSession.Do(host, "type entUserId " + AppSession.UserId, "type entPassword " + AppSession.Password, "tap fLogin");
            Assert.True(host.Screen.WaitForText("== DashboardPage", AppSession.Wait), AppSession.Why(host, servers));
            AppSession.Do(host, "tap Menu", "tap scChatting");
            Assert.True(host.Screen.WaitForText("== ChattingPage", AppSession.Wait), AppSession.Why(host, servers));
            // Single fails if the page holds no WebView or more than one.
            var web = host.Screen.Show().Split('\n').Single(l => l.Contains("WebView"));
            // The URL base comes from RALRIVIO_MESSAGING_URL, and the user, app and branch are
            // passed as query parameters.
            Assert.Contains("\"" + Environment.GetEnvironmentVariable("RALRIVIO_MESSAGING_URL") + "/#/exlogin/?appuserid=", web);
            Assert.Contains("&appid=APP1&", web);
            Assert.Contains("&branchid=" + AppSession.BranchId + "&", web);
            // Guards against an empty token value ahead of the next parameter.
            Assert.DoesNotContain("token=&", web);
        }

        [Fact]
        public void NewsfeedOpensTheNewsPageWithTheUsersTokens()
        {
            // A bare seed is enough: the newsfeed needs no tables or names.
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed());
            AppSession.Do(host, "tap Menu", "tap Newsfeed");
            Assert.True(host.Screen.WaitForText("== NewsFeedPage", AppSession.Wait), AppSession.Why(host, servers));
            var web = host.Screen.Show().Split('\n').Single(l => l.Contains("WebView"));
            // The id parameter is the user's row id from AppSession, not the login id used by the
            // chat URL.
            Assert.Contains("\"" + Environment.GetEnvironmentVariable("RALRIVIO_NEWSFEED_URL") + "?appId=APP1&id=" + AppSession.UserRowId + "&token=", web);
            Assert.DoesNotContain("token=&", web);
            // type=mobile must be the last parameter, closing the quoted URL.
            Assert.Contains("&type=mobile\"", web);
        }

        /// <summary>The branch's price schemes: a promotion, a V2 promotion, a demand discount and amount, a discount on payment.</summary>
        static object Schemes()
        {
            // Every scheme is active from yesterday to thirty days ahead, so today falls inside
            // each window and the lists show them.
            var b = AppSession.BranchId;
            DateTime from = DateTime.Today.AddDays(-1), to = DateTime.Today.AddDays(30);
            // Each of the five schemes names the session branch, and the V2 promotion also names
            // the customer type "Retail".
            return new
            {
                price_type = new[] { new { priceid = 1, price_name = "Retail", currid = "MMK", show_in_pos = true, branchid = b } },
                item = new[] { new { itemid = Soap, item_name = "Soap", item_code = "S-01", unit = "pcs", branchid = b }, new { itemid = Rice, item_name = "Rice", item_code = "R-01", unit = "bag", branchid = b } },
                promotion = new[] { new { promotionid = Guid.NewGuid(), name = "Soap Week", pro_type = "DP", discount = 10m, active = true, active_from = from, active_to = to, promotion_items = new[] { Soap }, promotion_branches = new[] { b } } },
                promotion2 = new[] { new { promotion2id = Guid.NewGuid(), name = "Buy Rice Get Soap", active = true, active_from = from, active_to = to, branches = new[] { b }, custypes = new[] { "Retail" },
                    items = new[] { new { buyitemid = Rice, buyqty = 2m, giveitemid = Soap, giveqty = 1m, pro_type = "FQ", pro_value = 0m } } } },
                demand_discount = new[] { new { demandid = Guid.NewGuid(), name = "Bulk Soap", discount = 5m, priceid = 1, active = true, active_from = from, active_to = to, demand_discount_branches = new[] { b },
                    demand_discount_items = new object[0] } },
                demand_amount = new[] { new { demandid = Guid.NewGuid(), name = "Big Basket", priceid = 1, active = true, active_from = from, active_to = to, demand_amount_branches = new[] { b }, demand_amount_items = new object[0] } },
                discount_onpayment = new[] { new { discountid = Guid.NewGuid(), withinday = 7, discountpercent = 2m, active = true, branches = new[] { b } } },
            };
        }

        /// <summary>
        /// The five form names handed to Seed in every scheme test, so one seed serves all five
        /// list tests.
        /// </summary>
        static readonly string[] SchemeForms = { "lblTitleOfPromotionPlan", "lblTitleOfPromotionPlan2", "lblTitleOfDemandDiscount", "lblTitleOfDemandDiscountAmount", "lblTitleOfDiscountOnPayment" };

        /// <summary>Opens a menu entry and waits for the list row that starts with the text.</summary>
        string OpenListRow(DeviceHost host, string menu, string row)
        {
            AppSession.Do(host, "tap Menu", "tap " + menu);
            // Only the row's prefix is known to the caller, such as "Soap Week | " with the rest
            // of the row after it.
            Assert.True(host.Screen.WaitForText("CollectionView item \"" + row, AppSession.Wait), AppSession.Why(host, servers));
            // First picks the earliest matching line when several rows share the prefix.
            return host.Screen.Show().Split('\n').First(l => l.Contains("CollectionView item \"" + row));
        }

        [Fact]
        public void PromotionListOpensThePromotionWithItsItems()
        {
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(SchemeForms, Schemes()));
            var row = OpenListRow(host, "Promotion", "Soap Week | ");
            // Substring from the first quote keeps the quoted text, and Trim('"') drops both
            // quotes, so a line ending in "Soap Week | x" yields Soap Week | x to tap.
            AppSession.Do(host, "tap " + row.Substring(row.IndexOf('"')).Trim('"'));
            Assert.True(host.Screen.WaitForText("== PromotionDetailPage", AppSession.Wait), host.Screen.Show());
            Assert.True(host.Screen.WaitForText("Label \"Soap/pcs\"", AppSession.Wait), host.Screen.Show());
            // The end date is the promotion's active_to from Schemes, thirty days ahead, in
            // day/month/year form.
            Assert.Contains("Label \"" + DateTime.Today.AddDays(30).ToString("dd/MM/yyyy"), host.Screen.Show());
        }

        [Fact]
        public void PromotionSetupV2ListsTheBranchsPromotions()
        {
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(SchemeForms, Schemes()));
            // Only the row's presence is checked: the V2 promotion must appear in the list for
            // this branch.
            OpenListRow(host, "Promotion Setup V2", "Buy Rice Get Soap | ");
        }

        [Fact]
        public void DemandDiscountsListTheQtySchemes()
        {
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(SchemeForms, Schemes()));
            OpenListRow(host, "Demand Discount", "Bulk Soap | ");
        }

        [Fact]
        public void DemandAmountsListTheAmountSchemes()
        {
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(SchemeForms, Schemes()));
            OpenListRow(host, "Demand Amount", "Big Basket | ");
        }

        [Fact]
        public void DiscountOnPaymentListsDaysAndPercent()
        {
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(SchemeForms, Schemes()));
            // The row pairs withinday 7 with discountpercent 2 from Schemes.
            OpenListRow(host, "Discount On Payment", "7 | 2%");
        }

        static readonly Guid Travel = Guid.Parse("22222222-0000-0000-0000-000000000040"), Fares = Guid.Parse("22222222-0000-0000-0000-000000000041");
        static readonly Guid Commission = Guid.Parse("22222222-0000-0000-0000-000000000042"), Fees = Guid.Parse("22222222-0000-0000-0000-000000000043");

        /// <summary>An expense group (EX) and an other-income group (OI) for the user's level, with a title each.</summary>
        static object ExpenseGroups() => new
        {
            expense_group = new[]
            {
                new { expensegroupid = Travel, description = "Travel", typeofgroup = "EX", acc_no = "6100", levels = new[] { AppSession.UserLevelId } },
                new { expensegroupid = Commission, description = "Commission", typeofgroup = "OI", acc_no = "4100", levels = new[] { AppSession.UserLevelId } },
            },
            expense_sub = new[]
            {
                new { expensesubid = Fares, description = "Bus fares", expensegroupid = Travel, acc_no = "6101", branches = new[] { AppSession.BranchId } },
                new { expensesubid = Fees, description = "Agent fees", expensegroupid = Commission, acc_no = "4101", branches = new[] { AppSession.BranchId } },
            },
        };

        [Fact]
        public void ExpenseSavedOnlineReachesServer()
        {
            // "cmdExpenseAndOthersIncome" opens both the Expense and the Other Income pages used
            // below.
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(new[] { "cmdExpenseAndOthersIncome" }, ExpenseGroups()));
            AppSession.Do(host, "tap Menu", "tap Expense", "tap Add");
            // Bus fares is the only expense sub, so the page starts with it chosen and the test
            // never picks one.
            Assert.True(host.Screen.WaitForText("\"6101 - Bus fares\"", AppSession.Wait), AppSession.Why(host, servers));
            // The amount goes into the view numbered 19 in the dump.
            AppSession.Do(host, "type 19 2500", "type meDescription Taxi to market", "tap Save");
            // The predicate ignores the screen and polls the server, so the wait ends once the row
            // arrives.
            Assert.True(host.Screen.WaitFor(s => servers.Rows("expense").Count == 1, AppSession.Wait), AppSession.Why(host, servers));

            var row = servers.Rows("expense").Single();
            Assert.Equal(2500m, (decimal)row["payment"]);
            Assert.Equal(Fares.ToString(), (string)row["expensesubid"]);
            // The journal type follows the group kind; the other-income test expects a different
            // one.
            Assert.Equal("EX-CP", (string)row["journaltype"]);
            // No account is picked, so the row must carry the session's account.
            Assert.Equal(AppSession.AccountId.ToString(), (string)row["accid"]);
            // saved again from the same page (it holds the dirtyat it sent): the server takes the change
            AppSession.Do(host, $"type {host.Screen.Items.First(i => i.Kind == "NumericEntry").Number} 3000", "tap Save");
            // Single inside the predicate means a duplicate row would not satisfy the wait.
            Assert.True(host.Screen.WaitFor(s => (decimal?)servers.Rows("expense").Single()["payment"] == 3000m, AppSession.Wait), AppSession.Why(host, servers));
        }

        [Fact]
        public void OtherIncomeSavedOnlineReachesServer()
        {
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(new[] { "cmdExpenseAndOthersIncome" }, ExpenseGroups()));
            AppSession.Do(host, "tap Menu", "tap Other Income", "tap Add");
            // Agent fees is the only other-income sub, so the page starts on it.
            Assert.True(host.Screen.WaitForText("\"4101 - Agent fees\"", AppSession.Wait), AppSession.Why(host, servers));
            AppSession.Do(host, "type 19 8000", "tap Save");
            Assert.True(host.Screen.WaitFor(s => servers.Rows("expense").Count == 1, AppSession.Wait), AppSession.Why(host, servers));

            var row = servers.Rows("expense").Single();
            Assert.Equal(Fees.ToString(), (string)row["expensesubid"]);
            // The other-income page saves into the same expense table, told apart by journal type.
            Assert.Equal("OI-CR", (string)row["journaltype"]);
            AppSession.Do(host, "back");
            // Back in the list, the server row's reference id must appear.
            Assert.True(host.Screen.WaitForText((string)row["expense_ref_id"], AppSession.Wait), host.Screen.Show());
        }

        static readonly Guid Bank = Guid.Parse("22222222-0000-0000-0000-000000000050");

        [Fact]
        public void AccountTransferSavedOnlineReachesServer()
        {
            // One extra account in the session branch, used as the transfer target.
            var tables = new { account = new[] { new { accid = Bank, acc_name = "Bank", acc_no = "1002", currid = "MMK", branches = new[] { AppSession.BranchId } } } };
            // u1 may use the bank account too
            var seed = System.Text.Json.Nodes.JsonNode.Parse(AppSession.Seed(new[] { "cmdAccountTransfer" }, tables));
            // Without this the user could not pick the Bank account in ppAccount.
            seed["tables"]["user_tbl"][0]["accounts"].AsArray().Add(Bank.ToString());
            using var host = AppSession.LoginBehindGate(servers, seed.ToJsonString());
            AppSession.Do(host, "tap Menu", "tap Account Transfer", "tap Add", "tap ppAccount");
            // Views 13 and 15 in the dump are the remark and amount fields on this page.
            AppSession.Do(host, "tap Bank", "type 13 To the bank", "type 15 50000", "tap Save");
            Assert.True(host.Screen.WaitFor(s => servers.Rows("account_transfer").Count == 1, AppSession.Wait), AppSession.Why(host, servers));

            var row = servers.Rows("account_transfer").Single();
            Assert.Equal(AppSession.AccountId.ToString(), (string)row["from_accid"]);
            Assert.Equal(Bank.ToString(), (string)row["to_accid"]);
            // Only one of out_amount and in_amount is expected to hold the 50000, so the larger of
            // the two is compared.
            Assert.Equal(50000m, Math.Max((decimal)row["out_amount"], (decimal)row["in_amount"]));
            Assert.Equal("To the bank", (string)row["remark"]);
        }

        [Fact]
        public void PictureRemovedFromATransferButNotSavedStaysInTheBlobStore()
        {
            var tables = new
            {
                account = new[] { new { accid = Bank, acc_name = "Bank", acc_no = "1002", currid = "MMK", branches = new[] { AppSession.BranchId } } },
                program_option = new[] { new { optionid = "EBSHM", value = "Cloud" } }
            };
            // The "version" reply turns cloud storage on, so the attachment is uploaded to blob
            // storage.
            var replies = new { version = new { App = new { appid = "APP1", bname = "Acme Trading", cloudstorage_use = true }, Version = new { app_mobile = 1.0m } } };
            var seed = System.Text.Json.Nodes.JsonNode.Parse(AppSession.Seed(new[] { "cmdAccountTransfer" }, tables, replies));
            seed["tables"]["user_tbl"][0]["accounts"].AsArray().Add(Bank.ToString());
            // TakePhoto returns a file path, which the "camera" command feeds to the app and the
            // finally deletes.
            var photo = SaleJobsTests.TakePhoto();
            try
            {
                using var host = AppSession.OpenLoginPage(servers, seed.ToJsonString());
                // the app reads the business's settings (cloud storage use) when the business is picked in the login page
                if (!host.Screen.Show().Contains("\"Click Set Up Business\""))
                {
                    AppSession.Do(host, "tap slServerIp", "tap Acme");
                    // Waits out any popup the business pick opens before logging in.
                    Assert.True(host.Screen.WaitFor(s => !s.Contains("-- popup"), AppSession.Wait), host.Screen.Show());
                }
                AppSession.LogIn(host, servers);
                AppSession.Do(host, "tap Menu", "tap Account Transfer", "tap Add", "tap ppAccount");
                AppSession.Do(host, "tap Bank", "type 13 To the bank", "type 15 50000");
                // The attach frame is found by kind because its view number is not fixed; "camera"
                // supplies the photo before "tap Camera" takes it.
                AppSession.Do(host, "tap " + host.Screen.Items.Single(i => i.Kind == "AttachFrame").Number, "camera " + photo, "tap Camera", "tap Save");
                Assert.True(host.Screen.WaitFor(s => servers.Rows("account_transfer").Count == 1, AppSession.Wait), AppSession.Why(host, servers));

                var url = (string)servers.Rows("account_transfer").Single()["url_attach"];
                // The URL ends in the app id, an "i/at" folder and a 36-character id with a .jpeg
                // extension.
                Assert.Matches("/APP1/i/at/[0-9a-f-]{36}\\.jpeg$", url);
                // Uses the same connection string and container the app's blob helper uses.
                var container = new Azure.Storage.Blobs.BlobContainerClient(AzureBlobHelper.BlobStorage.ConnectionString, AzureBlobHelper.BlobStorage.ContainerName);
                // Exactly one blob must match, so the save uploaded the picture once.
                Assert.Single(container.GetBlobs(), b => url.EndsWith(b.Name));

                // the picture removed, then the page left without saving: the transfer keeps its picture
                AppSession.Do(host, "tap " + host.Screen.Items.Single(i => i.Element is RalriVio.Controls.IconView icon && icon.Source == "trash.png").Number, "tap Yes", "back", "tap No");
                // The server row still holds the first URL.
                Assert.Equal(url, (string)servers.Rows("account_transfer").Single()["url_attach"]);
                // The blob was not deleted, because the removal was never saved.
                Assert.Single(container.GetBlobs(), b => url.EndsWith(b.Name));
            }
            finally
            {
                // the business's cloud storage off again, as the other tests expect
                File.Delete(photo);
                // The in-memory flag and the stored value are both reset, so a restart from
                // storage does not bring the setting back.
                RalriVio.Globals.Variables.IsCloudStorageUse = false;
                // The store is written on the app's main loop, and Wait blocks until the save
                // finishes before the next test starts.
                Xamarin.Forms.Platform.Android.MainLoop.Invoke(() => RalriVio.DataAccess.DataStore.SaveAsync(new RalriVio.Models.DataStore { dataId = "CloudStorageUse", data = false.ToString() })).Wait();
            }
        }

        [Fact]
        public void TaskCreatedOnlineReachesServerAndTaskList()
        {
            // "TaskList" opens the Task entry, and no tables are seeded.
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(new[] { "TaskList" }));
            // The assignee is picked from ppUser before saving.
            AppSession.Do(host, "tap Menu", "tap Task", "tap Add", "type veDescription Deliver the samples", "tap ppUser", "tap User One", "tap Save");
            Assert.True(host.Screen.WaitFor(s => servers.Rows("task").Count == 1, AppSession.Wait), AppSession.Why(host, servers));

            var row = servers.Rows("task").Single();
            Assert.Equal("Deliver the samples", (string)row["description"]);
            // The assignee chosen in ppUser is the session's own user.
            Assert.Equal(AppSession.UserId, (string)row["assign_userid"]);
            // The page shows the number the server gave, in the eManualId view.
            Assert.Contains("#eManualId \"" + (string)row["manualid"] + "\"", host.Screen.Show());

            // the list (from the server while online) shows the new task as assigned to the user
            AppSession.Do(host, "back");
            // Because the user assigned the task to themselves, the list marks it "Assigned to
            // me".
            Assert.True(host.Screen.WaitForText("\"Deliver the samples | Assigned to me | ", AppSession.Wait), AppSession.Why(host, servers));

            // a task saved with no assignee previews too
            AppSession.Do(host, "tap Add", "type veDescription Call the shop", "tap Save");
            // The Print Preview button appearing shows the unassigned task saved.
            Assert.True(host.Screen.WaitForText("\"Print Preview\"", AppSession.Wait), AppSession.Why(host, servers));
            AppSession.Do(host, "tap Print Preview");
            Assert.True(host.Screen.WaitForText("-- popup PopupPrintPreview", AppSession.Wait), host.Screen.Show());
        }

        [Fact]
        public void LogoutWithOfflineExpenseLeadsToOfflineDataAndItsSync()
        {
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(new[] { "cmdExpenseAndOthersIncome" }, ExpenseGroups()));
            // No sub is picked, so the saved expense takes Bus fares, the only expense sub.
            SaveWithoutNetwork(host, "tap Menu", "tap Expense", "tap Add", "type 19 1200", "tap Save");
            Assert.Empty(servers.Rows("expense"));

            // logout is held back by the unsynced expense and offers the offline data hub
            AppSession.Do(host, "back", "tap Menu", "tap Logout");
            // Logout with an unsynced record shows a dialog with a Go To Offline Data button
            // instead of logging out; "answer" picks that button.
            Assert.True(host.Screen.WaitForText("[Go To Offline Data]", AppSession.Wait), host.Screen.Show());
            AppSession.Do(host, "answer Go To Offline Data");
            Assert.True(host.Screen.WaitForText("== SyncPage", AppSession.Wait), host.Screen.Show());
            AppSession.Do(host, "tap fSync");
            // Close appears once fSync has finished uploading.
            Assert.True(host.Screen.WaitForText("MyButton \"Close\"", AppSession.Wait), AppSession.Why(host, servers));

            var row = Assert.Single(servers.Rows("expense"));
            Assert.Equal(1200m, (decimal)row["payment"]);
            // Confirms the default sub chosen offline survived the upload.
            Assert.Equal(Fares.ToString(), (string)row["expensesubid"]);
        }

        [Fact]
        public void TownshipDeliveryChargesFromSettings()
        {
            // Fees are keyed by township code, and each city names one code, so each city row
            // shows its township's fee.
            var tables = new
            {
                township_delivery = new[] { new { ts_pcode = "MMR013001", deli_fee = 3000m }, new { ts_pcode = "MMR013002", deli_fee = 4500m } },
                city = new[]
                {
                    new { cityid = Guid.NewGuid(), name = "Kamayut", ts_pcode = "MMR013001", routes = new Guid[0] },
                    new { cityid = Guid.NewGuid(), name = "Sanchaung", ts_pcode = "MMR013002", routes = new Guid[0] },
                },
            };
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(new[] { "mobileAllowSetting" }, tables));
            AppSession.Do(host, "tap Menu", "tap scSettings", "tap App Settings", "tap slTownshipDelivery");
            // Kamayut carries the first code, whose fee is 3000, shown with a thousands separator.
            Assert.True(host.Screen.WaitForText("CollectionView item \"Kamayut | 3,000\"", AppSession.Wait), AppSession.Why(host, servers));
            AppSession.Do(host, "type ceSearch sanch");
            // The search "sanch" keeps only Sanchaung, whose code maps to 4500.
            Assert.True(host.Screen.WaitFor(s => !s.Contains("Kamayut"), AppSession.Wait), host.Screen.Show());
            Assert.Contains("CollectionView item \"Sanchaung | 4,500\"", host.Screen.Show());
        }

        [Fact]
        public void SyncKeepsARecordTheServerRefuses()
        {
            // The sync is requested as in the upload test, but the adjustment save route answers
            // 0.
            var replies = new System.Collections.Generic.Dictionary<string, object>
            {
                ["program_option/GetPleaseSync"] = DateTime.Now.AddDays(1),
                ["stock_adjustment/Save"] = 0,
            };
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(new[] { "cmdStockAdjustment", "cmdItems" }, Catalogue(), replies));
            // Quantity 2 for Soap, saved with the network off.
            SaveWithoutNetwork(host, "tap Menu", "tap Stock Adjustment", "tap Add", "tap slItemGesture", "tap Soap/pcs | S-01", "type 15 2", "tap Save");

            AppSession.Do(host, "back", "tap Menu", "tap Item List");
            Assert.True(host.Screen.WaitForText("MyButton \"Go To Offline Data\"", AppSession.Wait), AppSession.Why(host, servers));
            AppSession.Do(host, "tap Go To Offline Data");
            Assert.True(host.Screen.WaitForText("MyButton \"Close\"", AppSession.Wait), AppSession.Why(host, servers));
            // none of the one adjustment went through, and it stays on the phone for the next sync
            Assert.Contains("SyncFrame \"Stock Adjustment | 0/1 to sync\"", host.Screen.Show());
            AppSession.Do(host, "tap Close", "tap Menu", "tap Stock Adjustment");
            // The refused adjustment still shows in the local list under its "AJC1-" reference,
            // ready for the next sync.
            Assert.True(host.Screen.WaitForText("CollectionView item \"AJC1-", AppSession.Wait), host.Screen.Show());
        }

        /// <summary>
        /// The items' pictures as the office puts them in blob storage: a PNG each in the app's container, under
        /// {appid}/i/i/ and named by the item id (the name DownloadItemImagePage maps back to the item); their URLs.
        /// </summary>
        static string[] ItemImagesInBlobStorage(params Guid[] items)
        {
            // The connection string comes from RALRIVIO_BLOB_CONNECTION_STRING, and the container
            // name is the app's own setting.
            var container = new Azure.Storage.Blobs.BlobContainerClient(Environment.GetEnvironmentVariable("RALRIVIO_BLOB_CONNECTION_STRING"), RalriVio.Globals.Variables.BlobContainerName);
            return items.Select(item =>
            {
                // A 64 by 48 bitmap filled with one colour is enough for a valid PNG to download.
                using var bitmap = new SkiaSharp.SKBitmap(64, 48);
                bitmap.Erase(SkiaSharp.SKColors.SeaGreen);
                using var png = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100);
                var blob = container.GetBlobClient("APP1/i/i/" + item + ".png");
                // overwrite: true lets reruns replace the same blob names instead of failing.
                blob.Upload(png.AsStream(), overwrite: true);
                // The URLs come back in the order of the ids given, so urls[0] belongs to the
                // first item.
                return blob.Uri.AbsoluteUri;
            }).ToArray();
        }

        [Fact]
        public void ItemImagesDownloadedForOfflineUseAndTheCacheCleared()
        {
            // Soap's picture comes first, matching item index 0 in Catalogue.
            var urls = ItemImagesInBlobStorage(Soap, Rice);
            var seed = System.Text.Json.Nodes.JsonNode.Parse(AppSession.Seed(new[] { "cmdExpenseAndOthersIncome", "cmdItems" }, Catalogue()));
            seed["tables"]["item"][0]["imgurl"] = urls[0];
            seed["tables"]["item"][1]["imgurl"] = urls[1];
            // The expense tables are added to the same seed because an unsynced expense is what
            // opens the offline hub.
            foreach (var table in System.Text.Json.JsonSerializer.SerializeToNode(ExpenseGroups()).AsObject().ToList())
                seed["tables"][table.Key] = table.Value.DeepClone();
            using var host = AppSession.LoginBehindGate(servers, seed.ToJsonString());
            // The local picture cache sits under LocalApplicationData in the folder named by the
            // app's globals.
            var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), RalriVio.Globals.Variables.LocalItemImageUrlFolderName);

            // an expense kept on the phone holds logout back; the prompt leads to the offline data hub
            SaveWithoutNetwork(host, "tap Menu", "tap Expense", "tap Add", "type 19 1200", "tap Save");
            // Reached through logout twice, which relies on the expense staying unsynced until the
            // very end of the test.
            void OpenImagePopup()
            {
                AppSession.Do(host, "back", "tap Menu", "tap Logout");
                Assert.True(host.Screen.WaitForText("[Go To Offline Data]", AppSession.Wait), host.Screen.Show());
                AppSession.Do(host, "answer Go To Offline Data");
                Assert.True(host.Screen.WaitForText("== SyncPage", AppSession.Wait), host.Screen.Show());
                AppSession.Do(host, "tap fDownloadItemImage");
                Assert.True(host.Screen.WaitForText("-- popup DownloadItemImagePage", AppSession.Wait), host.Screen.Show());
            }

            OpenImagePopup();
            AppSession.Do(host, "tap Download");
            Assert.True(host.Screen.WaitForText("Download completed.", AppSession.Wait), AppSession.Why(host, servers));
            // Closes the dialog that reports the download finished.
            AppSession.Do(host, "answer Error Dialog Ok");
            Assert.True(host.Screen.WaitFor(s => !s.Contains("-- popup"), AppSession.Wait), host.Screen.Show());
            // each picture with its thumbnail, as the blob holds it
            Assert.Equal(new[] { Rice + ".png", Rice + "_t.png", Soap + ".png", Soap + "_t.png" }.OrderBy(f => f), Directory.GetFiles(cache).Select(Path.GetFileName).OrderBy(f => f));
            // The cached picture must equal the blob's bytes exactly.
            Assert.Equal(new System.Net.Http.HttpClient().GetByteArrayAsync(urls[0]).Result, File.ReadAllBytes(Path.Combine(cache, Soap + ".png")));

            // the item's page shows the downloaded picture, not the blob's
            AppSession.Do(host, "tap Menu", "tap Item List", "tap Soap/pcs | 1,500 MMK");
            // The item's Image source must be the cached file's path.
            Assert.True(host.Screen.WaitForText("Image #imgItem \"" + Path.Combine(cache, Soap + ".png") + "\"", AppSession.Wait), AppSession.Why(host, servers));
            Assert.True(host.Screen.WaitFor(s => !s.Contains("-- popup"), AppSession.Wait), host.Screen.Show());

            OpenImagePopup();
            AppSession.Do(host, "tap Cache Clear");
            // The predicate polls the folder and ignores the screen; an empty folder means the
            // clear ran.
            Assert.True(host.Screen.WaitFor(s => Directory.GetFiles(cache).Length == 0, AppSession.Wait), host.Screen.Show());
            // the popup's back arrow (its first view)
            var arrow = host.Screen.Show().Split('\n').SkipWhile(l => !l.StartsWith("-- popup DownloadItemImagePage")).ElementAt(1).Trim().Split(' ')[0];
            AppSession.Do(host, "tap " + arrow);
            Assert.True(host.Screen.WaitFor(s => !s.Contains("-- popup"), AppSession.Wait), host.Screen.Show());
            // the item's page falls back to the blob
            AppSession.Do(host, "tap Menu", "tap Item List", "tap Soap/pcs | 1,500 MMK");
            // After the clear, the Image source is the blob URL from the seed.
            Assert.True(host.Screen.WaitForText("Image #imgItem \"" + urls[0] + "\"", AppSession.Wait), AppSession.Why(host, servers));
            Assert.True(host.Screen.WaitFor(s => !s.Contains("-- popup"), AppSession.Wait), host.Screen.Show());
            // the expense goes up, so the phone holds nothing unsynced
            AppSession.Do(host, "back", "tap Menu", "tap Logout");
            Assert.True(host.Screen.WaitForText("[Go To Offline Data]", AppSession.Wait), host.Screen.Show());
            // The sync runs from the same hub the logout prompt opens.
            AppSession.Do(host, "answer Go To Offline Data", "tap fSync");
            Assert.True(host.Screen.WaitForText("MyButton \"Close\"", AppSession.Wait), AppSession.Why(host, servers));
            AppSession.Do(host, "tap Close");
            // The one offline expense is on the server.
            Assert.Single(servers.Rows("expense"));
        }

        static readonly Guid Customer = Guid.Parse("22222222-0000-0000-0000-000000000070"), OtherCustomer = Guid.Parse("22222222-0000-0000-0000-000000000071");

        [Fact]
        public void ExistingTasksLinkedToTheSavedInvoice()
        {
            var b = AppSession.BranchId;
            // Parsed to a JsonObject so the price type can be given a branches column the
            // Catalogue row lacks.
            var tables = System.Text.Json.Nodes.JsonNode.Parse(System.Text.Json.JsonSerializer.Serialize(Catalogue())).AsObject();
            tables["price_type"][0]["branches"] = new System.Text.Json.Nodes.JsonArray(b.ToString());
            tables["sale_customer"] = System.Text.Json.JsonSerializer.SerializeToNode(new[]
            {
                new { customerid = Customer, customer_ref_id = "C-001", name = "Daw Mya", allowcredit = true, creditlimit_amount = 1000000m, priceid = 1, branches = new[] { b } },
                new { customerid = OtherCustomer, customer_ref_id = "C-002", name = "U Hla", allowcredit = true, creditlimit_amount = 1000000m, priceid = 1, branches = new[] { b } },
            });
            // Each task is open ("A") and assigned to the session user; manualid uses the text
            // length, so "Measure the shop" gets T-16, "Fit the shelves" T-15, "Call back" T-9 and
            // "Deliver the sample" T-18, all distinct.
            Func<string, Guid, object> task = (text, customer) => new { taskid = Guid.NewGuid(), description = text, status = "A", schedule_date = DateTime.Today.AddDays(1), create_date = DateTime.Today,
                userid = AppSession.UserId, assign_userid = AppSession.UserId, customerid = customer, branchid = b, manualid = "T-" + text.Length };
            // Three tasks belong to the invoice's customer and one to the other customer, which
            // must never be offered.
            tables["task"] = System.Text.Json.JsonSerializer.SerializeToNode(new[] { task("Measure the shop", Customer), task("Fit the shelves", Customer), task("Call back", OtherCustomer), task("Deliver the sample", Customer) });
            // the customer's task already closed (F) is not offered
            tables["task"][3]["status"] = "F";
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(new[] { "MnuSaleToolStripMenuItem", "TaskList" }, tables));
            AppSession.Do(host, "tap Menu", "tap Invoice", "tap Daw Mya");
            // The header shows the picked customer's reference and name.
            Assert.True(host.Screen.WaitForText("Customer : C-001, Daw Mya", AppSession.Wait), AppSession.Why(host, servers));
            // One Soap line is enough to save the invoice.
            AppSession.Do(host, "tap Soap/pcs | S-01 | 1,500 MMK", "tap Save");
            Assert.True(host.Screen.WaitFor(s => servers.Rows("sale_voucher").Count == 1, AppSession.Wait), AppSession.Why(host, servers));
            // Its voucherid is what the linked tasks must carry as ref_id.
            var voucher = servers.Rows("sale_voucher").Single();

            // the invoice's task tab offers the customer's open tasks; the two are linked one after the other
            AppSession.Do(host, "tap slTabTask");
            foreach (var text in new[] { "Measure the shop", "Fit the shelves" })
            {
                // Each pass opens the chooser again, and the second pass must still offer the task
                // not yet linked.
                AppSession.Do(host, "tap fTaskAdd", "tap Add Existing Task");
                Assert.True(host.Screen.WaitForText("Choose Task", AppSession.Wait), AppSession.Why(host, servers));
                Assert.True(host.Screen.WaitForText(text, AppSession.Wait), AppSession.Why(host, servers));
                // The other customer's task and the closed one stay hidden on both passes.
                Assert.DoesNotContain("Call back", host.Screen.Show());
                Assert.DoesNotContain("Deliver the sample", host.Screen.Show());
                AppSession.Do(host, "tap " + text);
                Assert.True(host.Screen.WaitFor(s => !s.Contains("Choose Task"), AppSession.Wait), AppSession.Why(host, servers));
            }
            var linked = servers.Rows("task").Where(t => (string)t["ref_id"] == (string)voucher["voucherid"]).ToList();
            // Sorted alphabetically, "Fit the shelves" comes before "Measure the shop".
            Assert.Equal(new[] { "Fit the shelves", "Measure the shop" }, linked.Select(t => (string)t["description"]).OrderBy(d => d));
            // Linked tasks are marked with ref_type "A" and keep the invoice's customer.
            Assert.All(linked, t => Assert.Equal("A", (string)t["ref_type"]));
            Assert.All(linked, t => Assert.Equal(Customer.ToString(), (string)t["customerid"]));
            // the tab lists them as the voucher's tasks
            Assert.True(host.Screen.WaitFor(s => s.Contains("Measure the shop") && s.Contains("Fit the shelves"), AppSession.Wait), host.Screen.Show());
        }

        static readonly Guid Shop = Guid.Parse("22222222-0000-0000-0000-000000000060");

        [Fact]
        public void WarehouseTransfersListedOutAndIn()
        {
            var b = AppSession.BranchId;
            // The session's warehouse sends TO-0001 to the shop and receives TI-0002 from it, with
            // a Soap line of 10.
            var tables = new
            {
                warehouse = new[] { new { warehouseid = Shop, name = "Shop Floor", branchid = b } },
                warehouse_transfer = new[]
                {
                    new { stocktransferid = Guid.NewGuid(), stocktransfer_ref_id = "TO-0001", stocktransferdate = DateTime.Now, sttype = "A", from_warehouseid = AppSession.WarehouseId, to_warehouseid = Shop, branchid = b, detail = new object[0] },
                    new { stocktransferid = Guid.NewGuid(), stocktransfer_ref_id = "TI-0002", stocktransferdate = DateTime.Now, sttype = "A", from_warehouseid = Shop, to_warehouseid = AppSession.WarehouseId, branchid = b,
                        detail = new object[] { new { detailno = 1, itemid = Soap, item_name = "Soap", qty = 10m } } },
                },
                item = new[] { new { itemid = Soap, item_name = "Soap", item_code = "S-01", unit = "pcs", branchid = b } },
            };
            // Both transfer forms and the adjustment form are passed, since the received-line
            // adjustment saves a stock adjustment.
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(new[] { "StockTransferOut", "StockTransferIn", "cmdStockAdjustment" }, tables));
            // each list keeps the transfers of its own direction from the user's warehouse
            OpenListRow(host, "Warehouse Out", "TO-0001 | ");
            Assert.DoesNotContain("TI-0002", host.Screen.Show());
            OpenListRow(host, "Warehouse In", "TI-0002 | ");
            Assert.DoesNotContain("TO-0001", host.Screen.Show());
            // a shortage on the received line is saved on the server against the transfer
            AppSession.Do(host, "tap TI-0002 | ");
            // The line shows its detail number and item name.
            Assert.True(host.Screen.WaitForText("\"1 | Soap\"", AppSession.Wait), AppSession.Why(host, servers));
            AppSession.Do(host, "tap 1 | Soap");
            Assert.True(host.Screen.WaitForText("\"Warehoust Transfer Adjustment\"", AppSession.Wait), AppSession.Why(host, servers));
            // The field is addressed by kind, and -2 records the shortage on the line.
            AppSession.Do(host, "type NumericEntry -2", "tap Save");
            Assert.True(host.Screen.WaitFor(s => servers.Rows("stock_adjustment").Count == 1, AppSession.Wait), AppSession.Why(host, servers));
            var row = servers.Rows("stock_adjustment").Single();
            // The adjustment carries the id of the server's copy of TI-0002, tying the shortage to
            // that transfer.
            Assert.Equal((string)servers.Rows("warehouse_transfer").Single(t => (string)t["stocktransfer_ref_id"] == "TI-0002")["stocktransferid"], (string)row["stocktransferid"]);
            Assert.Equal(Soap.ToString(), (string)row["itemid"]);
            Assert.Equal(-2m, (decimal)row["qty"]);
        }
    }
}
