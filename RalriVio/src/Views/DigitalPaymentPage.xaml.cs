/*
 * Lets a user pick unpaid credit invoices of one customer and start a payment claim for them. The
 * customer id arrives as a query value. On first appearance the page reads the customer's phone,
 * builds a fresh SaleCashReceive in the default currency, then fetches the customer's credit
 * vouchers and lists those in that currency as selectable rows. Ticking rows recomputes Total from
 * their balances. Saving stores the receipt with that Total, sends a claim request for the
 * selected voucher refs, and opens a popup that waits for SignalrManager.ClaimPaymentChanged to
 * report the result, while OnSizeAllocated switches between phone and tablet layouts by resizing
 * shared grid definitions.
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
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [QueryProperty(nameof(CustomerId), "CustomerId")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DigitalPaymentPage : ContentPage
    {
        string customerId;
        string mobile;
        decimal total;
        /// <summary>
        /// The receipt being built on this visit. OnAppearing creates it once, and FilterData and
        /// the row template read its currency, so it must exist before any rows are listed.
        /// </summary>
        SaleCashReceive cashReceive;
        public string CustomerId
        {
            get => customerId;
            set
            {
                // Query values arrive URL-escaped, so they are unescaped here. A null becomes an
                // empty string, which OnAppearing treats as no customer and skips all loading.
                customerId = value != null ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Can hold several numbers separated by commas. Save_Clicked sends only the first
        /// non-blank one.
        /// </summary>
        public string Mobile 
        {
            get => mobile;
            set
            {
                mobile = value;
                OnPropertyChanged();
            }
        }
        public decimal Total
        {
            get => total;
            set
            {
                total = value;
                OnPropertyChanged();
            }
        }
        public SaleCashReceive SaleCashReceive
        {
            get => cashReceive;
            set
            {
                cashReceive = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Rows shown in the list, one per voucher in the receipt's currency. Their isselectedrow
        /// flags drive Total and decide which vouchers Save_Clicked claims.
        /// </summary>
        public ObservableRangeCollection<CreditVoucher> CreditSaleVoucherList { get; set; }
        List<SaleVoucherSync> allSaleVoucherList;
        bool isVisibleTabletLabel;
        bool isVisibleMobileLabel;
        /// <summary>
        /// Set only after OnAppearing finishes without an exception. When the page appears again it
        /// then neither reloads the list nor adds the mobile validation rule a second time.
        /// </summary>
        bool isInitialized;
        /// <summary>
        /// Stops overlapping taps on Save while its awaits run. Every exit path resets it: the
        /// early returns do so by hand and the try block relies on finally.
        /// </summary>
        bool isBusy;
        /// <summary>
        /// Every voucher of the customer with invtype s or b, in any currency. FilterData narrows
        /// it to the receipt's currency.
        /// </summary>
        public List<SaleVoucherSync> AllSaleVoucherList
        {
            get => allSaleVoucherList;
            set
            {
                allSaleVoucherList = value;
                OnPropertyChanged();
            }
        }
        public bool IsVisibleTabletLabel
        {
            get => isVisibleTabletLabel;
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisibleMobileLabel
        {
            get => isVisibleMobileLabel;
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// These three definitions are shared by the header grid and by every row the item template
        /// builds. OnSizeAllocated resizes all of them at once by changing only these objects. cold
        /// holds the separate voucher and date columns, multi_cold the combined phone column, and
        /// rowd the phone-only date line.
        /// </summary>
        readonly ColumnDefinition cold = new ColumnDefinition();
        readonly ColumnDefinition multi_cold = new ColumnDefinition();
        readonly RowDefinition rowd = new RowDefinition();
        /// <summary>
        /// Both collections must exist before the template and header are built. BindingContext is
        /// set last so the header labels' path-only bindings resolve against this page.
        /// </summary>
        public DigitalPaymentPage()
        {
            InitializeComponent();
            CreditSaleVoucherList = new ObservableRangeCollection<CreditVoucher>();
            AllSaleVoucherList = new List<SaleVoucherSync>();
            InitializeHeader();
            InitializeBody();
            BindingContext = this;
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (isInitialized) return;
            try
            {
                // A blank CustomerId leaves the list empty, but validation is still set up and the
                // page is marked initialized.
                if (!string.IsNullOrWhiteSpace(CustomerId))
                {
                    // Guid.Parse throws on a malformed id. The catch below shows that message and
                    // leaves isInitialized false, so the next appearance tries again.
                    SaleCustomerSync customer = await ObjectDataManager.GetSaleCustomer(Guid.Parse(CustomerId));
                    if (customer != null)
                    {
                        Mobile = customer.mobile;
                    }
                    // The receipt must exist before GetData runs, because FilterData filters by
                    // its currency and each new row reads that currency for its balance format.
                    SaleCashReceive = await GetNewObj();
                    await GetData();
                }
                SetValidation();
                isInitialized = true;
            }
            catch(Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
        /// <summary>
        /// Runs on every size change and re-places the two halves after a 50 ms delay. On phone,
        /// slLeft sits above slRight; cold at 0 collapses the separate header columns and the
        /// tablet date in each row; multi_cold at star shows the combined header label; rowd at
        /// Auto shows the date line under each voucher id. Tablet reverses all of these.
        /// </summary>
        protected async override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            await Task.Delay(50);
            if (Variables.isPhone)
            {
                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 0, 1);
                slLeft.Padding = 0;
                slRight.Padding = new Thickness(0, 10, 0, 0);
                cold.Width = 0;
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                rowd.Height = GridLength.Auto;
                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;
            }
            else
            {
                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 1, 0);
                slLeft.Padding = new Thickness(0, 0, 5, 0);
                slRight.Padding = new Thickness(5, 0, 0, 0);
                cold.Width = new GridLength(1, GridUnitType.Star);
                multi_cold.Width = 0;
                rowd.Height = 0;
                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }
        }
        #region Function
        /// <summary>
        /// Applies the select-all checkbox's new state to every row.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            SelectAllData(e.Value);
        }
        /// <summary>
        /// Flips the checkbox instead of the rows, so the rows change only through that checkbox's
        /// CheckedChanged handling.
        /// </summary>
        private void SelectAllTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            cbSelectAll.IsChecked = !cbSelectAll.IsChecked;
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            if (isBusy) return;
            isBusy = true;
            // Both checks must pass: a server connection, where Functions shows its own alert, and
            // the mobile rule added in SetValidation.
            if (!await Functions.IsConnectedWithServerAndShowAlert() || !veMobile.Validate()) { isBusy = false; return; }
            // This is a deferred query, so each call to Any and Count re-reads the current
            // isselectedrow flags. The voucher_ref_ids built from it are enumerated again inside
            // ShowWaitingPaymentLoading.
            var selected_list = CreditSaleVoucherList.Where(d => d.isselectedrow);
            // A claim covers at least one selected invoice; with none, nothing is saved.
            if (!selected_list.Any())
            {
                await AlertDialog.ShowWarningDialog("Please select invoice.");
                isBusy = false;
                return;
            }
            // Caps a claim at 10 invoices. For example, 11 ticked rows show a warning and nothing
            // is saved.
            if(selected_list.Count() > 10)
            {
                await AlertDialog.ShowWarningDialog(AppResources.PaymentInvoiceCountWarning);
                isBusy = false;
                return;
            }
            try
            {
                // The receipt amount is the live Total, which is the sum of total_balance over the
                // selected rows.
                SaleCashReceive.receive_amount = Total;
                // Example: a Mobile value of ",111,222" gives "111", because blank pieces are
                // skipped.
                string customer_phone = Mobile.Split(',').Where(d=> !string.IsNullOrWhiteSpace(d)).FirstOrDefault();
                // The claim is sent only when the save returns a positive result. Otherwise the
                // method ends with the receipt saved but no claim request made.
                if (await APIAccess.sale_cash_receive.Save(SaleCashReceive) > 0)
                {
                    // The request links the claim to the saved receipt through cash_receive_id and
                    // carries the same amount and the same paytype string as the receipt.
                    var claim_Payment_Request = new claim_payment_request()
                    {
                        amount = SaleCashReceive.receive_amount,
                        cash_receive_id = SaleCashReceive.cash_receive_id,
                        customer_phone = customer_phone,
                        paytype = "AYAPAY",
                        voucher_ref_ids = selected_list.Select(d=>d.voucher_ref_id)
                    };
                    var response = await APIAccess.payment.RequestClaimPayment(claim_Payment_Request);
                    // A null response ends without any message. A Fail code shows the server's
                    // message and does not open the waiting popup.
                    if (response != null)
                    {
                        if (response.ResponseCode == ResponseCode.Fail)
                        {
                            await AlertDialog.ShowErrorDialog(response.ResponseMessage);
                            return;
                        }
                        await ShowWaitingPaymentLoading(claim_Payment_Request.voucher_ref_ids, claim_Payment_Request.amount, customer_phone);
                    }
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
        /// Builds an unsaved receipt for the current customer, branch, user and default currency.
        /// Its amount is zero; Save_Clicked fills it in later. The ref id comes from
        /// GenerateNewStringId using "CR" plus the counter id as prefix. Guid.Parse on CustomerId
        /// means this must only run with a valid id.
        /// </summary>
        private async Task<SaleCashReceive> GetNewObj()
        {
            SaleCashReceive sale_Cash_Receive = new SaleCashReceive()
            {
                accid = null,
                bank_charge = 0,
                branchid = Variables.CurrentUser.branchid,
                cash_receive_id = Guid.NewGuid(),
                cash_receive_ref_id = APIAccess.Shared.Helper.GenerateNewStringId("CR" + Variables.CounterId, "sale_cash_receive", "cash_receive_ref_id"),
                cnoteid = null,
                currid = Variables.DefaultCurrencyId,
                customerid = Guid.Parse(CustomerId),
                invtype = "o",
                is_credit_note = false,
                offsetid = null,
                receive_amount = 0,
                receive_date = DateTime.Now,
                remark = "",
                url_attach = "",
                userid = Variables.CurrentUser.userid,
                dirty = true,
                payref = null,
                paystatus = "C",
                paytype = "AYAPAY",
            };
            var currency = await ObjectDataManager.GetCurrency(sale_Cash_Receive.currid);
            // Uses the currency's stored rate, or 1 when the currency lookup returns null.
            sale_Cash_Receive.curr_rate = currency?.rate ?? 1;
            return sale_Cash_Receive;
        }
        /// <summary>
        /// Refills AllSaleVoucherList from the server and rebuilds the rows. Only vouchers with
        /// invtype s or b are kept, ordered from the oldest invdate. A null result leaves
        /// AllSaleVoucherList empty after the clear, and the visible rows are not rebuilt.
        /// </summary>
        public async Task GetData()
        {
            try
            {
                await AlertDialog.ShowLoading(AppResources.Loading);
                AllSaleVoucherList.Clear();
                var data = (await APIAccess.sale_voucher.GetCreditVouchersOfCustomer(Guid.Parse(CustomerId), Variables.CurrentUser.branchid))?.ToDerived<sale_voucher, SaleVoucherSync>();
                if (data != null)
                {
                    AllSaleVoucherList.AddRange(data.Where(v => v.invtype == "s" || v.invtype == "b").OrderBy(d=>d.invdate));
                    FilterData();
                }
                await AlertDialog.HideLoading();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the rows as new CreditVoucher objects, each unselected with a white background,
        /// so any earlier selection is dropped. Only vouchers in the receipt's currency are listed,
        /// so CalculateTotal always adds balances of a single currency.
        /// </summary>
        private void FilterData()
        {
            CreditSaleVoucherList.Clear();
            var creditVouchers = AllSaleVoucherList.FindAll(v => v.currid == SaleCashReceive.currid).Select(d => new CreditVoucher
            {
                voucherid = d.voucherid,
                voucher_ref_id = d.voucher_ref_id,
                invdate = d.invdate,
                total = d.total,
                currid = d.currid,
                curr_rate = d.curr_rate,
                total_balance = d.total_balance,
                backgroundColor = Color.White,
                isselectedrow = false
            });
            CreditSaleVoucherList.ReplaceRange(creditVouchers);
        }

        private void SetValidation()
        {
            // The rule ignores the text passed to it and tests the Mobile property instead. It is
            // added once, because the isInitialized guard keeps SetValidation from running again.
            veMobile.Rules.Add(new ValidationRule { Rule = (string t) => { return !string.IsNullOrWhiteSpace(Mobile); }, ErrMsg = "Please fill mobile." });
        }
        private void CalculateTotal()
        {
            // Example: selected rows with balances 120.50 and 79.50 give Total 200.00. With no row
            // selected, Total is 0.
            Total = CreditSaleVoucherList.Where(d => d.isselectedrow).Sum(d => d.total_balance);
        }
        /// <summary>
        /// Only sets the flags; it does not call CalculateTotal. Total changes through each row
        /// checkbox's CheckedChanged handler.
        /// </summary>
        private void SelectAllData(bool isSelectAll)
        {
            foreach (var v in CreditSaleVoucherList)
            {
                v.isselectedrow = isSelectAll;
            }
        }
        /// <summary>
        /// Builds a four-column header. Two columns share cold for the tablet voucher id and date,
        /// multi_cold holds the combined phone label, and the last, fixed star column holds the
        /// total label. Label visibility is bound to the flags set in OnSizeAllocated, which also
        /// sets the matching column widths.
        /// </summary>
        void InitializeHeader()
        {
            ///Phone
            var voucher_date_label = new Label { Text = AppResources.VoucherId + "/" + AppResources.Date, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            voucher_date_label.SetBinding(Label.IsVisibleProperty, nameof(IsVisibleMobileLabel));

            ///Desktop
            var voucher_label = new Label { Text = AppResources.VoucherId, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            voucher_label.SetBinding(Label.IsVisibleProperty, nameof(IsVisibleTabletLabel));

            ///Desktop
            var date_label = new Label { Text = AppResources.Date, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            date_label.SetBinding(Label.IsVisibleProperty, nameof(IsVisibleTabletLabel));

            var total_label = new Label { Text = AppResources.TotalAmount, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };

            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 10, 10, 5)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(cold);
            // cold is added twice so both tablet columns widen and collapse together.
            grid.ColumnDefinitions.Add(cold);
            grid.ColumnDefinitions.Add(multi_cold);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.Children.Add(voucher_label, 0, 0);
            grid.Children.Add(date_label, 1, 0);
            grid.Children.Add(voucher_date_label, 2, 0);
            grid.Children.Add(total_label, 3, 0);

            Frame HGridFrame = new Frame();
            HGridFrame.Style = (Style)Application.Current.Resources["HFrame"];
            HGridFrame.Content = new StackLayout
            {
                Children = { grid }
            };
            headerLayout.Children.Add(HGridFrame);
        }
        /// <summary>
        /// Defines the row template for binableLayout. Inside it the binding context is each
        /// CreditVoucher, so bindings to page flags name this page as their source explicitly.
        /// </summary>
        void InitializeBody()
        {
            var binablelayout = new DataTemplate(() =>
            {
                var voucher_ref_id = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                voucher_ref_id.SetBinding(Label.TextProperty, nameof(CreditVoucher.voucher_ref_id));

                var invdate = new Label { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.CharacterWrap, HorizontalTextAlignment = TextAlignment.Start };
                invdate.SetBinding(Label.TextProperty, nameof(CreditVoucher.invdate), stringFormat: Variables.DateTimeFormat);
                invdate.SetBinding(View.IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));

                var invdate_mobile = new Label { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.CharacterWrap, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
                invdate_mobile.SetBinding(Label.TextProperty, nameof(CreditVoucher.invdate), stringFormat: Variables.DateTimeFormat);
                invdate_mobile.SetBinding(View.IsVisibleProperty, new Binding(nameof(IsVisibleMobileLabel), source: this));

                var total_balance = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                // The format is looked up from the receipt's currency while each row is created,
                // so SaleCashReceive must already be set by then.
                total_balance.SetBinding(Label.TextProperty, nameof(CreditVoucher.total_balance), stringFormat: Functions.GetDecFormat(SaleCashReceive.currid));

                var checker = new CheckBox { HorizontalOptions = LayoutOptions.StartAndExpand};
                // IsChecked binds two-way by default, so ticking a box writes isselectedrow, which
                // CalculateTotal then reads.
                checker.SetBinding(CheckBox.IsCheckedProperty, nameof(CreditVoucher.isselectedrow));
                checker.CheckedChanged += (sd, er) =>
                {
                    CalculateTotal();
                };
                var bodyLayout = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(10, 5, 10, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                bodyLayout.SetBinding(Grid.BackgroundColorProperty, "backgroundColor");
                bodyLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // rowd is the shared middle row: height 0 on tablet hides the phone date line, and
                // Auto on phone shows it.
                bodyLayout.RowDefinitions.Add(rowd);
                bodyLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                bodyLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The middle column uses the shared cold, so the tablet date collapses to zero
                // width on phone.
                bodyLayout.ColumnDefinitions.Add(cold);
                bodyLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                ///Phone
                bodyLayout.Children.Add(voucher_ref_id, 0, 0);
                bodyLayout.Children.Add(invdate_mobile, 0, 1);
                // The checkbox sits in the third row of the first column, which is always Auto, so
                // it shows in both layouts.
                bodyLayout.Children.Add(checker, 0, 2);

                ///Desktop
                bodyLayout.Children.Add(invdate, 1, 0);
                bodyLayout.Children.Add(total_balance, 2, 0);


                return new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children =
                    {
                        bodyLayout,
                        new BoxView{ Style = (Style)Application.Current.Resources["SeparatorLine"]}
                    }
                };
            });
            BindableLayout.SetItemTemplate(binableLayout, binablelayout);
        }
        /// <summary>
        /// Static, so everything is built from its arguments. It creates a result area with
        /// success, warning and loading panels, where only loading is visible at first. Below that
        /// come a summary of the phone, the total and the voucher ids, and a close button. The
        /// background does not close the popup.
        /// </summary>
        public static async Task ShowWaitingPaymentLoading(IEnumerable<string> voucher_ref_ids, decimal amount, string phone)
        {

            StackLayout slSuccess = new StackLayout
            {
                Children =
                {
                    new Image
                    {
                        Source = "tick.png"
                    },
                    new Label
                    {
                        Text = "Success",
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                        FontSize = 20,
                        TextColor = (Color)Application.Current.Resources["Primary"],
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                },
                Spacing = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand, 
                VerticalOptions = LayoutOptions.EndAndExpand,
                IsVisible = false,
                Padding = new Thickness(0,0,0,50)
            };
            StackLayout slWarning = new StackLayout
            {
                Children =
                {
                    new Image
                    {
                        Source = "payment_warning.png"
                    },
                    new Label
                    {
                        Text =AppResources.PaymentPendingWarning,
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                        FontSize = 20,
                        TextColor = Color.Red,
                        LineBreakMode = LineBreakMode.CharacterWrap,
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                },
                Spacing = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                IsVisible = false,
                Padding = new Thickness(0, 0, 0, 50)
            };
            StackLayout slLoading = new StackLayout
            {
                Children =
                {
                    new ActivityIndicator
                    {
                        IsRunning = true,
                        Scale = 2,
                    },
                    new Label
                    {
                        Text = "Waiting Payment...",
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                        FontSize = 20,
                        TextColor = (Color)Application.Current.Resources["Primary"]
                    }
                },
                Spacing = 50,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0, 0, 0, 50)
            };
            StackLayout slResult = new StackLayout
            {
                Children =
                {
                    slSuccess,
                    slWarning,
                    slLoading
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            StackLayout layout_phone = new StackLayout { Spacing = 0, Padding = 0, Margin = 0,
                Children =
                {
                    new Label
                    {
                        Text = AppResources.Phone,
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        TextColor= Color.Gray,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    },
                    new Label
                    {
                        Text = phone,
                        Style = (Style)Application.Current.Resources["BoldTextStyle"]
                    }
                }
            };
            string tname = "";
            // Joins the ids with ", ": A1 and A2 give "A1, A2". A separator is added only once
            // tname is non-blank.
            foreach (string tid in voucher_ref_ids) tname += (string.IsNullOrWhiteSpace(tname) ? "" : ", ") + tid;
            // One id gets the singular label; two or more get the plural.
            var type = voucher_ref_ids.Count() > 1 ? AppResources.Invoices: AppResources.Voucher;
            StackLayout layout_total = new StackLayout
            {
                Spacing = 0,Margin = 0 ,Padding=0,
                Children =
                {
                    new Label
                    {
                        Text = type,
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        TextColor= Color.Gray,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    },
                    new Label
                    {
                        Text = tname,
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                        LineBreakMode = LineBreakMode.CharacterWrap,
                    }
                }
            };
            StackLayout layout_amount = new StackLayout
            {
                Spacing = 0,
                Margin =0,
                Padding = 0,
                Children =
                {
                    new Label
                    {
                        Text = AppResources.Total,
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        TextColor= Color.Gray,
                        LineBreakMode = LineBreakMode.CharacterWrap,
                    },
                    new Label
                    {
                        Text = string.Format(Options.options.SpDecFormat, amount) + " " + Variables.DefaultCurrencyId,
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                    }
                },
            };
            Grid layout_method = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0, 15, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) }
                },
                Children =
                {
                    {layout_phone, 0,0},
                    {layout_amount, 1,0 },
                    { layout_total, 0,1 }
                }
            };
            // layout_total sits in the second row and spans both columns, under the phone and
            // amount.
            Grid.SetColumnSpan(layout_total, 2);
            var close_popup = new MyButton
            {
                Style = (Style)Application.Current.Resources["CloseButton"],
                VerticalOptions = LayoutOptions.End,
            };
            close_popup.Clicked += async (sd, er) =>
            {
                // Closing first asks Functions to drop DigitalPaymentPage from the navigation
                // stack, then pops this popup.
                Functions.RemovePageFromNavigationStack(typeof(DigitalPaymentPage));
                await PopupNavigation.Instance.PopAsync();
            };
            StackLayout loader = new StackLayout
            {
                Children =
                {
                    layout_method,
                    close_popup
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            Frame HGridFrame = new Frame();
            ScrollView sc = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        slResult,
                        loader
                    }
                }
            };
            HGridFrame.Content = sc;
            HGridFrame.VerticalOptions = LayoutOptions.FillAndExpand;
            HGridFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
            HGridFrame.BackgroundColor = Color.White;
            HGridFrame.Padding = new Thickness(10);
            HGridFrame.CornerRadius = 5;
            Popup popup = new Popup(false)
            {
                Content = HGridFrame,
                CloseWhenBackgroundIsClicked = false
            };
            // Each appearance attaches a handler. The handler posts its view changes to the main
            // thread, because views must be updated there.
            popup.Appearing += (sd, er) =>
            {
                SignalrManager.ClaimPaymentChanged += success =>
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        // true shows the success panel and false shows the warning. The loading
                        // panel is hidden in both cases.
                        if (success)
                        {
                            slSuccess.IsVisible = true;
                        }
                        else
                        {
                            slWarning.IsVisible = true;
                        }
                        slLoading.IsVisible = false;
                    });
                };
            };
            popup.Disappearing += (sd, er) => { 
                // Assigning null drops every handler on ClaimPaymentChanged, not only this
                // popup's, so a closed popup no longer reacts to later results.
                SignalrManager.ClaimPaymentChanged = null;
            };
            await PopupNavigation.Instance.PushAsync(popup);
        }
        #endregion
    }
}
