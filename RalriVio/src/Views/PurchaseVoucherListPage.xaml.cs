/*
 * Code-behind for the page that lists purchase vouchers in Xamarin.Forms. The constructor first
 * calls InitializeBody, then creates the view model and sets it as the binding context. It keeps
 * the CloneObj results of the view model's starting filter values and sets whether the add button
 * shows. InitializeHeader builds a framed six-column header row. Its discount, payment and balance
 * labels show or hide through a binding to the collection view's binding context.
 */
using System;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseVoucherListPage : ContentPage
    {
        private PurchaseVoucherListViewModel viewModel;
        private bool IsTappedbtnSearch;
        private bool IsTappedListRow;
        private bool IsTappedPlus;
        private bool isBusy;
        private CollectionView collectionView;
        private PurchaseSupplier tempSelectedSupplier;
        private Tag tempSelectedTag;
        private DateTime tempSelectedsDate;
        private DateTime tempSelectedeDate;
        private bool tempIsDateFilter;
        /// <summary>
        /// One ColumnDefinition instance used for the fourth, fifth and sixth header columns.
        /// </summary>
        private ColumnDefinition cold = new ColumnDefinition();

        public PurchaseVoucherListPage()
        {
            InitializeComponent();

            // This runs before the view model is created, so viewModel is still null while
            // InitializeBody runs.
            InitializeBody();

            BindingContext = viewModel = new PurchaseVoucherListViewModel();

            // Stores the CloneObj results of the view model's initial supplier, start date, tag,
            // end date and date-filter flag in the temp fields.
            tempSelectedSupplier = viewModel.SelectedSupplier.CloneObj();
            tempSelectedsDate = viewModel.SelectedsDate.CloneObj();
            tempSelectedTag = viewModel.SelectedTag.CloneObj();
            tempSelectedeDate = viewModel.SelectedeDate.CloneObj();
            tempIsDateFilter = viewModel.IsDateFilter.CloneObj();

            // ShowPlus is true when the Add permission is granted for at least one of the
            // permission types "p", "o" or "r". The || operator stops at the first one that grants
            // it.
            viewModel.ShowPlus = (PurchaseManager.GetPermissionIdByType("p").IsAccessPermission(PermissionStatus.Add) || PurchaseManager.GetPermissionIdByType("o").IsAccessPermission(PermissionStatus.Add) || PurchaseManager.GetPermissionIdByType("r").IsAccessPermission(PermissionStatus.Add));
        }

        StackLayout InitializeHeader()
        {
            var lblId = new Label { Text = AppResources.VoucherId + "/" + AppResources.Date, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // The fixed Text is shown until the binding to "currid" resolves against the binding
            // context. After that, the string format puts the bound value in parentheses after the
            // same caption.
            lblId.SetBinding(Label.TextProperty, "currid", BindingMode.Default, stringFormat: AppResources.VoucherId + "/" + AppResources.Date + "({0})");

            var lblVendor = new Label { Text = AppResources.Supplier, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var lblAmount = new Label { Text = AppResources.Amount, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            var lblDiscount = new Label { Text = AppResources.Discount, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            // The source is the collection view, so the path reads IsVisibleTabletLabel from its
            // BindingContext. When that is false the discount label is hidden, and the payment and
            // balance labels below use the same binding.
            lblDiscount.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", BindingMode.Default, source: collectionView));
            var lblPayment = new Label { Text = AppResources.Payment, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            lblPayment.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", BindingMode.Default, source: collectionView));
            var lblBalance = new Label { Text = AppResources.Balance, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            lblBalance.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", BindingMode.Default, source: collectionView));

            var gdHeader = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10, 10, 10, 5)
            };
            gdHeader.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Star widths share space in proportion, so the ID/date column gets 1.5 parts while
            // supplier and amount get 1 part each.
            gdHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
            gdHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gdHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The last three columns take their width from the shared cold definition.
            gdHeader.ColumnDefinitions.Add(cold);
            gdHeader.ColumnDefinitions.Add(cold);
            gdHeader.ColumnDefinitions.Add(cold);

            gdHeader.Children.Add(lblId, 0, 0);
            gdHeader.Children.Add(lblVendor, 1, 0);
            gdHeader.Children.Add(lblAmount, 2, 0);
            gdHeader.Children.Add(lblDiscount, 3, 0);
            gdHeader.Children.Add(lblPayment, 4, 0);
            gdHeader.Children.Add(lblBalance, 5, 0);

            // The grid is wrapped in a Frame with the HFrame style, and then in an outer
            // StackLayout with no padding or spacing.
            var frame = new Frame { Style = (Style)Application.Current.Resources["HFrame"] };
            frame.Content = new StackLayout { Children = { gdHeader } };

            return new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children = { frame }
            };
        }
    }
}
