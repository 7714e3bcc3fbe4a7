/*
 * Drives the sale voucher entry screen: Shell query values choose how a voucher is loaded, which
 * may be from local storage by id, from the server by id, or as a new object for an invoice type.
 * When a customer id arrives, it fills in the customer and price-related fields. Assigning
 * VoucherObj pushes the voucher into vd.Data and refreshes the colour, toolbar items and quantity
 * badge. The constructor must run before any query setter, because the setters use the view model
 * and collections it creates. Work that needs data is queued on the main thread, so it finishes
 * after the setter has returned.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Services;
using RalriVio.ViewModels;
using Model;
using Plugin.Messaging;
using static Model.report;
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media.Abstractions;
using Microsoft.AspNetCore.SignalR.Client;
using Xfinium.Pdf;


namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(VoucherId), nameof(VoucherId))]
    [QueryProperty(nameof(CustomerId), nameof(CustomerId))]
    [QueryProperty(nameof(From), nameof(From))]
    [QueryProperty(nameof(VType), nameof(VType))]
    [QueryProperty(nameof(ServerDataVoucherId), nameof(ServerDataVoucherId))]
    public partial class SaleVoucherEntryPage : ContentPage
    {

        /// <summary>
        /// Created in the constructor and used as the page's BindingContext; the VType and
        /// CustomerId setters dereference it.
        /// </summary>
        public SaleVoucherEntryViewModel viewModel;

        SecondaryToolbarMenu moreToolbarItem;
        StackLayout binableProCodeLayout;
        StackLayout binableExpireLayout;
        StackLayout binableExpirePopupLayout;
        StackLayout binableProCodePopupLayout;

        /// <summary>
        /// Holds the current invoice type. Both the VType setter and the VoucherObj setter write
        /// it, so whichever ran last wins.
        /// </summary>
        string InvType;
        bool IsTappedPayment;
        bool IsTappedDetail;
        bool IsTappedPrintedView;
        bool IsTappedPrintPreview;
        bool IsOpenedSignaturePopup;
        bool IsVoucherDataChange;
        bool IsTappedTempVoucherList;
        bool IsTappedTaskPlus;
        bool IsTappedOptionPopup;
        bool IsTappedHelp;
        bool isBusy;
        bool isTappedScanner;
        bool IsTappedQtySave;
        bool IsTappedAddBtn;
        bool IsTappedSerialCodeIcon;
        bool IsTappedProCodeRowDelete;
        bool IsTappedExpireDateIcon;
        bool IsTappedExpireRowDelete;
        bool IsTappedAddTag;
        bool IsTappedTag;
        bool IsFromVouList;
        bool IsDeliverVoucher;
        bool IsProformaVoucher;

        string voucherid;
        string customerid;
        string from;
        string vtype;
        string serverDataVoucherId;
        Command removeTappedCommand;
        SaleVoucherSync vouobj;
        SaleCustomerSync customer;
        SalePerson salePerson;
        TaskInfo taskInfo;
        string salePerson_SignStream;
        string customer_SignStream;
        string stockChecker_SignStream;
        string _url_attach;
        bool isVisibleSalePersonSign;
        bool isVisibleCustomerSign;
        bool isVisibleStockCheckerSign;
        bool isVisibleOrderInformation;
        bool isVisibleDueDate;
        Thickness taskMenuThickness;

        public string VoucherId
        {
            get => voucherid;
            set
            {
                // A null query value becomes an empty string before unescaping. The local lookup
                // is queued rather than awaited, so this setter returns before the voucher is
                // loaded.
                voucherid = Uri.UnescapeDataString(value ?? "");
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    await GetVoucherFromLocal();

                });
            }
        }

        public string CustomerId
        {
            get => customerid;
            set
            {
                // A null value is mapped to an empty string, which takes the else branch below and
                // clears the customer from the voucher.
                customerid = value != null ? Uri.UnescapeDataString(value) : "";
                if (!string.IsNullOrWhiteSpace(customerid))
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // Guid.Parse throws on a malformed id; the catch below reports that
                            // message in an error dialog instead of letting it escape the queued
                            // action.
                            Customer = await ObjectDataManager.GetSaleCustomer(Guid.Parse(customerid));

                            if (Customer == null)
                            {
                                await AlertDialog.ShowErrorDialog("Customer object can't be empty.");
                                return;
                            }

                            // The customer id, the customer object and the price list are copied
                            // onto the voucher together, so the voucher is priced for the chosen
                            // customer.
                            VoucherObj.customerid = Customer.customerid;
                            VoucherObj.sale_customer = viewModel.SaleCustomer = Customer;
                            VoucherObj.priceid = VoucherObj.sale_customer.priceid;
                            // The transport fee depends on both the customer's city and the
                            // voucher's invoice type, so changing either would need this lookup
                            // again.
                            VoucherObj.transport_fee = await SaleManager.GetTownshipDeliveryByCity(Customer.cityid, VoucherObj.invtype);
                            if (IsTappedDetail)
                            {
                                // Re-runs the item tab handler only when the detail view was
                                // already marked as tapped, so it reflects the new customer.
                                ItemTab_Tapped(null, null);
                            }
                            AssignCustomerBalance();

                            // Reassigns vd.Data after all the customer fields are set, so vd
                            // receives the updated voucher.
                            vd.Data = VoucherObj;
                        }
                        catch (Exception ex)
                        {
                            await AlertDialog.ShowErrorDialog(ex.Message);
                        }

                    });
                }
                else
                {
                    Customer = null;
                    VoucherObj.customerid = null;
                    VoucherObj.sale_customer = viewModel.SaleCustomer = null;
                }
                // Raised at once, before the queued customer load completes, so listeners see the
                // new id ahead of the new Customer.
                OnPropertyChanged("CustomerId");
            }
        }

        public string From
        {
            get => from;
            set
            {
                from = Uri.UnescapeDataString(value ?? "");
                // Matching ignores case. "list" sets only IsFromVouList; "deliver" and
                // "delivertogate" set IsFromVouList and IsDeliverVoucher; "proforma" sets only
                // IsProformaVoucher; any other value, including empty, clears all three.
                IsFromVouList = from.ToLower() == "list" || from.ToLower() == "deliver" || from.ToLower() == "delivertogate";
                IsDeliverVoucher = from.ToLower() == "deliver" || from.ToLower() == "delivertogate";
                IsProformaVoucher = from.ToLower() == "proforma";
            }
        }

        public string VType
        {
            get => vtype;
            set
            {
                // Null falls back to "s". Otherwise surrounding single quotes are trimmed before
                // unescaping, so "'p'" becomes "p".
                vtype = value != null ? Uri.UnescapeDataString(value?.Trim('\'')) : "s";

                // InvType is set before GetNewObj runs, so the fresh voucher is built after the
                // type has switched.
                InvType = vtype;
                // Clears cached expiry balances from the previous voucher before a new one
                // replaces it.
                viewModel.Item_Expire_Balance_Dict.Clear();
                AssignVoucherObj(GetNewObj());
                DoRequirementsAfterObjectChanged();
                UpdateLockDeletePrintToolbarItemVisible(VoucherObj);

            }
        }
        public string ServerDataVoucherId
        {
            get => serverDataVoucherId;
            set
            {
                // Stored without unescaping, unlike the other query values, and parsed as a Guid
                // only when it is not null.
                serverDataVoucherId = value;
                if (serverDataVoucherId != null)
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The server fetch is queued on the main thread, so PropertyChanged below
                        // fires before the fetch finishes.
                        await GetVoucherFromServer(Guid.Parse(serverDataVoucherId));
                    });
                }

                OnPropertyChanged("ServerDataVoucherId");

            }
        }
        public Command RemoveTagTappedCommand
        {
            get => removeTappedCommand;
            set
            {
                removeTappedCommand = value;
                OnPropertyChanged("RemoveTagTappedCommand");
            }
        }

        /// <summary>
        /// The single entry point for replacing the voucher; every dependent refresh follows the
        /// assignment.
        /// </summary>
        public SaleVoucherSync VoucherObj
        {
            get => vouobj;
            set
            {
                vouobj = value;
                // vd.Data is updated first, then the invoice type is read from the new voucher to
                // set the colour and toolbar state.
                vd.Data = vouobj;
                InvType = vouobj.invtype;
                ChangeColorAndVoucherType(InvType);
                UpdateLockDeletePrintToolbarItemVisible(vouobj);
                // Runs last, after the toolbar update, so the badge reflects the voucher that was
                // just assigned.
                SetVoucherQtyBadge();
            }
        }
        /// <summary>
        /// Reports changes under its own name; the CustomerId setter writes it from the queued
        /// lookup.
        /// </summary>
        public SaleCustomerSync Customer
        {
            get => customer;
            set
            {
                customer = value;
                OnPropertyChanged("Customer");
            }
        }

        public SalePerson SalePerson
        {
            get => salePerson;
            set
            {
                salePerson = value;
                OnPropertyChanged("SalePerson");
            }
        }

        public TaskInfo TaskInfo
        {
            get => taskInfo;
            set
            {
                taskInfo = value;
                OnPropertyChanged("TaskInfo");
            }
        }

        /// <summary>
        /// Each signature stream property is a plain string that raises PropertyChanged with its
        /// own name on every set, even when the value is unchanged.
        /// </summary>
        public string SalePerson_SignStream
        {
            get => salePerson_SignStream;
            set
            {
                salePerson_SignStream = value;
                OnPropertyChanged("SalePerson_SignStream");
            }
        }
        public string Customer_SignStream
        {
            get => customer_SignStream;
            set
            {
                customer_SignStream = value;
                OnPropertyChanged("Customer_SignStream");
            }
        }
        public string StockChecker_SignStream
        {
            get => stockChecker_SignStream;
            set
            {
                stockChecker_SignStream = value;
                OnPropertyChanged("StockChecker_SignStream");
            }
        }
        /// <summary>
        /// Stores the attachment URL and notifies under the lowercase name "url_attach", matching
        /// the property name.
        /// </summary>
        public string url_attach
        {
            get => _url_attach;
            set
            {
                _url_attach = value;
                OnPropertyChanged("url_attach");
            }
        }

        /// <summary>
        /// These visibility flags raise change notifications on every set, so bindings re-evaluate
        /// even when the value is unchanged.
        /// </summary>
        public bool IsVisibleSalePersonSign
        {
            get => isVisibleSalePersonSign;
            set
            {
                isVisibleSalePersonSign = value;
                OnPropertyChanged("IsVisibleSalePersonSign");
            }
        }

        public bool IsVisibleCustomerSign
        {
            get => isVisibleCustomerSign;
            set
            {
                isVisibleCustomerSign = value;
                OnPropertyChanged("IsVisibleCustomerSign");
            }
        }

        public bool IsVisibleStockCheckerSign
        {
            get => isVisibleStockCheckerSign;
            set
            {
                isVisibleStockCheckerSign = value;
                OnPropertyChanged("IsVisibleStockCheckerSign");
            }
        }

        public bool IsVisibleOrderInformation
        {
            get => isVisibleOrderInformation;
            set
            {
                isVisibleOrderInformation = value;
                OnPropertyChanged("IsVisibleOrderInformation");
            }
        }
        public bool IsVisibleDueDate
        {
            get => isVisibleDueDate;
            set
            {
                isVisibleDueDate = value;
                OnPropertyChanged("IsVisibleDueDate");
            }
        }
        /// <summary>
        /// Stores a margin value and notifies under "TaskMenuThickness" so a bound layout can pick
        /// it up.
        /// </summary>
        public Thickness TaskMenuThickness
        {
            get => taskMenuThickness;
            set
            {
                taskMenuThickness = value;
                OnPropertyChanged("TaskMenuThickness");
            }
        }

        /// <summary>
        /// Product code and expiry collections are allocated in the constructor, so they are
        /// non-null on a constructed page.
        /// </summary>
        public ObservableRangeCollection<sale_voucher_detail_product_code> ProductCodes { get; set; }
        public ObservableRangeCollection<sale_voucher_detail_expire> Expires { get; set; }
        public ObservableRangeCollection<string> Item_Product_Codes { get; set; }
        public ObservableRangeCollection<item_expire_balance> Item_Expire_Balances { get; set; }
        /// <summary>
        /// Has no backing notification, so bindings do not see later changes to it.
        /// </summary>
        public SaleVoucherDetail SelectedDetail { get; set; }
        /// <summary>
        /// Plain lists are allocated alongside the observable collections above.
        /// </summary>
        public List<string> All_Item_Product_Codes { get; set; }
        public List<item_expire_balance> All_Item_Expire_Balances { get; set; }

        /// <summary>
        /// These row and column definitions are created per page instance, before the constructor
        /// body runs.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition bvcold = new ColumnDefinition();
        ColumnDefinition itemcold = new ColumnDefinition();
        ColumnDefinition multi_cold = new ColumnDefinition();
        ColumnDefinition custom_cold = new ColumnDefinition();
        RowDefinition rowd = new RowDefinition();

        RowDefinition tasktab_row = new RowDefinition();
        ColumnDefinition tasktab_cold = new ColumnDefinition();


        /// <summary>
        /// Both start empty rather than null, so string operations on them cannot hit a null
        /// reference.
        /// </summary>
        string VoucherType = string.Empty;
        string TempNote = string.Empty;

        public SaleVoucherEntryPage()
        {
            try
            {
                // Must come first: the named elements it creates, including vd, are used by the
                // later setup calls.
                InitializeComponent();

                InitializeLayout();

                // The view model is created after the layout setup and becomes the BindingContext,
                // so XAML bindings resolve against it rather than against the page.
                viewModel = new SaleVoucherEntryViewModel();
                BindingContext = viewModel;

                ProductCodes = new ObservableRangeCollection<sale_voucher_detail_product_code>();
                Expires = new ObservableRangeCollection<sale_voucher_detail_expire>();
                All_Item_Product_Codes = new List<string>();
                All_Item_Expire_Balances = new List<item_expire_balance>();
                Item_Product_Codes = new ObservableRangeCollection<string>();
                Item_Expire_Balances = new ObservableRangeCollection<item_expire_balance>();

                // Toolbar commands pass their parameter to InitializeCommand and await it inside
                // the command's async lambda.
                viewModel.SecondaryToolbarCommand = new Command(async (parameter) => await InitializeCommand(parameter));
                RemoveTagTappedCommand = new Command((obj) => OnRemoveTagTappedCommand(obj));

                // Swipe gestures arrive as a SwipeDirection and go to SwipeEvent.
                viewModel.SwipeCommand = new Command<SwipeDirection>(SwipeEvent);
                vd.OnDataChanged -= (type, obj) => OnDetailDataChanged(type, obj);
                // Changes raised through vd.OnDataChanged are forwarded with their type and object
                // to OnDetailDataChanged.
                vd.OnDataChanged += (type, obj) => OnDetailDataChanged(type, obj);

                // The primary toolbar items are set up only on iOS.
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                    InitializePrimaryToolbarItemForIOS();

                // The detail and attachment layouts are built after the view model and commands
                // exist.
                InitializeDetailLayout();
                InitializeAttachmentLayout();
            }
            catch (Exception ex)
            {
                // Any exception thrown during setup is shown as a long toast and not rethrown, so
                // construction still completes, possibly with some setup skipped.
                DependencyService.Get<IToast>().LongAlert(ex.Message);
            }
        }



    }
}
