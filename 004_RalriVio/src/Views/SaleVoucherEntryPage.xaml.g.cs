#pragma warning disable CS0108
#pragma warning disable CS0162
#pragma warning disable CS1591

namespace RalriVio.Views
{
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\SaleVoucherEntryPage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.QueryPropertyAttribute("VoucherId", "VoucherId")]
    [global::Xamarin.Forms.QueryPropertyAttribute("CustomerId", "CustomerId")]
    [global::Xamarin.Forms.QueryPropertyAttribute("From", "From")]
    [global::Xamarin.Forms.QueryPropertyAttribute("VType", "VType")]
    [global::Xamarin.Forms.QueryPropertyAttribute("ServerDataVoucherId", "ServerDataVoucherId")]
    public partial class SaleVoucherEntryPage : global::Xamarin.Forms.ContentPage
    {
        
        private global::Xamarin.Forms.ContentPage @this;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiSave;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiTempSave;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiDeliver;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiDeliverToGate;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiPayment;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiPrevious;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiNext;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiNewVoucher;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiChangeToSaleInvoice;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiChangeToProforma;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiTempVoucherList;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiCustomerDashboard;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiOffliceVoucherList;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiPrint;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiPreview;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiPrintedview;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiUnlock;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiLock;
        
        private global::RalriVio.Controls.HideableToolbarItem tbiDelete;
        
        private global::Xamarin.Forms.ToolbarItem tbiHelp;
        
        private global::Xamarin.Forms.Grid gLayout;
        
        private global::Xamarin.Forms.Frame fVdetail;
        
        private global::Xamarin.Forms.BoxView bvVtypeColor;
        
        private global::RalriVio.Views.SaleVoucherDetailView vd;
        
        private global::Xamarin.Forms.StackLayout slItems;
        
        private global::Xamarin.Forms.Frame fVtype;
        
        private global::Xamarin.Forms.SearchBar sbSearch;
        
        private global::Xamarin.Forms.Grid gridFilter;
        
        private global::RalriVio.Controls.PopupMultiPicker pmpGroup;
        
        private global::RalriVio.Controls.IconView imgScanner;
        
        private global::Xamarin.Forms.StackLayout slColView;
        
        private global::Xamarin.Forms.RefreshView refreshview;
        
        private global::Xamarin.Forms.CollectionView cvItem;
        
        private global::Xamarin.Forms.GridItemsLayout gridItemLayout;
        
        private global::Xamarin.Forms.StackLayout slDetail;
        
        private global::Xamarin.Forms.StackLayout slTask;
        
        private global::RalriVio.Views.TaskInfoListView taskListView;
        
        private global::Xamarin.Forms.Frame fTaskAdd;
        
        private global::Xamarin.Forms.StackLayout slAttachment;
        
        private global::Xamarin.Forms.Grid gTabMobile;
        
        private global::Xamarin.Forms.StackLayout slTabInvoice;
        
        private global::Xamarin.Forms.BoxView bvInvoice;
        
        private global::Xamarin.Forms.Image imgInvoice;
        
        private global::Xamarin.Forms.Label lblInvoice;
        
        private global::Xamarin.Forms.StackLayout slTabItem;
        
        private global::Xamarin.Forms.BoxView bvItem;
        
        private global::Xamarin.Forms.Image imgItem;
        
        private global::Xamarin.Forms.Frame fItemBadge;
        
        private global::Xamarin.Forms.Label lblItemBadge;
        
        private global::Xamarin.Forms.Label lblItem;
        
        private global::Xamarin.Forms.StackLayout slTabDetail;
        
        private global::Xamarin.Forms.BoxView bvDetail;
        
        private global::Xamarin.Forms.Image imgDetail;
        
        private global::Xamarin.Forms.Label lblDetail;
        
        private global::Xamarin.Forms.StackLayout slTabTask;
        
        private global::Xamarin.Forms.BoxView bvTask;
        
        private global::Xamarin.Forms.Image imgTask;
        
        private global::Xamarin.Forms.Label lblTask;
        
        private global::Xamarin.Forms.StackLayout slTabAttachment;
        
        private global::Xamarin.Forms.BoxView bvAttachment;
        
        private global::Xamarin.Forms.Image imgAttachment;
        
        private global::Xamarin.Forms.Label lblAttachment;
        
        private global::Xamarin.Forms.StackLayout slTabTablet;
        
        private global::Xamarin.Forms.Frame fTabTablet;
        
        private global::Xamarin.Forms.Grid gTabTablet;
        
        private global::Xamarin.Forms.StackLayout slTabInvoiceTablet;
        
        private global::Xamarin.Forms.Image imgInvoiceTablet;
        
        private global::Xamarin.Forms.Label lblInvoiceTablet;
        
        private global::Xamarin.Forms.BoxView bvInvoiceTablet;
        
        private global::Xamarin.Forms.StackLayout slTabDetailTablet;
        
        private global::Xamarin.Forms.Image imgDetailTablet;
        
        private global::Xamarin.Forms.Label lblDetailTablet;
        
        private global::Xamarin.Forms.BoxView bvDetailTablet;
        
        private global::Xamarin.Forms.StackLayout slTabTaskTablet;
        
        private global::Xamarin.Forms.Image imgTaskTablet;
        
        private global::Xamarin.Forms.Label lblTaskTablet;
        
        private global::Xamarin.Forms.BoxView bvTaskTablet;
        
        private global::Xamarin.Forms.StackLayout slTabAttachmentTablet;
        
        private global::Xamarin.Forms.Image imgAttachmentTablet;
        
        private global::Xamarin.Forms.Label lblAttachmentTablet;
        
        private global::Xamarin.Forms.BoxView bvAttachmentTablet;
        
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::RalriVio.Views.SaleVoucherEntryPage));
            @this = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ContentPage>(this, "this");
            tbiSave = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiSave");
            tbiTempSave = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiTempSave");
            tbiDeliver = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiDeliver");
            tbiDeliverToGate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiDeliverToGate");
            tbiPayment = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiPayment");
            tbiPrevious = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiPrevious");
            tbiNext = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiNext");
            tbiNewVoucher = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiNewVoucher");
            tbiChangeToSaleInvoice = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiChangeToSaleInvoice");
            tbiChangeToProforma = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiChangeToProforma");
            tbiTempVoucherList = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiTempVoucherList");
            tbiCustomerDashboard = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiCustomerDashboard");
            tbiOffliceVoucherList = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiOffliceVoucherList");
            tbiPrint = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiPrint");
            tbiPreview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiPreview");
            tbiPrintedview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiPrintedview");
            tbiUnlock = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiUnlock");
            tbiLock = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiLock");
            tbiDelete = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.HideableToolbarItem>(this, "tbiDelete");
            tbiHelp = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ToolbarItem>(this, "tbiHelp");
            gLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "gLayout");
            fVdetail = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "fVdetail");
            bvVtypeColor = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "bvVtypeColor");
            vd = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Views.SaleVoucherDetailView>(this, "vd");
            slItems = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slItems");
            fVtype = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "fVtype");
            sbSearch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "sbSearch");
            gridFilter = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "gridFilter");
            pmpGroup = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.PopupMultiPicker>(this, "pmpGroup");
            imgScanner = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Controls.IconView>(this, "imgScanner");
            slColView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slColView");
            refreshview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.RefreshView>(this, "refreshview");
            cvItem = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.CollectionView>(this, "cvItem");
            gridItemLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.GridItemsLayout>(this, "gridItemLayout");
            slDetail = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slDetail");
            slTask = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slTask");
            taskListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RalriVio.Views.TaskInfoListView>(this, "taskListView");
            fTaskAdd = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "fTaskAdd");
            slAttachment = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slAttachment");
            gTabMobile = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "gTabMobile");
            slTabInvoice = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slTabInvoice");
            bvInvoice = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "bvInvoice");
            imgInvoice = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "imgInvoice");
            lblInvoice = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblInvoice");
            slTabItem = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slTabItem");
            bvItem = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "bvItem");
            imgItem = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "imgItem");
            fItemBadge = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "fItemBadge");
            lblItemBadge = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblItemBadge");
            lblItem = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblItem");
            slTabDetail = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slTabDetail");
            bvDetail = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "bvDetail");
            imgDetail = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "imgDetail");
            lblDetail = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblDetail");
            slTabTask = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slTabTask");
            bvTask = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "bvTask");
            imgTask = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "imgTask");
            lblTask = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblTask");
            slTabAttachment = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slTabAttachment");
            bvAttachment = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "bvAttachment");
            imgAttachment = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "imgAttachment");
            lblAttachment = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblAttachment");
            slTabTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slTabTablet");
            fTabTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "fTabTablet");
            gTabTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "gTabTablet");
            slTabInvoiceTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slTabInvoiceTablet");
            imgInvoiceTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "imgInvoiceTablet");
            lblInvoiceTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblInvoiceTablet");
            bvInvoiceTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "bvInvoiceTablet");
            slTabDetailTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slTabDetailTablet");
            imgDetailTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "imgDetailTablet");
            lblDetailTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblDetailTablet");
            bvDetailTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "bvDetailTablet");
            slTabTaskTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slTabTaskTablet");
            imgTaskTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "imgTaskTablet");
            lblTaskTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblTaskTablet");
            bvTaskTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "bvTaskTablet");
            slTabAttachmentTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "slTabAttachmentTablet");
            imgAttachmentTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "imgAttachmentTablet");
            lblAttachmentTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblAttachmentTablet");
            bvAttachmentTablet = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "bvAttachmentTablet");
        }
    }
}
#pragma warning restore CS0108
#pragma warning restore CS0162
#pragma warning restore CS1591
