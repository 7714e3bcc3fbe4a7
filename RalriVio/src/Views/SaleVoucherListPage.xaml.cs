/*
 * Builds a sales voucher list page whose view model is created in the constructor and used as the
 * page's binding context. Right after that, the constructor reads the view model's customer,
 * salesperson, tag, date-range and date-filter selections into temp fields and decides whether the
 * add button shows. InitializeHeader builds a framed six-column header row. Its first label is
 * bound to a voucher count, and three amount labels are bound through the collection view's
 * binding context, so that view must exist before the header is built.
 */
using RalriVio.Globals;
using RalriVio.Resources;
using RalriVio.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaleVoucherListPage : ContentPage
    {
        /// <summary>
        /// Also assigned to BindingContext, so string bindings on child views resolve against this
        /// view model.
        /// </summary>
        private SaleVoucherListViewModel viewModel;
        private bool IsTappedbtnSearch;
        private bool IsTappedListRow;
        private bool IsTappedPlus;
        private bool isBusy;
        /// <summary>
        /// Used as the binding source for the tablet-only header labels, so it must be assigned
        /// before InitializeHeader runs.
        /// </summary>
        private CollectionView collectionView;
        /// <summary>
        /// These temp fields hold the filter selections read right after the view model is
        /// constructed.
        /// </summary>
        private Models.SaleCustomerSync tempSelectedCus;
        private Models.SalePerson tempSelectedSalePerson;
        private Models.Tag tempSelectedTag;
        private DateTime tempSelectedsDate;
        private DateTime tempSelectedeDate;
        private bool tempIsDateFilter;

        public SaleVoucherListPage()
        {
            InitializeComponent();

            InitializeBody();

            // The view model must exist before the temp fields are read, because they take their
            // values from it.
            BindingContext = viewModel = new SaleVoucherListViewModel();

            // The date fields and the date-filter flag are value types, so each of those temp
            // fields holds its own value.
            tempSelectedCus = viewModel.SelectedCus.CloneObj();
            tempSelectedSalePerson = viewModel.SelectedSalePerson.CloneObj();
            tempSelectedTag = viewModel.SelectedTag.CloneObj();
            tempSelectedsDate = viewModel.SelectedsDate.CloneObj();
            tempSelectedeDate = viewModel.SelectedeDate.CloneObj();
            tempIsDateFilter = viewModel.IsDateFilter.CloneObj();

            // The add button shows if any one of the "s", "o" or "r" voucher types grants access
            // permission, and hides only when all three deny it.
            viewModel.ShowPlus = SaleManager.GetVoucherPermissionIdByType("s").IsAccessPermission()
                                                || SaleManager.GetVoucherPermissionIdByType("o").IsAccessPermission()
                                                || SaleManager.GetVoucherPermissionIdByType("r").IsAccessPermission();
        }

        /// <summary>
        /// Returns a zero-spacing StackLayout wrapping an "HFrame"-styled frame that holds the
        /// header grid.
        /// </summary>
        StackLayout InitializeHeader()
        {
            var labCusIdDateHeader = new Label()
            {
                Text = $"{AppResources.VoucherId}/{AppResources.Date}",
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            // Once "currid" resolves, this binding replaces the static Text set above and appends
            // the value in parentheses, for example 12 gives "VoucherId/Date(12)" in the current
            // language.
            labCusIdDateHeader.SetBinding(
                Label.TextProperty,
                "currid",
                stringFormat: $"{AppResources.VoucherId}/{AppResources.Date}" + "({0})");

            var labCusHeader = new Label()
            {
                Text = AppResources.Customer,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            var labAmountHeader = new Label()
            {
                Text = AppResources.Amount,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            var labDisAmountHeader = new Label()
            {
                Text = AppResources.Discount,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            // The source is the collectionView object captured at this call, so the label follows
            // that view's BindingContext.IsVisibleTabletLabel rather than the page's.
            labDisAmountHeader.SetBinding(
                Label.IsVisibleProperty,
                new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

            var labPaymentHeader = new Label()
            {
                Text = AppResources.Payment,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            labPaymentHeader.SetBinding(
                Label.IsVisibleProperty,
                new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

            var labBalanceHeader = new Label()
            {
                Text = AppResources.Balance,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            labBalanceHeader.SetBinding(
                Label.IsVisibleProperty,
                new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

            // The first column gets 1.5 star shares and each other column gets 1, so in a
            // 650-unit-wide grid it takes 150 units and each other column takes 100.
            var gridInfoHeader =
                new Grid
                {
                    Padding = new Thickness(10, 10, 10, 5),
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    RowDefinitions = {
                       new RowDefinition { Height = GridLength.Auto},
                            },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        cold,
                        cold,
                        cold,
                    }
                };
            // Children.Add takes column then row, so all six labels sit in row 0 and columns 0 to
            // 5, matching the column order above.
            gridInfoHeader.Children.Add(labCusIdDateHeader, 0, 0);
            gridInfoHeader.Children.Add(labCusHeader, 1, 0);
            gridInfoHeader.Children.Add(labAmountHeader, 2, 0);
            gridInfoHeader.Children.Add(labDisAmountHeader, 3, 0);
            gridInfoHeader.Children.Add(labPaymentHeader, 4, 0);
            gridInfoHeader.Children.Add(labBalanceHeader, 5, 0);
            var frameLayout = new Frame()
            {
                Content = new StackLayout
                {
                    Children = { gridInfoHeader },
                },
                Style = (Style)Application.Current.Resources["HFrame"]
            };
            return new StackLayout
            {
                Children = { frameLayout },
                Spacing = 0,
                Padding = 0,
            };

        }

        /// <summary>
        /// A field initializer, so it is set before the constructor runs. With no Width given, it
        /// uses ColumnDefinition's default star width of one share.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
    }
}
