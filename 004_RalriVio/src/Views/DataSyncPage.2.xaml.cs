using RalriVio.Controls;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class DataSyncPage : PopupPage
    {
        /// <summary>
        /// Each SyncFrame below is one progress row.
        /// </summary>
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
        /// Every field must be assigned before the views array is built, since the array takes the
        /// current references and a null entry would be added to the layout. The array order is the
        /// on-screen order, title first and close button last. The ScrollView lets all thirty-seven
        /// rows stay reachable on short screens.
        /// </summary>
        void InitializeComponent()
        {
            lblTitle = new Label();
            fCustomer = new SyncFrame();
            fVoucher = new SyncFrame();
            fPurchaseVoucher = new SyncFrame();
            fCreditPayment = new SyncFrame();
            fWarranty = new SyncFrame();
            fAccountTransfer = new SyncFrame();
            fExpense = new SyncFrame();
            fStockAdjustment = new SyncFrame();
            fTaskInfo = new SyncFrame();
            fPurchaseRequest = new SyncFrame();
            fUserLocation = new SyncFrame();
            fUser = new SyncFrame();
            fUserLevel = new SyncFrame();
            fAccount = new SyncFrame();
            fBranch = new SyncFrame();
            fRoute = new SyncFrame();
            fCity = new SyncFrame();
            fTownshipDelivery = new SyncFrame();
            fCurrency = new SyncFrame();
            fSalePerson = new SyncFrame();
            fSupplier = new SyncFrame();
            fPriceLevel = new SyncFrame();
            fItem = new SyncFrame();
            fItemMultiBarcode = new SyncFrame();
            fDemandDiscount = new SyncFrame();
            fDemandAmount = new SyncFrame();
            fDiscountOnPayment = new SyncFrame();
            fFixedDiscount = new SyncFrame();
            fPromotion = new SyncFrame();
            fPromotion2 = new SyncFrame();
            fOptions = new SyncFrame();
            fWarehouse = new SyncFrame();
            fOptionVaue = new SyncFrame();
            fTags = new SyncFrame();
            fOffDay = new SyncFrame();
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
