/*
 * Builds the sync popup's layout in code: a title label, one SyncFrame per data kind named from
 * localized resources, and a close button, all stacked inside a scroll view. Every field stays
 * null until InitializeComponent runs, so it must be called before any of them is used.
 */
using RalriVio.Controls;
using RalriVio.Resources;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class DataSyncPage : PopupPage
    {
        Label lblTitle;
        SyncFrame fCustomer;
        SyncFrame fVoucher;
        SyncFrame fPurchaseVoucher;
        SyncFrame fCreditPayment;
        SyncFrame fWarranty;
        SyncFrame fAccountTransfer;
        SyncFrame fExpense;
        SyncFrame fStockAdjustment;
        SyncFrame fTaskInfo;
        SyncFrame fPurchaseRequest;
        SyncFrame fUserLocation;
        SyncFrame fUser;
        SyncFrame fUserLevel;
        SyncFrame fAccount;
        SyncFrame fBranch;
        SyncFrame fRoute;
        SyncFrame fCity;
        SyncFrame fTownshipDelivery;
        SyncFrame fCurrency;
        SyncFrame fSalePerson;
        SyncFrame fSupplier;
        SyncFrame fPriceLevel;
        SyncFrame fItem;
        SyncFrame fItemMultiBarcode;
        SyncFrame fDemandDiscount;
        SyncFrame fDemandAmount;
        SyncFrame fDiscountOnPayment;
        SyncFrame fFixedDiscount;
        SyncFrame fPromotion;
        SyncFrame fPromotion2;
        SyncFrame fOptions;
        SyncFrame fWarehouse;
        SyncFrame fOptionVaue;
        SyncFrame fTags;
        SyncFrame fOffDay;
        MyButton btnClose;

        /// <summary>
        /// Order in the views array sets on-screen order, with the title first and the close button
        /// last. The Tags frame takes a fixed string rather than a resource, so it is not
        /// localized.
        /// </summary>
        void InitializeComponent()
        {
            lblTitle = new Label();
            fCustomer = new SyncFrame { SyncName = AppResources.Customer };
            fVoucher = new SyncFrame { SyncName = AppResources.SaleVoucher };
            fPurchaseVoucher = new SyncFrame { SyncName = AppResources.PurchaseVoucher };
            fCreditPayment = new SyncFrame { SyncName = AppResources.CreditPayment };
            fWarranty = new SyncFrame { SyncName = AppResources.Warranty };
            fAccountTransfer = new SyncFrame { SyncName = AppResources.AccountTransfer };
            fExpense = new SyncFrame { SyncName = AppResources.Expense };
            fStockAdjustment = new SyncFrame { SyncName = AppResources.StockAdjustment };
            fTaskInfo = new SyncFrame { SyncName = AppResources.Task };
            fPurchaseRequest = new SyncFrame { SyncName = AppResources.PurchaseRequisition };
            fUserLocation = new SyncFrame { SyncName = AppResources.UserLocation };
            fUser = new SyncFrame { SyncName = AppResources.UserAccount };
            fUserLevel = new SyncFrame { SyncName = AppResources.UserLevel };
            fAccount = new SyncFrame { SyncName = AppResources.Account };
            fBranch = new SyncFrame { SyncName = AppResources.Branch };
            fRoute = new SyncFrame { SyncName = AppResources.Route };
            fCity = new SyncFrame { SyncName = AppResources.City };
            fTownshipDelivery = new SyncFrame { SyncName = AppResources.TownshipDelivery };
            fCurrency = new SyncFrame { SyncName = AppResources.Currency };
            fSalePerson = new SyncFrame { SyncName = AppResources.SalePerson };
            fSupplier = new SyncFrame { SyncName = AppResources.Supplier };
            fPriceLevel = new SyncFrame { SyncName = AppResources.PriceLevel };
            fItem = new SyncFrame { SyncName = AppResources.Item };
            fItemMultiBarcode = new SyncFrame { SyncName = AppResources.ItemMultiBarcode };
            fDemandDiscount = new SyncFrame { SyncName = AppResources.DiscountOnQtyPercent };
            fDemandAmount = new SyncFrame { SyncName = AppResources.DiscountOnQtyAmount };
            fDiscountOnPayment = new SyncFrame { SyncName = AppResources.DiscountOnPayment };
            fFixedDiscount = new SyncFrame { SyncName = AppResources.FixedDiscount };
            fPromotion = new SyncFrame { SyncName = AppResources.PromotionPlan };
            fPromotion2 = new SyncFrame { SyncName = AppResources.Promotion2Plan };
            fOptions = new SyncFrame { SyncName = AppResources.Options };
            fWarehouse = new SyncFrame { SyncName = AppResources.Warehouse };
            fOptionVaue = new SyncFrame { SyncName = AppResources.OptionValue };
            fTags = new SyncFrame { SyncName = "Tags" };
            fOffDay = new SyncFrame { SyncName = AppResources.OffDay };
            btnClose = new MyButton();
            btnClose.Clicked += btnClose_Clicked;

            StackLayout layout = new StackLayout();

            View[] views = new View[]
            {
                lblTitle,
                fCustomer,
                fVoucher,
                fPurchaseVoucher,
                fCreditPayment,
                fWarranty,
                fAccountTransfer,
                fExpense,
                fStockAdjustment,
                fTaskInfo,
                fPurchaseRequest,
                fUserLocation,
                fUser,
                fUserLevel,
                fAccount,
                fBranch,
                fRoute,
                fCity,
                fTownshipDelivery,
                fCurrency,
                fSalePerson,
                fSupplier,
                fPriceLevel,
                fItem,
                fItemMultiBarcode,
                fDemandDiscount,
                fDemandAmount,
                fDiscountOnPayment,
                fFixedDiscount,
                fPromotion,
                fPromotion2,
                fOptions,
                fWarehouse,
                fOptionVaue,
                fTags,
                fOffDay,
                btnClose
            };

            foreach (View view in views)
            {
                layout.Children.Add(view);
            }

            Content = new ScrollView { Content = layout };
        }
    }
}
