#pragma warning disable CS0108
#pragma warning disable CS0162
#pragma warning disable CS1591

namespace RalriVio.Views
{

    public partial class SaleVoucherEntryPage : global::Xamarin.Forms.ContentPage
    {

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
