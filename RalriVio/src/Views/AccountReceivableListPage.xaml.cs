/*
 * Shows accounts receivable as a grouped list built in code rather than XAML, and opens a
 * customer's dashboard when a row is tapped. The constructor builds the list and binds the page to
 * an AccountReceivableViewModel. The list's rows, group headers and group footers are bound to
 * that view model's DataList. Data loads through LoadItemsCommand on first appearance, on
 * pull-to-refresh and on a date change. Tapping a valid customer writes that customer into the
 * stored filter fields and then navigates to SaleCustomerDashboardPage with the customer id in the
 * route.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountReceivableListPage : ContentPage
    {
        /// <summary>
        /// The one view model instance for the page, used as BindingContext and by OnAppearing and
        /// the date handler to run LoadItemsCommand.
        /// </summary>
        AccountReceivableViewModel viewModel;
        /// <summary>
        /// Kept as a field so the selection handler can clear SelectedItem after it handles a tap.
        /// </summary>
        CollectionView collectionView;
        public AccountReceivableListPage()
        {
            // InitializeBody adds the list to bodyLayout, which exists only after
            // InitializeComponent has run.
            InitializeComponent();
            InitializeHeader();
            InitializeBody();
            dpDate.Format = Model.variables._default_date_format;
            // Bindings set up in InitializeBody resolve against this view model once it is
            // assigned here.
            BindingContext = viewModel = new AccountReceivableViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loads only when AllDataList is empty, so coming back to the page keeps data already
            // loaded; refreshing and changing the date reload it.
            if (viewModel.AllDataList.Count == 0)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
        }
        /// <summary>
        /// Page-level guard against a second tap while the handler is awaiting, separate from the
        /// view model's IsBusy that drives the refresh spinner.
        /// </summary>
        bool isBusy;
        /// <summary>
        /// Builds one row of three equal-width bold column titles in a header frame; as the group
        /// header template it is called once for each group shown.
        /// </summary>
        private StackLayout InitializeHeader()
        {
            Label lblName = new Label
            {
                Text = AppResources.Id + "/" + AppResources.Name,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            // The binding replaces the static text once its source resolves: the group's currid is
            // placed in the parentheses, so a currid of X shows as the Id/Name text followed by
            // (X).
            lblName.SetBinding(Label.TextProperty, "currid", BindingMode.Default, null, AppResources.Id + "/" + AppResources.Name + "({0})");

            Label lblOverDueAmt = new Label
            {
                Text = AppResources.TotalOverdueAmount,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            Label lblTotalBalanceHeader = new Label
            {
                Text = AppResources.TotalBalance,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            // Three star columns share the width equally; the item and footer grids use the same
            // split so amounts line up under their titles.
            var detailGrid = new Grid
            {
                Padding = new Thickness(10, 10, 10, 5),
                RowSpacing = 0,
                ColumnSpacing = 5,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) }
                }
            };
            detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailGrid.Children.Add(lblName, 0, 0);
            detailGrid.Children.Add(lblOverDueAmt, 1, 0);
            detailGrid.Children.Add(lblTotalBalanceHeader, 2, 0);

            Frame HeaderFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children = { detailGrid }
                }
            };
            StackLayout headerStack = new StackLayout { Padding = 0, Spacing = 0, Children = { HeaderFrame } };
            return headerStack;
        }
        private void InitializeBody()
        {
            // Grouped mode gives each group header and footer the group object as binding context,
            // while rows bind to the items inside it.
            collectionView = new CollectionView
            {
                IsGrouped = true,
                SelectionMode = SelectionMode.Single,
                GroupHeaderTemplate = new DataTemplate(() => {
                    return InitializeHeader();
                }),
                ItemTemplate = new DataTemplate(() =>
                {
                    Label lblName = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation
                    };
                    // Rows bind by property name to customeridname, f_overdue_amount and
                    // f_total_balance, showing the values as they arrive, with no format string.
                    lblName.SetBinding(Label.TextProperty, "customeridname");

                    Label lblOverDueAmt = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    lblOverDueAmt.SetBinding(Label.TextProperty, "f_overdue_amount");

                    Label lblTotalBalance = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    lblTotalBalance.SetBinding(Label.TextProperty, "f_total_balance");

                    var detailGrid = new Grid
                    {
                        Padding = 10,
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        ColumnDefinitions = {
                            new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) }
                        }
                    };
                    detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    detailGrid.Children.Add(lblName, 0, 0);
                    detailGrid.Children.Add(lblOverDueAmt, 1, 0);
                    detailGrid.Children.Add(lblTotalBalance, 2, 0);
                    BoxView line = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["SeparatorLine"]
                    };

                    StackLayout detailStack = new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            detailGrid,line
                        }
                    };
                    return detailStack;
                }),
                GroupFooterTemplate = new DataTemplate(() =>
                {
                    // Footer rules sit in row 0 above the totals in row 1; column 0 stays empty so
                    // the group totals line up under the overdue and balance columns.
                    BoxView TotalLine = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["TotalFooterLine"]
                    };
                    Label lblOverDueAmt = new Label
                    {
                        Style = (Style)Application.Current.Resources["FooterTextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    // Group totals bind to the group's f_total_overdue_amount and
                    // f_total_total_balance rather than being summed here.
                    lblOverDueAmt.SetBinding(Label.TextProperty, "f_total_overdue_amount");

                    BoxView TotalLine2 = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["TotalFooterLine"]
                    };
                    Label lblTotalBalance = new Label
                    {
                        Style = (Style)Application.Current.Resources["FooterTextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    lblTotalBalance.SetBinding(Label.TextProperty, "f_total_total_balance");

                    var detailGrid = new Grid
                    {
                        Padding = new Thickness(10, 0, 10, 5),
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        RowDefinitions = {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto }
                        },
                        ColumnDefinitions = {
                            new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) }
                        },
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    detailGrid.Children.Add(TotalLine, 1, 0);
                    detailGrid.Children.Add(lblOverDueAmt, 1, 1);
                    detailGrid.Children.Add(TotalLine2, 2, 0);
                    detailGrid.Children.Add(lblTotalBalance, 2, 1);

                    // Bottom padding of 20 separates each group's totals from the next group's
                    // header.
                    StackLayout headerStack = new StackLayout
                    {
                        Children = {
                            detailGrid
                        },
                        Padding = new Thickness(0, 0, 0, 20)
                    };
                    return headerStack;
                })
            };
            // The list shows DataList, while OnAppearing checks AllDataList to decide whether to
            // load.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");
            collectionView.SelectionChanged += CollectionView_SelectionChanged;
            RefreshView refreshView = new RefreshView
            {
                Content = collectionView
            };
            // Pulling down runs LoadItemsCommand through the RefreshView.
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // TwoWay keeps the spinner and the view model's IsBusy in step, so the spinner stops
            // when the load clears IsBusy.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding { Path = "IsBusy", Mode = BindingMode.TwoWay });

            bodyLayout.Children.Add(refreshView);
        }
        private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Clearing SelectedItem below raises this event again with an empty selection, which
            // ends here.
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
            {
                return;
            }
            // The as-cast gives null for any item that is not a ReceivableCustomers, and the next
            // line ignores it.
            var data = args.CurrentSelection.First() as ReceivableCustomers;
            if (data == null) return;
            if (isBusy)
            {
                return;
            }
            isBusy = true;
            // For an invalid customer, warn and clear the flag and the selection so the same row
            // can be tapped again.
            if (!data.isvalidcustomer)
            {
                await AlertDialog.ShowWarningDialog("Invalid customer");
                isBusy = false;
                collectionView.SelectedItem = null;
                return;
            }
            // Keeps any filter already stored and changes only its customer; with none stored, a
            // new one starts and ends today.
            var curFilter = await DataAccess.FilterField.GetAsync();

            if (curFilter != null)
            {
                curFilter.customerid = data.customerid;
            }
            else
            {
                curFilter = new Models.FilterField
                {
                    customerid = data.customerid,
                    sdate = DateTime.Today,
                    edate = DateTime.Today
                };
            }
            // The filter is saved to the local database before the page leaves.
            await Functions.SetFilterFieldsToLocalDb(curFilter);
            // The current page is taken off the navigation stack before the absolute route (the
            // leading // in the route) opens the dashboard with CustomerId in the query string.
            Functions.RemovePageFromNavigationStack();
            await Shell.Current.GoToAsync($"//{nameof(SaleCustomerDashboardPage)}?CustomerId={data.customerid}");
            // Reset after navigation completes; clearing the selection re-enters the handler with
            // an empty selection, which returns at once.
            isBusy = false;
            collectionView.SelectedItem = null;
        }
        private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // A new date always reloads, even when data is already loaded.
            viewModel.LoadItemsCommand.Execute(null);
        }
    }
}
