/*
 * Turns the page's loaded sale vouchers into display rows grouped by currency, fills customer,
 * salesperson and route objects on vouchers and warranties from lookup dictionaries, and opens a
 * popup for a cash payment. AssignData reads AllSaleVoucherList and replaces SaleVoucherList,
 * using whatever sale_customer and sale_person objects the vouchers already carry;
 * AssignCustomersInVoucherList is the routine here that sets sale_customer. The popup binds to the
 * page itself, so SaleVoucherCashReceive has to be set before it opens.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleCustomerDashboardDetailPage : ContentPage
    {
        /// <summary>
        /// Rebuilds SaleVoucherList from AllSaleVoucherList. Return vouchers (invtype "r") have
        /// their line amount, payment and balance negated so they subtract in the currency sums;
        /// for example, a return with total_balance 200 appears as -200. The total field is copied
        /// unchanged.
        /// </summary>
        async Task AssignData()
        {
            // Clearing first leaves the bound list empty while the per-voucher colour lookups
            // below are awaited.
            SaleVoucherList.Clear();

            var result = new List<VoucherView>();
            foreach (var d in AllSaleVoucherList)
            {
                // The row colour is white for page Type "o", "od" or "do", and is otherwise
                // awaited from the due date, one call per voucher. list_height gives 80 per detail
                // line, so three details give 240; sale_vouchers_details must not be null because
                // its Length is read.
                var voucherView = new VoucherView
                {
                    voucherid = d.voucherid,
                    voucher_no = GetVoucherNo(d),
                    voucher_ref_id = d.voucher_ref_id,
                    invdate = d.invdate,
                    invtype = d.invtype,
                    customer_name = d.sale_customer == null ? "" : (d.sale_customer.customer_ref_id + ", " + d.sale_customer.name),
                    saleperson_name = d.sale_person == null ? "" : (d.sale_person.saleperson_ref_id + ", " + d.sale_person.name),
                    total_lineamount = d.invtype != "r" ? d.total_lineamount : (d.total_lineamount * -1),
                    total_payment = d.invtype != "r" ? d.total_payment : (d.total_payment * -1),
                    total_balance = d.invtype != "r" ? d.total_balance : (d.total_balance * -1),
                    total = d.total,
                    point_amount = d.point_amount,
                    branchid = d.branchid,
                    priceid = d.priceid,
                    create_by = d.create_by,
                    currid = d.currid,
                    curr_rate = d.curr_rate,
                    customerid = d.customerid,
                    dirtyat = d.dirtyat,
                    discounttype = d.discounttype,
                    discount_amount = d.discount_amount,
                    discount_percent = d.discount_percent,
                    duedate = d.duedate,
                    ichange_amount = d.ichange_amount,
                    ichange_vid = d.ichange_vid,
                    isdelivered = d.isdelivered,
                    is_ichange = d.is_ichange,
                    note = d.note,
                    printed_count = d.printed_count,
                    routeid = d.routeid,
                    salepersonid = d.salepersonid,
                    sale_vouchers_cashreceives = d.sale_vouchers_cashreceives,
                    scheck = d.scheck,
                    tax_amount = d.tax_amount,
                    tax_per = d.tax_per,
                    transport_fee = d.transport_fee,
                    warehouseid = d.warehouseid,
                    dirty = d.dirty,
                    color = Type == "o" || Type == "od" || Type == "do" ? Color.White : await SaleManager.GetDueDateColor(d.duedate),
                    overduedays_timeago = GetOverduedaysTimeAgoString(d.duedate),
                    sale_vouchers_details = d.sale_vouchers_details,
                    list_height = d.sale_vouchers_details.Length * 80,
                    isvisible_baddebt = d.baddebt_date.HasValue
                };
                result.Add(voucherView);
            }

            // Count is the number of vouchers, not the number of currency groups.
            Count = result.Count();

            // Groups the rows by currid, orders each group's vouchers by invdate, and sums total,
            // discount, payment and balance per group. Payment and balance were negated for
            // returns, so they net out: a sale balance of 1000 and a return balance of 200 in one
            // currency sum to 800.
            var result2 = result.GroupBy(bal => bal.currid, (key, g) => new { key, values = g.OrderBy(v => v.invdate) }).Select(x => new VoucherViewGroupByCurrency(
                 x.key,
                 Functions.GetCurrencySorting(x.key),
                 x.values.Sum(d => d.total),
                 x.values.Sum(d => d.discount_amount),
                 x.values.Sum(d => d.total_payment),
                 x.values.Sum(d => d.total_balance),
                 x.values));

            // Groups are shown in the order given by each currency's sorting value, not by currid.
            SaleVoucherList.ReplaceRange(result2.OrderBy(d => d.sorting));
        }

        /// <summary>
        /// Sets sale_customer on each voucher that has a customerid. Vouchers without one are left
        /// untouched. If neither source has the id, any sale_customer the voucher already carried
        /// is kept.
        /// </summary>
        async Task AssignCustomersInVoucherList(List<SaleVoucherSync> voucherList)
        {
            // Customer data for these ids is loaded before the dictionary is read, so the lookup
            // below can find them.
            await SaleManager.CheckAndLoadCustomerData(voucherList.Where(v => v.customerid != null).Select(v => v.customerid.Value).ToList());
            var dic = await DataManager.GetSaleCustomerDictionary();
            foreach (var voucher in voucherList)
            {
                if (voucher.customerid != null)
                {
                    if (dic.ContainsKey(voucher.customerid.Value))
                    {
                        voucher.sale_customer = dic[voucher.customerid.Value];
                    }

                    // The fallback list is searched only when the dictionary gave nothing and no
                    // customer was already set.
                    if (voucher.sale_customer == null)
                    {
                        voucher.sale_customer = Globals.DataManager.Other_Sale_Customers.Find(sc => sc.customerid == voucher.customerid);
                    }
                }
            }
        }

        /// <summary>
        /// Does the same customer lookup for warranties, and also fills the salesperson (from the
        /// current user's branch) and the route from dictionaries fetched through the API. Any
        /// exception stops the loop and shows its message in an error dialog; warranties processed
        /// before the failure keep their assignments.
        /// </summary>
        async Task AssignChildDataInWarrantyList(List<Warranty> warrantyList)
        {
            try
            {
                var salePerson_Dict = (await APIAccess.sale_person.GetByBranch(Globals.Variables.CurrentUser.branchid))?.ToDerived<Model.sale_person, SalePerson>()?.ToDictionary(d => d.salepersonid, d => d);
                var route_Dict = (await APIAccess.route.GetAsync())?.ToDerived<Model.route, Route>()?.ToDictionary(d => d.routeid, d => d);

                await SaleManager.CheckAndLoadCustomerData(warrantyList.Where(v => v.customerid != null).Select(v => v.customerid.Value).ToList());
                var dic = await DataManager.GetSaleCustomerDictionary();
                foreach (var warranty in warrantyList)
                {
                    if (warranty.customerid != null)
                    {
                        if (dic.ContainsKey(warranty.customerid.Value))
                        {
                            warranty.sale_customer = dic[warranty.customerid.Value];
                        }

                        if (warranty.sale_customer == null)
                        {
                            warranty.sale_customer = Globals.DataManager.Other_Sale_Customers.Find(sc => sc.customerid == warranty.customerid);
                        }
                    }

                    // Salesperson and route are set only when their id is found; otherwise the
                    // existing value stays.
                    if (warranty.salepersonid != null)
                    {
                        if (salePerson_Dict.ContainsKey(warranty.salepersonid.Value))
                        {
                            warranty.sale_person = salePerson_Dict[warranty.salepersonid.Value];
                        }
                    }

                    if (warranty.routeid != null)
                    {
                        if (route_Dict.ContainsKey(warranty.routeid.Value))
                        {
                            warranty.route = route_Dict[warranty.routeid.Value];
                        }
                    }

                    // A locked warranty gets the lock icon in front of its reference id, matching
                    // what GetVoucherNo does for locked vouchers.
                    warranty.warranty_no = warranty.@lock ? Globals.Variables.LockIcon + warranty.warranty_ref_id : warranty.warranty_ref_id;
                }

            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }


        /// <summary>
        /// Prefixes the reference id with status icons in a fixed order: check mark, then remaining
        /// stock, then lock. For example, a locked order (invtype "o", scheck 1) gives
        /// RightMarkIcon + LockIcon + voucher_ref_id.
        /// </summary>
        string GetVoucherNo(SaleVoucherSync voucherView)
        {
            var result = "";

            // The check mark applies only to order vouchers whose scheck equals 1.
            if (voucherView.invtype == "o" && voucherView.scheck == 1)
            {
                result += Globals.Variables.RightMarkIcon;
            }
            if (voucherView.is_remainingstock)
            {
                result += Globals.Variables.StockRemainingIcon;
            }
            if (voucherView.@lock)
            {
                result += Globals.Variables.LockIcon;
            }
            result += voucherView.voucher_ref_id;
            return result;
        }

        /// <summary>
        /// Returns an empty string when there is no due date or the due date is still in the
        /// future. Otherwise it returns the localized "DueDate" text, the formatted date and the
        /// relative time in brackets. A due date equal to the current time counts as overdue.
        /// </summary>
        string GetOverduedaysTimeAgoString(DateTime? duedate)
        {
            if (duedate == null || duedate > DateTime.Now)
                return "";

            var timeAgo = SaleManager.GetTimeAgo(duedate);
            return AppResources.DueDate + ": " + string.Format(Globals.Variables.DateTimeFormat, duedate) + "(" + timeAgo + ")";
        }

        /// <summary>
        /// Builds a cash payment popup in code and pushes it. The labels bind to
        /// SaleVoucherCashReceive paths on this page. The discount and payment number formats are
        /// picked from SaleVoucherCashReceive.currid at build time, so that property must be
        /// non-null when this runs.
        /// </summary>
        async Task OpenCashPaymentPopup()
        {
            var line1 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var line2 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var close = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var tapCloseGesture = new TapGestureRecognizer();
            // Background taps are disabled on the popup below, so this close image is the way out
            // the code provides; it pops the top popup with animation.
            tapCloseGesture.Tapped += async (sd, er) =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            };
            close.GestureRecognizers.Add(tapCloseGesture);

            var header = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                    {
                        new Label{ Text = AppResources.CashPayment, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] },
                        close
                    }
            };

            var voucherlabel = new Label { Text = AppResources.VoucherId, FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"] };
            // In a column FlexLayout, grow shares extra vertical space, so the label and value
            // split it 0.6 to 1.
            FlexLayout.SetGrow(voucherlabel, 0.6f);
            var vouchervalue = new Label { FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"] };
            vouchervalue.SetBinding(Label.TextProperty, "SaleVoucherCashReceive.voucherno");
            FlexLayout.SetGrow(vouchervalue, 1);
            var voucher = new FlexLayout
            {
                Padding = new Thickness(5, 0, 5, 5),
                Direction = FlexDirection.Column,
                Children = { voucherlabel, vouchervalue }
            };

            var datelabel = new Label { Text = AppResources.Date, FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"] };
            FlexLayout.SetGrow(datelabel, 0.6f);
            var datevalue = new Label { FontSize = 16, HorizontalOptions = LayoutOptions.FillAndExpand, Style = (Style)Application.Current.Resources["TextStyle"] };
            // The date is formatted with the shared DateTimeFormat string through the binding's
            // string format.
            datevalue.SetBinding(Label.TextProperty, "SaleVoucherCashReceive.date", BindingMode.OneWay, null, Variables.DateTimeFormat);
            FlexLayout.SetGrow(datevalue, 1);
            var date = new FlexLayout
            {
                Padding = new Thickness(5, 0, 5, 5),
                Direction = FlexDirection.Column,
                Children = { datelabel, datevalue }
            };

            var discountlabel = new Label { Text = AppResources.Discount, FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"] };
            FlexLayout.SetGrow(discountlabel, 0.6f);
            var discountvalue = new Label { FontSize = 16, HorizontalOptions = LayoutOptions.FillAndExpand, Style = (Style)Application.Current.Resources["TextStyle"] };
            // The decimal format is fixed when the popup is built; if currid changed while the
            // popup stayed open, the format would not follow.
            discountvalue.SetBinding(Label.TextProperty, "SaleVoucherCashReceive.discount", BindingMode.OneWay, null, Functions.GetDecFormat(SaleVoucherCashReceive.currid));
            FlexLayout.SetGrow(discountvalue, 1);
            var discount = new FlexLayout
            {
                Padding = new Thickness(5, 0, 5, 5),
                Direction = FlexDirection.Column,
                Children = { discountlabel, discountvalue }
            };

            var paymentlabel = new Label { Text = AppResources.Payment, FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"] };
            FlexLayout.SetGrow(paymentlabel, 0.6f);
            var paymentvalue = new Label { FontSize = 16, HorizontalOptions = LayoutOptions.FillAndExpand, Style = (Style)Application.Current.Resources["TextStyle"] };
            paymentvalue.SetBinding(Label.TextProperty, "SaleVoucherCashReceive.receive", BindingMode.OneWay, null, Functions.GetDecFormat(SaleVoucherCashReceive.currid));
            FlexLayout.SetGrow(paymentvalue, 1);
            var payment = new FlexLayout
            {
                Padding = new Thickness(5, 0, 5, 5),
                Direction = FlexDirection.Column,
                Children = { paymentlabel, paymentvalue }
            };

            var content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 10,
                    Children =
                        {
                            voucher,
                            date,
                            discount,
                            payment
                        }
                }
            };

            // The frame stacks the header, one divider line and the scrollable fields, centred
            // with a requested width of 450.
            var frame = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                        {
                            header,
                            line1,
                            content
                        }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 450,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            // BindingContext is the page, which is why the binding paths above start with
            // SaleVoucherCashReceive.
            var popup = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = frame,
                Padding = new Thickness(20),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };

            // Pushed without animation, although the close handler pops with animation.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, false);
        }
    }
}
